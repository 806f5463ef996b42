// Dialogs the program opens: Auto Find, About and the FTP login prompt of GarvoLia.FTP,
// under Xvfb against stand-in devices (127.0.0.60-127.0.0.69).
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GarvoLia;
using SerDeviceStub;
using Xunit;

namespace SerFwUpdate.Tests
{
    /// <summary>
    /// Joins the UI collection so these dialogs never run alongside other UI tests.
    /// </summary>
    [Collection("UI")]
    public class DialogTests
    {
        [Fact]
        public void AutoFind_AddsEveryAddressThatAnswers_AndRefusesAReversedRange()
        {
            using (Rows.Device("127.0.0.61"))
            using (Rows.Device("127.0.0.63", "SER-2408"))
                Ui.Run(() =>
                {
                    FormMainApp f = Ui.NewMain();
                    Rows.Package(f, "SER-3200", "2.20", "1,000");
                    // Start is clicked through BeginInvoke. The reversed range opens a message
                    // box, which would block the timer tick that is running this answer.
                    Action<Form, string, string> start = (d, first, last) =>
                    {
                        ((FormPingIp)d).textBoxFirstIP.Text = first;
                        ((FormPingIp)d).textBoxLastIP.Text = last;
                        d.BeginInvoke((Action)(() => Ui.ClickButton(d, "Start")));
                    };
                    // The queue order drives the dialog: first the reversed range, which is
                    // refused, then a good range. The last answer closes it only once the status
                    // reports the search as complete.
                    Ui.Answer(d => d is FormPingIp, d => start(d, "127.0.0.64", "127.0.0.60"));
                    Ui.Answer(d => d is FormPingIp, d => start(d, "127.0.0.60", "127.0.0.64"));
                    Ui.Answer(d => d is FormPingIp && ((FormPingIp)d).labelStatus.Text.StartsWith("Search complete"), d => Ui.ClickButton(d, "Close"));
                    Ui.Click(f, "buttonAutoFind");

                    Assert.Contains(Ui.Messages, m => m.Contains("valid IPv4 address range"));
                    // loopback answers every ping: the addresses without a device are No Comms rows
                    Assert.Equal(new[] { "127.0.0.60", "127.0.0.61", "127.0.0.62", "127.0.0.63", "127.0.0.64" }, Rows.Ips(f));
                    // .63 runs the SER-2408 model file, so the check refuses it by model.
                    Assert.Equal(new[] { "No Comms", "", "No Comms", "Not Supported: Model", "No Comms" }, Enumerable.Range(0, 5).Select(i => Rows.Status(f, i)));
                    Assert.Equal("SER-2408", Rows.List(f)[3].Model);
                });
        }

        [Fact]
        public void About_ShowsTheAssemblyTitleAndVersion()
        {
            string title = null, version = null;
            Ui.Run(() =>
            {
                FormMainApp f = Ui.NewMain();
                Ui.Answer(d => d is AboutBox, d => { title = d.Text; version = ((AboutBox)d).labelVersion.Text; Ui.ClickButton(d, "OK"); });
                Ui.Click(f, "buttonAbout");
            });
            Assert.Equal("About ZenraVel SER Update Utility", title);
            Assert.Equal("Version " + typeof(FormMainApp).Assembly.GetName().Version, version);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FtpToSer_WrongLogin_OpensThePrompt_WhichGoesOnOrCancels(bool typeRightLogin)
        {
            using (SerDevice d = Rows.Device("127.0.0.65"))
            {
                d.FtpUser = "tech";
                d.FtpPassword = "s3cret";
                // User and password start at the FTP defaults. They are passed by ref, so the
                // login typed into the prompt comes back in them.
                string user = FTP.DefaultUserName, password = FTP.DefaultPassword, prompt = null;
                Exception error = null;
                Ui.Run(() =>
                {
                    Ui.Answer(c => c is FormCredentials, c =>
                    {
                        FormCredentials login = (FormCredentials)c;
                        // Records the title, the prefilled user and whether the password is
                        // masked.
                        prompt = login.Text + "|" + login.textBoxUsername.Text + "|" + login.textBoxPassword.UseSystemPasswordChar;
                        login.textBoxUsername.Text = "tech";
                        login.textBoxPassword.Text = "s3cret";
                        Ui.ClickButton(c, typeRightLogin ? "OK" : "Cancel");
                    });
                    // FTPtoSER runs on the UI thread so that the timer answers its login prompt.
                    try { FTP.FTPtoSER("127.0.0.65", ref user, ref password, 5000, false, "TEST.TXT", Encoding.ASCII.GetBytes("hello")); }
                    catch (Exception ex) { error = ex; }
                });

                Assert.Equal("Enter FTP Login - 127.0.0.65|admin|True", prompt);
                if (typeRightLogin)
                {
                    Assert.Null(error);
                    Assert.Equal("tech/s3cret", user + "/" + password);
                    Assert.Equal("hello", Encoding.ASCII.GetString(d.Files["TEST.TXT"]));
                }
                else
                {
                    // Cancel ends the transfer with this message, and no file is written.
                    Assert.Equal("Login failed making connection to 127.0.0.65.", error.Message);
                    Assert.False(d.Files.ContainsKey("TEST.TXT"));
                }
            }
        }
    }
}
