namespace SerFwUpdate
{
    partial class FtpCopyProgress
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonCancel;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Label labelStatus;
        public System.Windows.Forms.ProgressBar progressBarFileCount;
        public System.Windows.Forms.Label labelTotalFilesCopied;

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
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBarFileCount = new System.Windows.Forms.ProgressBar();
            this.labelTotalFilesCopied = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(40, 41);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 17);
            this.progressBar1.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(147, 118);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(38, 25);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(37, 13);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Status";
            // 
            // progressBarFileCount
            // 
            this.progressBarFileCount.Location = new System.Drawing.Point(40, 75);
            this.progressBarFileCount.Margin = new System.Windows.Forms.Padding(2);
            this.progressBarFileCount.Name = "progressBarFileCount";
            this.progressBarFileCount.Size = new System.Drawing.Size(300, 17);
            this.progressBarFileCount.TabIndex = 4;
            // 
            // labelTotalFilesCopied
            // 
            this.labelTotalFilesCopied.AutoSize = true;
            this.labelTotalFilesCopied.Location = new System.Drawing.Point(38, 60);
            this.labelTotalFilesCopied.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTotalFilesCopied.Name = "labelTotalFilesCopied";
            this.labelTotalFilesCopied.Size = new System.Drawing.Size(91, 13);
            this.labelTotalFilesCopied.TabIndex = 5;
            this.labelTotalFilesCopied.Text = "Total Files Copied";
            // 
            // FtpCopyProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 152);
            this.Controls.Add(this.labelTotalFilesCopied);
            this.Controls.Add(this.progressBarFileCount);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FtpCopyProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Progress";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Progress_FormClosing);
            this.Shown += new System.EventHandler(this.FtpCopyProgress_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
