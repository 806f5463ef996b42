using System.Net.Sockets;

namespace GarvoLia
{
    /// <summary>
    /// Sends bracketed ASCII commands to TCP port 8080.
    /// </summary>
    public class Commands_AdobeFlash
    {

        public static void Reboot(string IPaddress)
        {
            byte[] buffer = new byte[4] { 91, 82, 82, 93 };   // [RR]
            EthernetTransportLayer.SendTCPmsg(IPaddress, 8080, buffer);
        }
        public static void CalibrateRate(string IPaddress, char param)
        {
            // The parameter is cast to one byte, so only characters up to 0xFF are sent unchanged.
            byte[] buffer = new byte[5] { 91, 52, 49, (byte)param, 93 };  //  [41X]  where 'X' ia a charachter 
            EthernetTransportLayer.SendTCPmsg(IPaddress, 8080, buffer);
        }
        public static void ClearEvents(string IPaddress, char param)
        {
            byte[] buffer = new byte[5] { 91, 57, 49, (byte)param, 93 };  //  [91X]  where 'X' ia a charachter 
            EthernetTransportLayer.SendTCPmsg(IPaddress, 8080, buffer);
        }
        public static void AutoTestMode(string IPaddress)
        {
            byte[] buffer = new byte[4] { 91, 84, 84, 93 };   // [TT]
            EthernetTransportLayer.SendTCPmsg(IPaddress, 8080, buffer);
        }
        public static string GetPtpValid(string IPaddress)
        {
            // send [K,1]   available on all cytimes 
            byte[] buffer = new byte[5] { (byte)'[', (byte)'K', (byte)',', (byte)'1', (byte)']' };
            // Returns the device reply as text. GetDeviceDiagnostics trims trailing NUL characters
            // from it before comparing.
            return EthernetTransportLayer.SendTCPmsg(IPaddress, 8080, buffer);
        }

    }
}
