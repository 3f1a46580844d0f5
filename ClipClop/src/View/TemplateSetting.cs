/*
 * Edits a tree of menu entries (folders, separators and sentences) read from an XML file that may
 * be encrypted, and previews the clicked entry's value in a read-only text box. The file passed to
 * the constructor is read in TemplateSetting_Load, while Open, the QTClip import, Google Documents
 * and New each replace the tree through the same reader-then-Setup path. Edit handlers set
 * bDutyFlag_, which Save As clears and which New and FormClosing check before anything is
 * discarded. The lock picture flips encrypted_ through UpdateEncrypted, and that flag decides
 * whether Save As asks for a password, what GetXmlCipheredDocument stamps on the document, and
 * whether closing requires a password that callers then read from PasswordString.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Encoding = System.Text.Encoding;
using Environment = System.Environment;
using System.Drawing;
using ClipClop.Properties;
using ClipClop.User;
using CaLib.User;

namespace ClipClop.View
{
	/// <summary>
	/// Dialog that edits the snippet tree. It tracks unsaved changes in bDutyFlag_ and the lock
	/// state in encrypted_, and keeps the password for the current file so the caller can read it
	/// after closing.
	/// </summary>
	public class TemplateSetting : Form
	{
		#region <<< Constructor / Destructor >>>
		/// <summary>
		/// Holds whichever password was set last: the one from the constructor, or one typed at
		/// Load, in ReadFile or while closing. Save As asks for its own password and does not store
		/// it here.
		/// </summary>
		public String PasswordString {
			get { return passwordString_; }
		}

		/// <summary>
		/// Starts with no template path and no password, so passwordString_ and templateFilePath_
		/// stay null until a file is opened.
		/// </summary>
		public TemplateSetting()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// Restores the geometry string that TemplateSetting_FormClosed writes back to the same
			// setting on every close.
			FormUtil.GeometryFromString( Settings.Default.WindowGeometryTemplateSetting, this );

			treeView.LabelEdit = true;
			// The tree view raises this after a drag and drop, so moves made with the mouse also
			// count as unsaved changes.
			treeView.DragDropItemChanged += new TemplateSettingTreeView.DragDropEventHandler(DragDropItemChanged);

			// The other constructor leaves this to the finally block in TemplateSetting_Load.
			UpdateEncrypted( false );
		}

		/// <summary>
		/// Only stores the path and password here. The file is not read until TemplateSetting_Load,
		/// where a non-empty password is used without a prompt.
		/// </summary>
		public TemplateSetting( String templateFilePath, String passwordString )
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			FormUtil.GeometryFromString( Settings.Default.WindowGeometryTemplateSetting, this );

			passwordString_ = passwordString;
			templateFilePath_ = templateFilePath;

			treeView.LabelEdit = true;
			treeView.DragDropItemChanged += new TemplateSettingTreeView.DragDropEventHandler(DragDropItemChanged);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// HACK : <<< 使用されているリソースのクリーンナップ >>>
			if( disposing ) {
				// components holds the context menu strip, which InitializeComponent creates with
				// this container, so disposing it also disposes the menu.
				if( (components != null) ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region <<< Windows Form Designer generated code >>>
		/// <summary>
		/// Lays out the tree above the read-only preview box in a horizontal split, with the lock
		/// picture and OK/Cancel along the bottom. The DialogResult values set on the two buttons
		/// are what TemplateSetting_FormClosing tests.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateSetting));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.新規作成NToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openOToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.googleDocumentsからToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.名前をつけて保存ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.追加AToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.フォルダToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.セパレーターToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.定型文ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.削除DToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.編集EToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.コピーCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.カットCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ペーストPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.上に移動UToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.下に移動ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.すべて展開ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.全てたたむToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.treeView = new TemplateSettingTreeView();
			this.textBox = new System.Windows.Forms.TextBox();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.menuStrip.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			//
			// buttonOK
			//
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(29, 276);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "&OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(110, 276);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			// menuStrip
			//
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.fileFToolStripMenuItem});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(312, 24);
			this.menuStrip.TabIndex = 3;
			this.menuStrip.Text = "menuStrip1";
			//
			// fileFToolStripMenuItem
			//
			this.fileFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.新規作成NToolStripMenuItem,
				this.openOToolStripMenuItem,
				this.toolStripMenuItemFile,
				this.名前をつけて保存ToolStripMenuItem});
			this.fileFToolStripMenuItem.Name = "fileFToolStripMenuItem";
			this.fileFToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
			this.fileFToolStripMenuItem.Text = "ファイル(&F)";
			//
			// 新規作成NToolStripMenuItem
			//
			this.新規作成NToolStripMenuItem.Name = "新規作成NToolStripMenuItem";
			this.新規作成NToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
			this.新規作成NToolStripMenuItem.Text = "新規作成(&N)";
			this.新規作成NToolStripMenuItem.Click += new System.EventHandler(this.新規作成NToolStripMenuItem_Click);
			//
			// openOToolStripMenuItem
			//
			this.openOToolStripMenuItem.Name = "openOToolStripMenuItem";
			this.openOToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
			this.openOToolStripMenuItem.Text = "開く(&O)...";
			this.openOToolStripMenuItem.ToolTipText = "定型文定義ファイルを読み込みます。";
			this.openOToolStripMenuItem.Click += new System.EventHandler(this.openOToolStripMenuItem_Click);
			//
			// toolStripMenuItemFile
			//
			this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.importToolStripMenuItem,
				this.googleDocumentsからToolStripMenuItem});
			this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
			this.toolStripMenuItemFile.Size = new System.Drawing.Size(177, 22);
			this.toolStripMenuItemFile.Text = "インポート(&I)";
			//
			// importToolStripMenuItem
			//
			this.importToolStripMenuItem.Name = "importToolStripMenuItem";
			this.importToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.importToolStripMenuItem.Text = "&QTClip メニュー定義ファイル...";
			this.importToolStripMenuItem.ToolTipText = "QTClipのメニュー定義ファイル（QTCLIP.TXT）を読み込みます。";
			this.importToolStripMenuItem.Click += new System.EventHandler(this.importToolStripMenuItem_Click_1);
			//
			// googleDocumentsからToolStripMenuItem
			//
			this.googleDocumentsからToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("googleDocumentsからToolStripMenuItem.Image")));
			this.googleDocumentsからToolStripMenuItem.Name = "googleDocumentsからToolStripMenuItem";
			this.googleDocumentsからToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.googleDocumentsからToolStripMenuItem.Text = "&Google Documents...";
			this.googleDocumentsからToolStripMenuItem.Click += new System.EventHandler(this.googleDocumentsからToolStripMenuItem_Click);
			//
			// 名前をつけて保存ToolStripMenuItem
			//
			this.名前をつけて保存ToolStripMenuItem.Name = "名前をつけて保存ToolStripMenuItem";
			this.名前をつけて保存ToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
			this.名前をつけて保存ToolStripMenuItem.Text = "名前をつけて保存(&A)...";
			this.名前をつけて保存ToolStripMenuItem.Click += new System.EventHandler(this.名前をつけて保存ToolStripMenuItem_Click);
			//
			// contextMenuStrip
			//
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.追加AToolStripMenuItem,
				this.削除DToolStripMenuItem,
				this.編集EToolStripMenuItem,
				this.toolStripSeparator1,
				this.コピーCToolStripMenuItem,
				this.カットCToolStripMenuItem,
				this.ペーストPToolStripMenuItem,
				this.toolStripSeparator2,
				this.上に移動UToolStripMenuItem,
				this.下に移動ToolStripMenuItem,
				this.toolStripSeparator3,
				this.すべて展開ToolStripMenuItem,
				this.全てたたむToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(132, 242);
			//
			// 追加AToolStripMenuItem
			//
			this.追加AToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.フォルダToolStripMenuItem,
				this.セパレーターToolStripMenuItem,
				this.定型文ToolStripMenuItem});
			this.追加AToolStripMenuItem.Image = global::ClipClop.Properties.Resources.Add;
			this.追加AToolStripMenuItem.Name = "追加AToolStripMenuItem";
			this.追加AToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.追加AToolStripMenuItem.Text = "追加(&A)";
			//
			// フォルダToolStripMenuItem
			//
			this.フォルダToolStripMenuItem.Image = global::ClipClop.Properties.Resources.folders_stack;
			this.フォルダToolStripMenuItem.Name = "フォルダToolStripMenuItem";
			this.フォルダToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.フォルダToolStripMenuItem.Text = "フォルダー";
			this.フォルダToolStripMenuItem.Click += new System.EventHandler(this.フォルダToolStripMenuItem_Click);
			//
			// セパレーターToolStripMenuItem
			//
			this.セパレーターToolStripMenuItem.Image = global::ClipClop.Properties.Resources.ui_splitter;
			this.セパレーターToolStripMenuItem.Name = "セパレーターToolStripMenuItem";
			this.セパレーターToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.セパレーターToolStripMenuItem.Text = "セパレーター";
			this.セパレーターToolStripMenuItem.Click += new System.EventHandler(this.セパレーターToolStripMenuItem_Click);
			//
			// 定型文ToolStripMenuItem
			//
			this.定型文ToolStripMenuItem.Image = global::ClipClop.Properties.Resources.edit;
			this.定型文ToolStripMenuItem.Name = "定型文ToolStripMenuItem";
			this.定型文ToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.定型文ToolStripMenuItem.Text = "定型文";
			this.定型文ToolStripMenuItem.Click += new System.EventHandler(this.定型文ToolStripMenuItem_Click);
			//
			// 削除DToolStripMenuItem
			//
			this.削除DToolStripMenuItem.Image = global::ClipClop.Properties.Resources.DeleteHS;
			this.削除DToolStripMenuItem.Name = "削除DToolStripMenuItem";
			this.削除DToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.削除DToolStripMenuItem.Text = "削除(&D)";
			this.削除DToolStripMenuItem.Click += new System.EventHandler(this.削除DToolStripMenuItem_Click);
			//
			// 編集EToolStripMenuItem
			//
			this.編集EToolStripMenuItem.Image = global::ClipClop.Properties.Resources.EditPen;
			this.編集EToolStripMenuItem.Name = "編集EToolStripMenuItem";
			this.編集EToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.編集EToolStripMenuItem.Text = "編集(&E)";
			this.編集EToolStripMenuItem.Click += new System.EventHandler(this.編集EToolStripMenuItem_Click);
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(128, 6);
			//
			// コピーCToolStripMenuItem
			//
			this.コピーCToolStripMenuItem.Image = global::ClipClop.Properties.Resources.CopyHS;
			this.コピーCToolStripMenuItem.Name = "コピーCToolStripMenuItem";
			this.コピーCToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.コピーCToolStripMenuItem.Text = "コピー(&C)";
			this.コピーCToolStripMenuItem.Click += new System.EventHandler(this.コピーCToolStripMenuItem_Click);
			//
			// カットCToolStripMenuItem
			//
			this.カットCToolStripMenuItem.Image = global::ClipClop.Properties.Resources.CutHS;
			this.カットCToolStripMenuItem.Name = "カットCToolStripMenuItem";
			this.カットCToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.カットCToolStripMenuItem.Text = "切り取り(&T)";
			this.カットCToolStripMenuItem.Click += new System.EventHandler(this.カットCToolStripMenuItem_Click);
			//
			// ペーストPToolStripMenuItem
			//
			this.ペーストPToolStripMenuItem.Image = global::ClipClop.Properties.Resources.PasteHS;
			this.ペーストPToolStripMenuItem.Name = "ペーストPToolStripMenuItem";
			this.ペーストPToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.ペーストPToolStripMenuItem.Text = "貼り付け(&P)";
			this.ペーストPToolStripMenuItem.Click += new System.EventHandler(this.ペーストPToolStripMenuItem_Click);
			//
			// toolStripSeparator2
			//
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(128, 6);
			//
			// 上に移動UToolStripMenuItem
			//
			this.上に移動UToolStripMenuItem.Image = global::ClipClop.Properties.Resources.GoToPreviousMessage;
			this.上に移動UToolStripMenuItem.Name = "上に移動UToolStripMenuItem";
			this.上に移動UToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.上に移動UToolStripMenuItem.Text = "上に移動(&U)";
			this.上に移動UToolStripMenuItem.Click += new System.EventHandler(this.上に移動UToolStripMenuItem_Click);
			//
			// 下に移動ToolStripMenuItem
			//
			this.下に移動ToolStripMenuItem.Image = global::ClipClop.Properties.Resources.GoDown;
			this.下に移動ToolStripMenuItem.Name = "下に移動ToolStripMenuItem";
			this.下に移動ToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.下に移動ToolStripMenuItem.Text = "下に移動(&L)";
			this.下に移動ToolStripMenuItem.Click += new System.EventHandler(this.下に移動ToolStripMenuItem_Click);
			//
			// toolStripSeparator3
			//
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(128, 6);
			//
			// すべて展開ToolStripMenuItem
			//
			this.すべて展開ToolStripMenuItem.Name = "すべて展開ToolStripMenuItem";
			this.すべて展開ToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.すべて展開ToolStripMenuItem.Text = "全て展開";
			this.すべて展開ToolStripMenuItem.Click += new System.EventHandler(this.すべて展開ToolStripMenuItem_Click);
			//
			// 全てたたむToolStripMenuItem
			//
			this.全てたたむToolStripMenuItem.Name = "全てたたむToolStripMenuItem";
			this.全てたたむToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.全てたたむToolStripMenuItem.Text = "全てたたむ";
			this.全てたたむToolStripMenuItem.Click += new System.EventHandler(this.全てたたむToolStripMenuItem_Click);
			//
			// splitContainer
			//
			this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer.Location = new System.Drawing.Point(0, 29);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// splitContainer.Panel1
			//
			this.splitContainer.Panel1.Controls.Add(this.treeView);
			//
			// splitContainer.Panel2
			//
			this.splitContainer.Panel2.Controls.Add(this.textBox);
			this.splitContainer.Size = new System.Drawing.Size(312, 241);
			this.splitContainer.SplitterDistance = 200;
			this.splitContainer.TabIndex = 5;
			//
			// treeView
			//
			this.treeView.AllowDrop = true;
			this.treeView.ContextMenuStrip = this.contextMenuStrip;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.ImageIndex = 0;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size(312, 200);
			this.treeView.TabIndex = 0;
			this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
			this.treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_AfterLabelEdit);
			this.treeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyUp);
			this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
			this.treeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_BeforeLabelEdit);
			//
			// textBox
			//
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.Size = new System.Drawing.Size(312, 37);
			this.textBox.TabIndex = 0;
			//
			// pictureBox
			//
			this.pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox.Image = global::ClipClop.Properties.Resources._lock;
			this.pictureBox.Location = new System.Drawing.Point(0, 276);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(21, 23);
			this.pictureBox.TabIndex = 6;
			this.pictureBox.TabStop = false;
			this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
			//
			// TemplateSetting
			//
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(312, 303);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.menuStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip;
			this.MinimizeBox = false;
			this.Name = "TemplateSetting";
			this.Text = "定型文の設定";
			this.Load += new System.EventHandler(this.TemplateSetting_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TemplateSetting_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TemplateSetting_FormClosing);
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.contextMenuStrip.ResumeLayout(false);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.Panel2.PerformLayout();
			this.splitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		#region <<< Method >>>
		/// <summary>
		/// Hooked to the tree view's DragDropItemChanged event in both constructors.
		/// </summary>
		public void DragDropItemChanged()
		{
			// A drag and drop inside the tree counts as an unsaved change.
			bDutyFlag_ = true;
		}

		#endregion
		#region <<< Event handler >>>
		/// <summary>
		/// Runs once when the form first loads. Any read or decrypt error is reported through
		/// Util.ShowError and the form still opens.
		/// </summary>
		void TemplateSetting_Load( object sender, EventArgs e )
		{
			bool bEncrypted = false;
			try {
				Cursor = Cursors.WaitCursor;

				XmlContextMenuReader treader = new XmlContextMenuReader();
				treader.Read( templateFilePath_ );

				XmlCipheredDocument doc = treader.GetDocument();
				if( doc.IsEncrypted()) {
					// A password from the constructor is used without asking. Only a missing one
					// prompts the user, and a wrong one fails in Decrypt and lands in the catch
					// below.
					if( string.IsNullOrEmpty( passwordString_ )) {
						// Cancelling the prompt throws, so it ends in the same catch and message
						// as a failed read.
						if( PasswordForm.ShowInputPassword( ref passwordString_ ) == false ) {
							throw new FundamentalException( Resources.EF010 );
						}
					}
					doc.Decrypt( passwordString_ );
				}
				// Read after Decrypt, and applied in finally, so any failure before this point
				// leaves the dialog showing unlocked.
				bEncrypted = doc.IsEncrypted();
				// Setup receives the document only after decryption has succeeded.
				treeView.Setup( doc );
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF005 + Environment.NewLine + ex.Message );
			}
			finally {
				UpdateEncrypted( bEncrypted );
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Clears only the tree and the preview. The unsaved flag, lock state and password are left
		/// to the caller.
		/// </summary>
		void Initialize()
		{
			treeView.Nodes.Clear();
			textBox.Text = string.Empty;
		}

		/// <summary>
		/// Imports a plain-text menu file through QtClipContextMenuReader. bDutyFlag_ is not
		/// changed here, so whatever unsaved state existed before is kept.
		/// </summary>
		void importToolStripMenuItem_Click_1( object sender, EventArgs e )
		{
			String filePath;
			using( OpenFileDialog ofd = new OpenFileDialog()) {
				ofd.FileName = "QTCLIP.TXT";
				ofd.Filter = "TEXTファイル(*.TXT)|*.TXT|すべてのファイル(*.*)|*.*";
				ofd.InitialDirectory = string.IsNullOrEmpty( Settings.Default.InitialDirectoryQtFile ) ?
										string.Empty : Settings.Default.InitialDirectoryQtFile;
				DialogResult dr = ofd.ShowDialog();
				if( dr != DialogResult.OK ) {
					return;
				}

				filePath = ofd.FileName;
				// The folder is remembered only when the user confirmed a file.
				Settings.Default.InitialDirectoryQtFile = Path.GetDirectoryName( ofd.FileName );
			}

			try {
				Cursor = Cursors.WaitCursor;

				QtClipContextMenuReader qtreader = new QtClipContextMenuReader();
				qtreader.Read( filePath );

				// Cleared only after the import parsed, so a failed import leaves the tree as it
				// was.
				Initialize();
				treeView.Setup( qtreader.GetDocument());
				// Imported content is never encrypted, so the lock is shown open. The password
				// from an earlier file is not cleared.
				UpdateEncrypted( false );
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF005 + Environment.NewLine + ex.Message );
			}
			finally {
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// This is the only caller of UpdateContextMenu, so the enabled state of the context menu
		/// items follows the node last clicked with the mouse.
		/// </summary>
		void treeView_NodeMouseClick( object sender, TreeNodeMouseClickEventArgs e )
		{
			TemplateSettingTreeNode node = e.Node as TemplateSettingTreeNode;
			if( node == null ) {
				textBox.Text = string.Empty;
				// node is null here. UpdateContextMenu returns before using it when bItemSelected
				// is false.
				UpdateContextMenu( false, node );
			}
			else {
				textBox.Text = node.DisplayValue;
				UpdateContextMenu( true, node );
			}
		}

		/// <summary>
		/// Only sentence nodes open an editor on double click. Folders are renamed through Edit or
		/// by label editing.
		/// </summary>
		void treeView_NodeMouseDoubleClick( object sender, TreeNodeMouseClickEventArgs e )
		{
			TemplateSettingTreeNode node = e.Node as TemplateSettingTreeNode;
			if( node == null ) {
				return;
			}

			if( node.Classification != ContextMenuSettingDefinition.Classification.sentence ) {
				return;
			}

			try {
				// The form opens with the node's current type, name, value and latter text, and
				// its results replace all four.
				using( TemplateItemForm itemForm = new TemplateItemForm( node.SentenceType, node.NameAttribute,
					node.ValueAttribute, node.LatterAttribute )) {
					itemForm.StartPosition = FormStartPosition.Manual;
					itemForm.Location = Control.MousePosition;

					DialogResult dr = itemForm.ShowDialog();
					if( dr != DialogResult.OK ) {
						return;
					}
					node.EditAttribute( itemForm.SentenceType, itemForm.DispName, itemForm.DispValue, itemForm.DispLatter );
					// Update redraws the node from the edited attributes.
					node.Update();
					bDutyFlag_ = true;
				}
			}
			catch( Exception ex ) {
				Util.ShowError( ex.Message );
			}
			// Reached after a successful edit or an error, but not after Cancel, which returns
			// from the method.
			textBox.Text = node.DisplayValue;
		}

		/// <summary>
		/// Lets the user choose another XML template file and passes it to ReadFile.
		/// </summary>
		void openOToolStripMenuItem_Click( object sender, EventArgs e )
		{
			String filePath;
			using( OpenFileDialog ofd = new OpenFileDialog()) {
				// Offers the current template file name as the default.
				ofd.FileName = Path.GetFileName( templateFilePath_ );
				ofd.Filter = "XMLファイル(*.XML)|*.XML|すべてのファイル(*.*)|*.*";
				// When no folder is remembered, the dialog starts in the folder of the file given
				// to the constructor.
				ofd.InitialDirectory = string.IsNullOrEmpty( Settings.Default.InitialDirectoryXmlFile ) ?
										Path.GetDirectoryName( templateFilePath_ ) : Settings.Default.InitialDirectoryXmlFile;

				DialogResult dr = ofd.ShowDialog();
				if( dr != DialogResult.OK ) {
					return;
				}

				filePath = ofd.FileName;
				Settings.Default.InitialDirectoryXmlFile = Path.GetDirectoryName( ofd.FileName );
			}

			ReadFile( filePath );
		}

		/// <summary>
		/// Shared by Open and the Google Documents import. Unlike TemplateSetting_Load, it always
		/// prompts for an encrypted file and never reuses the stored password. bDutyFlag_ is left
		/// unchanged.
		/// </summary>
		void ReadFile( String filePath )
		{
			// Cleared first so an unencrypted file never carries over the previous file's
			// password.
			passwordString_ = string.Empty;

			try {
				Cursor = Cursors.WaitCursor;

				XmlContextMenuReader treader = new XmlContextMenuReader();
				treader.Read( filePath );
				XmlCipheredDocument doc = treader.GetDocument();
				if( doc.IsEncrypted()) {
					String pwd = string.Empty;
					if( PasswordForm.ShowInputPassword( ref pwd ) == false ) {
						throw new FundamentalException( Resources.EF010 );
					}
					doc.Decrypt( pwd );
					// Stored only after Decrypt returned without throwing.
					passwordString_ = pwd;
				}

				// The old tree is cleared only after the new file was read, so a failed open keeps
				// the current tree.
				Initialize();
				treeView.Setup( doc );
				// The lock follows IsEncrypted as it reports after Decrypt, in the same way as
				// TemplateSetting_Load.
				UpdateEncrypted( doc.IsEncrypted() );
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF005 + Environment.NewLine + ex.Message );
			}
			finally {
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// F2 starts a label edit on the selected node. treeView_BeforeLabelEdit can still refuse
		/// it.
		/// </summary>
		void treeView_KeyUp( object sender, KeyEventArgs e )
		{
			if( e.KeyCode == Keys.F2 ) {
				if( treeView.SelectedNode != null ) {
					treeView.SelectedNode.BeginEdit();
				}
			}
		}

		void treeView_BeforeLabelEdit( object sender, NodeLabelEditEventArgs e )
		{
			TemplateSettingTreeNode node = e.Node as TemplateSettingTreeNode;

			// HACK : ルートおよび区切りの場合はラベルを編集禁止とする。
			if( node == null || node.IsRoot()) {
				// The root and separators have no label of their own, and editfile sentences keep
				// a fixed label.
				e.CancelEdit = true;
				return;
			}
			if( node.Classification == ContextMenuSettingDefinition.Classification.separator ) {
				e.CancelEdit = true;
				return;
			}

			// HACK : ファイル編集がタグの場合はラベルを編集禁止とする。
			if( (node.Classification == ContextMenuSettingDefinition.Classification.sentence) &&
				(node.SentenceType == ContextMenuSettingDefinition.SentenceType.editfile) ) {
				e.CancelEdit = true;
				return;
			}
			e.CancelEdit = false;
		}

		/// <summary>
		/// BeforeLabelEdit cancels the edit for any node that is not a TemplateSettingTreeNode, so
		/// node is not null here.
		/// </summary>
		void treeView_AfterLabelEdit( object sender, NodeLabelEditEventArgs e )
		{
			// Label is null when the edit ends without a new text, so there is nothing to store.
			if( e.Label == null ) {
				// HACK : null が来た場合は無視する。
				return;
			}

			// Example: a node with name "Greeting" and value "Hello" renamed to "Hi" ends with
			// name "Hi" and value "Hello". With an empty name and value "Hello", it ends with
			// value "Hi".
			TemplateSettingTreeNode node = e.Node as TemplateSettingTreeNode;
			// A node with no name shows its value as its label, so a rename writes into the value.
			// Otherwise it writes into the name and keeps the value.
			if( String.IsNullOrEmpty( node.NameAttribute ) ) {
				node.EditAttribute( node.SentenceType, String.Empty, e.Label, node.LatterAttribute );
			}
			else {
				node.EditAttribute( node.SentenceType, e.Label, node.ValueAttribute, node.LatterAttribute );
			}
			bDutyFlag_ = true;
			textBox.Text = node.DisplayValue;
		}

		/// <summary>
		/// Enables each context menu item from the selected node's capabilities. When nothing is
		/// selected, only the expand and collapse items stay on.
		/// </summary>
		void UpdateContextMenu( Boolean bItemSelected, TemplateSettingTreeNode node )
		{
			// HACK : 常に有効なアイテムはここで一律に指定しておく。
			すべて展開ToolStripMenuItem.Enabled = true;
			全てたたむToolStripMenuItem.Enabled = true;

			if( bItemSelected == false ) {
				追加AToolStripMenuItem.Enabled = false;
				削除DToolStripMenuItem.Enabled = false;
				編集EToolStripMenuItem.Enabled = false;
				コピーCToolStripMenuItem.Enabled = false;
				カットCToolStripMenuItem.Enabled = false;
				ペーストPToolStripMenuItem.Enabled = false;
				上に移動UToolStripMenuItem.Enabled = false;
				下に移動ToolStripMenuItem.Enabled = false;
				return;
			}

			// IsAddable decides both whether new entries can be added and, with a copied node
			// present, whether Paste is enabled.
			追加AToolStripMenuItem.Enabled = node.IsAddable();
			// The root cannot be copied, cut, deleted or moved.
			コピーCToolStripMenuItem.Enabled = !node.IsRoot();
			カットCToolStripMenuItem.Enabled = !node.IsRoot();
			// Paste needs something on the clipboard and a target that accepts children.
			ペーストPToolStripMenuItem.Enabled = nodeCopied_ != null && node.IsAddable() ? true : false;	// HACK : ノードが選択されていないとFALSE
			削除DToolStripMenuItem.Enabled = !node.IsRoot();
			編集EToolStripMenuItem.Enabled = node.IsEditable();
			if( node.IsRoot()) {
				上に移動UToolStripMenuItem.Enabled = false;
				下に移動ToolStripMenuItem.Enabled = false;
			}
			else {
				// The first child cannot move up and the last cannot move down.
				上に移動UToolStripMenuItem.Enabled = node.PrevNode == null ? false : true;
				下に移動ToolStripMenuItem.Enabled = node.NextNode == null ? false : true;
			}
		}

		void すべて展開ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			treeView.ExpandAll();
		}

		void 全てたたむToolStripMenuItem_Click( object sender, EventArgs e )
		{
			treeView.CollapseAll();
		}

		/// <summary>
		/// Asks for a folder name and appends a folder with that name through AppendChild. Cancel
		/// changes nothing.
		/// </summary>
		void フォルダToolStripMenuItem_Click( object sender, EventArgs e )
		{
			using( InputStringForm inputForm = new InputStringForm() ) {
				inputForm.StartPosition = FormStartPosition.Manual;
				inputForm.Location = Control.MousePosition;

				DialogResult dr = inputForm.ShowDialog();
				if( dr != DialogResult.OK ) {
					return;
				}
				bDutyFlag_ = true;
				treeView.AppendChild( new TemplateSettingTreeNodeData( ContextMenuSettingDefinition.Classification.folder,
															inputForm.FName ));
			}
		}

		/// <summary>
		/// A separator needs no input, so it is appended at once.
		/// </summary>
		void セパレーターToolStripMenuItem_Click( object sender, EventArgs e )
		{
			bDutyFlag_ = true;
			treeView.AppendChild( new TemplateSettingTreeNodeData( ContextMenuSettingDefinition.Classification.separator ));
		}

		/// <summary>
		/// The form starts as an empty template sentence. A Cancel, or an error from the form,
		/// appends nothing.
		/// </summary>
		void 定型文ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			try {
				using( TemplateItemForm itemForm = new TemplateItemForm( ContextMenuSettingDefinition.SentenceType.template, "", "", "" ) ) {
					itemForm.StartPosition = FormStartPosition.Manual;
					itemForm.Location = Control.MousePosition;

					DialogResult dr = itemForm.ShowDialog();
					if( dr != DialogResult.OK ) {
						return;
					}

					// Built from the classification alone, and then each field is filled from the
					// form.
					TemplateSettingTreeNodeData templateData = new TemplateSettingTreeNodeData( ContextMenuSettingDefinition.Classification.sentence );
					templateData.sentenceType_ = itemForm.SentenceType;
					// An empty name leaves the name at the value set by the constructor.
					if( !String.IsNullOrEmpty( itemForm.DispName )) {
						templateData.nameAttribute_ = itemForm.DispName;
					}
					templateData.valueAttribute_ = itemForm.DispValue;
					templateData.latterAttribute_ = itemForm.DispLatter;

					treeView.AppendChild( templateData );
					bDutyFlag_ = true;
				}
			}
			catch( Exception ex ) {
				Util.ShowError( ex.Message );
			}
		}

		/// <summary>
		/// The menu item is enabled only when IsEditable holds for the clicked node. Each node
		/// class opens its own editor.
		/// </summary>
		void 編集EToolStripMenuItem_Click( object sender, EventArgs e )
		{
			TemplateSettingTreeNode node = treeView.SelectedNode as TemplateSettingTreeNode;

			switch( node.Classification )
			{
				case ContextMenuSettingDefinition.Classification.folder:
					using( InputStringForm inputForm = new InputStringForm( node.DisplayString )) {
						inputForm.StartPosition = FormStartPosition.Manual;
						inputForm.Location = Control.MousePosition;

						DialogResult dr = inputForm.ShowDialog();
						if( dr != DialogResult.OK ) {
							return;
						}
						bDutyFlag_ = true;
						// A folder keeps only its name, so value and latter are cleared. Text is
						// set directly here rather than through Update.
						node.EditAttribute( node.SentenceType, inputForm.FName, "", "" );
						node.Text = inputForm.FName;
					}
					break;
					
				case ContextMenuSettingDefinition.Classification.sentence:
					try {
						using( TemplateItemForm itemForm = new TemplateItemForm( node.SentenceType,
							node.NameAttribute, node.ValueAttribute, node.LatterAttribute )) {
							itemForm.StartPosition = FormStartPosition.Manual;
							itemForm.Location = Control.MousePosition;

							DialogResult dr = itemForm.ShowDialog();
							if( dr != DialogResult.OK ) {
								return;
							}
							node.EditAttribute( itemForm.SentenceType, itemForm.DispName, itemForm.DispValue, itemForm.DispLatter );
							node.Update();
							bDutyFlag_ = true;
						}
					}
					catch( Exception ex ) {
						Util.ShowError( ex.Message );
					}
					// As with a double click, the preview is refreshed after a successful edit or
					// an error, but not after Cancel.
					textBox.Text = node.DisplayValue;
					break;

				// Separators have nothing to edit.
				case ContextMenuSettingDefinition.Classification.separator:
					break;
			}
		}

		/// <summary>
		/// Marks the tree changed and lets the tree view remove its node.
		/// </summary>
		void 削除DToolStripMenuItem_Click( object sender, EventArgs e )
		{
			bDutyFlag_ = true;
			treeView.DeleteNode();
		}

		/// <summary>
		/// Copy leaves the tree unchanged, so the unsaved flag is not touched.
		/// </summary>
		void コピーCToolStripMenuItem_Click( object sender, EventArgs e )
		{
			if( treeView.SelectedNode != null ) {
				// The clipboard holds a clone, not the node in the tree, which Cut then deletes.
				nodeCopied_ = (TemplateSettingTreeNode) treeView.SelectedNode.Clone();
			}
		}

		/// <summary>
		/// Marked changed even when nothing is selected. The delete itself is left to the tree
		/// view.
		/// </summary>
		void カットCToolStripMenuItem_Click( object sender, EventArgs e )
		{
			bDutyFlag_ = true;
			if( treeView.SelectedNode != null ) {
				nodeCopied_ = (TemplateSettingTreeNode) treeView.SelectedNode.Clone();
			}
			treeView.DeleteNode();
		}

		/// <summary>
		/// The menu item is enabled only while nodeCopied_ is set, as UpdateContextMenu checks.
		/// </summary>
		void ペーストPToolStripMenuItem_Click( object sender, EventArgs e )
		{
			bDutyFlag_ = true;
			// A fresh clone on every paste lets one copied node be pasted many times, because a
			// TreeNode already in a tree cannot be added again.
			treeView.AppendChild( (TemplateSettingTreeNode) nodeCopied_.Clone() );
		}

		/// <summary>
		/// Enabled only for a non-root node that has a PrevNode, so pnode exists.
		/// </summary>
		void 上に移動UToolStripMenuItem_Click( object sender, EventArgs e )
		{
			TreeNode pnode = treeView.SelectedNode.PrevNode;
			TreeNode node = treeView.SelectedNode;
			
			// Swaps the node with the one above it. If pnode is at 2 and the selection at 3, both
			// RemoveAt(2) calls remove those two nodes, then node goes back in at 2 and pnode at
			// 3.
			int iIndex = pnode.Index;
			TreeNode pnodeParent = treeView.SelectedNode.Parent;
			pnodeParent.Nodes.RemoveAt( iIndex );
			pnodeParent.Nodes.RemoveAt( iIndex );
			pnodeParent.Nodes.Insert( iIndex, node );
			pnodeParent.Nodes.Insert( iIndex + 1, pnode );
			bDutyFlag_ = true;
			// Reselected because removing the node from the collection drops the selection.
			treeView.SelectedNode = node;
		}

		/// <summary>
		/// Enabled only for a non-root node that has a NextNode, so nnode exists.
		/// </summary>
		void 下に移動ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			TreeNode nnode = treeView.SelectedNode.NextNode;
			TreeNode node = treeView.SelectedNode;

			// Same swap, keyed on the selected node's own index. With the selection at 3 and nnode
			// at 4, both are removed at 3, then nnode goes in at 3 and node at 4.
			int iIndex = node.Index;
			TreeNode nnodeParent = treeView.SelectedNode.Parent;
			nnodeParent.Nodes.RemoveAt( iIndex );
			nnodeParent.Nodes.RemoveAt( iIndex );
			nnodeParent.Nodes.Insert( iIndex, nnode );
			nnodeParent.Nodes.Insert( iIndex + 1, node );
			bDutyFlag_ = true;
			// Reselected for the same reason as in the move up handler.
			treeView.SelectedNode = node;
		}

		/// <summary>
		/// Writes the current tree to a file chosen by the user. templateFilePath_ is read-only, so
		/// it still names the original file afterwards.
		/// </summary>
		void 名前をつけて保存ToolStripMenuItem_Click( object sender, EventArgs e )
		{
			String filePath;
			using( SaveFileDialog sfd = new SaveFileDialog()) {
				sfd.FileName = Path.GetFileName( templateFilePath_ );
				sfd.Filter = "XMLファイル(*.XML)|*.XML|すべてのファイル(*.*)|*.*";
				sfd.InitialDirectory = string.IsNullOrEmpty( Settings.Default.InitialDirectoryXmlFile ) ?
										Path.GetDirectoryName( templateFilePath_ ) : Settings.Default.InitialDirectoryXmlFile;
				// Asks before replacing an existing file.
				sfd.OverwritePrompt = true;

				DialogResult dr = sfd.ShowDialog();
				if( dr != DialogResult.OK ) {
					return;
				}

				filePath = sfd.FileName;
				Settings.Default.InitialDirectoryXmlFile = Path.GetDirectoryName( sfd.FileName );
			}

			String pwd = String.Empty;
			// Asked on every encrypted save rather than taken from passwordString_. Cancelling
			// stops before anything is written.
			if( Encryption && (PasswordForm.ShowInputPassword(ref pwd) == false)) {
				return;
			}

			try {
				Cursor = Cursors.WaitCursor;

				XmlCipheredDocument doc = GetXmlCipheredDocument();
				// pwd stays empty when the lock is open.
				doc.SaveTo( filePath, pwd );

				// Cleared only after the write succeeded, so a failed save still counts as
				// unsaved.
				bDutyFlag_ = false;
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF005 + Environment.NewLine + ex.Message );
			}
			finally {
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Builds a new document from the tree on every call.
		/// </summary>
		public XmlCipheredDocument GetXmlCipheredDocument()
		{
			XmlCipheredDocument doc = treeView.CreateDocument();
			// Uses the lock toggle, not the state of the file that was loaded.
			doc.SetEncryptionAttribute( Encryption );
			return doc;
		}

		/// <summary>
		/// Example: Cancel with no unsaved changes returns at once. OK skips the first block
		/// entirely and goes on to the password check.
		/// </summary>
		void TemplateSetting_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Cancel or a user close with changes needs confirmation. A confirmed discard returns
			// before the password check below. Mono reports UserClosing for OK as well, so OK is
			// excluded.
			if( ( e.CloseReason == CloseReason.UserClosing && DialogResult != DialogResult.OK ) ||
				DialogResult == DialogResult.Cancel ) {
				if( bDutyFlag_ == false ) {
					return;
				}
				if( Util.Confirm( Resources.MSG005 ) ) {
					return;
				}
				// Declining the discard keeps the dialog open.
				e.Cancel = true;
			}

			// An encrypted result needs a password the caller can read through PasswordString.
			// Refusing to give one keeps the dialog open.
			if( Encryption ) {
				if( String.IsNullOrEmpty( passwordString_ )) {
					if( PasswordForm.ShowInputPassword(ref passwordString_) == false ) {
						e.Cancel = true;
					}
				}
			}
		}

		void TemplateSetting_FormClosed( object sender, FormClosedEventArgs e )
		{
			// Saved on every close, including Cancel.
			Settings.Default.WindowGeometryTemplateSetting = FormUtil.GeometryToString( this );
		}

		/// <summary>
		/// Starts a new empty document. The password from the previous file is not cleared.
		/// </summary>
		void 新規作成NToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// Asks only when there are unsaved changes. Any answer but Yes keeps the current tree.
			if( bDutyFlag_ ) {
				// Uses MessageBox directly with Yes and No, where FormClosing uses Util.Confirm
				// with the same message.
				DialogResult dr = MessageBox.Show( Resources.MSG005, Application.ProductName,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question );
				if( dr != DialogResult.Yes ) {
					return;
				}
			}

			try {
				Cursor = Cursors.WaitCursor;
				var doc = XmlCipheredDocument.CreateEmptyDocument();
				treeView.Setup(doc);
				// An empty new document counts as saved.
				bDutyFlag_ = false;

				UpdateEncrypted( doc.IsEncrypted() );
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF005 + Environment.NewLine + ex.Message );
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Read by Save As, GetXmlCipheredDocument and FormClosing.
		/// </summary>
		public Boolean Encryption {
			get { return encrypted_; }
		}

		/// <summary>
		/// The only place encrypted_ is changed, so the flag and the icon never disagree.
		/// </summary>
		void UpdateEncrypted( Boolean bEncrypted ) {
			encrypted_ = bEncrypted;
			if( bEncrypted ) {
				pictureBox.Image = Resources._lock;
			}
			else {
				pictureBox.Image = Resources.lock_unlock;
			}
		}

		/// <summary>
		/// Asks before each change of lock state. Closing the lock does not ask for a password
		/// here; Save As and FormClosing ask for one later.
		/// </summary>
		void pictureBox_Click( object sender, EventArgs e ) {
			Boolean bEncrypted = false;
			if( Encryption ) {
				// Toggling only changes the flag and the icon. The file itself is written
				// encrypted or plain on the next save.
				if( Util.Confirm( Resources.MSG009 ) == false ) {
					return;
				}
				bEncrypted = false;
			}
			else {
				if( Util.Confirm( Resources.MSG008 ) == false ) {
					return;
				}
				bEncrypted = true;
			}
			// The flag is set because a later save will be written in the other form.
			bDutyFlag_ = true;
			UpdateEncrypted( bEncrypted );
		}

		/// <summary>
		/// Downloads through GoogleDocumentsForm to a temporary file, reads that file like an
		/// opened template, and then deletes it.
		/// </summary>
		void googleDocumentsからToolStripMenuItem_Click( object sender, EventArgs e ) {
			String filePath = String.Empty;
			try {
				using( GoogleDocumentsForm form = new GoogleDocumentsForm()) {
					if( form.ShowDialog() != DialogResult.OK ) {
						return;
					}
					filePath = form.TempFilePath;
				}
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF011 + Environment.NewLine + ex.Message );
			}

			if( !String.IsNullOrEmpty( filePath ) ) {
				ReadFile( filePath );
				// Set after ReadFile, which does not touch the flag, because the downloaded
				// content has not been saved anywhere local.
				bDutyFlag_ = true;
			}

			try {
				// The downloaded file is only a temporary copy, so it is removed once it has been
				// read.
				File.Delete( filePath );
			}
			catch( Exception ex ) {
				Util.ShowError( Resources.EF012 + Environment.NewLine + filePath + Environment.NewLine + ex.Message );
			}

		}
		#endregion
		#region <<< variable >>>

		/// <summary>
		/// Owns the context menu strip; it is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private TemplateSettingTreeView treeView;
		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileFToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openOToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFile;
		private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.ToolStripMenuItem 追加AToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 削除DToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 編集EToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem コピーCToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem カットCToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ペーストPToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem 上に移動UToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 下に移動ToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem すべて展開ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 全てたたむToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem フォルダToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem セパレーターToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 定型文ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 名前をつけて保存ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 新規作成NToolStripMenuItem;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.ToolStripMenuItem googleDocumentsからToolStripMenuItem;

		/// <summary>
		/// Null until the first copy or cut.
		/// </summary>
		TemplateSettingTreeNode nodeCopied_;
		/// <summary>
		/// Set only by the second constructor. It supplies the default file name and fallback
		/// folder for Open and Save As, and the file read at Load.
		/// </summary>
		private readonly String templateFilePath_;
		/// <summary>
		/// True while there are changes not yet saved.
		/// </summary>
		Boolean bDutyFlag_ = false;

		/// <summary>
		/// Password of the current file. It is empty after opening an unencrypted file.
		/// </summary>
		String passwordString_;
		/// <summary>
		/// Changed only through UpdateEncrypted.
		/// </summary>
		Boolean encrypted_ = false;
		#endregion
	}
}
