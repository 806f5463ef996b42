using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;

namespace GarvoLia
{
    /// <summary>
    /// Most commands write the parameter to register 8002 first and the command code to 8001 last,
    /// so the parameter is already in place when the code arrives.
    /// </summary>
    public class Commands_Modbus
    {

        public static void Reboot(Socket s)
        {
            int cmd = 0x0456;
            Modbus.WriteRegister(s, 8001, cmd, true);
        }

        public static bool RestartDevice(string ipaddr, int timeout)
        {
            bool ret = false;
            Socket s = null;
            try
            {
                if (!EthernetTransportLayer.ConnectTcp(out s, ipaddr, Modbus.Port, timeout)) return false;
                Reboot(s);
                // The reboot was sent, even if closing the dropped link below fails
                ret = true;
                // remote connection will be over after the reboot
                Thread.Sleep(500);
                s.Shutdown(SocketShutdown.Both);
                s.Close();
            }
            catch
            {
                if (s.Connected)
                {
                    s.Shutdown(SocketShutdown.Both);
                }
                s.Close();
            }
            return ret;
        }

        public static void CalibrateRate(Socket s, int param)
        {
            int cmd = 0x019B;
            Modbus.WriteRegister(s, 8002, param);
            Modbus.WriteRegister(s, 8001, cmd);
        }
        public static void ClearEvents(Socket s, int param)
        {
            int cmd = 0x1072;
            Modbus.WriteRegister(s, 8002, param);
            Modbus.WriteRegister(s, 8001, cmd);
        }
        public static bool AutoTestMode(out Socket _Socket, string ipaddr, int _port, int _timeout)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            int param = 24;   // 7 = SFP1,   24 = both SFPs, P1 & P2
            int cmd = 0x55AA;
            Modbus.WriteRegister(_Socket, 8002, param);
            Modbus.WriteRegister(_Socket, 8001, cmd);
            _Socket.Close();
            return true;
        }

        public static bool ResetAllInputCounters(out Socket _Socket, string ipaddr, int _port, int _timeout)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            int param = 9999;
            int cmd = 0x0D25;  // reset input counters
            Modbus.WriteRegister(_Socket, 8002, param);
            Modbus.WriteRegister(_Socket, 8001, cmd);
            _Socket.Close();
            return true;
        }
        public static bool ResetAllOutputCounters(out Socket _Socket, string ipaddr, int _port, int _timeout)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            int param = 9999;
            int cmd = 0x0D21;  // reset output counters
            Modbus.WriteRegister(_Socket, 8002, param);
            Modbus.WriteRegister(_Socket, 8001, cmd);
            _Socket.Close();
            return true;
        }

        public static void ResetPTPcounters(Socket s, int Param)
        {
            int cmd = 0x1e61;  
            Modbus.WriteRegister(s, 8002, Param);
            Modbus.WriteRegister(s, 8001, cmd);
        }
        public static void ResetPTPdelays(Socket s)
        {
            int cmd = 0x1e62;  
            Modbus.WriteRegister(s, 8001, cmd);
        }
        public static void ResetPTPclocksteps(Socket s)
        {
            int cmd = 0x1e63;  
            Modbus.WriteRegister(s, 8001, cmd);
        }
        public static void ResetUDPCounters(Socket s)
        {
            int cmd = 0x1e64;   
            Modbus.WriteRegister(s, 8001, cmd);
        }

        //  Read Dropped Receive Packet Count
        public static void GetDroppedRx()
        {
        }

        public static ArrayList GetPtpConfigurationSettings(out Socket _Socket, string ipaddr, int _port, int _timeout)
        {
            ArrayList list = new ArrayList();
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return null;
            if (_Socket == null) return null;
            // Reads 13 consecutive registers, 4221 through 4233. List index 0 matches register
            // 4221.
            for (int i = 80 + 4141; i <= 80 + 4153; i++)
            {
                ushort val = Modbus.ReadRegisterUInt16(_Socket, i);
                int index = list.Add(val);
                // Entries 9, 11 and 12 are stored as short, entries 5, 6 and 8 are replaced by
                // strings, and the rest stay ushort. Callers must expect mixed types by position.
                if (i == (80 + 4150) ||
                    i == (80 + 4152) ||
                    i == (80 + 4153))
                    list[index] = (short)val;   // cast to signed if found above

                if (i == (80 + 4146))
                    list[index] = PTPv2_Strings.GetCommunicationsModel(val);
                if (i == (80 + 4147))
                    list[index] = PTPv2_Strings.GetNetworkTransportProtocol(val);
                if (i == (80 + 4149))
                    list[index] = PTPv2_Strings.GetDelayMechanism(val);
            }
            _Socket.Close();
            return list;
        }

        /// <summary>
        /// Returns without touching the ref values when the connection fails.
        /// </summary>
        public static void GetPtpConfigurationStatus(out Socket _Socket, string ipaddr, int _port, int _timeout,
            ref string PTP_communications_model,
            ref string PTP_network_transport_protocol,
            ref string PTP_operating_mode,
            ref string PTP_path_delay_mechanism)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return;
            if (_Socket == null) return;
            ushort val1 = Modbus.ReadRegisterUInt16(_Socket, 80 + 156);
            ushort val2 = Modbus.ReadRegisterUInt16(_Socket, 80 + 157);
            ushort val3 = Modbus.ReadRegisterUInt16(_Socket, 80 + 158);
            ushort val4 = Modbus.ReadRegisterUInt16(_Socket, 80 + 159);

            PTP_communications_model = PTPv2_Strings.GetCommunicationsModel(val1);
            PTP_operating_mode = val3.ToString();
            PTP_network_transport_protocol = PTPv2_Strings.GetNetworkTransportProtocol(val2);
            PTP_path_delay_mechanism = PTPv2_Strings.GetDelayMechanism(val4);
            _Socket.Close();
        }

        public static bool GetPtpIntervalsStatus(out Socket _Socket, string ipaddr, int _port, int _timeout,
            ref short PTP_log_announce_interval,
            ref ushort PTP_announce_receipt_timeout,
            ref short PTP_log_sync_interval,
            ref short PTP_log_delay_request_interval)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            if (_Socket == null) return false;
            // Log intervals are signed, so the raw word is reinterpreted; 0xFFFF becomes -1.
            PTP_log_announce_interval = (short)Modbus.ReadRegisterUInt16(_Socket, 80 + 160);
            PTP_announce_receipt_timeout = Modbus.ReadRegisterUInt16(_Socket, 80 + 161);
            PTP_log_sync_interval = (short)Modbus.ReadRegisterUInt16(_Socket, 80 + 162);
            PTP_log_delay_request_interval = (short)Modbus.ReadRegisterUInt16(_Socket, 80 + 163);
            _Socket.Close();
            return true;
        }

        public static bool GetPtpStats(out Socket _Socket, string ipaddr, int _port, int _timeout,
            out string Domain,
            out string PortState,
            out string ClockClass,
            out string ClockAccuracy,
            out string TimeSource,
            out int PortConfig)
        {
            // Defaults are set first so every out value is assigned even when the connection
            // fails.
            Domain = "";
            PortState = PTPv2_Strings.GetPortState(0);
            ClockClass = PTPv2_Strings.GetPortState(0);
            ClockAccuracy = PTPv2_Strings.GetPortState(0);
            TimeSource = PTPv2_Strings.GetPortState(0);
            PortConfig = 0;

            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            if (_Socket == null) return false;

            // read the register data 
            ushort val0 = Modbus.ReadRegisterUInt16(_Socket, 80 + 4145);
            ushort val1 = Modbus.ReadRegisterUInt16(_Socket, 80 + 149);
            ushort val2 = Modbus.ReadRegisterUInt16(_Socket, 80 + 150);
            ushort val3 = Modbus.ReadRegisterUInt16(_Socket, 80 + 151);
            ushort val4 = Modbus.ReadRegisterUInt16(_Socket, 80 + 152);
            ushort val5 = Modbus.ReadRegisterUInt16(_Socket, 80 + 4121);
            ushort val6 = Modbus.ReadRegisterUInt16(_Socket, 80 + 4122);
            ushort val7 = Modbus.ReadRegisterUInt16(_Socket, 80 + 4140);

            // format and check  port configure (one or two stepping)  
            Domain = val0.ToString();
            PortState = PTPv2_Strings.GetPortState(val1);
            ClockClass = PTPv2_Strings.GetClockClass(val2);
            ClockAccuracy = PTPv2_Strings.GetClockAccuracy(val3);
            TimeSource = PTPv2_Strings.GetTimeSource(val4);

            // One-step takes precedence over two-step. PortConfig stays 0 when neither pattern
            // matches.
            if (val5 == 7)
                PortConfig = 1;   // one-step
            else if (val6 == 1 && val7 == 7)
                PortConfig = 2;   // two-step
            _Socket.Close();
            return true;
        }

        /// <summary>
        /// The list order is fixed and callers index by position: 6 uint, 3 int, 1 ushort, 24 rate
        /// values, the class-change counter, 3 uint, 2 ushort, 1 uint, then rx and tx, for 43
        /// entries in all.
        /// </summary>
        public static ArrayList GetPtpDiagnostics(out Socket _Socket, string ipaddr, int _port, int _timeout,
            out string timestamp)
        {
            ArrayList list = new ArrayList();
            timestamp = "";

            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return null;
            if (_Socket == null) return null;
            ushort valu16;

            for (int i = 0; i < 6; i++)
            {
                // Each 32-bit value comes from two adjacent registers, so the address steps by 2.
                uint valu32 = Modbus.ReadRegisterUInt32(_Socket, 9201 + (i * 2), 9202 + (i * 2));
                list.Add(valu32);
            }
            for (int i = 0; i < 3; i++)
            {
                int vals32 = Modbus.ReadRegisterInt32(_Socket, 9213 + (i * 2), 9214 + (i * 2));
                list.Add(vals32);
            }

            valu16 = Modbus.ReadRegisterUInt16(_Socket, 9219);
            list.Add(valu16);

            // 2s Complement data 
            // Convert to a signed value between -32,000 to +32,000
            // Represents PPT Change in Frequency for last 24 Hours
            foreach (double v in GetPHYRateHistory24Hours(_Socket))
                list.Add(v);

            // PTP CLASS CHANGE COUNTER
            valu16 = Modbus.ReadRegisterUInt16(_Socket, 9268);
            list.Add(valu16);

            for (int i = 0; i < 3; i++)
            {
                uint valu32 = Modbus.ReadRegisterUInt32(_Socket, 9269 + (i * 2), 9270 + (i * 2));
                list.Add(valu32);
            }

            valu16 = Modbus.ReadRegisterUInt16(_Socket, 9275);
            list.Add(valu16);

            valu16 = Modbus.ReadRegisterUInt16(_Socket, 9048);
            list.Add(valu16);


            for (int i = 0; i < 1; i++)
            {
                uint valu32 = Modbus.ReadRegisterUInt32(_Socket, 9276 + (i * 2), 9277 + (i * 2));
                list.Add(valu32);
            }

            ushort rxVal = Modbus.ReadRegisterUInt16(_Socket, 9278);
            ushort txVal = Modbus.ReadRegisterUInt16(_Socket, 9279);
            list.Add(rxVal);
            list.Add(txVal);

            timestamp = GetCommandIFaceTimestamp(_Socket);

            _Socket.Close();
            return list;
        }

        public static bool GetDeviceDiagnostics(out Socket _Socket, int _port, int _timeout, string ipaddr,
            ref ushort model, ref string catalog, ref string dom, ref string SN, ref string HW,
            ref string FW, ref string diagself, ref string sdtotal, ref string sdfree, ref string ptpkey,
            ref ushort timesource, ref ushort timequal, ref ushort timesource_setting, 
            ref ushort ptpPortState)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            if (_Socket == null) return false;
            model = Modbus.ReadRegisterUInt16(_Socket, 9001);
            catalog = GetCatalogValue(Modbus.ReadRegisterUInt16(_Socket, 9002));
            uint domain_serial = Modbus.ReadRegisterUInt32(_Socket, 9007, 9008);
            // Low 16 bits, a dash, then the high 16 bits as two digits. For example, 0x00050102
            // gives "258-05".
            dom = string.Format("{0}", (domain_serial & 0x0000FFFF)) +"-"+ (domain_serial >> 16).ToString("00");
            SN = Modbus.ReadRegisterUInt32(_Socket, 9024, 9025).ToString();
            ushort valu16 = Modbus.ReadRegisterUInt16(_Socket, 9003);
            HW = string.Format("{0:X2}", valu16);

            // The register holds the version times 100, so 213 gives 2.13.
            double valDouble = (double)Modbus.ReadRegisterUInt16(_Socket, 9006) / 100.0;
            ushort FWbuild = Modbus.ReadRegisterUInt16(_Socket, 9050);
            FW = string.Format("{0:0.00} Build {1}", valDouble, FWbuild);

            // The register pair is passed high address first, unlike the other 32-bit reads here.
            uint valu32 = Modbus.ReadRegisterUInt32(_Socket, 9052, 9051);
            diagself = "OK";
            if (valu32 > 0)
                diagself = string.Format("0x{0:X8}", valu32);

            // Values are sector counts when register 9061 is nonzero. For example, 1000 sectors at
            // 512 bytes shows "512,000". When the sector size is 0, the raw counts are shown.
            double totalDisk = Modbus.ReadRegisterUInt32(_Socket, 9062, 9063);
            double freeDisk = Modbus.ReadRegisterUInt32(_Socket, 9064, 9065);
            ushort sectorSize = Modbus.ReadRegisterUInt16(_Socket, 9061);
            if (sectorSize > 0)
            {
                totalDisk *= sectorSize;
                freeDisk *= sectorSize;
            }
            sdtotal = totalDisk.ToString("N0");
            sdfree = freeDisk.ToString("N0");


            timesource = Modbus.ReadRegisterUInt16(_Socket, 201);
            timequal = Modbus.ReadRegisterUInt16(_Socket, 222);
            timesource_setting = Modbus.ReadRegisterUInt16(_Socket, 4201);
            ptpPortState = Modbus.ReadRegisterUInt16(_Socket, 229);
            ushort val = Modbus.ReadRegisterUInt16(_Socket, 233);  // Key Status

            // The socket is closed before the license check because the older path opens its own
            // connection on port 8080.
            _Socket.Close();

            ptpkey = "Pass";
            // CyTime proprietary application
            if (model == 888)
                return true;

            // Key license validation
            if ((valDouble == 2.13 && FWbuild >= 2) ||
                 valDouble > 2.13)
            {
                switch (val)
                {
                    case 0: ptpkey = "No License Key"; break;
                    case 1: ptpkey = "Pass"; break;
                    case 2: ptpkey = "Fail"; break;
                    case 3: ptpkey = "Hardware Not Supported"; break;
                    case 4: ptpkey = "Demo"; break;
                    default: ptpkey = "Hardware Not Supported"; break;
                }
            }
            else   // use ASCII command (XX) to only verify kit version 2.13.3 or older
            {
                // ASCII command returns:  None, N-A, NA, Valid
                ptpkey = Commands_AdobeFlash.GetPtpValid(ipaddr);
                // The reply may be padded with NUL characters, which would defeat the equality and
                // Contains checks.
                ptpkey = ptpkey.TrimEnd((char)0);
                if (ptpkey == "" || ptpkey.Contains("N-A"))        // nothing returned
                    ptpkey = "Hardware Not Supported";
                else if (ptpkey.Contains("None"))  // Key is "none"
                    ptpkey = "No License Key";
            }

            return true;
        }

        public static bool GetDeviceStatus(int _port, int _timeout, string ipaddr,
            ref ushort model, ref string catalog, ref string dom, ref string SN, ref string HW,
            ref double FW, ref ushort FWbuild, ref string sdtotal, ref string sdfree)
        {
            Socket _Socket = null;

            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            if (_Socket == null) return false;
            model = Modbus.ReadRegisterUInt16(_Socket, 9001);
            catalog = GetCatalogValue(Modbus.ReadRegisterUInt16(_Socket, 9002));
            uint domain_serial = Modbus.ReadRegisterUInt32(_Socket, 9007, 9008);
            dom = string.Format("{0}", (domain_serial & 0x0000FFFF)) + "-" + (domain_serial >> 16).ToString("00");
            SN = Modbus.ReadRegisterUInt32(_Socket, 9024, 9025).ToString();
            ushort valu16 = Modbus.ReadRegisterUInt16(_Socket, 9003);
            HW = string.Format("{0:X2}", valu16);
            FW = Modbus.ReadRegisterUInt16(_Socket, 9006) / 100.0;
            FWbuild = Modbus.ReadRegisterUInt16(_Socket, 9050);
            double totalDisk = Modbus.ReadRegisterUInt32(_Socket, 9062, 9063);
            double freeDisk = Modbus.ReadRegisterUInt32(_Socket, 9064, 9065);
            ushort sectorSize = Modbus.ReadRegisterUInt16(_Socket, 9061);
            if (sectorSize > 0)
            {
                totalDisk *= sectorSize;
                freeDisk *= sectorSize;
            }
            sdtotal = totalDisk.ToString("N0");
            sdfree = freeDisk.ToString("N0");

            _Socket.Shutdown(SocketShutdown.Both);
            _Socket.Close();
            return true;
        }

        /// <summary>
        /// Unknown codes return an empty string.
        /// </summary>
        public static string GetCatalogValue(int catalog_number)
        {
            string catalog = "";
            switch (catalog_number)
            {
                case 0x0001: catalog = "SER-3200-P2X2"; break;
                case 0x0002: catalog = "SER-3200-P2X4"; break;
                case 0x0003: catalog = "SER-3200-P2X5"; break;
                case 0x0004: catalog = "SER-3200-P4X2"; break;
                case 0x0005: catalog = "SER-3200-P4X4"; break;
                case 0x0006: catalog = "SER-3200-P4X5"; break;
                case 0x0007: catalog = "SER-3200-P5X2"; break;
                case 0x0008: catalog = "SER-3200-P5X4"; break;
                case 0x0020: catalog = "SER-3200-32GB"; break;
                case 0x0029: catalog = "SER-3200-PTP"; break;
                case 0x0018: catalog = "SER-2408-P2X2"; break;
                case 0x0019: catalog = "SER-2408-32GB"; break;
                case 0x002A: catalog = "SER-2408-PTP"; break;
                case 0x0032: catalog = "SER-32e"; break;
            }
            return catalog;
        }

        public static string GetCommandIFaceTimestamp(Socket s)
        {
            // read timestamp - UTC Seconds & NS
            uint timeSec = Modbus.ReadRegisterUInt32(s, 9280, 9281);
            uint timeNS = Modbus.ReadRegisterUInt32(s, 9282, 9283);

            // timeSec counts seconds since the Unix epoch in UTC. It is shown in local time.
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(timeSec);

            // Nanoseconds are zero-padded to nine digits, so 5000 becomes "000005000". "(K)"
            // appends the local UTC offset.
            return  dtDateTime.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss") + "." + timeNS.ToString("000000000") + dtDateTime.ToLocalTime().ToString(" (K)");
        }

        public static List<double> GetPHYRateHistory24Hours(Socket _Socket)
        {
            // Returns null instead of an empty list when there is no socket.
            if (_Socket == null) return null;
            List<double> list = new List<double>();
            for (int i = 0; i < 24; i++)
            {
                int valInt32 = Modbus.ReadRegisterInt32(_Socket, 9220 + (i * 2), 9221 + (i * 2));
                // Stored as double although the source is a 32-bit signed integer.
                list.Add(valInt32);
            }
            return list;
        }

        public static List<double> GetThreePHYRateValues(Socket _Socket)
        {
            if (_Socket == null) return null;
            List<double> list = new List<double>();
            for (int i = 0; i < 3; i++)
            {
                int valInt32 = Modbus.ReadRegisterInt32(_Socket, 9213 + (i * 2), 9214 + (i * 2));
                list.Add(valInt32);
            }
            return list;
        }

        public static bool GetMACandApp(string ipaddr, int _port, int _timeout, out string MAC, out string app)
        {
            MAC = "";
            app = "";
            Socket _Socket = null;
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            if (_Socket == null) return false;

            // Read MAC register
            byte[] MACarray = new byte[6];  
            // Only the low byte of each register is kept.
            for (int i = 0; i < 6; i++)
                MACarray[i] = (byte)Modbus.ReadRegisterUInt16(_Socket, 9042 + i);
            MAC = System.BitConverter.ToString(MACarray);   // convert to xx-xx-xx-xx-xx-xx  formatted string

            // Read APP_ID register
            ushort modelValue = Modbus.ReadRegisterUInt16(_Socket, 9001);
            double FwValue = Modbus.ReadRegisterUInt16(_Socket, 9006) / 100.0;
            ushort FWbuild = Modbus.ReadRegisterUInt16(_Socket, 9050);

            // Check to see if running from iON or CyTime APP
            string model = modelValue.ToString();   
            // Matched by the decimal text of the model, so 2408 and 3200 match while 888 does not.
            if (model.StartsWith("24") || model.StartsWith("32"))
                app = "CyTime " + modelValue.ToString() + " v" + FwValue.ToString("0.00") + " b" + FWbuild.ToString();
            else if (modelValue == 888)
                app = "C.S.I PTP APP " + FwValue.ToString("0.0") + "." + FWbuild.ToString();
            else
            {
                app = "UNKNOWN";   // data found in SER-2408, SER-3200
                ushort tmpval1 = Modbus.ReadRegisterUInt16(_Socket, 1901);
                ushort tmpval2 = Modbus.ReadRegisterUInt16(_Socket, 1902);
                int appVersion = 0;
                // check iON FW app version
                if (tmpval1 != 0x8000 && tmpval1 != 0 && tmpval1 != 0xFFFF)
                {
                    // Each byte is an ASCII digit, so 0x3132 and 0x3334 give 1234. A non-digit
                    // byte contributes -1 times its weight.
                    appVersion = (int)(Char.GetNumericValue((char)Modbus.HIBYTE(tmpval1)) * 1000) +
                         (int)(Char.GetNumericValue((char)Modbus.LOBYTE(tmpval1)) * 100) +
                         (int)(Char.GetNumericValue((char)Modbus.HIBYTE(tmpval2)) * 10) +
                         (int)Char.GetNumericValue((char)Modbus.LOBYTE(tmpval2));
                    app = "ION " + appVersion.ToString();
                }
                else  // check PM FW app version
                {
                    tmpval1 = Modbus.ReadRegisterUInt16(_Socket, 50);
                    tmpval2 = Modbus.ReadRegisterUInt16(_Socket, 51);
                    if (tmpval1 != 0x8000 && tmpval1 != 0 && tmpval1 != 0xFFFF)
                    {
                        appVersion = (int)(Char.GetNumericValue((char)Modbus.HIBYTE(tmpval1)) * 1000) +
                             (int)(Char.GetNumericValue((char)Modbus.LOBYTE(tmpval1)) * 100) +
                             (int)(Char.GetNumericValue((char)Modbus.HIBYTE(tmpval2)) * 10) +
                             (int)Char.GetNumericValue((char)Modbus.LOBYTE(tmpval2));
                        app = "PM " + appVersion.ToString();
                    }
                }
            }

            _Socket.Shutdown(SocketShutdown.Both);
            _Socket.Close();
            return true;
        }

        public static bool SetTimeZoneOffset(out Socket _Socket,string ipaddr, int _port, int _timeout, ushort tzoffset)
        {
            if (!EthernetTransportLayer.ConnectTcp(out _Socket, ipaddr, _port, _timeout)) return false;
            Modbus.WriteRegister(_Socket, 8002, tzoffset);
            // Here the command code is the register number 4203, not a constant code.
            Modbus.WriteRegister(_Socket, 8001, 80 + 4123);
            _Socket.Close();
            return true;
        }

        public static void EnergizeOutput(Socket s, bool Energize, int Output)
        {
            int cmd = 0x0CF8;
            // 0x0CF9 energizes the output and 0x0CF8 de-energizes it.
            if (Energize) cmd = 0x0CF9;
            Modbus.WriteRegister(s, 8002, Output);
            Modbus.WriteRegister(s, 8001, cmd);
        }

        public static void ControlOutputMask(Socket s, byte Mask)
        {
            int cmd = 0x0CFA;
            Modbus.WriteRegister(s, 8002, Mask);
            Modbus.WriteRegister(s, 8001, cmd);
        }

        public static void OutputTest(BackgroundWorker worker, DoWorkEventArgs e)
        {
            OutputConfig cfg = (OutputConfig)e.Argument;

            // The relay stays on for x+y seconds; progress is reported in milliseconds.
            double x = cfg._Xstart;
            double y = cfg._Ystart;
            Socket _Socket = null;

            if (!EthernetTransportLayer.ConnectTcp(out _Socket, cfg._server, cfg._port, cfg._timeout))
                return;

            while (!e.Cancel)
            {
                // Abort the operation if the user has canceled.
                // Note that a call to CancelAsync may have set 
                // CancellationPending to true just after the
                // last invocation of this method exits, so this 
                // code will not have the opportunity to set the 
                // DoWorkEventArgs.Cancel flag to true. This means
                // that RunWorkerCompletedEventArgs.Cancelled will
                // not be set to true in your RunWorkerCompleted
                // event handler. This is a race condition.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    // Perform a time consuming operation
                    double total = x + y;
                    // For example, x=0.5 and y=0.25 reports 500 and 250 and keeps the relay on for
                    // 750 ms.
                    worker.ReportProgress((int)(x * 1000), (int)(y * 1000));
                    // turn ON output relay coil
                    EnergizeOutput(_Socket, true, cfg._output);
                    // wait for the on time to complete
                    if (!ProgressStatus.Wait(worker, (int)(total * 1000)))
                    {
                        e.Cancel = true;
                        break;
                    }
                    // turn OFF output relay coil
                    EnergizeOutput(_Socket, false, cfg._output);
                    // wait for loop delay
                    if (!ProgressStatus.Wait(worker, (int)(cfg._LoopDelay * 1000)))
                    {
                        e.Cancel = true;
                        break;
                    }
                    // x sweeps first; once it passes Xmax it restarts and y steps. y also wraps,
                    // so the test runs until it is cancelled.
                    x = x + cfg._Xstep;
                    if (x > cfg._Xmax)
                    {
                        x = cfg._Xstart;
                        y = y + cfg._Ystep;
                    }
                    if (y > cfg._Ymax)
                    {
                        y = cfg._Ystart;
                    }
                }
            }
            _Socket.Close();
        }

        public static void OutputMaskCounter(BackgroundWorker worker, DoWorkEventArgs e)
        {
            OutputConfig cfg = (OutputConfig)e.Argument;

            // Fields are reused: Xstart is the first mask, Xmax the end mask, LoopDelay is in
            // milliseconds here (seconds in OutputTest), and Xstep 0 means count up.
            byte mask = (byte)cfg._Xstart;
            byte end = (byte)cfg._Xmax;
            int loopstep = (int)cfg._LoopDelay;
            int direction = (int)cfg._Xstep;
            byte maskstep;
            // Counting up starts at Xstart; counting down starts at Xmax.
            if (direction == 0) maskstep = mask; else maskstep = end;
            string statusStr = "";
            Socket _Socket = null;

            if (!EthernetTransportLayer.ConnectTcp(out _Socket, cfg._server, cfg._port, cfg._timeout))
                return;

            while (!e.Cancel)
            {
                // Abort the operation if the user has canceled.
                // Note that a call to CancelAsync may have set 
                // CancellationPending to true just after the
                // last invocation of this method exits, so this 
                // code will not have the opportunity to set the 
                // DoWorkEventArgs.Cancel flag to true. This means
                // that RunWorkerCompletedEventArgs.Cancelled will
                // not be set to true in your RunWorkerCompleted
                // event handler. This is a race condition.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    // change the binary counter value
                    ControlOutputMask(_Socket, maskstep);

                    // get the current timestamp value
                    statusStr = GetCommandIFaceTimestamp(_Socket);

                    // Report progress as a percentage of the total task.
                    worker.ReportProgress(0, statusStr);

                    // change counter according to the count direction 
                    if (direction == 0)
                        maskstep++;
                    else 
                        maskstep--;
                    
                    // loop delay timer
                    if (!ProgressStatus.Wait(worker, loopstep))
                    {
                        e.Cancel = true;
                        break;
                    }

                    // check counter end value: counting up ends past Xmax, counting down below the
                    // start mask; the byte wrapping to 0 or 255 also ends it.
                    if ((direction == 0) ? (maskstep > cfg._Xmax || maskstep == 0) : (maskstep < mask || maskstep == 255))
                    {
                        e.Cancel = true;
                        break;
                    }
                }
            }
            _Socket.Close();
        }

        public static ushort GetLastEvent(Socket s)
        {
            return Modbus.ReadRegisterUInt16(s, 255);
        }

        public static short GetTimeZoneOffset(Socket s)
        {
            return (short)Modbus.ReadRegisterUInt16(s, 80 + 4123);
        }

        public static string GetEventsFC20(Socket s, int timeout, int RecNum, ref long ticElapsed, ref bool isValidRecord)
        {
            if (s == null) 
                return "_Socket = null ERROR!!!";
            // transaction id / protocol id / length / unit id / function code / record number
            ushort transactionId = 1;
            ushort protocolId = 0;
            ushort messageLength = 10;  // the 16-byte request less its 6-byte header
            byte unitId = 1;
            byte functionCode = 20;     // read file record
            byte[] cmdbuffer = Modbus.FormatModbusRequest(transactionId, protocolId, messageLength, unitId, functionCode, (ushort)RecNum, 00, 00);
            byte[] rcvbuffer = new byte[256];
            // Receive throws SocketException if no reply arrives within the timeout.
            s.ReceiveTimeout = timeout;  // Timeout value waiting to receive response

            // ticElapsed measures the send-to-receive round trip in 100 ns ticks.
            ticElapsed = DateTime.Now.Ticks;             
            s.Send(cmdbuffer, cmdbuffer.Length, SocketFlags.None);

            string _event = "";
            int msglen = s.Receive(rcvbuffer, rcvbuffer.Length, SocketFlags.None);
            isValidRecord = false;
            // Any reply length other than 27 is still returned, but flagged as not a valid record.
            if (msglen == 27)  // expected response length in bytes
                isValidRecord = true;
            ticElapsed = DateTime.Now.Ticks - ticElapsed;

            int i = 1;
            // Only the received bytes are printed, as space-separated decimal values.
            foreach (Byte b in rcvbuffer)
            {
                if (i > msglen)
                    break;
                _event += " " + b.ToString();
                i++;
            }
            return _event;
        }

    }
}
