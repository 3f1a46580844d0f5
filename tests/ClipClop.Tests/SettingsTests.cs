/*
 * Tests the settings dialog, the action log window, the about box, help and quitting, each against
 * a MainForm started by Run. Run waits for the form to hide after startup, and always clears
 * Answer and disposes both forms. Dialogs opened by menu items are answered through Dialog, which
 * cancels the dialog when the answer throws and then rethrows the exception on the test thread.
 * Property grid rows are found by descriptor name and set through the grid entry's own SetValue,
 * the same path as typing, so range checks apply. Reset clears the persisted settings these tests
 * touch, and hotkey registrations are read back from the stub's state files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using CaLib.User;
using ClipClop.Model;
using ClipClop.Model.ImageHistory;
using ClipClop.Properties;
using ClipClop.View;
using Xunit;

namespace ClipClop.Tests
{
	/// <summary>設定ダイアログ・動作ログ・バージョン情報・ヘルプ・終了</summary>
	public class SettingsTests
	{
		static void Run( Action<MainForm, HistoryForm> body )
		{
			MainForm f = TestEnv.StartMainForm();
			HistoryForm h = (HistoryForm)TestEnv.Field( f, "historyForm_" );
			try
			{
				// Allows WaitBeforeHide plus 3 s for MainForm to hide after startup.
				Assert.True( WinStub.Pump( () => !f.Visible, Settings.Default.WaitBeforeHide + 3000 ) );
				body( f, h );
			}
			finally
			{
				TestEnv.Answer = null;
				h.Dispose();
				f.Dispose();
			}
		}

		/// <summary>a.py（大文字にする）と bad.py（例外）を置いたスクリプトフォルダ</summary>
		static string Scripts()
		{
			string d = Directory.CreateDirectory( Path.Combine( TestEnv.Home, "settings-scripts" ) ).FullName;
			File.WriteAllText( Path.Combine( d, "a.py" ), "clipboard_text = clipboard_text.upper()\n" );
			File.WriteAllText( Path.Combine( d, "bad.py" ), "raise Exception('bad script')\n" );
			return d;
		}

		static void Reset()
		{
			// Clears the saved setting string, the last script and the history window geometry,
			// and puts the log limit back to 1000.
			Settings.Default.AplSetting = Settings.Default.LastScriptFilename = Settings.Default.WindowGeometryHistoryForm = "";
			Settings.Default.ActionLogMax = 1000;
		}

		static GridItem Item( GridItem parent, string name )
		{
			// Depth-first search by property name over every row below parent. Returns null when
			// no row matches.
			foreach( GridItem i in parent.GridItems )
			{
				GridItem found = i.PropertyDescriptor?.Name == name ? i : Item( i, name );
				if( found != null ) return found;
			}
			return null;
		}

		static GridItem Item( PropertyGrid g, string name )
		{
			// Climbs from the selected row up to the root, so the search covers every category.
			GridItem root = g.SelectedGridItem;
			while( root.Parent != null ) root = root.Parent;
			return Item( root, name );
		}

		/// <summary>利用者が入力したのと同じく、グリッドの行に値を設定する（拒まれたら false）。</summary>
		static bool Edit( PropertyGrid g, string name, object value )
		{
			GridItem i = Item( g, name );
			object[] args = { value, null };
			// Calls SetValue(object, out string) on the row's runtime type. The out argument
			// receives the error text, and the bool result is false when the grid refuses the
			// value.
			return (bool)i.GetType().GetMethod( "SetValue", new[] { typeof( object ), typeof( string ).MakeByRefType() } ).Invoke( i, args );
		}

		/// <summary>メニュー項目を押し、開いたダイアログに answer で答える（失敗してもダイアログは閉じる）。</summary>
		static void Dialog( MainForm f, string item, Action<Form> answer )
		{
			Exception error = null;
			TestEnv.Answer = form =>
			{
				// Without the catch, a failing assertion inside the answer would leave the modal
				// dialog open. Cancelling closes it, and Capture().Throw() rethrows the original
				// exception with its stack trace once the click returns.
				try
				{
					answer( form );
				}
				catch( Exception e )
				{
					error = e;
					form.DialogResult = DialogResult.Cancel;
				}
			};
			TestEnv.Click( f, item );
			if( error != null ) ExceptionDispatchInfo.Capture( error ).Throw();
		}

		static int Max( object list )
		{
			// Reads the private limit field of LimitedListBox.
			return (int)typeof( LimitedListBox ).GetField( "max_", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( list );
		}

		static string Hotkey( int id )
		{
			// The stub records each registered hotkey in a file named hotkey.<id>.
			return File.ReadAllText( Path.Combine( WinStub.StateDir, "hotkey." + id ) ).Trim();
		}

		[Fact]
		public void SettingOk_AppliesHotkeysHistoryWindowAndScripts_AndTheNextStartReadsThemBack()
		{
			string scripts = Scripts(), saved = null;
			Reset();
			try
			{
				Run( ( f, h ) =>
				{
					AplSetting before = (AplSetting)TestEnv.Field( f, "setting_" );
					Font font = new Font( FontFamily.GenericMonospace, 12 );
					Dialog( f, "SettingToolStripMenuItem", form =>
					{
						SettingForm s = (SettingForm)form;
						PropertyGrid g = (PropertyGrid)TestEnv.Field( s, "propertyGrid" );
						// The dialog edits a copy of the setting, not the live object.
						Assert.NotSame( before, s.Setting );
						Assert.Equal( "履歴の最大数", Item( g, "MaxHistory" ).Label );
						Assert.Equal( Resources.PGDescriptionMaxImage, Item( g, "MaxImage" ).PropertyDescriptor.Description );
						GridItem images = Item( g, "imageHistoryOptions_" );
						Assert.True( images.Expandable );
						Assert.Equal( new[] { "bEnable_", "ItemHeight", "MaxImage" }, images.GridItems.Cast<GridItem>().Select( i => i.PropertyDescriptor.Name ).OrderBy( n => n ) );
						// 画像を残さないときは数と高さの行が消える
						Assert.True( Edit( g, "bEnable_", false ) );
						Assert.Equal( "bEnable_", Item( g, "imageHistoryOptions_" ).GridItems.Cast<GridItem>().Single().PropertyDescriptor.Name );
						Assert.True( Edit( g, "MaxHistory", "30" ) && Edit( g, "MaxBufferText", "5" ) && Edit( g, "Opacity", "0.8" ) );
						Assert.True( Edit( g, "bAlwaysTop_", true ) && Edit( g, "bUseBufferText_", false ) && Edit( g, "WindowFont_", font ) );
						Assert.True( Edit( g, "HotkeyActive", Keys.Control | Keys.Shift | Keys.Z ) && Edit( g, "sriptFileFolder_", scripts ) );
						( (TextBox)TestEnv.Field( s, "textBoxPassword" ) ).Text = "pw";
						s.DialogResult = DialogResult.OK;
					} );

					saved = Settings.Default.AplSetting;
					Assert.Equal( TestEnv.Field( f, "setting_" ).ToString(), saved );
					Assert.Contains( "MaxHistory=30", saved );
					Assert.Equal( "pw", TestEnv.Field( f, "templateFilePassword_" ) );
					// " 6 90" is Control (2) plus Shift (4) as the modifier, followed by the key
					// code of Z (90).
					Assert.EndsWith( " 6 90", Hotkey( 0 ) );
					Assert.EndsWith( " 3 68", Hotkey( 1 ) );
					Assert.True( h.TopMost );
					Assert.Equal( 0.8, h.Opacity, 2 );
					Assert.Equal( font, h.listBoxHistory.Font );
					// The history window takes the new limits, font, opacity and TopMost. Turning
					// the buffer off leaves a single tab.
					Assert.Equal( 30, Max( h.listBoxHistory ) );
					Assert.Equal( 5, Max( TestEnv.Field( h, "listBoxBuffer" ) ) );
					Assert.Single( ( (TabControl)TestEnv.Field( h, "tabControl" ) ).TabPages );
					Assert.Equal( new[] { Resources.CmbNoScript, "a.py", "bad.py" }, ( (ComboBox)TestEnv.Field( h, "comboBoxScriptFile" ) ).Items.Cast<string>() );
				} );
				// 次の起動は同じ設定を AplSetting.Create で読み戻す
				Run( ( f, h ) =>
				{
					Assert.Equal( saved, TestEnv.Field( f, "setting_" ).ToString() );
					Assert.True( h.TopMost );
					Assert.Single( ( (TabControl)TestEnv.Field( h, "tabControl" ) ).TabPages );
					Assert.EndsWith( " 6 90", Hotkey( 0 ) );
				} );
			}
			finally
			{
				Reset();
			}
		}

		[Fact]
		public void SettingForm_RefusesOutOfRangeValues_AndCancelChangesNothing()
		{
			Reset();
			Run( ( f, h ) =>
			{
				string text = TestEnv.Field( f, "setting_" ).ToString(), hotkey = Hotkey( 0 );
				Dialog( f, "SettingToolStripMenuItem", form =>
				{
					SettingForm s = (SettingForm)form;
					PropertyGrid g = (PropertyGrid)TestEnv.Field( s, "propertyGrid" );
					// MaxHistory 5000, Opacity 0.05 and MaxImage 26 are out of range, so the grid
					// refuses them. Setting MaxBufferText to 0 directly throws instead.
					Assert.False( Edit( g, "MaxHistory", "5000" ) );
					Assert.False( Edit( g, "Opacity", "0.05" ) );
					Assert.False( Edit( g, "MaxImage", "26" ) );
					Assert.Throws<ArgumentOutOfRangeException>( () => s.Setting.MaxBufferText = 0 );
					// Refused edits leave the setting text unchanged.
					Assert.Equal( text, s.Setting.ToString() );
					Assert.True( Edit( g, "MaxHistory", "30" ) && Edit( g, "HotkeyActive", Keys.Control | Keys.Shift | Keys.Z ) && Edit( g, "bUseBufferText_", false ) );
					// Cancel discards the accepted edits as well. The live setting, the saved
					// string, hotkey 0, the history limit (50 by default) and all three tabs stay
					// as they were.
					s.DialogResult = DialogResult.Cancel;
				} );
				Assert.Equal( text, TestEnv.Field( f, "setting_" ).ToString() );
				Assert.Equal( "", Settings.Default.AplSetting );
				Assert.Equal( hotkey, Hotkey( 0 ) );
				Assert.Equal( 50, Max( h.listBoxHistory ) );
				Assert.Equal( 3, ( (TabControl)TestEnv.Field( h, "tabControl" ) ).TabPages.Count );
			} );
		}

		[Fact]
		public void ImageHistoryOptions_BadStringThrowsEF013_AndSettingsKeepTheDefaultsForUnreadableValues()
		{
			// The bad strings are: only two fields, a count that is not a number, and a height of
			// 70000. Each throws with EF013 formatted with the string.
			foreach( string bad in new[] { "有効,10", "有効,x,100", "有効,10,70000" } )
			{
				ArgumentException e = Assert.Throws<ArgumentException>( () => new ImageHistoryOptions().Decode( bad ) );
				Assert.StartsWith( string.Format( Resources.EF013, bad ), e.Message );
			}
			// Values that cannot be read keep their defaults: the image option becomes On,10,100
			// and MaxHistory 5000 stays at 50. The valid Opacity 0.5 in the same string is still
			// applied.
			AplSetting s = AplSetting.Create( "imageHistoryOptions_=有効,x,100\nMaxHistory=5000\nOpacity=0.5" );
			Assert.Equal( Resources.PValueOn + ",10,100", s.imageHistoryOptions_.Encode() );
			Assert.Equal( 50, s.MaxHistory );
			Assert.Equal( 0.5, s.Opacity );
		}

		[Fact]
		public void LogForm_ListsTimeAndMessage_FollowsScriptErrors_KeepsActionLogMax_AndOpensAgain()
		{
			Reset();
			// A limit of 3 log entries, with bad.py as the last script, so every capture logs a
			// script error.
			Settings.Default.ActionLogMax = 3;
			Settings.Default.LastScriptFilename = "bad.py";
			Settings.Default.AplSetting = "sriptFileFolder_=" + Scripts();
			try
			{
				Run( ( f, h ) =>
				{
					TestEnv.Click( f, "動作ログToolStripMenuItem" );
					LogForm log = (LogForm)TestEnv.Field( f, "logForm_" );
					ListView v = (ListView)TestEnv.Field( log, "listView" );
					Func<string[]> messages = () => v.Items.Cast<ListViewItem>().Select( i => i.SubItems[1].Text ).ToArray();
					Assert.True( log.Visible );
					Assert.All( v.Items.Cast<ListViewItem>(), i => DateTime.Parse( i.SubItems[0].Text ) );
					Assert.StartsWith( "[action] start [", messages()[0] );
					Assert.StartsWith( "[action] load [", messages()[1] );
					foreach( string text in new[] { "one", "two" } )
					{
						int n = h.History.Count;
						Clipboard.SetText( text );
						WinStub.Send( "clipboard" );
						// Each capture runs bad.py, so up to 30 s is allowed.
						Assert.True( WinStub.Pump( () => h.History.Count > n, 30000 ) );
					}
					Assert.True( WinStub.Pump( () => messages().Last() == "[script] bad script" ) );
					// The start entry has been dropped by the limit of 3, leaving the load entry
					// and two script errors.
					Assert.Equal( new[] { "[script] bad script", "[script] bad script" }, messages().Skip( 1 ) );
					Assert.StartsWith( "[action] load [", messages()[0] );

					log.Close();
					// Closing the log window clears the field, and opening it again shows the same
					// three entries.
					Assert.Null( TestEnv.Field( f, "logForm_" ) );
					TestEnv.Click( f, "動作ログToolStripMenuItem" );
					using( LogForm again = (LogForm)TestEnv.Field( f, "logForm_" ) )
					{
						Assert.True( again.Visible );
						Assert.Equal( 3, ( (ListView)TestEnv.Field( again, "listView" ) ).Items.Count );
					}
				} );
			}
			finally
			{
				Reset();
			}
		}

		[Fact]
		public void About_ShowsNameAndVersion_AndHelpHandsTheReadmeBesideTheProgramToTheOpener()
		{
			string opened = TestEnv.Opener(), cwd = Environment.CurrentDirectory;
			// 起動スクリプトと同じく、プログラムのフォルダで動かす
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Reset();
			try
			{
				Run( ( f, h ) =>
				{
					string[] labels = null;
					Dialog( f, "aboutAToolStripMenuItem", form =>
					{
						labels = new[] { "labelProduct", "labelVersion" }.Select( n => ( (Label)TestEnv.Field( form, n ) ).Text ).ToArray();
						form.DialogResult = DialogResult.OK;
					} );
					Assert.Equal( "ClipClop", labels[0] );
					// The version label has the form "バージョン" followed by three dot-separated
					// numbers.
					Assert.Matches( @"^バージョン \d+\.\d+\.\d+$", labels[1] );

					int messages = TestEnv.Messages.Count;
					TestEnv.Click( f, "helpGToolStripMenuItem" );
					Assert.True( WinStub.Pump( () => File.Exists( opened ), 10000 ) );
					string readme = File.ReadAllText( opened ).Trim();
					// Help hands the opener the full path of the README.md next to the program and
					// shows no message box.
					Assert.Equal( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "README.md" ), readme );
					Assert.StartsWith( "# ClipClop", File.ReadAllText( readme ) );
					Assert.Equal( messages, TestEnv.Messages.Count );
				} );
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
		}

		[Fact]
		public void Exit_SavesLastScriptGeometryHistoryAndBuffer_AndClosingTheHistoryWindowOnlyHidesIt()
		{
			Reset();
			Settings.Default.AplSetting = "sriptFileFolder_=" + Scripts();
			// a.py is taken as the last script, so the history window starts with it selected.
			Settings.Default.LastScriptFilename = "a.py";
			foreach( string n in new[] { Settings.Default.HistoryFileName, Settings.Default.BufferFileName } ) File.Delete( Path.Combine( AplSetting.APP_DATA_FOLDER_, n ) );
			string geometry = null;
			try
			{
				Run( ( f, h ) =>
				{
					Assert.Equal( "a.py", h.ScriptFile );
					h.Close();
					// Closing the history window only hides it. Open shows the same form again.
					Assert.False( h.Visible || h.IsDisposed );
					h.Open();
					h.SetBounds( 120, 130, 420, 380 );
					geometry = FormUtil.GeometryToString( h );
					h.InsertHead( "kept text" );
					( (TextKeepListBox)TestEnv.Field( h, "listBoxBuffer" ) ).Register( "kept buffer" );
					// Cleared so that the later Reload shows quitting wrote a.py back.
					Settings.Default.LastScriptFilename = "";

					TestEnv.Click( f, "QuitToolStripMenuItem" );
					Assert.True( f.IsDisposed && h.IsDisposed );
					// Quitting disposes both forms and hides the tray icon.
					Assert.False( ( (NotifyIcon)TestEnv.Field( f, "notifyIcon" ) ).Visible );
				} );
				Settings.Default.Save(); // Program.Main は Run から戻った後に保存する
				// Reload reads back the values saved above: the last script and the window
				// geometry.
				Settings.Default.Reload();
				Assert.Equal( "a.py", Settings.Default.LastScriptFilename );
				Assert.Equal( geometry, Settings.Default.WindowGeometryHistoryForm );
				Assert.Contains( "kept buffer", File.ReadAllText( Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.BufferFileName ) ) );
				Run( ( f, h ) =>
				{
					// The next start restores the history entry, the selected script and the
					// window geometry.
					Assert.Equal( "kept text", h.History[0] );
					Assert.Equal( "a.py", h.ScriptFile );
					Assert.Equal( geometry, FormUtil.GeometryToString( h ) );
				} );
			}
			finally
			{
				Reset();
				// Saves the reset values so that the persisted settings do not carry this test's
				// changes.
				Settings.Default.Save();
			}
		}
	}
}
