/*
 * Drives the main window end to end: opening a test through the File menu's dialog, building and
 * running it, print preview, keyboard shortcuts from an editor, the save prompt on close, and
 * publishing then downloading a test, either straight to the database or through the back-end
 * program. The helpers reach private fields with Ui.Field and raise protected handlers by
 * reflection. Ui.WhenShown registers a callback before each action that opens a modal dialog,
 * since that action's call only returns once the dialog closes. The tests also set the static
 * Options, which stay as set for the tests that follow.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Capturer;
using CommonGui;
using WeifenLuo.WinFormsUI;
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
            // The array's elements are rewritten in place, so the explorer's own field now points
            // at the copies next to the tests, keeping each file name.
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

        /// <summary>An item of the menu bar as shown, once its menu has opened (raising its Popup).</summary>
        static MenuItem Shown(MainForm form, string menu, string item)
        {
            // Items are matched by their text with ampersands included, so "&File" must be written
            // as it appears on the menu.
            MenuItem top = form.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == menu);
            typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(top, new object[] { EventArgs.Empty });
            return top.MenuItems.Cast<MenuItem>().First(m => m.Text == item);
        }

        /// <summary>A key pressed while the control has the focus, as the form's message loop hands it on.</summary>
        static bool Key(Control focus, Keys keys)
        {
            // The message carries only the key code while keyData keeps the modifiers, e.g.
            // Shift|F5 sends F5 in the message and Shift|F5 as keyData; the result is true when
            // some handler in the chain took the key.
            object[] args = { Message.Create(focus.Handle, 0x0100, (IntPtr)(keys & Keys.KeyCode), IntPtr.Zero), keys };
            return (bool)typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focus, args);
        }

        /// <summary>A double click on a file of the test explorer, which opens its editor.</summary>
        static FileDoc Edit(MainForm form, string file)
        {
            TreeView tree = Ui.Field<TreeView>(Explorer(form), "treeView1");
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == file);
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { EventArgs.Empty });
            // The double click is expected to leave the opened editor as the panel's active
            // document.
            return (FileDoc)Ui.Field<DockPanel>(form, "dockPanel").ActiveDocument;
        }

        static Button ButtonOf(Form form, string text)
        {
            // Yields null when no button has that text, which the close test uses to tell a Yes/No
            // box from other message boxes.
            return (Button)Ui.Find(form, c => c is Button && c.Text == text);
        }

        static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is read back before the listener
            // stops.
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
                // The file name box is the combo box with DropDown style; the path is typed there
                // before Open is pressed.
                Ui.Find(dialog, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = xml;
                ButtonOf(dialog, "Open").PerformClick();
            });
            Shown(form, "&File", "&Open test...").PerformClick();
        }

        [Fact]
        public void OpensBuildsAndRunsTheExample()
        {
            using (MainForm form = Start())
            {
                // The example lives three folders up from the test output folder.
                Open(form, Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../examples/Hello/Hello.xml")));
                Assert.Equal("Hello", Explorer(form).Test.Name);
                // Opening a test also shows it in the property grid.
                Assert.Same(Explorer(form).Test, Ui.Field<PropertyGrid>(form, "propertyGrid").SelectedObject);

                Click(form, "menuBuild");
                StatusBar status = Ui.Field<StatusBar>(form, "statusBar");
                Assert.Equal("Build succeeded", status.Text);
                Assert.Empty(Ui.Field<ListView>(form, "listErrors").Items);

                Click(form, "menuRun");
                // A run doesn't finish within the click, so the status text is polled until it
                // reports the end.
                Assert.True(Ui.Until(() => status.Text == "Process ended"));
                Assert.False(Explorer(form).InProcess);

                FileDoc doc = Edit(form, "Hello.cs");
                int pages = 0;
                // The preview's document is printed into a PreviewPrintController so its pages can
                // be counted; Hello.cs is expected to fit on one page.
                Ui.WhenShown(f => f is PrintPreviewDialog, preview =>
                {
                    PreviewPrintController controller = new PreviewPrintController();
                    PrintDocument document = ((PrintPreviewDialog)preview).Document;
                    document.PrintController = controller;
                    document.Print();
                    pages = controller.GetPreviewPageInfo().Length;
                    preview.Close();
                });
                MenuItem print = Shown(form, "&File", "&Print preview...");
                Assert.True(print.Enabled);
                print.PerformClick();
                Assert.Equal(1, pages);
            }
        }

        [Fact]
        public void ShortcutsRunAndStopFromAnEditorAndClosingAsksToSaveIt()
        {
            string dir = Ui.TempDir();
            STest test = new STest();
            test.Name = "Wait";
            test.Path = dir;
            // Main sleeps for 60 seconds, so the process is still running when it is stopped.
            test.Files.Add(EditorTests.NewFile(dir, "Main.cs", "class M { static void Main() { System.Threading.Thread.Sleep(60000); } }"));
            test.Save();

            MainForm form = Start();
            Open(form, Path.Combine(dir, "Wait.xml"));
            // With nothing running, Stop is disabled.
            Assert.False(Shown(form, "&Test", "S&top").Enabled);
            FileDoc doc = Edit(form, "Main.cs");
            Shown(form, "&Test", "&Build").PerformClick();
            Control editor = Ui.Find(doc.scintillaControl1, c => c is TextBox);
            // F5 pressed in the editor's text box travels up the command key chain and starts a
            // run.
            Assert.True(Key(editor, Keys.F5));
            Assert.True(Explorer(form).InProcess);
            Explorer(form).Go();
            // The process that exists after Go is the one Shift+F5 must end; WaitForExit below
            // checks that it exits, not just that the status text changed.
            Process second = Ui.Field<Process>(Explorer(form), "process");
            // The result isn't asserted; this only gives the explorer up to 2000 ms before the key
            // is sent.
            Ui.Until(() => !Explorer(form).InProcess, 2000);
            Assert.True(Key(editor, Keys.Shift | Keys.F5));
            Assert.True(Ui.Until(() => Ui.Field<StatusBar>(form, "statusBar").Text == "Process ended"));
            Assert.True(second.WaitForExit(10000));
            Assert.True(Shown(form, "&Test", "&Run").Enabled);

            // The caret goes to the start and the editor gets the focus, so "//" lands before
            // "class M" and marks the file modified.
            doc.scintillaControl1.SetSel(0, 0);
            form.Activate();
            editor.Focus();
            EditorTests.Type(doc, "//");
            bool asked = false;
            // Only a message box with a Yes button, the save prompt, is answered, and Yes is
            // pressed.
            Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm" && ButtonOf(f, "Yes") != null, box => { asked = true; ButtonOf(box, "Yes").PerformClick(); });
            Exception thrown = null;
            // Exceptions from event handlers during Close can reach Application.ThreadException
            // rather than the caller, so they are recorded for the assertion.
            ThreadExceptionEventHandler failed = (sender, e) => thrown = e.Exception;
            Application.ThreadException += failed;
            form.Close();
            Application.ThreadException -= failed;
            Assert.Null(thrown);
            Assert.True(asked);
            Assert.StartsWith("//class M", File.ReadAllText(Path.Combine(dir, "Main.cs")));
        }

        static SqlConnectionStringBuilder Cnx
        {
            get
            {
                // BACKEND_TEST_CNX overrides the default, which points at a local server on a
                // non-default port.
                return new SqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BACKEND_TEST_CNX")
                    ?? "Initial Catalog=backend;Data Source=127.0.0.1,14330;user id=backend;password=backend;");
            }
        }

        /// <summary>Opens a saved test of two files, publishes it, downloads it with the dialog and compares the files.</summary>
        static void PublishAndDownload()
        {
            // Ten hex digits of a new Guid give each run's test a unique name in the shared store.
            string dir = Ui.TempDir(), name = "pub" + Guid.NewGuid().ToString("N").Substring(0, 10);
            STest test = new STest();
            test.Name = name;
            test.Path = dir;
            test.Date = DateTime.Today;
            foreach (string file in new[] { "Main.cs", "notes.txt" })
                test.Files.Add(EditorTests.NewFile(dir, file, "content of " + file));
            test.Save();

            using (MainForm form = Start())
            {
                Open(form, Path.Combine(dir, name + ".xml"));
                bool published = false;
                // Publishing ends with a message box, and its appearance marks completion.
                Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => { published = true; box.Close(); });
                Click(form, "menuPublish");
                Assert.True(Ui.Until(() => published));

                Ui.WhenShown(f => f is UploadForm, upload =>
                {
                    ListView list = (ListView)Ui.Find(upload, c => c is ListView);
                    ListViewItem item = null;
                    // The list fills in the background, so it is polled until a row whose second
                    // column holds the name appears.
                    Ui.Until(() => (item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[1].Text == name)) != null);
                    item.Selected = true;
                    ButtonOf(upload, "OK").PerformClick();
                });
                Click(form, "menuDownload");
                // The download is done once the explorer's test carries the published name.
                Assert.True(Ui.Until(() => Explorer(form).Test.Name == name));

                STest back = Explorer(form).Test;
                try
                {
                    // The test comes back into a new folder, which the finally block deletes even
                    // when an assertion fails.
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
            // With CollectorAccess off, the database settings are taken from the parts of the
            // connection string.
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
            /// <summary>
            /// Field initializers run before the constructor body, so the port is known when the
            /// config is written.
            /// </summary>
            public readonly int Port = FreePort();
            readonly Process m_process;

            public BackEnd(string cnx)
            {
                string dir = Ui.TempDir(), from = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string file in new[] { "Collector.exe", "DBComm.dll", "HttpComm.dll", "XmlComm.dll" })
                    File.Copy(Path.Combine(from, file), Path.Combine(dir, file));
                // SecurityElement.Escape encodes XML special characters so the connection string
                // stays a well-formed attribute value.
                File.WriteAllText(Path.Combine(dir, "Collector.exe.config"), "<configuration><appSettings><add key=\"Host\" value=\"127.0.0.1\"/>"
                    + "<add key=\"Port\" value=\"" + Port + "\"/><add key=\"ConnectionString\" value=\"" + SecurityElement.Escape(cnx) + "\"/></appSettings></configuration>");
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "Collector.exe"));
                start.UseShellExecute = false;
                start.WorkingDirectory = dir;
                m_process = Process.Start(start);
                bool up = false;
                // Tries to connect up to 300 times, 100 ms apart, about 30 seconds in all, until
                // the back end accepts.
                for (int i = 0; i < 300 && !up; i++)
                {
                    try { new TcpClient("127.0.0.1", Port).Close(); up = true; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                // The process is killed before the assertion fails, so it isn't left running.
                if (!up)
                    Dispose();
                Assert.True(up);
            }

            public void Dispose()
            {
                m_process.Kill();
                // Waits up to 10 seconds for the killed process to exit.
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
            // Nothing listens on a port that was just free, so the test only exercises the
            // dialog's handling of OK with no row selected.
            Options.CollectorPort = FreePort();
            bool warned = false, stillOpen = false;
            using (MainForm form = Start())
            {
                Ui.WhenShown(f => f is UploadForm, upload =>
                {
                    // Registered before OK is pressed, because the warning is modal and OK returns
                    // only after it closes.
                    Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => { warned = true; box.Close(); });
                    ButtonOf(upload, "OK").PerformClick();
                    // Read after the warning closes, Visible shows the dialog stayed open; Cancel
                    // then closes it so the menu click can return.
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
