/*
 * Dialog for editing one template entry: a combo box picks the kind, and three text boxes hold the
 * name, the value and a second part. types_ maps each combo index to a SentenceType. The
 * constructor turns the incoming type into an index, and the SentenceType property turns the
 * selection back. The caller reads the four properties after the dialog closes. The second-part
 * box is enabled only while the complex kind is selected.
 */
using System;
using System.Windows.Forms;
using ClipClop.User;

namespace ClipClop.View
{
	/// <summary>
	/// 定型文の項目(種類、名前、値、後半)を編集するダイアログ
	/// </summary>
	public class TemplateItemForm : Form
	{
		/// <summary>
		/// コンボボックスの並び順に対応する種類
		/// </summary>
		private static readonly ContextMenuSettingDefinition.SentenceType[] types_ = {
			ContextMenuSettingDefinition.SentenceType.template,
			ContextMenuSettingDefinition.SentenceType.execute,
			ContextMenuSettingDefinition.SentenceType.editfile,
			ContextMenuSettingDefinition.SentenceType.clipboardhistory,
			ContextMenuSettingDefinition.SentenceType.complex,
		};

		public TemplateItemForm( ContextMenuSettingDefinition.SentenceType type, string name, string value, string latter )
		{
			InitializeComponent();

			// 一覧にない種類(non)は定型文として扱う
			this.comboBoxType.SelectedIndex = Math.Max( 0, Array.IndexOf( types_, type ) );
			this.textBoxName.Text = name;
			this.textBoxValue.Text = value;
			this.textBoxLatter.Text = latter;
		}

		/// <summary>種類</summary>
		public ContextMenuSettingDefinition.SentenceType SentenceType
		{
			// This relies on types_ having the same order and count as the combo items added in
			// InitializeComponent. With a drop-down list and the constructor's index of at least
			// 0, SelectedIndex is never -1 here.
			get { return types_[this.comboBoxType.SelectedIndex]; }
		}

		/// <summary>名前</summary>
		public string DispName
		{
			get { return this.textBoxName.Text; }
		}

		/// <summary>値</summary>
		public string DispValue
		{
			get { return this.textBoxValue.Text; }
		}

		/// <summary>後半(複合のときだけ使われる)</summary>
		public string DispLatter
		{
			get { return this.textBoxLatter.Text; }
		}

		void comboBoxType_SelectedIndexChanged( object sender, EventArgs e )
		{
			// Runs on every selection change, including the one the constructor makes. When the
			// box is disabled its text is kept, not cleared, so DispLatter still returns it.
			this.textBoxLatter.Enabled = (this.SentenceType == ContextMenuSettingDefinition.SentenceType.complex);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelType = new System.Windows.Forms.Label();
			this.comboBoxType = new System.Windows.Forms.ComboBox();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelValue = new System.Windows.Forms.Label();
			this.textBoxValue = new System.Windows.Forms.TextBox();
			this.labelLatter = new System.Windows.Forms.Label();
			this.textBoxLatter = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelType
			// 
			this.labelType.AutoSize = true;
			this.labelType.Location = new System.Drawing.Point( 12, 15 );
			this.labelType.Name = "labelType";
			this.labelType.Text = "種類";
			// 
			// comboBoxType
			// 
			this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxType.Items.AddRange( new object[] {
			"定型文",
			"実行",
			"定型文ファイルの編集",
			"クリップボード履歴",
			"複合"} );
			this.comboBoxType.Location = new System.Drawing.Point( 60, 12 );
			this.comboBoxType.Name = "comboBoxType";
			this.comboBoxType.Size = new System.Drawing.Size( 160, 20 );
			this.comboBoxType.TabIndex = 0;
			this.comboBoxType.SelectedIndexChanged += new System.EventHandler( this.comboBoxType_SelectedIndexChanged );
			// 
			// labelName
			// 
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point( 12, 41 );
			this.labelName.Name = "labelName";
			this.labelName.Text = "名前";
			// 
			// textBoxName
			// 
			this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxName.Location = new System.Drawing.Point( 60, 38 );
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size( 272, 19 );
			this.textBoxName.TabIndex = 1;
			// 
			// labelValue
			// 
			this.labelValue.AutoSize = true;
			this.labelValue.Location = new System.Drawing.Point( 12, 66 );
			this.labelValue.Name = "labelValue";
			this.labelValue.Text = "値";
			// 
			// textBoxValue
			// 
			this.textBoxValue.AcceptsReturn = true;
			this.textBoxValue.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxValue.Location = new System.Drawing.Point( 60, 63 );
			this.textBoxValue.Multiline = true;
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxValue.Size = new System.Drawing.Size( 272, 120 );
			this.textBoxValue.TabIndex = 2;
			this.textBoxValue.WordWrap = false;
			// 
			// labelLatter
			// 
			this.labelLatter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelLatter.AutoSize = true;
			this.labelLatter.Location = new System.Drawing.Point( 12, 192 );
			this.labelLatter.Name = "labelLatter";
			this.labelLatter.Text = "後半";
			// 
			// textBoxLatter
			// 
			this.textBoxLatter.AcceptsReturn = true;
			this.textBoxLatter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxLatter.Location = new System.Drawing.Point( 60, 189 );
			this.textBoxLatter.Multiline = true;
			this.textBoxLatter.Name = "textBoxLatter";
			this.textBoxLatter.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxLatter.Size = new System.Drawing.Size( 272, 60 );
			this.textBoxLatter.TabIndex = 3;
			this.textBoxLatter.WordWrap = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point( 176, 259 );
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 257, 259 );
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "キャンセル";
			// 
			// TemplateItemForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 344, 294 );
			this.Controls.Add( this.labelType );
			this.Controls.Add( this.comboBoxType );
			this.Controls.Add( this.labelName );
			this.Controls.Add( this.textBoxName );
			this.Controls.Add( this.labelValue );
			this.Controls.Add( this.textBoxValue );
			this.Controls.Add( this.labelLatter );
			this.Controls.Add( this.textBoxLatter );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.MinimizeBox = false;
			this.Name = "TemplateItemForm";
			this.ShowInTaskbar = false;
			this.Text = "定型文";
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label labelType;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelValue;
		private System.Windows.Forms.TextBox textBoxValue;
		private System.Windows.Forms.Label labelLatter;
		private System.Windows.Forms.TextBox textBoxLatter;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
