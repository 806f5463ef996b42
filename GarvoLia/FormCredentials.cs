using System.Windows.Forms;

namespace GarvoLia
{
    /// <summary>
    /// FTP login prompt. The callers fill in the login that failed, add " - <ip>" to the title and
    /// read both boxes back after OK.
    /// </summary>
    public partial class FormCredentials : Form
    {
        public FormCredentials()
        {
            InitializeComponent();
        }
    }
}
