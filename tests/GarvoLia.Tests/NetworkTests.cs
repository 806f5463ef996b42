using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // UDP debug and bracketed TCP commands, network helpers, FTP upload (without the login prompt) and listing check.
    public class NetworkTests
    {
        const string Ip = "127.0.0.26";

        [Fact]
        public void DebugAndBracketedCommands_ReachTheDevice()
        {
            using (var dev = Device.Start(Ip))
            {
                dev.LicenceKey = "Valid";
                Commands_Debug.CalibrateRate(Ip);
                Commands_Debug.CalibrateStop(Ip);
                Commands_Debug.CalibrateInit(Ip);
                // UDP commands arrive late, so all three are awaited before the TCP ones;
                // otherwise the log order below could vary.
                dev.WaitFor(d => d.Commands.Count == 3);
                // An unreachable host gives an empty reply instead of an exception.
                Assert.Equal("", EthernetTransportLayer.SendTCPmsg(Device.Nobody, 8080, new byte[] { 91, 93 }));
                Commands_AdobeFlash.CalibrateRate(Ip, 'A');
                Commands_AdobeFlash.ClearEvents(Ip, '1');
                Commands_AdobeFlash.AutoTestMode(Ip);
                Assert.Equal("Valid", Commands_AdobeFlash.GetPtpValid(Ip));
                // GetPtpValid is what sends "[K,1]"; it returns the stub's licence text.
                Assert.Equal(new[] { "CAL", "CALSTOP", "CALINIT", "[41A]", "[911]", "[TT]", "[K,1]" }, dev.Log());
            }
        }

        [Fact]
        public void ReachabilityChecks_TellLiveFromDeadPortsAndPages()
        {
            using (var dev = Device.Start(Ip))
            {
                Assert.True(EthernetTransportLayer.IsDomainAlive(Ip, 2000, Modbus.Port));
                Assert.False(EthernetTransportLayer.IsDomainAlive(Ip, 2000, 81));
                Assert.True(EthernetTransportLayer.IsUrlAlive("http://" + Ip + "/", 2000, 80));
                Assert.False(EthernetTransportLayer.IsUrlAlive("http://" + Ip + "/missing", 2000, 80));
                Assert.False(EthernetTransportLayer.IsUrlAlive("http://" + Ip + ":81/", 2000, 81));
                // A malformed URL gives false rather than an exception.
                Assert.False(EthernetTransportLayer.IsUrlAlive("no url", 2000, 80));
            }
            string local = EthernetTransportLayer.GetLocalIPv4();
            // An empty result means no IPv4 address was found; anything else must parse as IPv4.
            if (local != "")
                Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(local).AddressFamily);
        }

        [Theory]
        [InlineData("00-03-f4-12-34-56", true, false, false)]
        [InlineData("28-BC-56-00-00-01", false, true, false)]
        [InlineData("c0-83-59-e1-00-21", false, false, true)]
        [InlineData("c0-83-59-f1-00-21", false, false, false)]
        public void MacVendorChecks_MatchTheirPrefixes(string mac, bool netburner, bool emac, bool zenlelix)
        {
            // Words parsed from the same MAC, so the text, ushort and byte forms of IsNetburner
            // must agree.
            ushort[] words = mac.Split('-').Select(b => Convert.ToUInt16(b, 16)).ToArray();
            // The last row differs from the third only in the fourth octet, so the ZENLELIX check
            // looks past three octets. Lower-case text is accepted.
            Assert.Equal(new[] { netburner, netburner, netburner, emac, emac, zenlelix },
                new[] { EthernetTransportLayer.IsNetburner(mac), EthernetTransportLayer.IsNetburner(words),
                    EthernetTransportLayer.IsNetburner(words.Select(w => (byte)w).ToArray()),
                    EthernetTransportLayer.IsEMAC(mac), EthernetTransportLayer.IsEMAC(words), EthernetTransportLayer.IsZENLELIX(mac) });
        }

        [Fact]
        public void Arp_ListsTheNeighbourTable()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "bin", "arp")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            // The stub arp goes first on PATH, so it is found before any system one.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            // Linux neighbour table. Only entries with flag 0x2 (complete) are expected. Colons
            // become dashes, and both sides are lower-cased and sorted, so case and order don't
            // matter.
            string[] table = File.ReadAllLines("/proc/net/arp").Skip(1)
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => (Convert.ToInt32(f[2], 16) & 2) != 0)
                .Select(f => f[0] + " " + f[3].Replace(':', '-')).OrderBy(x => x).ToArray();
            Func<string, string[]> arp = ip => EthernetTransportLayer.GetARPMacAddressAndIppair(ip)
                .Select(p => p.IpAddress + " " + p.MacAddress.ToLower()).OrderBy(x => x).ToArray();
            Assert.Equal(table, arp(""));
            // Take(1) skips this check when the table is empty.
            foreach (string entry in table.Take(1))
                Assert.Equal(new[] { entry }, arp(entry.Split(' ')[0]));
            Assert.Empty(arp("not an address"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Ftp_UploadsFilesAndTheListingCheckFindsTheirSizes(bool windowsListing)
        {
            const string ftpIp = "127.0.0.27";
            string s19 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_SER_SP_B.S19");
            // This text is 36 bytes long, the size the listing tests below expect.
            File.WriteAllText(s19, "S00F000053455220763130362020202071\r\n");
            byte[] txt = Encoding.ASCII.GetBytes("SER_SP_B.S19=0\r\nSER_SP_B.S19=36\r\n");
            try
            {
                using (var dev = Device.Start(ftpIp))
                {
                    dev.WindowsListing = windowsListing;
                    string user = FTP.DefaultUserName, pass = FTP.DefaultPassword;
                    Assert.True(FTP.FTPtoSER(ftpIp, ref user, ref pass, FTP.DefaultTimeout, false, "LOAD_SP.TXT", txt));
                    Assert.True(FTP.FTPtoSER(ftpIp, ref user, ref pass, FTP.DefaultTimeout, true, "SER_SP_B.S19", s19));
                    Assert.Equal(txt, dev.Files["LOAD_SP.TXT"]);
                    Assert.Equal(File.ReadAllBytes(s19), dev.Files["SER_SP_B.S19"]);

                    // Names are matched without regard to case; error texts show them in upper
                    // case.
                    Assert.Equal("", FTP_ParseListDirectory.IsValidFileSizes(ftpIp, user, pass,
                        new[] { "load_sp.txt", "SER_SP_B.S19" }, new long[] { txt.Length, new FileInfo(s19).Length }));
                    Assert.Equal("(LOAD_SP.TXT) has file size mismatch! [Local=1,Remote=" + txt.Length + "]",
                        FTP_ParseListDirectory.IsValidFileSizes(ftpIp, user, pass, new[] { "LOAD_SP.TXT" }, new long[] { 1 }));
                    Assert.Equal("(MISSING.BIN) did not copy, missing from SER!",
                        FTP_ParseListDirectory.IsValidFileSizes(ftpIp, user, pass, new[] { "LOAD_SP.TXT", "missing.bin" }, new long[] { txt.Length, 1 }));
                    // Only an exact name matches: LOAD_SP.TXT does not count for LOAD_SP.TXT.BAK.
                    Assert.Equal("(LOAD_SP.TXT.BAK) did not copy, missing from SER!",
                        FTP_ParseListDirectory.IsValidFileSizes(ftpIp, user, pass, new[] { "LOAD_SP.TXT.BAK" }, new long[] { txt.Length }));
                    // No names at all gives "(no files)" rather than an empty success.
                    Assert.Equal("(no files)", FTP_ParseListDirectory.IsValidFileSizes(ftpIp, user, pass, null, null));
                }
                string u = FTP.DefaultUserName, p = FTP.DefaultPassword;
                // A connection timeout throws a plain Exception that carries this message.
                Assert.Equal("Timeout making connection to " + Device.Nobody + ".",
                    Assert.Throws<Exception>(() => FTP.FTPtoSER(Device.Nobody, ref u, ref p, 2000, false, "X.TXT", txt)).Message);
            }
            finally { File.Delete(s19); }
        }

        [Theory]
        [InlineData("-rw-rw-rw- 1 owner 36 Dec 13 2026 LOAD_SP.TXT", FileListStyle.UnixStyle)]
        [InlineData("12-24-15  04:58PM                   36 LOAD_SP.TXT", FileListStyle.WindowsStyle)]
        [InlineData("226 Transfer complete", FileListStyle.Unknown)]
        public void FtpListing_StyleIsGuessedFromTheFirstRecognisedRecord(string record, FileListStyle style)
        {
            // Blank and "total" lines are skipped. The style comes from the first record that fits
            // one, and a status line fits neither.
            Assert.Equal(style, new FTP_ParseListDirectory().GuessFileListStyle(new[] { "total 1", "", record }));
        }
    }
}
