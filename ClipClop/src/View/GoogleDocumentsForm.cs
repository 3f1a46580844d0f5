/*
 * Downloads a Google document's plain-text export into a temporary file and hands its path to the
 * caller. The dialog closes with OK only on success. The export address comes from the settings
 * with the document ID filled in, and the ID may be typed directly or cut out of a pasted address.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ClipClop.Properties;
using ClipClop.User;

namespace ClipClop.View
{
	/// <summary>
	/// Google ドキュメントのテキスト出力を一時ファイルに取り込むダイアログ
	/// </summary>
	public class GoogleDocumentsForm : Form
	{
		private string tempFilePath_ = string.Empty;

		/// <summary>
		/// 取り込んだ内容を保存した一時ファイル。読み終えたら呼び出し側で削除する。
		/// </summary>
		public string TempFilePath
		{
			get { return tempFilePath_; }
		}

		public GoogleDocumentsForm()
		{
			InitializeComponent();
		}

		void buttonOK_Click( object sender, EventArgs e )
		{
			// GetTempFileName already creates an empty file, which is why the catch deletes it.
			string path = Path.GetTempFileName();
			try
			{
				Cursor = Cursors.WaitCursor;

				// アドレスが入力されたら、その中のドキュメントIDを使う
				string id = this.textBoxDocument.Text.Trim();
				// For "…/d/abc123/edit" the ID becomes "abc123"; input without "/d/" is used
				// unchanged as the ID.
				Match m = Regex.Match( id, "/d/([^/?#]+)" );
				if( m.Success )
				{
					id = m.Groups[1].Value;
				}
				using( WebClient client = new WebClient() )
				{
					client.Encoding = Encoding.UTF8;
					// Escaping stops characters such as / or ? in a typed ID from changing the
					// address's structure.
					string text = client.DownloadString( string.Format( Settings.Default.GoogleDocumentsExportUrl, Uri.EscapeDataString( id ) ) );
					// A leading U+FEFF is removed so the saved content starts with the document
					// text.
					File.WriteAllText( path, text.TrimStart( '\uFEFF' ), Encoding.UTF8 );
				}
				tempFilePath_ = path;
				// Setting DialogResult closes the modal dialog; on failure it stays unset and the
				// dialog stays open.
				this.DialogResult = DialogResult.OK;
			}
			catch( Exception ex )
			{
				// 失敗したらダイアログを開いたまま、入力し直せるようにする
				File.Delete( path );
				Util.ShowError( Resources.EF011 + Environment.NewLine + ex.Message );
			}
			finally
			{
				// Runs on success and failure alike, so the wait cursor never remains.
				Cursor = Cursors.Default;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.textBoxDocument = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point( 12, 12 );
			this.label.Name = "label";
			this.label.Text = "ドキュメントのIDまたはアドレス";
			// 
			// textBoxDocument
			// 
			this.textBoxDocument.Location = new System.Drawing.Point( 12, 30 );
			this.textBoxDocument.Name = "textBoxDocument";
			this.textBoxDocument.Size = new System.Drawing.Size( 360, 19 );
			this.textBoxDocument.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point( 216, 60 );
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "取り込み";
			this.buttonOK.Click += new System.EventHandler( this.buttonOK_Click );
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 297, 60 );
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "キャンセル";
			// 
			// GoogleDocumentsForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 384, 95 );
			this.Controls.Add( this.label );
			this.Controls.Add( this.textBoxDocument );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoogleDocumentsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Google ドキュメントから取り込み";
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox textBoxDocument;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
