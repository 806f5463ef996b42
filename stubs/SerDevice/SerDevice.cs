// Stand-in for the SER device: not the device's firmware, a plain replacement that answers the frames the
// GarvoLia library sends, on one loopback address only (Modbus/TCP 502, FTP 21, HTTP 80, HTTPS 443, TCP 8080,
// UDP 1000, UDP 20034). Its registers and coils come from a device file (devices/*.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SerDeviceStub
{
    public class SerDevice : IDisposable
    {
        #region State visible to tests
        public readonly string Ip;
        /// <summary>Device file name without extension, e.g. "SER-3200" (web page and NetBurner name).</summary>
        public readonly string Model;
        /// <summary>Holding registers keyed by the library's 1-based register number; a missing one reads 0.</summary>
        public Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();
        public Dictionary<int, bool> Coils = new Dictionary<int, bool>();
        public string FtpUser = "admin";
        public string FtpPassword = "admin";
        /// <summary>Files uploaded over FTP or HTTPS, by name.</summary>
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>"8001=cmd,param" (decimal), UDP debug text, bracketed TCP commands, "NB ..." update records.</summary>
        public List<string> Commands = new List<string>();
        /// <summary>Restarts completed (counted when the device is back up).</summary>
        public int Restarts;
        public int RestartMilliseconds = 3000;
        /// <summary>Text that [K,1] answers. Register 233 (key status) is read from Registers as it is.</summary>
        public string LicenceKey = "None";
        /// <summary>FTP LIST answers in the Windows style ("12-24-15  04:58PM  size name") instead of the Unix one.</summary>
        public bool WindowsListing;
        /// <summary>NetBurner update records to drop unanswered, as if lost on the network.</summary>
        public int NetBurnerRecordsToLose;
        #endregion

        readonly IPAddress addr;
        readonly object sync = new object();
        readonly List<Action> closers = new List<Action>();
        bool running, firmwareArrived;
        int pendingVersion = -1, generation;
        long nbBase, nbNext;
        byte[] nbImage;
        static X509Certificate2 cert;
        static readonly object certLock = new object();

        public SerDevice(string ip, string deviceFile)
        {
            addr = IPAddress.Parse(ip);
            if (!IPAddress.IsLoopback(addr) || addr.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("The stand-in listens on IPv4 loopback addresses only: " + ip);
            Ip = ip;
            if (!File.Exists(deviceFile))
                deviceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, deviceFile);
            Model = Path.GetFileNameWithoutExtension(deviceFile);
            foreach (string raw in File.ReadAllLines(deviceFile))
            {
                string line = raw.Split('#')[0].Trim();
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), val = line.Substring(eq + 1).Trim();
                int v = val.StartsWith("0x") ? Convert.ToInt32(val.Substring(2), 16) : int.Parse(val);
                if (key.StartsWith("c")) Coils[int.Parse(key.Substring(1))] = v != 0;
                else Registers[int.Parse(key)] = (ushort)v;
            }
        }

        #region Start, stop, restart
        public void Start()
        {
            lock (certLock)
                if (cert == null) cert = MakeCertificate();
            lock (sync)
            {
                if (running) return;
                running = true;
            }
            try
            {
                Listen(502, ServeModbus);
                Listen(21, ServeFtp);
                Listen(80, c => ServeHttp(c.GetStream(), false));
                Listen(443, ServeHttps);
                Listen(8080, ServeCommand);
                Receive(1000, OnDebug);
                Receive(20034, OnNetBurner);
            }
            catch
            {
                Down();
                throw;
            }
        }

        public void Stop()
        {
            lock (sync) { generation++; Monitor.PulseAll(sync); }
            Down();
        }

        public void Dispose() { Stop(); }

        /// <summary>Closes every listener and connection; false when it was already down.</summary>
        bool Down()
        {
            List<Action> all;
            lock (sync)
            {
                if (!running) return false;
                running = false;
                all = new List<Action>(closers);
                closers.Clear();
            }
            foreach (Action close in all)
                try { close(); } catch { }
            return true;
        }

        /// <summary>Goes down now and comes back after RestartMilliseconds, with an uploaded firmware applied.</summary>
        void Restart()
        {
            int gen;
            lock (sync) gen = generation;
            if (!Down()) return;
            Console.WriteLine("{0}: restarting", Ip);
            Run(() =>
            {
                lock (sync)
                {
                    DateTime end = DateTime.Now.AddMilliseconds(RestartMilliseconds);
                    while (gen == generation && DateTime.Now < end)
                        Monitor.Wait(sync, end - DateTime.Now);
                    if (gen != generation) return;
                    if (firmwareArrived)
                    {
                        if (pendingVersion >= 0) Registers[9006] = (ushort)pendingVersion;
                        Registers[9050] = (ushort)(Reg(9050) + 1);
                    }
                    firmwareArrived = false;
                    pendingVersion = -1;
                    try { Start(); }
                    catch (Exception e) { Console.WriteLine("{0}: restart failed: {1}", Ip, e.Message); return; }
                    Restarts++;
                }
                Console.WriteLine("{0}: back up, FW {1:0.00} build {2}", Ip, Reg(9006) / 100.0, Reg(9050));
            });
        }

        void RestartSoon() { Run(() => { Thread.Sleep(100); Restart(); }); }

        static void Run(ThreadStart f) { new Thread(f) { IsBackground = true }.Start(); }

        Action Keep(Action close) { lock (sync) closers.Add(close); return close; }

        void Forget(Action close) { lock (sync) closers.Remove(close); }

        void Listen(int port, Action<TcpClient> serve)
        {
            // No explicit ReuseAddress: Mono sets SO_REUSEADDR on every socket already (quick rebind after a
            // restart), and setting it also sets SO_REUSEPORT, which would let a second stand-in share the address.
            var l = new TcpListener(addr, port);
            l.Start();
            Keep(l.Stop);
            Run(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = l.AcceptTcpClient(); } catch { return; }
                    Action close = Keep(c.Close);
                    Run(() =>
                    {
                        try { serve(c); } catch { }
                        finally { c.Close(); Forget(close); }
                    });
                }
            });
        }

        void Receive(int port, Action<UdpClient, byte[], IPEndPoint> on)
        {
            var u = new UdpClient();
            u.Client.Bind(new IPEndPoint(addr, port));
            bool closed = false;
            Keep(() => { closed = true; u.Close(); });
            Run(() =>
            {
                while (!closed)
                {
                    IPEndPoint from = null;
                    byte[] data;
                    try { data = u.Receive(ref from); } catch { continue; }
                    try { on(u, data, from); } catch { }
                }
            });
        }
        #endregion

        #region Registers and commands
        ushort Reg(int n)
        {
            // 9280-9283: the device clock, UTC seconds and nanoseconds (GetCommandIFaceTimestamp).
            if (n >= 9280 && n <= 9283)
            {
                long ticks = DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks;
                uint v = n < 9282 ? (uint)(ticks / TimeSpan.TicksPerSecond) : (uint)(ticks % TimeSpan.TicksPerSecond * 100);
                return (ushort)(n % 2 == 0 ? v >> 16 : v & 0xFFFF);
            }
            lock (sync) { ushort v; return Registers.TryGetValue(n, out v) ? v : (ushort)0; }
        }

        void Log(string s) { lock (sync) Commands.Add(s); }

        /// <summary>A write to 8001 runs command 8001 with the parameter already in 8002.</summary>
        void WriteRegister(int n, ushort v)
        {
            lock (sync) Registers[n] = v;
            if (n != 8001) return;
            ushort param = Reg(8002);
            Log("8001=" + v + "," + param);
            if (v == 0x0456) RestartSoon();
            else if (v == 80 + 4123) lock (sync) Registers[80 + 4123] = param;   // time-zone offset
        }
        #endregion

        #region Modbus/TCP 502
        void ServeModbus(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            byte[] q = new byte[260];
            while (ReadFull(s, q, 0, 7))
            {
                int len = q[4] << 8 | q[5];
                if (len < 2 || len > 253 || !ReadFull(s, q, 7, len - 1)) return;
                byte[] pdu = Answer(q, len - 1);
                byte[] r = new byte[7 + pdu.Length];
                Array.Copy(q, r, 4);
                r[4] = (byte)((pdu.Length + 1) >> 8);
                r[5] = (byte)(pdu.Length + 1);
                r[6] = q[6];
                pdu.CopyTo(r, 7);
                s.Write(r, 0, r.Length);
            }
        }

        /// <summary>Answers the PDU at q[7..7+n) with the reply PDU (function code first).</summary>
        byte[] Answer(byte[] q, int n)
        {
            int fc = q[7], a = q[8] << 8 | q[9], v = q[10] << 8 | q[11];
            if (n < 5) return new byte[] { (byte)(fc | 0x80), 3 };
            byte[] r;
            switch (fc)
            {
                case 3:
                    if (v < 1 || v > 125) return new byte[] { 0x83, 3 };
                    if (a + v > 9999) return new byte[] { 0x83, 2 };   // registers are 1-9999
                    r = new byte[2 + 2 * v];
                    r[0] = 3;
                    r[1] = (byte)(2 * v);
                    for (int i = 0; i < v; i++)
                    {
                        ushort x = Reg(a + 1 + i);
                        r[2 + 2 * i] = (byte)(x >> 8);
                        r[3 + 2 * i] = (byte)x;
                    }
                    return r;
                case 6:
                    WriteRegister(a + 1, (ushort)v);
                    return Echo(q);
                case 1:
                    if (v < 1 || v > 2000) return new byte[] { 0x81, 3 };
                    r = new byte[2 + (v + 7) / 8];
                    r[0] = 1;
                    r[1] = (byte)(r.Length - 2);
                    lock (sync)
                        for (int i = 0; i < v; i++)
                        {
                            bool on;
                            if (Coils.TryGetValue(a + 1 + i, out on) && on) r[2 + i / 8] |= (byte)(1 << (i % 8));
                        }
                    return r;
                case 5:
                    lock (sync) Coils[a + 1] = v == 0xFF00;
                    return Echo(q);
                case 20:
                    // Read file record: one 8-word event record (record number, last event, UTC seconds, ns).
                    if (n < 9) return new byte[] { 0x94, 3 };
                    // The file number and requested record length are ignored, and only the first
                    // sub-request is read. Modbus answers each sub-request with the number of
                    // words it asks for.
                    int rec = q[12] << 8 | q[13];
                    ushort[] w = { (ushort)rec, Reg(255), Reg(9280), Reg(9281), Reg(9282), Reg(9283), 0, 0 };
                    r = new byte[20];
                    r[0] = 20;
                    r[1] = 18;
                    r[2] = 17;
                    r[3] = 6;
                    for (int i = 0; i < 8; i++) { r[4 + 2 * i] = (byte)(w[i] >> 8); r[5 + 2 * i] = (byte)w[i]; }
                    return r;
                default:
                    return new byte[] { (byte)(fc | 0x80), 1 };
            }
        }

        static byte[] Echo(byte[] q)
        {
            byte[] r = new byte[5];
            Array.Copy(q, 7, r, 0, 5);
            return r;
        }
        #endregion

        #region FTP 21
        void ServeFtp(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            var reader = new StreamReader(s, Encoding.ASCII);
            Action<string> say = t => { byte[] b = Encoding.ASCII.GetBytes(t + "\r\n"); s.Write(b, 0, b.Length); };
            say("220 " + Model + " stand-in FTP ready");
            string user = null;
            bool loggedIn = false;
            TcpListener pasv = null;
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    int sp = line.IndexOf(' ');
                    string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                    string arg = sp < 0 ? "" : line.Substring(sp + 1);
                    string name = arg.TrimStart('/');
                    byte[] file;
                    lock (sync) Files.TryGetValue(name, out file);
                    // Only the commands below are served. PORT, MODE and STRU, which are among
                    // FTP's minimum commands, get 502 here, so a client must use passive mode.
                    if (cmd == "USER") { user = arg; loggedIn = false; say("331 Password required"); }
                    else if (cmd == "PASS")
                    {
                        loggedIn = user == FtpUser && arg == FtpPassword;
                        say(loggedIn ? "230 Logged in" : "530 Login incorrect");
                    }
                    else if (cmd == "QUIT") { say("221 Bye"); return; }
                    else if (!loggedIn) say("530 Not logged in");
                    else if (cmd == "PWD") say("257 \"/\" is the current directory");
                    else if (cmd == "CWD") say("250 OK");
                    else if (cmd == "TYPE" || cmd == "NOOP" || cmd == "OPTS") say("200 OK");
                    else if (cmd == "SYST") say("215 UNIX Type: L8");
                    else if (cmd == "PASV" || cmd == "EPSV")
                    {
                        if (pasv != null) pasv.Stop();
                        pasv = new TcpListener(addr, 0);
                        pasv.Start();
                        int p = ((IPEndPoint)pasv.LocalEndpoint).Port;
                        say(cmd == "EPSV" ? "229 Entering Extended Passive Mode (|||" + p + "|)"
                            : "227 Entering Passive Mode (" + Ip.Replace('.', ',') + "," + (p >> 8) + "," + (p & 255) + ")");
                    }
                    else if (cmd == "SIZE") say(file != null ? "213 " + file.Length : "550 No such file");
                    else if (cmd == "DELE")
                    {
                        lock (sync) say(Files.Remove(name) ? "250 Deleted" : "550 No such file");
                    }
                    else if (cmd == "STOR" || cmd == "LIST" || cmd == "NLST" || cmd == "RETR")
                    {
                        if (pasv == null) { say("425 Use PASV first"); continue; }
                        if (cmd == "RETR" && file == null) { say("550 No such file"); continue; }
                        if (cmd == "STOR" && name == "") { say("501 No file name"); continue; }
                        say("150 Opening data connection");
                        IAsyncResult ar = pasv.BeginAcceptTcpClient(null, null);
                        if (!ar.AsyncWaitHandle.WaitOne(10000)) { pasv.Stop(); pasv = null; say("425 No data connection"); continue; }
                        using (TcpClient d = pasv.EndAcceptTcpClient(ar))
                        {
                            NetworkStream ds = d.GetStream();
                            if (cmd == "STOR")
                            {
                                var ms = new MemoryStream();
                                ds.CopyTo(ms);
                                lock (sync) Files[name] = ms.ToArray();
                                NoteUpload(name, ms.ToArray(), false);
                            }
                            else
                            {
                                byte[] b = cmd == "RETR" ? file : Encoding.ASCII.GetBytes(Listing(cmd == "NLST"));
                                ds.Write(b, 0, b.Length);
                            }
                        }
                        pasv.Stop();
                        pasv = null;
                        say("226 Transfer complete");
                    }
                    else say("502 Command not implemented");
                }
            }
            finally
            {
                if (pasv != null) pasv.Stop();
            }
        }

        /// <summary>"-rw-rw-rw- 1 owner group size Mon dd yyyy name" lines, or Windows-style ones.</summary>
        string Listing(bool namesOnly)
        {
            var sb = new StringBuilder();
            lock (sync)
                foreach (KeyValuePair<string, byte[]> f in Files)
                    sb.Append(namesOnly ? f.Key : string.Format(CultureInfo.InvariantCulture, WindowsListing
                        ? "{1:MM-dd-yy  hh:mmtt} {0,20} {2}" : "-rw-rw-rw- 1 owner group {0} {1:MMM dd yyyy} {2}",
                        f.Value.Length, DateTime.Now, f.Key)).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Notes a firmware upload for the next restart: a next-gen name "_vX.YY.Z" gives XYY, an .S19 file gives
        /// the "vNNN" text of its S0 header record; an HTTPS upload is firmware whatever its name.
        /// </summary>
        void NoteUpload(string name, byte[] data, bool firmware)
        {
            int version = -1;
            Match m = Regex.Match(name, @"_v(\d+)\.(\d+)\.\d+", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                firmware = true;
                version = int.Parse(m.Groups[1].Value + m.Groups[2].Value);
            }
            else if (name.EndsWith(".S19", StringComparison.OrdinalIgnoreCase))
            {
                firmware = true;
                foreach (string raw in Encoding.ASCII.GetString(data).Split('\n'))
                {
                    string l = raw.Trim();
                    if (!l.StartsWith("S0") || l.Length < 10) continue;
                    var text = new StringBuilder();
                    for (int i = 8; i + 2 < l.Length; i += 2)
                        text.Append((char)Convert.ToByte(l.Substring(i, 2), 16));
                    Match v = Regex.Match(text.ToString(), @"[vV](\d{3})");
                    if (v.Success) version = int.Parse(v.Groups[1].Value);
                    break;
                }
            }
            lock (sync)
                if (firmware)
                {
                    firmwareArrived = true;
                    if (version >= 0) pendingVersion = version;
                }
        }
        #endregion

        #region HTTP 80, HTTPS 443
        void ServeHttps(TcpClient c)
        {
            using (var ssl = new SslStream(c.GetStream()))
            {
                ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                ServeHttp(ssl, true);
            }
        }

        /// <summary>GET or HEAD / answer the device page; over HTTPS, POST /upload/name stores the body and restarts.</summary>
        void ServeHttp(Stream s, bool tls)
        {
            string[] first = (ReadLine(s) ?? "").Split(' ');
            if (first.Length < 2) return;
            var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string l; !string.IsNullOrEmpty(l = ReadLine(s));)
                if (l.IndexOf(':') > 0) h[l.Substring(0, l.IndexOf(':')).Trim()] = l.Substring(l.IndexOf(':') + 1).Trim();
            string method = first[0], path = Uri.UnescapeDataString(first[1]), v;
            if (method == "POST" && tls && path.StartsWith("/upload"))
            {
                if (h.TryGetValue("Expect", out v) && v.ToLowerInvariant() == "100-continue") Send(s, "HTTP/1.1 100 Continue\r\n\r\n");
                byte[] body = ReadBody(s, h);
                string name = path.StartsWith("/upload/") ? path.Substring(8) : "";
                if (body == null || body.Length == 0 || name == "" || name.Contains("/"))
                {
                    Reply(s, 400, "Bad Request", "", false);
                    return;
                }
                lock (sync) Files[name] = body;
                NoteUpload(name, body, true);
                Reply(s, 200, "OK", "", false);
                s.Close();
                RestartSoon();
            }
            else if ((method == "GET" || method == "HEAD") && path == "/")
                Reply(s, 200, "OK", "<html><body><h1>" + Model + " " + Ip + "</h1><p>SER device stand-in, FW " +
                    (Reg(9006) / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + " build " + Reg(9050) + "</p></body></html>", method == "HEAD");
            else
                Reply(s, 404, "Not Found", "", method == "HEAD");
        }

        static void Reply(Stream s, int code, string reason, string body, bool head)
        {
            byte[] b = Encoding.ASCII.GetBytes(body);
            Send(s, "HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: text/html\r\nContent-Length: " + b.Length +
                "\r\nConnection: close\r\n\r\n");
            if (!head) s.Write(b, 0, b.Length);
            s.Flush();
        }

        static void Send(Stream s, string t)
        {
            byte[] b = Encoding.ASCII.GetBytes(t);
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        static byte[] ReadBody(Stream s, Dictionary<string, string> h)
        {
            string v;
            var ms = new MemoryStream();
            if (h.TryGetValue("Content-Length", out v))
            {
                byte[] b = new byte[long.Parse(v)];
                return ReadFull(s, b, 0, b.Length) ? b : null;
            }
            if (!h.TryGetValue("Transfer-Encoding", out v) || v.ToLowerInvariant() != "chunked") return null;
            while (true)
            {
                int size = Convert.ToInt32((ReadLine(s) ?? "0").Split(';')[0].Trim(), 16);
                if (size == 0)
                {
                    while (!string.IsNullOrEmpty(ReadLine(s))) { }
                    return ms.ToArray();
                }
                byte[] b = new byte[size];
                if (!ReadFull(s, b, 0, size)) return null;
                ms.Write(b, 0, size);
                ReadLine(s);
            }
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) >= 0;)
            {
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        static bool ReadFull(Stream s, byte[] b, int at, int count)
        {
            while (count > 0)
            {
                int n = s.Read(b, at, count);
                if (n <= 0) return false;
                at += n;
                count -= n;
            }
            return true;
        }

        /// <summary>A self-signed certificate made once per process (Mono.Security: Mono has no CertificateRequest).</summary>
        static X509Certificate2 MakeCertificate()
        {
            var rsa = new RSACryptoServiceProvider(1024);   // 2048 takes Mono up to seconds; loopback only
            var b = new Mono.Security.X509.X509CertificateBuilder(3);
            b.SerialNumber = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            b.IssuerName = b.SubjectName = "CN=SER device stand-in";
            b.NotBefore = DateTime.UtcNow.AddDays(-1);
            b.NotAfter = DateTime.UtcNow.AddYears(10);
            b.SubjectPublicKey = rsa;
            b.Hash = "SHA256";
            var p12 = new Mono.Security.X509.PKCS12();
            p12.Password = "";
            p12.AddCertificate(new Mono.Security.X509.X509Certificate(b.Sign(rsa)));
            p12.AddPkcs8ShroudedKeyBag(rsa);
            return new X509Certificate2(p12.GetBytes(), "");
        }
        #endregion

        #region TCP 8080, UDP 1000
        /// <summary>Bracketed ASCII commands: [K,1] answers LicenceKey, [RR] restarts; all are logged.</summary>
        void ServeCommand(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            string cmd = "";
            byte[] b = new byte[256];
            while (!cmd.Contains("]"))
            {
                int n = s.Read(b, 0, b.Length);
                if (n <= 0) return;
                cmd += Encoding.ASCII.GetString(b, 0, n);
            }
            Log(cmd);
            if (cmd.StartsWith("[K,1]")) Send(s, LicenceKey);
            else if (cmd.StartsWith("[RR]")) RestartSoon();
        }

        void OnDebug(UdpClient u, byte[] data, IPEndPoint from)
        {
            string m = Encoding.ASCII.GetString(data);
            Log(m);
            if (m == "RESET!") RestartSoon();
        }
        #endregion

        #region NetBurner UDP 20034
        static uint Dw(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }

        static void PutDw(byte[] b, int i, long v) { for (int k = 0; k < 4; k++) b[i + k] = (byte)(v >> (24 - 8 * k)); }

        /// <summary>
        /// Update records (key "BURN", type 65): start, data, execute, reboot, each acknowledged with the same key
        /// and random record number; a data ack carries the next address expected. A 153-byte "BURN" 'R' find
        /// command gets a discovery record (NB_DeviceDataRecord layout).
        /// </summary>
        void OnNetBurner(UdpClient u, byte[] d, IPEndPoint from)
        {
            if (d.Length < 20 || Dw(d, 0) != 0x4255524E) return;
            if (d[4] == 'R')
            {
                byte[] r = new byte[153];
                PutDw(r, 0, 0x4E455442);
                r[4] = (byte)'R';
                BitConverter.GetBytes(148).CopyTo(r, 5);
                addr.GetAddressBytes().CopyTo(r, 9);
                r[13] = 255;
                for (int i = 0; i < 6; i++) r[112 + i] = (byte)Reg(9042 + i);
                addr.GetAddressBytes().CopyTo(r, 131);
                string tail = Model + "\0" + "v" + (Reg(9006) / 100.0).ToString("0.00", CultureInfo.InvariantCulture) + " b" + Reg(9050) + "\0";
                byte[] all = new byte[153 + tail.Length];
                r.CopyTo(all, 0);
                Encoding.ASCII.GetBytes(tail).CopyTo(all, 153);
                u.Send(all, all.Length, from);
                return;
            }
            if (d[4] != 65) return;
            lock (sync)
                if (NetBurnerRecordsToLose > 0)
                {
                    NetBurnerRecordsToLose--;
                    Commands.Add("NB lost");
                    return;
                }
            int action = d[5], result = 0;
            long address = Dw(d, 12), len = Dw(d, 16), ack = address;
            lock (sync)
            {
                if (action == 1)
                {
                    nbBase = nbNext = address;
                    nbImage = new byte[len];
                    Commands.Add("NB start " + address + " " + len);
                }
                else if (nbImage == null) return;
                else if (action == 2)
                {
                    int n = (int)Math.Min(len, d.Length - 20);
                    if (address == nbNext && address + n <= nbBase + nbImage.Length)
                    {
                        Array.Copy(d, 20, nbImage, address - nbBase, n);
                        nbNext = address + n;
                    }
                    else if (address != nbNext) result = 7;   // out of sequence: ack says where to go on
                    ack = nbNext;
                    Commands.Add("NB data " + address + " " + n);
                }
                else if (action == 3 || action == 4)
                {
                    long sum = 0;
                    for (int i = 0; i + 3 < nbImage.Length; i += 4) sum += Dw(nbImage, i);
                    result = (sum & 0xFFFFFFFF) == len && nbNext == nbBase + nbImage.Length ? 0 : 6;
                    Commands.Add((action == 3 ? "NB execute " : "NB reboot ") + len);
                    if (result == 0) firmwareArrived = true;
                }
                else return;
            }
            Thread.Sleep(100);  // lets the sender close its one-shot socket on the same port first
            byte[] a = new byte[24];
            PutDw(a, 0, 0x4255524E);
            a[4] = 65;
            a[5] = (byte)result;
            Array.Copy(d, 8, a, 8, 4);
            PutDw(a, 12, ack);
            u.Send(a, a.Length, from);
            if (action == 4 && result == 0) RestartSoon();
        }
        #endregion
    }
}
