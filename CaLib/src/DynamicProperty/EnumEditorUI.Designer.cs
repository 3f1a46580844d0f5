namespace CaLib.User.DynamicProperty
{
    partial class EnumEditorUI
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.chklstEnumValue = new System.Windows.Forms.CheckedListBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lstEnumValue = new System.Windows.Forms.ListBox();
            this.lblDesc = new System.Windows.Forms.Label();
            this.lblDispName = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chklstEnumValue
            // 
            this.chklstEnumValue.CheckOnClick = true;
            this.chklstEnumValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chklstEnumValue.FormattingEnabled = true;
            this.chklstEnumValue.HorizontalScrollbar = true;
            this.chklstEnumValue.IntegralHeight = false;
            this.chklstEnumValue.Location = new System.Drawing.Point(0, 0);
            this.chklstEnumValue.Name = "chklstEnumValue";
            this.chklstEnumValue.Size = new System.Drawing.Size(220, 133);
            this.chklstEnumValue.TabIndex = 0;
            this.chklstEnumValue.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            this.chklstEnumValue.SelectedIndexChanged += new System.EventHandler(this.lstEnumValue_SelectedIndexChanged);
            this.chklstEnumValue.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chklstEnumValue_ItemCheck);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lstEnumValue);
            this.splitContainer1.Panel1.Controls.Add(this.chklstEnumValue);
            this.splitContainer1.Panel1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lblDesc);
            this.splitContainer1.Panel2.Controls.Add(this.lblDispName);
            this.splitContainer1.Panel2.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            this.splitContainer1.Size = new System.Drawing.Size(220, 193);
            this.splitContainer1.SplitterDistance = 133;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 1;
            this.splitContainer1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            // 
            // lstEnumValue
            // 
            this.lstEnumValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstEnumValue.FormattingEnabled = true;
            this.lstEnumValue.IntegralHeight = false;
            this.lstEnumValue.Location = new System.Drawing.Point(0, 0);
            this.lstEnumValue.Name = "lstEnumValue";
            this.lstEnumValue.Size = new System.Drawing.Size(220, 133);
            this.lstEnumValue.TabIndex = 1;
            this.lstEnumValue.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            this.lstEnumValue.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            this.lstEnumValue.SelectedIndexChanged += new System.EventHandler(this.lstEnumValue_SelectedIndexChanged);
            // 
            // lblDesc
            // 
            this.lblDesc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDesc.Location = new System.Drawing.Point(0, 18);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(220, 36);
            this.lblDesc.TabIndex = 1;
            this.lblDesc.Text = "label1";
            this.lblDesc.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            // 
            // lblDispName
            // 
            this.lblDispName.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDispName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDispName.Location = new System.Drawing.Point(0, 0);
            this.lblDispName.Name = "lblDispName";
            this.lblDispName.Size = new System.Drawing.Size(220, 18);
            this.lblDispName.TabIndex = 0;
            this.lblDispName.Text = "label1";
            this.lblDispName.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chklstEnumValue_MouseDoubleClick);
            // 
            // EnumEditorUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "EnumEditorUI";
            this.Size = new System.Drawing.Size(220, 193);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckedListBox chklstEnumValue;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label lblDispName;
        private System.Windows.Forms.ListBox lstEnumValue;
        private System.Windows.Forms.Label lblDesc;


    }
}
