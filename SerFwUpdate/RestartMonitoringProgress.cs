/*
 * Shows a modal wait dialog while RestartMonitoringProgressObj's BackgroundWorker watches
 * restarting devices. The form only subscribes to that worker: progress reports update the
 * remaining count and go out through ProgressEvent, and completion or the Shown check sets
 * DialogResult to close it. Cancel Monitoring closes the dialog through the button's DialogResult
 * set in the designer.
 */
using System.Windows.Forms;
using System.ComponentModel;
using GarvoLia;

namespace SerFwUpdate
{
    public partial class RestartMonitoringProgress : Form
    {
        #region Publics
        public delegate void UpdateProgress(object sender, ProgressStatus ps);
        public event UpdateProgress ProgressEvent;
        #endregion

        #region Privates
        /// <summary>
        /// Callers set up and start the monitor through this object; the Shown check expects its
        /// worker to be running already when the dialog opens, or else the dialog closes at once.
        /// </summary>
        public RestartMonitoringProgressObj _RestartMonObj = new RestartMonitoringProgressObj();
        // The last monitoring run ended with an error
        private bool _MonitorFailed = false;
        #endregion

        #region Ctor
        public RestartMonitoringProgress()
        {
            InitializeComponent();
            _RestartMonObj._backgroundWorkerRestartMonitor.ProgressChanged += new ProgressChangedEventHandler(_backgroundWorkerRestartMonitor_ProgressChanged);
            _RestartMonObj._backgroundWorkerRestartMonitor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorkerRestartMonitor_RunWorkerCompleted);
            // A monitor that ended before the dialog opened (no device left to watch) closes it at once
            Shown += (sender, e) => { if (!_RestartMonObj._backgroundWorkerRestartMonitor.IsBusy) { if (_MonitorFailed) DialogResult = DialogResult.Cancel; else UpdateComplete(); } };
        }

        #region BackGround Worker Functions
        /// <summary>
        /// The same close rules as the copy dialog: a cancelled or failed run ends as Cancel and any
        /// other finish as OK, once a handle exists.
        /// </summary>
        private void _backgroundWorkerRestartMonitor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stored before the handle check so the Shown handler can still see a failure when the
            // worker ended before the dialog had a handle.
            _MonitorFailed = (e.Error != null);
            if (this.IsHandleCreated)
            {
                if (e.Cancelled || _MonitorFailed)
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

        private void _backgroundWorkerRestartMonitor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressStatus progressStatus = (ProgressStatus)e.UserState;
            // Each handled command is forwarded unchanged; only UpdateDeviceRestartStatus also
            // redraws the count, which is read from the monitor object rather than from the
            // status.
            switch (progressStatus.Command)
            {
                case ProgressStatus.ProgressCommand.StatusInfo:
                    OnUpdateProgress(progressStatus);
                    break;
                case ProgressStatus.ProgressCommand.WaitingForDeviceReboot:
                    OnUpdateProgress(progressStatus);
                    break;
                case ProgressStatus.ProgressCommand.UpdateDeviceRestartStatus:
                    labelRemaining.Text = string.Format("SER's remaining: {0}", _RestartMonObj.DeviceRestartsRemaining.ToString());
                    OnUpdateProgress(progressStatus);
                    break;
                default:
                    break;
            }
            // Pumps messages after every report, including commands the switch ignores.
            Application.DoEvents();
        }
        #endregion
        #endregion

        #region Private Functions
        public void OnUpdateProgress(ProgressStatus ps)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, ps);
            }
        }

        /// <summary>
        /// Setting DialogResult on a dialog shown with ShowDialog closes it, so this ends the wait
        /// as OK.
        /// </summary>
        public void UpdateComplete()
        {
            DialogResult = DialogResult.OK;
        }
        #endregion
    }
}
