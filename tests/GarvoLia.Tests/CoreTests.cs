using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // The library calls that need no device.
    public class CoreTests
    {
        [Theory]
        [InlineData("-features:abc", false, "abc")]
        [InlineData("/features", false, null)]
        [InlineData("-features+x", false, "+x")]
        [InlineData("-Features", true, null)]
        public void Clp_ParsesKnownSwitchesAndReportsUnknownOnes(string arg, bool error, string value)
        {
            Hashtable table = new Hashtable();
            // The return value is the error flag. The empty and "plain" entries raise none, and
            // the capitalised switch is reported as unknown, so switch names are case sensitive.
            Assert.Equal(error, CLP.ParseArgumentList(new[] { "", "plain", arg }, ref table));
            Assert.Equal(!error, table.ContainsKey("features"));
            // The value is whatever follows the name. A colon is dropped, other text such as "+x"
            // is kept, and a bare switch stores null.
            Assert.Equal(value, table["features"]);
        }

        [Fact]
        public void Security_SecureStringRoundTripsUnderThisUser()
        {
            string sealedText = ZENLELIX_Security.EncryptString(ZENLELIX_Security.ToSecureString("Pa55 w\u00f6rd"));
            Assert.DoesNotContain("Pa55", sealedText);
            Assert.Equal("Pa55 w\u00f6rd", ZENLELIX_Security.ToInsecureString(ZENLELIX_Security.DecryptString(sealedText)));
            // A string that is not valid base64 decrypts to an empty secure string rather than
            // throwing.
            Assert.Equal(0, ZENLELIX_Security.DecryptString("not base64!").Length);
        }

        [Fact]
        public void NbDeviceRecord_BuildsFindCommandAndDecodesReply()
        {
            byte[] find = NB_DeviceDataRecord.GetFindCommand();
            // 153 bytes is the 5-byte tag plus the 148-byte data length that the reply carries at
            // offset 5.
            Assert.Equal(153, find.Length);
            Assert.Equal("BURNR", Encoding.ASCII.GetString(find, 0, 5));

            byte[] reply = new byte[153];
            Encoding.ASCII.GetBytes("NETBR").CopyTo(reply, 0);
            BitConverter.GetBytes(148u).CopyTo(reply, 5);
            // The MAC sits at offset 112 and the IPv4 address at 131. The name and app follow the
            // fixed block as null-terminated ASCII strings.
            new byte[] { 0x00, 0x03, 0xF4, 0x01, 0x02, 0xAB }.CopyTo(reply, 112);
            new byte[] { 127, 0, 0, 20 }.CopyTo(reply, 131);
            NB_DeviceDataRecord rec = new NB_DeviceDataRecord(reply.Concat(Encoding.ASCII.GetBytes("SER-3200\0CyTime\0")).ToArray());
            Assert.True(rec.HasData());
            Assert.Equal(148u, rec.GetDataLength());
            Assert.Equal("127.0.0.20", rec.IPAddress);
            Assert.Equal("00-03-F4-01-02-AB", rec.MACAddress);
            Assert.Equal("SER-3200", rec.Name);
            Assert.Equal("CyTime", rec.App);

            // A buffer shorter than the fixed block has no data, and its text fields come back
            // empty rather than null.
            NB_DeviceDataRecord shortRec = new NB_DeviceDataRecord(new byte[20]);
            Assert.False(shortRec.HasData());
            Assert.Equal("", shortRec.Name);
        }

        [Theory]
        [InlineData(".csv")]
        [InlineData(".txt")]
        [InlineData(".xml")]
        public void SerConfig_ExportThenImportGivesTheSameList(string ext)
        {
            ser_config cfg = new ser_config();
            cfg._ipaddresses.AddRange(new[] { "127.0.0.20", "127.0.0.21", "127.0.0.22" });
            string path = Path.Combine(Path.GetTempPath(), "serlist_" + Guid.NewGuid().ToString("N") + ext);
            try
            {
                Assert.True(ser_config.Export(cfg, path));
                Assert.Equal(cfg._ipaddresses, ser_config.Import(path)._ipaddresses);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void SerConfig_FileWithoutAddressImportsNullAndUnknownExtensionIsRefused()
        {
            string path = Path.Combine(Path.GetTempPath(), "serlist_" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path + ".txt", "device list\nserver, 999.0.0.1,\n");
            try
            {
                Assert.Null(ser_config.Import(path + ".txt"));
                ser_config cfg = new ser_config();
                cfg._ipaddresses.Add("127.0.0.20");
                // The format follows the extension, and an unknown one is refused before any file
                // is written.
                Assert.False(ser_config.Export(cfg, path + ".dat"));
                Assert.False(File.Exists(path + ".dat"));
            }
            finally { File.Delete(path + ".txt"); }
        }

        [Fact]
        public void ProgressStatus_WaitRunsOutOrStopsOnCancel()
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            Stopwatch sw = Stopwatch.StartNew();
            Assert.True(ProgressStatus.Wait(worker, 100));
            // Running out of time returns true. Checking for 95 rather than 100 leaves room for
            // timer granularity.
            Assert.True(sw.ElapsedMilliseconds >= 95);

            bool waited = true;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.DoWork += (s, e) => { waited = ProgressStatus.Wait(worker, 20000); done.Set(); };
            sw.Restart();
            worker.RunWorkerAsync();
            // Cancelling after 100 ms must end the 20 s wait early, with false.
            Thread.Sleep(100);
            worker.CancelAsync();
            Assert.True(done.WaitOne(5000));
            Assert.False(waited);
            Assert.True(sw.ElapsedMilliseconds < 5000);

            ProgressStatus status = new ProgressStatus(ProgressStatus.ProgressCommand.Copy, "127.0.0.20", "");
            status.OnProgressCanceled();    // nobody listening: nothing happens
            ProgressCanceledEventArgs seen = null;
            status.ProgressCanceledEvent += (s, pe) => seen = pe;
            status.OnProgressCanceled();
            Assert.True(seen.Canceled);
        }

        [Fact]
        public void ThreadedBindingList_RaisesChangesOnTheUiThreadThatBuiltIt()
        {
            ThreadedBindingList<string> list = null;
            Form form = null;
            int uiThread = 0;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new Form { ShowInTaskbar = false };
                form.Load += (s, e) =>
                {
                    // The list is created in Load so that its constructor runs on the thread that
                    // runs the message loop.
                    list = new ThreadedBindingList<string>();
                    uiThread = Thread.CurrentThread.ManagedThreadId;
                    ready.Set();
                };
                Application.Run(form);
            });
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.WaitOne(20000));

            var seen = new System.Collections.Concurrent.ConcurrentQueue<Tuple<ListChangedType, int>>();
            // Three changes are expected: two adds and one reset.
            CountdownEvent changes = new CountdownEvent(3);
            list.ListChanged += (s, e) => { seen.Enqueue(Tuple.Create(e.ListChangedType, Thread.CurrentThread.ManagedThreadId)); changes.Signal(); };
            list.Add("127.0.0.20");         // sent: raised before Add returns
            Assert.Single(seen);
            list.Add("127.0.0.21");
            list.ResetItem(0);              // ItemChanged is posted
            Assert.True(changes.Wait(10000));
            // Closing the form ends Application.Run, so the thread can be joined.
            form.Invoke((Action)form.Close);
            Assert.True(ui.Join(10000));

            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemAdded, ListChangedType.ItemChanged }, seen.Select(t => t.Item1).ToArray());
            // Every event arrives on the UI thread, even though the test thread made the changes.
            Assert.All(seen, t => Assert.Equal(uiThread, t.Item2));
        }
    }
}
