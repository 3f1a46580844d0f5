/*
 * Drives the hotkeys and the template popup menu against a live MainForm, using direct X11 calls
 * in place of a window manager. The constructor writes a one-item template file, starts MainForm
 * and shows a target form that receives the pastes. Dispose deletes the template and clears Answer
 * and Messages. Write moves the file's write time forward on every call, so each new content
 * counts as changed. Popup gives the target the focus, sends hotkey 2 and waits for the menu.
 * Choose clicks an item and checks the clipboard and the stub's WM_PASTE record. Error cases are
 * checked through TestEnv.Messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.User;
using ClipClop.View;
using Xunit;

namespace ClipClop.Tests
{
	/// <summary>ホットキーと定型文ポップアップ（定義ファイルの読込・メニュー・貼り付け）。</summary>
	public class PopupTests : IDisposable
	{
		/// <summary>
		/// {0} is the schema version and {1} is the menu items.
		/// </summary>
		const string Head = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Menu version=\"{0}\" magicnumber=\"Heizaemon\">{1}</Menu>";
		/// <summary>
		/// A static counter shared by every test in the class, so each Write gets a later time than
		/// the one before, even within the same second.
		/// </summary>
		static int stamp_;
		readonly MainForm f_;
		readonly Form target_ = new Form { Text = "target" };
		readonly string path_;

		public PopupTests()
		{
			TestEnv.Init();
			path_ = AplSetting.Create( "" ).templateFilePath_;
			Write( "<sentence type=\"template\" name=\"a\" value=\"A\" />" );
			// Messages left over from earlier tests are dropped, so tests can assert that nothing
			// was reported since startup.
			lock( TestEnv.Messages ) TestEnv.Messages.Clear();
			f_ = TestEnv.StartMainForm();
			target_.Show();
			// Waits up to 10 s for MainForm to hide after startup. The result is not checked.
			WinStub.Pump( () => !f_.Visible, 10000 );
		}

		public void Dispose()
		{
			( (Form)TestEnv.Field( f_, "historyForm_" ) ).Dispose();
			f_.Dispose();
			target_.Dispose();
			File.Delete( path_ );
			TestEnv.Answer = null;
			lock( TestEnv.Messages ) TestEnv.Messages.Clear();
		}

		void Write( string items, string version = "10000" )
		{
			File.WriteAllText( path_, string.Format( Head, version, items ) );
			File.SetLastWriteTime( path_, DateTime.Now.AddSeconds( ++stamp_ ) );
		}

		#region ウィンドウマネージャの代わり（Xvfb には WM がない）
		/// <summary>
		/// Raw Xlib calls on a separate display connection, used to set focus and the active
		/// window.
		/// </summary>
		[DllImport( "libX11.so.6" )] static extern IntPtr XOpenDisplay( IntPtr name );
		[DllImport( "libX11.so.6" )] static extern IntPtr XDefaultRootWindow( IntPtr d );
		[DllImport( "libX11.so.6" )] static extern IntPtr XInternAtom( IntPtr d, string name, bool onlyIfExists );
		[DllImport( "libX11.so.6" )] static extern int XChangeProperty( IntPtr d, IntPtr w, IntPtr prop, IntPtr type, int format, int mode, ref IntPtr data, int n );
		[DllImport( "libX11.so.6" )] static extern int XSetInputFocus( IntPtr d, IntPtr w, int revert, IntPtr time );
		[DllImport( "libX11.so.6" )] static extern int XCloseDisplay( IntPtr d );

		/// <summary>WM がするように、ウィンドウに入力フォーカスを与えてアクティブ（_NET_ACTIVE_WINDOW）にする。</summary>
		static void Activate( IntPtr w, bool focus )
		{
			IntPtr d = XOpenDisplay( IntPtr.Zero );
			// Revert mode 2 is Xlib's RevertToParent.
			if( focus ) XSetInputFocus( d, w, 2, IntPtr.Zero );
			// Writes one 32-bit value of type 33 (the predefined WINDOW atom) in replace mode (0)
			// to the root window's _NET_ACTIVE_WINDOW property.
			XChangeProperty( d, XDefaultRootWindow( d ), XInternAtom( d, "_NET_ACTIVE_WINDOW", false ), (IntPtr)33, 32, 0, ref w, 1 );
			XCloseDisplay( d );
		}
		#endregion

		/// <summary>貼り付け先にフォーカスがある状態で TemplatePopup のホットキーを送り、メニューが出るまで待つ。</summary>
		DynamicContextMenuStrip Popup()
		{
			DynamicContextMenuStrip s = (DynamicContextMenuStrip)TestEnv.Field( f_, "contextMenuStripPopup_" );
			// Counts the messages first, so that an error reported by this hotkey can be noticed.
			int n = TestEnv.Messages.Count;
			Activate( target_.Handle, true );
			// The condition is always false, so this just pumps events for 300 ms to let the focus
			// change settle.
			WinStub.Pump( () => false, 300 );
			WinStub.Send( "hotkey", "2" );
			// Error cases never show MainForm, so the wait also ends on a new message. In that
			// case the menu is not checked and the caller reads Messages.
			if( WinStub.Pump( () => f_.Visible || TestEnv.Messages.Count > n, 10000 ) && f_.Visible )
			{
				// MainForm is marked active without taking the focus, and the test then waits for
				// the strip to become visible.
				Activate( f_.Handle, false );
				Assert.True( WinStub.Pump( () => s.Visible, 5000 ) );
			}
			return s;
		}

		static ToolStripMenuItem Item( ToolStripItemCollection items, string text )
		{
			// Returns the first menu item whose text matches exactly. First throws if there is
			// none.
			return items.OfType<ToolStripMenuItem>().First( i => i.Text == text );
		}

		/// <summary>項目を選び、クリップボードの文字列と WM_PASTE の記録を確かめる。</summary>
		void Choose( ToolStripMenuItem item, string expected )
		{
			string log = Path.Combine( WinStub.StateDir, "calls.log" );
			// The stub's call log is deleted first, so only calls made by this click are checked.
			File.Delete( log );
			item.PerformClick();
			Assert.Equal( expected, Clipboard.GetText() );
			// The WM_PASTE has to go to the target window, whose handle is written in hex.
			Assert.Contains( string.Format( "SendMessage 0x{0:x} WM_PASTE", target_.Handle.ToInt64() ), File.ReadAllText( log ) );
		}

		[Fact]
		public void Hotkeys_OpenHistoryDeleteLastEntryAndPopUpTheMenu()
		{
			HistoryForm h = (HistoryForm)TestEnv.Field( f_, "historyForm_" );
			h.Hide();
			h.History.Clear();
			WinStub.Send( "hotkey", "0" );
			Assert.True( WinStub.Pump( () => h.Visible ) );

			h.InsertHead( "old" );
			h.InsertHead( "new" );
			// The history holds new, old. Hotkey 1 removes the last entry, leaving only "new".
			WinStub.Send( "hotkey", "1" );
			Assert.True( WinStub.Pump( () => h.History.Count == 1 ) );
			Assert.Equal( "new", h.History[0] );

			DynamicContextMenuStrip s = Popup();
			// The menu shows the single item "a" written by the constructor. Closing the strip
			// hides MainForm again.
			Assert.Equal( "a", s.Items[0].Text );
			s.Close();
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
			Assert.Empty( TestEnv.Messages );
		}

		[Fact]
		public void Read_PlainOnceThenEncryptedAskingThePasswordOnce()
		{
			ContextMenuSettingManager m = new ContextMenuSettingManager();
			Assert.True( m.Read( path_, ContextMenuSettingManager.FileType.TreeXml ) );
			// The file has not changed since the first read, so the second read returns false.
			Assert.False( m.Read( path_, ContextMenuSettingManager.FileType.TreeXml ) );
			Assert.False( m.Document.IsEncrypted() );

			Write( "<folder name=\"秘密\"><sentence type=\"template\" name=\"鍵\" value=\"ひらけごま\" /></folder>" );
			XmlCipheredDocument d = new XmlCipheredDocument();
			d.Read( path_ );
			d.SetEncryptionAttribute( true );
			d.SaveTo( path_, "pw" );
			Assert.DoesNotContain( "ひらけごま", File.ReadAllText( path_ ) );
			// 書けなかった保存の後も、メモリ上の文書は平文に戻る
			Assert.ThrowsAny<IOException>( () => d.SaveTo( Path.Combine( path_, "x" ), "pw" ) );
			Assert.Contains( "ひらけごま", d.OuterXml );

			int asked = 0;
			TestEnv.Answer = p =>
			{
				asked++;
				( (TextBox)TestEnv.Field( p, "textBoxPassword" ) ).Text = "pw";
				p.DialogResult = DialogResult.OK;
			};
			DynamicContextMenuStrip s = Popup();
			Choose( Item( Item( s.Items, "秘密" ).DropDownItems, "鍵" ), "ひらけごま" );
			s.Close();
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
			Popup().Close();
			// The password dialog is answered only once over two popups, so a password that worked
			// is kept for later reads.
			Assert.Equal( 1, asked );
			Assert.Empty( TestEnv.Messages );
		}

		[Fact]
		public void Menu_FoldersSeparatorsTemplatesComplexAndEditfile()
		{
			Write( "<folder name=\"F\"><sentence type=\"template\" value=\"in folder\" /></folder><separator />" +
				"<sentence type=\"template\" name=\"date\" value=\"{ \\Y-\\0m-\\0d \\\\ puts(&quot;\\n&quot;); }\" />" +
				"<sentence type=\"complex\" name=\"kakko\" value=\"「\" latter=\"」\" />" +
				"<sentence type=\"editfile\" name=\"edit\" value=\"edit\" />" );
			DynamicContextMenuStrip s = Popup();
			// The five items are F, the separator, date, kakko and edit.
			Assert.Equal( 5, s.Items.Count );
			Assert.IsType<ToolStripSeparator>( s.Items[1] );
			Assert.Equal( "in folder", Item( s.Items, "F" ).DropDownItems[0].Text );

			// 置き換え後の値は書いたとおり（中かっこもそのまま）
			Choose( Item( s.Items, "date" ), "{ " + DateTime.Now.ToString( "yyyy-MM-dd" ) + " \\ puts(\"\\n\"); }" );
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
			// complex は value を貼り付け、latter をクリップボードに残す
			Choose( Item( Popup().Items, "kakko" ), "」" );
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
			// editfile は定型文ファイルをデスクトップの既定のアプリ（xdg-open）に渡す
			string opened = TestEnv.Opener();
			Item( Popup().Items, "edit" ).PerformClick();
			Assert.True( WinStub.Pump( () => File.Exists( opened ), 10000 ) );
			Assert.Equal( Path.GetFullPath( path_ ), File.ReadAllText( opened ).Trim() );
			Assert.Empty( TestEnv.Messages );
		}

		[Fact]
		public void Menu_ClipboardHistoryShowsTheLatestEntriesCut()
		{
			HistoryForm h = (HistoryForm)TestEnv.Field( f_, "historyForm_" );
			h.History.Clear();
			// 履歴が空のうちに開いても、項目はサブメニュー（矢印とマウスで開く働き）を保つ
			Write( "<sentence type=\"clipboardhistory\" name=\"履歴\" value=\"履歴\" />" );
			DynamicContextMenuStrip s = Popup();
			ToolStripMenuItem empty = Item( s.Items, "履歴" );
			empty.ShowDropDown();
			Assert.True( empty.HasDropDownItems );
			s.Close();
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
			// The history is newest first: "newest", "line1\nline2 long", "oldest".
			foreach( string t in new[] { "oldest", "line1\nline2 long", "newest" } ) h.InsertHead( t );
			int max = Settings.Default.MaxHistoryInMenu, len = Settings.Default.MaxHistoryItemLength;
			Settings.Default.MaxHistoryInMenu = 2;
			Settings.Default.MaxHistoryItemLength = 8;
			try
			{
				ToolStripMenuItem hist = Item( Popup().Items, "履歴" );
				hist.ShowDropDown();
				Assert.True( WinStub.Pump( () => hist.DropDown.Visible ) );
				// MaxHistoryInMenu=2 shows only the first two entries. With
				// MaxHistoryItemLength=8, the newline is removed and "line1line2 long" is cut to
				// "line1lin" with "..." appended. "newest" is 6 characters long and is shown as it
				// is.
				Assert.Equal( new[] { "newest", "line1lin..." }, hist.DropDownItems.Cast<ToolStripItem>().Select( i => i.Text ) );
				// The shortened item still pastes the full original text, newline included.
				Choose( (ToolStripMenuItem)hist.DropDownItems[1], "line1\nline2 long" );
			}
			finally
			{
				Settings.Default.MaxHistoryInMenu = max;
				Settings.Default.MaxHistoryItemLength = len;
			}
		}

		[Fact]
		public void Errors_SchemaVersionPasswordCancelEmptyAndExecute()
		{
			// Each case is a triple: menu items, schema version and the expected message prefix.
			// The cases are an unknown element, an unaccepted version (80001) and an empty menu.
			// In every case MainForm stays hidden.
			string[] cases =
			{
				"<bogus />", "10000", Resources.EF008,
				"", "80001", Resources.EF007,
				"", "10000", Resources.MSG006,
			};
			for( int i = 0; i < cases.Length; i += 3 )
			{
				Write( cases[i], cases[i + 1] );
				Popup();
				Assert.StartsWith( cases[i + 2], TestEnv.Messages.Last() );
				Assert.False( f_.Visible );
			}

			Write( "<sentence type=\"execute\" name=\"x\" value=\"/nonexistent/prog\" /><sentence type=\"template\" value=\"t\" />" );
			XmlCipheredDocument d = new XmlCipheredDocument();
			d.Read( path_ );
			d.SetEncryptionAttribute( true );
			d.SaveTo( path_, "pw" );
			// With the template encrypted, cancelling the password dialog gives EF010, and a wrong
			// password gives the decryption error message.
			TestEnv.Answer = p => p.DialogResult = DialogResult.Cancel;
			Popup();
			Assert.Equal( Resources.EF010, TestEnv.Messages.Last() );
			TestEnv.Answer = p =>
			{
				( (TextBox)TestEnv.Field( p, "textBoxPassword" ) ).Text = "wrong";
				p.DialogResult = DialogResult.OK;
			};
			Popup();
			Assert.Equal( "パスワードが違うか、暗号文が壊れています。", TestEnv.Messages.Last() );

			// 違ったパスワードは持たず、次のホットキーで尋ね直す
			TestEnv.Answer = p =>
			{
				( (TextBox)TestEnv.Field( p, "textBoxPassword" ) ).Text = "pw";
				p.DialogResult = DialogResult.OK;
			};
			int n = TestEnv.Messages.Count;
			ToolStripMenuItem x = Item( Popup().Items, "x" );
			// エラーの箱が出ている間に、窓マネージャのようにアクティブな窓を移す
			Activate( target_.Handle, false );
			x.PerformClick();
			Assert.True( WinStub.Pump( () => TestEnv.Messages.Count > n, 10000 ) );
			// Running a program that does not exist reports EF003.
			Assert.StartsWith( Resources.EF003, TestEnv.Messages.Last() );
			// 箱の後も次のホットキーでメニューが開く
			Popup().Close();
			Assert.True( WinStub.Pump( () => !f_.Visible ) );
		}

		[Fact]
		public void Hotkeys_AFailedRegistrationShowsEF002()
		{
			// A directory placed where the stub keeps the hotkey.1 file makes the registration of
			// hotkey 1 fail.
			string busy = Path.Combine( WinStub.StateDir, "hotkey.1" );
			File.Delete( busy );
			Directory.CreateDirectory( busy );
			try
			{
				// The form only needs to start. It is disposed at once, together with its history
				// form.
				using( MainForm g = TestEnv.StartMainForm() ) ( (Form)TestEnv.Field( g, "historyForm_" ) ).Dispose();
			}
			finally
			{
				Directory.Delete( busy );
			}
			Assert.Contains( Resources.EF002, TestEnv.Messages );
		}
	}
}
