/*
 * Settings dialog that edits a duplicate of an AplSetting in a PropertyGrid, next to a masked
 * password box. The constructor builds the duplicate through a ToString/Create round trip and
 * binds the grid to it. After the dialog returns, the caller reads Setting and Password. A grid
 * handler refreshes the display when a property marked RefreshProperties.All changes.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ClipClop.Model;

namespace ClipClop.View
{
	/// <summary>
	/// 設定ダイアログ。設定のコピーを編集し、OKのときだけ呼び出し側が取り出します。
	/// </summary>
	public class SettingForm : Form
	{
		private AplSetting setting_;

		/// <summary>編集した設定</summary>
		public AplSetting Setting
		{
			get { return setting_; }
		}

		/// <summary>定型文ファイルのパスワード</summary>
		public string Password
		{
			// This is read live from the text box, so it holds the current text whether the dialog
			// ended with OK or not. Callers must check the dialog result first.
			get { return this.textBoxPassword.Text; }
		}

		public SettingForm( AplSetting setting, string password )
		{
			InitializeComponent();

			// キャンセルで元の設定が変わらないよう、文字列経由の複製を編集する
			setting_ = AplSetting.Create( setting.ToString() );
			this.propertyGrid.SelectedObject = setting_;
			this.textBoxPassword.Text = password;
			// RefreshProperties.All の付いた項目(画像履歴の有効/無効)が変わったら読み直し、表示する項目を切り替える
			// (Mono の PropertyGrid はこの属性を見ないため)
			this.propertyGrid.PropertyValueChanged += ( s, e ) =>
			{
				// Only properties whose RefreshProperties value is All trigger the refresh. Other
				// properties, including those without the attribute, leave the grid as it is.
				if( RefreshPropertiesAttribute.All.Equals( e.ChangedItem.PropertyDescriptor.Attributes[typeof( RefreshPropertiesAttribute )] ) ) this.propertyGrid.Refresh();
			};
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point( 12, 12 );
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size( 360, 330 );
			this.propertyGrid.TabIndex = 0;
			// 
			// labelPassword
			// 
			this.labelPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point( 12, 354 );
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Text = "定型文ファイルのパスワード";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPassword.Location = new System.Drawing.Point( 160, 351 );
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size( 212, 19 );
			this.textBoxPassword.TabIndex = 1;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point( 216, 380 );
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "&OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 297, 380 );
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "キャンセル";
			// 
			// SettingForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 384, 415 );
			this.Controls.Add( this.propertyGrid );
			this.Controls.Add( this.labelPassword );
			this.Controls.Add( this.textBoxPassword );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "設定";
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
