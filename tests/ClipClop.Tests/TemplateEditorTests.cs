/*
 * Drives the template settings dialog opened from MainForm's tray menu, covering tree editing,
 * file menu commands, import from a local HTTP server, and saving with backups. Each test calls
 * Edit, which queues an answer and clicks the menu item. TestEnv's watcher thread then hands each
 * modal dialog to Answer, which dequeues from answers_, so nested dialogs such as name entry, file
 * choosers and passwords are answered by actions the test queued earlier, in the order the dialogs
 * open. Message boxes get MessageAnswer, and their texts are collected in TestEnv.Messages for
 * checks after the dialog closes. The constructor and Dispose copy InitialTemplate.xml over the
 * template file and delete backups, so each test starts from the same file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.User;
using ClipClop.View;
using Xunit;

namespace ClipClop.Tests
{
	/// <summary>定型文の設定（TemplateSetting）の操作と、OK での保存・バックアップ。</summary>
	public class TemplateEditorTests : IDisposable
	{
		readonly MainForm f_;
		readonly string path_, dir_;
		/// <summary>
		/// Answers for non-message dialogs, used first in first out; when it is empty, a dialog is
		/// cancelled.
		/// </summary>
		readonly Queue<Action<Form>> answers_ = new Queue<Action<Form>>();

		public TemplateEditorTests()
		{
			TestEnv.Init();
			// The template path comes from AplSetting, which resolves it under the XDG folders
			// that TestEnv has already redirected.
			path_ = AplSetting.Create( "" ).templateFilePath_;
			dir_ = Path.GetDirectoryName( path_ );
			Directory.CreateDirectory( dir_ );
			Reset();
			// This class answers message boxes Yes; Dispose puts the default back to OK.
			TestEnv.MessageAnswer = DialogResult.Yes;
			TestEnv.Answer = f => { if( answers_.Count > 0 ) answers_.Dequeue()( f ); else f.DialogResult = DialogResult.Cancel; };
			// The main form is started after Reset, so it loads the initial template.
			f_ = TestEnv.StartMainForm();
		}

		public void Dispose()
		{
			( (Form)TestEnv.Field( f_, "historyForm_" ) ).Dispose();
			f_.Dispose();
			TestEnv.Answer = null;
			TestEnv.MessageAnswer = DialogResult.OK;
			// Reset runs again so the next test class finds the initial file and no backups.
			Reset();
		}

		void Reset()
		{
			File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "InitialTemplate.xml" ), path_, true );
			foreach( string b in Backups() ) File.Delete( b );
			// Reply appends to Messages under the same lock.
			lock( TestEnv.Messages ) TestEnv.Messages.Clear();
		}

		string[] Backups()
		{
			// Backups are recognised by the configured extension in the template's folder.
			return Directory.GetFiles( dir_, "*." + Settings.Default.BackupFileExt );
		}

		/// <summary>トレイの「定型文の設定」で開き、act で操作する（act がダイアログを閉じる）。</summary>
		void Edit( Action<TemplateSetting> act )
		{
			// act runs inside the dialog's own message loop, where a thrown exception would not
			// reach the test. It is caught, the unsaved flag is cleared so closing asks nothing,
			// the dialog is cancelled, and the exception is thrown again after the click returns.
			Exception err = null;
			answers_.Enqueue( f =>
			{
				try { act( (TemplateSetting)f ); }
				catch( Exception ex ) { err = ex; TestEnv.SetField( f, "bDutyFlag_", false ); f.DialogResult = DialogResult.Cancel; }
			} );
			// The checks below rely on the click returning only after the dialog has closed.
			TestEnv.Click( f_, "templateToolStripMenuItem" );
			if( err != null ) throw new Exception( "in dialog", err );
			// Every queued answer must have been used; anything left means an expected dialog
			// never opened.
			Assert.Empty( answers_ );
		}

		/// <summary>ダイアログの項目（フィールド名と値、int はコンボの位置）を入れて OK。</summary>
		static Action<Form> Ok( params object[] kv )
		{
			return f =>
			{
				// kv holds name/value pairs. An int selects that combo box index, and anything
				// else sets Text; for example, Ok("comboBoxType", 2, "textBoxName", "n2") selects
				// index 2 and then types n2.
				for( int i = 0; i < kv.Length; i += 2 )
				{
					object c = TestEnv.Field( f, (string)kv[i] );
					if( kv[i + 1] is int ) ( (ComboBox)c ).SelectedIndex = (int)kv[i + 1];
					else ( (Control)c ).Text = (string)kv[i + 1];
				}
				f.DialogResult = DialogResult.OK;
			};
		}

		static Action<Form> FileAns( string path )
		{
			return f =>
			{
				// In the file dialog, the editable (DropDown) combo box is the path box, and the
				// first button labelled Open or Save confirms it.
				f.Controls.OfType<ComboBox>().First( c => c.DropDownStyle == ComboBoxStyle.DropDown ).Text = path;
				f.Controls.OfType<Button>().First( b => b.Text == "Open" || b.Text == "Save" ).PerformClick();
			};
		}

		static TemplateSettingTreeView Tree( TemplateSetting ts )
		{
			return (TemplateSettingTreeView)TestEnv.Field( ts, "treeView" );
		}

		static TemplateSettingTreeNode Root( TemplateSetting ts )
		{
			return (TemplateSettingTreeNode)Tree( ts ).Nodes[0];
		}

		static TemplateSettingTreeNode Node( TreeNode parent, int i )
		{
			return (TemplateSettingTreeNode)parent.Nodes[i];
		}

		static void Pick( TemplateSetting ts, TreeNode n )
		{
			// A right click through OnNodeMouseClick selects the node and refreshes which context
			// menu items are enabled.
			TestEnv.Call( Tree( ts ), "OnNodeMouseClick", new TreeNodeMouseClickEventArgs( n, MouseButtons.Right, 1, 0, 0 ) );
		}

		static void Menu( TemplateSetting ts, string item )
		{
			TestEnv.Click( ts, item + "ToolStripMenuItem" );
		}

		static bool On( TemplateSetting ts, string item )
		{
			return ( (ToolStripItem)TestEnv.Field( ts, item + "ToolStripMenuItem" ) ).Enabled;
		}

		static bool Dirty( TemplateSetting ts )
		{
			// bDutyFlag_ is the dialog's unsaved-changes flag.
			return (bool)TestEnv.Field( ts, "bDutyFlag_" );
		}

		static void Change( TemplateSetting ts, Action a )
		{
			// The flag is cleared first, so the assertion proves that a() itself set it.
			TestEnv.SetField( ts, "bDutyFlag_", false );
			a();
			Assert.True( Dirty( ts ) );
		}

		static int[] Images( TreeNode n )
		{
			return n.Nodes.Cast<TreeNode>().Select( c => c.ImageIndex ).ToArray();
		}

		static string Msg()
		{
			lock( TestEnv.Messages ) return TestEnv.Messages.Last();
		}

		static void Drop( TemplateSetting ts, TreeNode source, TreeNode target, int keys )
		{
			// The drop point is 2 pixels inside the target, converted to screen coordinates as
			// DragEventArgs expects. keys is the key state: the tests pass 8 for Ctrl (copy) and 0
			// for a plain move.
			Point p = Tree( ts ).PointToScreen( new Point( target.Bounds.X + 2, target.Bounds.Y + 2 ) );
			TestEnv.Call( Tree( ts ), "OnDragDrop", new DragEventArgs( new DataObject( source ), keys, p.X, p.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move ) );
		}

		[Fact]
		public void Tree_ShowsTheFileWithImagesValueOnClickAndContextMenuStates()
		{
			Edit( ts =>
			{
				TemplateSettingTreeNode root = Root( ts );
				Assert.Equal( 0, root.ImageIndex );
				// One image index per top-level node of InitialTemplate.xml, in file order.
				Assert.Equal( new[] { 3, 1, 2, 7, 4, 5, 6 }, Images( root ) );

				Pick( ts, Node( root, 3 ) );
				Assert.Equal( "「", ( (TextBox)TestEnv.Field( ts, "textBox" ) ).Text );
				Assert.Equal( new[] { false, true, true, true, true, false, true, true }, new[] { "追加A", "削除D", "編集E", "コピーC", "カットC", "ペーストP", "上に移動U", "下に移動" }.Select( i => On( ts, i ) ) );
				Pick( ts, root );
				Assert.True( On( ts, "追加A" ) );
				Assert.False( On( ts, "削除D" ) || On( ts, "編集E" ) || On( ts, "コピーC" ) || On( ts, "上に移動U" ) );
				Pick( ts, Node( root, 1 ) );
				Assert.False( On( ts, "編集E" ) || On( ts, "追加A" ) );
				Pick( ts, Node( root, 0 ) );
				Assert.True( On( ts, "追加A" ) && On( ts, "下に移動" ) && !On( ts, "上に移動U" ) );
				// After a copy, Paste is enabled on the root but not on the last child, which also
				// cannot move down.
				Menu( ts, "コピーC" );
				Pick( ts, Node( root, 6 ) );
				Assert.False( On( ts, "下に移動" ) || On( ts, "ペーストP" ) );
				Pick( ts, root );
				Assert.True( On( ts, "ペーストP" ) );
				// Cancelling with nothing changed must not ask anything, so no messages are
				// expected.
				ts.DialogResult = DialogResult.Cancel;
			} );
			Assert.Empty( TestEnv.Messages );
		}

		[Fact]
		public void Editing_AddEditDeleteCopyPasteMoveDragAndDrop_MarksUnsavedAndCloseAsks()
		{
			Edit( ts =>
			{
				TemplateSettingTreeNode root = Root( ts );
				TreeNode folder = root.Nodes[0], memo = root.Nodes[4];
				// D&D: 移動、Ctrl で複製、ルートと自分の子孫へは拒否
				Change( ts, () => Drop( ts, memo, folder, 0 ) );
				Assert.Same( memo, folder.LastNode );
				// A Ctrl drop copies node 2 to the root's end: seven children minus the moved memo
				// plus the copy gives seven again.
				Change( ts, () => Drop( ts, root.Nodes[2], root, 8 ) );
				Assert.Equal( 7, root.Nodes.Count );
				Assert.Equal( "今日の日付", root.LastNode.Text );
				TestEnv.SetField( ts, "bDutyFlag_", false );
				// Dropping the root, or a folder onto its own child, is refused: the folder keeps
				// its three children and the flag stays clear.
				Drop( ts, root, folder, 0 );
				Drop( ts, folder, folder.FirstNode, 8 );
				Assert.Equal( 3, folder.Nodes.Count );
				Assert.False( Dirty( ts ) );

				// 追加: フォルダ、種類ごとの定型文、セパレーター
				Pick( ts, root );
				answers_.Enqueue( Ok( "textBox", "F1" ) );
				Change( ts, () => Menu( ts, "フォルダ" ) );
				TreeNode f1 = root.LastNode;
				Assert.Equal( "F1", f1.Text );
				Pick( ts, f1 );
				// Five templates, one for each type index 0 to 4, each with a name, a value and a
				// latter text.
				for( int i = 0; i < 5; i++ )
				{
					answers_.Enqueue( Ok( "comboBoxType", i, "textBoxName", "n" + i, "textBoxValue", "v" + i, "textBoxLatter", "L" ) );
					Change( ts, () => Menu( ts, "定型文" ) );
				}
				// A sixth template gets only a value. Together with the separator, the images read
				// 2,4,5,6,7 for the five types, 2 for the unnamed one and 1 for the separator.
				answers_.Enqueue( Ok( "textBoxValue", "無名" ) );
				Menu( ts, "定型文" );
				Change( ts, () => Menu( ts, "セパレーター" ) );
				Assert.Equal( new[] { 2, 4, 5, 6, 7, 2, 1 }, Images( f1 ) );
				Assert.Equal( "L", Node( f1, 4 ).LatterAttribute );

				// 編集: 編集メニュー（定型文・フォルダ）、ダブルクリック、F2
				Pick( ts, f1.Nodes[0] );
				answers_.Enqueue( Ok( "textBoxValue", "v0x" ) );
				Change( ts, () => Menu( ts, "編集E" ) );
				Assert.Equal( "v0x", ( (TextBox)TestEnv.Field( ts, "textBox" ) ).Text );
				Pick( ts, f1 );
				answers_.Enqueue( Ok( "textBox", "F2" ) );
				Change( ts, () => Menu( ts, "編集E" ) );
				Assert.Equal( "F2", f1.Text );
				string shownName = null;
				// Double-clicking the unnamed template opens its editor with an empty name box;
				// afterwards the node shows its value as text.
				answers_.Enqueue( f => { shownName = ( (TextBox)TestEnv.Field( f, "textBoxName" ) ).Text; Ok( "textBoxValue", "無名2" )( f ); } );
				Change( ts, () => TestEnv.Call( Tree( ts ), "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs( f1.Nodes[5], MouseButtons.Left, 2, 0, 0 ) ) );
				Assert.Equal( "", shownName );
				Assert.Equal( "無名2", f1.Nodes[5].Text );
				TreeNode n1 = f1.Nodes[1];
				Pick( ts, n1 );
				TestEnv.Call( Tree( ts ), "OnKeyUp", new KeyEventArgs( Keys.F2 ) );
				Assert.True( n1.IsEditing );
				( (TextBox)typeof( TreeView ).GetField( "edit_text_box", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( Tree( ts ) ) ).Text = "改名";
				Change( ts, () => n1.EndEdit( false ) );
				Assert.Equal( "改名", ( (TemplateSettingTreeNode)n1 ).NameAttribute );
				Pick( ts, f1.LastNode );
				TestEnv.Call( Tree( ts ), "OnKeyUp", new KeyEventArgs( Keys.F2 ) );
				// F2 on the separator does not start a label edit.
				Assert.False( f1.LastNode.IsEditing );

				// 削除、コピー・切り取りと何度もの貼り付け、上下の移動、全て展開・たたむ
				Pick( ts, f1.Nodes[2] );
				Change( ts, () => Menu( ts, "削除D" ) );
				// Deleting one of the seven children leaves six.
				Assert.Equal( 6, f1.Nodes.Count );
				Pick( ts, n1 );
				Menu( ts, "コピーC" );
				Pick( ts, root );
				// A copied node can be pasted more than once: three pastes give three 改名 nodes
				// under the root.
				for( int i = 0; i < 3; i++ ) Change( ts, () => Menu( ts, "ペーストP" ) );
				Assert.Equal( 3, root.Nodes.Cast<TreeNode>().Count( n => n.Text == "改名" ) );
				Pick( ts, f1 );
				Change( ts, () => Menu( ts, "カットC" ) );
				// Cut removes f1 from the tree at once, and both pastes below produce full copies
				// with its six children.
				Assert.Null( f1.TreeView );
				Pick( ts, folder );
				Change( ts, () => Menu( ts, "ペーストP" ) );
				Change( ts, () => Menu( ts, "ペーストP" ) );
				Assert.Equal( new[] { 6, 6 }, folder.Nodes.Cast<TreeNode>().Where( n => n.Text == "F2" ).Select( n => n.Nodes.Count ) );
				TreeNode sep = root.Nodes[1];
				Pick( ts, sep );
				Change( ts, () => Menu( ts, "上に移動U" ) );
				Assert.Equal( 0, sep.Index );
				Change( ts, () => Menu( ts, "下に移動" ) );
				Assert.Equal( 1, sep.Index );
				Menu( ts, "全てたたむ" );
				Assert.False( root.IsExpanded );
				Menu( ts, "すべて展開" );
				Assert.True( folder.IsExpanded );

				// 未保存のまま閉じると確認（いいえで残る）
				FormClosingEventArgs e = new FormClosingEventArgs( CloseReason.UserClosing, false );
				// Closing with unsaved changes asks with MSG005; No cancels the close. The Cancel
				// button then asks again, Yes closes without saving, and the file stays unchanged.
				TestEnv.MessageAnswer = DialogResult.No;
				TestEnv.Call( ts, "TemplateSetting_FormClosing", ts, e );
				Assert.True( e.Cancel );
				TestEnv.MessageAnswer = DialogResult.Yes;
				( (Button)TestEnv.Field( ts, "buttonCancel" ) ).PerformClick();
			} );
			Assert.Equal( new[] { Resources.MSG005, Resources.MSG005 }, TestEnv.Messages );
			Assert.Equal( File.ReadAllText( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "InitialTemplate.xml" ) ), File.ReadAllText( path_ ) );
		}

		[Fact]
		public void FileMenu_ImportQtNewSaveAsLockedAndOpenEncrypted_WithBadLineAndWrongPassword()
		{
			// A unique name keeps the encrypted file apart from files left by other runs.
			string qt = Path.Combine( TestEnv.Home, "QTCLIP.TXT" ), bad = Path.Combine( TestEnv.Home, "BAD.TXT" ), enc = Path.Combine( TestEnv.Home, "enc" + Guid.NewGuid().ToString( "N" ) + ".xml" );
			Encoding sjis = Encoding.GetEncoding( "Shift_JIS" );
			// Shift_JIS QT clip text. Top-level lines become folders (>, closed by <), separators,
			// templates split at the tab into name and value, and special items. The *P, tab-led
			// and *INIT lines add no top-level nodes.
			File.WriteAllText( qt, ">あいさつ\nおはよう\nこんにちは\tこんにちは、皆さん\n<\n-\n*\t「」\n*C\t履歴\n*E\t編集\n*EX\tメモ帳:notepad\n*EX\t電卓\tcalc\n>記号\n>矢印\n→\n<\n*P\t無視\n<\n\tタブ行\n*INIT\tx\n終わり\n", sjis );
			File.WriteAllText( bad, ">あ\n*D\tマクロ\n", sjis );
			Edit( ts =>
			{
				TemplateSettingTreeNode root = Root( ts );
				answers_.Enqueue( FileAns( qt ) );
				Menu( ts, "import" );
				root = Root( ts );
				Assert.Equal( new[] { "あいさつ", "separator", "「", "」", "履歴", Resources.MenuEdit, "メモ帳", "電卓", "記号", "終わり" }, root.Nodes.Cast<TreeNode>().Select( n => n.Text ) );
				Assert.Equal( new[] { 3, 1, 2, 2, 6, 5, 4, 4, 3, 2 }, Images( root ) );
				Assert.Equal( "こんにちは、皆さん", Node( root.Nodes[0], 1 ).ValueAttribute );
				Assert.Equal( "calc", Node( root, 7 ).ValueAttribute );
				Assert.Equal( "→", root.Nodes[8].Nodes[0].Nodes[0].Text );

				answers_.Enqueue( FileAns( bad ) );
				Menu( ts, "import" );
				Assert.Equal( Resources.EF005 + Environment.NewLine + string.Format( Resources.EF001, bad, 2 ), Msg() );
				Assert.Same( root, Root( ts ) );

				// Clicking the picture box turns encryption on and marks the tree changed.
				Change( ts, () => TestEnv.Call( ts, "pictureBox_Click", null, EventArgs.Empty ) );
				Assert.True( ts.Encryption );
				// Save As asks for the file first, then for the password.
				answers_.Enqueue( FileAns( enc ) );
				answers_.Enqueue( Ok( "textBoxPassword", "pw" ) );
				Menu( ts, "名前をつけて保存" );
				Assert.False( Dirty( ts ) );

				Pick( ts, root.Nodes[2] );
				Change( ts, () => Menu( ts, "削除D" ) );
				// New empties the tree and clears both encryption and the unsaved flag.
				Menu( ts, "新規作成N" );
				Assert.Empty( Root( ts ).Nodes );
				Assert.False( ts.Encryption || Dirty( ts ) );

				answers_.Enqueue( FileAns( enc ) );
				answers_.Enqueue( Ok( "textBoxPassword", "wrong" ) );
				Menu( ts, "openO" );
				// A wrong password shows an EF005 error and loads nothing.
				Assert.StartsWith( Resources.EF005, Msg() );
				Assert.Empty( Root( ts ).Nodes );
				answers_.Enqueue( FileAns( enc ) );
				answers_.Enqueue( Ok( "textBoxPassword", "pw" ) );
				Menu( ts, "openO" );
				// Ten nodes, not nine: the deletion came after Save As.
				Assert.Equal( 10, Root( ts ).Nodes.Count );
				Assert.True( ts.Encryption );
				Assert.Equal( "pw", ts.PasswordString );
				ts.DialogResult = DialogResult.Cancel;
			} );
			Assert.Equal( new[] { Resources.MSG008, Resources.MSG005 }, TestEnv.Messages.Where( m => !m.StartsWith( Resources.EF005 ) ) );
		}

		[Fact]
		public void GoogleDocumentsImport_FromTheStandIn_WithUnreachableDocuments()
		{
			string docs = Path.Combine( TestEnv.Home, "gdocs" ), url = Settings.Default.GoogleDocumentsExportUrl;
			// The export file sits at document/d/doc1/export under docs, matching the path part of
			// the export URL.
			Directory.CreateDirectory( Path.Combine( docs, "document", "d", "doc1" ) );
			File.WriteAllText( Path.Combine( docs, "document", "d", "doc1", "export" ), "\uFEFF<Menu version=\"10000\" magicnumber=\"Heizaemon\"><folder name=\"グーグル\"><sentence type=\"template\" name=\"署名\" value=\"山田\" /></folder></Menu>\r\n", new UTF8Encoding( false ) );
			// closed is never listened on, so requests to it fail to connect.
			int port = FreePort(), closed = FreePort();
			using( Process server = Process.Start( new ProcessStartInfo( "sh", Path.Combine( WinStub.Dir, "googledocs.sh" ) + " " + docs + " " + port ) { UseShellExecute = false } ) )
			{
				try
				{
					// The server script is given up to 15 seconds to start listening.
					Assert.True( WinStub.Pump( () => Listening( port ), 15000 ) );
					string temp = null;
					Edit( ts =>
					{
						answers_.Enqueue( f =>
						{
							Button ok = (Button)TestEnv.Field( f, "buttonOK" );
							TextBox doc = (TextBox)TestEnv.Field( f, "textBoxDocument" );
							doc.Text = "nosuchdoc";
							// The doubled braces survive string.Format, leaving {0} in the URL for
							// the document id.
							string u = "http://127.0.0.1:{0}/document/d/{{0}}/export?format=txt";
							Settings.Default.GoogleDocumentsExportUrl = string.Format( u, closed );
							// The first click fails to connect and the second gets no document;
							// both show EF011 and leave the form open.
							ok.PerformClick();
							Settings.Default.GoogleDocumentsExportUrl = string.Format( u, port );
							ok.PerformClick();
							Assert.True( f.Visible );
							// A full document URL is accepted, and the import finds doc1 through
							// it.
							doc.Text = "https://docs.google.com/document/d/doc1/edit";
							ok.PerformClick();
							// The temp file path is kept so the test can check afterwards that it
							// was deleted.
							temp = ( (GoogleDocumentsForm)f ).TempFilePath;
						} );
						Change( ts, () => Menu( ts, "googleDocumentsから" ) );
						Assert.Equal( "グーグル", Root( ts ).Nodes[0].Text );
						Assert.Equal( "山田", Node( Root( ts ).Nodes[0], 0 ).ValueAttribute );
						ts.DialogResult = DialogResult.Cancel;
					} );
					Assert.False( File.Exists( temp ) );
					Assert.Equal( 2, TestEnv.Messages.Count( m => m.StartsWith( Resources.EF011 ) ) );
					Assert.Equal( Resources.MSG005, Msg() );
				}
				finally
				{
					server.Kill();
					Settings.Default.GoogleDocumentsExportUrl = url;
				}
			}
		}

		static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is read and released for the server
			// or the closed URL.
			TcpListener l = new TcpListener( IPAddress.Loopback, 0 );
			l.Start();
			int port = ( (IPEndPoint)l.LocalEndpoint ).Port;
			l.Stop();
			return port;
		}

		static bool Listening( int port )
		{
			try
			{
				// A successful connect means something is listening on the port.
				using( new TcpClient( "127.0.0.1", port ) ) return true;
			}
			catch( SocketException )
			{
				return false;
			}
		}

		[Fact]
		public void LockAndOk_MainFormBacksUpAndSavesEncrypted_NextPopupShowsTheNewMenu()
		{
			string initial = File.ReadAllText( path_ );
			Edit( ts =>
			{
				Pick( ts, Root( ts ) );
				// Adds a separator and locks; OK then asks for the password.
				Menu( ts, "セパレーター" );
				TestEnv.Call( ts, "pictureBox_Click", null, EventArgs.Empty );
				Assert.True( ts.Encryption );
				answers_.Enqueue( Ok( "textBoxPassword", "pw" ) );
				( (Button)TestEnv.Field( ts, "buttonOK" ) ).PerformClick();
			} );
			Assert.Equal( new[] { Resources.MSG008 }, TestEnv.Messages );
			// OK leaves exactly one backup, the gzipped previous contents of the template.
			Assert.Single( Backups() );
			Assert.Equal( initial, Gunzip( Backups()[0] ) );
			XmlCipheredDocument doc = new XmlCipheredDocument();
			doc.Read( path_ );
			Assert.True( doc.IsEncrypted() );
			doc.Decrypt( "pw" );
			Assert.Equal( "あいさつ", doc.GetRoot().FirstChild.Attributes["name"].Value );
			string encrypted = File.ReadAllText( path_ );

			// The second edit opens the encrypted file with encryption on; unlocking and saving
			// shows MSG009.
			Edit( ts =>
			{
				Assert.True( ts.Encryption );
				TestEnv.Call( ts, "pictureBox_Click", null, EventArgs.Empty );
				Assert.False( ts.Encryption );
				Pick( ts, Root( ts ) );
				answers_.Enqueue( Ok( "textBoxName", "新しい定型文", "textBoxValue", "new" ) );
				Menu( ts, "定型文" );
				( (Button)TestEnv.Field( ts, "buttonOK" ) ).PerformClick();
			} );
			Assert.Equal( new[] { Resources.MSG008, Resources.MSG009 }, TestEnv.Messages );
			Assert.Single( Backups() );
			// Still one backup, now holding the encrypted version.
			Assert.Equal( encrypted, Gunzip( Backups()[0] ) );
			Assert.Contains( "新しい定型文", File.ReadAllText( path_ ) );

			DynamicContextMenuStrip popup = (DynamicContextMenuStrip)TestEnv.Field( f_, "contextMenuStripPopup_" );
			WinStub.Pump( () => !f_.Visible, 10000 );
			// Hotkey 2 is delivered through wmsend once the main form is hidden, and the popup
			// must list the new template.
			WinStub.Send( "hotkey", "2" );
			Assert.True( WinStub.Pump( () => popup.Items.Cast<ToolStripItem>().Any( i => i.Text == "新しい定型文" ), 10000 ) );
			f_.Hide();
		}

		static string Gunzip( string path )
		{
			using( StreamReader r = new StreamReader( new GZipStream( File.OpenRead( path ), CompressionMode.Decompress ) ) ) return r.ReadToEnd();
		}
	}
}
