/*
 * Covers the Capturer's test model, its explorer pane and its file editor, using real forms hosted
 * in a DockPanel. NewFile builds an SFile, optionally writing its contents to disk, and
 * MainFormTests uses it too. Type sends keystrokes through the text box's window procedure and
 * Completion reads the completion list, so the editor test can type, check completions and save in
 * one sequence. The last test swaps TestExplorer's static error hook to see each build's results.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Capturer;
using CommonGui;
using Dev4Arabs;
using WeifenLuo.WinFormsUI;
using Xunit;

namespace Tests.Capturer
{
    /// <summary>
    /// xUnit runs classes that share this collection one at a time, which matters because these
    /// tests show forms, use the clipboard and set static state.
    /// </summary>
    [Collection("Capturer forms")]
    public class EditorTests
    {
        /// <summary>
        /// When content is null nothing is written, so only the SFile entry exists; otherwise the
        /// file is created or overwritten first.
        /// </summary>
        internal static SFile NewFile(string dir, string name, string content)
        {
            if (content != null)
                File.WriteAllText(Path.Combine(dir, name), content);
            SFile file = new SFile();
            file.Name = name;
            file.Path = dir;
            // The round-trip test below expects "Main.vb" to give FileType.VB and "page.htm" to
            // give FileType.HTM.
            file.SetFileTypeFromExtension();
            return file;
        }

        [Fact]
        public void TestWithTwoFilesIsSavedAndLoadedBack()
        {
            string dir = Ui.TempDir();
            STest test = new STest();
            test.Name = "Shop";
            test.Path = dir;
            test.Language = "VB";
            test.Version = 3;
            test.Files.Add(NewFile(dir, "Main.vb", null));
            test.Files.Add(NewFile(dir, "page.htm", null));
            // Save writes the test as its name plus ".xml" in its Path, which is why "Shop.xml" is
            // read back from dir.
            test.Save();

            STest back = new STest();
            Assert.True(back.setXml(File.ReadAllText(Path.Combine(dir, "Shop.xml"))));
            // Comparing object arrays checks the four properties together; the boxed 3 only equals
            // a value that comes back as an int.
            Assert.Equal(new object[] { "Shop", dir, "VB", 3 }, new object[] { back.Name, back.Path, back.Language, back.Version });
            Assert.Equal(2, back.Files.Count);
            SFile first = (SFile)back.Files[0], second = (SFile)back.Files[1];
            Assert.Equal(new object[] { "Main.vb", SFile.FileType.VB, dir }, new object[] { first.Name, first.Type, first.Path });
            Assert.Equal(new object[] { "page.htm", SFile.FileType.HTM }, new object[] { second.Name, second.Type });
        }

        [Fact]
        public void ExplorerRefusesASecondFileOfTheSameNameInAnyCaseAndDeletesOne()
        {
            using (Form host = new Form())
            {
                DockPanel panel = new DockPanel();
                panel.Dock = DockStyle.Fill;
                host.Controls.Add(panel);
                host.Show();
                TestExplorer explorer = new TestExplorer();
                explorer.SetOffice(new OfficeMenus());
                explorer.Show(panel);
                STest test = new STest();
                test.Name = "T";
                explorer.Test = test;

                // The names differ only in case, so the second add returns false and the list
                // keeps one entry; "/tmp" is never written because content is null.
                Assert.True(explorer.AddFile(NewFile("/tmp", "Main.cs", null)));
                Assert.False(explorer.AddFile(NewFile("/tmp", "MAIN.CS", null)));
                Assert.Single(test.Files);

                // File nodes hang under the single root node, so Nodes[0].Nodes[0] is Main.cs; the
                // fields are reached by name, and renaming them breaks the test.
                TreeView tree = Ui.Field<TreeView>(explorer, "treeView1");
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Ui.Field<MenuItem>(explorer, "menuItemDelete").PerformClick();
                Assert.Empty(test.Files);
                Assert.Empty(tree.Nodes[0].Nodes);
            }
        }

        /// <summary>Types each character as the keyboard does: a WM_CHAR message to the editor's text box,
        /// after a WM_KEYDOWN for Enter.</summary>
        internal static void Type(FileDoc doc, string keys)
        {
            // Calling WndProc by reflection delivers each message at once, without the window
            // needing the focus. For '\r', a key-down for Enter goes before the WM_CHAR.
            Control box = Ui.Find(doc.scintillaControl1, c => c is TextBox);
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in keys)
            {
                if (c == '\r')
                    wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0100, (IntPtr)Keys.Enter, IntPtr.Zero) });
                wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
            }
            // Lets queued messages and deferred updates, such as the completion list, run before
            // the caller asserts.
            Application.DoEvents();
        }

        static string[] Completion(FileDoc doc)
        {
            ListBox list = (ListBox)Ui.Find(doc.scintillaControl1, c => c is ListBox);
            // A hidden list counts as no completions, so callers can compare against an exact
            // array.
            if (!list.Visible)
                return new string[0];
            string[] items = new string[list.Items.Count];
            list.Items.CopyTo(items, 0);
            return items;
        }

        [Fact]
        public void EditorLoadsMarksTypingSavesAndCompletes()
        {
            string dir = Ui.TempDir();
            using (Form host = new Form())
            {
                DockPanel panel = new DockPanel();
                panel.Dock = DockStyle.Fill;
                host.Controls.Add(panel);
                host.Show();
                FileDoc doc = new FileDoc();
                doc.File = NewFile(dir, "a.cs", "class A {}\n");
                doc.Show(panel);
                host.Activate();
                Assert.Equal("a.cs", doc.Text);
                Assert.Equal("class A {}\n", doc.scintillaControl1.Text);

                // Offset 11 is just past the "\n" of the 11-character text "class A {}\n", so
                // typing starts a second line.
                doc.scintillaControl1.SetSel(11, 11);
                Type(doc, "pu");
                Assert.True(doc.Modified);
                Assert.Equal("a.cs *", doc.Text);
                Assert.Equal(new[] { "public" }, Completion(doc));

                doc.SaveDoc();
                // The buffer is written exactly as it is, with no newline added, and saving clears
                // Modified.
                Assert.Equal("class A {}\npu", File.ReadAllText(Path.Combine(dir, "a.cs")));
                Assert.False(doc.Modified);

                Type(doc, " string s = null;\r");
                // The pattern accepts either line end after Enter, so the check doesn't depend on
                // which one the editor inserts.
                Assert.Matches(@"\npu string s = null;\r?\n$", doc.scintillaControl1.Text);

                Type(doc, " HttpRequest.");
                // After a class name and a dot, the list shows that class's methods, the same
                // names SignatureMethodManager gives below.
                Assert.Contains("AddHeader", Completion(doc));

                Type(doc, " café pu");
                Assert.Equal(new[] { "public" }, Completion(doc));

                doc.SaveDoc();
                // A paste counts as a change just as typing does.
                Clipboard.SetText("x");
                doc.scintillaControl1.Paste();
                Assert.True(doc.Modified);

                // With an empty directory the save fails; the message box is handled by a callback
                // registered before SaveDoc because the box is modal, and Modified stays set.
                doc.File = NewFile("", "b.cs", null);
                Ui.WhenShown(f => f.GetType().Name == "MessageBoxForm", box => box.Close());
                doc.SaveDoc();
                Assert.True(doc.Modified);
            }
            SignatureMethodManager methods = new SignatureMethodManager();
            Assert.Equal(new[] { "AddHeader", "Error", "Failed", "GetResponse", "GetResponseString", "Go", "Method", "Succeeded", "Uri", "Version" },
                methods.GetMethods("HttpRequest").Split(' '));
            Assert.Equal("(String header, String val)", methods.GetSignature("AddHeader"));
        }

        [Fact]
        public void OneFileBuildWritesOutputOrReportsErrors()
        {
            string dir = Ui.TempDir();
            CompilerResults results = null;
            // The static hook receives the CompilerResults of each build, and this lambda keeps
            // the latest for the assertions.
            TestExplorer.m_errorsDelegate = r => results = r;

            TestExplorer.Build("C#", NewFile(dir, "ok.cs", "public class Ok { public static void Main() { } }"));
            Assert.False(results.Errors.HasErrors);
            // The build writes output.exe into a bin folder under the file's directory.
            Assert.True(File.Exists(Path.Combine(dir, "bin", "output.exe")));

            TestExplorer.Build("C#", NewFile(dir, "bad.cs", "public class Bad { int x = ; }"));
            Assert.True(results.Errors.HasErrors);
            Assert.EndsWith("bad.cs", results.Errors[0].FileName);
            // output.exe existed after the first build, so this checks that a failed build leaves
            // none behind.
            Assert.False(File.Exists(Path.Combine(dir, "bin", "output.exe")));
        }
    }
}
