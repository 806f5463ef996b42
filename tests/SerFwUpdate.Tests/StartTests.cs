using System.Configuration;
using System.Text;
using GarvoLia;
using System.Windows.Forms;
using SerFwUpdate.File_Support;
using Xunit;

namespace SerFwUpdate.Tests
{
    [Collection("UI")]
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensAtStepOneAndClosesSavingSettings()
        {
            Ui.Run(() =>
            {
                FormMainApp f = Ui.NewMain();
                Assert.Equal("ZenraVel SER Update Utility", f.Text);
                // At start only Select FW and About are enabled.
                foreach (string b in new[] { "buttonSelectFW", "buttonAbout", "buttonAutoFind", "buttonFind", "buttonImport", "buttonUpdate", "buttonSave" })
                    Assert.Equal(b == "buttonSelectFW" || b == "buttonAbout", Ui.Field<Button>(f, b).Enabled);
                f.Close();
                Assert.Empty(Ui.Messages);
                // The saved settings read back as they were, not empty
                ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(FormMainApp).Assembly.GetType("SerFwUpdate.Properties.Settings").GetProperty("Default").GetValue(null);
                settings.Reload();
                Assert.Equal(FTP.DefaultUserName, settings["FtpUserName"]);
            });
        }

        [Fact]
        public void Crc32ChainedOverBlocksEqualsTheWholeFileCrc()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // 0xCBF43926 is the standard CRC-32 check value of "123456789".
            Assert.Equal(0xCBF43926u, Checksum.ComputeCrc32_Reversed(0, data, (uint)data.Length));
            // Passing one block's result as the seed for the next gives the CRC of the whole data.
            // A seed of 0 starts the chain.
            uint crc = Checksum.ComputeCrc32_Reversed(0, data, 4);
            Assert.Equal(0xCBF43926u, Checksum.ComputeCrc32_Reversed(crc, new byte[] { data[4], data[5], data[6], data[7], data[8] }, 5));
        }
    }
}
