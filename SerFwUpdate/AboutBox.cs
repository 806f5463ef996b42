using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SerFwUpdate
{
    /// <summary>
    /// Shows the program's title, version, copyright and description, all read from the
    /// assembly's attributes. Title and version are static so the results file can use them too.
    /// </summary>
    public partial class AboutBox : Form
    {
        #region Ctor
        public AboutBox()
        {
            InitializeComponent();
            this.Text = String.Format("About {0}", AssemblyTitle);
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
            this.labelCopyright.Text = AssemblyCopyright;
            this.labelCompanyName.Text = AssemblyCompany;
            this.textBoxDescription.Text = AssemblyDescription;
        }
        #endregion

        #region Assembly Attribute Accessors
        /// <summary>
        /// The title attribute, or the assembly's file name when the attribute is empty.
        /// </summary>
        public static string AssemblyTitle
        {
            get
            {
                string title = GetAttribute<AssemblyTitleAttribute>(a => a.Title);
                if (title != "")
                {
                    return title;
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string AssemblyDescription
        {
            get { return GetAttribute<AssemblyDescriptionAttribute>(a => a.Description); }
        }

        public static string AssemblyProduct
        {
            get { return GetAttribute<AssemblyProductAttribute>(a => a.Product); }
        }

        public static string AssemblyCopyright
        {
            get { return GetAttribute<AssemblyCopyrightAttribute>(a => a.Copyright); }
        }

        public static string AssemblyCompany
        {
            get { return GetAttribute<AssemblyCompanyAttribute>(a => a.Company); }
        }

        /// <summary>
        /// Returns "" when the assembly has no such attribute.
        /// </summary>
        private static string GetAttribute<T>(Func<T, string> value) where T : Attribute
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return value((T)attributes[0]);
        }
        #endregion
    }
}
