using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // NetBurner firmware update over UDP 20034 (S19 file read by S19Blob), as a caller with IUpdateNotify runs it.
    public class NetBurnerTests
    {
        const string Ip = "127.0.0.29";

        class Notify : NetBurnerUpdate.IUpdateNotify
        {
            public readonly ConcurrentQueue<int> Percent = new ConcurrentQueue<int>();
            public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<int> States = new ConcurrentQueue<int>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object Result;
            public void SetPercentDone(int done) { Percent.Enqueue(done); }
            public void NotifyError(string message, int cause) { Errors.Enqueue(cause + ":" + message); }
            public bool ShouldAbort() { return false; }
            public void UpdateComplete(object result) { Result = result; Done.Set(); }
            public void ReportState(int state) { States.Enqueue(state); }
        }

        /// <summary>
        /// The count byte covers the body plus the checksum. The checksum is the complement of the
        /// low byte of count plus body. For a body {0x00, 0x10}: count 3, sum 0x13, checksum 0xEC.
        /// </summary>
        static string Record(char type, IEnumerable<byte> body)
        {
            byte[] b = body.ToArray();
            int sum = b.Length + 1 + b.Sum(x => x);
            return "S" + type + (b.Length + 1).ToString("X2") + string.Concat(b.Select(x => x.ToString("X2"))) + (~sum & 0xFF).ToString("X2");
        }

        /// <summary>
        /// S3 and S7 records carry a four-byte big-endian address.
        /// </summary>
        static byte[] BigEndian(long v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        // The second run loses the first record on the way, so it completes only by sending it again
        [Theory]
        [InlineData(false, "NB execute ", 0)]
        [InlineData(true, "NB reboot ", 1)]
        public void CoreUpdateAction_SendsTheWholeS19AndCompletes(bool reboot, string last, int lost)
        {
            const long start = 0x00100000;
            // 1001 bytes is not a multiple of 4, so the update pads to 1004, as the "NB start"
            // line expects.
            byte[] data = Enumerable.Range(0, 1001).Select(i => (byte)(i * 7)).ToArray();
            var lines = new List<string> { Record('0', new byte[] { 0, 0 }.Concat(Encoding.ASCII.GetBytes("SER_SP_B v106"))) };
            // 32-byte records: 31 full ones and a last one of 9 bytes.
            for (int i = 0; i < data.Length; i += 32)
                lines.Add(Record('3', BigEndian(start + i).Concat(data.Skip(i).Take(32))));
            lines.Add(Record('7', BigEndian(start)));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");

            // The expected checksum sums the padded data as big-endian 32-bit words and keeps the
            // low 32 bits.
            byte[] padded = data.Concat(new byte[3]).ToArray();
            long sum = 0;
            for (int i = 0; i < padded.Length; i += 4)
                sum += (uint)(padded[i] << 24 | padded[i + 1] << 16 | padded[i + 2] << 8 | padded[i + 3]);
            try
            {
                using (var dev = Device.Start(Ip))
                {
                    dev.NetBurnerRecordsToLose = lost;
                    Notify n = new Notify();
                    // Replies and timeouts handled in order, so a late timeout can't send a record twice
                    Assert.True(Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new InlineContext()); return NetBurnerUpdate.CoreUpdateAction(n, Ip, file, reboot, null, null); }).Result);
                    Assert.True(n.Done.WaitOne(20000), string.Join(" | ", dev.Log()));
                    Assert.Equal(true, n.Result);
                    Assert.Empty(n.Errors);
                    // Progress is truncated: 470 / 1004 gives 46 and 940 / 1004 gives 93.
                    Assert.Equal(new[] { 0, 46, 93, 100 }, n.Percent);
                    Assert.Equal((int)NetBurnerUpdate.Update_State.Complete, n.States.Last());
                    // Data goes in blocks of up to 470 bytes: 470 + 470 + 64 = 1004. Each dropped
                    // record logs one "NB lost" first.
                    Assert.Equal(Enumerable.Repeat("NB lost", lost).Concat(new[] { "NB start " + start + " 1004", "NB data " + start + " 470", "NB data " + (start + 470) + " 470",
                        "NB data " + (start + 940) + " 64", last + (sum & 0xFFFFFFFF) }), dev.Log());
                    if (reboot)
                        dev.WaitFor(d => d.Restarts == 1);
                }
            }
            finally { File.Delete(file); }
        }

        /// <summary>
        /// Each bad file is refused before anything is sent. The only report is one Cause_Badfile
        /// error, and UpdateComplete is never called.
        /// </summary>
        [Theory]
        [InlineData("ZenraVel firmware notes\r\nnot an S-record file\r\n")]
        [InlineData(null)]
        [InlineData("S3090010000001020305DC\r\n")]                            // a data byte that fails the checksum
        [InlineData("S3090010000001020304DC\r\nS309000FFFF001020304EE\r\n")]  // a record below the first one
        public void CoreUpdateAction_RefusesAFileThatIsNotAValidS19(string text)
        {
            // A fresh name that the null row never creates, so that row covers a missing file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".S19");
            if (text != null) File.WriteAllText(file, text);
            try
            {
                Notify n = new Notify();
                Assert.False(NetBurnerUpdate.CoreUpdateAction(n, Ip, file, true, null, null));
                Assert.Equal(new[] { (int)NetBurnerUpdate.UpdateNotifyCause.Cause_Badfile + ":Failed to open and convert File:" + file }, n.Errors);
                // Done staying unset shows that no completion is reported after the refusal.
                Assert.False(n.Done.WaitOne(300));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CoreUpdateAction_ReportsAFailureWhenItCannotListenOnTheUpdatePort()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "S3090010000001020304DC\r\n");
            // Held without address reuse, so the update's listener on port 20034 of every address can't bind
            using (var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                holder.Bind(new IPEndPoint(IPAddress.Parse(Device.Nobody), NetBurnerUpdate.UDP_NETBURNERID_PORT));
                Notify n = new Notify();
                // Starting the update succeeds. The bind failure comes later, through NotifyError
                // and UpdateComplete(false).
                Assert.True(NetBurnerUpdate.CoreUpdateAction(n, Device.Nobody, file, false, null, null));
                Assert.True(n.Done.WaitOne(5000));
                Assert.Equal(false, n.Result);
                Assert.StartsWith((int)NetBurnerUpdate.UpdateNotifyCause.Cause_NetWorkError + ":Send failed", n.Errors.Single());
            }
            File.Delete(file);
        }
    }
}
