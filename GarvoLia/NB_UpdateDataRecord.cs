/*
 * Models one record of the device's UDP update protocol and converts it to and from its wire form.
 * The header is 20 bytes: a 4-byte id key, four single bytes (packet type, action, two extras),
 * then three 4-byte fields for record number, address and length, all big-endian. Any bytes after
 * the header are the payload. The parsing constructor rejects packets that are too short or whose
 * key differs from VERIFY_FROM_PC_TO_NDK. SendTo writes the fields in the same layout and sends
 * them.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace GarvoLia
{
    public class NB_UpdateDataRecord
    {
        public static int VERIFY_FROM_PC_TO_NDK = 0x4255524E; // "BURN"
        public static int UpdateDataRecordHeaderLength = 20; // five longs

        /// <summary>
        /// The four-byte fields are held in long so that unsigned 32-bit values up to 0xFFFFFFFF
        /// stay positive.
        /// </summary>
        public long dwIdKey;
        public int bNetBurnerPktType;
        public int bAction;
        public int bExtra1;
        public int bExtra2;
        public long Random_Record_Num;
        public long dwAddressOfThisRecord;
        public long dwThisLen;
        public byte[] bData;

        public NB_UpdateDataRecord()
        {
            dwIdKey = 0;
            bNetBurnerPktType = 0;
            bAction = 0;
            bExtra1 = 0;
            bExtra2 = 0;
            Random_Record_Num = 0;
            dwAddressOfThisRecord = 0;
            dwThisLen = 0;
            bData = null;
        }

        /// <summary>
        /// Parses a received datagram and throws for fewer than 20 bytes or a wrong id key.
        /// Everything past byte 20 is copied into bData, so a 20-byte packet gives an empty,
        /// non-null payload. The key is checked only after all fields are filled, but the object is
        /// never returned when it fails.
        /// </summary>
        public NB_UpdateDataRecord(byte[] raw_packet)
        {
            if (raw_packet.Length < UpdateDataRecordHeaderLength)
                throw (new Exception("BadNBPacketException"));

            dwIdKey = 0;
            bNetBurnerPktType = 0;
            bAction = 0;
            bExtra1 = 0;
            bExtra2 = 0;
            Random_Record_Num = 0;
            dwAddressOfThisRecord = 0;
            dwThisLen = 0;
            bData = new byte[raw_packet.Length - UpdateDataRecordHeaderLength];

            dwIdKey = ExtractDWord(raw_packet, 0);
            bNetBurnerPktType = ExtractByte(raw_packet, 4);
            bAction = ExtractByte(raw_packet, 5);
            bExtra1 = ExtractByte(raw_packet, 6);
            bExtra2 = ExtractByte(raw_packet, 7);
            Random_Record_Num = ExtractDWord(raw_packet, 8);
            dwAddressOfThisRecord = ExtractDWord(raw_packet, 12);
            dwThisLen = ExtractDWord(raw_packet, 16);
            Array.Copy(raw_packet, UpdateDataRecordHeaderLength, bData, 0, bData.Length);

            if (dwIdKey != VERIFY_FROM_PC_TO_NDK)
            {
                throw (new Exception("BadNBPacketException"));
            }
        }

        private int ExtractByte(byte[] buf, int offset)
        {
            int i;

            i = buf[offset];
            if (i < 0)
            {
                i = i + 256;
            }
            return i;
        }

        /// <summary>
        /// Reads four bytes as a big-endian unsigned value. offset++ is evaluated left to right, so
        /// the bytes are taken in order. Example: 0x00 0x00 0x01 0xD6 gives
        /// ((0*256+0)*256+1)*256+214 = 470.
        /// </summary>
        private long ExtractDWord(byte[] buf, int offset)
        {
            return ((((((long)ExtractByte(buf, offset++) << 8) + ExtractByte(buf, offset++)) << 8) +
                     ExtractByte(buf, offset++)) << 8) +
                     ExtractByte(buf, offset++);
        }

        /// <summary>
        /// Stores the low eight bits of i. Values from 128 to 255 are moved into the signed range
        /// first, and the byte cast maps them back to the same bit pattern. Example: 200 becomes
        /// -56 and is stored as 0xC8.
        /// </summary>
        private static void StuffOneByte(byte[] buf, int i, int offset)
        {
            i = i & 255;
            if (i >= 128)
            {
                i = i - 256;
            }
            buf[offset] = (byte)i;
        }

        /// <summary>
        /// Writes the low 32 bits of l most significant byte first, the reverse of ExtractDWord.
        /// </summary>
        private static void StuffDWData(byte[] buf, long l, int offset)
        {
            l = l & 0xFFFFFFFF;
            StuffOneByte(buf, (int)((l & 0xFF000000) >> 24), offset++);
            StuffOneByte(buf, (int)((l & 0xFF0000) >> 16), offset++);
            StuffOneByte(buf, (int)((l & 0xFF00) >> 8), offset++);
            StuffOneByte(buf, (int)(l & 0xFF), offset++);
        }

        private static void StuffBytes(byte[] buf, byte[] data, int offset)
        {
            if (data != null)
            {
                Array.Copy(data, 0, buf, offset, data.Length);
            }
        }

        /// <summary>
        /// Builds the datagram from the current fields and sends it to addr on
        /// NB_DeviceDataRecord.UDP_NETBURNERID_PORT. With no payload, four zero bytes are appended,
        /// so the shortest record sent is 24 bytes.
        /// </summary>
        public void SendTo(UdpClient udpClientTx, IPAddress addr)
        {
            int sendlen = UpdateDataRecordHeaderLength;

            if (bData != null)
            {
                sendlen += bData.Length;
            }
            else
            {
                sendlen += 4;
            }
            byte[] raw_data = new byte[sendlen];

            StuffDWData(raw_data, dwIdKey, 0);
            StuffOneByte(raw_data, bNetBurnerPktType, 4);
            StuffOneByte(raw_data, bAction, 5);
            StuffOneByte(raw_data, bExtra1, 6);
            StuffOneByte(raw_data, bExtra2, 7);
            StuffDWData(raw_data, Random_Record_Num, 8);
            StuffDWData(raw_data, dwAddressOfThisRecord, 12);
            StuffDWData(raw_data, dwThisLen, 16);

            if (bData != null)
            {
                StuffBytes(raw_data, bData, UpdateDataRecordHeaderLength);
            }
            else
            {
                StuffOneByte(raw_data, 0, 20);
                StuffOneByte(raw_data, 0, 21);
                StuffOneByte(raw_data, 0, 22);
                StuffOneByte(raw_data, 0, 23);
            }
            udpClientTx.Send(raw_data, raw_data.Length, new IPEndPoint(addr, NB_DeviceDataRecord.UDP_NETBURNERID_PORT));
        }
    }
}
