using System;

namespace GarvoLia
{
    /// <summary>
    /// Plain holder for output settings. The constructor copies every argument unchanged and checks
    /// no ranges, so callers own validating the step and max values.
    /// </summary>
    public class OutputConfig
    {
        #region Class Variables
        public String _server = "";
        public Int32 _port;
        public Int32 _timeout;
        public Int32 _output;
        public Double _Xstart;
        public Double _Xstep;
        public Double _Xmax;
        public Double _Ystart;
        public Double _Ystep;
        public Double _Ymax;
        public Double _LoopDelay;
        #endregion

        #region Constructors
        public OutputConfig(String server, Int32 port, Int32 timeout, Int32 output, Double Xstart, Double Xstep, Double Xmax, Double Ystart, Double Ystep, Double Ymax, Double LoopDelay)
        {

            _server = server;
            _port = port;
            _timeout = timeout;
            _output = output;
            _Xstart = Xstart;
            _Xstep = Xstep;
            _Xmax = Xmax;
            _Ystart = Ystart;
            _Ystep = Ystep;
            _Ymax = Ymax;
            _LoopDelay = LoopDelay;
            
        }
        #endregion
    }

    /// <summary>
    /// One progress report for a file-copy or restart run. TimeUTC is stamped when the object is
    /// built, not when a handler reads it.
    /// </summary>
    public class ProgressStatus : System.EventArgs
    {
        #region ProgressCommand Enum
        public enum ProgressCommand
        {
            Error = -1,
            BeginCopyFile,
            CopyingFile,
            EndCopyFile,
            CopyFilesComplete,
            Restarting,
            RestartComplete,
            // FormMainApp reads the first name of each pair, and the copy and restart workers
            // report the same value under the second.
            Completed,
            StatusInfo = Completed,
            Copy,
            UpdateFileToCopy = Copy,
            Restart,
            RestartDevice = Restart,
            CompletedOk,
            UpdateDeviceRestartStatus = CompletedOk,
            UpdateProgess,
            UpdateFilesCopied,
            Unzip,
            Pending,
            WaitingForDeviceReboot = Restarting
        };
        #endregion

        #region Class Variables

        // Progress Command
        private ProgressCommand _command;
        // IP Address of device
        private String _IP;
        // Times for Capturing Progress Information
        private DateTime _TimeUTC;
        // Device index of receiver
        private int _indexIP;
        // File Index being processed for Copying
        private int _indexFilename;
        // File Name being processed for Copying
        private String _fileName;
        // Total Number of files being processed for Copying
        private int _totalFiles;
        // Restart Message
        private String _restartMessage;
        // ErrorMessage
        private String _errorMessage;
        #endregion

        #region Event Declarations

        // Delegate for the Cancel Progress Event Handlers
        public delegate void ProgressCanceled(object sender, ProgressCanceledEventArgs pe);
        // Event Handler put all handlers into this event
        public event ProgressCanceled ProgressCanceledEvent;
        #endregion

        #region Public Methods
        // OnProgressCanceled is called by an event handler
        public void OnProgressCanceled()
        {

            // The args object is built even when nobody listens. It is only handed out when at
            // least one handler is attached.
            ProgressCanceledEventArgs e = new ProgressCanceledEventArgs();

            // With no subscribers this does nothing, so cancelling a status that has no handlers
            // is silently ignored.
            if (ProgressCanceledEvent != null)
            {
                // Report the Canceled state, could just be this one
                e.Canceled = true;
                e.TimeCanceledUTC = DateTime.UtcNow;
                ProgressCanceledEvent(this, e);
            }

        }

        // Busy-waits until the timeout elapses or the worker is cancelled
        public static Boolean Wait(System.ComponentModel.BackgroundWorker worker, int timeout_ms)
        {

            Boolean result = true;
            // Deadline in whole milliseconds on the DateTime tick scale. For example, 500 ms
            // requested at tick-ms 1000 gives a deadline of 1500.
            Int64 deadline = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond + timeout_ms;

            // Spins without sleeping, so it keeps one core busy for the whole wait. A timeout_ms
            // of zero or less skips the loop and returns true without reading worker.
            while (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond < deadline)
            {
                // Cancellation is the only early exit, and it is the only way the result becomes
                // false.
                if (worker.CancellationPending)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        #endregion


        #region Accessors
        // File Name being processed for Copying
        public String FileName
        {
            get { return _fileName; }
        }
        // Restart Message
        public String RestartMessage
        {
            get { return _restartMessage; }
        }
        // ErrorMessage
        public String ErrorMessage
        {
            get { return _errorMessage; }
        }
        // Time the Progress Information was captured
        public DateTime TimeUTC
        {
            get { return _TimeUTC; }
        }
        // IP Address of device
        public String IP
        {
            get { return _IP; }
        }
        // Device Index being processed
        public Int32 IndexIP
        {
            get { return _indexIP; }
        }
        // Progress Command
        public ProgressCommand Command
        {
            get { return _command; }
        }
        // File Index being processed for Copying
        public int IndexFilename
        {
            get { return _indexFilename; }
        }
        // Total Number of files being processed for Copying
        public int TotalFiles
        {
            // TotalFiles is the only field that can be changed after construction.
            set { _totalFiles = value; }
            get { return _totalFiles; }
        }
        #endregion

        #region Constructors
        public ProgressStatus()
        {
            // Setup Defaults

            _TimeUTC = DateTime.UtcNow;
            // A default-built status reports RestartComplete with empty strings and zero indexes.
            _command = ProgressCommand.RestartComplete;
            _IP = "";
            _errorMessage = "";
            _indexIP = 0;
            _fileName = "";
            _indexFilename = 0;
            _totalFiles = 0;
            _restartMessage = "";


        }
        /// <summary>
        /// Used for short reports such as errors. Indexes and file fields stay at zero or empty.
        /// </summary>
        public ProgressStatus(ProgressCommand command, string ip, string errorMessage)
        {
            _TimeUTC = DateTime.UtcNow;
            _command = command;
            _IP = ip;
            _errorMessage = errorMessage;
            _indexIP = 0;
            _fileName = "";
            _indexFilename = 0;
            _totalFiles = 0;
            _restartMessage = "";


        }
        /// <summary>
        /// File-copy report. All index and count values are stored exactly as given.
        /// </summary>
        public ProgressStatus(ProgressCommand command, string ip, int indexIP, string fileName, int indexFilename, int totalFiles, string errorMessage)
        {
            _TimeUTC = DateTime.UtcNow;
            _command = command;
            _IP = ip;
            _indexIP = indexIP;
            _fileName = fileName;
            _indexFilename = indexFilename;
            _totalFiles = totalFiles;
            _errorMessage = errorMessage;
            _restartMessage = "";

        }
        /// <summary>
        /// Restart report. The error message is always empty here.
        /// </summary>
        public ProgressStatus(ProgressCommand command, string ip, int indexIP, string restartMessage)
        {
            _TimeUTC = DateTime.UtcNow;
            _command = command;
            _IP = ip;
            _indexIP = indexIP;
            _restartMessage = restartMessage;
            _fileName = "";
            _indexFilename = 0;
            _totalFiles = 0;
            _errorMessage = "";


        }

        #endregion

    }


    /// <summary>
    /// Carried by ProgressCanceledEvent. OnProgressCanceled always sets Canceled to true.
    /// </summary>
    public class ProgressCanceledEventArgs : System.EventArgs
    {
        public Boolean Canceled { get; set; }
        public DateTime TimeCanceledUTC { get; set; }

        public ProgressCanceledEventArgs()
        {
        }

    }
}
