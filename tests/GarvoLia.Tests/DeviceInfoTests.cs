using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // Identity, status and diagnostics; PTP settings, status, statistics and diagnostics over Modbus.
    public class DeviceInfoTests
    {
        /// <summary>
        /// Each test class has its own address, so classes run in parallel by xUnit get separate
        /// devices.
        /// </summary>
        const string Ip = "127.0.0.23";

        /// <summary>
        /// The 3200 and 888 rows build the name from model, firmware (105 gives 1.05, 150 gives
        /// 1.5) and build. The model-1000 rows take it from registers 1901-1902, or from 50-51 when
        /// 1901 has its top bit set. All zeros give UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData(3200, 105, 0, 0, 0, 0, "CyTime 3200 v1.05 b3")]
        [InlineData(888, 150, 0, 0, 0, 0, "C.S.I PTP APP 1.5.3")]
        [InlineData(1000, 0, 0x3132, 0x3334, 0, 0, "ION 1234")]
        [InlineData(1000, 0, 0x8000, 0, 0x3031, 0x3233, "PM 123")]
        [InlineData(1000, 0, 0, 0, 0, 0, "UNKNOWN")]
        public void GetMACandApp_NamesTheApplication(int model, int fw, int r1901, int r1902, int r50, int r51, string app)
        {
            using (var dev = Device.Start(Ip))
            {
                dev.Set(9001, model); dev.Set(9006, fw); dev.Set(9050, 3);
                dev.Set(1901, r1901); dev.Set(1902, r1902); dev.Set(50, r50); dev.Set(51, r51);
                string mac, got;
                Assert.True(Commands_Modbus.GetMACandApp(Ip, Modbus.Port, 2000, out mac, out got));
                // This test sets no MAC, so the expected value is the stub's own.
                Assert.Equal("C0-83-59-E1-00-21", mac);
                Assert.Equal(app, got);
            }
            string none;
            // The same variable can take both outs because only the false result is checked.
            Assert.False(Commands_Modbus.GetMACandApp(Device.Nobody, Modbus.Port, 2000, out none, out none));
        }

        [Fact]
        public void GetDeviceStatus_ReadsIdentityAndDiskSpace()
        {
            using (var dev = Device.Start(Ip))
            {
                ushort model = 0, build = 0;
                double fw = 0;
                string catalog = "", dom = "", sn = "", hw = "", total = "", free = "";
                Assert.True(Commands_Modbus.GetDeviceStatus(Modbus.Port, 2000, Ip, ref model, ref catalog, ref dom, ref sn, ref hw,
                    ref fw, ref build, ref total, ref free));
                Assert.Equal(new object[] { (ushort)3200, "SER-3200-PTP", "258-05", "200001", "12", 2.10, (ushort)3 },
                    new object[] { model, catalog, dom, sn, hw, fw, build });
                // Expected text goes through the same "N0" formatting, so the check holds in any
                // culture.
                Assert.Equal((16777216.0).ToString("N0"), total);
                Assert.Equal((4194304.0).ToString("N0"), free);

                // With a sector size set, free space is 8192 × 512 = 4194304. With zero, the raw
                // count 8192 is shown.
                dev.Set(9061, 0);   // no sector size: raw counts
                Assert.True(Commands_Modbus.GetDeviceStatus(Modbus.Port, 2000, Ip, ref model, ref catalog, ref dom, ref sn, ref hw,
                    ref fw, ref build, ref total, ref free));
                Assert.Equal((8192.0).ToString("N0"), free);
                // An unknown catalog code gives an empty string, not an exception.
                Assert.Equal("", Commands_Modbus.GetCatalogValue(0x7777));
            }
            ushort m = 0, b = 0;
            double f = 0;
            string x = "";
            Assert.False(Commands_Modbus.GetDeviceStatus(Modbus.Port, 2000, Device.Nobody, ref m, ref x, ref x, ref x, ref x, ref f, ref b, ref x, ref x));
        }

        /// <summary>
        /// The licence key text depends on model, firmware and build. The "N-A" row, padded with
        /// NULs, expects "Hardware Not Supported" rather than the "Valid" of the row before it.
        /// </summary>
        [Theory]
        [InlineData(3200, 214, 0, 1, "None", "Pass")]
        [InlineData(3200, 213, 2, 0, "Valid", "No License Key")]
        [InlineData(3200, 213, 2, 4, "Valid", "Demo")]
        [InlineData(3200, 213, 2, 9, "Valid", "Hardware Not Supported")]
        [InlineData(3200, 213, 1, 1, "None", "No License Key")]
        [InlineData(3200, 210, 3, 1, "Valid", "Valid")]
        [InlineData(3200, 210, 3, 1, "N-A\0\0", "Hardware Not Supported")]
        [InlineData(888, 100, 0, 2, "None", "Pass")]
        public void GetDeviceDiagnostics_ReportsTheLicenceKeyByFirmware(int model, int fw, int build, int keyStatus, string asciiKey, string expected)
        {
            using (var dev = Device.Start(Ip))
            {
                dev.Set(9001, model); dev.Set(9006, fw); dev.Set(9050, build); dev.Set(233, keyStatus);
                // Register 9051 is shown as eight hex digits: 0x40 becomes "0x00000040".
                dev.Set(9051, 0x40);
                // The stub gives this text back when it is asked for the key with "[K,1]".
                dev.LicenceKey = asciiKey;
                Socket s;
                ushort mdl = 0, ts = 0, tq = 0, tss = 0, ps = 0;
                string catalog = "", dom = "", sn = "", hw = "", fwText = "", self = "", total = "", free = "", key = "";
                Assert.True(Commands_Modbus.GetDeviceDiagnostics(out s, Modbus.Port, 2000, Ip, ref mdl, ref catalog, ref dom, ref sn, ref hw,
                    ref fwText, ref self, ref total, ref free, ref key, ref ts, ref tq, ref tss, ref ps));
                Assert.Equal(expected, key);
                // Firmware 213 with build 2 is shown as "2.13 Build 2".
                Assert.Equal(string.Format("{0:0.00} Build {1}", fw / 100.0, build), fwText);
                Assert.Equal("0x00000040", self);
                Assert.Equal(new[] { 0x20, 0x21, 7, 9 }, new int[] { ts, tq, tss, ps });
                // && binds tighter than ||. So "[K,1]" is sent when (model isn't 888 and firmware
                // is below 2.13) or (firmware is 2.13 and build is below 2). That means 3200/210
                // and 3200/213 b1 send it, while 888/100 and 3200/214 don't.
                Assert.Equal(model != 888 && fw < 213 || fw == 213 && build < 2, dev.Log().Contains("[K,1]"));
            }
        }

        [Fact]
        public void GetCommandIFaceTimestamp_ShowsTheDeviceClockInLocalTime()
        {
            using (var dev = Device.Start(Ip))
            {
                Socket s;
                Assert.True(EthernetTransportLayer.ConnectTcp(out s, Ip, Modbus.Port, 2000));
                using (s)
                {
                    string ts = Commands_Modbus.GetCommandIFaceTimestamp(s);
                    // Date, time with nine fractional digits, then a time-zone label in
                    // parentheses.
                    Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{9} \(.*\)$", ts);
                    // Only the first 19 characters are parsed, since "HH:mm:ss" can't take nine
                    // fractional digits.
                    DateTime shown = DateTime.ParseExact(ts.Substring(0, 19), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    // A clock shown in the wrong zone would be off by whole hours, far outside ±5
                    // s.
                    Assert.InRange((shown - DateTime.Now).TotalSeconds, -5, 5);
                }
            }
        }

        /// <summary>
        /// The port configuration follows from registers 4201, 4202 and 4220: 7/0/0 gives 1, 0/1/7
        /// gives 2, 0/1/0 gives 0.
        /// </summary>
        [Theory]
        [InlineData(7, 0, 0, 1)]
        [InlineData(0, 1, 7, 2)]
        [InlineData(0, 1, 0, 0)]
        public void GetPtpStats_ReadsStateAndPortConfig(int r4201, int r4202, int r4220, int portConfig)
        {
            using (var dev = Device.Start(Ip))
            {
                dev.Set(4225, 4); dev.Set(4201, r4201); dev.Set(4202, r4202); dev.Set(4220, r4220);
                Socket s;
                string domain, state, cls, acc, src;
                int config;
                Assert.True(Commands_Modbus.GetPtpStats(out s, Ip, Modbus.Port, 2000, out domain, out state, out cls, out acc, out src, out config));
                // Enumerated values are shown as text with the raw code in parentheses.
                Assert.Equal(new[] { "4", "Slave (9)", "Normal: PTP (6)", "100 ns (33)", "GPS (32)" }, new[] { domain, state, cls, acc, src });
                Assert.Equal(portConfig, config);
            }
        }

        [Fact]
        public void PtpSettingsStatusAndDiagnostics_ReadTheirRegisters()
        {
            using (var dev = Device.Start(Ip))
            {
                Socket s;
                ArrayList settings = Commands_Modbus.GetPtpConfigurationSettings(out s, Ip, Modbus.Port, 2000);
                // Boxed values are compared with their types, so (short)1 and (ushort)1 are not
                // equal. Each element must keep its exact type.
                Assert.Equal(new object[] { (ushort)128, (ushort)128, (ushort)248, (ushort)0xFE, (ushort)0, "Multicast (2)", "UDPv4 (0)",
                    (ushort)1, "End-to-End (1)", (short)1, (ushort)3, (short)-1, (short)0 }, settings.ToArray());

                string model = "", transport = "", mode = "", delay = "";
                Commands_Modbus.GetPtpConfigurationStatus(out s, Ip, Modbus.Port, 2000, ref model, ref transport, ref mode, ref delay);
                Assert.Equal(new[] { "Multicast (2)", "UDPv4 (0)", "1", "End-to-End (1)" }, new[] { model, transport, mode, delay });

                // delayReq starts at 5, so the 0 shows it was overwritten.
                short announce = 0, sync = 0, delayReq = 5;
                ushort receipt = 0;
                Assert.True(Commands_Modbus.GetPtpIntervalsStatus(out s, Ip, Modbus.Port, 2000, ref announce, ref receipt, ref sync, ref delayReq));
                Assert.Equal(new[] { 1, 3, -1, 0 }, new int[] { announce, receipt, sync, delayReq });

                dev.Set(9278, 11); dev.Set(9279, 12);
                string stamp;
                ArrayList diag = Commands_Modbus.GetPtpDiagnostics(out s, Ip, Modbus.Port, 2000, out stamp);
                // 43 entries. The last two are registers 9278 and 9279, which are set just above.
                Assert.Equal(43, diag.Count);
                Assert.Equal(new object[] { 86400u, 86400u, 21600u, 2u, 1u, 0u, -12, 7, 3, (ushort)1, 5.0, -4.0, 2.0 }, diag.GetRange(0, 13).ToArray());
                Assert.Equal(new object[] { (ushort)11, (ushort)12 }, diag.GetRange(41, 2).ToArray());
                Assert.NotEqual("", stamp);

                Assert.True(EthernetTransportLayer.ConnectTcp(out s, Ip, Modbus.Port, 2000));
                using (s)
                {
                    // Entries 10 to 33 are the 24-hour history, read again here as doubles.
                    Assert.Equal(diag.GetRange(10, 24).Cast<double>(), Commands_Modbus.GetPHYRateHistory24Hours(s));
                    // These match entries 6 to 8 (-12, 7, 3) of the diagnostics list.
                    Assert.Equal(new[] { -12.0, 7, 3 }, Commands_Modbus.GetThreePHYRateValues(s));
                }
                // A null socket gives null rather than throwing.
                Assert.Null(Commands_Modbus.GetPHYRateHistory24Hours(null));
            }
            Socket none;
            string t;
            Assert.Null(Commands_Modbus.GetPtpConfigurationSettings(out none, Device.Nobody, Modbus.Port, 2000));
            Assert.Null(Commands_Modbus.GetPtpDiagnostics(out none, Device.Nobody, Modbus.Port, 2000, out t));
        }
    }
}
