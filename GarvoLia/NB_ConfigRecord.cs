/*
 * Holds a device's binary configuration record as plain fields. The width comments add up to
 * m_ConfigRecordBytes, 148. The class parses nothing itself; NB_DeviceDataRecord fills it field by
 * field from a received buffer.
 */
using System;

namespace GarvoLia
{
    public class NB_ConfigRecord
    {
        public const int m_ConfigRecordBytes =			 148;		//sizeof(NB_ConfigRecord);

	    public UInt32 m_Len;				    /* 4 */

        /// <summary>
        /// Each array is allocated at its record width because the parser copies exactly Length
        /// bytes into it.
        /// </summary>
        public byte[] ip_Addr =     new byte[4];				/* 4 */
        public byte[] ip_Mask =     new byte[4];				/* 4 */
        public byte[] ip_GateWay =  new byte[4];				/* 4 */
        public byte[] ip_TftpServer =   new byte[4];				/* 4 */
        public UInt32 baud_rate;				/* 4 */
        public byte wait_seconds;				/* 1 */
        public byte bBoot_To_Application;		/* 1 */
        public byte bException_Action;			/* 1 */
        public byte[] m_FileName =  new byte[ 80 ];				/* 80 */
        public byte[] mac_address = new byte[6];				/* 6 */
        public byte ser_port;					/* 1 */
        public byte[] ip_DNS =      new byte[4];				/* 4 */
        public byte[] core_mac_address = new byte[6];			/* 6 */
        public byte typeof_if;					/* 1 */
        public byte direct_tx;					/* 1 */
        public byte[] m_dwIP_used =  new byte[4];				/* 4 */
        public UInt32 m_dwMASK_used;			/* 4 */
        public UInt32 m_dwGate_used;			/* 4 */
        public UInt32 m_dwDNS_used;			    /* 4 */
        public byte[] m_bUnused =    new byte[3];				/* 3 */
        public byte m_q_boot;					/* 1 */
        public UInt16 checksum;					/* 2 */


        public NB_ConfigRecord()
        {
            // m_Len starts at 0 until a buffer is decoded.
            m_Len = new UInt32();
        }
    };

}
