namespace SerFwUpdate
{
    partial class FormPingIp
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelFirstIP;
        private System.Windows.Forms.Label labelLastIP;
        public System.Windows.Forms.TextBox textBoxFirstIP;
        public System.Windows.Forms.TextBox textBoxLastIP;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonClose;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.labelFirstIP = new System.Windows.Forms.Label();
            this.labelLastIP = new System.Windows.Forms.Label();
            this.textBoxFirstIP = new System.Windows.Forms.TextBox();
            this.textBoxLastIP = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelFirstIP
            // 
            this.labelFirstIP.AutoSize = true;
            this.labelFirstIP.Location = new System.Drawing.Point(20, 24);
            this.labelFirstIP.Name = "labelFirstIP";
            this.labelFirstIP.Size = new System.Drawing.Size(82, 13);
            this.labelFirstIP.TabIndex = 0;
            this.labelFirstIP.Text = "First IP Address";
            // 
            // textBoxFirstIP
            // 
            this.textBoxFirstIP.Location = new System.Drawing.Point(120, 21);
            this.textBoxFirstIP.MaxLength = 15;
            this.textBoxFirstIP.Name = "textBoxFirstIP";
            this.textBoxFirstIP.Size = new System.Drawing.Size(150, 20);
            this.textBoxFirstIP.TabIndex = 1;
            // 
            // labelLastIP
            // 
            this.labelLastIP.AutoSize = true;
            this.labelLastIP.Location = new System.Drawing.Point(20, 54);
            this.labelLastIP.Name = "labelLastIP";
            this.labelLastIP.Size = new System.Drawing.Size(83, 13);
            this.labelLastIP.TabIndex = 2;
            this.labelLastIP.Text = "Last IP Address";
            // 
            // textBoxLastIP
            // 
            this.textBoxLastIP.Location = new System.Drawing.Point(120, 51);
            this.textBoxLastIP.MaxLength = 15;
            this.textBoxLastIP.Name = "textBoxLastIP";
            this.textBoxLastIP.Size = new System.Drawing.Size(150, 20);
            this.textBoxLastIP.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(23, 106);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(247, 17);
            this.progressBar1.TabIndex = 4;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(20, 86);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(37, 13);
            this.labelStatus.TabIndex = 5;
            this.labelStatus.Text = "Enter the range to search, then Start.";
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(63, 138);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.TabIndex = 6;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(155, 138);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // FormPingIp
            // 
            this.AcceptButton = this.buttonStart;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(294, 176);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.textBoxLastIP);
            this.Controls.Add(this.labelLastIP);
            this.Controls.Add(this.textBoxFirstIP);
            this.Controls.Add(this.labelFirstIP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPingIp";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Auto Find SER's";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPingIp_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
