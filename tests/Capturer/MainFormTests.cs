using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Capturer;
using CommonGui;
using Xunit;

namespace Tests.Capturer
{
    [Collection("Capturer forms")]
    public class MainFormTests
    {
        /// <summary>The main window, with the script libraries taken from the tests' folder (the program's folder is the test host's).</summary>
        static MainForm Start()
        {
            MainForm form = new MainForm();
            form.Show();
            string[] libs = Ui.Field<string[]>(Explorer(form), "m_libs");
            for (int i = 0; i < libs.Length; i++)
                libs[i] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(libs[i]));
            return form;
        }

        static TestExplorer Explorer(MainForm form)
        {
            return Ui.Field<TestExplorer>(form, "explorer");
        }

        static void Click(MainForm form, string menu)
        {
            Ui.Field<MenuItem>(form, menu).PerformClick();
        }

        static Button ButtonOf(Form form, string text)
        {
            return (Button)Ui.Find(form, c => c is Button && c.Text == text);
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void OpensBuildsAndRunsTheExample()
        {
            string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../examples/Hello/Hello.xml"));
            using (MainForm form = Start())
            {
                Ui.WhenShown(f => f.Text == "Open", dialog =>
                {
                    Ui.Find(dialog, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = example;
                    ButtonOf(dialog, "Open").PerformClick();
                });
                Click(form, "menuOpen");
                Assert.Equal("Hello", Explorer(form).Test.Name);

                Click(form, "menuBuild");
                StatusBar status = Ui.Field<StatusBar>(form, "statusBar");
                Assert.Equal("Build succeeded", status.Text);
                Assert.Empty(Ui.Field<ListView>(form, "listErrors").Items);

                Click(form, "menuRun");
                Assert.True(Ui.Until(() => status.Text == "Process ended"));
                Assert.False(Explorer(form).InProcess);
            }
        }

        [Fact]
        public void DownloadWithNoTestSelectedKeepsTheDialogOpen()
        {
            Options.CollectorAccess = true;
            Options.CollectorHost = "127.0.0.1";
            Options.CollectorPort = FreePort();
            bool warned = false, stillOpen = false;
            using (MainForm form = Start())
            {
                Ui.WhenShown(f => f is UploadForm, upload =>
                {
                    Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => { warned = true; box.Close(); });
                    ButtonOf(upload, "OK").PerformClick();
                    stillOpen = upload.Visible;
                    ButtonOf(upload, "Cancel").PerformClick();
                });
                Click(form, "menuDownload");
            }
            Assert.True(warned);
            Assert.True(stillOpen);
        }
    }
}
