/*
 * Builds the discovery request and decodes a device's reply. GetFindCommand makes a 153-byte
 * buffer holding only the key and the read action. The byte-array constructor reads a 4-byte key
 * and an action byte, then the 148-byte NB_ConfigRecord from offset 5, then optional
 * NUL-terminated name and app strings. IPAddress and MACAddress read the decoded record, so they
 * can be used only when HasData() is true.
 */
using System;
using System.Text;
using System.Net;

namespace GarvoLia
{
    public class NB_DeviceDataRecord
    {
        /// <summary>
        /// The keys are kept as host-order ints. GetFindCommand swaps its key to network order
        /// before copying it into the buffer.
        /// </summary>
        public static int VERIFY_FROM_PC_TO_NDK = 0x4255524E;
        public static int VERIFY_FROM_PC_TO_NDKV2 = 0x42555232;
        public static int VERIFY_FROM_NDK_TO_PC = 0x4E455442;

        public static int UDP_NETBURNERID_PORT = 0x4E42; //20,034

        //Automation Actions
        public static int NBAUTO_READ = (int)'R';
        public static int NBAUTO_WRITE = (int)'W';
        public static int NBAUTO_VERIFY = (int)'V';
        public static int NBAUTO_ERR = 3;
        public static int NBAUTO_OK = 4;

        /// <summary>
        /// 153 is the 5 bytes of key and action plus the 148 bytes of the config record.
        /// </summary>
        public static int m_DeviceDataRecordBytes = 153;          //sizeof(NB_DeviceDataRecord);

        uint m_dwKeyValue;
        byte m_bAction;

        //This data is the exact binary copy of what is on the controller.
        NB_ConfigRecord m_cf;

        string Device_Name;
        string Device_App;

        /// <summary>
        /// IPv4 address as a string
        /// </summary>
        public string IPAddress { get { return new System.Net.IPAddress(m_cf.m_dwIP_used).ToString(); } }

        /// <summary>
        /// MAC address in HH-HH-HH-HH-HH-HH format
        /// </summary>
        public string MACAddress { get { return BitConverter.ToString(m_cf.mac_address); } }

        public string Name { get { return Device_Name; } }

        public string App { get { return Device_App; } }

        public NB_DeviceDataRecord()
        {
            m_dwKeyValue = 0;
            m_bAction = 0;
            m_cf = null;
            Device_Name = "";
            Device_App = "";
        }

        public NB_DeviceDataRecord(byte[] buffer)
        {
            m_dwKeyValue = 0;
            m_bAction = 0;
            m_cf = null;

            Device_Name = "";
            Device_App = "";

            // The key is read in machine byte order with no swap. A buffer shorter than 5 bytes
            // leaves key and action at 0.
            if (buffer.Length >= sizeof(UInt32) + 1)
            {
                m_dwKeyValue = BitConverter.ToUInt32(buffer, 0);
                m_bAction = buffer[4];
            }
            // The record is decoded only from a full buffer. Its fields run from offset 5 to
            // offset 152, where the last byte of the checksum sits: 5 + 148 = 153.
            if (buffer.Length >= m_DeviceDataRecordBytes)
            {
                m_cf = new NB_ConfigRecord();
                m_cf.m_Len = BitConverter.ToUInt32(buffer, 5);
                Buffer.BlockCopy(buffer, 9, m_cf.ip_Addr, 0, m_cf.ip_Addr.Length);
                Buffer.BlockCopy(buffer, 13, m_cf.ip_Mask, 0, m_cf.ip_Mask.Length);
                Buffer.BlockCopy(buffer, 17, m_cf.ip_GateWay, 0, m_cf.ip_GateWay.Length);
                Buffer.BlockCopy(buffer, 21, m_cf.ip_TftpServer, 0, m_cf.ip_TftpServer.Length);
                m_cf.baud_rate = BitConverter.ToUInt32(buffer, 25);
                m_cf.wait_seconds = buffer[29];
                m_cf.bBoot_To_Application = buffer[30];
                m_cf.bException_Action = buffer[31];
                Buffer.BlockCopy(buffer, 32, m_cf.m_FileName, 0, m_cf.m_FileName.Length);
                Buffer.BlockCopy(buffer, 112, m_cf.mac_address, 0, m_cf.mac_address.Length);
                m_cf.ser_port = buffer[118];
                Buffer.BlockCopy(buffer, 119, m_cf.ip_DNS, 0, m_cf.ip_DNS.Length);
                Buffer.BlockCopy(buffer, 123, m_cf.core_mac_address, 0, m_cf.core_mac_address.Length);
                m_cf.typeof_if = buffer[129];
                m_cf.direct_tx = buffer[130];
                // The used IP is kept as raw bytes, so the IPAddress property builds the address
                // from them in wire order.
                Buffer.BlockCopy(buffer, 131, m_cf.m_dwIP_used, 0, m_cf.m_dwIP_used.Length);
                m_cf.m_dwMASK_used = BitConverter.ToUInt32(buffer, 135);
                m_cf.m_dwGate_used = BitConverter.ToUInt32(buffer, 139);
                m_cf.m_dwDNS_used = BitConverter.ToUInt32(buffer, 143);
                Buffer.BlockCopy(buffer, 147, m_cf.m_bUnused, 0, m_cf.m_bUnused.Length);
                m_cf.m_q_boot = buffer[150];
                m_cf.checksum = BitConverter.ToUInt16(buffer, 151);
            }
            // Bytes past the record hold the device name and then the app name, each ending at a 0
            // byte. Every byte becomes one char.
            if (buffer.Length > m_DeviceDataRecordBytes)
            {
                int start = m_DeviceDataRecordBytes;
                for (; start < buffer.Length; start++)
                {
                    if (buffer[start] == 0)
                        break;
                    Device_Name += Convert.ToChar(buffer[start]);
                }
                // Steps past the name's terminating 0. If the name had no terminator, start passes
                // the end and the app name stays empty.
                start++;
                for (; start < buffer.Length; start++)
                {
                    if (buffer[start] == 0)
                        break;
                    Device_App += Convert.ToChar(buffer[start]);
                }
            }
        }


        /// <summary>
        /// True only when the constructor decoded a buffer of at least 153 bytes.
        /// </summary>
        public bool HasData()
        {
            if (m_cf == null) return false;
            return (true);
        }
        public uint GetDataLength()
        {
            if (m_cf == null) return 0;
            return (m_cf.m_Len);
        }

        /// <summary>
        /// Get the raw data (binary) representation of this Find Command
        /// </summary>
        /// <returns></returns>
        public static byte[] GetFindCommand()
        {
            // The key goes on the wire big-endian. The rest of the 153-byte buffer stays zero.
            int DeviceFindKey = System.Net.IPAddress.HostToNetworkOrder(VERIFY_FROM_PC_TO_NDK);


            byte action = (byte)NBAUTO_READ;
            byte[] buffer = new byte[m_DeviceDataRecordBytes];

            Buffer.BlockCopy(BitConverter.GetBytes(DeviceFindKey), 0, buffer, 0, sizeof(Int32));
            buffer[4] = action;

            return (buffer);
        }

    };
}
