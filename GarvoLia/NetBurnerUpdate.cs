/*
 * Runs a firmware update of a device over UDP. CoreUpdateAction builds an engine and calls
 * DoUpdate, which loads the S-record file into an S19Blob, picks a random record number, starts a
 * BackgroundWorker listening on the update port, and sends the first START record. Each datagram,
 * and each 250 ms receive timeout, is handed through ReportProgress to
 * WorkerUDPlistener_ProgressChanged. That handler either resends on timeout or passes the parsed
 * record to ProcessPacket, which advances m_eState and calls SendPacket for the next record. The
 * state moves Starting, optionally NeedPassword, SendingData, then Programming or RebootWait, and
 * ends in Complete, AuthFailed or TimedOut; then the worker is cancelled, reads m_eState for its
 * result and reports it through IUpdateNotify.UpdateComplete.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace GarvoLia
{
    public class NetBurnerUpdate
    {
        public static int VERIFY_FROM_PC_TO_NDK = 0x4255524E; // "BURN"
        public static int VERIFY_FROM_NDK_TO_PC = 0x4E455442; // "NETB"
        public static int UDP_NETBURNERID_PORT = 20034;
        public static int NBAUTO_UPDATE = 65;
        public static int UPDATE_ACTION_START = 1;
        public static int UPDATE_ACTION_DATA = 2;
        public static int UPDATE_ACTION_EXECUTE = 3;
        public static int UPDATE_ACTION_REBOOT = 4;
        public static int FIRSTDEF_TIMEOUT = 100;
        public static int MAX_RETRY = 9;
        public static int MAX_DATABLOCK = 470;

        #region Shared enums, interfaces, etc...
        /// <summary>
        /// Callbacks to the caller: percent done, errors with an UpdateNotifyCause value, each
        /// state change as the int of Update_State, and the final result.
        /// </summary>
        public interface IUpdateNotify
        {
            void SetPercentDone(int done);

            void NotifyError(String message, int cause);

            bool ShouldAbort();

            void UpdateComplete(object result);
            void ReportState(int state);
        }
        /// <summary>
        /// Values the device puts in the bAction byte of its replies; ProcessPacket reads them
        /// differently depending on the current state.
        /// </summary>
        public const int UPDATE_RESULT_ACK              = 0;   // No problems have been reported
        public const int UPDATE_RESULT_AUTH_NEEDED      = 1;   // Username/password needed to full fill this request
        public const int UPDATE_RESULT_AUTH_FAILED      = 2;   // Username/password failed validation
        public const int UPDATE_RESULT_NOMEM            = 3;   // The module does not have the memory need to complete the update
        public const int UPDATE_RESULT_SHUTDOWN_FAILED  = 4;   // The device would not properly shut down up update process
        public const int UPDATE_RECORD_MISMATCH 	    = 5;   // Update record seq number mismatch
        public const int UPDATE_CSUM_FAILED      	    = 6;   // Checksum failed on update
        public const int UPDATE_OUTOF_SEQUENCE		    = 7;   //  Record is out of order
        public const int UPDATE_RESULT_ERROR            = 8;   // General error value

        #endregion Shared enums, interfaces, etc...

        #region Flow Control
        ~NetBurnerUpdate()
        {
        }

        public enum UpdateNotifyCause
        {
            Cause_NetWorkError = 1,
            Cause_DeviceOutOfMemeory = 2,
            Cause_DeviceWontClose = 3,
            Cause_PlatformMisMatch = 4,
            Cause_PasswordNeeded = 5,
            Cause_PasswordFailed = 6,
            Cause_TimeOut = 7,
            Cause_Aborted = 8,
            Cause_Failed = 9,
            Cause_Badfile = 10,
        };

        public enum Update_State
        {
            Starting,
            NeedPassword,
            AuthFailed,
            SendingData,
            Programming,
            RebootWait,
            Complete,
            TimedOut
        }
        IUpdateNotify m_nbu;
        private Update_State m_eState;
        /// <summary>
        /// Address up to which the device has acknowledged. The next DATA record always starts
        /// here, so a lost record is sent again from the same address.
        /// </summary>
        long m_dwCurrent_acked_addr;
        long m_dwCurrent_sent_addr;
        long m_dwRandomValue;
        /// <summary>
        /// Countdown that drops by 25 on each receive timeout; once it reaches zero or below, the
        /// current record is resent.
        /// </summary>
        long m_nTimeOutCount;
        /// <summary>
        /// Timeout the current record started with, so the time used when an ack arrives is
        /// m_nLastInterval - m_nTimeOutCount.
        /// </summary>
        long m_nLastInterval;
        long m_dwBaseaddress;
        long m_dwRecordLen;
        long m_dwExpectedNextAck;
        /// <summary>
        /// Time used by the last acknowledged data record, in countdown units; CalcTimeOut scales
        /// the next timeout from it.
        /// </summary>
        long m_nLastRTT = 0;
        int m_nOutOfOrder;
        /// <summary>
        /// Consecutive resends without a parsable update record; it is cleared whenever one
        /// arrives.
        /// </summary>
        int m_nRetries;
        private IPAddress m_Device_Address;
        private String m_FileName;
        private bool m_RebootWhenDone;
        private String m_UserName;
        private String m_PassWord;
        private S19Blob m_ConvertedS19;
        private BackgroundWorker m_WorkerUDPlistener;

        /// <summary>
        /// A bad address is reported through NotifyError but does not stop construction.
        /// m_Device_Address then stays null, and DoUpdate returns false. The worker's events are
        /// wired here, but only DoUpdate starts it.
        /// </summary>
        protected NetBurnerUpdate(IUpdateNotify nbu, string Device_Address, string FileName, bool RebootWhenDone, string UserName, string PassWord)
        {
            m_nbu = nbu;
            try
            {
                m_Device_Address = IPAddress.Parse(Device_Address);
            }
            catch
            {
                m_nbu.NotifyError("Bad device address: " + Device_Address, (int)UpdateNotifyCause.Cause_NetWorkError);
            }

            m_FileName = FileName;
            m_RebootWhenDone = RebootWhenDone;
            m_UserName = UserName;
            m_PassWord = PassWord;

            // Initialize the Background capture worker
            m_WorkerUDPlistener = new BackgroundWorker();
            m_WorkerUDPlistener.WorkerReportsProgress = true;
            m_WorkerUDPlistener.WorkerSupportsCancellation = true;
            m_WorkerUDPlistener.DoWork += new DoWorkEventHandler(WorkerUDPlistener_DoWork);
            m_WorkerUDPlistener.ProgressChanged += new ProgressChangedEventHandler(WorkerUDPlistener_ProgressChanged);
            m_WorkerUDPlistener.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUDPlistener_RunWorkerCompleted);
        }
        /// <summary>
        /// Runs on the worker thread. It binds a UDP socket on the update port for any local
        /// address and hands each datagram to ReportProgress, or null for each failed receive.
        /// ReuseAddress is set before Bind so that SendPacket can bind its own socket to the same
        /// port while this one listens.
        /// </summary>
        void WorkerUDPlistener_DoWork(object sender, DoWorkEventArgs e)
        {
            // Listen for UPD packet from Netburner device
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, NB_DeviceDataRecord.UDP_NETBURNERID_PORT);
            UdpClient listener = new UdpClient();
            listener.ExclusiveAddressUse = false;
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                listener.Client.Bind(ep);
            }
            catch
            {
                listener.Close();
                e.Result = false;
                e.Cancel = true;
                return;
            }
            listener.Client.ReceiveTimeout = 250;
            
            // 81 failed receives in a row are reported; the 82nd ends the worker with false, which
            // at 250 ms each is about 20 seconds without traffic.
            int MAX_PACKET_ERROR = 80;
            int Packet_Error_Count = 0;

            while (m_WorkerUDPlistener.CancellationPending == false)
            {
                IPEndPoint _ep = null;
                byte[] data = null;
                try
                {
                    data = listener.Receive(ref _ep);
                    Packet_Error_Count = 0;
                    m_WorkerUDPlistener.ReportProgress(0, data);
                }
                catch
                {
                    if (Packet_Error_Count > MAX_PACKET_ERROR)
                    {
                        listener.Close();
                        e.Result = false;
                        return;
                    }
                    Packet_Error_Count++;
                    m_WorkerUDPlistener.ReportProgress(0, null);   // no record for a receive timeout
                }
            }
            listener.Close();
            // True only when the progress handler reached Complete before cancellation.
            e.Result = (m_eState == Update_State.Complete);
            return;
        }

        void WorkerUDPlistener_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            NB_UpdateDataRecord Rxp;
            if (e.UserState == null)
            {
                // A receive timeout of 250 ms takes 25 ticks of 10 ms off the packet's timeout; once
                // it has run out the packet is sent again, up to MAX_RETRY times.
                m_nTimeOutCount -= 25;
                if ((m_nTimeOutCount > 0) || m_WorkerUDPlistener.CancellationPending)
                {
                    return;
                }
                // m_nRetries is reset only when a valid record arrives. With MAX_RETRY at 9, nine
                // resends happen, and the tenth expiry in a row ends the update as TimedOut.
                if (++m_nRetries > MAX_RETRY)
                {
                    m_nbu.NotifyError("Device does not answer", (int)UpdateNotifyCause.Cause_TimeOut);
                    m_eState = Update_State.TimedOut;
                    m_nbu.ReportState((int)m_eState);
                    m_WorkerUDPlistener.CancelAsync();
                    return;
                }
                SendPacket();
                return;
            }
            // Datagrams that fail parsing, because they are too short or carry another key, are
            // ignored and do not clear the retry count.
            try
            {
                Rxp = new NB_UpdateDataRecord((byte[])e.UserState);
            }
            catch
            {
                // Not an update record, ignore it
                return;
            }
            m_nRetries = 0;

            ProcessPacket(Rxp);
            m_nbu.ReportState((int)m_eState);
           
            // TimedOut can be reached here from a platform mismatch detected in ProcessPacket, not
            // only from the resend limit.
            if ((m_eState == Update_State.Complete) ||
                 (m_eState == Update_State.AuthFailed) ||
                 (m_eState == Update_State.NeedPassword) ||
                 (m_eState == Update_State.TimedOut))
            {
                // next is traffic is done
                m_WorkerUDPlistener.CancelAsync();
            }
        }

        void WorkerUDPlistener_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
          // A cancelled or faulted worker has no result to read
          m_nbu.UpdateComplete((e.Cancelled || (e.Error != null)) ? false : e.Result);
        }

        /// <summary>
        /// Builds the record for the current state and sends it from a new UDP socket bound to the
        /// update port, the same port the listener holds. Each send also restarts m_nTimeOutCount
        /// for the resend logic. Complete and AuthFailed send nothing.
        /// </summary>
        protected void SendPacket()     //From the example code is already big endian for c#.
        {
            NB_UpdateDataRecord Txp = new NB_UpdateDataRecord();
            Txp.Random_Record_Num = m_dwRandomValue;

            switch (m_eState)
            {
                // START carries the image's base address and length and no payload, which SendTo
                // pads with four zero bytes.
                case Update_State.Starting:
                    Txp.bAction = UPDATE_ACTION_START;
                    Txp.dwAddressOfThisRecord = m_dwBaseaddress;
                    Txp.dwThisLen = m_dwRecordLen;
                    Txp.bData = null;
                    m_nTimeOutCount = FIRSTDEF_TIMEOUT;
                    break;

                // Repeats START with a payload of user name and password, each followed by a zero
                // byte. Each char is cast to byte, so only its low eight bits are sent. Example:
                // user "ab" and password "c" give 'a','b',0,'c',0, five bytes.
                case Update_State.NeedPassword:
                    // Set blank data...
                    Txp.bAction = UPDATE_ACTION_START;
                    Txp.dwAddressOfThisRecord = m_dwBaseaddress;
                    Txp.dwThisLen = m_dwRecordLen;
                    if ((m_UserName != null) && (m_PassWord != null))
                    {
                        int totlen = m_UserName.Length + m_PassWord.Length + 2;
                        byte[] trxdata = new byte[totlen];
                        int i;
                        for (i = 0; i < m_UserName.Length; i++)
                        {
                            trxdata[i] = (byte)m_UserName[i];
                        }
                        trxdata[m_UserName.Length] = 0;
                        int nextindex = m_UserName.Length + 1;
                        for (i = 0; i < m_PassWord.Length; i++)
                        {
                            trxdata[i + nextindex] = (byte)m_PassWord[i];
                        }
                        trxdata[(nextindex + m_PassWord.Length)] = 0;
                        Txp.bData = trxdata;
                        m_nTimeOutCount = FIRSTDEF_TIMEOUT;
                        m_nLastInterval = FIRSTDEF_TIMEOUT;
                    }
                    break;

                case Update_State.AuthFailed:
                    return;

                // Always sends from the last acknowledged address. Blocks are MAX_DATABLOCK bytes
                // except the final short one. A full block starting less than MAX_DATABLOCK past
                // the base uses FIRSTDEF_TIMEOUT, and later blocks use CalcTimeOut. Example: base
                // 0x1000, length 1000, acked 0x1000+940: 940+470 exceeds 1000, so the last record
                // carries 60 bytes.
                case Update_State.SendingData:
                    Txp.bAction = UPDATE_ACTION_DATA;
                    Txp.dwAddressOfThisRecord = m_dwCurrent_acked_addr;
                    if ((Txp.dwAddressOfThisRecord + MAX_DATABLOCK) > (m_dwBaseaddress + m_dwRecordLen))
                    {
                        // Can't fill the whole buffer
                        m_nTimeOutCount = CalcTimeOut();
                        m_nLastInterval = m_nTimeOutCount;
                        Txp.dwThisLen = m_dwBaseaddress + m_dwRecordLen - Txp.dwAddressOfThisRecord;
                    }
                    else
                    {
                        Txp.dwThisLen = MAX_DATABLOCK;
                        if ((Txp.dwAddressOfThisRecord + MAX_DATABLOCK) < (m_dwBaseaddress + 2 * MAX_DATABLOCK))
                        {
                            m_nLastInterval = FIRSTDEF_TIMEOUT;
                        }
                        else
                        {
                            m_nLastInterval = CalcTimeOut();
                        }
                        m_nTimeOutCount = m_nLastInterval;
                        m_dwExpectedNextAck = Txp.dwAddressOfThisRecord + Txp.dwThisLen;
                    }
                    // blobaddress is the offset into the image, and only dwThisLen bytes from
                    // there are copied, so the payload ends at or before the image end.
                    long blobaddress = Txp.dwAddressOfThisRecord - m_dwBaseaddress;
                    Txp.bData = new byte[Txp.dwThisLen];
                    Array.Copy(m_ConvertedS19.Blob, (int)blobaddress, Txp.bData, 0, Txp.bData.Length);
                    m_dwCurrent_sent_addr = (m_dwCurrent_acked_addr + Txp.dwThisLen);
                    break;

                // Programming and RebootWait send the image end address with the S19Blob checksum
                // in the length field. They differ only in the action code, EXECUTE or REBOOT,
                // chosen in ProcessPacket from RebootWhenDone.
                case Update_State.Programming:
                    Txp.bAction = UPDATE_ACTION_EXECUTE;
                    Txp.dwAddressOfThisRecord = m_dwBaseaddress + m_dwRecordLen;
                    Txp.dwThisLen = m_ConvertedS19.GetCsum();
                    m_nTimeOutCount = FIRSTDEF_TIMEOUT;
                    break;

                case Update_State.RebootWait:
                    Txp.bAction = UPDATE_ACTION_REBOOT;
                    Txp.dwAddressOfThisRecord = m_dwBaseaddress + m_dwRecordLen;
                    Txp.dwThisLen = m_ConvertedS19.GetCsum();
                    m_nTimeOutCount = FIRSTDEF_TIMEOUT;
                    break;

                case Update_State.Complete:
                    return;
            }
            // Key, packet type and record number are set here for every state that sends.
            try
            {
                Txp.bNetBurnerPktType = NBAUTO_UPDATE;
                Txp.dwIdKey = VERIFY_FROM_PC_TO_NDK;
                Txp.Random_Record_Num = m_dwRandomValue;

                IPEndPoint endpoint_rx = new IPEndPoint(IPAddress.Any, NB_DeviceDataRecord.UDP_NETBURNERID_PORT);
                using (UdpClient udpClientTx = new UdpClient())
                {
                    udpClientTx.ExclusiveAddressUse = false;
                    udpClientTx.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpClientTx.Client.Bind(endpoint_rx);
                    Txp.SendTo(udpClientTx, m_Device_Address);
                    udpClientTx.Close();
                }
            }
            catch (Exception ex)
            {
                m_nbu.NotifyError("Send failed: " + ex.Message, (int)UpdateNotifyCause.Cause_NetWorkError);
            }
        }

        /// <summary>
        /// Handles one parsed reply. A reply with another record number is reported and dropped.
        /// Otherwise the device's answer is matched against the current state to move m_eState and,
        /// where the exchange goes on, to send the next record through SendPacket.
        /// </summary>
        protected void ProcessPacket(NB_UpdateDataRecord Rxp)
        {
            if (Rxp.Random_Record_Num != m_dwRandomValue)
            {
                m_nbu.NotifyError("Record Identifier does not match", (int)UpdateNotifyCause.Cause_NetWorkError);
                return;
            }
            if (Rxp.bAction == UPDATE_RECORD_MISMATCH)
            {
                m_nbu.NotifyError("Returned Update REcord Mismatch", (int)UpdateNotifyCause.Cause_NetWorkError);
                return;
            }
            switch (m_eState)
            {
                case Update_State.Starting:
                case Update_State.NeedPassword:
                    // The device is starting an update process

                    switch (Rxp.bAction)
                    {
                        // The ACK payload may carry a platform name from byte 4 up to a zero byte
                        // or the payload end. It is compared with the S0 value of the S-record
                        // file, and a difference stops the update.
                        case UPDATE_RESULT_ACK:
                            m_eState = Update_State.SendingData;
                            // Now check for platform mismatch
                            if ((Rxp.bData != null) && (Rxp.bData.Length > 5))
                            {
                                int len;
                                // len stops at the first zero at or after index 4, or at the
                                // payload end. For payload x,x,x,x,'A','B',0 it stops at 6, giving
                                // the two-character name "AB".
                                for (len = 4; ((len < Rxp.bData.Length) && (Rxp.bData[len] != 0)); len++)
                                {
                                }
                                string remoteplat = Encoding.UTF8.GetString(Rxp.bData, 4, (len - 4));
                                if ((remoteplat != null) && (m_ConvertedS19.getS0Value() != null))
                                {
                                    if (remoteplat.Equals(m_ConvertedS19.getS0Value()) == false)
                                    {
                                        m_nbu.NotifyError("Platform Mismatch Device =" + remoteplat + " S19 =" + m_ConvertedS19.getS0Value(), (int)UpdateNotifyCause.Cause_PlatformMisMatch);
                                        m_eState = Update_State.TimedOut;
                                        return;
                                    }
                                }
                            }
                            SendPacket();
                            return;

                        // If both credentials are set, START is resent with them; otherwise the
                        // update stops as AuthFailed.
                        case UPDATE_RESULT_AUTH_NEEDED:
                            m_eState = Update_State.NeedPassword;
                            if ((m_UserName == null) || (m_PassWord == null))
                            {
                                // Back out we don't have them...
                                m_nbu.NotifyError("Device needs UserName Password", (int)UpdateNotifyCause.Cause_PasswordNeeded);
                                m_eState = Update_State.AuthFailed;
                                return;
                            }
                            m_eState = Update_State.NeedPassword;
                            SendPacket();
                            return;
                        case UPDATE_RESULT_AUTH_FAILED:
                            m_nbu.NotifyError("Username Password Failed", (int)UpdateNotifyCause.Cause_PasswordFailed);
                            m_eState = Update_State.AuthFailed;
                            return;
                        // Out of memory and refused shutdown also use AuthFailed as their terminal
                        // failure state.
                        case UPDATE_RESULT_NOMEM:
                            m_nbu.NotifyError("Device is out of Memory", (int)UpdateNotifyCause.Cause_DeviceOutOfMemeory);
                            m_eState = Update_State.AuthFailed;
                            return;
                        case UPDATE_RESULT_SHUTDOWN_FAILED:
                            m_nbu.NotifyError("Device refused to shutdown", (int)UpdateNotifyCause.Cause_DeviceWontClose);
                            m_eState = Update_State.AuthFailed;
                            return;
                        default:
                            return;
                    }

                case Update_State.SendingData:
                    // Acks count only for addresses from the base through the image end inclusive;
                    // the end address means every byte has arrived.
                    if ((Rxp.dwAddressOfThisRecord < m_dwBaseaddress) ||
                        (Rxp.dwAddressOfThisRecord > (m_dwBaseaddress + m_dwRecordLen)))
                    {
                        // Address is outside the image being sent
                        return;
                    }
                    switch (Rxp.bAction)
                    {
                        case UPDATE_RESULT_ACK:
                            m_dwCurrent_acked_addr = Rxp.dwAddressOfThisRecord;
                            if (m_dwCurrent_acked_addr >= (m_dwBaseaddress + m_dwRecordLen))
                            {
                                // We're done...
                                if (m_RebootWhenDone == true)
                                {
                                    m_eState = Update_State.RebootWait;
                                }
                                else
                                {
                                    m_eState = Update_State.Programming;
                                }
                                m_nbu.SetPercentDone(100);
                            }
                            else
                            {
                                // Percent comes from acknowledged bytes. Example: base 0x1000,
                                // length 1000, acked 0x1000+470 gives 100*470/1000 = 47.
                                long per_done = (100 * (m_dwCurrent_acked_addr - m_dwBaseaddress)) / m_dwRecordLen;

                                m_nbu.SetPercentDone((int)per_done);
                                // Example: a record started with an interval of 100 and acked
                                // after one receive timeout (count 75) gives an RTT of 25.
                                m_nLastRTT = m_nLastInterval - m_nTimeOutCount;
                            }
                            SendPacket();
                            return;

                        // The acked address moves to whatever the device reports, so the next
                        // record restarts there, possibly before data already sent.
                        case UPDATE_OUTOF_SEQUENCE:
                            // Sent out of order
                            m_dwCurrent_acked_addr = Rxp.dwAddressOfThisRecord;
                            m_nOutOfOrder++;
                            SendPacket();
                            return;

                        default:
                            return;

                    }

                case Update_State.Programming:
                case Update_State.RebootWait:
                    switch (Rxp.bAction)
                    {
                        // Any ACK in these states completes the update, and a checksum failure
                        // ends it as AuthFailed.
                        case UPDATE_RESULT_ACK:
                            m_eState = Update_State.Complete;
                            return;

                        case UPDATE_CSUM_FAILED:
                            m_nbu.NotifyError("Download check sum failed", (int)UpdateNotifyCause.Cause_Failed);
                            m_eState = Update_State.AuthFailed;
                            return;

                        default:
                            return;
                    }

                case Update_State.Complete:
                    return;

                case Update_State.AuthFailed:
                    return;
            }
        }

        /// <summary>
        /// Returns four times the last measured RTT, or 4 when none was measured. With 25 taken off
        /// per receive timeout, 4 runs out at the first timeout, so the record is resent about 250
        /// ms later. An RTT of 25 gives 100.
        /// </summary>
        private long CalcTimeOut()
        {
            if (m_nLastRTT <= 0)
            {
                return 4;
            }
            return (4 * m_nLastRTT);
        }

        /// <summary>
        /// Sets up a run and starts it. The return value only tells whether the run began; the
        /// outcome arrives later through IUpdateNotify.UpdateComplete. It returns false for a bad
        /// address or a file that cannot be loaded. The listener is started before the first START
        /// record is sent.
        /// </summary>
        protected bool DoUpdate()
        {
            if (m_Device_Address == null)
            {
                return false;
            }
            m_ConvertedS19 = S19Blob.S19FromFile(m_FileName);
            if (m_ConvertedS19 == null)
            {
                m_nbu.NotifyError("Failed to open and convert File:" + m_FileName, (int)UpdateNotifyCause.Cause_Badfile);
                return false;
            }
            m_dwBaseaddress = m_ConvertedS19.BlobStartAddress;
            m_dwRecordLen = m_ConvertedS19.Blob.Length;

            m_eState = Update_State.Starting;
            m_dwCurrent_acked_addr = m_dwBaseaddress;
            m_dwCurrent_sent_addr = m_dwBaseaddress;
            // Random.Next returns a non-negative value below 2^31, so the mask leaves it
            // unchanged. The value tags every record, and replies with any other value are
            // rejected.
            m_dwRandomValue = new Random().Next();
            m_dwRandomValue &= 0xFFFFFFFFL;
            m_nOutOfOrder = 0;
            m_nRetries = 0;
            m_nLastInterval = 0;
            m_dwExpectedNextAck = 0;

            try
            {
                m_nbu.SetPercentDone(0);
                m_WorkerUDPlistener.RunWorkerAsync();
                SendPacket();
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("General exception " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The engine keeps running through the worker's event handlers after this method returns.
        /// </summary>
        public static bool CoreUpdateAction(IUpdateNotify nbu, string Device_Address, string FileName, bool RebootWhenDone, string UserName, string PassWord)
        {
            NetBurnerUpdate UpdateEngine = new NetBurnerUpdate(nbu, Device_Address, FileName, RebootWhenDone, UserName, PassWord);
            return UpdateEngine.DoUpdate();
        }
        #endregion Flow Control
    }
}
