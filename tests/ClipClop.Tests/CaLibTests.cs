/*
 * xUnit tests for CaLib: Hotkey dispatch, ClipboardViewer notifications, SSTCryptographer round
 * trips, EnumEditorUI's returned value and FormUtil geometry strings. The hotkey and clipboard
 * tests create real window handles, send events through WinStub.Send, and wait with WinStub.Pump
 * until a condition holds. Pump returns false when the condition never holds. Because these tests
 * share the clipboard and message loop, the assembly attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using CaLib.Encryption;
using CaLib.User;
using CaLib.User.DynamicProperty;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace ClipClop.Tests
{
	public class CaLibTests
	{
		/// <summary>WM_HOTKEY を Hotkey に渡すだけのフォーム（MainForm.WndProc と同じ）。</summary>
		class HotkeyForm : Form
		{
			/// <summary>
			/// Public so the test can set it after the handle exists. WndProc already runs during
			/// handle creation, hence the null check.
			/// </summary>
			public Hotkey hotkey_;
			protected override void WndProc( ref Message m )
			{
				if( hotkey_ != null ) hotkey_.OnKeyDown( m );
				base.WndProc( ref m );
			}
		}

		[Fact]
		public void Hotkey_CallsOnlyTheHandlerOfTheIdCarried()
		{
			using( HotkeyForm f = new HotkeyForm() )
			{
				List<int> called = new List<int>();
				// Reading f.Handle creates the window, so the Hotkey is bound to a live handle
				// before any Register call.
				f.hotkey_ = new Hotkey( f.Handle );
				Assert.True( f.hotkey_.Register( 1, new Hotkey.Input( Keys.Control | Keys.Alt | Keys.Z, () => called.Add( 1 ) ) ) );
				Assert.True( f.hotkey_.Register( 2, new Hotkey.Input( Keys.Shift | Keys.F5, () => called.Add( 2 ) ) ) );

				WinStub.Send( "hotkey", "2" );
				Assert.True( WinStub.Pump( () => called.Count > 0 ) );
				// Only id 2's handler ran, and exactly once.
				Assert.Equal( new[] { 2 }, called );

				f.hotkey_.Clear();
				// After Clear, sending id 1 must throw.
				Assert.ThrowsAny<InvalidOperationException>( () => WinStub.Send( "hotkey", "1" ) );
			}
		}

		[Fact]
		public void ClipboardViewer_RaisesWhatIsOnTheClipboard_AndNothingWhileInvalid()
		{
			using( Form f = new Form() )
			{
				List<ClipboardEventNotifyArgs> got = new List<ClipboardEventNotifyArgs>();
				ClipboardViewer viewer = new ClipboardViewer( f );
				viewer.ClipboardNotifyHandler += ( s, a ) => got.Add( a );
				// Forces handle creation, so the viewer's window exists before the first clipboard
				// change.
				IntPtr h = f.Handle;

				Clipboard.SetText( "コピーした文字" );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => got.Count > 0 ) );
				Assert.Equal( ClipboardEventNotifyArgs.MajorDivision.Text, got[0].division_ );
				Assert.Equal( "コピーした文字", got[0].text_ );

				StringCollection files = new StringCollection { "/tmp/a.txt", "/tmp/b.txt" };
				Clipboard.SetFileDropList( files );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => got.Count > 1 ) );
				Assert.Equal( ClipboardEventNotifyArgs.MajorDivision.FileDrioList, got[1].division_ );
				// Assert.Equal compares the two collections item by item.
				Assert.Equal( files, got[1].fileDropList_ );

				viewer.Valid = false;
				Assert.False( viewer.Valid );
				WinStub.Send( "clipboard" );
				// Pump must time out without a third event while Valid is false.
				Assert.False( WinStub.Pump( () => got.Count > 2, 500 ) );
			}
		}

		[Fact]
		public void SSTCryptographer_RoundTripsAndRefusesAWrongPassword()
		{
			string plain = "定型文 <menu> & テスト";
			string cipher = SSTCryptographer.Encrypt( plain, "パスワード" );
			Assert.NotEqual( plain, cipher );
			Assert.Equal( plain, SSTCryptographer.Decrypt( cipher, "パスワード" ) );
			// A wrong password must end in a CryptographicException or a subclass, not in some
			// returned text.
			Assert.ThrowsAny<CryptographicException>( () => SSTCryptographer.Decrypt( cipher, "違う" ) );
		}

		enum Plain { A = 1, B = 2 }
		[Flags] enum Bits { X = 1, Y = 2 }
		/// <summary>
		/// Gives TypeDescriptor one plain enum property and one flags enum property for the editor
		/// to read.
		/// </summary>
		class Target { public Plain P { get; set; } public Bits F { get; set; } }

		/// <summary>PropertyGrid が EditValue に渡す文脈のうち、EnumEditorUI が読む PropertyDescriptor だけ。</summary>
		class Context : ITypeDescriptorContext
		{
			public PropertyDescriptor PropertyDescriptor { get; set; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public void OnComponentChanged() { }
			public bool OnComponentChanging() { return true; }
			public object GetService( Type t ) { return null; }
		}

		static object Edit( string property, int value )
		{
			using( EnumEditorUI ui = new EnumEditorUI() )
			{
				// Only PropertyDescriptor is filled in; the provider is null, and the value is
				// passed as a plain int.
				ui.SetData( new Context { PropertyDescriptor = TypeDescriptor.GetProperties( typeof( Target ) )[property] }, null, value );
				return ui.GetValue();
			}
		}

		[Fact]
		public void EnumEditorUI_GivesBackTheStartingValueWhenNothingIsChosen()
		{
			Assert.Equal( Plain.B, Edit( "P", 2 ) );
			// The int 3 comes back as X | Y for the flags type.
			Assert.Equal( Bits.X | Bits.Y, Edit( "F", 3 ) );
			// どの名前にも合わない初期値は、選ばずに閉じればそのまま
			Assert.Equal( (Plain)0, Edit( "P", 0 ) );
			// 4 matches no flag, yet it comes back unchanged as long as nothing is chosen.
			Assert.Equal( (Bits)4, Edit( "F", 4 ) );
		}

		[Fact]
		public void FormUtil_RestoresTheGeometryItWrote()
		{
			using( Form a = new Form() )
			using( Form b = new Form() )
			{
				// Manual placement stops the forms from being moved to a default position, so
				// Bounds stay as set.
				a.StartPosition = b.StartPosition = FormStartPosition.Manual;
				a.Bounds = new Rectangle( 12, 34, 345, 234 );
				b.Bounds = new Rectangle( 0, 0, 200, 100 );
				// Writes a's geometry to a string and applies it to b, whose bounds start out
				// different.
				FormUtil.GeometryFromString( FormUtil.GeometryToString( a ), b );
				Assert.Equal( a.Bounds, b.Bounds );

				// An empty geometry string must leave b as the previous call set it.
				FormUtil.GeometryFromString( "", b );
				Assert.Equal( a.Bounds, b.Bounds );
			}
		}
	}
}
