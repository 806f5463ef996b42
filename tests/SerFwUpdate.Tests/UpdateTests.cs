using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GarvoLia;
using SerDeviceStub;
using SerFwUpdate.File_Support;
using Xunit;

namespace SerFwUpdate.Tests
{
    [Collection("UI")]
    public class UpdateTests
    {
        private static string DeviceFile(string model)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", model + ".txt");
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // An S-record with its count and checksum
        private static string SRecord(string type, int address, byte[] data)
        {
            // The count byte covers the two address bytes, the data and the checksum, so 32 data
            // bytes give 0x23. Only the low 16 bits of the address are written.
            byte[] rec = new byte[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            // The checksum is the ones' complement of the low byte of the sum of count, address
            // and data bytes. The int sum is cut to a byte by the cast.
            byte sum = (byte)~rec.Aggregate(0, (a, b) => a + b);
            // BitConverter gives upper-case pairs joined by dashes, so removing the dashes leaves
            // the plain hex digits of the record.
            return type + BitConverter.ToString(rec).Replace("-", "") + sum.ToString("X2");
        }

        /// <summary>
        /// A legacy package: SER_SP_B.S19 whose S0 header names the version, and LOAD_SP.TXT with its
        /// CRC-32 and size, each changed by the given amounts.
        /// </summary>
        private static string LegacyPackage(string name, string version, uint crcDelta = 0, long sizeDelta = 0)
        {
            string src = TempDir();
            // The S0 data carries "SER_SP_B v215", which the form shows as "2.15". The records are
            // CRLF-separated and the text ends with a CRLF.
            string s19 = string.Join("\r\n", SRecord("S0", 0, Encoding.ASCII.GetBytes("SER_SP_B " + version)),
                SRecord("S1", 0x1000, Enumerable.Range(0, 32).Select(i => (byte)i).ToArray()), SRecord("S9", 0x1000, new byte[0])) + "\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(s19);
            File.WriteAllBytes(Path.Combine(src, "SER_SP_B.S19"), bytes);
            // The CRC is taken over the exact bytes written. A non-zero crcDelta makes it disagree
            // with the file, and uint addition wraps.
            uint crc = Checksum.ComputeCrc32_Reversed(0, bytes, (uint)bytes.Length) + crcDelta;
            // Both lines use the same key: the first holds the CRC as 8 hex digits and the second
            // the size in decimal. sizeDelta skews the size.
            File.WriteAllText(Path.Combine(src, "LOAD_SP.TXT"), string.Format("SER_SP_B.S19={0:X8}\r\nSER_SP_B.S19={1}\r\n", crc, bytes.Length + sizeDelta));
            // The zip goes in its own directory so the archive is not inside the folder being
            // packed.
            string zip = Path.Combine(TempDir(), name);
            ZipFile.CreateFromDirectory(src, zip);
            return zip;
        }

        private static void SelectPackage(FormMainApp f, string path)
        {
            Ui.AnswerFile(path);
            Ui.Click(f, "buttonSelectFW");
        }

        private static SER_Device_Update Row(FormMainApp f, int index)
        {
            return Ui.Field<ThreadedBindingList<SER_Device_Update>>(f, "_tbl")[index];
        }

        private static SerDevice Device(string ip, string model)
        {
            SerDevice dev = new SerDevice(ip, DeviceFile(model));
            dev.RestartMilliseconds = 1500;
            dev.Start();
            return dev;
        }

        [Fact]
        public void SelectingALegacyPackageShowsModelVersionAndSizeAndOpensStepTwo()
        {
            // The model and version come from both the zip name and the S0 header. The refusal
            // cases change only the name while the header stays v215.
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            Ui.Run(() =>
            {
                FormMainApp f = Ui.NewMain();
                SelectPackage(f, zip);
                Assert.Empty(Ui.Messages);
                Assert.Equal(SER_Device_Update.SER_MODEL_3200, Ui.Field<TextBox>(f, "textBoxModel").Text);
                Assert.Equal("2.15", Ui.Field<TextBox>(f, "textBoxFWVersion").Text);
                string extract = Ui.Field<string>(f, "_FwExtractPath");
                // The space required is the total size of the extracted files, formatted with the
                // culture's group separators.
                long size = new DirectoryInfo(extract).GetFiles().Sum(fi => fi.Length);
                Assert.Equal(string.Format("{0:n0}", size), Ui.Field<TextBox>(f, "textBoxSpaceRequired").Text);
                Assert.True(Ui.Field<Button>(f, "buttonFind").Enabled);
                f.Close();
                // Closing the form deletes the extraction directory.
                Assert.False(Directory.Exists(extract));
            });
        }

        [Fact]
        public void SelectingANextGenPackageCopiesItAndNeedsTwiceItsSize()
        {
            string file = Path.Combine(TempDir(), "SER-32e_FW_Update_v1.05.2.bin");
            File.WriteAllBytes(file, new byte[5000]);
            Ui.Run(() =>
            {
                FormMainApp f = Ui.NewMain();
                SelectPackage(f, file);
                Assert.Equal(SER_Device_Update.SER_MODEL_32e, Ui.Field<TextBox>(f, "textBoxModel").Text);
                // Only the first two parts of "v1.05.2" are shown.
                Assert.Equal("1.05", Ui.Field<TextBox>(f, "textBoxFWVersion").Text);
                // A 5000-byte next-gen file needs 10,000 bytes: one copy in the extraction folder
                // plus room for another.
                Assert.Equal(string.Format("{0:n0}", 10000), Ui.Field<TextBox>(f, "textBoxSpaceRequired").Text);
                Assert.True(File.Exists(Path.Combine(Ui.Field<string>(f, "_FwExtractPath"), Path.GetFileName(file))));
                f.Close();
            });
        }

        [Theory]
        [InlineData("SER-3200_FW_v215.zip", 1u, 0, "checksum")]
        [InlineData("SER-3200_FW_v215.zip", 0u, 1, "file size")]
        [InlineData("SER-3200_FW_v095.zip", 0u, 0, "less than 1.00")]
        [InlineData("SER-3200_FW.zip", 0u, 0, "error parsing")]
        public void ABadLegacyPackageIsRefusedBackToStepOne(string name, uint crcDelta, long sizeDelta, string message)
        {
            string zip = LegacyPackage(name, "v215", crcDelta, sizeDelta);
            Ui.Run(() =>
            {
                FormMainApp f = Ui.NewMain();
                SelectPackage(f, zip);
                Assert.Contains(message, Ui.Messages.Single());
                Assert.False(Ui.Field<Button>(f, "buttonFind").Enabled);
                Assert.Equal("", Ui.Field<TextBox>(f, "textBoxFWfile").Text);
                f.Close();
            });
        }

        /// <summary>
        /// Selects the package, adds the devices, checks every selectable row and runs Update,
        /// answering "Are you sure?" with Yes.
        /// </summary>
        private static FormMainApp Update(string package, params string[] ips)
        {
            return Update(null, package, ips);
        }

        /// <summary>The same, with prepare run on the form just before Update is clicked.</summary>
        private static FormMainApp Update(Action<FormMainApp> prepare, string package, params string[] ips)
        {
            FormMainApp f = Ui.NewMain();
            SelectPackage(f, package);
            foreach (string ip in ips)
                f.AddIpToView(ip);
            // Checking the header checkbox selects every selectable row at once.
            Ui.Field<CheckBox>(f, "m_ColumnCheckbox").Checked = true;
            if (prepare != null)
                prepare(f);
            // The answer is queued before the click because the confirmation is modal and would
            // block the click.
            Ui.AnswerMessage("Are you sure?", "Yes");
            Ui.Click(f, "buttonUpdate");
            return f;
        }

        [Fact]
        public void LegacyUpdateCopiesTheFilesRestartsAndCompletesEachDevice()
        {
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            using (SerDevice d1 = Device("127.0.0.54", "SER-3200"))
            using (SerDevice d2 = Device("127.0.0.55", "SER-3200"))
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Update(zip, "127.0.0.54", "127.0.0.55");
                    Assert.Contains("Update Completed.", Ui.Messages);
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(SER_Device_Update.UpdateStatus.Completed, Row(f, i).Updatestatus);
                        Assert.StartsWith("2.15", Row(f, i).Fw);
                    }
                    f.Close();
                });
                Assert.Equal(new[] { "LOAD_SP.TXT", "SER_SP_B.S19" }, d1.Files.Keys.OrderBy(k => k));
                Assert.Equal(1, d2.Restarts);
            }
        }

        [Fact]
        public void NextGenUpdateSendsThePackageOverHttpsAndCompletes()
        {
            string file = Path.Combine(TempDir(), "SER-32e_FW_Update_v1.05.2.bin");
            File.WriteAllBytes(file, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            using (SerDevice d = Device("127.0.0.56", "SER-32e"))
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Update(file, "127.0.0.56");
                    Assert.Equal(SER_Device_Update.UpdateStatus.Completed, Row(f, 0).Updatestatus);
                    Assert.StartsWith("1.05", Row(f, 0).Fw);
                    f.Close();
                });
                // The device receives the package byte for byte under its original file name.
                Assert.Equal(File.ReadAllBytes(file), d.Files[Path.GetFileName(file)]);
            }
        }

        [Fact]
        public void ACopyFailureIsShownOnItsRowWhileTheOtherDeviceCompletes()
        {
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            using (SerDevice good = Device("127.0.0.57", "SER-3200"))
            using (SerDevice locked = Device("127.0.0.58", "SER-3200"))
            {
                // With a password set, the login fails. Cancelling the credentials dialog must
                // leave that row Failed without stopping the other device.
                locked.FtpPassword = "secret";
                Ui.Run(() =>
                {
                    // This is registered before Update because the dialog opens during the Update
                    // click.
                    Ui.Answer(form => form is FormCredentials, form => Ui.ClickButton(form, "Cancel"));
                    FormMainApp f = Update(zip, "127.0.0.57", "127.0.0.58");
                    Assert.Equal(SER_Device_Update.UpdateStatus.Completed, Row(f, 0).Updatestatus);
                    Assert.Equal(SER_Device_Update.UpdateStatus.Failed, Row(f, 1).Updatestatus);
                    Assert.Contains("Login failed", Row(f, 1).StatusString);
                    f.Close();
                });
                Assert.Empty(locked.Files);
            }
        }

        [Fact]
        public void CancelInTheCopyDialogEndsTheUpdateWithoutARestart()
        {
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            using (SerDevice d = Device("127.0.0.54", "SER-3200"))
            {
                Ui.Run(() =>
                {
                    Ui.Answer(form => form is FtpCopyProgress, form => Ui.ClickButton(form, "Cancel"));
                    FormMainApp f = Update(zip, "127.0.0.54");
                    Assert.Contains("Update Canceled.", Ui.Messages);
                    Assert.Equal(SER_Device_Update.UpdateStatus.Failed, Row(f, 0).Updatestatus);
                    f.Close();
                });
                // Cancelling the copy must also skip the restart.
                Assert.Equal(0, d.Restarts);
            }
        }

        [Fact]
        public void AFailedRestartMonitorIsNotReportedAsCompleted()
        {
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            using (SerDevice d = Device("127.0.0.54", "SER-3200"))
            {
                Ui.Run(() =>
                {
                    // The monitor's worker throws once it has seen the device come back
                    FormMainApp f = Update(form => Ui.Field<RestartMonitoringProgress>(form, "_RestartMonitoringForm")._RestartMonObj
                        ._backgroundWorkerRestartMonitor.DoWork += (s, e) => { throw new InvalidOperationException("monitor failed"); }, zip, "127.0.0.54");
                    Assert.Contains("Restart Monitoring Canceled.", Ui.Messages);
                    Assert.DoesNotContain("Update Completed.", Ui.Messages);
                    f.Close();
                });
            }
        }

        [Fact]
        public void SaveResultsWritesPackageFileListAndBeforeAndAfterGrids()
        {
            string zip = LegacyPackage("SER-3200_FW_v215.zip", "v215");
            string csv = Path.Combine(TempDir(), "UpdateResults.csv");
            using (SerDevice d = Device("127.0.0.54", "SER-3200"))
            {
                Ui.Run(() =>
                {
                    FormMainApp f = Update(zip, "127.0.0.54");
                    Ui.AnswerFile(csv);
                    Ui.Click(f, "buttonSave");
                    f.Close();
                });
            }
            string text = File.ReadAllText(csv);
            Assert.StartsWith(AboutBox.AssemblyTitle + ", " + AboutBox.AssemblyVersion, text);
            Assert.Contains(zip + ", " + SER_Device_Update.SER_MODEL_3200 + ", 2.15,", text);
            Assert.Contains("SER_SP_B.S19, ", text);
            Assert.Contains("Before Update:", text);
            Assert.Contains("After Update:", text);
            // The IP is searched only after the "After Update:" marker, because it also appears in
            // the before grid.
            Assert.Contains("127.0.0.54", text.Substring(text.IndexOf("After Update:")));
        }
    }
}
