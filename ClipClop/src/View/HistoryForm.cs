/*
 * Hosts a tabbed window with three lists: a text history with a script-file combo box under it, a
 * text buffer, and an image history. The history list's context menu acts on the selected row, and
 * selection changes and the menu's Opening event decide which menu items can be used. Setup
 * applies options and shows or hides the buffer and image tabs by comparing the new flags with
 * useBufferText_ and useImageHistory_, which must match whether each tab is present. Each list
 * loads itself from a path, and saving creates or truncates the target file before the list writes
 * to it. Window geometry is restored in the constructor and stored on closing.
 */
namespace ClipClop.View
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	using CaLib.User;
	using ClipClop;
	using ClipClop.Model.ImageHistory;
	using WinApi;

	/// <summary>
	/// アクティブ化可能なフォームです。
	/// </summary>
	public class HistoryForm : ActiveForm
	{
		/// <summary>
		/// Owns the context menu, the tab image list and the picture list box, so disposing it
		/// releases them together.
		/// </summary>
		private IContainer components;
		/// <summary>
		/// Public, so callers can reach the history list directly as well as through History and
		/// InsertHead.
		/// </summary>
		public ClipboardListBox listBoxHistory;
		private ContextMenuStrip listContextMenuStrip;
		private ToolStripMenuItem 先頭に移動ToolStripMenuItem;
		private ToolStripMenuItem 改行を削除して先頭へToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem 削除ToolStripMenuItem;
		private ToolStripMenuItem 全て削除toolStripMenuItem;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem ファイルに保存toolStripMenuItem;
		private ToolStripMenuItem 編集toolStripMenuItem;
		private ImageList imageListTabPage;
		private ComboBox comboBoxScriptFile;
		private SplitContainer splitContainer;
		private TabControl tabControl;
		private TabPage tabPage2;
		private TabPage tabPage1;
		/// <summary>
		/// Receives text from the history list through the buffer menu item; loaded and saved by
		/// ReadBuffer and SaveBuffer.
		/// </summary>
		private TextKeepListBox listBoxBuffer;
		private ToolStripMenuItem toolStripMenuItemToBuffer;
		private TabPage tabPage3;
		public PictureLimitedListBox listBoxPicture;

		/// <summary>
		/// 使用リソースの解放
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Owned components are released only when disposing is true; base.Dispose runs either
			// way.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Every menu item and the strip itself start disabled; SetListContextMenuStripEnabled
		/// turns them on once a history row is selected. Docking of the tab control, splitter and
		/// history list is set later in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryForm));
			this.listContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.先頭に移動ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.改行を削除して先頭へToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.編集toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.削除ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.全て削除toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ファイルに保存toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemToBuffer = new System.Windows.Forms.ToolStripMenuItem();
			this.listBoxHistory = new ClipboardListBox();
			this.imageListTabPage = new System.Windows.Forms.ImageList(this.components);
			this.comboBoxScriptFile = new System.Windows.Forms.ComboBox();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.listBoxBuffer = new TextKeepListBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.listBoxPicture = new PictureLimitedListBox(this.components);
			this.listContextMenuStrip.SuspendLayout();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.SuspendLayout();
			// 
			// listContextMenuStrip
			// 
			this.listContextMenuStrip.Enabled = false;
			this.listContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.先頭に移動ToolStripMenuItem,
            this.改行を削除して先頭へToolStripMenuItem,
            this.編集toolStripMenuItem,
            this.toolStripSeparator3,
            this.削除ToolStripMenuItem,
            this.全て削除toolStripMenuItem,
            this.toolStripSeparator4,
            this.ファイルに保存toolStripMenuItem,
            this.toolStripMenuItemToBuffer});
			this.listContextMenuStrip.Name = "listContextMenuStrip";
			this.listContextMenuStrip.Size = new System.Drawing.Size(196, 170);
			this.listContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.listContextMenuStrip_Opening);
			// 
			// 先頭に移動ToolStripMenuItem
			// 
			this.先頭に移動ToolStripMenuItem.Enabled = false;
			this.先頭に移動ToolStripMenuItem.Image = global::ClipClop.Properties.Resources.GoToPreviousMessage;
			this.先頭に移動ToolStripMenuItem.Name = "先頭に移動ToolStripMenuItem";
			this.先頭に移動ToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.先頭に移動ToolStripMenuItem.Text = "先頭に移動(&C)";
			this.先頭に移動ToolStripMenuItem.Click += new System.EventHandler(this.先頭に移動ToolStripMenuItem_Click);
			// 
			// 改行を削除して先頭へToolStripMenuItem
			// 
			this.改行を削除して先頭へToolStripMenuItem.Enabled = false;
			this.改行を削除して先頭へToolStripMenuItem.Name = "改行を削除して先頭へToolStripMenuItem";
			this.改行を削除して先頭へToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.改行を削除して先頭へToolStripMenuItem.Text = "改行を削除して先頭へ(&R)";
			this.改行を削除して先頭へToolStripMenuItem.Click += new System.EventHandler(this.改行を削除して先頭へToolStripMenuItem_Click);
			// 
			// 編集toolStripMenuItem
			// 
			this.編集toolStripMenuItem.Enabled = false;
			this.編集toolStripMenuItem.Image = global::ClipClop.Properties.Resources.EditPen;
			this.編集toolStripMenuItem.Name = "編集toolStripMenuItem";
			this.編集toolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.編集toolStripMenuItem.Text = "編集(&E)";
			this.編集toolStripMenuItem.Click += new System.EventHandler(this.編集toolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(192, 6);
			// 
			// 削除ToolStripMenuItem
			// 
			this.削除ToolStripMenuItem.Enabled = false;
			this.削除ToolStripMenuItem.Image = global::ClipClop.Properties.Resources.DeleteHS;
			this.削除ToolStripMenuItem.Name = "削除ToolStripMenuItem";
			this.削除ToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.削除ToolStripMenuItem.Text = "削除(&D)";
			this.削除ToolStripMenuItem.Click += new System.EventHandler(this.削除ToolStripMenuItem_Click);
			// 
			// 全て削除toolStripMenuItem
			// 
			this.全て削除toolStripMenuItem.Enabled = false;
			this.全て削除toolStripMenuItem.Name = "全て削除toolStripMenuItem";
			this.全て削除toolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.全て削除toolStripMenuItem.Text = "全て削除(&A)";
			this.全て削除toolStripMenuItem.Click += new System.EventHandler(this.全て削除toolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(192, 6);
			// 
			// ファイルに保存toolStripMenuItem
			// 
			this.ファイルに保存toolStripMenuItem.Enabled = false;
			this.ファイルに保存toolStripMenuItem.Image = global::ClipClop.Properties.Resources.saveHS;
			this.ファイルに保存toolStripMenuItem.Name = "ファイルに保存toolStripMenuItem";
			this.ファイルに保存toolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.ファイルに保存toolStripMenuItem.Text = "ファイルに保存(&S)...";
			this.ファイルに保存toolStripMenuItem.ToolTipText = "選択した文字列をテキストファイルに出力します。";
			this.ファイルに保存toolStripMenuItem.Click += new System.EventHandler(this.ファイルに保存toolStripMenuItem_Click);
			// 
			// toolStripMenuItemToBuffer
			// 
			this.toolStripMenuItemToBuffer.Enabled = false;
			this.toolStripMenuItemToBuffer.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemToBuffer.Image")));
			this.toolStripMenuItemToBuffer.Name = "toolStripMenuItemToBuffer";
			this.toolStripMenuItemToBuffer.Size = new System.Drawing.Size(195, 22);
			this.toolStripMenuItemToBuffer.Text = "バッファー(&B)";
			this.toolStripMenuItemToBuffer.Click += new System.EventHandler(this.toolStripMenuItemToBuffer_Click);
			// 
			// listBoxHistory
			// 
			this.listBoxHistory.ContextMenuStrip = this.listContextMenuStrip;
			this.listBoxHistory.FormattingEnabled = true;
			this.listBoxHistory.ItemHeight = 12;
			this.listBoxHistory.Location = new System.Drawing.Point(15, 15);
			this.listBoxHistory.Name = "listBoxHistory";
			this.listBoxHistory.Size = new System.Drawing.Size(116, 112);
			this.listBoxHistory.TabIndex = 0;
			this.listBoxHistory.SelectedIndexChanged += new System.EventHandler(this.listBoxHistory_SelectedIndexChanged);
			// 
			// imageListTabPage
			// 
			this.imageListTabPage.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTabPage.ImageStream")));
			this.imageListTabPage.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListTabPage.Images.SetKeyName(0, "clipboard-paste-document-text.png");
			this.imageListTabPage.Images.SetKeyName(1, "foaf.png");
			this.imageListTabPage.Images.SetKeyName(2, "edit.png");
			this.imageListTabPage.Images.SetKeyName(3, "pictures-stack.png");
			// 
			// comboBoxScriptFile
			// 
			this.comboBoxScriptFile.Dock = System.Windows.Forms.DockStyle.Top;
			this.comboBoxScriptFile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxScriptFile.FormattingEnabled = true;
			this.comboBoxScriptFile.Location = new System.Drawing.Point(0, 0);
			this.comboBoxScriptFile.Name = "comboBoxScriptFile";
			this.comboBoxScriptFile.Size = new System.Drawing.Size(262, 20);
			this.comboBoxScriptFile.TabIndex = 2;
			// 
			// splitContainer
			// 
			this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer.IsSplitterFixed = true;
			this.splitContainer.Location = new System.Drawing.Point(6, 6);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.listBoxHistory);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.comboBoxScriptFile);
			this.splitContainer.Size = new System.Drawing.Size(262, 310);
			this.splitContainer.SplitterDistance = 284;
			this.splitContainer.SplitterWidth = 1;
			this.splitContainer.TabIndex = 3;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Controls.Add(this.tabPage2);
			this.tabControl.Controls.Add(this.tabPage3);
			this.tabControl.ImageList = this.imageListTabPage;
			this.tabControl.Location = new System.Drawing.Point(12, 12);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(313, 358);
			this.tabControl.TabIndex = 4;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.splitContainer);
			this.tabPage1.ImageIndex = 0;
			this.tabPage1.Location = new System.Drawing.Point(4, 23);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(305, 331);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "テキスト";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.listBoxBuffer);
			this.tabPage2.ImageIndex = 1;
			this.tabPage2.Location = new System.Drawing.Point(4, 23);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(305, 331);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "バッファー";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// listBoxBuffer
			// 
			this.listBoxBuffer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxBuffer.FormattingEnabled = true;
			this.listBoxBuffer.ItemHeight = 12;
			this.listBoxBuffer.Location = new System.Drawing.Point(3, 3);
			this.listBoxBuffer.Name = "listBoxBuffer";
			this.listBoxBuffer.Size = new System.Drawing.Size(299, 316);
			this.listBoxBuffer.TabIndex = 0;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.listBoxPicture);
			this.tabPage3.ImageIndex = 3;
			this.tabPage3.Location = new System.Drawing.Point(4, 23);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(305, 331);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "画像";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// listBoxPicture
			// 
			this.listBoxPicture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxPicture.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBoxPicture.FormattingEnabled = true;
			this.listBoxPicture.Location = new System.Drawing.Point(0, 0);
			this.listBoxPicture.Name = "listBoxPicture";
			this.listBoxPicture.ScrollAlwaysVisible = true;
			this.listBoxPicture.Size = new System.Drawing.Size(305, 329);
			this.listBoxPicture.TabIndex = 1;
			// 
			// HistoryForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(350, 386);
			this.Controls.Add(this.tabControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "HistoryForm";
			this.Text = "クリップボード履歴";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HistoryForm_FormClosing);
			this.listContextMenuStrip.ResumeLayout(false);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// 履歴文字列一覧を取得します。
		/// </summary>
		public ListBox.ObjectCollection History
		{
			// Returns the list's live item collection, so changes made through it show in the list
			// at once.
			get
			{
				return this.listBoxHistory.Items;
			}
		}

		public string ScriptFile
		{
			get
			{
				// Index 0 is always the "no script" entry added by SetupScriptFiles, so it maps to
				// an empty string. This assumes SetupScriptFiles has run; with no items,
				// SelectedIndex is -1 and SelectedItem is null.
				if( 0 == comboBoxScriptFile.SelectedIndex ) {
					return string.Empty;
				}
				// Items other than index 0 are bare file names, because SetupScriptFiles adds
				// Path.GetFileName results.
				return comboBoxScriptFile.SelectedItem.ToString();
			}
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public HistoryForm()
		{
			this.InitializeComponent();
			// Geometry is restored before the Dock settings below, so docking then fills the
			// restored client size.
			FormUtil.GeometryFromString(ClipClop.Properties.Settings.Default.WindowGeometryHistoryForm, this);

			tabControl.Dock = DockStyle.Fill;
			splitContainer.Dock = DockStyle.Fill;
			listBoxHistory.Dock = DockStyle.Fill;
			// Both flags start true because the designer adds the buffer and image tabs; Setup
			// relies on this to toggle the tabs correctly.
			useBufferText_ = true;
			useImageHistory_ = true;
		}

		/// <summary>
		/// ホットキーのアクティブイベントハンドラです。
		/// </summary>
		public void HotkeyEventHandler_Active()
		{
			Open();
		}

		/// <summary>
		/// ホットキーの履歴削除イベントハンドラです。
		/// </summary>
		public void HotkeyEventHandler_DeleteHistory()
		{
			// Removes the last entry from the history list.
			this.listBoxHistory.RemoveLast();
		}

		/// <summary>
		/// リストのアイテムを先頭に移動イベントのハンドラです。
		/// </summary>
		private void 先頭に移動ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// The two move handlers differ only in the flag passed to MoveHead.
			listBoxHistory.MoveHead( false );
		}

		/// <summary>
		/// リストのアイテムを改行を削除して先頭へイベントのハンドラです。
		/// </summary>
		private void 改行を削除して先頭へToolStripMenuItem_Click( object sender, EventArgs e )
		{
			listBoxHistory.MoveHead( true );
		}

		/// <summary>
		/// リストのアイテムを削除イベントのハンドラです。
		/// </summary>
		private void 削除ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// Removes the selected row.
			this.listBoxHistory.DeleteSelectedItem();
		}

		/// <summary>
		/// リストの全てのアイテムを削除イベントのハンドラです。
		/// </summary>
		private void 全て削除toolStripMenuItem_Click( object sender, EventArgs e )
		{
			// After clearing there is no selection, so the menu is switched off here in case
			// SelectedIndexChanged does not fire.
			listBoxHistory.Clear();
			this.SetListContextMenuStripEnabled( false );
		}

		/// <summary>
		/// ファイルに保存イベントのハンドラです。
		/// </summary>
		private void ファイルに保存toolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Nothing is saved without a selected row.
			if (this.listBoxHistory.SelectedIndex < 0)
			{
				return;
			}
			string s = this.listBoxHistory.SelectedItem.ToString();

			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.DefaultExt = "txt";
				dialog.OverwritePrompt = true;
				// A null or empty setting becomes string.Empty.
				dialog.InitialDirectory = string.IsNullOrEmpty(ClipClop.Properties.Settings.Default.InitialDirectoryTextFile) ? string.Empty : ClipClop.Properties.Settings.Default.InitialDirectoryTextFile;
				// The suggested file name is built from the selected text itself.
				dialog.FileName = User.Util.MakeFileName(s);
				dialog.Filter = "TEXTファイル(*.TXT)|*.TXT|すべてのファイル(*.*)|*.*";

				DialogResult result = dialog.ShowDialog();
				if (DialogResult.OK != result)
				{
					return;
				}
				
				// The chosen folder is remembered before writing, so it is kept even if the write
				// below fails.
				ClipClop.Properties.Settings.Default.InitialDirectoryTextFile = Path.GetDirectoryName(dialog.FileName);

				try
				{
					// This overwrites the file (append is false) and writes UTF-8. Any IO error is
					// shown to the user instead of being thrown.
					using (StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
					{
						writer.Write(s);
						writer.Close();
					}
				}
				catch (Exception ex)
				{
					User.Util.ShowError(ex.Message);
				}
			}
		}

		/// <summary>
		/// リストの選択変更イベントのハンドラです。
		/// </summary>
		private void listBoxHistory_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.listBoxHistory.SelectedIndex < 0)
			{
				// リストの選択がないので、メニューを全て Disableドする。
				this.SetListContextMenuStripEnabled(false);
				return;
			}

			this.SetListContextMenuStripEnabled(true);
		}

		private void 編集toolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The index is captured before the dialog opens and is used afterwards to put the
			// edited text at the same position.
			int index = this.listBoxHistory.SelectedIndex;
			if (index < 0)
			{
				return;
			}
			string s = this.listBoxHistory.SelectedItem.ToString();

			using (EditHistoryForm form = new EditHistoryForm())
			{
				// The editor uses the same opacity and font as this form's list.
				form.Setup(this.Opacity, this.listBoxHistory.Font);
				form.HistoryString = s;
				DialogResult result = form.ShowDialog();
				if (DialogResult.OK != result)
				{
					return;
				}
				
				// An empty result leaves the list unchanged, the same as cancelling.
				if (string.IsNullOrEmpty(form.HistoryString))
				{
					return;
				}
				// For any row but the first, the edited text is inserted at the same index and the
				// old entry, now shifted to index + 1, is removed, so the position is kept and the
				// count does not change.
				if (0 != index)
				{
					// Example: editing row 2 of 5 inserts at 2, the old text moves to 3 and is
					// removed there, so the count stays at 5.
					this.listBoxHistory.Items.Insert(index, form.HistoryString);
					this.listBoxHistory.Items.RemoveAt(index + 1);
				}
				else
				{
					// Row 0 is only removed here, and the edited text goes to the clipboard
					// instead. If the clipboard write fails, the edited text goes back into row 0.
					this.listBoxHistory.Items.RemoveAt(0);
					DataObject data = new DataObject();
					data.SetData(form.HistoryString);
					try
					{
						//クリップボードに書き込む
						ClipboardAdapter.SetDataObject(data, true);
					}
					catch (ExternalException)
					{
						//操作は成功しなかった場合はスロー
						this.listBoxHistory.Items.Insert(0, form.HistoryString);
					}
				}
			}
		}

		public void Read(string path)
		{
			// The history list box does the parsing; this form only passes the path.
			listBoxHistory.Read(path);
		}

		public void Save(string pathHistory)
		{
			// FileMode.Create truncates an existing file, so a failure inside Save can leave a
			// partly written file.
			using (FileStream fs = new FileStream(pathHistory, FileMode.Create, FileAccess.Write))
			{
				listBoxHistory.Save(fs);
				fs.Close();
			}
		}

		public void ReadBuffer(string path)
		{
			listBoxBuffer.Read(path);
		}
		
		public void SaveBuffer(string path)
		{
			// Same pattern as Save: the file is created or truncated before the buffer list writes
			// to it.
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				listBoxBuffer.Save(fs);
				fs.Close();
			}
		}

		public void ReadImage(string path)
		{
			// The picture list box loads its own stored images from the path.
			listBoxPicture.Read(path);
		}

		public void SaveImage(string path)
		{
			// Same create-or-truncate pattern as Save and SaveBuffer.
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				listBoxPicture.Save(fs);
				fs.Close();
			}
		}

		/// <summary>
		/// セットアップします。
		/// </summary>
		public void Setup(bool alwaysTop, double opacity, Font f, int maxCout, int maxBufferCout, bool useBufferText, ImageHistoryOptions imageHistoryOptions)
		{
			// All options are applied on every call, so Setup can be run again after settings
			// change.
			TopMost = alwaysTop;
			Opacity = opacity;
			this.listBoxHistory.Font = f;
			this.listBoxHistory.SetMax(maxCout);
			// The history and buffer lists each get their own maximum count.
			this.listBoxBuffer.SetMax(maxBufferCout);
			// The tab is only toggled when the flag changes. Contains/Remove/Add flip the page, so
			// this relies on useBufferText_ always matching whether tabPage2 is in the tab
			// control; the constructor starts it at true because the designer adds the page.
			if( useBufferText_ != useBufferText ) {
				// Disabling the buffer list keeps it in step with the tab being removed.
				this.listBoxBuffer.Enabled = useBufferText;
				if (tabControl.Controls.Contains(tabPage2))
				{
					tabControl.Controls.Remove(tabPage2);
				}
				else
				{
					tabControl.Controls.Add(tabPage2);
				}
			}
			useBufferText_ = useBufferText;

			// The row height for drawing images comes from the image options, with its own maximum
			// count.
			this.listBoxPicture.ItemHeight = imageHistoryOptions.ItemHeight;
			this.listBoxPicture.SetMax(imageHistoryOptions.MaxImage);
			// Same toggle rule as the buffer tab: useImageHistory_ must track whether tabPage3 is
			// present, or a later Setup call would flip it the wrong way.
			if (useImageHistory_ != imageHistoryOptions.bEnable_)
			{
				if (tabControl.Controls.Contains(tabPage3))
				{
					tabControl.Controls.Remove(tabPage3);
				}
				else
				{
					tabControl.Controls.Add(tabPage3);
				}
			}
			useImageHistory_ = imageHistoryOptions.bEnable_;
		}

		/// <summary>
		/// リストのコンテキストメニューを操作可能にするかどうか設定します。
		/// </summary>
		/// <param name="enable">操作可能にするかどうか。本当なら操作可能。</param>
		private void SetListContextMenuStripEnabled(bool enable)
		{
			// Both the items and the strip itself are toggled. The designer sets every item and
			// the strip to disabled, so nothing works until a row is selected.
			foreach (ToolStripItem item in this.listContextMenuStrip.Items)
			{
				item.Enabled = enable;
			}
			// Turning off the strip as well as its items keeps an empty selection from offering
			// any action.
			this.listContextMenuStrip.Enabled = enable;
		}

		/// <summary>
		/// フォームを開くイベントのハンドラです。
		/// </summary>
		public void Open_Click( object sender, MouseEventArgs e )
		{
			// Both overloads call Open, so the form can be wired to both mouse-event and
			// plain-event sources.
			Open();
		}

		/// <summary>
		/// フォームを開くイベントのハンドラです。
		/// </summary>
		public void Open_Click( object sender, EventArgs e )
		{
			Open();
		}

		/// <summary>
		/// フォームを閉じる時のイベントのハンドラです。
		/// </summary>
		private void HistoryForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Geometry is saved only when CheckClosing returns true.
			if( ! CheckClosing( sender, e ) ) {
				return;
			}
			// The geometry string goes into the settings object; saving the settings to disk is
			// not done here.
			ClipClop.Properties.Settings.Default.WindowGeometryHistoryForm = FormUtil.GeometryToString( this );
		}
		
		public void InsertHead(string text)
		{
			// Adds text at the head of the history list; the list box applies its own rules.
			this.listBoxHistory.InsertHead(text);
		}

		/// <summary>
		/// Must match whether tabPage2 is in the tab control; also read by the menu Opening
		/// handler.
		/// </summary>
		private bool useBufferText_;

		/// <summary>
		/// Must match whether tabPage3 is in the tab control.
		/// </summary>
		private bool useImageHistory_;

		public void SetupScriptFiles(string folder, string lastFilename)
		{
			// The list is rebuilt from scratch and index 0 is selected first, so the "no script"
			// entry stays selected whenever the folder is empty or missing, or no file name
			// matches.
			comboBoxScriptFile.Items.Clear();
			comboBoxScriptFile.Items.Add(Properties.Resources.CmbNoScript);
			comboBoxScriptFile.SelectedIndex = 0;
			if( string.IsNullOrEmpty( folder ) || !Directory.Exists( folder ) ) {
				return;
			}
			// The ScriptFileExt setting is the search pattern; only the top folder is searched.
			string[] files = Directory.GetFiles(folder, Properties.Settings.Default.ScriptFileExt);
			foreach(string path in files)
			{
				string file = Path.GetFileName(path);
				// Add returns the new item's index, which is used below to select a matching file.
				int index = comboBoxScriptFile.Items.Add(file);

				// The comparison ignores case. If more than one file matches, the last one added
				// wins.
				if (!string.IsNullOrEmpty(lastFilename) && 0 == string.Compare(file, lastFilename, true))
				{
					// パスが一致する。
					comboBoxScriptFile.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// コンテキストメニュー「バッファーに転送」イベントのハンドラです。
		/// </summary>
		private void toolStripMenuItemToBuffer_Click( object sender, EventArgs e )
		{
			// Without a selected row, nothing is sent to the buffer.
			if( listBoxHistory.SelectedIndex < 0) {
				return;
			}
			string s = listBoxHistory.SelectedItem.ToString();
			// The buffer list's Register call decides how the text is stored.
			listBoxBuffer.Register(s);
		}

		private void listContextMenuStrip_Opening( object sender, CancelEventArgs e )
		{
			// This runs every time the menu opens, because SetListContextMenuStripEnabled turns
			// every item on, including the buffer item, even when the buffer is disabled.
			toolStripMenuItemToBuffer.Enabled = useBufferText_;
		}
	}
}
