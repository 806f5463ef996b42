using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;

namespace GarvoLia
{
    /// <summary>
    /// PTP messageType values that SendPTP can build.
    /// </summary>
    public enum PTP_MESSAGE_TYPE
    {
        PTP_MESSAGE_SYNC = 0,
        PTP_MESSAGE_DELAY_REQ = 1
    }

    #region PTPv2 Structure Models

    /// <summary>
    /// Field-for-field mirror of the 34-byte PTP common header. msgUnpackHeader fills it from a
    /// received buffer.
    /// </summary>
    public class MsgHeader
    {
        #region Structure Variables
        public byte transportSpecific;
        public byte messageType;
        public byte reserved0;
        public byte versionPTP;
        public UInt16 messageLength;
        public byte domainNumber;
        public byte reserved1;
        public byte flagField0;
        public byte flagField1;
        public Int64 correctionField;
        public UInt32 reserved2;
        /// <summary>
        /// Eight bytes, copied from header offsets 20 to 27.
        /// </summary>
        public byte[] sourcePortIdentity_clockIdentity = new byte[8];
        public UInt16 sourcePortIdentity_portNumber;
        public UInt16 sequenceId;
        public byte controlField;
        public sbyte logMessageInterval;
        #endregion

        // Class Constructor
        public MsgHeader()
        {
            transportSpecific = 0;
            messageType = 0;
            reserved0 = 0;
            versionPTP = 0;
            messageLength = 0;
            domainNumber = 0;
            reserved1 = 0;
            flagField0 = 0;
            flagField1 = 0;
            correctionField = 0;
            reserved2 = 0;

            for (int i = 0; i < 8; i++)
            {
                sourcePortIdentity_clockIdentity[i] = 0;
            }

            sourcePortIdentity_portNumber = 0;
            sequenceId = 0;
            controlField = 0;
            logMessageInterval = 0;
        }

    }

    public class MsgSync
    {
        #region Structure Variables
        public UInt16 originTimestamp_seconds_msb;
        public UInt32 originTimestamp_seconds_lsb;
        public UInt32 originTimestamp_nanoseconds;
        #endregion
    }

    public class PTPPacket
    {
        #region Structure Variables

        /// <summary>
        /// The array size is taken from PACKET_SIZE when each packet is created. Changing
        /// PACKET_SIZE only affects packets created afterwards.
        /// </summary>
        public byte[] _packetData = new byte[PACKET_SIZE];
        public int _packetDataLength;
        public IPAddress _sourceIP;
        public int _sourcePort;

        #endregion

        #region Static Variables

        // This can be changed as needed.
        public static int PACKET_SIZE = 300;


        #endregion


        // Class Constructor
        public PTPPacket()
        {

        }
    }

    #endregion

    #region PTP Value Strings
    public class PTPv2_Strings
    {
        /// <summary>
        /// Indexed directly by port state value 0 to 9. The order must match those values.
        /// </summary>
        static String[] _PTPPortStates = {"N/A",
                                      "Initializing",
                                      "Faulty",
                                      "Disabled",
                                      "Listening",
                                      "Pre Master",
                                      "Master",
                                      "Passive",
                                      "Uncalibrated",
                                      "Slave"};

        public static String GetPortState(ushort portState)
        {
            String result = "N/A";

            // A ushort is never negative, so only the upper bound matters. For example, 9 gives
            // "Slave (9)" and 12 gives "N/A (12)".
            if (portState >= 0 && portState <= 9)
            {
                result = _PTPPortStates[portState];
            }
            result += String.Format(" ({0})", portState);

            return result;
        }
        /// <summary>
        /// Unlisted classes give "N/A". The numeric value is always appended, for example "Default
        /// (248)".
        /// </summary>
        public static String GetClockClass(ushort clockClass)
        {

            String result = "N/A";

            switch (clockClass)
            {
                case 6:
                    result = "Normal: PTP";
                    break;
                case 7:
                    result = "Holdover: PTP";
                    break;
                case 13:
                    result = "Normal: UTC";
                    break;
                case 14:
                    result = "Holdover: UTC";
                    break;
                case 52:
                case 58:
                case 187:
                case 193:
                    result = "Out-of-Spec";
                    break;
                case 248:
                    result = "Default";
                    break;
                case 255:
                    result = "Slave-Only";
                    break;
                default:
                    result = "N/A";
                    break;

            }
            result += String.Format(" ({0})", clockClass);

            return result;
        }
        /// <summary>
        /// Accuracy codes 0x20 to 0x31 and 0xFE are named. The number appended is decimal, so 0x21
        /// gives "100 ns (33)".
        /// </summary>
        public static String GetClockAccuracy(ushort clockAccuracy)
        {
            String result = "N/A";

            switch (clockAccuracy)
            {
                case 0x20:
                    result = "25 ns";
                    break;
                case 0x21:
                    result = "100 ns";
                    break;
                case 0x22:
                    result = "250 ns";
                    break;
                case 0x23:
                    result = "1 μs";
                    break;
                case 0x24:
                    result = "2.5 μs";
                    break;
                case 0x25:
                    result = "10 μs";
                    break;
                case 0x26:
                    result = "25 μs";
                    break;
                case 0x27:
                    result = "Normal: 100 μs";
                    break;
                case 0x28:
                    result = "250 μs";
                    break;
                case 0x29:
                    result = "1 ms";
                    break;

                case 0x2A:
                    result = "2.5 ms";
                    break;
                case 0x2B:
                    result = "10 ms";
                    break;
                case 0x2C:
                    result = "25 ms";
                    break;
                case 0x2D:
                    result = "Estimate: 100 ms";
                    break;
                case 0x2E:
                    result = "250 ms";
                    break;
                case 0x2F:
                    result = "1 s";
                    break;

                case 0x30:
                    result = "10 s";
                    break;
                case 0x31:
                    result = ">10 s";
                    break;
                case 0xFE:
                    result = "Unknown";
                    break;
                default:
                    result = "N/A";
                    break;
            }
            result += String.Format(" ({0})", clockAccuracy);
            return result;
        }
        public static String GetTimeSource(ushort timeSource)
        {
            String result = "N/A";
            switch (timeSource)
            {
                case 0x10:
                    result = "Atomic Clock";
                    break;
                case 0x20:
                    result = "GPS";
                    break;
                case 0x30:
                    result = "Terrest. Radio";
                    break;
                case 0x40:
                    result = "PTP";
                    break;
                case 0x50:
                    result = "NTP";
                    break;
                case 0x60:
                    result = "Hand Set";
                    break;
                case 0x90:
                    result = "Other";
                    break;
                case 0xA0:
                    result = "Internal";
                    break;

                default:
                    result = "N/A";
                    break;
            }

            result += String.Format(" ({0})", timeSource);
            return result;
        }

        /// <summary>
        /// Unlisted values return an empty string, not "N/A".
        /// </summary>
        public static String GetNetworkTransportProtocol(ushort uiPTP_network_transport_protocol)
        {
            String result = "";

            switch (uiPTP_network_transport_protocol)
            {
                case 0:
                    result = "UDPv4 (0)";
                    break;
                case 1:
                    result = "UDPv6 (1)";
                    break;
                case 2:
                    result = "802.3 (2)";
                    break;


            }
            return result;
        }

        public static String GetDelayMechanism(ushort uiPTP_path_delay_mechanism)
        {
            String result = "";

            switch (uiPTP_path_delay_mechanism)
            {
                case 0:
                    result = "Disabled (0)";
                    break;
                case 1:
                    result = "End-to-End (1)";
                    break;
                case 2:
                    result = "Peer-to-Peer (2)";
                    break;


            }
            return result;
        }

        /// <summary>
        /// Unlisted values return "0" rather than empty or "N/A".
        /// </summary>
        public static String GetCommunicationsModel(ushort uiPTP_communications_model)
        {
            String result = "0";

            switch (uiPTP_communications_model)
            {
                case 1:
                    result = "Unicast (1)";
                    break;
                case 2:
                    result = "Multicast (2)";
                    break;


            }
            return result;
        }
    }

    #endregion

    #region PTPv2 Protocol Functions
    public class PTPv2
    {
        // Where SendPTP sends: the PTP primary multicast group unless a caller points it elsewhere.
        public static string DestinationAddress = "224.0.1.129";

        #region PTP Message Building Methods
        /// <summary>
        /// Allocates count zeroed bytes. count must be at least 34, or the copies below throw
        /// ArgumentException.
        /// </summary>
        public static void msgPackHeader(out byte[] buffer, byte domain, byte logMessage,  int count)
        {

            buffer = Enumerable.Repeat((byte)0, count).ToArray<byte>();
            // Only the first byte of each little-endian GetBytes result is copied. That byte holds
            // the value only on little-endian hosts.
            System.Buffer.BlockCopy(BitConverter.GetBytes(2), 0, buffer, 1, 1); // versionPTP = 2
            System.Buffer.BlockCopy(BitConverter.GetBytes((Int16)domain), 0, buffer, 4, 1); // domain
            // Fixed clock identity at offsets 20 to 27, written identically into every message
            // built here.
            System.Buffer.BlockCopy(new byte[] { 0x00, 0x03, 0xF4, 0xFF, 0xFE, 0x00, 0x00, 0x01 }, 0, buffer, 20, 8); // source clockIdentity
            // sequenceID is added after...
            byte[] _tmp;

            _tmp = BitConverter.GetBytes((UInt16)1);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);

            // Port number 1, big-endian, at offsets 28 and 29.
            System.Buffer.BlockCopy(_tmp, 0, buffer, 28, 2); // source portNumber

            System.Buffer.BlockCopy(BitConverter.GetBytes((Int16)logMessage), 0, buffer, 33, 1); // logMessageInterval
            
        }

        /// <summary>
        /// The buffer must hold at least 34 bytes, or indexing throws. correctionField and the
        /// reserved fields are not read and keep their previous values.
        /// </summary>
        public static void msgUnpackHeader(ref MsgHeader header, byte[] buffer)
        {
            // 0
            header.transportSpecific = (byte)(buffer[0] >> 4); // (transportSpecific<<4) | (messageType)
            // The low nibble of byte 0 is the message type and the high nibble is
            // transportSpecific.
            header.messageType = (byte)(buffer[0] & 0x0F);
            // 1
            header.versionPTP = (byte)(buffer[1] & 0x0F);
            // 2-3
            header.messageLength = Flip16(new byte[] { buffer[2], buffer[3] });
            // 4
            header.domainNumber = buffer[4];
            // 5
            // reserved
            // 6
            header.flagField0 = buffer[6];
            // 7
            header.flagField1 = buffer[7];
            // 8-15
            // correctionField
            // 16-19
            // reserved
            // 20-27
            Buffer.BlockCopy(buffer, 20, header.sourcePortIdentity_clockIdentity, 0, 8);
            // 28-29
            header.sourcePortIdentity_portNumber = Flip16(new byte[] { buffer[28], buffer[29] });
            // 30-31
            header.sequenceId = Flip16(new byte[] { buffer[30], buffer[31] });
            // 32
            header.controlField = buffer[32];
            // 33
            header.logMessageInterval = (sbyte)(buffer[33]);

        }

        #endregion

        #region PTP Sync Message Methods
        /// <summary>
        /// The buffer must hold at least 44 bytes. All fields are read as big-endian.
        /// </summary>
        public static void msgUnpackSync(ref MsgSync sync, byte[] buffer)
        {
            // 34-35
            sync.originTimestamp_seconds_msb = Flip16(new byte[] { buffer[34], buffer[35] });
            // 36-39
            sync.originTimestamp_seconds_lsb = Flip32(new byte[] { buffer[36], buffer[37], buffer[38], buffer[39] });
            // 40-43
            sync.originTimestamp_nanoseconds = Flip32(new byte[] { buffer[40], buffer[41], buffer[42], buffer[43] });
        }

        public static void msgPackSync(ref byte[] buffer, int msgLength, UInt16 sequenceId)
        {
            // msgTypeAndTransport and versionPTP were set in msgPackHeader
            Byte msgTypeAndTransport = buffer[0];

            // Set the message type to Sync (0)
            buffer[0] = (Byte)(msgTypeAndTransport | (Byte)PTP_MESSAGE_TYPE.PTP_MESSAGE_SYNC);

            // Rewrites byte 0 with the value it already holds.
            System.Buffer.BlockCopy(BitConverter.GetBytes((Int16)buffer[0]), 0, buffer, 0, 1);
            Byte[] _tmp;
            // 2-3
            _tmp = BitConverter.GetBytes((UInt16)msgLength);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 2, 2); // msgLength
            // 30-31
            _tmp = BitConverter.GetBytes(sequenceId);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 30, 2); // sequenceID
            // 32
            System.Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, 32, 1); // msgControlField_value
            // 34-35
            System.Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, 34, 1); // originTimestamp_seconds_msb
            // Together with the previous line, this zeroes the 16-bit seconds high part. Seconds
            // therefore fit in 32 bits only.
            System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)(0)), 0, buffer, 35, 1); // originTimestamp_seconds_msb
            // 36-43
            
            TimeSpan t = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // Whole Unix seconds, truncated when cast to 32 bits.
            UInt32 seconds = (UInt32)(t.TotalSeconds);
            // The fraction of the second scaled to nanoseconds. For example, 1.25 s gives
            // 250000000. Double precision on the full seconds value limits the low digits.
            UInt32 nanoseconds = (UInt32)(((t.TotalSeconds) % 1) * 1000000000);

            _tmp = BitConverter.GetBytes(seconds); // This is the T1 Value (starting epoch etc...)
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 36, 4); // originTimestamp_seconds_lsb

            _tmp = BitConverter.GetBytes(nanoseconds);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 40, 4); // originTimestamp_nanoseconds

        }
        #endregion
        #region PTP Delay_Req Methods
        public static void msgPackDelayRequest(ref byte[] buffer, int msgLength, UInt16 sequenceId)
        {
            // msgTypeAndTransport and versionPTP were set in msgPackHeader
            Byte msgTypeAndTransport = buffer[0];

            // Set the message type to Delay_Req (1)
            buffer[0] = (Byte)(msgTypeAndTransport | (Byte)PTP_MESSAGE_TYPE.PTP_MESSAGE_DELAY_REQ);

            System.Buffer.BlockCopy(BitConverter.GetBytes((Int16)buffer[0]), 0, buffer, 0, 1);
            Byte[] _tmp;
            // 2-3
            _tmp = BitConverter.GetBytes((UInt16)msgLength);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 2, 2); // msgLength
            // 30-31
            _tmp = BitConverter.GetBytes(sequenceId);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 30, 2); // sequenceID
            // 32
            System.Buffer.BlockCopy(BitConverter.GetBytes(1), 0, buffer, 32, 1); // msgControlField_value
            // 34-35
            System.Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, 34, 1); // originTimestamp_seconds_msb
            System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)(0)), 0, buffer, 35, 1); // originTimestamp_seconds_msb
            // 36-43

            TimeSpan t = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            UInt32 seconds = (UInt32)(t.TotalSeconds);
            UInt32 nanoseconds = (UInt32)(((t.TotalSeconds) % 1) * 1000000000);

            _tmp = BitConverter.GetBytes(seconds); // This is the T1 Value (starting epoch etc...)
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 36, 4); // originTimestamp_seconds_lsb

            _tmp = BitConverter.GetBytes(nanoseconds);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_tmp);
            System.Buffer.BlockCopy(_tmp, 0, buffer, 40, 4); // originTimestamp_nanoseconds

        }
        #endregion

        /// <summary>
        /// Builds a fresh 44-byte message for each packet. sequenceId is passed by ref so the
        /// caller continues from the last value.
        /// </summary>
        public void SendPTP(PTP_MESSAGE_TYPE messageType, Byte domain, Byte log, int count, ref UInt16 sequenceId, Int64 pauseMicroseconds)
        {
            UInt16 syncMsgLength = 44;
            UInt16 delayMsgLength = 44;
            byte[] buffer;

            // Send the packets... separated by some microseconds...
            int i = 0;
            while (i < count)
            {
                if (messageType == PTP_MESSAGE_TYPE.PTP_MESSAGE_SYNC)
                {
                    msgPackHeader(out buffer, domain, log, syncMsgLength);
                    msgPackSync(ref buffer, syncMsgLength, sequenceId);
                }
                else
                {
                    msgPackHeader(out buffer, domain, log, delayMsgLength);
                    msgPackDelayRequest(ref buffer, delayMsgLength, sequenceId);
                }
                
                // Unchecked arithmetic, so 65535 wraps to 0.
                sequenceId++;

                // Sent to DestinationAddress on event port 319. SendUDPmsg also binds local
                // port 319, which fails if that port is in use.
                EthernetTransportLayer.SendUDPmsg(DestinationAddress, 319, buffer);

                Pause(pauseMicroseconds);

                i++;

            }
        }

        /// <summary>
        /// Busy-waits on the Stopwatch, so the thread stays fully busy for the whole interval. Zero
        /// or negative values return after one check.
        /// </summary>
        void Pause(Int64 microseconds)
        {
            
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            double Elapsed;

            do
            {
                TimeSpan ts = stopwatch.Elapsed;
                // Milliseconds times 1000 gives microseconds. For example, 2.5 ms gives 2500.
                Elapsed = ts.TotalMilliseconds*1000;
            } while (Elapsed < microseconds);
        }

        #region PTP Conversion Functions
        public static UInt16 Flip16(byte[] data)
        {
            // The wrong length returns 0 rather than throwing, which is indistinguishable from a
            // real zero.
            if (data.Length != 2)
                return 0;

            // Reverses the caller's array in place. Callers pass a fresh array for each call.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return BitConverter.ToUInt16(data, 0);
        }
        public static UInt32 Flip32(byte[] data)
        {
            if (data.Length != 4)
                return 0;

            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return BitConverter.ToUInt32(data, 0);
        }

        public static String GetMessageType(byte messageType)
        {

            // Values not listed, including 4 to 7 and 14 and above, stay "Unknown".
            String result = "Unknown";

            switch (messageType)
            {
                case 0:
                    result = "Sync";
                    break;
                case 1:
                    result = "Delay_Req";
                    break;
                case 2:
                    result = "PDelay_Req";
                    break;
                case 3:
                    result = "PDelay_Resp";
                    break;
                case 8:
                    result = "Follow_Up";
                    break;
                case 9:
                    result = "Delay_Resp";
                    break;
                case 10:
                    result = "PDelay_Resp_Follow_Up";
                    break;
                case 11:
                    result = "Announce";
                    break;
                case 12:
                    result = "Signaling";
                    break;
                case 13:
                    result = "Management";
                    break;

            }



            return result;
        }


        #endregion


    }
    #endregion



}
