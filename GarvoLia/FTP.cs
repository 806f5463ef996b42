/*
 * Uploads a file or a byte array to a device over FTP. FTPtoSER first checks that the FTP port
 * answers within DefaultDomainTimeout. It then runs FtpLoginValidation, which tests the
 * credentials with a PrintWorkingDirectory request and, while they fail, asks for new ones in a
 * FormCredentials dialog. Accepted credentials flow back through the ref parameters and are used
 * to build the upload request. A host that does not answer or a refused login is raised as an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace GarvoLia
{
    public class FTP
    {
        #region static methods
        public static int Port
        {
            get { return 21; }
        }

        public static string DefaultUserName
        {
            get { return "admin"; }
        }

        public static string DefaultPassword
        {
            get { return "admin"; }
        }

        public static int DefaultTimeout
        {
            get { return 10 * 1000; }
        }

        public static int DefaultDomainTimeout
        {
            get { return 5 * 1000; }
        }

        /// <summary>
        /// Reads the whole source file into memory and hands it to the byte-array overload.
        /// File.ReadAllBytes throws for a missing or unreadable file before any network traffic
        /// happens.
        /// </summary>
        public static bool FTPtoSER(string ip, ref string user, ref string password, int timeout, bool keepalive, string dest_filename, string source_filepath)
        {
            byte[] bytesToUpload = File.ReadAllBytes(source_filepath); //read the file you want to upload.
            return FTPtoSER(ip, ref user, ref password, timeout, keepalive, dest_filename, bytesToUpload);
        }

        /// <summary>
        /// user and password are ref so that values typed into the dialog during validation are
        /// used for the upload and passed back to the caller. The method returns true or throws; it
        /// never returns false.
        /// </summary>
        public static bool FTPtoSER(string ip, ref string user, ref string password, int timeout, bool keepalive, string dest_filename, byte[] source_bytes)
        {
            if (!EthernetTransportLayer.IsDomainAlive(ip, DefaultDomainTimeout, Port))
            {
                throw new Exception(String.Format("Timeout making connection to {0}.", ip));
            }

            if (!FtpLoginValidation(ip, ref user, ref password, timeout))
            {
                throw new Exception(String.Format("Login failed making connection to {0}.", ip));
            }

            // ip and dest_filename are joined into the URI as given, with no escaping, so
            // dest_filename is used as a path below the server root.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + ip + "/" + dest_filename);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(user, password);
            request.UseBinary = true;
            request.KeepAlive = keepalive;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            // ContentLength tells the request how many bytes will be written to the request
            // stream.
            request.ContentLength = source_bytes.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(source_bytes, 0, source_bytes.Length);
            }

            // The response is requested only after the request stream has been disposed, which
            // finishes the data transfer. GetResponse throws a WebException if the server rejects
            // the upload.
            FtpWebResponse response = (FtpWebResponse)request.GetResponse(); //With out this the function does not work, the file time stamp is not updated, NOT NICE.
            
            System.Console.WriteLine("Upload File Complete, status {0}", response.StatusDescription);
            response.Close(); 
            
            return true;
        }

        /// <summary>
        /// Returns true only when a PrintWorkingDirectory request with these credentials gets a
        /// response. Any exception, whether from a wrong login, an unreachable host or a timeout,
        /// gives false.
        /// </summary>
        public static bool IsFtpLoginSuccessful(string ip, string user, string password, int timeout)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + ip);
            request.Credentials = new NetworkCredential(user, password);
            request.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
            // KeepAlive is off so that each probe closes its control connection instead of leaving
            // it open for reuse.
            request.KeepAlive = false;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            bool success = false;

            try
            {
                using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
                {
                }
                success = true;
            }
            catch
            {
            }

            return success;
        }

        /// <summary>
        /// Loops until the credentials pass or the user cancels. Each failed check opens a modal
        /// dialog filled with the last values, and OK replaces user and password before the next
        /// check. Cancel returns false and leaves user and password holding the last values tried.
        /// </summary>
        public static bool FtpLoginValidation(string ip, ref string user, ref string password, int timeout)
        {
            bool success = true;

            while (!IsFtpLoginSuccessful(ip, user, password, timeout))
            {
                using (FormCredentials dlg = new FormCredentials())
                {
                    // TopMost keeps the prompt above other windows.
                    dlg.TopMost = true;
                    dlg.TopLevel = true;
                    dlg.Text = "Enter FTP Login - " + ip;
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                    dlg.textBoxUsername.Text = user;
                    dlg.textBoxPassword.Text = password;
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        success = false;
                        break;
                    }
                    else
                    {
                        user = dlg.textBoxUsername.Text;
                        password = dlg.textBoxPassword.Text;
                    }
                }
            }

            return success;
        }
        #endregion static methods
    }
}
