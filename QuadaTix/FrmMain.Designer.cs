namespace QuadaTix
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReg = new System.Windows.Forms.Button();
            this.lblParam = new System.Windows.Forms.Label();
            this.btnUnReg = new System.Windows.Forms.Button();
            this.lblFileVer = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnReg
            // 
            this.btnReg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReg.Location = new System.Drawing.Point(29, 36);
            this.btnReg.Name = "btnReg";
            this.btnReg.Size = new System.Drawing.Size(282, 46);
            this.btnReg.TabIndex = 1;
            this.btnReg.Text = "Register";
            this.btnReg.UseVisualStyleBackColor = true;
            this.btnReg.Click += new System.EventHandler(this.btnReg_Click);
            // 
            // lblParam
            // 
            this.lblParam.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblParam.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblParam.Location = new System.Drawing.Point(29, 155);
            this.lblParam.Name = "lblParam";
            this.lblParam.Size = new System.Drawing.Size(282, 42);
            this.lblParam.TabIndex = 0;
            this.lblParam.Text = "Param";
            this.lblParam.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnUnReg
            // 
            this.btnUnReg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUnReg.Location = new System.Drawing.Point(29, 97);
            this.btnUnReg.Name = "btnUnReg";
            this.btnUnReg.Size = new System.Drawing.Size(282, 46);
            this.btnUnReg.TabIndex = 2;
            this.btnUnReg.Text = "UnRegister";
            this.btnUnReg.UseVisualStyleBackColor = true;
            this.btnUnReg.Click += new System.EventHandler(this.btnUnReg_Click);
            // 
            // lblFileVer
            // 
            this.lblFileVer.AutoSize = true;
            this.lblFileVer.Location = new System.Drawing.Point(27, 7);
            this.lblFileVer.Name = "lblFileVer";
            this.lblFileVer.Size = new System.Drawing.Size(29, 12);
            this.lblFileVer.TabIndex = 2;
            this.lblFileVer.Text = "Ver:";
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(335, 206);
            this.Controls.Add(this.lblParam);
            this.Controls.Add(this.btnUnReg);
            this.Controls.Add(this.btnReg);
            this.Controls.Add(this.lblFileVer);
            this.Name = "FrmMain";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FrmMain";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnReg;
        private System.Windows.Forms.Label lblParam;
        private System.Windows.Forms.Button btnUnReg;
        private System.Windows.Forms.Label lblFileVer;
    }
}
