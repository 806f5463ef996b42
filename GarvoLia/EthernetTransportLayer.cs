using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace GarvoLia
{
    /// <summary>
    /// Generic Transportation Layer for ZENLELIX Libraries
    /// </summary>
    public class EthernetTransportLayer
    {

        #region Class Variables
        /// <summary>
        /// Vendor prefixes. The vendor tests compare the first three bytes. The last table also
        /// compares the high nibble of its fourth byte through EventToolBox.HINIBBLE.
        /// </summary>
        public static byte[] bytesMacNetburner = new byte[] { 0x00, 0x03, 0xF4 };
        public static byte[] bytesMacEMAC = new byte[] { 0x28, 0xBC, 0x56 };
        public static byte[] bytesMacZENLELIX = new byte[] { 0xC0, 0x83, 0x59, 0xE0 };
        #endregion

        #region Transport Methods
        /// <summary>
        /// Attempts to Connect a socket to a remote target. 
        /// </summary>
        /// <param name="s">Result Socket</param>
        /// <param name="server">Server IP Address or FQDN</param>
        /// <param name="port">Port Number to Connect</param>
        /// <param name="timeout">Millisecond Connection Timeout Value</param>
        /// <returns>True if Connected to Remote Target</returns>
        public static bool ConnectTcp(out Socket s, string server, int port, int timeout)
        {


            // initialize the return value to null
            s = null;
            // Create a new socket using TCP on IPv4
            Socket tmp_s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Stays true only if the wait below succeeds and no exception is thrown.
            bool result = true;


            try
            {

                // Use the Begin/EndConnect Method to test connectivity.
                // If the AsyncCallback function is NULL, then it will
                // return based on the WaitOne Method using the Timeout
                // value set in this function

                IAsyncResult connecting = tmp_s.BeginConnect(server, port, null, null);
                result = connecting.AsyncWaitHandle.WaitOne(timeout, true);
                // On timeout the temporary socket is closed and s stays null.
                if (result == false)
                {
                    tmp_s.Close();
                    s = null;
                    return false;
                }
                else  // The attempt finished: EndConnect throws if it was refused.
                {
                    tmp_s.EndConnect(connecting);
                    s = tmp_s;
                }

            }
            catch   // Catch all exceptions.
            {
                result = false;
                tmp_s.Close();
            }
            // If the result variable returned true 
            // Then the socket is considered 
            // connected to the remote target.

            if (tmp_s.Connected)
            {
                s = tmp_s;
            }


            return result;
        }   // End Connect

        public static string SendTCPmsg(string IPaddress, int port, byte[] data)
        {

            string responseData = string.Empty;

            try
            {
                // The constructor connects synchronously, using the default connect timeout rather
                // than any caller value.
                using (TcpClient client = new TcpClient(IPaddress, port))
                {
                    NetworkStream stream = client.GetStream();

                    stream.Write(data, 0, data.Length);
                    // Exactly one Read of at most 256 bytes, decoded as ASCII. A longer or split reply
                    // is cut short.
                    data = new byte[256];
                    Int32 bytes = stream.Read(data, 0, data.Length);
                    responseData = System.Text.Encoding.ASCII.GetString(data, 0, bytes);

                    stream.Close();
                    client.Close();
                }
            }
            catch (ArgumentNullException e)
            {
                // Only these two exception types are swallowed, and they yield an empty string.
                // Any other exception reaches the caller.
                Console.WriteLine("ArgumentNullException: {0}", e);
            }
            catch (SocketException e)
            {
                Console.WriteLine("SocketException: {0}", e);
            }

            return responseData;
        }
        public static void SendUDPmsg(string IPaddress, int port, byte[] buffer)
        {

            // Binds the local side to the same port as the destination. Binding fails if that port
            // is already held by another socket on this host.
            IPEndPoint lep = new IPEndPoint(IPAddress.Any, port); // Same port as source (ptp standard)
            IPEndPoint rep = new IPEndPoint(IPAddress.Parse(IPaddress), port);

            using (UdpClient client = new UdpClient())
            {
                try
                {

                    client.Client.Bind(lep);

                }
                catch (System.Exception e)
                {
                    // The rethrown exception keeps only the message. The original type and stack trace
                    // are lost.
                    throw new System.Exception(e.Message);
                }
                // Send is outside the try, so send failures propagate in their original form.
                client.Send(buffer, buffer.Length, rep);
                client.Close();
            }

        }
        /// <summary>
        /// Ping a URL by DNS Lookup (returns TRUE if connected)
        /// </summary>
        /// <param name="aUrl">URL to Ping</param>
        /// <param name="aTimeoutMilliSeconds">Timeout for Request</param>
        /// <returns></returns>
        public static Boolean IsUrlAlive(string aUrl, int aTimeoutMilliSeconds, int port)
        {

            try
            {
                // A malformed URL throws here and ends up returning false.
                var uri = new Uri(aUrl);
                // A TCP connect to the host on the given port must succeed first. Only then is the
                // HTTP HEAD request made.
                if (IsDomainAlive(uri.Host, aTimeoutMilliSeconds, port))
                {
                    var webRequest = WebRequest.Create(aUrl);
                    webRequest.Method = "HEAD";
                    webRequest.Timeout = aTimeoutMilliSeconds;
                    using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                        // Only status 200 counts as alive. Error statuses throw from GetResponse and
                        // are caught, which also returns false.
                        return webResponse.StatusCode == HttpStatusCode.OK;
                }

            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Tests for a connection to a remote TCP port (returns TRUE if connected)
        /// </summary>
        /// <param name="aDomain">FQDN or IPv4 Address</param>
        /// <param name="aTimeoutMilliSeconds">Timeout for Request</param>
        /// <returns></returns>
        public static Boolean IsDomainAlive(string aDomain, int aTimeoutMilliSeconds, int port)
        {

            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    var result = client.BeginConnect(aDomain, port, null, null);

                    // A timeout returns false without waiting for the pending connect. The using
                    // block disposes the client.
                    if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(aTimeoutMilliSeconds)))
                    {
                        return false;
                    }

                    // We have connected
                    client.EndConnect(result);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region IP/MAC Address Functions
        /// <summary>
        /// Get the Local Host IP Address
        /// </summary>
        /// <returns>String with Local Network IP or Empty if Local Network Address could not be located</returns>
        public static String GetLocalIPv4()
        {
            String result = "";

            // Only interfaces that are up and are Ethernet or Wi-Fi are searched. The first
            // non-link-local IPv4 address wins.
            foreach (var netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())

            {
                if (netInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                netInterface.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)

                {
                    if (netInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)

                    {
                        foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)

                        {
                            if (addrInfo.Address.AddressFamily ==
                            System.Net.Sockets.AddressFamily.InterNetwork)

                            {
                                // Stored before the link-local test. If only 169.x addresses
                                // exist, the last one seen is returned instead of an empty string.
                                result = addrInfo.Address.ToString();
                                if (addrInfo.Address.GetAddressBytes()[0] != 169) // Do not use link local addresses
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }


            }
            // Empty only when no matching interface has any IPv4 address.
            return result;

        }

        public struct MacIpPair
        {
            public String MacAddress;
            public String IpAddress;
        }
        /// <summary>
        /// Gets a list of ipAddress/macAddress pairs from
        /// the system's ARP cache
        /// </summary>
        /// <param name="ip">ip address of device being queried</param>
        /// <returns>list of mac/ip pairs</returns>
        public static List<MacIpPair> GetARPMacAddressAndIppair(string ip)
        {
            String arpTarget = "";
            // An empty or null ip lists the whole ARP table. An unparseable ip returns an empty
            // list without running arp.
            if (!String.IsNullOrEmpty(ip))
            {
                IPAddress parsedIp;
                if (!IPAddress.TryParse(ip, out parsedIp))
                    return new List<MacIpPair>();
                // The parsed and reformatted address is passed to arp, not the raw input.
                arpTarget = parsedIp.ToString();
            }

            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            
            pProcess.StartInfo.FileName = "arp";
            
            pProcess.StartInfo.Arguments = "-a " + arpTarget;
            
            pProcess.StartInfo.UseShellExecute = false;
            
            pProcess.StartInfo.RedirectStandardOutput = true;
            
            pProcess.StartInfo.CreateNoWindow = true;
            
            pProcess.Start();
            
            // Reads all output until the process closes its stdout, then waits for it to end.
            string cmdOutput = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();
            pProcess.Dispose();

            string pattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";

            List<MacIpPair> MacList = new List<MacIpPair>();

            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(cmdOutput, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                MacList.Add(new MacIpPair()
                {
                    MacAddress = m.Groups["mac"].Value,
                    IpAddress = m.Groups["ip"].Value
                });
            }
            return MacList;
        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a Netburner NNDK Embedded Product
        /// </summary>
        /// <param name="mac">string containing mac address to test</param>
        /// <returns>bool</returns>
        public static bool IsNetburner(string mac)
        {
            // PhysicalAddress.Parse in .NET Framework expects uppercase hex, and arp prints
            // lowercase. A null mac throws here, and a badly formed one throws in Parse.
            mac = mac.ToUpper();
            return IsNetburner(System.Net.NetworkInformation.PhysicalAddress.Parse(mac).GetAddressBytes());

        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a Netburner NNDK Embedded Product
        /// </summary>
        /// <param name="mac_bytes">array len 6 containing mac address bytes to test</param>
        /// <returns>bool</returns>
        public static bool IsNetburner(ushort[] mac_bytes)
        {
            // The ushort values are compared numerically against the prefix bytes, so any value
            // above 255 never matches.
            if (mac_bytes == null)
                return false;
            if (mac_bytes.Length < 3)
                return false;
            if (mac_bytes[0] == bytesMacNetburner[0] && mac_bytes[1] == bytesMacNetburner[1] && mac_bytes[2] == bytesMacNetburner[2])
                return true;
            return false;
        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a EMAC Embedded Product
        /// </summary>
        /// <param name="mac">string containing mac address to test</param>
        /// <returns>bool</returns>
        public static bool IsEMAC(string mac)
        {
            // Same uppercase requirement as IsNetburner. Format errors from Parse propagate to the
            // caller.
            mac = mac.ToUpper();
            var bytes = System.Net.NetworkInformation.PhysicalAddress.Parse(mac).GetAddressBytes();
            if (bytes == null)
                return false;
            if (bytes.Length < 3)
                return false;
            if (bytes[0] == bytesMacEMAC[0] && bytes[1] == bytesMacEMAC[1] && bytes[2] == bytesMacEMAC[2])
                return true;
            return false;
        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a ZENLELIX Embedded Product
        /// </summary>
        /// <param name="mac">string containing mac address to test</param>
        /// <returns>bool</returns>
        public static bool IsZENLELIX(string mac)
        {
            mac = mac.ToUpper();
            var bytes = System.Net.NetworkInformation.PhysicalAddress.Parse(mac).GetAddressBytes();
            if (bytes == null)
                return false;
            if (bytes.Length < 3)
                return false;
            // Reading bytes[3] assumes at least four bytes. The length check above only guarantees
            // three.
            if (bytes[0] == bytesMacZENLELIX[0] && bytes[1] == bytesMacZENLELIX[1] && bytes[2] == bytesMacZENLELIX[2]
                && EventToolBox.HINIBBLE(bytes[3]) == EventToolBox.HINIBBLE(bytesMacZENLELIX[3]))
                return true;
            return false;
        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a EMAC Embedded Product
        /// </summary>
        /// <param name="mac_bytes">array len 6 containing mac address bytes to test</param>
        /// <returns>bool</returns>
        public static bool IsEMAC(ushort[] mac_bytes)
        {
            if (mac_bytes == null)
                return false;
            if (mac_bytes.Length < 3)
                return false;
            if (mac_bytes[0] == bytesMacEMAC[0] && mac_bytes[1] == bytesMacEMAC[1] && mac_bytes[2] == bytesMacEMAC[2])
                return true;
            return false;
        }
        /// <summary>
        /// Tests whether or not the mac address passed in is a 
        /// mac address of a Netburner NNDK Embedded Product
        /// </summary>
        /// <param name="mac_bytes">byte array of len 6 containing mac address to test</param>
        /// <returns>bool</returns>
        public static bool IsNetburner(byte[] mac_bytes)
        {
            if (mac_bytes == null)
                return false;
            if (mac_bytes.Length < 3)
                return false;
            if (mac_bytes[0] == bytesMacNetburner[0] && mac_bytes[1] == bytesMacNetburner[1] && mac_bytes[2] == bytesMacNetburner[2])
                return true;
            return false;
        }
        #endregion
    }



}
