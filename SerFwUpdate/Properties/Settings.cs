using System.Configuration;

namespace SerFwUpdate.Properties
{
    /// <summary>
    /// User settings: the last folders used and the network timeouts and FTP login.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // Mono saves a setting that was never assigned as an empty value, which reads back as ""
        // instead of its default, so each one is assigned before saving.
        public override void Save()
        {
            foreach (SettingsProperty p in Properties)
                this[p.Name] = this[p.Name];
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Folder_FW_Update
        {
            get { return (string)this["Folder_FW_Update"]; }
            set { this["Folder_FW_Update"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Folder_SER_List
        {
            get { return (string)this["Folder_SER_List"]; }
            set { this["Folder_SER_List"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Folder_Save_Results
        {
            get { return (string)this["Folder_Save_Results"]; }
            set { this["Folder_Save_Results"] = value; }
        }

        // Milliseconds
        [UserScopedSetting]
        [DefaultSettingValue("3000")]
        public int ModbusTimeout
        {
            get { return (int)this["ModbusTimeout"]; }
            set { this["ModbusTimeout"] = value; }
        }

        // Milliseconds, as FTP.DefaultTimeout
        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public int FtpTimeout
        {
            get { return (int)this["FtpTimeout"]; }
            set { this["FtpTimeout"] = value; }
        }

        // Milliseconds
        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public int PingTimeout
        {
            get { return (int)this["PingTimeout"]; }
            set { this["PingTimeout"] = value; }
        }

        // As FTP.DefaultUserName
        [UserScopedSetting]
        [DefaultSettingValue("admin")]
        public string FtpUserName
        {
            get { return (string)this["FtpUserName"]; }
            set { this["FtpUserName"] = value; }
        }

        // As FTP.DefaultPassword
        [UserScopedSetting]
        [DefaultSettingValue("admin")]
        public string FtpPassword
        {
            get { return (string)this["FtpPassword"]; }
            set { this["FtpPassword"] = value; }
        }
    }
}
