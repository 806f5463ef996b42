/*
 * Copies every file of an extracted firmware folder to each registered device on a
 * BackgroundWorker, either by FTP upload or through an HTTPS firmware call, and reports each step
 * as a ProgressStatus. Devices go into a map keyed by an index that travels with every report, and
 * SetPaths must set the folder before UpdateFwAsync starts the worker. For each device, DoWork
 * sends the files in the order Directory.GetFiles returns them, checks remote sizes after an FTP
 * run, and asks the UI to restart the device only when nothing failed or was cancelled. An error
 * for one device is reported and the loop moves on, while a cancel ends the whole run.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using GarvoLia;
using GarvoLia.Protocol_Support;

namespace SerFwUpdate
{
    public class FtpCopyProgressObj
    {
        #region Private Variables
        /// <summary>
        /// When true, files are still listed and progress is still reported, but nothing is sent
        /// and the size check is skipped.
        /// </summary>
        private bool _DEBUG_SKIP_COPY = false;    //Debug Only, don't commit a copy to the SER's
        /// <summary>
        /// Read again in UpdateFwAsync, so setting changes made after construction take effect on
        /// the next run.
        /// </summary>
        private string _DefaultFtpUserName = Properties.Settings.Default.FtpUserName;
        private string _DefaultFtpPassword = Properties.Settings.Default.FtpPassword;
        private string _FWZipPath = "";
        private string _FwExtractPath = "";
        /// <summary>
        /// Dictionary.Add throws on a repeated index, so each device needs its own key; the key is
        /// reported as the device index in every status.
        /// </summary>
        private Dictionary<int, SER_Device_Update> _map = new Dictionary<int, SER_Device_Update>();
        #endregion

        #region Public Variables
        public BackgroundWorker _backgroundWorkerFTPcopy = new BackgroundWorker();
        public string FwExtractPath { get { return _FwExtractPath; } }
        public bool _DoingNextGen = false; 
        #endregion

        #region Constructor

        public FtpCopyProgressObj()
        {
            _backgroundWorkerFTPcopy.WorkerReportsProgress = true;
            _backgroundWorkerFTPcopy.WorkerSupportsCancellation = true;
            // The lambda reads FwExtractPath when the work starts, not when it is built, so
            // SetPaths can run after construction but must run before UpdateFwAsync.
            _backgroundWorkerFTPcopy.DoWork += (sender, e) => { BackgroundWorkerFTP_DoWork(sender, e, FwExtractPath); };
        }
        #endregion

        #region Map Functions
        public void Clear()
        {
            _map.Clear();
        }
        public void Add(int index, string ipaddr)
        {
            _map.Add(index, new SER_Device_Update(ipaddr));
        }
        public void Add(int index, string ipaddr, string mac)
        {
            _map.Add(index, new SER_Device_Update(ipaddr, mac));
        }
        public int Count()
        {
            return _map.Count;
        }
        #endregion

        #region Public Functions
        public void SetPaths(string FWZipPath, string FwExtractPath)
        {
            _FWZipPath = FWZipPath;
            _FwExtractPath = FwExtractPath;

        }

        /// <summary>
        /// Returns false only for a missing folder. A run already in progress is neither restarted
        /// nor queued, yet true is still returned.
        /// </summary>
        public bool UpdateFwAsync()
        {
            if (!Directory.Exists(FwExtractPath))
            {
                return false;
            }
            _DefaultFtpUserName = Properties.Settings.Default.FtpUserName;
            _DefaultFtpPassword = Properties.Settings.Default.FtpPassword;

            if (!_backgroundWorkerFTPcopy.IsBusy)
            {
                _backgroundWorkerFTPcopy.RunWorkerAsync();
            }
            return true;
        }
        #endregion

        #region Background Thread
        private void BackgroundWorkerFTP_DoWork(object sender, DoWorkEventArgs e, string extractPath)
        {
            foreach (KeyValuePair<int, SER_Device_Update> next in _map)
            {
                // Set by the cancel branch below just before its break, so the device after a
                // cancelled one is never started.
                if (e.Cancel)
                    return;

                bool ftpError = false;
                int indexFile = 0;
                string[] fileList = null;
                long[] fileSize = null;
                int fileIndex = 0;
                // Each device starts from the stored defaults; credentials typed at a login prompt
                // come back through ref and are reused for that device's later files and its size
                // check only.
                string FtpUserName = _DefaultFtpUserName;
                string FtpPassword = _DefaultFtpPassword;

                try
                {
                    fileList = System.IO.Directory.GetFiles(extractPath);
                    if (fileList.Length != 0)
                    {
                        fileSize = new long[fileList.Length];
                    }
                    else
                    {
                        // The continue skips the size check and the restart request for this
                        // device and moves on to the next one.
                        _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, next.Value.Ip, next.Key, "", 0, 0,
                            string.Format("Error: No files found for update!")));
                        ftpError = true;
                        continue;
                    }

                    double pctComplete = 0;
                    bool ftpCanceled = false;
                    foreach (string fileName in fileList)
                    {
                        var fileInfo = new FileInfo(fileName);
                        // Local sizes are kept per file for the remote size comparison after all
                        // uploads.
                        fileSize[indexFile] = fileInfo.Length;

                        //Update dialog box showing next status for file
                        _backgroundWorkerFTPcopy.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateFileToCopy, next.Value.Ip, next.Key,
                            Path.GetFileName(fileName), fileIndex, fileList.Length, ""));

                        if (!_DEBUG_SKIP_COPY)
                        {
                            // FtpFile returns true when the upload was stopped by a cancel.
                            if (!_DoingNextGen)
                                ftpCanceled = FtpFile(next.Key, next.Value.Ip, ref FtpUserName, ref FtpPassword, fileName, fileIndex, fileList.Length);
                            else
                            {
                                int nextGenRet = SendFWToNextGen(next.Key, next.Value.Ip, ref FtpUserName, ref FtpPassword, fileName, fileIndex, fileList.Length);
                                // 0 is success, -2 counts as a cancel, and any other code throws a
                                // message the catch below turns into "Upgrade failed".
                                switch (nextGenRet)
                                {
                                    case 0:
                                        break;
                                    case -2:
                                        ftpCanceled = true;
                                        break;
                                    default:
                                        throw new Exception("Upgrade failed.");
                                }
                            }
                        }


                        // Also catches a cancel requested during the HTTPS path or the debug skip,
                        // which don't poll the flag themselves. e.Cancel marks the run cancelled
                        // for RunWorkerCompleted, and the message numbers the file from one, so
                        // the second file reads "#2".
                        if (ftpCanceled || _backgroundWorkerFTPcopy.CancellationPending)
                        {
                            _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, next.Value.Ip, next.Key,
                                "", fileIndex, fileList.Length, string.Format("Copying canceled {0}, #{1}.", Path.GetFileName(fileName), indexFile + 1)));

                            e.Cancel = true;
                            break;
                        }

                        indexFile++;
                        // For example the second of four files gives 2 / 4 * 100 = 50 for the
                        // file-count bar.
                        pctComplete = ((double)indexFile / (double)fileList.Length) * 100.0;
                        _backgroundWorkerFTPcopy.ReportProgress((int)pctComplete, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateFilesCopied, next.Value.Ip, next.Key,
                            Path.GetFileName(fileName), fileIndex, fileList.Length, ""));

                        // Adds a half-second pause after each file, so four files add two seconds
                        // per device.
                        System.Threading.Thread.Sleep(500);
                        // indexFile advances before the report and names the failed file in the
                        // catch; fileIndex advances after it and is the index sent in reports.
                        fileIndex++;
                    }

                    if (!ftpCanceled && !_backgroundWorkerFTPcopy.CancellationPending)
                    {
                        if (fileList.Length != 0)
                        {
                            try
                            {
                                // Sizes are compared only for FTP uploads. An empty string from
                                // the check means every size matched; anything else is error text
                                // shown for this device.
                                if (!_DEBUG_SKIP_COPY && !_DoingNextGen)
                                {
                                    string sizeError = GarvoLia.FTP_ParseListDirectory.IsValidFileSizes(next.Value.Ip, FtpUserName, FtpPassword, fileList, fileSize);
                                    if (sizeError != "")
                                    {
                                        _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, next.Value.Ip, next.Key,
                                                                                                "", fileIndex, fileList.Length, string.Format("Error: {0}", sizeError)));
                                        ftpError = true;
                                    }
                                }
                            }
                            catch
                            {
                                // A failure inside the check itself is rethrown with fixed text;
                                // since indexFile equals the file count here, the outer catch
                                // reports it without naming a file.
                                throw new Exception("Error: Unable to verify file sizes on SER after copying.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string strError = string.Format("Error found: {0}", ex.Message);
                    // Matches the text thrown for a failed HTTPS code so the user sees a short
                    // message. Otherwise indexFile still points at the file in progress, since it
                    // advances only after success: a throw while sending the third file reads
                    // "file #3".
                    if (strError.ToLower().Contains("upgrade failed"))
                    {
                        strError = "Upgrade failed";
                    }
                    else if (fileList != null && indexFile < fileList.Length)
                    {
                        string failedFile = fileList[indexFile];
                        strError = string.Format("Error: Copy failed for {0}, file #{1}. {2}", Path.GetFileName(failedFile), indexFile + 1, ex.Message);
                    }

                    _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.StatusInfo, next.Value.Ip, next.Key, 
                        "", fileIndex, fileList != null ? fileList.Length : 0, strError));

                    // Marks the device failed so no restart is requested for it; the loop carries
                    // on with the next device.
                    ftpError = true;
                }

                // The restart is requested only after every file was copied and verified, and not
                // after a cancelled transfer. The UI thread performs the restart itself.
                if (!ftpError && !e.Cancel && !_backgroundWorkerFTPcopy.CancellationPending)
                {
                    _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.RestartDevice, next.Value.Ip, next.Key,
                        "", fileIndex, fileList.Length, ""));
                }
            }
        }

        /// <summary>
        /// Sends a PWD with the given credentials and treats any exception, whether refused login,
        /// timeout or network error, as failure. KeepAlive is off so the probe does not leave a
        /// connection open.
        /// </summary>
        private bool IsFtpLoginSuccessful(string ip, string user, string password)
        {
            FtpWebRequest reqFTP;
            reqFTP = (FtpWebRequest)WebRequest.Create("ftp://" + ip);
            reqFTP.Credentials = new NetworkCredential(user, password);

            reqFTP.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;

            // Performance
            reqFTP.KeepAlive = false;
            reqFTP.Timeout = Properties.Settings.Default.FtpTimeout;
            reqFTP.ReadWriteTimeout = Properties.Settings.Default.FtpTimeout;

            bool loginSuccess = false;
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                {
                }
                loginSuccess = true;
            }
            catch
            {
                // consume exception for a valid ftp login to do coping 
            }
            return loginSuccess;
        }

        /// <summary>
        /// Loops until a login works, opening a credentials dialog prefilled with the last values
        /// after each failure; new values go back to the caller by ref. Returns false only when the
        /// dialog closes with anything but OK. The dialog is opened from the worker thread and
        /// blocks the copy until it is answered.
        /// </summary>
        private bool FtpLoginValidation(string ip, ref string user, ref string password)
        {
            bool ftpValid = true;
            // Login Validation.
            while (!IsFtpLoginSuccessful(ip, user, password))
            {
                // Prompt user to enter user/pass because there was an error
                using (FormCredentials setUser = new FormCredentials())
                {
                    setUser.TopMost = true;
                    setUser.TopLevel = true;
                    setUser.Text += " - " + ip;
                    setUser.StartPosition = FormStartPosition.CenterScreen;

                    setUser.textBoxUsername.Text = user;
                    setUser.textBoxPassword.Text = password;

                    if (setUser.ShowDialog() != DialogResult.OK)
                    {
                        ftpValid = false;
                        break;
                    }

                    user = setUser.textBoxUsername.Text;
                    password = setUser.textBoxPassword.Text;
                }
            }

            return ftpValid;
        }

        /// <summary>
        /// Reports 0 and 100 around one blocking call, so the file bar jumps straight to full. The
        /// HTTPS helper's code is returned unchanged for DoWork to interpret.
        /// </summary>
        private int SendFWToNextGen(int index, string ip, ref string user, ref string password, string fileName, int fileIndex, int totalFiles)
        {
            //Update dialog box showing next status for file
            _backgroundWorkerFTPcopy.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateProgess, ip, index,
                Path.GetFileName(fileName), fileIndex, totalFiles, ""));

            HTTPS https = new HTTPS(ip);
            int nextGenRet = https.SendFWUpdateToNextGen(fileName);

            //Update dialog box showing complete file
            _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateProgess, ip, index,
                Path.GetFileName(fileName), fileIndex, totalFiles, ""));

            return nextGenRet;
        }

        /// <summary>
        /// Checks that the FTP port is reachable and the login works, throwing otherwise, then
        /// streams the file in 512 KiB chunks. Percent is bytes sent over file length: a
        /// 1,310,720-byte file reports 40, 80 and 100. Returns true when a cancel stopped the
        /// stream early.
        /// </summary>
        private bool FtpFile(int index, string ip, ref string user, ref string password, string fileName, int fileIndex, int totalFiles)
        {
            bool canceled = false;

            //Update dialog box showing next status for file
            _backgroundWorkerFTPcopy.ReportProgress(0, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateProgess, ip, index,
                Path.GetFileName(fileName), fileIndex, totalFiles, ""));

            if (!EthernetTransportLayer.IsDomainAlive(ip, Properties.Settings.Default.ModbusTimeout, FTP.Port))
            {
                throw new Exception(string.Format("Timeout making connection to {0}.", ip));
            }

            if (!FtpLoginValidation(ip, ref user, ref password))
            {
                throw new Exception(string.Format("Login failed making connection to {0}.", ip));
            }

            // Upload ServerFiles
            FtpWebRequest req;

            // The remote name is the bare file name, so each file is written directly under the
            // FTP login location, with no subfolder.
            req = (FtpWebRequest)FtpWebRequest.Create("ftp://" + ip + "/" + Path.GetFileName(fileName));

            req.Method = WebRequestMethods.Ftp.UploadFile;
            req.Credentials = new NetworkCredential(user, password);
            req.UseBinary = true;

            //multiple files, have connection remain open
            req.KeepAlive = true;

            req.Timeout = Properties.Settings.Default.FtpTimeout;
            req.ReadWriteTimeout = Properties.Settings.Default.FtpTimeout;
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (Stream str = req.GetRequestStream())
                {
                    byte[] buffer = new byte[0x80000];//512k
                    int bytesSent = 0;
                    int bytes;
                    while ((bytes = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        str.Write(buffer, 0, bytes);

                        bytesSent += bytes;
                        double pctComplete = bytesSent * 100.0 / fs.Length;
                        _backgroundWorkerFTPcopy.ReportProgress((int)pctComplete, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateProgess, ip, index,
                            Path.GetFileName(fileName), fileIndex, totalFiles, ""));

                        // Checked after each chunk, so a cancel takes effect within one 512 KiB
                        // write.
                        if (_backgroundWorkerFTPcopy.CancellationPending)
                        {
                            canceled = true;
                            break;
                        }
                    }
                }
            }

            // Fetching the response completes the upload and releases its kept-alive connection.
            using (FtpWebResponse response = (FtpWebResponse)req.GetResponse())
            {
            }

            if (canceled)
            {//incase of cancel, close off ftp session
                IsFtpLoginSuccessful(ip, user, password);
            }

            //Just before we leave, update dialog box showing complete file
            _backgroundWorkerFTPcopy.ReportProgress(100, new ProgressStatus(ProgressStatus.ProgressCommand.UpdateProgess, ip, index,
                Path.GetFileName(fileName), fileIndex, totalFiles, ""));
            
            return canceled;
        }
        #endregion
    }
}
