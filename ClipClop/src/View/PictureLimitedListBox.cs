/*
 * Shows a bounded history of images in a list box built on LimitedListBox. InsertHead wraps each
 * image, together with a thumbnail sized to one item, in an ImagePair that the list holds until
 * OnRemoveItem disposes both images. OnMyDrawItem paints that thumbnail centred in its row. A
 * context menu, enabled on selection and disabled when the selection clears or the list empties,
 * can put an entry back on the clipboard, delete one or all entries, or export the full-size
 * image. Save writes every image as a PNG into IMAGEDIRECOTRY_ and streams a list of their file
 * names; Read restores them in the same order.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CaLib.User;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.User;

namespace ClipClop.View
{
    /// <summary>
    /// ClipClopで使用するListBox
    /// </summary>
    public class PictureLimitedListBox : LimitedListBox
    {
        #region プロパティ

        /// <summary>
        /// Owns contextMenuStrip, which InitializeComponent creates inside it; Dispose releases the
        /// menu through this container.
        /// </summary>
        private IContainer components;

        #endregion

        #region フィールド

        /// <summary>
        /// 保存する画像の一時保存ディレクトリ
        /// </summary>
        public static readonly string IMAGEDIRECOTRY_ =
            Path.Combine(AplSetting.APP_DATA_FOLDER_, @"Image");

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクター
        /// </summary>
        public PictureLimitedListBox()
        {
            // InitializeComponent must run first. Initialize attaches Click handlers to the menu
            // items it creates and reads ContextMenuStrip, both of which are null before then.
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// コンテナーを指定するコンストラクター
        /// </summary>
        public PictureLimitedListBox(IContainer container)
        {
            // Registering with the container ties this control's disposal to the container's.
            container.Add(this);

            InitializeComponent();
            Initialize();
        }

        #endregion

        #region 初期化

        /// <summary>
        /// 生成後の処理(構造上の処理)
        /// </summary>
        private void Initialize()
        {
            // CreateDirectory does nothing when the folder already exists. The folder must exist
            // before Save lists and writes files in it.
            Directory.CreateDirectory(IMAGEDIRECOTRY_);
            this.toolStripMenuItem先頭に移動.Click += new EventHandler(this.先頭に移動ToolStripMenuItem_Click);
            this.toolStripMenuItem削除.Click += new EventHandler(this.削除ToolStripMenuItem_Click);
            this.toolStripMenuItem全て削除.Click += new EventHandler(this.全て削除toolStripMenuItem_Click);
            this.toolStripMenuItemファイルに保存.Click += new EventHandler(this.ファイルに保存toolStripMenuItem_Click);

            DrawItem += new DrawItemEventHandler(this.OnMyDrawItem);

            // A new list is empty, so the whole menu starts disabled.
            SetListContextMenuStripEnabled(false);
        }

        #endregion

        #region オブジェクト初期化

        /// <summary>
        /// Borrows a unique name from Path.GetTempFileName, which creates an empty file in the
        /// system temp folder. Only that file name is kept and placed in the image folder, and the
        /// loop repeats until the name is not already taken there.
        /// </summary>
        private static string CreateImageFileName()
        {
            string name;
            do
            {
                string tempFilename = Path.GetTempFileName();
                name = Path.Combine(IMAGEDIRECOTRY_, Path.GetFileName(tempFilename));
            } while (File.Exists(name));

            return name;
        }

        #endregion

        #region リストの操作(先頭への挿入)

        /// <summary>
        /// リストの先頭に挿入
        /// </summary>
        /// <param name="s">挿入するインスタンス</param>
        public override void InsertHead(object s)
        {
            // The thumbnail fits one item minus the spacing on each side. For example, a client
            // width of 116, ItemHeight 12 and spacing 2 request 112 by 8 pixels. The original is
            // stored as passed, so the pair disposes the caller's image when it is removed.
            Image original = s as Image;
            int margin = Settings.Default.ImageHistorySpacing;

            Image thumbnail = ImageUtil.CreateThumbnail(original, this.ClientSize.Width - margin * 2,
                this.ItemHeight - margin * 2, margin);
            base.InsertHead(new ImagePair(original, thumbnail));
        }

        #endregion

        #region イベント(自身に関するメソッド)

        private void OnMyDrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 arrives when there is no item to draw. Both guards avoid casting an item
            // that is not in the list.
            if (e.Index == -1)
            {
                return;
            }

            if (e.Index >= this.Items.Count)
            {
                return;
            }

            e.DrawBackground();

            Image img = ((ImagePair)this.Items[e.Index]).thumbnail_;
            // Centres the thumbnail in the row using integer division. For example, a 116-wide row
            // and a 112-wide thumbnail give an offset of 2.
            e.Graphics.DrawImage(img, e.Bounds.X + (e.Bounds.Width - img.Width)/2, e.Bounds.Y + (e.Bounds.Height - img.Height)/2);

            e.DrawFocusRectangle();
        }

        #endregion

        #region リストの操作(外部操作)

        /// <summary>
        /// リストの要素が削除された時のメソッド
        /// </summary>
        /// <param name="index">削除する場所</param>
        public override void OnRemoveItem(object s, int index)
        {
            // s is expected to be an ImagePair. Any failure while disposing, including a null from
            // the cast, is only traced, so the rest of the removal continues.
            ImagePair ip = s as ImagePair;
            try
            {
                ip.Dispose();
            }

            catch (Exception err)
            {
                Trace.WriteLine(err.Message);
            }

            // Once the last item is gone, the menu stays off until a new selection turns it back
            // on.
            if (this.Items.Count < 1)
            {
                SetListContextMenuStripEnabled(false);
            }
        }

        #endregion

        #region イベント(ToolStripMenuItem)

        private void 先頭に移動ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveToHead();
        }

        private void MoveToHead()
        {
            // -1 means nothing is selected and 0 means the entry is already first; both return
            // without touching the clipboard.
            if (this.SelectedIndex < 1)
            {
                return;
            }

            ImagePair ip = this.SelectedItem as ImagePair;
            int index = this.SelectedIndex;
            // The entry is taken out of the list before its full-size image goes to the clipboard.
            // This method does not put it back at the head itself.
            base.Items.RemoveAt(index);

            try
            {
                DataObject data = new DataObject(ip.original_);

                ClipboardAdapter.SetDataObject(data, false);
            }

            catch (System.Runtime.InteropServices.ExternalException err)
            {
                // The clipboard can be held by another process. In that case the error is traced
                // and the item goes back to its place.
                Trace.WriteLine(err);
                base.Items.Insert(index, ip);
            }
        }

        private void 削除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.DeleteSelectedItem();
        }

        private void 全て削除toolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.Clear();
        }

        /// <summary>
        /// 選択された要素をファイルに保存する。
        /// 画像形式はファイルの拡張子から決まる。
        /// </summary>
        private void ファイルに保存toolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing when no entry is selected.
            if (this.SelectedIndex < 0)
            {
                return;
            }

            ImagePair ip = this.SelectedItem as ImagePair;

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // The png extension is appended when the user types a name without an extension.
                dialog.DefaultExt = "png";
                dialog.OverwritePrompt = true;
                // 最後に登録したディレクトリを最前で表示
                dialog.InitialDirectory =
                    string.IsNullOrEmpty(Settings.Default.InitialDirectoryImageFile)
                        ? string.Empty
                        : Settings.Default.InitialDirectoryImageFile;

                dialog.FileName = string.Empty;
                dialog.Filter = ImageUtil.GetFilter();

                DialogResult ret = dialog.ShowDialog();

                if (ret != DialogResult.OK)
                {
                    return;
                }

                // The folder is remembered as soon as the dialog is confirmed, even if the save
                // below fails.
                Settings.Default.InitialDirectoryImageFile = Path.GetDirectoryName(dialog.FileName);

                try
                {
                    // The format follows the chosen extension. Any failure in the format lookup or
                    // in saving is shown to the user instead of propagating.
                    ImageFormat fmt = ImageUtil.FindImageFormat(Path.GetExtension(dialog.FileName));
                    Trace.WriteLine(string.Format("PictureLimitedListBox.ファイルに保存toolStripMenuItem_Click {0} as {1}", dialog.FileName, (fmt).ToString()));
                    ip.original_.Save(dialog.FileName, fmt);
                }

                catch (Exception err)
                {
                    Util.ShowError(err.Message);
                }
            }
        }

        #endregion

        #region コンテキストメニュー
        
        /// <summary>
        /// コンテクストメニュー全体を有効化および無効化します。
        /// </summary>
        /// <param name="enable">有効する場合はtrue。無効にする場合はfalse.</param>
        private void SetListContextMenuStripEnabled(bool enable)
        {
            // Sets each menu item as well as the strip itself.
            foreach (ToolStripItem tsi in this.ContextMenuStrip.Items)
            {
                tsi.Enabled = enable;
            }

            this.ContextMenuStrip.Enabled = enable;

            // Items[0] is the move-to-head entry. It stays disabled while the head entry is
            // selected, because MoveToHead would ignore it.
            if (enable && this.SelectedIndex == 0)
            {
                this.ContextMenuStrip.Items[0].Enabled = false;
            }
        }
        #endregion

        #region Event

        /// <summary>
        /// Double-clicking an entry does the same as the move-to-head menu item.
        /// </summary>
        private void PictureLimitedListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MoveToHead();
        }

        private void PictureLimitedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection turns the menu off. Any valid index turns it on, subject to the
            // head-item rule in SetListContextMenuStripEnabled.
            if (this.SelectedIndex < 0)
            {
                SetListContextMenuStripEnabled(false);
                return;
            }

            SetListContextMenuStripEnabled(true);
        }

        #endregion

        #region 保存と読み込み

        /// <summary>
        /// アプリケーション情報を書き込むインスタンス
        /// </summary>
        public void Save(FileStream fs)
        {
            // 前回保存した画像ファイルを消してから、先頭から順に画像をファイルに書き、
            // そのファイル名を一行ずつストリームに書き込む。
            foreach (string old in Directory.GetFiles(IMAGEDIRECOTRY_))
            {
                File.Delete(old);
            }

            // Disposing the writer also closes fs, so the caller's stream cannot be used after
            // Save returns.
            using (StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.UTF8))
            {
                foreach (ImagePair ip in this.Items)
                {
                    // Each image gets a fresh name and is always written as PNG, whatever its
                    // source format. Only the bare file name is listed, and Read resolves it
                    // against IMAGEDIRECOTRY_.
                    string name = CreateImageFileName();
                    ip.original_.Save(name, ImageFormat.Png);
                    writer.WriteLine(Path.GetFileName(name));
                }
            }
        }

        /// <summary>
        /// アプリケーション情報を読み込むためのメソッド
        /// </summary>
        private void Read(FileStream fs)
        {
            string[] names;
            using (StreamReader reader = new StreamReader(fs, System.Text.Encoding.UTF8))
            {
                // Splitting on both CR and LF with empty entries removed means CRLF line ends and
                // trailing blank lines add no names.
                names = reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // 古いものから先頭に挿入して、保存時の順序に戻す。読めない画像は飛ばす。
            for (int i = names.Length - 1; i >= 0; i--)
            {
                // For example, names a, b, c are inserted as c, then b, then a, which leaves a at
                // the head as it was when saved.
                try
                {
                    // ファイルを掴んだままにしないよう、複製してから閉じる。
                    using (Image img = Image.FromFile(Path.Combine(IMAGEDIRECOTRY_, names[i])))
                    {
                        InsertHead(new Bitmap(img));
                    }
                }

                catch (Exception err)
                {
                    Trace.WriteLine(err.Message);
                }
            }
        }

        /// <summary>
        /// ファイルパスを指定して、アプリケーションデータを読み込む。
        /// データがなかったり不正だったりした場合はなにもしない。
        /// </summary>
        /// <param name="filepath">ファイルパス</param>
        public void Read(string filepath)
        {
            // Only existence is checked here; an error while opening the file still propagates to
            // the caller.
            if (!File.Exists(filepath))
            {
                return;
            }

            using (FileStream fs = new FileStream(filepath, FileMode.Open))
            {
                Read(fs);
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// カレントのイメージ
        /// </summary>
        public class ImagePair : IDisposable
        {
            /// <summary>
            /// original_ is the full-size image used for the clipboard and for file export;
            /// thumbnail_ is what OnMyDrawItem paints.
            /// </summary>
            public readonly Image original_;
            public readonly Image thumbnail_;

            public ImagePair()
            {
            }

            public ImagePair(Image original, Image thumbnail)
            {
                this.original_ = original;
                this.thumbnail_ = thumbnail;
            }

            /// <summary>
            /// Disposes both images, so neither may be used after the pair has left the list.
            /// </summary>
            public void Dispose()
            {
                original_.Dispose();
                thumbnail_.Dispose();
            }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu, so the menu is released here along with the
            // control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.toolStripMenuItem先頭に移動 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem削除 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem全て削除 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemファイルに保存 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem先頭に移動,
            this.toolStripMenuItem削除,
            this.toolStripMenuItem全て削除,
            this.toolStripMenuItemファイルに保存});
            this.contextMenuStrip.Name = "contextMenuStrip1";
            this.contextMenuStrip.Size = new System.Drawing.Size(159, 92);
            // 
            // toolStripMenuItem先頭に移動
            // 
            this.toolStripMenuItem先頭に移動.Image = global::ClipClop.Properties.Resources.GoToPreviousMessage;
            this.toolStripMenuItem先頭に移動.Name = "toolStripMenuItem先頭に移動";
            this.toolStripMenuItem先頭に移動.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem先頭に移動.Text = "先頭に移動(&C)";
            // 
            // toolStripMenuItem削除
            // 
            this.toolStripMenuItem削除.Image = global::ClipClop.Properties.Resources.DeleteHS;
            this.toolStripMenuItem削除.Name = "toolStripMenuItem削除";
            this.toolStripMenuItem削除.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem削除.Text = "削除(&D)";
            // 
            // toolStripMenuItem全て削除
            // 
            this.toolStripMenuItem全て削除.Name = "toolStripMenuItem全て削除";
            this.toolStripMenuItem全て削除.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem全て削除.Text = "全て削除(&A)";
            // 
            // toolStripMenuItemファイルに保存
            // 
            this.toolStripMenuItemファイルに保存.Image = global::ClipClop.Properties.Resources.saveHS;
            this.toolStripMenuItemファイルに保存.Name = "toolStripMenuItemファイルに保存";
            this.toolStripMenuItemファイルに保存.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItemファイルに保存.Text = "ファイルに保存(&S)...";
            // 
            // PictureLimitedListBox
            // 
            this.ContextMenuStrip = this.contextMenuStrip; this.ItemHeight = 12;
            this.Size = new System.Drawing.Size(120, 88);
    
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.PictureLimitedListBox_MouseDoubleClick);
            this.SelectedIndexChanged += new System.EventHandler(this.PictureLimitedListBox_SelectedIndexChanged);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// These fields are created in InitializeComponent. The order in which they are added to
        /// the strip makes the move-to-head item Items[0], which SetListContextMenuStripEnabled
        /// relies on.
        /// </summary>
        ContextMenuStrip contextMenuStrip; private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem先頭に移動; private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem削除; private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem全て削除; private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemファイルに保存;
    }
}
