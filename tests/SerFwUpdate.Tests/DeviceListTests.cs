// Device list jobs of FormMainApp (add, import, export, refresh, clear, delete, select all, open) and the row
// status rules, driven through the form's own handlers under Xvfb against stand-in devices (127.0.0.40-127.0.0.59).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarvoLia;
using SerDeviceStub;
using Xunit;

namespace SerFwUpdate.Tests
{
    /// <summary>Stand-in devices and the form state the device list tests read.</summary>
    public static class Rows
    {
        public static SerDevice Device(string ip, string model = "SER-3200")
        {
            SerDevice d = new SerDevice(ip, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", model + ".txt"));
            d.Start();
            return d;
        }

        /// <summary>Stands for a chosen package: model, version and space required as Browse shows them.</summary>
        public static void Package(FormMainApp f, string model, string fw, string space)
        {
            Ui.Field<TextBox>(f, "textBoxModel").Text = model;
            Ui.Field<TextBox>(f, "textBoxFWVersion").Text = fw;
            Ui.Field<TextBox>(f, "textBoxSpaceRequired").Text = space;
        }

        public static DataGridView Grid(FormMainApp f) { return Ui.Field<DataGridView>(f, "dataGridView1"); }
        public static ThreadedBindingList<SER_Device_Update> List(FormMainApp f) { return Ui.Field<ThreadedBindingList<SER_Device_Update>>(f, "_tbl"); }
        public static string[] Ips(FormMainApp f) { return List(f).Select(r => r.Ip).ToArray(); }
        /// <summary>
        /// Pumps pending messages first, so the grid shows list changes that are still queued.
        /// </summary>
        public static string Status(FormMainApp f, int row) { Application.DoEvents(); return (string)Grid(f).Rows[row].Cells["DGVC_Status"].Value; }
        public static bool Yellow(FormMainApp f, int row, string column) { return Grid(f).Rows[row].Cells[column].Style.BackColor == Color.Yellow; }
        /// <summary>
        /// Column 0 is the check box column. A read-only check cell is a row that cannot be chosen.
        /// </summary>
        public static bool Selectable(FormMainApp f, int row) { return !Grid(f).Rows[row].Cells[0].ReadOnly; }
    }

    /// <summary>
    /// Every UI test class joins this collection so they run one at a time on the shared UI thread.
    /// </summary>
    [Collection("UI")]
    public class DeviceListTests
    {
        [Fact]
        public void AddByIp_QueriesTheDevice_AndAMatchingOneIsSelectable()
        {
            using (Rows.Device("127.0.0.40"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    // a bad address keeps the dialog open with a message (clicked later, as the message
                    // box would block the answering timer); then the right one
                    Ui.Answer(d => d is FormAddIp, d => { ((FormAddIp)d).textBoxIPAddress.Text = "127.0.0"; d.BeginInvoke((Action)(() => Ui.ClickButton(d, "OK"))); });
                    // Answers are taken in queue order. The dialog is still open after the bad
                    // address, so a later tick gives it this answer.
                    Ui.Answer(d => d is FormAddIp, d => { ((FormAddIp)d).textBoxIPAddress.Text = "127.0.0.40"; Ui.ClickButton(d, "OK"); });
                    Ui.Click(f, "buttonFind");

                    Assert.Contains(Ui.Messages, m => m.Contains("valid IPv4 address"));
                    SER_Device_Update row = Rows.List(f).Single();
                    Assert.Equal(new[] { "127.0.0.40", "C0-83-59-E1-00-21", "200001", "SER-3200", "12", "2.10 Build 3", "4,194,304" },
                        new[] { row.Ip, row.Mac, row.Serial, row.Model, row.Hw, row.Fw, row.Freespace });
                    Assert.Equal(SER_Device_Update.UpdateStatus.Not_Selected, row.Updatestatus);
                    Assert.Equal("", Rows.Status(f, 0));
                    Assert.True(Rows.Selectable(f, 0));
                });
        }

        /// <summary>
        /// Package 2.05 below device 2.10 fails FW, and so does device 0.50 under package 2.20. A
        /// required space equal to the free 4,194,304 already fails. Several failures are listed in
        /// the order Model, FW, Free Space.
        /// </summary>
        [Theory]
        [InlineData("SER-2408", "2.20", "1,000", 210, "Not Supported: Model", "DGVC_Model")]
        [InlineData("SER-3200", "2.05", "1,000", 210, "Not Supported: FW", "DGVC_FW")]
        [InlineData("SER-3200", "2.20", "1,000", 50, "Not Supported: FW", "DGVC_FW")]
        [InlineData("SER-3200", "2.20", "4,194,304", 210, "Not Supported: Free Space", "DGVC_FreeSpace")]
        [InlineData("SER-2408", "2.05", "5,000,000", 210, "Not Supported: Model,FW,Free Space", "DGVC_Model,DGVC_FW,DGVC_FreeSpace")]
        public void AddByIp_NotSupported_NamesOnlyTheFailingChecks(string model, string fw, string space, int deviceFw, string status, string yellow)
        {
            using (SerDevice d = Rows.Device("127.0.0.41"))
            {
                // Register 9006 holds the device firmware in hundredths, so 210 reads as 2.10.
                d.Registers[9006] = (ushort)deviceFw;
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, model, fw, space);
                    f.AddIpToView("127.0.0.41");

                    Assert.Equal(status, Rows.Status(f, 0));
                    Assert.Equal(status, Rows.List(f)[0].StatusString);
                    Assert.Equal(SER_Device_Update.UpdateStatus.Not_Allowed, Rows.List(f)[0].Updatestatus);
                    Assert.False(Rows.Selectable(f, 0));
                    // A refused row turns grey, and only the cells of the failing checks turn
                    // yellow.
                    Assert.Equal(Color.LightGray, Rows.Grid(f).Rows[0].DefaultCellStyle.BackColor);
                    foreach (string c in new[] { "DGVC_Model", "DGVC_FW", "DGVC_FreeSpace" })
                        Assert.Equal(yellow.Split(',').Contains(c), Rows.Yellow(f, 0, c));
                });
            }
        }

        [Fact]
        public void AddByIp_NobodyAnswers_NoComms_AndTheSameIpTwiceSelectsTheFirstRow()
        {
            using (Rows.Device("127.0.0.42"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    f.AddIpToView("127.0.0.42");
                    // Nothing answers at .43, so it becomes a No Comms row with all three check
                    // cells yellow.
                    f.AddIpToView("127.0.0.43");
                    // Spaces around the address are trimmed. A duplicate is not added again; the
                    // existing row is selected instead.
                    f.AddIpToView(" 127.0.0.42 ");

                    Assert.Equal(new[] { "127.0.0.42", "127.0.0.43" }, Rows.Ips(f));
                    Assert.Equal(0, Rows.Grid(f).SelectedRows.Cast<DataGridViewRow>().Single().Index);
                    Assert.Equal("No Comms", Rows.Status(f, 1));
                    Assert.Equal(SER_Device_Update.UpdateStatus.Not_Allowed, Rows.List(f)[1].Updatestatus);
                    Assert.False(Rows.Selectable(f, 1));
                    Assert.True(Rows.Yellow(f, 1, "DGVC_Model") && Rows.Yellow(f, 1, "DGVC_FW") && Rows.Yellow(f, 1, "DGVC_FreeSpace"));
                });
        }

        [Theory]
        [InlineData(".csv")]
        [InlineData(".txt")]
        [InlineData(".xml")]
        public void ExportThenImport_RoundTripsTheList(string ext)
        {
            // The unique name keeps parallel runs apart. The extension picks the export format.
            string file = Path.Combine(Path.GetTempPath(), "ser-list-" + Guid.NewGuid().ToString("N") + ext);
            try
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    f.AddIpToView("127.0.0.44");
                    f.AddIpToView("127.0.0.45");
                    Ui.AnswerFile(file);
                    Ui.Click(f, "buttonExport");
                    Assert.True(File.Exists(file));

                    // This row is gone after the import, which shows that import replaces the list
                    // rather than appending to it.
                    f.AddIpToView("127.0.0.46");
                    Ui.AnswerFile(file);
                    Ui.Click(f, "buttonImport");

                    Assert.Equal(new[] { "127.0.0.44", "127.0.0.45" }, Rows.Ips(f));
                    Assert.Equal(2, Rows.Grid(f).Rows.Count);
                    Assert.Equal("No Comms", Rows.Status(f, 1));
                });
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Import_FileWithoutAddress_GivesTheMessage()
        {
            string file = Path.Combine(Path.GetTempPath(), "ser-list-" + Guid.NewGuid().ToString("N") + ".txt");
            // A file with text in it but no IPv4 address anywhere.
            File.WriteAllText(file, "no address here\n");
            try
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Ui.AnswerFile(file);
                    Ui.Click(f, "buttonImport");
                    Assert.Contains(Ui.Messages, m => m.Contains("No IP address found"));
                });
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Refresh_QueriesEveryDeviceAgain()
        {
            using (SerDevice d = Rows.Device("127.0.0.47"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    f.AddIpToView("127.0.0.47");
                    // The firmware changes after the row was added, so only Refresh can show 2.15
                    // Build 7; register 9050 holds the build.
                    d.Registers[9006] = 215;
                    d.Registers[9050] = 7;
                    Ui.Click(f, "buttonRefresh");
                    Assert.Equal("2.15 Build 7", Rows.List(f).Single().Fw);
                    Assert.Equal("2.15 Build 7", Rows.Grid(f).Rows[0].Cells["DGVC_FW"].Value);
                });
        }

        [Fact]
        public void Clear_Delete_AndHeaderCheckBox()
        {
            using (Rows.Device("127.0.0.48"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    f.AddIpToView("127.0.0.48");
                    f.AddIpToView("127.0.0.49");
                    f.AddIpToView("127.0.0.50");

                    // the header check box checks only the selectable row, and clears it again
                    CheckBox header = Ui.Field<CheckBox>(f, "m_ColumnCheckbox");
                    // Only .48 has a device behind it; .49 and .50 are No Comms and cannot be
                    // checked.
                    header.Checked = true;
                    Assert.Equal(new[] { true, false, false }, Rows.List(f).Select(r => r.Checked));
                    header.Checked = false;
                    Assert.All(Rows.List(f), r => Assert.False(r.Checked));

                    // Delete removes the selected row
                    DataGridView grid = Rows.Grid(f);
                    grid.ClearSelection();
                    grid.Rows[1].Selected = true;
                    // The key handler is called directly. Delete removes the selected row from
                    // both the list and the grid.
                    Ui.Call(f, "dataGridView1_KeyDown", grid, new KeyEventArgs(Keys.Delete));
                    Assert.Equal(new[] { "127.0.0.48", "127.0.0.50" }, Rows.Ips(f));
                    Assert.Equal(2, grid.Rows.Count);

                    // Clear asks first
                    Ui.AnswerMessage("Are you sure?", "No");
                    Ui.Click(f, "buttonClear");
                    Assert.Equal(2, grid.Rows.Count);
                    Ui.AnswerMessage("Are you sure?", "Yes");
                    Ui.Click(f, "buttonClear");
                    Assert.Empty(Rows.List(f));
                    Assert.Equal(0, grid.Rows.Count);
                });
        }

        [Fact]
        public void CtrlO_HandsEachSelectedAddressToTheUrlHandler()
        {
            string log = Path.Combine(Path.GetTempPath(), "ser-url-" + Guid.NewGuid().ToString("N") + ".log");
            string links = UrlHandler.OnPath(log, "127.0.0.51", "127.0.0.52");
            try
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    f.AddIpToView("127.0.0.51");
                    f.AddIpToView("127.0.0.52");
                    Rows.Grid(f).SelectAll();
                    Ui.Call(f, "dataGridView1_KeyDown", Rows.Grid(f), new KeyEventArgs(Keys.Control | Keys.O));
                    // No message box means opening the addresses raised no error.
                    Assert.Empty(Ui.Messages);
                    // The handler runs as separate processes, so this pumps and waits up to 10 s.
                    // Their order is not fixed, which is why the lines are sorted.
                    Assert.True(Ui.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 10000));
                    Assert.Equal(new[] { "http://127.0.0.51", "http://127.0.0.52" }, File.ReadAllLines(log).OrderBy(l => l));
                });
            }
            finally
            {
                UrlHandler.Off(links);
                File.Delete(log);
            }
        }

        [Fact]
        public void StatusRules_NotAllowedRowKeepsItsStatusUntilItsChecksPass()
        {
            using (Rows.Device("127.0.0.53"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.05", "1,000");
                    f.AddIpToView("127.0.0.53");
                    SER_Device_Update row = Rows.List(f)[0];

                    // a new package clears every status, an update queues checked rows: a refused row stays refused
                    f.ClearStatus(true);
                    row.SetStatus(SER_Device_Update.UpdateStatus.Pending, "Pending...");
                    f.ResetRestartProgress();
                    Assert.Equal(SER_Device_Update.UpdateStatus.Not_Allowed, row.Updatestatus);
                    Assert.Equal("Not Supported: FW", Rows.Status(f, 0));

                    // once the checks pass it is selectable again, and a cancelled update marks it Failed
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    // Refresh runs the checks again against the new package.
                    Ui.Click(f, "buttonRefresh");
                    Assert.Equal(SER_Device_Update.UpdateStatus.Not_Selected, row.Updatestatus);
                    Assert.Equal("", Rows.Status(f, 0));
                    Assert.True(Rows.Selectable(f, 0) && !Rows.Yellow(f, 0, "DGVC_FW"));
                    row.SetStatus(SER_Device_Update.UpdateStatus.Pending, "Pending...");
                    f.ResetRestartProgress();
                    // Cancelling a queued update moves an allowed row to Failed. A refused row
                    // goes back to Not_Allowed.
                    Assert.Equal(SER_Device_Update.UpdateStatus.Failed, row.Updatestatus);
                    Assert.Equal("Update canceled.", Rows.Status(f, 0));
                });
        }
    }

    /// <summary>
    /// Puts the stand-in URL handler (stubs/bin/xdg-open) on PATH. Mono 6.8 runs "http://ip" as the
    /// program "http:/ip" found on PATH rather than xdg-open, so each address also gets a link of that
    /// name to the stand-in in a temporary folder put before it.
    /// </summary>
    public static class UrlHandler
    {
        /// <summary>
        /// The PATH as it was before OnPath, restored by Off. Only one handler setup can be active
        /// at a time.
        /// </summary>
        static string _path;

        public static string OnPath(string log, params string[] ips)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until a stubs/bin/xdg-open is found.
            while (!File.Exists(Path.Combine(dir, "stubs", "bin", "xdg-open")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string bin = Path.Combine(dir, "stubs", "bin");
            string links = Path.Combine(Path.GetTempPath(), "ser-url-links-" + Guid.NewGuid().ToString("N"));
            // The "http:" folder makes "http:/ip" resolve to links/http:/ip when PATH is searched.
            Directory.CreateDirectory(Path.Combine(links, "http:"));
            foreach (string ip in ips)
                System.Diagnostics.Process.Start("ln", string.Format("-s \"{0}\" \"{1}\"", Path.Combine(bin, "xdg-open"), Path.Combine(links, "http:", ip))).WaitForExit();
            _path = Environment.GetEnvironmentVariable("PATH");
            // The links come first, then the stub folder, ahead of the old PATH; ':' is the Linux
            // separator.
            Environment.SetEnvironmentVariable("PATH", links + ":" + bin + ":" + _path);
            Environment.SetEnvironmentVariable("SER_URL_LOG", log);
            return links;
        }

        public static void Off(string links)
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            // Setting the variable to null removes it.
            Environment.SetEnvironmentVariable("SER_URL_LOG", null);
            Directory.Delete(links, true);
        }
    }
}
