/*
 * Small modal dialog for a folder name. The second constructor prefills the box, and FName returns
 * the text as typed, with no trimming or checks.
 */
using System.Windows.Forms;

namespace ClipClop.View
{
	/// <summary>
	/// フォルダ名を入力するダイアログ
	/// </summary>
	public class InputStringForm : Form
	{
		public InputStringForm()
		{
			InitializeComponent();
		}

		/// <param name="initial">名前の初期値</param>
		public InputStringForm( string initial ) : this()
		{
			// The chained this() has already built the controls, so textBox exists here.
			this.textBox.Text = initial;
		}

		/// <summary>入力されたフォルダ名</summary>
		public string FName
		{
			get { return this.textBox.Text; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.textBox = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point( 12, 15 );
			this.label.Name = "label";
			this.label.Text = "フォルダ名";
			// 
			// textBox
			// 
			this.textBox.Location = new System.Drawing.Point( 80, 12 );
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size( 192, 19 );
			this.textBox.TabIndex = 0;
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
			// InputStringForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 284, 77 );
			this.Controls.Add( this.label );
			this.Controls.Add( this.textBox );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputStringForm";
			this.ShowInTaskbar = false;
			this.Text = "フォルダ";
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
