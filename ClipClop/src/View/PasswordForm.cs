/*
 * Modal password prompt with a masked text box. It is opened through the static ShowInputPassword,
 * because the constructor is private.
 */
using System.Windows.Forms;

namespace ClipClop.View
{
	/// <summary>
	/// パスワード入力ダイアログ
	/// </summary>
	public class PasswordForm : Form
	{
		private PasswordForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// パスワードを入力させます。
		/// </summary>
		/// <param name="password">初期値。OKのとき入力値が入ります。</param>
		/// <returns>キャンセルされたらfalse</returns>
		public static bool ShowInputPassword( ref string password )
		{
			// The using block disposes the form after ShowDialog returns. The text box is still
			// readable until then.
			using( PasswordForm form = new PasswordForm() )
			{
				form.textBoxPassword.Text = password;
				// Cancel, Esc (the CancelButton) and closing the window all give a result other
				// than OK, so the caller's password keeps its initial value.
				if( form.ShowDialog() != DialogResult.OK )
				{
					return false;
				}
				password = form.textBoxPassword.Text;
				return true;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPassword
			// 
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point( 12, 15 );
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Text = "パスワード";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point( 80, 12 );
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size( 192, 19 );
			this.textBoxPassword.TabIndex = 0;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point( 116, 42 );
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 197, 42 );
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "キャンセル";
			// 
			// PasswordForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 284, 77 );
			this.Controls.Add( this.labelPassword );
			this.Controls.Add( this.textBoxPassword );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "パスワードの入力";
			this.TopMost = true;
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
