/*
 * Runs the firmware copy as a modal progress dialog around an FtpCopyProgressObj, whose
 * BackgroundWorker does the transfers while this form draws its reports. Callers fill _statusObj
 * with devices and paths, call SetHTTPS if needed, then call Start. Start checks the extract
 * folder and opens the dialog, Shown starts the worker, ProgressChanged updates the two bars and
 * forwards selected statuses through ProgressEvent, and RunWorkerCompleted closes the dialog.
 * Device restarts run here on the UI thread when the worker reports RestartDevice, and both Cancel
 * and closing ask the worker to stop and then wait for it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using GarvoLia;
using GarvoLia.Protocol_Support;

namespace SerFwUpdate
{
    public partial class FtpCopyProgress : Form
    {
        #region Publics
        public delegate void UpdateProgress(object sender, ProgressStatus ps);
        public event UpdateProgress ProgressEvent;
        /// <summary>
        /// Exposed so callers can add devices and set paths before Start. The constructor hooks
        /// this object's worker, so replacing the object afterwards would leave the dialog
        /// listening to the old worker.
        /// </summary>
        public FtpCopyProgressObj _statusObj = new FtpCopyProgressObj();
        #endregion

        #region Privates
        private bool _UseHTTPs;
        /// <summary>
        /// One flag drives two choices: the worker uploads over HTTPS instead of FTP, and the
        /// RestartDevice case skips the Modbus restart. Call it before Start so both agree for the
        /// whole run.
        /// </summary>
        public void SetHTTPS(bool Val)
        {
            _UseHTTPs = Val;
            _statusObj._DoingNextGen = Val;
        }

        /// <summary>
        /// Only the cancel button uses this field; ProgressChanged declares a local with the same
        /// name that hides it.
        /// </summary>
        public ProgressStatus progressStatus = new ProgressStatus();
        private bool UseModal = true;

        public void OnUpdateProgress(ProgressStatus ps)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, ps);
            }
        }
        #endregion

        #region Ctor
        public FtpCopyProgress()
        {
            InitializeComponent();
            // The worker is started from Shown on the UI thread, so BackgroundWorker raises these
            // events back on that thread and the handlers can touch controls directly.
            _statusObj._backgroundWorkerFTPcopy.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerFTP_ProgressChanged);
            _statusObj._backgroundWorkerFTPcopy.RunWorkerCompleted += 
                new RunWorkerCompletedEventHandler(this.BackgroundWorkerFTP_RunWorkerCompleted);
        }
        #endregion

        #region BackGround Worker Functions
        /// <summary>
        /// The handle check avoids setting DialogResult or closing a form that was never shown or
        /// is already gone. A cancelled or failed run closes the dialog as Cancel, any other finish
        /// as OK, including runs where devices failed.
        /// </summary>
        private void BackgroundWorkerFTP_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.IsHandleCreated)
            {
                if (e.Cancelled || e.Error != null)
                {
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
                this.Close();
            }
        }

        private void BackgroundWorkerFTP_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast assumes every report from FtpCopyProgressObj carries a ProgressStatus as
            // its UserState.
            ProgressStatus progressStatus = (ProgressStatus)e.UserState;
            switch (progressStatus.Command)
            {
                case ProgressStatus.ProgressCommand.StatusInfo:
                    progressBar1.Value = e.ProgressPercentage;
                    OnUpdateProgress(progressStatus);
                    Application.DoEvents();
                    break;
                case ProgressStatus.ProgressCommand.UpdateFileToCopy:
                    this.Text = "Copying files to " + progressStatus.IP;
                    labelStatus.Text = "Copying file: " + progressStatus.FileName;
                    // IndexFilename is zero-based and not yet advanced, so the first of three
                    // files shows "0 of 3" while it copies; the file index restarts at zero for
                    // each device, which is when the second bar is cleared.
                    labelTotalFilesCopied.Text = string.Format("Total Files Copied ({0} of {1})", progressStatus.IndexFilename, progressStatus.TotalFiles);
                    progressBar1.Value = e.ProgressPercentage;

                    //reset total file progresss bar
                    if (progressStatus.IndexFilename == 0)
                        progressBarFileCount.Value = 0;
                    OnUpdateProgress(progressStatus);
                    Application.DoEvents();
                    break;
                // Byte-level progress of the current file only; it is not forwarded through
                // ProgressEvent.
                case ProgressStatus.ProgressCommand.UpdateProgess:
                    progressBar1.Value = e.ProgressPercentage;
                    Application.DoEvents();
                    break;
                case ProgressStatus.ProgressCommand.UpdateFilesCopied:
                    // Sent after a file finishes but before the worker advances its index, hence
                    // the +1: after the first of three files the label reads "1 of 3" and the bar
                    // 33.
                    labelTotalFilesCopied.Text = string.Format("Total Files Copied ({0} of {1})", progressStatus.IndexFilename + 1, progressStatus.TotalFiles);
                    progressBarFileCount.Value = e.ProgressPercentage;
                    Application.DoEvents();       
                    break;
                case ProgressStatus.ProgressCommand.RestartDevice:
                    {
                        progressBar1.Value = e.ProgressPercentage;
                        bool validRestart = true;   //default to next gen automatic restart
                        if (!_UseHTTPs)  //device will automatically restart when HTTPS is used
                            validRestart = Commands_Modbus.RestartDevice(progressStatus.IP, Properties.Settings.Default.ModbusTimeout);

                        // A failed Modbus restart is forwarded as a StatusInfo error built from
                        // the same device and file fields, so listeners get the error in place of
                        // the restart status.
                        if (!validRestart)
                        {
                            ProgressStatus ps = new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, progressStatus.IP, progressStatus.IndexIP, progressStatus.FileName, progressStatus.IndexFilename, progressStatus.TotalFiles,
                                "Error: Failure to restart device.");
                            OnUpdateProgress(ps);
                            Application.DoEvents();
                            break;
                        }

                        OnUpdateProgress(progressStatus); 
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Returns false without showing anything when the extract folder is missing. Otherwise it
        /// returns the modal result, which is false after Cancel or a failed or cancelled run; the
        /// non-modal branch returns true at once.
        /// </summary>
        public bool Start()
        {
            if (!Directory.Exists(_statusObj.FwExtractPath))
                return false;

            bool ret = true;
            if (this.UseModal)
            {
                ret = StartModal();
            }
            else
            {
                this.Show();
            }
            return ret;
        }
        private bool StartModal()
        {
            UseModal = true;
            DialogResult dr = this.ShowDialog();
            if (dr == DialogResult.Cancel)
                return false;
            return true;
        }
        /// <summary>
        /// CancelAsync only sets a flag the worker polls between files and between upload chunks.
        /// Setting DialogResult then ends the modal loop, which raises FormClosing and its wait.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (_statusObj._backgroundWorkerFTPcopy.IsBusy)
            {
                _statusObj._backgroundWorkerFTPcopy.CancelAsync();
            }
            DialogResult = DialogResult.Cancel;
            progressStatus.OnProgressCanceled();
        }

        /// <summary>
        /// Busy-waits while pumping messages so that worker reports still reach the handlers until
        /// the cancel is seen. CancellationPending is cleared when the worker's completion runs,
        /// which the pumped messages let through.
        /// </summary>
        private void Progress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel the asynchronous operation.
            if (_statusObj._backgroundWorkerFTPcopy.IsBusy)
                _statusObj._backgroundWorkerFTPcopy.CancelAsync();

            //wait for cancelling to take effect
            while(_statusObj._backgroundWorkerFTPcopy.CancellationPending)
            {
                Application.DoEvents();
            }
        }
        #endregion

        /// <summary>
        /// Starting here rather than in Start means the worker begins only once the dialog is
        /// visible, so the first reports have a form to draw on. The bool result is not looked at
        /// because Start has already checked the folder.
        /// </summary>
        private void FtpCopyProgress_Shown(object sender, EventArgs e)
        {
            _statusObj.UpdateFwAsync();
        }
    }
}
