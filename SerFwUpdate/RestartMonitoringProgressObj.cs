using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GarvoLia;

namespace SerFwUpdate
{
    public class RestartMonitoringProgressObj
    {
        #region Private Variables
        /// <summary>
        /// A device that has been restarting this long without coming back with the package
        /// version is reported as failed.
        /// </summary>
        private static TimeSpan _RestartTimeLimit = TimeSpan.FromMinutes(3);
        private double _waitFw = 0;
        private double _fw = 0;
        private UInt16 _build = 0;
        /// <summary>
        /// Keyed by device index, as FtpCopyProgressObj. The worker and the UI thread both use it,
        /// so every access holds the lock.
        /// </summary>
        private Dictionary<int, SER_Device_Update> _map = new Dictionary<int, SER_Device_Update>();
        // When each restarting device was asked to restart
        private Dictionary<int, DateTime> _restartTime = new Dictionary<int, DateTime>();
        // Restarting devices that have stopped answering at least once, so their next answer
        // comes from the restarted firmware
        private HashSet<int> _wentDown = new HashSet<int>();
        #endregion

        #region Public Variables
        public BackgroundWorker _backgroundWorkerRestartMonitor = new BackgroundWorker();
        // Version and build last read from a device that came back
        public double Fw { get { return _fw; } }
        public UInt16 Build { get { return _build; } }
        public int DeviceRestartsRemaining
        {
            get { lock (_map) { return _map.Values.Count(d => d.Updatestatus != SER_Device_Update.UpdateStatus.Completed); } }
        }
        #endregion

        #region Constructor
        public RestartMonitoringProgressObj()
        {
            _backgroundWorkerRestartMonitor.WorkerReportsProgress = true;
            _backgroundWorkerRestartMonitor.WorkerSupportsCancellation = true;
            _backgroundWorkerRestartMonitor.DoWork += BackgroundWorkerRestartMonitor_DoWork;
        }
        #endregion

        #region Map Functions
        public void Clear()
        {
            lock (_map)
            {
                _map.Clear();
                _restartTime.Clear();
                _wentDown.Clear();
            }
        }
        public void Add(int index, string ipaddr, string mac)
        {
            lock (_map) { _map.Add(index, new SER_Device_Update(ipaddr, mac)); }
        }
        #endregion

        #region Public Functions
        // The package version that each restarted device must report. The build is not compared,
        // as the device's build changes with every update.
        public void SetFW(double fw, UInt16 build)
        {
            _waitFw = fw;
        }

        // The device was asked to restart, so the worker starts watching it
        public void SetRestarting(int index)
        {
            lock (_map)
            {
                if (!_map.ContainsKey(index))
                    return;
                _map[index].SetStatus(SER_Device_Update.UpdateStatus.Restarting);
                _restartTime[index] = DateTime.UtcNow;
            }
        }

        // The device needs no more watching (its copy failed)
        public void SetCompleted(int index)
        {
            lock (_map)
            {
                if (_map.ContainsKey(index))
                    _map[index].SetStatus(SER_Device_Update.UpdateStatus.Completed);
            }
        }

        public void Start()
        {
            if (!_backgroundWorkerRestartMonitor.IsBusy)
            {
                _backgroundWorkerRestartMonitor.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            if (_backgroundWorkerRestartMonitor.IsBusy)
            {
                _backgroundWorkerRestartMonitor.CancelAsync();
            }
        }
        #endregion

        #region Background Thread
        /// <summary>
        /// Polls every restarting device over Modbus until each is back with the package version,
        /// back with another version, or past the time limit. Ends when no device remains.
        /// </summary>
        private void BackgroundWorkerRestartMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            while (DeviceRestartsRemaining > 0)
            {
                List<KeyValuePair<int, SER_Device_Update>> restarting;
                lock (_map)
                {
                    restarting = _map.Where(d => d.Value.Updatestatus == SER_Device_Update.UpdateStatus.Restarting).ToList();
                }
                foreach (KeyValuePair<int, SER_Device_Update> next in restarting)
                {
                    if (_backgroundWorkerRestartMonitor.CancellationPending)
                        break;
                    PollDevice(next.Key, next.Value);
                }

                for (int i = 0; i < 4; i++)
                {
                    if (_backgroundWorkerRestartMonitor.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    Thread.Sleep(250);
                }
            }
        }

        private void PollDevice(int index, SER_Device_Update ser)
        {
            UInt16 model = 0;
            string catalog = "", dom = "", serial = "", hw = "", sdtotal = "", sdfree = "";
            double fw = 0;
            UInt16 build = 0;
            bool answered;
            try
            {
                answered = Commands_Modbus.GetDeviceStatus(FormMainApp._portModbus, Properties.Settings.Default.ModbusTimeout, ser.Ip,
                    ref model, ref catalog, ref dom, ref serial, ref hw, ref fw, ref build, ref sdtotal, ref sdfree);
            }
            catch
            {
                answered = false;
            }

            TimeSpan waited = DateTime.UtcNow - _restartTime[index];
            if (answered && Math.Round(fw, 2) == Math.Round(_waitFw, 2))
            {
                _fw = fw;
                _build = build;
                SetCompleted(index);
                _backgroundWorkerRestartMonitor.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateDeviceRestartStatus, ser.Ip, index,
                    string.Format("Completed, FW {0:0.00} Build {1}", fw, build)));
            }
            else if (answered && _wentDown.Contains(index))
            {
                SetCompleted(index);
                _backgroundWorkerRestartMonitor.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, ser.Ip, index,
                    string.Format("Error: Device restarted with FW {0:0.00}, expected {1:0.00}.", fw, _waitFw)));
            }
            else if (waited > _RestartTimeLimit)
            {
                SetCompleted(index);
                _backgroundWorkerRestartMonitor.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, ser.Ip, index,
                    string.Format("Error: Device did not come back within {0} minutes.", _RestartTimeLimit.TotalMinutes)));
            }
            else
            {
                if (!answered)
                    _wentDown.Add(index);
                _backgroundWorkerRestartMonitor.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.WaitingForDeviceReboot, ser.Ip, index,
                    string.Format("Waiting for restart... {0:0}s", waited.TotalSeconds)));
            }
        }
        #endregion
    }
}
