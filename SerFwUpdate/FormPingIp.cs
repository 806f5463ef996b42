using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace SerFwUpdate
{
    /// <summary>
    /// Auto Find: pings every address from the first to the last one typed, on a background
    /// worker, and raises ProgressEvent on the UI thread for each address that answers. Closing
    /// the dialog ends the search.
    /// </summary>
    public partial class FormPingIp : Form
    {
        #region Publics
        /// <summary>
        /// Handler signature for ProgressEvent; subscribers receive each address that answered.
        /// </summary>
        public delegate void UpdateProgress(object sender, string ipAddress);
        public event UpdateProgress ProgressEvent;
        #endregion

        #region Privates
        private int _PingTimeout = 1000;
        private int _Found = 0;
        private BackgroundWorker _backgroundWorkerPing = new BackgroundWorker();
        #endregion

        #region Ctor
        public FormPingIp(int pingTimeout)
        {
            InitializeComponent();
            _PingTimeout = pingTimeout;
            _backgroundWorkerPing.WorkerReportsProgress = true;
            _backgroundWorkerPing.WorkerSupportsCancellation = true;
            _backgroundWorkerPing.DoWork += new DoWorkEventHandler(BackgroundWorkerPing_DoWork);
            _backgroundWorkerPing.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorkerPing_ProgressChanged);
            _backgroundWorkerPing.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerPing_RunWorkerCompleted);
        }
        #endregion

        #region BackGround Worker Functions
        /// <summary>
        /// The range comes in as two host-order numbers, first and last. Each answering address is
        /// reported as the user state of a progress report.
        /// </summary>
        private void BackgroundWorkerPing_DoWork(object sender, DoWorkEventArgs e)
        {
            uint[] range = (uint[])e.Argument;
            uint total = range[1] - range[0] + 1;
            using (Ping ping = new Ping())
            {
                for (uint n = range[0]; ; n++)
                {
                    if (_backgroundWorkerPing.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    string ip = ToAddress(n);
                    bool answered = false;
                    try
                    {
                        answered = ping.Send(ip, _PingTimeout).Status == IPStatus.Success;
                    }
                    catch
                    {
                        // an address that cannot be pinged counts as not answering
                    }
                    int pct = (int)(((double)(n - range[0] + 1) / (double)total) * 100.0);
                    _backgroundWorkerPing.ReportProgress(pct, answered ? ip : null);
                    if (n == range[1])
                        break;
                }
            }
        }

        /// <summary>
        /// Reports still queued when the dialog is closed are dropped, so no address is added after
        /// the search ended.
        /// </summary>
        private void BackgroundWorkerPing_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (_backgroundWorkerPing.CancellationPending)
                return;
            progressBar1.Value = e.ProgressPercentage;
            string ip = (string)e.UserState;
            if (ip != null)
            {
                _Found++;
                labelStatus.Text = string.Format("Found {0}, last {1}", _Found, ip);
                if (ProgressEvent != null)
                {
                    ProgressEvent(this, ip);
                }
            }
        }

        private void BackgroundWorkerPing_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || this.IsDisposed)
                return;
            labelStatus.Text = string.Format("Search complete, {0} found.", _Found);
            buttonStart.Enabled = true;
        }
        #endregion

        #region Private Functions
        private static bool TryParseIPv4(string text, out uint value)
        {
            value = 0;
            text = text.Trim();
            if (!FormAddIp.IsValidIPv4(text))
                return false;
            byte[] b = IPAddress.Parse(text).GetAddressBytes();
            value = ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
            return true;
        }

        private static string ToAddress(uint value)
        {
            return string.Format("{0}.{1}.{2}.{3}", value >> 24, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF);
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            uint first, last;
            if (!TryParseIPv4(textBoxFirstIP.Text, out first) || !TryParseIPv4(textBoxLastIP.Text, out last) || first > last)
            {
                MessageBox.Show("Please enter a valid IPv4 address range, the first address not above the last.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (_backgroundWorkerPing.IsBusy)
                return;
            _Found = 0;
            progressBar1.Value = 0;
            labelStatus.Text = "Searching...";
            buttonStart.Enabled = false;
            _backgroundWorkerPing.RunWorkerAsync(new uint[] { first, last });
        }

        private void FormPingIp_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_backgroundWorkerPing.IsBusy)
                _backgroundWorkerPing.CancelAsync();
        }
        #endregion
    }
}
