namespace SerFwUpdate
{
    partial class FormMainApp
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMainApp));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DGVC_Index = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_IPAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_MACAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_Serial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_Model = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_HW = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_FW = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_FreeSpace = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVC_Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonImport = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonFind = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonAutoFind = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxFWVersion = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.textBoxModel = new System.Windows.Forms.TextBox();
            this.textBoxSpaceRequired = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSelectFW = new System.Windows.Forms.Button();
            this.textBoxFWfile = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonAbout = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeight = 25;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnCheck,
            this.DGVC_Index,
            this.DGVC_IPAddress,
            this.DGVC_MACAddress,
            this.DGVC_Serial,
            this.DGVC_Model,
            this.DGVC_HW,
            this.DGVC_FW,
            this.DGVC_FreeSpace,
            this.DGVC_Status});
            this.dataGridView1.Location = new System.Drawing.Point(12, 153);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.ShowEditingIcon = false;
            this.dataGridView1.Size = new System.Drawing.Size(760, 367);
            this.dataGridView1.TabIndex = 3;
            this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
            this.dataGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDown);
            // 
            // ColumnCheck
            // 
            this.ColumnCheck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColumnCheck.FalseValue = false;
            this.ColumnCheck.HeaderText = "";
            this.ColumnCheck.Name = "ColumnCheck";
            this.ColumnCheck.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnCheck.TrueValue = true;
            this.ColumnCheck.Width = 30;
            // 
            // DGVC_Index
            // 
            this.DGVC_Index.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.DGVC_Index.FillWeight = 10F;
            this.DGVC_Index.HeaderText = "Index";
            this.DGVC_Index.Name = "DGVC_Index";
            this.DGVC_Index.ReadOnly = true;
            this.DGVC_Index.Visible = false;
            this.DGVC_Index.Width = 60;
            // 
            // DGVC_IPAddress
            // 
            this.DGVC_IPAddress.FillWeight = 30F;
            this.DGVC_IPAddress.HeaderText = "IP Address";
            this.DGVC_IPAddress.Name = "DGVC_IPAddress";
            this.DGVC_IPAddress.ReadOnly = true;
            // 
            // DGVC_MACAddress
            // 
            this.DGVC_MACAddress.FillWeight = 30F;
            this.DGVC_MACAddress.HeaderText = "MAC Address";
            this.DGVC_MACAddress.Name = "DGVC_MACAddress";
            this.DGVC_MACAddress.ReadOnly = true;
            // 
            // DGVC_Serial
            // 
            this.DGVC_Serial.FillWeight = 15F;
            this.DGVC_Serial.HeaderText = "Serial No.";
            this.DGVC_Serial.Name = "DGVC_Serial";
            this.DGVC_Serial.ReadOnly = true;
            // 
            // DGVC_Model
            // 
            this.DGVC_Model.FillWeight = 15F;
            this.DGVC_Model.HeaderText = "Model";
            this.DGVC_Model.Name = "DGVC_Model";
            this.DGVC_Model.ReadOnly = true;
            // 
            // DGVC_HW
            // 
            this.DGVC_HW.FillWeight = 10F;
            this.DGVC_HW.HeaderText = "HW";
            this.DGVC_HW.Name = "DGVC_HW";
            this.DGVC_HW.ReadOnly = true;
            // 
            // DGVC_FW
            // 
            this.DGVC_FW.FillWeight = 20F;
            this.DGVC_FW.HeaderText = "FW";
            this.DGVC_FW.Name = "DGVC_FW";
            this.DGVC_FW.ReadOnly = true;
            // 
            // DGVC_FreeSpace
            // 
            this.DGVC_FreeSpace.FillWeight = 30F;
            this.DGVC_FreeSpace.HeaderText = "Free Space (bytes)";
            this.DGVC_FreeSpace.Name = "DGVC_FreeSpace";
            this.DGVC_FreeSpace.ReadOnly = true;
            // 
            // DGVC_Status
            // 
            this.DGVC_Status.FillWeight = 35F;
            this.DGVC_Status.HeaderText = "Status";
            this.DGVC_Status.Name = "DGVC_Status";
            this.DGVC_Status.ReadOnly = true;
            // 
            // buttonImport
            // 
            this.buttonImport.Location = new System.Drawing.Point(111, 19);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(94, 23);
            this.buttonImport.TabIndex = 1;
            this.buttonImport.Text = "Import SER List";
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new System.Drawing.Point(101, 19);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(94, 23);
            this.buttonUpdate.TabIndex = 0;
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonFind
            // 
            this.buttonFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonFind.Location = new System.Drawing.Point(211, 19);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(75, 23);
            this.buttonFind.TabIndex = 2;
            this.buttonFind.Text = "Add by IP";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClear.Location = new System.Drawing.Point(118, 526);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 23);
            this.buttonClear.TabIndex = 5;
            this.buttonClear.Text = "Clear List";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRefresh.Location = new System.Drawing.Point(12, 526);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(100, 23);
            this.buttonRefresh.TabIndex = 4;
            this.buttonRefresh.Text = "Refresh List";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonAutoFind);
            this.groupBox1.Controls.Add(this.buttonImport);
            this.groupBox1.Controls.Add(this.buttonFind);
            this.groupBox1.Location = new System.Drawing.Point(12, 94);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(316, 53);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Step 2: Add SER devices, then select devices to update";
            // 
            // buttonAutoFind
            // 
            this.buttonAutoFind.Location = new System.Drawing.Point(30, 19);
            this.buttonAutoFind.Name = "buttonAutoFind";
            this.buttonAutoFind.Size = new System.Drawing.Size(75, 23);
            this.buttonAutoFind.TabIndex = 0;
            this.buttonAutoFind.Text = "Auto Find";
            this.buttonAutoFind.UseVisualStyleBackColor = true;
            this.buttonAutoFind.Click += new System.EventHandler(this.buttonAutoFind_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(697, 526);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(62, 56);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "FW Model";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(221, 56);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(62, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "FW Version";
            // 
            // textBoxFWVersion
            // 
            this.textBoxFWVersion.Location = new System.Drawing.Point(295, 53);
            this.textBoxFWVersion.Name = "textBoxFWVersion";
            this.textBoxFWVersion.ReadOnly = true;
            this.textBoxFWVersion.Size = new System.Drawing.Size(55, 20);
            this.textBoxFWVersion.TabIndex = 3;
            this.textBoxFWVersion.Text = "0.00";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.textBoxModel);
            this.groupBox2.Controls.Add(this.textBoxSpaceRequired);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.textBoxFWVersion);
            this.groupBox2.Controls.Add(this.buttonSelectFW);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.textBoxFWfile);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(12, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(619, 85);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Step 1: Select SER Firmware File (zip)";
            // 
            // textBoxModel
            // 
            this.textBoxModel.Location = new System.Drawing.Point(130, 53);
            this.textBoxModel.Name = "textBoxModel";
            this.textBoxModel.ReadOnly = true;
            this.textBoxModel.Size = new System.Drawing.Size(75, 20);
            this.textBoxModel.TabIndex = 2;
            this.textBoxModel.Text = "0";
            // 
            // textBoxSpaceRequired
            // 
            this.textBoxSpaceRequired.Location = new System.Drawing.Point(485, 53);
            this.textBoxSpaceRequired.Name = "textBoxSpaceRequired";
            this.textBoxSpaceRequired.ReadOnly = true;
            this.textBoxSpaceRequired.Size = new System.Drawing.Size(128, 20);
            this.textBoxSpaceRequired.TabIndex = 4;
            this.textBoxSpaceRequired.Text = "0";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(361, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Space Required (bytes)";
            // 
            // buttonSelectFW
            // 
            this.buttonSelectFW.Location = new System.Drawing.Point(30, 19);
            this.buttonSelectFW.Name = "buttonSelectFW";
            this.buttonSelectFW.Size = new System.Drawing.Size(94, 23);
            this.buttonSelectFW.TabIndex = 0;
            this.buttonSelectFW.Text = "Browse";
            this.buttonSelectFW.UseVisualStyleBackColor = true;
            this.buttonSelectFW.Click += new System.EventHandler(this.buttonSelectFW_Click);
            // 
            // textBoxFWfile
            // 
            this.textBoxFWfile.Location = new System.Drawing.Point(130, 21);
            this.textBoxFWfile.Name = "textBoxFWfile";
            this.textBoxFWfile.ReadOnly = true;
            this.textBoxFWfile.Size = new System.Drawing.Size(483, 20);
            this.textBoxFWfile.TabIndex = 1;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.buttonUpdate);
            this.groupBox3.Location = new System.Drawing.Point(334, 94);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(297, 53);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Step 3: After adding and selecting SER\'s, click Update";
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonExport.Location = new System.Drawing.Point(674, 113);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(98, 23);
            this.buttonExport.TabIndex = 6;
            this.buttonExport.Text = "Export SER List";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Visible = false;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonAbout
            // 
            this.buttonAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAbout.Location = new System.Drawing.Point(616, 526);
            this.buttonAbout.Name = "buttonAbout";
            this.buttonAbout.Size = new System.Drawing.Size(75, 23);
            this.buttonAbout.TabIndex = 8;
            this.buttonAbout.Text = "About";
            this.buttonAbout.UseVisualStyleBackColor = true;
            this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSave.Location = new System.Drawing.Point(199, 526);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(82, 23);
            this.buttonSave.TabIndex = 7;
            this.buttonSave.Text = "Save Results";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(349, 524);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(200, 34);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // FormMainApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonAbout);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.dataGridView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(650, 400);
            this.Name = "FormMainApp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenraVel SER Update Utility";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainApp_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.Button buttonFind;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.TextBox textBoxFWVersion;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonSelectFW;
        private System.Windows.Forms.TextBox textBoxFWfile;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.TextBox textBoxSpaceRequired;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonAbout;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonAutoFind;
        private System.Windows.Forms.TextBox textBoxModel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_Index;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_IPAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_MACAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_Serial;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_Model;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_HW;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_FW;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_FreeSpace;
        private System.Windows.Forms.DataGridViewTextBoxColumn DGVC_Status;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
