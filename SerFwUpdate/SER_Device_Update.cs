using System.ComponentModel;

namespace SerFwUpdate
{
    /// <summary>
    /// One device row of the grid. FormMainApp binds its columns to these properties by
    /// DataPropertyName, and the grid writes Checked and StatusString back. Every change raises
    /// PropertyChanged, so the ThreadedBindingList holding the rows refreshes the grid.
    /// </summary>
    public class SER_Device_Update : INotifyPropertyChanged
    {
        #region Constants
        // Texts that the model register is shown as; the package model from the file name is
        // compared with them.
        public const string SER_MODEL_3200 = "SER-3200";
        public const string SER_MODEL_2408 = "SER-2408";
        public const string SER_MODEL_32e = "SER-32e";

        // Model register (9001) values. 3233 for the SER-32e is a value chosen here, not read from a
        // device; the device stand-in's stubs/SerDevice/devices/SER-32e.txt reports the same.
        private const ushort MODEL_3200 = 3200;
        private const ushort MODEL_2408 = 2408;
        private const ushort MODEL_32e = 3233;

        private const string NO_COMMS = "No Comms";
        #endregion

        public enum UpdateStatus
        {
            Not_Selected,
            Pending,
            Copying,
            Restarting,
            Completed,
            Failed,
            Not_Allowed
        }

        #region Private Variables
        private bool _Checked = false;
        private string _Ip = "";
        private string _Mac = "";
        private string _Serial = "";
        private string _Model = "";
        private string _Hw = "";
        private string _Fw = "";
        private string _Freespace = "";
        private string _StatusString = "";
        private UpdateStatus _Updatestatus = UpdateStatus.Not_Selected;
        #endregion

        #region Constructor
        public SER_Device_Update(string ip)
        {
            _Ip = ip;
        }

        public SER_Device_Update(string ip, string mac)
        {
            _Ip = ip;
            _Mac = mac;
        }
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Checked { get { return _Checked; } set { _Checked = value; OnPropertyChanged("Checked"); } }
        public string Ip { get { return _Ip; } }
        public string Mac { get { return _Mac; } set { _Mac = value; OnPropertyChanged("Mac"); } }
        public string Serial { get { return _Serial; } set { _Serial = value; OnPropertyChanged("Serial"); } }
        public string Model { get { return _Model; } }
        public string Hw { get { return _Hw; } set { _Hw = value; OnPropertyChanged("Hw"); } }
        public string Fw { get { return _Fw; } }
        public string Freespace { get { return _Freespace; } set { _Freespace = value; OnPropertyChanged("Freespace"); } }
        public string StatusString { get { return _StatusString; } set { _StatusString = value; OnPropertyChanged("StatusString"); } }
        public UpdateStatus Updatestatus { get { return _Updatestatus; } }
        #endregion

        #region Public Functions
        /// <summary>
        /// A Not_Allowed row keeps its status and text; only ForceStatus takes it out of that state.
        /// </summary>
        public void SetStatus(UpdateStatus status)
        {
            SetStatus(status, "");
        }

        public void SetStatus(UpdateStatus status, string text)
        {
            if (_Updatestatus == UpdateStatus.Not_Allowed)
                return;
            ForceStatus(status, text);
        }

        public void ForceStatus(UpdateStatus status, string text)
        {
            _Updatestatus = status;
            StatusString = text;
        }

        /// <summary>
        /// Clears what the device reported before it is queried again. Ip and Mac stay; the row is
        /// unchecked and not allowed, shown as no comms, until its checks pass.
        /// </summary>
        public void SetEmpty()
        {
            Checked = false;
            Serial = "";
            Hw = "";
            Freespace = "";
            _Model = "";
            OnPropertyChanged("Model");
            _Fw = "";
            OnPropertyChanged("Fw");
            SetNoComms();
        }

        public void SetNoComms()
        {
            ForceStatus(UpdateStatus.Not_Allowed, NO_COMMS);
        }

        /// <summary>
        /// Shows the model register as the model text of a package; an unknown model as its number.
        /// </summary>
        public void SetModel(ushort model)
        {
            switch (model)
            {
                case MODEL_3200: _Model = SER_MODEL_3200; break;
                case MODEL_2408: _Model = SER_MODEL_2408; break;
                case MODEL_32e: _Model = SER_MODEL_32e; break;
                default: _Model = model.ToString(); break;
            }
            OnPropertyChanged("Model");
        }

        /// <summary>
        /// Shows the version as Commands_Modbus.GetDeviceDiagnostics does, for example "2.13 Build 3".
        /// </summary>
        public void SetFW(double fw, int build)
        {
            _Fw = string.Format("{0:0.00} Build {1}", fw, build);
            OnPropertyChanged("Fw");
        }
        #endregion

        #region Private Functions
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
