using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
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

        /// <summary>File, Open test..., with the file name typed into the dialog.</summary>
        static void Open(MainForm form, string xml)
        {
            Ui.WhenShown(f => f.Text == "Open", dialog =>
            {
                Ui.Find(dialog, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = xml;
                ButtonOf(dialog, "Open").PerformClick();
            });
            Click(form, "menuOpen");
        }

        [Fact]
        public void OpensBuildsAndRunsTheExample()
        {
            using (MainForm form = Start())
            {
                Open(form, Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../examples/Hello/Hello.xml")));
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

        static SqlConnectionStringBuilder Cnx
        {
            get
            {
                return new SqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BACKEND_TEST_CNX")
                    ?? "Initial Catalog=backend;Data Source=127.0.0.1,14330;user id=backend;password=backend;");
            }
        }

        /// <summary>Opens a saved test of two files, publishes it, downloads it with the dialog and compares the files.</summary>
        static void PublishAndDownload()
        {
            string dir = Ui.TempDir(), name = "pub" + Guid.NewGuid().ToString("N").Substring(0, 10);
            STest test = new STest();
            test.Name = name;
            test.Path = dir;
            test.Date = DateTime.Today;
            foreach (string file in new[] { "Main.cs", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(dir, file), "content of " + file);
                SFile sfile = new SFile();
                sfile.Name = file;
                sfile.Path = dir;
                sfile.SetFileTypeFromExtension();
                test.Files.Add(sfile);
            }
            test.Save();

            using (MainForm form = Start())
            {
                Open(form, Path.Combine(dir, name + ".xml"));
                bool published = false;
                Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => { published = true; box.Close(); });
                Click(form, "menuPublish");
                Assert.True(Ui.Until(() => published));

                Ui.WhenShown(f => f is UploadForm, upload =>
                {
                    ListView list = (ListView)Ui.Find(upload, c => c is ListView);
                    ListViewItem item = null;
                    Ui.Until(() => (item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[1].Text == name)) != null);
                    item.Selected = true;
                    ButtonOf(upload, "OK").PerformClick();
                });
                Click(form, "menuDownload");
                Assert.True(Ui.Until(() => Explorer(form).Test.Name == name));

                STest back = Explorer(form).Test;
                try
                {
                    Assert.NotEqual(dir, back.Path);
                    Assert.Equal(2, back.Files.Count);
                    foreach (SFile file in back.Files)
                        Assert.Equal("content of " + file.Name, File.ReadAllText(Path.Combine(back.Path, file.Name)));
                }
                finally
                {
                    Directory.Delete(back.Path, true);
                }
            }
        }

        [Fact]
        public void PublishesToTheDatabaseAndDownloadsTheSameFiles()
        {
            SqlConnectionStringBuilder cnx = Cnx;
            Options.CollectorAccess = false;
            Options.DataBase = cnx.InitialCatalog;
            Options.DataSource = cnx.DataSource;
            Options.Login = cnx.UserID;
            Options.Password = cnx.Password;
            PublishAndDownload();
        }

        /// <summary>The back end program, started as the README starts it, from a copy whose settings name a free port and the test database.</summary>
        sealed class BackEnd : IDisposable
        {
            public readonly int Port = FreePort();
            readonly Process m_process;

            public BackEnd(string cnx)
            {
                string dir = Ui.TempDir(), from = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string file in new[] { "Collector.exe", "DBComm.dll", "HttpComm.dll", "XmlComm.dll" })
                    File.Copy(Path.Combine(from, file), Path.Combine(dir, file));
                File.WriteAllText(Path.Combine(dir, "Collector.exe.config"), "<configuration><appSettings><add key=\"Host\" value=\"127.0.0.1\"/>"
                    + "<add key=\"Port\" value=\"" + Port + "\"/><add key=\"ConnectionString\" value=\"" + SecurityElement.Escape(cnx) + "\"/></appSettings></configuration>");
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "Collector.exe"));
                start.UseShellExecute = false;
                start.WorkingDirectory = dir;
                m_process = Process.Start(start);
                bool up = false;
                for (int i = 0; i < 300 && !up; i++)
                {
                    try { new TcpClient("127.0.0.1", Port).Close(); up = true; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                if (!up)
                    Dispose();
                Assert.True(up);
            }

            public void Dispose()
            {
                m_process.Kill();
                m_process.WaitForExit(10000);
            }
        }

        [Fact]
        public void PublishesThroughTheBackEndAndDownloadsTheSameFiles()
        {
            using (BackEnd backEnd = new BackEnd(Cnx.ConnectionString))
            {
                Options.CollectorAccess = true;
                Options.CollectorHost = "127.0.0.1";
                Options.CollectorPort = backEnd.Port;
                PublishAndDownload();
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
