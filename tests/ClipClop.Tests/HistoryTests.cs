/*
 * Tests the history window by starting MainForm with a given setting string, feeding it clipboard
 * changes and checking the lists, the tray icon and the files written on exit. Run owns each
 * test's lifecycle: it resets the environment, deletes the saved history, image and buffer files
 * unless asked to keep them, starts MainForm, runs the body, then waits for the shared blink timer
 * before disposing both forms. Clipboard input arrives in one of two ways: Copy sends the stub's
 * clipboard message and waits for the list to change, while Notify calls the form's handler
 * directly, so its effect is already there when the call returns. SaveAs answers the save dialog
 * that a menu click opens, through TestEnv.Answer. Private fields and methods are reached by
 * reflection through TestEnv.Field and TestEnv.Call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CaLib.User;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.User;
using ClipClop.View;
using Xunit;

namespace ClipClop.Tests
{
	/// <summary>クリップボードの取り込みと履歴ウィンドウ（テキスト・ファイル一覧・画像・バッファー・スクリプト・履歴の引き継ぎ）</summary>
	public class HistoryTests
	{
		/// <summary>
		/// Full path of a saved data file (history, image or buffer) in the application data
		/// folder.
		/// </summary>
		static string Data( string name )
		{
			return Path.Combine( AplSetting.APP_DATA_FOLDER_, name );
		}

		/// <summary>設定文字列 apl で起動して body を実行する。keep でなければ前の履歴ファイルを消してから起動する。</summary>
		static void Run( string apl, Action<MainForm, HistoryForm> body, bool keep = false )
		{
			TestEnv.Init();
			// The second run of the exit test passes keep so that it reads back the files the
			// first run saved.
			if( !keep )
			{
				foreach( string n in new[] { Settings.Default.HistoryFileName, Settings.Default.ImageFileName, Settings.Default.BufferFileName } ) File.Delete( Data( n ) );
			}
			// The setting string is set only while MainForm starts and is cleared right after, so
			// it does not carry over into the next test.
			Settings.Default.AplSetting = apl;
			MainForm f = TestEnv.StartMainForm();
			Settings.Default.AplSetting = "";
			HistoryForm h = (HistoryForm)TestEnv.Field( f, "historyForm_" );
			try
			{
				body( f, h );
			}
			finally
			{
				// 点滅は共有のタイマーなので、次のテストの前に戻り終わるのを待つ。
				WinStub.Pump( () => !(bool)TestEnv.Field( typeof( MainForm ).GetField( "notifyIconTimer_", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null ), "working_" ) );
				h.Dispose();
				f.Dispose();
			}
		}

		/// <summary>よそでコピーされたとして、Windows の代役から WM_DRAWCLIPBOARD を届ける。</summary>
		static void Copy( string text, ListBox list )
		{
			// Records the count and the head object before copying. When the list is already full
			// (for example MaxHistory=3 with three entries), a new copy leaves the count at 3 and
			// only the head changes, so both are checked. The assertion fails if neither changes
			// before Pump gives up.
			int n = list.Items.Count;
			object head = n > 0 ? list.Items[0] : null;
			Clipboard.SetText( text );
			WinStub.Send( "clipboard" );
			Assert.True( WinStub.Pump( () => list.Items.Count != n || n > 0 && list.Items[0] != head ) );
		}

		/// <summary>Mono のクリップボードを通らない内容を、ClipboardViewer の通知として渡す。</summary>
		static void Notify( MainForm f, string format, object data )
		{
			// The viewer field is passed as the sender and the data object holds a single format,
			// the same shape as a real notification.
			TestEnv.Call( f, "OnClipBoardNotify", TestEnv.Field( f, "cpViewer_" ), new ClipboardEventNotifyArgs( new DataObject( format, data ) ) );
		}

		static T Get<T>( object o, string name )
		{
			return (T)TestEnv.Field( o, name );
		}

		static Color Px( Icon i )
		{
			// Icons are compared by one sampled pixel, because each resource access and each icon
			// swap yields a different Icon object.
			return i.ToBitmap().GetPixel( 8, 8 );
		}

		static Bitmap Fill( Color c, int w = 200, int h = 100 )
		{
			Bitmap b = new Bitmap( w, h );
			using( Graphics g = Graphics.FromImage( b ) ) g.Clear( c );
			return b;
		}

		static IEnumerable<Control> All( Control c )
		{
			// Flattens the control tree depth first, putting each parent before its children, so
			// dialog fields can be found at any nesting depth.
			return c.Controls.Cast<Control>().SelectMany( x => new[] { x }.Concat( All( x ) ) );
		}

		/// <summary>保存ダイアログにファイル名 dir/name を入れて保存を押す。既定の名前を返す。</summary>
		static string SaveAs( Action click, string path )
		{
			string shown = null;
			// 前に保存したフォルダから開く（Mono のダイアログは初期フォルダが仮想の Desktop だとフルパスでも保存しない）
			Settings.Default.InitialDirectoryTextFile = Settings.Default.InitialDirectoryImageFile = Path.GetDirectoryName( path );
			TestEnv.Answer = d =>
			{
				// The file name box is taken to be the first editable (DropDown style) combo box.
				// Its text is read before it is overwritten, so the return value is the name the
				// dialog proposed.
				ComboBox name = All( d ).OfType<ComboBox>().First( c => c.DropDownStyle == ComboBoxStyle.DropDown );
				shown = name.Text;
				name.Text = path;
				All( d ).OfType<Button>().First( b => b.Text.Contains( "Save" ) ).PerformClick();
			};
			click();
			// Cleared so that later dialogs are no longer answered automatically.
			TestEnv.Answer = null;
			return shown;
		}

		static string[] Items( ListBox l )
		{
			// Entries are compared by their ToString text.
			return l.Items.Cast<object>().Select( o => o.ToString() ).ToArray();
		}

		[Fact]
		public void Text_GoesToHead_EmptySkipped_MaxHistoryKept_IconBlinks_TrayItemStopsAndResumesCapture()
		{
			// MaxHistory=3 makes the fourth copy push out the oldest entry.
			Run( "MaxHistory=3", ( f, h ) =>
			{
				NotifyIcon icon = Get<NotifyIcon>( f, "notifyIcon" );
				// The normal icon is saved so that the end of the blink can be detected.
				Icon active = icon.Icon;
				Copy( "一つ目", h.listBoxHistory );
				Assert.Equal( Px( Resources.paste_yellow ), Px( icon.Icon ) );
				Assert.True( WinStub.Pump( () => icon.Icon == active ) );

				// An empty text notification adds nothing, so the history still holds one entry.
				Notify( f, DataFormats.UnicodeText, "" );
				Assert.Single( h.History );
				foreach( string s in new[] { "二", "三", "四" } ) Copy( s, h.listBoxHistory );
				// The result is newest first, and the first entry has been pushed out by the limit
				// of three.
				Assert.Equal( new[] { "四", "三", "二" }, Items( h.listBoxHistory ) );

				// The tray item turns capturing off. Pump is expected to return false, meaning the
				// head stayed "四" for the full 700 ms after a copy.
				TestEnv.Click( f, "HistoryToolStripMenuItem" );
				Assert.Equal( Px( Resources.pasteDark ), Px( icon.Icon ) );
				Clipboard.SetText( "止めている間" );
				WinStub.Send( "clipboard" );
				Assert.False( WinStub.Pump( () => (string)h.History[0] != "四", 700 ) );

				TestEnv.Click( f, "HistoryToolStripMenuItem" );
				Assert.Equal( Px( Resources.pasteActive ), Px( icon.Icon ) );
				Copy( "再開", h.listBoxHistory );
				Assert.Equal( "再開", h.History[0] );
			} );
		}

		[Fact]
		public void FileList_EachPathAnEntryWhileCheckFileList_Image_ThumbnailOnImageTab_MaxImageKept_NoBufferTabWhenOff()
		{
			// Image history is enabled with at most 2 images and a thumbnail height of 40, and the
			// buffer is turned off.
			Run( "imageHistoryOptions_=有効,2,40\nbUseBufferText_=False", ( f, h ) =>
			{
				// With the buffer off, the buffer tab page is removed from the tab control.
				Assert.DoesNotContain( Get<TabPage>( h, "tabPage2" ), Get<TabControl>( h, "tabControl" ).TabPages.Cast<TabPage>() );
				Clipboard.SetFileDropList( new StringCollection { "/tmp/a.txt", "/tmp/b.txt" } );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => h.History.Count == 2 ) );
				// Each path in the file list becomes its own entry, so the last path ends up on
				// top.
				Assert.Equal( new[] { "/tmp/b.txt", "/tmp/a.txt" }, Items( h.listBoxHistory ) );
				// With bCheckFileList_ off, a file drop notification adds nothing.
				Get<AplSetting>( f, "setting_" ).bCheckFileList_ = false;
				Notify( f, DataFormats.FileDrop, new[] { "/tmp/c.txt" } );
				Assert.Equal( 2, h.History.Count );

				Bitmap[] imgs = { Fill( Color.Red ), Fill( Color.Lime ), Fill( Color.Blue ) };
				foreach( Bitmap b in imgs ) Notify( f, DataFormats.Bitmap, b );
				PictureLimitedListBox p = h.listBoxPicture;
				// Three images with a limit of 2: Blue is newest, Lime is second and Red is
				// dropped. The stored original is the very object that was passed in, and only the
				// thumbnail is scaled to height 40.
				Assert.Equal( 2, p.Items.Count );
				PictureLimitedListBox.ImagePair head = (PictureLimitedListBox.ImagePair)p.Items[0];
				Assert.Same( imgs[2], head.original_ );
				Assert.Equal( 40, head.thumbnail_.Height );
				Assert.Same( imgs[1], ( (PictureLimitedListBox.ImagePair)p.Items[1] ).original_ );
			} );
		}

		[Fact]
		public void HistoryCommands_MoveHead_RemoveNewLines_Edit_Save_Delete_DeleteAll()
		{
			Run( "", ( f, h ) =>
			{
				ClipboardListBox l = h.listBoxHistory;
				// The list is now d, "b\r\nc", a, so index 1 is the two-line entry.
				foreach( string s in new[] { "a", "b\r\nc", "d" } ) Copy( s, l );
				l.SelectedIndex = 1;
				// The command only puts "bc" on the clipboard. The list changes once the stub's
				// clipboard message is handled: the two-line entry is replaced by "bc" at the head
				// and the count stays 3.
				TestEnv.Click( h, "改行を削除して先頭へToolStripMenuItem" );
				Assert.Equal( "bc", Clipboard.GetText() );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => l.Items.Count == 3 ) );
				Assert.Equal( new[] { "bc", "d", "a" }, Items( l ) );

				l.SelectedIndex = 2;
				// Moving "a" from index 2 to the head gives a, bc, d.
				TestEnv.Click( h, "先頭に移動ToolStripMenuItem" );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => l.Items.Count == 3 ) );
				Assert.Equal( new[] { "a", "bc", "d" }, Items( l ) );

				foreach( int i in new[] { 1, 0 } )
				{
					TestEnv.Answer = d => { ( (EditHistoryForm)d ).HistoryString = "E" + i; d.DialogResult = DialogResult.OK; };
					l.SelectedIndex = i;
					TestEnv.Click( h, "編集toolStripMenuItem" );
				}
				TestEnv.Answer = null;
				Assert.Equal( new[] { "E1", "d" }, Items( l ) );
				Assert.Equal( "E0", Clipboard.GetText() );
				WinStub.Send( "clipboard" );
				Assert.True( WinStub.Pump( () => l.Items.Count == 3 ) );
				Assert.Equal( "E0", l.Items[0] );

				string dir = Path.Combine( TestEnv.Home, "hist-save" );
				Directory.CreateDirectory( dir );
				l.SelectedIndex = 1;
				string shown = SaveAs( () => TestEnv.Click( h, "ファイルに保存toolStripMenuItem" ), Path.Combine( dir, "e1.txt" ) );
				// The proposed file name comes from the entry text. The file itself is written
				// with a UTF-8 byte order mark followed by the text.
				Assert.Equal( "E1.txt", shown );
				Assert.Equal( new byte[] { 0xEF, 0xBB, 0xBF, (byte)'E', (byte)'1' }, File.ReadAllBytes( Path.Combine( dir, "e1.txt" ) ) );

				l.SelectedIndex = 0;
				// The list is E0, E1, d, and deleting index 0 leaves E1, d.
				TestEnv.Click( h, "削除ToolStripMenuItem" );
				Assert.Equal( new[] { "E1", "d" }, Items( l ) );
				l.SelectedIndex = 0;
				TestEnv.Click( h, "全て削除toolStripMenuItem" );
				Assert.Empty( l.Items );
				// Once the list is empty nothing is selected, so the delete command is disabled.
				Assert.False( Get<ToolStripItem>( h, "削除ToolStripMenuItem" ).Enabled );
			} );
		}

		[Fact]
		public void ImageCommands_MoveHead_Delete_SaveAsByExtension_DeleteAll()
		{
			Run( "", ( f, h ) =>
			{
				PictureLimitedListBox p = h.listBoxPicture;
				Bitmap[] imgs = { Fill( Color.Red ), Fill( Color.Lime ), Fill( Color.Blue ) };
				foreach( Bitmap b in imgs ) Notify( f, DataFormats.Bitmap, b );
				// The list is Blue, Lime, Red. Moving Red to the head takes it out of the list
				// without capturing it again, so 2 images remain, and the Red bitmap is still
				// readable, so it was not disposed.
				p.SelectedIndex = 2;
				TestEnv.Click( p, "toolStripMenuItem先頭に移動" );
				Assert.Equal( 2, p.Items.Count );
				Assert.Equal( Color.Red.ToArgb(), imgs[0].GetPixel( 1, 1 ).ToArgb() );

				p.SelectedIndex = 1;
				// The list is now Blue, Lime. Deleting Lime disposes its bitmap, so reading a
				// pixel from it throws.
				TestEnv.Click( p, "toolStripMenuItem削除" );
				Assert.Single( p.Items );
				Assert.Throws<ArgumentException>( () => imgs[1].GetPixel( 1, 1 ) );

				string path = Path.Combine( TestEnv.Home, "hist-pic.jpg" );
				p.SelectedIndex = 0;
				// The image format follows the file extension, so a .jpg name produces JPEG data.
				SaveAs( () => TestEnv.Click( p, "toolStripMenuItemファイルに保存" ), path );
				using( Image img = Image.FromFile( path ) ) Assert.Equal( ImageFormat.Jpeg.Guid, img.RawFormat.Guid );

				TestEnv.Click( p, "toolStripMenuItem全て削除" );
				Assert.Empty( p.Items );
			} );
		}

		[Fact]
		public void Exit_SavesHistoryImagesAndBuffer_NextStartReadsThemInOrder()
		{
			// MaxBufferText=2 keeps only the two newest buffer entries.
			Run( "MaxBufferText=2", ( f, h ) =>
			{
				ClipboardListBox l = h.listBoxHistory;
				ListBox buf = Get<ListBox>( h, "listBoxBuffer" );
				foreach( string s in new[] { "one", "two", "three" } )
				{
					Copy( s, l );
					l.SelectedIndex = 0;
					TestEnv.Click( h, "toolStripMenuItemToBuffer" );
				}
				Assert.Equal( new[] { "three", "two" }, Items( buf ) );
				buf.SelectedIndex = 1;
				// The protected double-click handler is invoked directly. It puts the selected
				// buffer entry on the clipboard.
				TestEnv.Call( buf, "OnMouseDoubleClick", new MouseEventArgs( MouseButtons.Left, 2, 5, 5, 0 ) );
				Assert.Equal( "two", Clipboard.GetText() );

				Notify( f, DataFormats.Bitmap, Fill( Color.Red ) );
				Notify( f, DataFormats.Bitmap, Fill( Color.Blue ) );
				// Calling the closing handler saves the state. The two captured images end up as
				// two files in the image folder.
				TestEnv.Call( f, "MainForm_FormClosing", f, new FormClosingEventArgs( CloseReason.ApplicationExitCall, false ) );
				Assert.Equal( 2, Directory.GetFiles( PictureLimitedListBox.IMAGEDIRECOTRY_ ).Length );
			} );
			// 暗号化された定型文のパスワードを起動時に取り消しても、履歴は読む
			string template = AplSetting.Create( "" ).templateFilePath_;
			XmlCipheredDocument d = new XmlCipheredDocument();
			d.Read( template );
			d.SetEncryptionAttribute( true );
			d.SaveTo( template, "pw" );
			TestEnv.Answer = p => p.DialogResult = DialogResult.Cancel;
			try
			{
				Run( "MaxBufferText=2", ( f, h ) =>
				{
					// The cancelled password is reported as EF010, yet the history, buffer and
					// images saved earlier are still loaded, newest first.
					Assert.Equal( Resources.EF010, TestEnv.Messages.Last() );
					Assert.Equal( new[] { "three", "two", "one" }, Items( h.listBoxHistory ) );
					Assert.Equal( new[] { "three", "two" }, Items( Get<ListBox>( h, "listBoxBuffer" ) ) );
					Assert.Equal( new[] { Color.Blue.ToArgb(), Color.Red.ToArgb() },
						h.listBoxPicture.Items.Cast<PictureLimitedListBox.ImagePair>().Select( ip => ( (Bitmap)ip.original_ ).GetPixel( 1, 1 ).ToArgb() ) );
				}, true );
			}
			finally
			{
				TestEnv.Answer = null;
				lock( TestEnv.Messages ) TestEnv.Messages.Clear();
				File.Delete( template );
			}
			// The saved files are deleted so that later tests start with an empty history.
			foreach( string n in new[] { Settings.Default.HistoryFileName, Settings.Default.ImageFileName, Settings.Default.BufferFileName } ) File.Delete( Data( n ) );
		}

		[Fact]
		public void Script_RewritesCopiedText_AFailureIsLoggedAndTheOriginalKept_MissingFilesReadAsNothing()
		{
			string dir = Path.Combine( TestEnv.Home, "hist-scripts" );
			Directory.CreateDirectory( dir );
			// rw.py upper-cases the text and appends "!". bad.py refers to an undefined name.
			// memo.txt is not a script and must not be listed.
			File.WriteAllText( Path.Combine( dir, "rw.py" ), "clipboard_text = clipboard_text.upper() + '!'\n" );
			File.WriteAllText( Path.Combine( dir, "bad.py" ), "clipboard_text = undefined_name\n" );
			File.WriteAllText( Path.Combine( dir, "memo.txt" ), "x" );
			Run( "", ( f, h ) =>
			{
				Get<AplSetting>( f, "setting_" ).sriptFileFolder_ = dir;
				TestEnv.Call( f, "UpdateScriptManager" );
				ComboBox combo = Get<ComboBox>( h, "comboBoxScriptFile" );
				// The first combo box item is the no-script entry. The remaining items are sorted
				// before comparing, so the order in which files are listed does not matter.
				Assert.Equal( new[] { "bad.py", "rw.py" }, combo.Items.Cast<string>().Skip( 1 ).OrderBy( s => s ) );

				combo.SelectedItem = "rw.py";
				Copy( "abc", h.listBoxHistory );
				Assert.Equal( "ABC!", h.History[0] );

				ActionLogManager log = Get<ActionLogManager>( f, "logManager_" );
				int n = log.Count;
				combo.SelectedItem = "bad.py";
				// When the script fails, the original text is kept and the error is logged with
				// the "[script] " prefix and the Python error text.
				Copy( "xyz", h.listBoxHistory );
				Assert.Equal( "xyz", h.History[0] );
				Assert.StartsWith( "[script] ", log[n].Msg );
				Assert.Contains( "undefined_name", log[n].Msg );

				// 無いフォルダは（スクリプトなし）だけにする
				Get<AplSetting>( f, "setting_" ).sriptFileFolder_ = Path.Combine( dir, "none" );
				TestEnv.Call( f, "UpdateScriptManager" );
				Assert.Equal( new[] { Resources.CmbNoScript }, combo.Items.Cast<string>() );
				Assert.Equal( "", h.ScriptFile );

				// Reading from paths that do not exist leaves the history as it was, with 2
				// entries.
				h.Read( Path.Combine( dir, "none" ) );
				h.ReadImage( Path.Combine( dir, "none" ) );
				h.ReadBuffer( Path.Combine( dir, "none" ) );
				Assert.Equal( 2, h.History.Count );
			} );
		}
	}
}
