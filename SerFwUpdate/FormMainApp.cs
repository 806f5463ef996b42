/*
 * Drives a three-step firmware update window: choose a package zip, build a list of devices, then
 * push the package to the checked devices. Choosing a package unpacks or copies it into a fresh
 * temp folder, reads model and version from the file name, checks legacy packages against
 * LOAD_SP.TXT, and works out the space needed. Every device added to the bound list _tbl is
 * queried over Modbus at once, and only devices whose model, firmware and free space suit the
 * package get an editable checkbox. Update hands the checked rows, keyed by row index, to the
 * shared copy and restart-monitor forms, whose progress events write status back into _tbl. Grid
 * row indexes and _tbl indexes must stay in step, since both forms report devices by that index.
 */
using GarvoLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SerFwUpdate
{
    public partial class FormMainApp : Form
    {
        public FormMainApp()
        {
            InitializeComponent();

            // add checkbox to datagridview header - pass/fail
            m_ColumnCheckbox = new CheckBox();
            // A 20x15 box sits over the empty header text of the checkbox column and acts as
            // select-all; its CheckedChanged handler writes its state into every unlocked row.
            m_ColumnCheckbox.Size = new Size(20, 15);
            m_ColumnCheckbox.BackColor = Color.Transparent;
            m_ColumnCheckbox.CheckedChanged += new EventHandler(checkbox_CheckedChanged);
            m_ColumnCheckbox.Padding = new Padding(0);
            m_ColumnCheckbox.Margin = new Padding(0);
            m_ColumnCheckbox.Text = "";
            // Added to the grid's own controls, so its location is measured from the grid's
            // corner, where the header row begins.
            dataGridView1.Controls.Add(m_ColumnCheckbox);
            DataGridViewHeaderCell oHeader = dataGridView1.Columns[ColumnCheck.Index].HeaderCell;
            // X is Left plus half of (content width + box width): with Left 0, Right 30 and the
            // 20-wide box, X = 0 + (30 + 20) / 2 = 25; Y is worked out the same way from Top,
            // Bottom and the height of 15.
            m_ColumnCheckbox.Location = new Point(oHeader.ContentBounds.Left + ((oHeader.ContentBounds.Right - oHeader.ContentBounds.Left + m_ColumnCheckbox.Size.Width) / 2),
                                                  oHeader.ContentBounds.Top + ((oHeader.ContentBounds.Bottom - oHeader.ContentBounds.Top + m_ColumnCheckbox.Size.Height) / 2));
            // Both dialogs are created once with the form, so these subscriptions last for the
            // form's life and serve every update run.
            _FtpCopyForm.ProgressEvent += FtpCopyProgress_ProgressEvent;
            _RestartMonitoringForm.ProgressEvent += RestartMonitoringForm_ProgressEvent;

            // With auto-generation off, only the designer columns appear, each bound through
            // DataPropertyName to a property of SER_Device_Update; the status column shows
            // StatusString, and the hidden Index column has no binding.
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.AutoSize = true;
            ColumnCheck.DataPropertyName = "Checked";
            DGVC_IPAddress.DataPropertyName = "Ip";
            DGVC_MACAddress.DataPropertyName = "Mac";
            DGVC_FreeSpace.DataPropertyName = "Freespace";
            DGVC_FW.DataPropertyName = "Fw";
            DGVC_HW.DataPropertyName = "Hw";
            DGVC_Model.DataPropertyName = "Model";
            DGVC_Serial.DataPropertyName = "Serial";
            DGVC_Status.DataPropertyName = "StatusString";
            // Binding to _tbl makes list index and grid row index the same, which every handler
            // here relies on when it writes _tbl[index] for a row.
            dataGridView1.DataSource = _tbl;

            // Starts with only Browse and About enabled, so no device can be added until a package
            // is chosen.
            EnableStepOne();
        }

        #region Members

        /// <summary>
        /// Copied from Modbus.Port once, at type initialisation, and used for every device query.
        /// </summary>
        public static int _portModbus = Modbus.Port;
        /// <summary>
        /// Lowest firmware version accepted, checked against both the package version from its file
        /// name and each device's reported version.
        /// </summary>
        public static double FW_MINIMUM = 1.0;

        /// <summary>
        /// Temp folder that holds the unpacked legacy package or the copied next-gen zip; empty
        /// when no package is loaded, and deleted whenever the form returns to step one or closes.
        /// </summary>
        private string _FwExtractPath = "";
        private string _DefaultSERListName = @"SER_List.csv";
        /// <summary>
        /// Prefix of a rejected row's status text; failing checks append Model, FW and Free Space
        /// after it.
        /// </summary>
        private string _NotSupported = "Not Supported: ";
        /// <summary>
        /// CSV snapshot of the grid taken just before an update starts; Save Results writes it
        /// ahead of the current grid, and it is emptied when a new package or list is loaded.
        /// </summary>
        private string _dataGridView_BeforeUpdate = "";

        // global form objects
        private FtpCopyProgress _FtpCopyForm = new FtpCopyProgress();
        private RestartMonitoringProgress _RestartMonitoringForm = new RestartMonitoringProgress();
        /// <summary>
        /// Device list the grid is bound to; the progress events use ProgressStatus.IndexIP as an
        /// index into it.
        /// </summary>
        private ThreadedBindingList<SER_Device_Update> _tbl = new ThreadedBindingList<SER_Device_Update>();

        private CheckBox m_ColumnCheckbox;
        /// <summary>
        /// Left false, so AddIpToView always checks for an IP already in the list.
        /// </summary>
        private bool _DEBUG_IGNORE_DUPLICATES = false;

        /// <summary>
        /// Set from the package file name when it is chosen; picks the HTTPS updater over the
        /// legacy one in buttonUpdate_Click.
        /// </summary>
        private bool _IsFWUpdateSER32eNextGen = false;

        #endregion

        #region Event Procedures

        /// <summary>
        /// Handles copy-stage progress from the copy form, mapping each command to a row status;
        /// ps.IndexIP is the row index given to _statusObj.Add when the update started.
        /// </summary>
        private void FtpCopyProgress_ProgressEvent(object sender, ProgressStatus ps)
        {
            switch (ps.Command)
            {
                // A Completed command from the copy stage marks the row Failed with the reported
                // error and marks that index completed in the restart monitor.
                case ProgressStatus.ProgressCommand.Completed:
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Failed, ps.ErrorMessage);
                    _RestartMonitoringForm._RestartMonObj.SetCompleted(ps.IndexIP);
                    break;
                case ProgressStatus.ProgressCommand.Copy:
                    dataGridView1.ClearSelection();
                    // Selects and scrolls to the device being copied so the user can follow
                    // progress through a long list.
                    dataGridView1.Rows[ps.IndexIP].Selected = true;
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Copying, "Copying...");
                    dataGridView1.FirstDisplayedScrollingRowIndex = dataGridView1.SelectedRows[0].Index;
                    break;
                case ProgressStatus.ProgressCommand.Unzip:
                    break;

                case ProgressStatus.ProgressCommand.Pending:
                    break;

                case ProgressStatus.ProgressCommand.Restart:
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Restarting, "Restarting...");
                    _RestartMonitoringForm._RestartMonObj.SetRestarting(ps.IndexIP);
                    break;

            }
            // Pumps pending window messages so the grid can repaint the new status while the
            // update is still in progress.
            Application.DoEvents();
        }

        /// <summary>
        /// Handles restart-stage progress; Completed and Restarting only change the status text,
        /// while CompletedOk also copies the monitor's Fw and Build into the row so the FW column
        /// shows the new values.
        /// </summary>
        private void RestartMonitoringForm_ProgressEvent(object sender, ProgressStatus ps)
        {
            switch (ps.Command)
            {
                case ProgressStatus.ProgressCommand.Completed:
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Completed, ps.RestartMessage);
                    break;

                case ProgressStatus.ProgressCommand.Restarting:
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Restarting, ps.RestartMessage);
                    break;

                case ProgressStatus.ProgressCommand.CompletedOk:
                    _tbl[ps.IndexIP].SetStatus(SER_Device_Update.UpdateStatus.Completed, ps.RestartMessage);
                    _tbl[ps.IndexIP].SetFW(_RestartMonitoringForm._RestartMonObj.Fw, _RestartMonitoringForm._RestartMonObj.Build);
                    break;

                default:
                    break;

            }
            Application.DoEvents();
        }

        /// <summary>
        /// Resets every package-related value to its start state: both status collections, the
        /// package text boxes (version 0.00, model and space 0) and the header checkbox, then
        /// deletes the temp folder.
        /// </summary>
        private void RefreshUpdateParams()
        {
            _FtpCopyForm._statusObj.Clear();
            _RestartMonitoringForm._RestartMonObj.Clear();
            textBoxFWfile.Text = "";
            textBoxFWVersion.Text = "0.00";
            textBoxSpaceRequired.Text = "0";
            textBoxModel.Text = "0";
            // Unchecking fires checkbox_CheckedChanged, which also clears every unlocked row
            // checkbox when the state changes.
            m_ColumnCheckbox.Checked = false;
            DeleteTempFolder();
        }

        /// <summary>
        /// Sets every action control and the grid together; the step methods call it first and then
        /// enable only what their step allows.
        /// </summary>
        private void EnableUpdate(bool allow)
        {
            buttonSelectFW.Enabled = allow;
            buttonAbout.Enabled = allow;
            buttonAutoFind.Enabled = allow;
            buttonImport.Enabled = allow;
            buttonFind.Enabled = allow;
            buttonUpdate.Enabled = allow;
            dataGridView1.Enabled = allow;
            buttonRefresh.Enabled = allow;
            buttonClear.Enabled = allow;
            buttonExport.Enabled = allow;
            buttonSave.Enabled = allow;
        }

        /// <summary>
        /// Return to the package-choice step: all controls off, package data and temp folder
        /// cleared, then only Browse and About on.
        /// </summary>
        private void EnableStepOne()
        {
            EnableUpdate(false);
            RefreshUpdateParams();
            buttonSelectFW.Enabled = true;
            buttonAbout.Enabled = true;
        }

        /// <summary>
        /// Only turns on the three ways of adding devices; list actions are left to
        /// EnableStepThree.
        /// </summary>
        private void EnableStepTwo()
        {
            buttonAutoFind.Enabled = true;
            buttonImport.Enabled = true;
            buttonFind.Enabled = true;
        }

        /// <summary>
        /// List actions depend on having rows: with none, Update, Refresh, Clear, Export and Save
        /// stay off and the grid is disabled. Export is hidden in the designer, so enabling it does
        /// not show it.
        /// </summary>
        private void EnableStepThree()
        {
            // enable all
            if (dataGridView1.Rows.Count > 0)
            {
                buttonUpdate.Enabled = true;
                dataGridView1.Enabled = true;
                buttonRefresh.Enabled = true;
                buttonClear.Enabled = true;
                buttonExport.Enabled = true;
                buttonSave.Enabled = true;
            }
            else
            {
                buttonUpdate.Enabled = false;
                dataGridView1.Enabled = false;
                buttonRefresh.Enabled = false;
                buttonClear.Enabled = false;
                buttonExport.Enabled = false;
                buttonSave.Enabled = false;
            }
        }

        /// <summary>
        /// Case-insensitive substring test on whatever string is passed; buttonSelectFW_Click
        /// passes the full path, so the match can come from any part of it.
        /// </summary>
        private bool IsNextGenFWFile(string fname)
        {
            bool bisnextgenfile = false;
            if(fname.ToLower().Contains("ser-32e_fw_update_v"))
            {
                bisnextgenfile = true;
            }
            return bisnextgenfile;
        }

        /// <summary>
        /// Step one handler. Every path out, including cancel, leaves the form in step one unless
        /// the package is unpacked, named correctly, validated and sized; only then are steps two
        /// and three enabled and the list re-queried against the new package.
        /// </summary>
        private void buttonSelectFW_Click(object sender, EventArgs e)
        {
            // An empty setting falls back to the user's documents folder.
            if (Properties.Settings.Default.Folder_FW_Update == "")
            { Properties.Settings.Default.Folder_FW_Update = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter =
                "Update Files|*.zip|" +
                "All Files (*.*)|*.*";

            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.Title = "Select Update Package Zip File";
            // The dialog does not check existence itself; the File.Exists test below does.
            ofd.CheckFileExists = false;
            ofd.InitialDirectory = Properties.Settings.Default.Folder_FW_Update;
            ofd.FileName = "";
            // Any earlier before-update snapshot belongs to the old package, so it is dropped.
            _dataGridView_BeforeUpdate = "";

            // The DeleteTempFolder call inside EnableStepOne removes the previous package's folder
            // before the path is cleared.
            EnableStepOne();
            _FwExtractPath = "";

            try
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    if (File.Exists(ofd.FileName))
                    {
                        // Remembers the folder for the next Browse; settings are saved when the
                        // form closes.
                        Properties.Settings.Default.Folder_FW_Update = Path.GetDirectoryName(ofd.FileName);
                        textBoxFWfile.Text = ofd.FileName;
                        textBoxFWfile.SelectAll(); textBoxFWfile.Focus();

                        // extract zip to a folder
                        _FwExtractPath = GetTemporaryDirectory();
                        // Decided from the file name before anything is written, because next-gen
                        // packages are not unzipped.
                        _IsFWUpdateSER32eNextGen = IsNextGenFWFile(ofd.FileName);
                        string extractPath = ""; // used to copy next gen fw file to temp directory
                        if (!_IsFWUpdateSER32eNextGen)
                        {
                            // Legacy packages are unpacked so their files can be validated, sized
                            // and listed in the saved report.
                            ZipFile.ExtractToDirectory(textBoxFWfile.Text, _FwExtractPath);
                        }
                        else
                        {
                            // copy next gen firmware update file
                            extractPath = Path.Combine(_FwExtractPath, Path.GetFileName(ofd.FileName));
                            // The next-gen zip goes into the temp folder whole, so _FwExtractPath
                            // exists for the Directory.Exists check in the update methods in both
                            // cases.
                            File.Copy(ofd.FileName, extractPath, true);                            
                        }


                        // parse file name to get model and FW version
                        if (!Parse_SER_Model_And_Version(Path.GetFileNameWithoutExtension(ofd.FileName)))
                        {
                            // The temp folder is still set in _FwExtractPath, so EnableStepOne
                            // deletes it along with the other package data.
                            textBoxFWfile.Text = "";
                            EnableStepOne();
                            return;
                        }

                        // check the extracted legacy package against its LOAD_SP.TXT
                        if (!_IsFWUpdateSER32eNextGen && !ValidateFirmware(_FwExtractPath))
                        {
                            textBoxFWfile.Text = "";
                            EnableStepOne();
                            return;
                        }

                        // parse file or folder to get size required
                        if (!_IsFWUpdateSER32eNextGen)
                        { textBoxSpaceRequired.Text = string.Format("{0:n0}", GetDirectorySize(_FwExtractPath)); }
                        else
                        {
                            // Next-gen space is estimated as twice the zip size: a 3,000,000-byte
                            // zip requires 6,000,000 bytes.
                            FileInfo fi = new FileInfo(ofd.FileName);
                            long size = (fi.Length * 2);
                            textBoxSpaceRequired.Text = string.Format("{0:n0}", size);
                        }

                        // clear status and list of devices
                        ClearStatus(true);
                        // Re-queries every device already listed so its eligibility is checked
                        // against the new model, version and size; null means reuse the current
                        // list.
                        ReloadDGV(null);

                    }
                    else
                    {
                        // Leaves the form in step one, since EnableStepOne already ran above.
                        MessageBox.Show("File Not Found!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                else
                { return; }
            }
            catch
            {
                // Any exception while unpacking, copying or parsing, such as a bad zip or an
                // unparseable version, lands here and resets to step one, which also deletes the
                // temp folder.
                textBoxFWfile.Text = "";
                MessageBox.Show("There was an error parsing the firmware file!" + "\n" + ofd.FileName, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableStepOne();
                return;
            }
            // Reached only on success; every earlier exit returns before this point.
            EnableStepTwo();
            EnableStepThree();
        }

        /// <summary>
        /// Checks a legacy package: SER_SP_B.S19 and LOAD_SP.TXT must both exist, and LOAD_SP.TXT's
        /// first two lines, read as key=value, give a hex CRC and a decimal byte size that the S19
        /// file must match. Each failure shows its own message and returns false; exceptions do the
        /// same.
        /// </summary>
        private bool ValidateFirmware(string FW_Path)
        {
            string fn_S19 = "SER_SP_B.S19";
            string fn_Load_S19 = "LOAD_SP.TXT";
            try
            {
                FileInfo fi_fn_S19 = new FileInfo(Path.Combine(FW_Path, fn_S19));
                FileInfo fi_fn_Load_S19 = new FileInfo(Path.Combine(FW_Path, fn_Load_S19));
                // does files exist
                if (fi_fn_S19.Exists == false)
                {
                    MessageBox.Show(string.Format("Error: Firmware update file \"{0}\" does not exist in zip file.", fn_S19), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                if (fi_fn_Load_S19.Exists == false)
                {
                    MessageBox.Show(string.Format("Error: Firmware update file \"{0}\" does not exist in zip file.", fn_Load_S19), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                // get info validate info in *load.txt
                string[] v = System.IO.File.ReadAllLines(fi_fn_Load_S19.FullName);
                // Fewer than two lines means the CRC or size line is missing.
                if (v.Length < 2)
                {
                    MessageBox.Show(string.Format("Error validating firmware zip file.\nThe file \"{0}\" is invalid.", fi_fn_Load_S19), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                // Only the text after the first '=' is used; a line with no '=' makes v0[1] or
                // v1[1] throw, which the catch reports.
                string[] v0 = v[0].Split('=');
                string[] v1 = v[1].Split('=');
                // AllowHexSpecifier takes plain hex digits with no 0x prefix.
                UInt32 crc = UInt32.Parse(v0[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                Int64 size = Int64.Parse(v1[1]);
                // Size is compared before the CRC so a wrong-length file is rejected without
                // reading it.
                if (size != fi_fn_S19.Length)
                {
                    MessageBox.Show(string.Format("Error validating firmware zip file.\nThe file size for \"{0}\" is invalid.", fn_S19), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                // The CRC starts at 0 and is carried across 4096-byte blocks, each call passing
                // only the bytes actually read: a 10,000-byte file goes through as 4096, 4096 and
                // 1808 bytes.
                UInt32 newCrc = 0;
                byte[] buffer = new byte[4096];
                using (Stream inputStream = File.OpenRead(fi_fn_S19.FullName))
                {
                    int bytesRead;
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        newCrc = File_Support.Checksum.ComputeCrc32_Reversed(newCrc, buffer, (uint)bytesRead);
                    }
                }
                if (crc != newCrc)
                {
                    MessageBox.Show(string.Format("Error validating firmware zip file.\nThe checksum for \"{0}\" is invalid.", fn_S19), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

            }
            catch(Exception e)
            {
                MessageBox.Show(string.Format("Error validating firmware zip file.\n{0}", e.Message), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the model box from the file name and the version box from the text after "_v", then
        /// rejects versions below FW_MINIMUM. Model tests run in order 3200, 2408, ser-32e; with no
        /// match the model box keeps what it held, "0" after EnableStepOne.
        /// </summary>
        private bool Parse_SER_Model_And_Version(string filename_only_no_ext)
        {
            // get model
            int nIxM3200 = filename_only_no_ext.IndexOf("3200");
            int nIxM2408 = filename_only_no_ext.IndexOf("2408");
            int nIxMSERNextGen = filename_only_no_ext.ToLower().IndexOf("ser-32e");
            if (nIxM3200 > -1)
            { textBoxModel.Text = SER_Device_Update.SER_MODEL_3200; }
            else if (nIxM2408 > -1)
            { textBoxModel.Text = SER_Device_Update.SER_MODEL_2408; }
            else if (nIxMSERNextGen > -1)
            { textBoxModel.Text = SER_Device_Update.SER_MODEL_32e; }
            

            // vi points just past the first "_v"; with no "_v" IndexOf gives -1 and vi becomes 1.
            int vi = filename_only_no_ext.IndexOf("_v");
            vi = vi + 2;
            string fwvs = "0";
            double fwv = 0;
            
            if (nIxMSERNextGen == -1) // legacy
            {
                // Legacy names carry three digits read as hundredths: "_v105" gives "105", and 105
                // / 100 = 1.05. Fewer than three characters after "_v", or non-digits, throw and
                // are caught by the caller.
                fwvs = filename_only_no_ext.Substring(vi, 3);
                fwv = double.Parse(fwvs) / 100;
            }
            else
            {
                // Next-gen names split on "_v" and then on '.', and the first two parts are
                // joined: "ser-32e_fw_update_v2.05.1" gives ["2","05","1"], then "205", then 2.05.
                // With fewer than three dot parts fwvs stays "0", so the version is 0 and fails
                // the minimum check.
                List<string> strs = filename_only_no_ext.ToLower().Split(new string[] { "_v" }, StringSplitOptions.None).ToList();
                if (strs.Count > 1)
                    strs = strs[1].Split('.').ToList();
                if (strs.Count > 2)
                    fwvs = strs[0] + strs[1];
                fwv = double.Parse(fwvs) / 100;
            }
            // The 0.00 format keeps two decimals, so 1.5 shows as "1.50"; this text is parsed back
            // later as the package version.
            textBoxFWVersion.Text = string.Format("{0:0.00}", fwv);
            if (fwv < FW_MINIMUM)
            {
                MessageBox.Show(string.Format("Firmware versions less than {0:0.00} are not supported.", FW_MINIMUM),
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                textBoxFWVersion.Text = string.Format("{0:0.00}", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole device list with the addresses in a chosen file; ser_config.Import
        /// returns null when it finds none.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            // SER path
            if (Properties.Settings.Default.Folder_SER_List == "")
            { Properties.Settings.Default.Folder_SER_List = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter =
                "Application Files|*.csv;*.txt;*.xml|" +
                "All Files (*.*)|*.*";

            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.Title = "Select IP List File to Import";
            ofd.CheckFileExists = false;
            ofd.InitialDirectory = Properties.Settings.Default.Folder_SER_List;
            // Pre-fills SER_List.csv, the same default name Export offers.
            ofd.FileName = _DefaultSERListName;

            try
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    if (File.Exists(ofd.FileName))
                    {
                        // Only the folder is remembered here; the file itself is read after the
                        // try block.
                        Properties.Settings.Default.Folder_SER_List = Path.GetDirectoryName(ofd.FileName);
                    }
                    else
                    {
                        MessageBox.Show("File Not Found!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                else
                { return; }
            }
            catch
            { return; }

            // load list and datagridview and do checks
            _tbl.Clear();
            _dataGridView_BeforeUpdate = "";
            m_ColumnCheckbox.Checked = false;
            // Controls stay off during loading; ReloadDGV turns them all back on when it finishes,
            // and EnableStepThree then narrows them to what the row count allows.
            EnableUpdate(false);

            ser_config sercfg = ser_config.Import(ofd.FileName);
            if (sercfg == null)
            {
                // The list was already cleared above, so a failed import leaves it empty with
                // every control re-enabled.
                EnableUpdate(true);
                MessageBox.Show("Imported list is either invalid or empty. No IP address found.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Each imported address is added and queried in turn.
            ReloadDGV(sercfg);
            EnableStepThree();
        }

        /// <summary>
        /// Writes the IP of every row, checked or not, through ser_config.Export; the dialog only
        /// supplies the file name.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Filter =
                "CSV Files|*.csv|" +
                "TXT Files|*.txt|" +
                "XML Files|*.xml|" +
                "All Files (*.*)|*.*";

            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;
            sfd.Title = "Select IP List File to Export";
            sfd.CheckFileExists = false;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.FileName = _DefaultSERListName;

            try
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                }
                else
                { return; }
            }
            catch
            { return; }

            ser_config sercfg = new ser_config();
            foreach (DataGridViewRow dgvr in dataGridView1.Rows)
            {
                string ip = dgvr.Cells[DGVC_IPAddress.Index].Value.ToString();
                sercfg._ipaddresses.Add(ip);
            }
            ser_config.Export(sercfg, sfd.FileName);
        }

        /// <summary>
        /// FormAddIp returns the typed address in _IPAddress only when closed with OK.
        /// </summary>
        private void buttonFind_Click(object sender, EventArgs e)
        {
            FormAddIp addIp = new FormAddIp();

            if (addIp.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            AddIpToView(addIp._IPAddress);
            EnableStepThree();
        }

        /// <summary>
        /// Adds a device unless an entry with the exact same Ip string exists; a duplicate is not
        /// re-queried, and its row is selected and scrolled into view instead.
        /// </summary>
        public void AddIpToView(SER_Device_Update ser)
        {
            // chek if IP is already in list
            string ip = ser.Ip;
            bool bDuplicate = false;
            int index = 0;

            if (!_DEBUG_IGNORE_DUPLICATES)
            {
                // check for duplicates
                for (index = 0; index < _tbl.Count; index++)
                {
                    if (_tbl[index].Ip == ip)
                    {
                        bDuplicate = true;
                        break;
                    }
                }
            }
            if (!bDuplicate)
            {
                _tbl.Add(ser);
                // The new row is queried here rather than from the grid's RowsAdded event, which
                // Mono's DataGridView does not raise for rows of a bound list.
                dataGridView1_RowsAdded(dataGridView1, new DataGridViewRowsAddedEventArgs(_tbl.Count - 1, 1));
            }
            else
            {
                // scroll to row
                dataGridView1.ClearSelection();
                // index is left at the match because the loop breaks there, and grid rows follow
                // _tbl order.
                dataGridView1.Rows[index].Selected = true;
                dataGridView1.FirstDisplayedScrollingRowIndex = dataGridView1.SelectedRows[0].Index;
            }
        }
        /// <summary>
        /// Trims surrounding spaces so padded text from a file or dialog matches an existing entry
        /// in the duplicate check.
        /// </summary>
        public void AddIpToView(string ip)
        {
            AddIpToView(new SER_Device_Update(ip.Trim()));
        }

        /// <summary>
        /// Runs a legacy update: fills both status collections from the checked rows, checks the
        /// package folder and selection, asks to confirm, saves a before-update snapshot of the
        /// grid, then runs the copy and the restart monitor in order. Any early exit calls
        /// ClearStatus(false), so rows marked Pending return to Not_Selected.
        /// </summary>
        private void UpdateOldGens()
        {
            dataGridView1.ClearSelection();
            // Legacy devices take the non-HTTPS transfer; UpdateSER32es differs only by passing
            // true here.
            _FtpCopyForm.SetHTTPS(false);
            _FtpCopyForm._statusObj.Clear();
            // The copy form gets both the zip path from the text box and the temp folder that
            // holds its unpacked files.
            _FtpCopyForm._statusObj.SetPaths(textBoxFWfile.Text, _FwExtractPath);
            _RestartMonitoringForm._RestartMonObj.Clear();
            // Target firmware for the monitor is the package version read back from the text box,
            // with 1 as the build value.
            _RestartMonitoringForm._RestartMonObj.SetFW(double.Parse(textBoxFWVersion.Text), 1);

            // select checked boxes
            foreach (DataGridViewRow dgvr in dataGridView1.Rows)
            {
                // Every row is reset first, so rows left from a previous run show Not_Selected
                // unless they are checked now.
                _tbl[dgvr.Index].SetStatus(SER_Device_Update.UpdateStatus.Not_Selected);
                // The row index becomes the device key that both collections report back in
                // ProgressStatus.IndexIP.
                if ((bool)dgvr.Cells[ColumnCheck.Index].Value == true)
                {
                    _tbl[dgvr.Index].SetStatus(SER_Device_Update.UpdateStatus.Pending, "Pending...");
                    _FtpCopyForm._statusObj.Add(dgvr.Index, _tbl[dgvr.Index].Ip, _tbl[dgvr.Index].Mac);
                    _RestartMonitoringForm._RestartMonObj.Add(dgvr.Index, _tbl[dgvr.Index].Ip, _tbl[dgvr.Index].Mac);
                }
            }
            // some checks
            if (Directory.Exists(_FwExtractPath) == false)
            {
                ClearStatus(false);
                MessageBox.Show(string.Format("Invalid firmware file selected \"{0}\".\nPlease select firmware file in Step 1.", textBoxFWfile.Text), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // A count of zero means no checked rows, even if the list has devices.
            if (_FtpCopyForm._statusObj.Count() <= 0)
            {
                ClearStatus(false);
                MessageBox.Show("No devices selected.\nPlease select devices in Step 2.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // confirm
            if (MessageBox.Show("Are you sure?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                ClearStatus(false);
                return;
            }
            // save before
            dataGridView1.SelectAll();
            Application.DoEvents();
            // The grid's CSV text is taken through the system clipboard, which replaces whatever
            // the clipboard held; DoEvents lets the selection and copy settle before reading.
            Clipboard.SetDataObject(dataGridView1.GetClipboardContent());
            Application.DoEvents();
            // Stored with its heading so buttonSave_Click can write it ahead of the after-update
            // grid.
            _dataGridView_BeforeUpdate = "\nBefore Update:\nSelected" + Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
            Clipboard.Clear();
            dataGridView1.ClearSelection();
            Application.DoEvents();
            // show ftp copy progress
            _RestartMonitoringForm._RestartMonObj.Start();
            // A false result is reported as "Update Canceled."; on true the restart dialog opens
            // with the count of devices still to restart.
            if (_FtpCopyForm.Start())
            {
                _RestartMonitoringForm.labelRemaining.Text = string.Format("SER's remaining: {0}", _RestartMonitoringForm._RestartMonObj.DeviceRestartsRemaining.ToString());
                // OK from the restart dialog means monitoring finished; any other result stops the
                // monitor and marks unfinished rows Failed.
                if (_RestartMonitoringForm.ShowDialog() == DialogResult.OK)
                {
                    MessageBox.Show("Update Completed.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    ResetRestartProgress();
                    MessageBox.Show("Restart Monitoring Canceled.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                ResetRestartProgress();
                MessageBox.Show("Update Canceled.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Same sequence as UpdateOldGens, but the copy form is set to HTTPS, and the temp folder
        /// holds the copied next-gen zip instead of unpacked files.
        /// </summary>
        private void UpdateSER32es()
        {
            // next gen updater
            dataGridView1.ClearSelection();
            _FtpCopyForm.SetHTTPS(true);
            _FtpCopyForm._statusObj.Clear();
            _FtpCopyForm._statusObj.SetPaths(textBoxFWfile.Text, _FwExtractPath);
            _RestartMonitoringForm._RestartMonObj.Clear();
            _RestartMonitoringForm._RestartMonObj.SetFW(double.Parse(textBoxFWVersion.Text), 1);

            // select checked boxes
            foreach (DataGridViewRow dgvr in dataGridView1.Rows)
            {
                _tbl[dgvr.Index].SetStatus(SER_Device_Update.UpdateStatus.Not_Selected);
                if ((bool)dgvr.Cells[ColumnCheck.Index].Value == true)
                {
                    _tbl[dgvr.Index].SetStatus(SER_Device_Update.UpdateStatus.Pending, "Pending...");
                    _FtpCopyForm._statusObj.Add(dgvr.Index, _tbl[dgvr.Index].Ip, _tbl[dgvr.Index].Mac);
                    _RestartMonitoringForm._RestartMonObj.Add(dgvr.Index, _tbl[dgvr.Index].Ip, _tbl[dgvr.Index].Mac);
                }
            }
            // some checks
            if (Directory.Exists(_FwExtractPath) == false)
            {
                ClearStatus(false);
                MessageBox.Show(string.Format("Invalid firmware file selected \"{0}\".\nPlease select firmware file in Step 1.", textBoxFWfile.Text), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (_FtpCopyForm._statusObj.Count() <= 0)
            {
                ClearStatus(false);
                MessageBox.Show("No devices selected.\nPlease select devices in Step 2.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // confirm
            if (MessageBox.Show("Are you sure?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                ClearStatus(false);
                return;
            }
            // save before
            dataGridView1.SelectAll();
            Application.DoEvents();
            Clipboard.SetDataObject(dataGridView1.GetClipboardContent());
            Application.DoEvents();
            _dataGridView_BeforeUpdate = "\nBefore Update:\nSelected" + Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
            Clipboard.Clear();
            dataGridView1.ClearSelection();
            Application.DoEvents();
            // show ftp copy progress
            _RestartMonitoringForm._RestartMonObj.Start();
            if (_FtpCopyForm.Start())
            {
                _RestartMonitoringForm.labelRemaining.Text = string.Format("SER's remaining: {0}", _RestartMonitoringForm._RestartMonObj.DeviceRestartsRemaining.ToString());
                if (_RestartMonitoringForm.ShowDialog() == DialogResult.OK)
                {
                    MessageBox.Show("Update Completed.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    ResetRestartProgress();
                    MessageBox.Show("Restart Monitoring Canceled.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                ResetRestartProgress();
                MessageBox.Show("Update Canceled.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// The package type fixed in buttonSelectFW_Click decides which updater runs for all
        /// checked devices.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            if(!_IsFWUpdateSER32eNextGen)
            { UpdateOldGens(); }
            else
            { UpdateSER32es(); }
        }

        /// <summary>
        /// Empties both status collections and sets rows back to Not_Selected with no text; with
        /// all false only rows not already Not_Selected are written, which ends in the same
        /// statuses.
        /// </summary>
        public void ClearStatus(bool all)
        {
            _FtpCopyForm._statusObj.Clear();
            _RestartMonitoringForm._RestartMonObj.Clear();

            // clear status
            foreach (SER_Device_Update ser in _tbl)
            {
                if (all)
                { ser.SetStatus(SER_Device_Update.UpdateStatus.Not_Selected, ""); }
                else if (ser.Updatestatus != SER_Device_Update.UpdateStatus.Not_Selected)
                {
                    ser.SetStatus(SER_Device_Update.UpdateStatus.Not_Selected, "");
                }
            }
        }

        /// <summary>
        /// Stops the monitor and marks rows still Restarting or Pending as Failed with a message
        /// naming the stage; rows in any other status keep it.
        /// </summary>
        public void ResetRestartProgress()
        {
            _RestartMonitoringForm._RestartMonObj.Stop();
            foreach (SER_Device_Update ser in _tbl)
            {
                if (ser.Updatestatus == SER_Device_Update.UpdateStatus.Restarting)
                {
                    ser.SetStatus(SER_Device_Update.UpdateStatus.Failed, "Restart monitoring canceled.");
                }
                if (ser.Updatestatus == SER_Device_Update.UpdateStatus.Pending)
                {
                    ser.SetStatus(SER_Device_Update.UpdateStatus.Failed, "Update canceled.");
                }
            }
        }

        /// <summary>
        /// Select-all handler: copies the header box state into each row whose checkbox cell is
        /// unlocked, so rejected and unreachable devices are never checked this way.
        /// </summary>
        private void checkbox_CheckedChanged(object sender, EventArgs e)
        {
            // Clearing the current cell takes any cell out of edit mode, so an open checkbox edit
            // does not keep its old value.
            dataGridView1.CurrentCell = null;

            foreach (DataGridViewRow dataGridViewRow in dataGridView1.Rows)
            {
                // Cells[0] is the checkbox column, first in the designer column list; it is locked
                // until RefreshDataGridRow accepts the device.
                if (!dataGridViewRow.Cells[0].ReadOnly)
                {
                    dataGridViewRow.Cells[ColumnCheck.Index].Value = m_ColumnCheckbox.Checked;
                }
            }
        }

        /// <summary>
        /// A negative index queries every row in turn; otherwise only the given one. Any exception,
        /// including a free-space text that does not parse, marks the row in rowIndex as no comms,
        /// greys it and highlights the model, FW and free-space cells.
        /// </summary>
        private void RefreshDataGridView(int rowIndex)
        {
            try
            {
                if (rowIndex < 0) // refresh all
                {
                    for (rowIndex = 0; rowIndex < dataGridView1.Rows.Count; rowIndex++)
                    { RefreshDataGridRow(rowIndex); }
                }
                else
                { RefreshDataGridRow(rowIndex); }
            }
            catch (Exception ex)
            {
                _tbl[rowIndex].SetNoComms();
                dataGridView1.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;
                SetCellNotAllowed(rowIndex, DGVC_Model.Index);
                SetCellNotAllowed(rowIndex, DGVC_FW.Index);
                SetCellNotAllowed(rowIndex, DGVC_FreeSpace.Index);
            }
        }

        private bool SetCreds(SER_Device_Update ser)
        { return false; }

        /// <summary>
        /// Queries one device and decides whether it may be updated. The checkbox is locked first
        /// and unlocked only when model, firmware and free space all pass; unreachable devices stay
        /// locked and grey.
        /// </summary>
        private void RefreshDataGridRow(int rowIndex)
        {
            // Each query blocks the UI thread, so messages are pumped before and around the calls
            // to keep the window painting.
            Application.DoEvents();

            DataGridViewRow dgvr = dataGridView1.Rows[rowIndex];

            // comms 
            UInt16 model = 0;
            string catalog = "";
            string dom = "";
            string serial = "";
            string hw = "";
            double fw = 0;
            UInt16 build = 0;
            string sdTotal = "";
            string freeSpace = "";

            dgvr.Cells[0].ReadOnly = true;
            // Clears the row's shown device data before the new query.
            _tbl[rowIndex].SetEmpty();




            // A device without a MAC is first located by IP, which also returns its MAC; a row
            // that already has one goes straight to the status query.
            if (_tbl[rowIndex].Mac == "")
            {
                string foundMAC = "";
                string appId = "";

                Application.DoEvents();
                bool found = Commands_Modbus.GetMACandApp(_tbl[rowIndex].Ip, _portModbus, Properties.Settings.Default.ModbusTimeout,
                    out foundMAC, out appId);
                Application.DoEvents();
                if (!found)
                {
                    // keep status = no comms
                    _tbl[rowIndex].SetNoComms();
                    dgvr.DefaultCellStyle.BackColor = Color.LightGray;
                    // do not allow selection
                    SetCellNotAllowed(rowIndex, DGVC_Model.Index);
                    SetCellNotAllowed(rowIndex, DGVC_FW.Index);
                    SetCellNotAllowed(rowIndex, DGVC_FreeSpace.Index);

                    return;
                }
                _tbl[rowIndex].Mac = foundMAC;
            }
            // Fills model, serial, hardware, firmware, build and free space through ref
            // parameters; catalog, dom and sdTotal are requested but not stored.
            if (!Commands_Modbus.GetDeviceStatus(_portModbus, Properties.Settings.Default.ModbusTimeout,
                _tbl[rowIndex].Ip, ref model, ref catalog, ref dom, ref serial,
                ref hw, ref fw, ref build, ref sdTotal, ref freeSpace))
            {
                // keep status = no comms
                _tbl[rowIndex].SetNoComms();
                dgvr.DefaultCellStyle.BackColor = Color.LightGray;
                // do not allow selection
                SetCellNotAllowed(rowIndex, DGVC_Model.Index);
                SetCellNotAllowed(rowIndex, DGVC_FW.Index);
                SetCellNotAllowed(rowIndex, DGVC_FreeSpace.Index);

                return;
            }
            else
            {
                _tbl[rowIndex].Serial = serial;
                _tbl[rowIndex].Freespace = freeSpace;
                _tbl[rowIndex].Hw = hw;
                _tbl[rowIndex].SetModel(model);
                _tbl[rowIndex].SetFW(fw,build);
            }

            bool modelfail = true;
            bool fwfail = true;
            bool freespacefail = true;
            // Model passes only if the text SetModel produced equals the package model text
            // exactly.
            if (_tbl[rowIndex].Model == textBoxModel.Text)
            { modelfail = false; }

            // check FW version
            double packageFw = System.Convert.ToDouble(textBoxFWVersion.Text);
            // Firmware passes when the device reports a version and the package is the same or
            // newer: device 1.20 with package 1.25 passes, device 1.30 fails; a device below
            // FW_MINIMUM fails either way.
            if ((fw != 0) && (packageFw >= fw))
            { fwfail = false; }
            // fail if lower than minimum
            if (fw < FW_MINIMUM)
            {
                fwfail = true;
            }

            // check Space Required
            double free = double.Parse(freeSpace, System.Globalization.NumberStyles.AllowThousands);
            // Both sides are parsed allowing thousands separators, matching the n0 text of the
            // space box; the device must have strictly more bytes free than required, so equal
            // amounts fail.
            double required = double.Parse(textBoxSpaceRequired.Text, System.Globalization.NumberStyles.AllowThousands);
            if (free > required)
            { freespacefail = false; }

            if ((modelfail == false) && (fwfail == false) && (freespacefail == false))
            {
                SetRowSelectable(ref dgvr);
                // A row rejected on an earlier query is turned back to Not_Selected through
                // ForceStatus when it now passes.
                if (_tbl[rowIndex].Updatestatus == SER_Device_Update.UpdateStatus.Not_Allowed)
                {
                    _tbl[rowIndex].ForceStatus(SER_Device_Update.UpdateStatus.Not_Selected, "");
                }
            }
            else
            {
                // Status text is built from _NotSupported plus each failing check,
                // comma-separated: model and free space failing gives "Not Supported: Model,Free
                // Space".
                _tbl[rowIndex].SetStatus(SER_Device_Update.UpdateStatus.Not_Allowed);
                dgvr.Cells[DGVC_Status.Index].Value = _NotSupported;
                dgvr.DefaultCellStyle.BackColor = Color.LightGray;
                if (modelfail)
                {
                    SetCellNotAllowed(rowIndex, DGVC_Model.Index);
                    dgvr.Cells[DGVC_Status.Index].Value = dgvr.Cells[DGVC_Status.Index].Value + "Model";
                }
                if (fwfail)
                {
                    SetCellNotAllowed(rowIndex, DGVC_FW.Index);
                    if (modelfail)
                        dgvr.Cells[DGVC_Status.Index].Value = dgvr.Cells[DGVC_Status.Index].Value + ",";
                    dgvr.Cells[DGVC_Status.Index].Value = dgvr.Cells[DGVC_Status.Index].Value + "FW";
                }
                if (freespacefail)
                {
                    SetCellNotAllowed(rowIndex, DGVC_FreeSpace.Index);
                    if ((modelfail == true) || (fwfail == true))
                        dgvr.Cells[DGVC_Status.Index].Value = dgvr.Cells[DGVC_Status.Index].Value + ",";
                    dgvr.Cells[DGVC_Status.Index].Value = dgvr.Cells[DGVC_Status.Index].Value + "Free Space";
                }
            }
        }

        /// <summary>
        /// Highlights one failing cell in yellow, also while selected, with blue text when selected
        /// so it stays visible against the row's grey.
        /// </summary>
        public void SetCellNotAllowed(int rowIndex, int cellIndex)
        {
            DataGridViewRow dgvr = dataGridView1.Rows[rowIndex];
            dgvr.Cells[cellIndex].Style.BackColor = Color.Yellow;
            dgvr.Cells[cellIndex].Style.SelectionBackColor = Color.Yellow;
            dgvr.Cells[cellIndex].Style.SelectionForeColor = Color.Blue;
        }

        /// <summary>
        /// Unlocks the row's checkbox cell so the user or the header box can check it.
        /// </summary>
        public void SetRowSelectable(ref DataGridViewRow dgvr)
        {
            if (dgvr.Cells[0].ReadOnly == true)
            { dgvr.Cells[0].ReadOnly = false; }
        }
        #endregion

        #region Support Procedures

        /// <summary>
        /// After confirmation empties the list; EnableStepThree then turns the list actions off
        /// because no rows remain.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            { return; }
            m_ColumnCheckbox.Checked = false;
            _tbl.Clear();
            EnableStepThree();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Passing null re-adds and re-queries the current devices instead of loading a file.
            ReloadDGV(null);
        }

        /// <summary>
        /// When sercfg is null, the current devices are removed and added back through
        /// AddIpToView, so every device is queried again. The controls are disabled
        /// while this runs.
        /// </summary>
        private void ReloadDGV(ser_config sercfg)
        {
            EnableUpdate(false);
            m_ColumnCheckbox.Checked = false;

            // A loaded list replaces the current devices; repeated addresses within the file are
            // dropped by AddIpToView.
            if (sercfg != null)
            {
                _tbl.Clear();
                foreach (string ipaddress in sercfg._ipaddresses)
                {
                    AddIpToView(ipaddress);
                }
            }
            else
            {
                // The devices are copied out before Clear because AddIpToView adds back into the
                // same list.
                SER_Device_Update[] temp = new SER_Device_Update[_tbl.Count];
                _tbl.CopyTo(temp, 0);
                _tbl.Clear();
                for (int i = 0; i < temp.Count(); i++)
                {
                    AddIpToView(temp[i]);
                }
            }
            // Each add selected its own row, so the selection is cleared once all are in.
            dataGridView1.ClearSelection();
            // Every control comes back on here; callers that need fewer call EnableStepThree
            // afterwards.
            EnableUpdate(true);
        }

        private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteRow();
            }
            else if (e.Control && e.KeyCode == Keys.O)
            {
                // Ctrl+O opens each selected device's address over http with the shell's default
                // handler, reusing one Process object for every start; a failure for one row is
                // shown and the rest still run.
                Process browserProcess = new Process();
                foreach (DataGridViewRow dgvr in dataGridView1.SelectedRows)
                {
                    try
                    {
                        string ip = dgvr.Cells[DGVC_IPAddress.Index].Value.ToString();

                        browserProcess.StartInfo.UseShellExecute = true;
                        browserProcess.StartInfo.FileName = "http://" + ip;
                        browserProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        private void DeleteRow()
        {
            foreach (DataGridViewRow dgvr in dataGridView1.SelectedRows)
            {
                // Removes the row's device from the bound list. Row indexes already queued for an
                // update would no longer match.
                _tbl.Remove((SER_Device_Update)dgvr.DataBoundItem);
            }
            // Disables the list actions if the last row was removed.
            EnableStepThree();
        }

        private void FormMainApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Persists the remembered folders and any other settings changed this session.
            Properties.Settings.Default.Save();
            DeleteTempFolder();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public string GetTemporaryDirectory()
        {
            // A random name under the user temp folder gives each package its own empty folder, so
            // files from an earlier package never mix in.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Sums the byte lengths of the files directly in path; subfolders are not searched, so
        /// files of 1,000 and 2,500 bytes plus any nested folder give 3,500.
        /// </summary>
        static long GetDirectorySize(string path)
        {
            // 1.
            // Get array of all file names.
            string[] files = Directory.GetFiles(path, "*.*");

            // 2.
            // Calculate total bytes of all files in a loop.
            long totalBytes = 0;
            foreach (string name in files)
            {
                // 3.
                // Use FileInfo to get length of each file.
                FileInfo info = new FileInfo(name);
                totalBytes += info.Length;
            }
            // 4.
            // Return total size
            return totalBytes;
        }

        /// <summary>
        /// Removes the temp folder and all its contents; an empty path fails the Exists test, so
        /// nothing happens before a package is chosen. A failed delete is shown, not thrown.
        /// </summary>
        public void DeleteTempFolder()
        {
            try
            {
                if (Directory.Exists(_FwExtractPath))
                {
                    Directory.Delete(_FwExtractPath, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        /// <summary>
        /// A click that lands anywhere other than a cell, such as a header or the empty area,
        /// clears the selection.
        /// </summary>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            var info = dataGridView1.HitTest(e.X, e.Y);
            if (info.Type != DataGridViewHitTestType.Cell) dataGridView1.ClearSelection();
        }

        private void buttonAbout_Click(object sender, EventArgs e)
        {
            AboutBox ab = new AboutBox();
            ab.ShowDialog();
        }

        /// <summary>
        /// Writes a text report: tool title and version, the package name, model, version and space
        /// needed, the names and sizes of files in the temp folder, the before-update snapshot if
        /// an update ran, then the current grid as CSV taken through the clipboard.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (dataGridView1.Rows.Count < 1)
            {
                MessageBox.Show("No results to save.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (Properties.Settings.Default.Folder_Save_Results == "")
            { Properties.Settings.Default.Folder_Save_Results = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter =
            "Diagnostic Files|*.csv|" +
            "All Files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.CheckFileExists = false;
            sfd.RestoreDirectory = true;
            sfd.Title = "Save Update Results File";
            sfd.InitialDirectory = Properties.Settings.Default.Folder_Save_Results;
            sfd.FileName = "UpdateResults.csv";
            try
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    Properties.Settings.Default.Folder_Save_Results = Path.GetDirectoryName(sfd.FileName);

                    dataGridView1.SelectAll();
                    Application.DoEvents();
                    Clipboard.SetDataObject(dataGridView1.GetClipboardContent());
                    Application.DoEvents();

                    string sAppInfo = String.Format("{0}, {1}\n", AboutBox.AssemblyTitle, AboutBox.AssemblyVersion);
                    string sFwInfo = String.Format("\nSER Firmware Zip File, Model, FW Version, Space Required\n");
                    // Space is parsed back to a number so the report holds 6000000 rather than the
                    // separated text shown in the box, whose separators a CSV reader could split.
                    string sFzip = String.Format("{0}, {1}, {2}, {3}\n", textBoxFWfile.Text, textBoxModel.Text, textBoxFWVersion.Text, double.Parse(textBoxSpaceRequired.Text, System.Globalization.NumberStyles.AllowThousands));
                    string sContents = String.Format("\nZip File Contents, File Size\n");
                    string sFwContents = GetZipFileContentAsCSV(_FwExtractPath);
                    string sAfter = "";
                    // The After Update heading is added only when a snapshot exists; otherwise the
                    // grid follows the file list directly.
                    if (_dataGridView_BeforeUpdate != "")
                    {
                        sAfter = "\n\nAfter Update:";
                    }
                    sAfter = sAfter + "\nSelected" + Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
                    string txt = sAppInfo + sFwInfo + sFzip + sContents + sFwContents + _dataGridView_BeforeUpdate + sAfter;
                    // Overwrites any existing file at the chosen path.
                    File.WriteAllText(sfd.FileName, txt);
                    Application.DoEvents();
                    Clipboard.Clear();
                    dataGridView1.ClearSelection();
                    Application.DoEvents();
                    MessageBox.Show(string.Format("Results have been saved to {0}", sfd.FileName), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error saving results.\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
        }

        /// <summary>
        /// Lists top-level files in the temp folder as name and byte length lines; for a next-gen
        /// package that is the copied zip alone. On error the message is shown and whatever lines
        /// were built are returned.
        /// </summary>
        private string GetZipFileContentAsCSV(string extractPath)
        {
            string s = "";
            string[] a = null;
            try
            {
                a = System.IO.Directory.GetFiles(extractPath);
                if (a.Length == 0)
                { return s; }

                // fll rows
                foreach (string fn in a)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(fn);
                    s = s + string.Format("{0}, {1}\n", fi.Name, fi.Length);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return s;

        }

        /// <summary>
        /// FormPingIp raises ProgressEvent for each address it finds while shown, and each is added
        /// and queried right away, so the list fills during the scan.
        /// </summary>
        private void buttonAutoFind_Click(object sender, EventArgs e)
        {
            FormPingIp addp = new FormPingIp(Properties.Settings.Default.PingTimeout);
            addp.ProgressEvent += FormPingIp_ProgressEvent;
            addp.ShowDialog();
            EnableStepThree();
        }

        private void FormPingIp_ProgressEvent(object sender, string ipAddress)
        {
            AddIpToView(ipAddress);
        }

        /// <summary>
        /// Selects and scrolls to the new row, then queries its device; e.RowIndex is the new row's
        /// index in both the grid and _tbl.
        /// </summary>
        private void dataGridView1_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            dataGridView1.ClearSelection();
            dataGridView1.Rows[e.RowIndex].Selected = true;
            dataGridView1.FirstDisplayedScrollingRowIndex = dataGridView1.SelectedRows[0].Index;
            RefreshDataGridView(e.RowIndex);
        }
    }

}
