using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace SerFwUpdate
{
    /// <summary>
    /// Asks for the address of one device. OK closes the dialog only for a valid IPv4 address,
    /// which is then left in _IPAddress.
    /// </summary>
    public partial class FormAddIp : Form
    {
        #region Publics
        public string _IPAddress = "";
        #endregion

        #region Ctor
        public FormAddIp()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Four dotted numbers are required, since IPAddress.TryParse also takes short forms such
        /// as "10.1".
        /// </summary>
        internal static bool IsValidIPv4(string text)
        {
            IPAddress address;
            if (!IPAddress.TryParse(text, out address))
                return false;
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return false;
            return text.Split('.').Length == 4;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string ip = textBoxIPAddress.Text.Trim();
            if (!IsValidIPv4(ip))
            {
                MessageBox.Show("Please enter a valid IPv4 address, for example 192.168.1.10.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBoxIPAddress.SelectAll(); textBoxIPAddress.Focus();
                return;
            }
            _IPAddress = ip;
            DialogResult = DialogResult.OK;
            this.Close();
        }
        #endregion
    }
}
