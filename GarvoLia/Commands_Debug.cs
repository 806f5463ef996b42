namespace GarvoLia
{
    /// <summary>
    /// Sends bare ASCII commands over UDP port 1000. No terminator is added and no reply is read.
    /// </summary>
    public class Commands_Debug
    {
        private static void SendDebugMsg(string IPaddress,byte[] buffer)
        {
            EthernetTransportLayer.SendUDPmsg(IPaddress, 1000, buffer);
        }

        public static void Reboot(string IPaddress)
        {
            // The array length must match the literal, because the bytes are sent exactly as
            // given.
            byte[] buffer = new byte[6] { (byte)'R', (byte)'E', (byte)'S', (byte)'E', (byte)'T',(byte)'!' };
            SendDebugMsg( IPaddress, buffer);
        }
        public static void CalibrateRate(string IPaddress)
        {
            byte[] buffer = new byte[3] { (byte)'C', (byte)'A', (byte)'L' };
            SendDebugMsg(IPaddress, buffer);
        }
        public static void CalibrateStop(string IPaddress)
        {
            byte[] buffer = new byte[7] { (byte)'C', (byte)'A', (byte)'L', (byte)'S', (byte)'T', (byte)'O', (byte)'P' };
            SendDebugMsg(IPaddress, buffer);
        }
        public static void CalibrateInit(string IPaddress)
        {
            byte[] buffer = new byte[7] { (byte)'C', (byte)'A', (byte)'L', (byte)'I', (byte)'N', (byte)'I', (byte)'T' };
            SendDebugMsg(IPaddress, buffer);
        }

    }
}
