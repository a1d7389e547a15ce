/*
 * Checks that WelsalorLicense reports a demo with user 0 and empty info, and that LicenseDialog's
 * SetText and SetDemo set its title, its labels and whether the link is visible.
 */
using System.Windows.Forms;
using LibCommon;
using Xunit;

namespace Tests.LibCommon
{
    public class LicenseTests
    {
        [Fact]
        public void LicenceIsDemoAndDialogShowsItsTexts()
        {
            Assert.True(WelsalorLicense.IsDemo());
            Assert.Equal(0, WelsalorLicense.GetUser());
            Assert.Equal(string.Empty, new WelsalorLicense().GetInfo());

            using (LicenseDialog dialog = new LicenseDialog())
            {
                dialog.SetText("30 days left");
                dialog.SetDemo(true);
                dialog.Show();
                // DoEvents lets the newly shown form process its pending messages before Visible
                // and the control texts are read.
                Application.DoEvents();
                Assert.True(dialog.Visible);
                Assert.Equal("Demo version", dialog.Text);
                Assert.Equal("30 days left", dialog.Controls["label1"].Text);
                Assert.Equal("Trial version", dialog.Controls["label2"].Text);
                Assert.True(dialog.Controls["linkLabel1"].Visible);
                // Switching to registered changes label2's text and hides the link.
                dialog.SetDemo(false);
                Assert.Equal("Registered version", dialog.Controls["label2"].Text);
                Assert.False(dialog.Controls["linkLabel1"].Visible);
                dialog.Close();
            }
        }
    }
}
