using System;
using System.IO;
using System.Net;

namespace GarvoLia.Protocol_Support
{
    /// <summary>
    /// Sends a next-gen firmware update file to a device over HTTPS. The device's certificate is
    /// self-signed, so it is accepted for this request.
    /// </summary>
    public class HTTPS
    {
        private string _ip;

        public static int DefaultTimeout
        {
            get { return 60 * 1000; }
        }

        public HTTPS(string ip)
        {
            _ip = ip;
        }

        /// <summary>
        /// POSTs the file to https://ip/upload/name. Returns 0 when the device accepts it, -1 when
        /// it answers with an error status and -3 when it cannot be reached.
        /// </summary>
        public int SendFWUpdateToNextGen(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://" + _ip + "/upload/" + Uri.EscapeDataString(Path.GetFileName(fileName)));
            req.Method = "POST";
            req.ContentType = "application/octet-stream";
            req.ContentLength = bytes.Length;
            req.Timeout = DefaultTimeout;
            req.ReadWriteTimeout = DefaultTimeout;
            req.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            try
            {
                using (Stream str = req.GetRequestStream())
                {
                    str.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK) ? 0 : -1;
                }
            }
            catch (WebException ex)
            {
                return (ex.Response != null) ? -1 : -3;
            }
        }
    }
}
