using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using CaLib.Encryption;
using CaLib.User;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace ClipClop.Tests
{
	public class CaLibTests
	{
		/// <summary>WM_HOTKEY を Hotkey に渡すだけのフォーム（MainForm.WndProc と同じ）。</summary>
		class HotkeyForm : Form
		{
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
				f.hotkey_ = new Hotkey( f.Handle );
				Assert.True( f.hotkey_.Register( 1, new Hotkey.Input( Keys.Control | Keys.Alt | Keys.Z, () => called.Add( 1 ) ) ) );
				Assert.True( f.hotkey_.Register( 2, new Hotkey.Input( Keys.Shift | Keys.F5, () => called.Add( 2 ) ) ) );

				WinStub.Send( "hotkey", "2" );
				Assert.True( WinStub.Pump( () => called.Count > 0 ) );
				Assert.Equal( new[] { 2 }, called );

				f.hotkey_.Clear();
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
				Assert.Equal( files, got[1].fileDropList_ );

				viewer.Valid = false;
				Assert.False( viewer.Valid );
				WinStub.Send( "clipboard" );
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
			Assert.ThrowsAny<CryptographicException>( () => SSTCryptographer.Decrypt( cipher, "違う" ) );
		}

		[Fact]
		public void FormUtil_RestoresTheGeometryItWrote()
		{
			using( Form a = new Form() )
			using( Form b = new Form() )
			{
				a.StartPosition = b.StartPosition = FormStartPosition.Manual;
				a.Bounds = new Rectangle( 12, 34, 345, 234 );
				b.Bounds = new Rectangle( 0, 0, 200, 100 );
				FormUtil.GeometryFromString( FormUtil.GeometryToString( a ), b );
				Assert.Equal( a.Bounds, b.Bounds );

				FormUtil.GeometryFromString( "", b );
				Assert.Equal( a.Bounds, b.Bounds );
			}
		}
	}
}
