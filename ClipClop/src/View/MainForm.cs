/*
 * Runs the app as a hidden, borderless, topmost tray form that ties the other windows together.
 * The constructor reads the settings and wires up the history form and the clipboard viewer. Load
 * then registers the hotkeys and reads the template, the history and the buffer, and a worker
 * thread hides the form after a delay. Clipboard notifications pass through OnClipBoardNotify into
 * TextToHistory or ImageToHistory, and a successful insert blinks the tray icon through one shared
 * static timer. templateFilePassword_ is shared by the template reads, the settings dialog and the
 * template editor, and FormClosing saves what Load read.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CaLib.User;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.User;

namespace ClipClop.View
{
	public class MainForm : ActiveForm
	{
		#region MEMBER

		/// <summary>
		/// Disables the menu item when it is built and enables it again in Dispose. Used as the
		/// outer using around a modal dialog, so the item can't open a second copy of the dialog,
		/// and it comes back even when the dialog throws.
		/// </summary>
		private class AutoMenuItemEnable : IDisposable
		{
			private ToolStripMenuItem menu_;
			public AutoMenuItemEnable( ToolStripMenuItem menu )
			{
				menu_ = menu;
				menu_.Enabled = false;
			}
			public void Dispose()
			{
				menu_.Enabled = true;
			}
		}
		/// <summary>
		/// Replaced on every SetupHotkey call. WndProc passes each message to it while it is
		/// non-null.
		/// </summary>
		private Hotkey hotkeyRegister_;

		/// <summary>
		/// Replaced by a new object when the settings dialog returns OK, so other code must not
		/// keep an old reference.
		/// </summary>
		private AplSetting setting_;
		private HistoryForm historyForm_;
		/// <summary>
		/// Stays null until a password is entered and is reset to null when decryption fails. While
		/// it is null, the next popup read asks the user again.
		/// </summary>
		private string templateFilePassword_;

		private ClipboardViewer cpViewer_;
		private DynamicContextMenuStrip contextMenuStripPopup_;

		/// <summary>
		/// Holds the parsed template document. It is read from disk on each popup and replaced by
		/// the template editor.
		/// </summary>
		private ContextMenuSettingManager cntxtMenuSettingManager_ = new ContextMenuSettingManager();

		/// <summary>
		/// False until the end of MainForm_Load. ImageToHistory and BlinkIcon do nothing while it
		/// is false.
		/// </summary>
		private bool bReady_;
		/// <summary>
		/// Activated から Deactivate までの間 true。Mono はモーダルダイアログで無効にされている間の
		/// 非アクティブ化を捨てるので、エラーの箱の後は隠れていても true のまま残ることがある。
		/// </summary>
		private bool bActive_;
		private ScriptManager scriptManager_ = new ScriptManager();

		private LogForm logForm_;
		private ActionLogManager logManager_ = new ActionLogManager();

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem OpenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SettingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem QuitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem HistoryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem templateToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem aboutAToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpGToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem 動作ログToolStripMenuItem;

		#endregion MEMBER

		#region CONSTRUCTOR
		/// <summary>
		/// Makes the form zero-size, borderless, topmost and absent from the taskbar, so only its
		/// menus are ever seen. The construction time is logged in msec.
		/// </summary>
		public MainForm()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			InitializeComponent();

			this.ShowInTaskbar = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.TopMost = true;
			this.Size = System.Drawing.Size.Empty;

			// The settings are parsed from the string in Settings.Default.AplSetting. The settings
			// dialog writes them back with ToString.
			setting_ = AplSetting.Create( Settings.Default.AplSetting );
			templateFilePassword_ = null;
			historyForm_ = new HistoryForm();
			OpenToolStripMenuItem.Click += new EventHandler( historyForm_.Open_Click );
			this.notifyIcon.MouseDoubleClick += new MouseEventHandler( historyForm_.Open_Click );

			// The viewer gets this form, and every clipboard change comes back as
			// OnClipBoardNotify.
			cpViewer_ = new ClipboardViewer( this );
			this.cpViewer_.ClipboardNotifyHandler += new cbEventNotifyHandler( OnClipBoardNotify );

			logForm_ = new LogForm( logManager_, new FormClosingEventHandler( LogForm_FormClosing ) );
			sw.Stop();
			logManager_.Add( ActionLogManager.category.action, string.Format( "start [{0}msec]", sw.ElapsedMilliseconds ) );
		}
		#endregion CONSTRUCTOR

		#region EVENT MEMBER
		/// <summary>
		/// Each step shows its own error and lets the rest go on. The order is: hotkeys, history
		/// form setup, first-run template copy, popup and template, history, buffer, scripts, then
		/// icon state and the hide. bReady_ is set only after all of them.
		/// </summary>
		private void MainForm_Load( object sender, EventArgs e )
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			if( !SetupHotkey() )
			{
				Util.ShowError( Resources.EF002 );
			}
			this.historyForm_.Setup( setting_.bAlwaysTop_, setting_.Opacity, setting_.WindowFont_, 
				setting_.MaxHistory, setting_.MaxBufferText, 
				setting_.bUseBufferText_, 
				setting_.imageHistoryOptions_ );

			// The copy is tried only while the template file is missing and the flag is unset.
			// After one successful copy a deleted template is never restored, and a failed copy is
			// only traced, so it is tried again on the next start.
			if( !System.IO.File.Exists( setting_.templateFilePath_ ) &&
				!Settings.Default.CopiedInitialTemplate )
			{
				string copySrc = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( Application.ExecutablePath ), "InitialTemplate.xml" );
				try
				{
					File.Copy( copySrc, setting_.templateFilePath_ );
					Settings.Default.CopiedInitialTemplate = true;
				}
				catch( Exception ex )
				{
					Trace.WriteLine( "初期定型文定義ファイルコピーで例外：" + ex.Message );
				}
			}
			// The popup is created and the template is read first. The history and the buffer
			// reads below each have their own try, so a template error skips neither of them.
			try
			{
				contextMenuStripPopup_ = new DynamicContextMenuStrip( this.components );
				this.ContextMenuStrip = contextMenuStripPopup_;
				contextMenuStripPopup_.AplSetting = setting_;
				contextMenuStripPopup_.Closed += new ToolStripDropDownClosedEventHandler( OnContextMenuClosed );

				// Passing true lets an encrypted template ask for its password. Declining throws
				// FundamentalException, which the catch below shows.
				ReadTemplateSettingFile( true );
			}
			catch( Exception ex )
			{
				Util.ShowError( ex.Message );
			}
			if( setting_.bInheritHistory_ )
			{
				try
				{
					historyForm_.Read( System.IO.Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.HistoryFileName ) );
					historyForm_.ReadImage( System.IO.Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.ImageFileName ) );
				}
				catch( Exception ex )
				{
					Util.ShowError( ex.Message );
				}
			}
			if( setting_.bUseBufferText_ )
			{
				try
				{
					this.historyForm_.ReadBuffer( System.IO.Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.BufferFileName ) );
				}
				catch( Exception ex )
				{
					Util.ShowError( ex.Message );
				}
			}
			UpdateScriptManager();

			// The History menu check and the tray icon both mirror whether the viewer is
			// capturing.
			HistoryToolStripMenuItem.Checked = cpViewer_.Valid;
			SetNotifyIcon( cpViewer_.Valid );
			if( !setting_.bMinimizeOnStart_ )
			{
				historyForm_.Open();
			}
			Trace.WriteLine( "MainForm_Load end" );
			// The worker sleeps for Settings.Default.WaitBeforeHide msec and then calls HideForm,
			// which marshals back to the UI thread.
			new Thread( this.hideFormThread ).Start();
			bReady_ = true;

			sw.Stop();
			logManager_.Add( ActionLogManager.category.action, string.Format( "load [{0}msec]", sw.ElapsedMilliseconds ) );
		}

		/// <summary>
		/// The history form is always given the folder and the last script name. The script manager
		/// is created only for a non-empty folder, and when creation throws, the error is shown and
		/// Destory is called.
		/// </summary>
		void UpdateScriptManager()
		{
			this.historyForm_.SetupScriptFiles( setting_.sriptFileFolder_, Settings.Default.LastScriptFilename );
			if( !string.IsNullOrEmpty( setting_.sriptFileFolder_ ) )
			{
				try
				{
					this.scriptManager_.Create();
				}
				catch( Exception ex )
				{
					Util.ShowError( ex.Message );
					scriptManager_.Destory();
				}
			}
		}
		private delegate void HideFormDelegate();
		/// <summary>
		/// Called from the worker thread, InvokeRequired is true, so the method runs itself again
		/// on the UI thread through a synchronous Invoke and returns. The second call does the
		/// minimize and the hide.
		/// </summary>
		private void HideForm()
		{
			if( this.InvokeRequired )
			{
				this.Invoke( new HideFormDelegate( HideForm ) );
				return;
			}
			WindowState = FormWindowState.Minimized;
			Hide();
			Visible = false;
		}
		private void hideFormThread()
		{
			Thread.Sleep( Settings.Default.WaitBeforeHide );
			HideForm();
		}
		/// <summary>
		/// Old registrations are cleared first so that keys removed in the settings stop firing.
		/// The index i is both the id passed to Register and the AplSetting.Hotkeys value that
		/// picks the handler. Slots set to Keys.None are skipped. Because of &amp;=, the result
		/// stays true only if every Register succeeds, and one failure does not stop the later
		/// keys.
		/// </summary>
		bool SetupHotkey()
		{
			if( hotkeyRegister_ != null )
			{
				hotkeyRegister_.Clear();
			}
			bool ret = true;
			hotkeyRegister_ = new Hotkey( Handle );
			for( int i = 0; i < this.setting_.GetHotKeyCount(); i++ )
			{
				Keys key = this.setting_.GetHotKeyAt( i );
				if( key == Keys.None ) continue;

				CaLib.User.Hotkey.Input inp = null;
				switch( (AplSetting.Hotkeys)i )
				{
				case AplSetting.Hotkeys.Active:
					inp = new Hotkey.Input( key, new HotkeyEventHandler( historyForm_.HotkeyEventHandler_Active ) );
					break;
				case AplSetting.Hotkeys.DeleteHistory:
					inp = new Hotkey.Input( key, new HotkeyEventHandler( historyForm_.HotkeyEventHandler_DeleteHistory ) );
					break;
				case AplSetting.Hotkeys.TemplatePopup:
					inp = new Hotkey.Input( key, new HotkeyEventHandler( this.HotkeyEventHandler_TemplatePopup ) );
					break;
				}
				ret &= this.hotkeyRegister_.Register( i, inp );
			}
			return ret;
		}
		/// <summary>
		/// Returns at once while the form is visible, which covers a popup that is already open.
		/// The previously active window and the cursor position are taken before a password prompt
		/// can change them.
		/// </summary>
		private void HotkeyEventHandler_TemplatePopup()
		{
			Trace.WriteLine( string.Format( "WindowState={0}, Visible={1}", WindowState.ToString(), Visible ) );
			if( Visible )
			{
				return;
			}
			IntPtr lastWnd = FormUtil.GetActiveWindow();
			Point cp = Control.MousePosition;
			try
			{
				// The user is asked only when no password is stored. A stored password decrypts
				// without a prompt.
				bool bRetreived = ReadTemplateSettingFile( string.IsNullOrEmpty(templateFilePassword_) );
				// The menu is rebuilt from the template and the current history when the file was
				// read, or when the menu is empty. If it is still empty after that, a warning is
				// shown and no popup opens.
				if( bRetreived || contextMenuStripPopup_.Items.Count < 1 )
				{
					contextMenuStripPopup_.ConstructMenu( cntxtMenuSettingManager_, historyForm_.History );
				}
				if( contextMenuStripPopup_.Items.Count < 1 )
				{
					Util.ShowWarn( Resources.MSG006 );
					return;
				}

				contextMenuStripPopup_.LastAvtiveWindow = lastWnd;

				// The form is placed at the cursor. Activated then shows the popup menu at the
				// mouse position. A form that still counts itself active (see bActive_) would get
				// no Activated, so the dropped deactivation is delivered first.
				Location = cp;
				if( bActive_ )
				{
					// WM_ACTIVATE with a zero wParam means inactive. It goes straight to
					// base.WndProc, skipping the hotkey forwarding in this class's override.
					Message m = Message.Create( Handle, (int)WinApi.User32.Message.WM_ACTIVATE, IntPtr.Zero, IntPtr.Zero );
					base.WndProc( ref m );
				}
				Open();
			}
			catch( Exception ex )
			{
				Util.ShowError( ex.Message );
			}
		}

		/// <summary>
		/// Returns the manager's Read result. Decryption runs only when that read succeeded and the
		/// document is encrypted. With bUpdatePassword false, the stored password is used as it is,
		/// even when it is null.
		/// </summary>
		bool ReadTemplateSettingFile( bool bUpdatePassword )
		{
			bool bRetreived = cntxtMenuSettingManager_.Read( setting_.templateFilePath_,
				ContextMenuSettingManager.FileType.TreeXml );
			if( bRetreived && cntxtMenuSettingManager_.Document.IsEncrypted() )
			{
				if( bUpdatePassword && !PasswordForm.ShowInputPassword( ref templateFilePassword_ ) )
				{
					throw new FundamentalException( Resources.EF010 );
				}
				try
				{
					cntxtMenuSettingManager_.Document.Decrypt( templateFilePassword_ );
				}
				catch
				{
					// 復号できなかったパスワードは持たず、次の読込で尋ね直す
					templateFilePassword_ = null;
					throw;
				}
			}
			return bRetreived;
		}

		/// <summary>
		/// Each message reaches the hotkey register before the base handling. The null check covers
		/// messages that arrive before the first SetupHotkey.
		/// </summary>
		protected override void WndProc( ref System.Windows.Forms.Message m )
		{
			if( hotkeyRegister_ != null )
			{
				hotkeyRegister_.OnKeyDown( m );
			}
			base.WndProc( ref m );
		}

		private void ExitToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			notifyIcon.Visible = false;
			Application.Exit();
		}

		/// <summary>
		/// When CheckClosing refuses, the tray icon stays and nothing is saved. Otherwise the last
		/// script name and the settings are saved first. History with images and the buffer then
		/// each get their own try, so one failed save does not skip the other.
		/// </summary>
		private void MainForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			if( !CheckClosing( sender, e ) )
			{
				notifyIcon.Visible = true;
				return;
			}

			hotkeyRegister_.Clear();
			Settings.Default.LastScriptFilename = this.historyForm_.ScriptFile;
			Settings.Default.Save();
			try
			{
				if( setting_.bInheritHistory_ )
				{
					historyForm_.Save( Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.HistoryFileName ) );
					historyForm_.SaveImage( Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.ImageFileName ) );
				}
			}
			catch( Exception ex )
			{
				Util.ShowError( ex.Message );
			}
			if( setting_.bUseBufferText_ )
			{
				try
				{
					this.historyForm_.SaveBuffer( System.IO.Path.Combine( AplSetting.APP_DATA_FOLDER_, Settings.Default.BufferFileName ) );
				}
				catch( Exception ex )
				{
					Util.ShowError( ex.Message );
				}
			}
			notifyIcon.Visible = false;
		}


		/// <summary>
		/// Hiding the form after the popup closes lets the next hotkey press pass the Visible
		/// check.
		/// </summary>
		public void OnContextMenuClosed( object sender, ToolStripDropDownClosedEventArgs e )
		{
			this.Hide();
		}
		
		/// <summary>
		/// CheckOnClick has already flipped Checked before Click runs, so c.Checked is the new
		/// state.
		/// </summary>
		private void HistoryToolStripMenuItem_Click( object sender, EventArgs e )
		{
			ToolStripMenuItem c = sender as ToolStripMenuItem;
			this.cpViewer_.Valid = c.Checked;
			SetNotifyIcon( c.Checked );
		}

		/// <summary>
		/// On OK the new settings are adopted and their string is stored. Then the hotkeys, the
		/// history form, the password and the scripts are all applied again. Cancel changes
		/// nothing, and Settings.Default is written to disk only in FormClosing.
		/// </summary>
		private void SettingToolStripMenuItem_Click( object sender, EventArgs e )
		{
			using( new AutoMenuItemEnable(this.SettingToolStripMenuItem) )
			using( SettingForm frm = new SettingForm( setting_, templateFilePassword_ ) )
			{
				DialogResult ret = frm.ShowDialog();
				if( ret == DialogResult.OK )
				{
					setting_ = frm.Setting;
					Settings.Default.AplSetting = setting_.ToString();

					if( !SetupHotkey() )
					{
						Util.ShowError( Resources.EF002 );
					}
					historyForm_.Setup( setting_.bAlwaysTop_, setting_.Opacity, 
						setting_.WindowFont_, 
						setting_.MaxHistory, setting_.MaxBufferText, 
						setting_.bUseBufferText_,
						setting_.imageHistoryOptions_ );
					templateFilePassword_ = frm.Password;
					UpdateScriptManager();
				}
			}
		}

		/// <summary>
		/// The document and the password from the dialog are adopted before the null check, so they
		/// stay in memory even when the save fails. With backup on, the current file is compressed
		/// to a new name first, and the other backups are then deleted.
		/// </summary>
		private void templateToolStripMenuItem_Click( object sender, System.EventArgs e )
		{
			using( new AutoMenuItemEnable( this.templateToolStripMenuItem ))
			using( TemplateSetting frm = new TemplateSetting( this.setting_.templateFilePath_, this.templateFilePassword_ ) )
			{
				DialogResult ret = frm.ShowDialog();
				if( ret == DialogResult.OK )
				{
					this.cntxtMenuSettingManager_.Document = frm.GetXmlCipheredDocument();
					this.templateFilePassword_ = frm.PasswordString;
					try
					{
						if( this.cntxtMenuSettingManager_.Document == null )
						{
							throw new FundamentalException( Resources.EA001 );
						}
						if( this.setting_.bBackup_ )
						{
							string filename = GetBackupFileName( this.setting_.templateFilePath_ );
							Util.Compress( this.setting_.templateFilePath_, filename );
							DeleteOldBackupFile( filename );
						}
						this.cntxtMenuSettingManager_.Document.SaveTo( setting_.templateFilePath_, this.templateFilePassword_ );
					}
					catch( Exception ex )
					{
						Util.ShowError( Resources.EF004 + Environment.NewLine + ex.Message );
					}
				}
			}
		}

		/// <summary>
		/// For a template C:\d\tmpl.xml and backup extension E, the first try is C:\d\tmpl followed
		/// by the yyyyMMdd date and "_0.E", with no separator before the date. If that file exists,
		/// the counter moves on to "_1", "_2" and so on until a name is free.
		/// </summary>
		public static string GetBackupFileName( string path )
		{
			string dir = Path.Combine( Path.GetDirectoryName( path ), Path.GetFileNameWithoutExtension( path ) );
			int c = 0;
			string filename;
			do
			{
				filename = string.Format( "{0}{1}_{2}.{3}",
					dir,
					System.DateTime.Now.ToString( "yyyyMMdd" ),
					c++,
					Settings.Default.BackupFileExt );
			} while( File.Exists( filename ) );

			return filename;
		}

		/// <summary>
		/// Deletes every file with the backup extension in that folder except the given one,
		/// including backups of other templates. Each failed delete is ignored.
		/// </summary>
		public static void DeleteOldBackupFile( string currnetBackup )
		{
			string pattern = string.Format( "*.{0}", Settings.Default.BackupFileExt );
			string[] files = System.IO.Directory.GetFiles( System.IO.Path.GetDirectoryName( currnetBackup ), pattern );
			foreach( string file in files )
			{
				if( file.Equals( currnetBackup ) ) continue;

				try
				{
					System.IO.File.Delete( file );
				}
				catch( Exception )
				{
				}
			}
		}

		private void aboutAToolStripMenuItem_Click( object sender, EventArgs e )
		{
			using( new AutoMenuItemEnable(this.aboutAToolStripMenuItem) )
			using( AboutForm f = new AboutForm() )
			{
				f.ShowDialog();
			}
		}

		private void helpGToolStripMenuItem_Click( object sender, EventArgs e )
		{
			try
			{
				Util.OpenDocument( Resources.ProjectPage );
			}
			catch( Exception ex )
			{
				Util.ShowError( ex.Message );
			}
		}

		/// <summary>
		/// Each activation shows the form's current context menu at the mouse position.
		/// </summary>
		private void MainForm_Activated( object sender, EventArgs e )
		{
			bActive_ = true;
			// ステータスアイコン右クリック対応
			if( this.ContextMenuStrip != null )
			{
				this.ContextMenuStrip.Show( System.Windows.Forms.Control.MousePosition );
			}
		}

		/// <summary>
		/// Only while the popup is visible does deactivation ask the form to close. That request
		/// goes through MainForm_FormClosing, where CheckClosing can refuse it.
		/// </summary>
		private void MainForm_Deactivate( object sender, EventArgs e )
		{
			bActive_ = false;
			if( !this.ContextMenuStrip.Visible ) return;
			this.Close();
		}

		#region NotifyIcon DATA
		/// <summary>
		/// A timer that fires once. prev_ keeps the icon to restore, and working_ marks a blink in
		/// progress.
		/// </summary>
		private class NotifyIconTimer : System.Windows.Forms.Timer
		{
			public Icon prev_;
			public bool working_;
			public bool IsWorkiing{ get{ return working_; } }
			public NotifyIconTimer()
			{
				working_ = false;
				this.Interval = Settings.Default.BlickNotifyIconInterval;
			}
		}
		/// <summary>
		/// Static, so there is one blink timer for the whole process. BlinkIcon checks it so that
		/// overlapping notifications don't save the yellow icon as prev_.
		/// </summary>
		static NotifyIconTimer notifyIconTimer_ = new NotifyIconTimer();
		#endregion NotifyIcon DATA

		/// <summary>
		/// Stops and unsubscribes on the first tick so that each blink fires once. It then restores
		/// the saved icon and clears working_.
		/// </summary>
		public void NotifyIconClock( object sender, EventArgs e )
		{
			NotifyIconTimer notifyIconTimer = sender as NotifyIconTimer;
			if( notifyIconTimer != null )
			{
				notifyIconTimer.Stop();
				notifyIconTimer.Tick -= this.NotifyIconClock;
			}

			SwapNotifyIcon( notifyIconTimer.prev_ );
			notifyIconTimer_.working_ = false;
		}

		private Icon SwapNotifyIcon( Icon ic )
		{
			Icon ret = notifyIcon.Icon;
			notifyIcon.Icon = ic;
			return ret;
		}
		private void SetNotifyIcon( bool bActive )
		{
			if( bActive )
			{
				notifyIcon.Icon = Resources.pasteActive;
			}
			else
			{
				notifyIcon.Icon = Resources.pasteDark;
			}
		}

		
		// 履歴データ管理への追加処理など
		private bool ImageToHistory( Image copiedImage )
		{
			// Returns false before Load finishes, and also when the insert throws (the error is
			// shown). The finally traces the closing marker on both paths.
			if( !bReady_ ) return false;

			try
			{
				Trace.WriteLine( "MainForm.ImageToHistory [" );
				this.historyForm_.listBoxPicture.InsertHead( copiedImage );
			}
			catch( Exception ex )
			{
				Util.ShowError( Environment.NewLine + ex.Message );
				return false;
			}
			finally
			{
				Trace.WriteLine( "MainForm.ImageToHistory ]" );
			}
			return true;
		}
		// 履歴データ管理への追加処理など
		private bool TextToHistory( string buffer )
		{
			// Empty or null text is never inserted. The script runs only when the manager is valid
			// and both a folder and a script file are set, and its result replaces the text.
			string clipText = buffer;
			if( string.IsNullOrEmpty( clipText ) ) 
			{
				Trace.WriteLine( string.Format( "NOT insert to list {0}.", string.IsNullOrEmpty( clipText ) ? "null" : clipText ) );
				return false;
			}
			if( scriptManager_.Valid && 
				!string.IsNullOrEmpty( this.historyForm_.ScriptFile ) &&
				!string.IsNullOrEmpty( setting_.sriptFileFolder_ ) )
			{
				// スクリプトで編集
				try
				{
					string scriptPath = System.IO.Path.Combine( setting_.sriptFileFolder_, this.historyForm_.ScriptFile );
					clipText = scriptManager_.Execute( scriptPath, "clipboard_text", clipText );
				}
				catch( Exception ex )
				{
					Trace.WriteLine( ex.Message );
					logManager_.Add( ActionLogManager.category.script, ex.Message );
					// エラーの場合元の文字列を使う
					clipText = buffer;
				}
			}
			this.historyForm_.InsertHead( clipText );
			return true;
		}
		/// <summary>
		/// Does nothing before Load finishes or while a blink is running. Otherwise it shows the
		/// yellow icon and keeps the current one in prev_ for NotifyIconClock.
		/// </summary>
		private void BlinkIcon()
		{
			if( this.bReady_ && !notifyIconTimer_.IsWorkiing )
			{
				notifyIconTimer_.prev_ = SwapNotifyIcon( Resources.paste_yellow );
				notifyIconTimer_.Tick += new EventHandler( this.NotifyIconClock );
				notifyIconTimer_.working_ = true;
				notifyIconTimer_.Start();
			}
		}

		/// <summary>
		/// Each non-empty path is inserted as text, so it passes through the script as well.
		/// Returns true for any non-null list, even when no path was inserted.
		/// </summary>
		private bool OnClipBoardNotifyFileDrioList(ClipboardEventNotifyArgs args)
		{
			if( args.fileDropList_ == null ) return false;

			foreach( string file in args.fileDropList_ )
			{
				if( !string.IsNullOrEmpty( file ) )
				{
					TextToHistory( file );
				}
			}
			return true;
		}
		/// <summary>
		/// Formats are traced even while capturing is off. File lists and images are dropped unless
		/// their options are on, and the icon blinks only when an insert reports success.
		/// </summary>
		private void OnClipBoardNotify( object sender, ClipboardEventNotifyArgs args )
		{
			// デバッグ表示
			if( args.dataObject_ != null )
			{
				Trace.WriteLine( string.Format( "MainForm.OnClipBoardNotify({0},{1})", args.division_.ToString(), args.dataObject_.GetHashCode() ) );
				Trace.Indent();
				foreach( string s in args.dataObject_.GetFormats() )
				{
					Trace.WriteLine( s );
				}
				Trace.Unindent();
			}
			if( !this.cpViewer_.Valid ) return;

			bool bRetreved = false;
			switch( args.division_ )
			{
			case ClipboardEventNotifyArgs.MajorDivision.Text:
				bRetreved = TextToHistory( args.text_ );
				break;
			case ClipboardEventNotifyArgs.MajorDivision.FileDrioList:
				if( !setting_.bCheckFileList_ ) return;
				bRetreved = OnClipBoardNotifyFileDrioList( args );
				break;
			case ClipboardEventNotifyArgs.MajorDivision.Image:
				if( !setting_.imageHistoryOptions_.bEnable_ ) return;
				bRetreved = this.ImageToHistory( args.image_ );
				break;
			}

			// 通知アイコン表示切替
			if( bRetreved ) BlinkIcon();
		}
		#endregion EVENT MEMBER

		/// <summary>
		/// LogForm_FormClosing clears the reference, so a closed log form is rebuilt here.
		/// </summary>
		private void 動作ログToolStripMenuItem_Click( object sender, EventArgs e )
		{
			if( this.logForm_ == null )
			{
				this.logForm_ = new LogForm( this.logManager_, new FormClosingEventHandler( this.LogForm_FormClosing ) );
			}
			this.logForm_.Show();
		}
		void LogForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			this.logForm_ = null;
		}

		/// <summary>
		/// Disables Open while the history form is shown, and the log item while the log form is
		/// shown.
		/// </summary>
		private void contextMenuStrip_Opening( object sender, CancelEventArgs e )
		{
			if( this.historyForm_ != null && this.historyForm_.Visible )
			{
				this.OpenToolStripMenuItem.Enabled = false;
			}
			else
			{
				this.OpenToolStripMenuItem.Enabled = true;
			}

			if( this.logForm_ != null && this.logForm_.Visible )
			{
				this.動作ログToolStripMenuItem.Enabled = false;
			}
			else
			{
				this.動作ログToolStripMenuItem.Enabled = true;
			}

		}

		/// <summary>
		/// components owns the tray icon, the tray menu and the popup built in Load, so disposing
		/// it releases all of them.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MainForm ) );
			this.notifyIcon = new System.Windows.Forms.NotifyIcon( this.components );
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.OpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.templateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpGToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.QuitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.動作ログToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
			resources.ApplyResources( this.notifyIcon, "notifyIcon" );
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
				this.OpenToolStripMenuItem,
				this.templateToolStripMenuItem,
				this.SettingToolStripMenuItem,
				this.HistoryToolStripMenuItem,
				this.toolStripSeparator1,
				this.aboutAToolStripMenuItem,
				this.helpGToolStripMenuItem,
				this.動作ログToolStripMenuItem,
				this.toolStripSeparator2,
				this.QuitToolStripMenuItem} );
			this.contextMenuStrip.Name = "contextMenuStrip1";
			resources.ApplyResources( this.contextMenuStrip, "contextMenuStrip" );
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler( this.contextMenuStrip_Opening );
			// 
			// OpenToolStripMenuItem
			// 
			this.OpenToolStripMenuItem.Image = global::ClipClop.Properties.Resources.paste;
			this.OpenToolStripMenuItem.Name = "OpenToolStripMenuItem";
			resources.ApplyResources( this.OpenToolStripMenuItem, "OpenToolStripMenuItem" );
			// 
			// templateToolStripMenuItem
			// 
			this.templateToolStripMenuItem.Image = global::ClipClop.Properties.Resources.edit;
			this.templateToolStripMenuItem.Name = "templateToolStripMenuItem";
			resources.ApplyResources( this.templateToolStripMenuItem, "templateToolStripMenuItem" );
			this.templateToolStripMenuItem.Click += new System.EventHandler( this.templateToolStripMenuItem_Click );
			// 
			// SettingToolStripMenuItem
			// 
			this.SettingToolStripMenuItem.Image = global::ClipClop.Properties.Resources.Settings;
			this.SettingToolStripMenuItem.Name = "SettingToolStripMenuItem";
			resources.ApplyResources( this.SettingToolStripMenuItem, "SettingToolStripMenuItem" );
			this.SettingToolStripMenuItem.Click += new System.EventHandler( this.SettingToolStripMenuItem_Click );
			// 
			// HistoryToolStripMenuItem
			// 
			this.HistoryToolStripMenuItem.Checked = true;
			this.HistoryToolStripMenuItem.CheckOnClick = true;
			this.HistoryToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.HistoryToolStripMenuItem.Name = "HistoryToolStripMenuItem";
			resources.ApplyResources( this.HistoryToolStripMenuItem, "HistoryToolStripMenuItem" );
			this.HistoryToolStripMenuItem.Click += new System.EventHandler( this.HistoryToolStripMenuItem_Click );
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources( this.toolStripSeparator1, "toolStripSeparator1" );
			// 
			// aboutAToolStripMenuItem
			// 
			this.aboutAToolStripMenuItem.Image = global::ClipClop.Properties.Resources.application;
			this.aboutAToolStripMenuItem.Name = "aboutAToolStripMenuItem";
			resources.ApplyResources( this.aboutAToolStripMenuItem, "aboutAToolStripMenuItem" );
			this.aboutAToolStripMenuItem.Click += new System.EventHandler( this.aboutAToolStripMenuItem_Click );
			// 
			// helpGToolStripMenuItem
			// 
			this.helpGToolStripMenuItem.Image = global::ClipClop.Properties.Resources.Help;
			this.helpGToolStripMenuItem.Name = "helpGToolStripMenuItem";
			resources.ApplyResources( this.helpGToolStripMenuItem, "helpGToolStripMenuItem" );
			this.helpGToolStripMenuItem.Click += new System.EventHandler( this.helpGToolStripMenuItem_Click );
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources( this.toolStripSeparator2, "toolStripSeparator2" );
			// 
			// QuitToolStripMenuItem
			// 
			this.QuitToolStripMenuItem.Name = "QuitToolStripMenuItem";
			resources.ApplyResources( this.QuitToolStripMenuItem, "QuitToolStripMenuItem" );
			this.QuitToolStripMenuItem.Click += new System.EventHandler( this.ExitToolStripMenuItem_Click );
			// 
			// 動作ログToolStripMenuItem
			// 
			this.動作ログToolStripMenuItem.Image = global::ClipClop.Properties.Resources.eventlog;
			this.動作ログToolStripMenuItem.Name = "動作ログToolStripMenuItem";
			resources.ApplyResources( this.動作ログToolStripMenuItem, "動作ログToolStripMenuItem" );
			this.動作ログToolStripMenuItem.Click += new System.EventHandler( this.動作ログToolStripMenuItem_Click );
			// 
			// MainForm
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = global::ClipClop.Properties.Resources.paste_256;
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.ShowIcon = false;
			this.Deactivate += new System.EventHandler( this.MainForm_Deactivate );
			this.Load += new System.EventHandler( this.MainForm_Load );
			this.Activated += new System.EventHandler( this.MainForm_Activated );
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.MainForm_FormClosing );
			this.contextMenuStrip.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		#endregion
	}
}
