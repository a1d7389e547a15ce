/*
 * Hosts the Capturer's window, where a TestExplorer holds the open test and does its build, run
 * and publish while the form shows the results. The constructor hands the explorer callbacks. A
 * selection in the explorer fills the property grid, a build or clean updates the status bar, and
 * compile errors fill listErrors. Menu commands forward to the explorer. menu_Popup enables them
 * from explorer.Test and explorer.InProcess, and it runs before any command key as well as when a
 * menu opens.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Dev4Arabs;
using WeifenLuo.WinFormsUI;

namespace Capturer
{
	/// <summary>
	/// The Capturer's main window: the test explorer and the file editors in a dock panel, the
	/// properties of the selected test or file, the compile errors, and the menu commands.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu;
		private MenuItem menuFile, menuOpen, menuSave, menuDownload, menuAddFile, menuSep1, menuPrint, menuSep2, menuExit;
		private MenuItem menuTest, menuBuild, menuClean, menuRun, menuStop, menuSep3, menuPublish;
		private ImageList imageList1;
		private OfficeMenus officeMenus;
		private DockPanel dockPanel;
		private PropertyGrid propertyGrid;
		private Splitter splitterRight, splitterBottom;
		private ListView listErrors;
		private StatusBar statusBar;
		private TestExplorer explorer;

		public MainForm()
		{
			InitializeComponent();

			// The picture numbers are indexes into imageList1. Start comes after
			// InitializeComponent because it walks this.Menu, which that method sets.
			officeMenus.ImageList = imageList1;
			officeMenus.AddPicture(menuOpen, 0);
			officeMenus.AddPicture(menuSave, 1);
			officeMenus.AddPicture(menuDownload, 2);
			officeMenus.AddPicture(menuAddFile, 3);
			officeMenus.AddPicture(menuPrint, 4);
			officeMenus.AddPicture(menuRun, 5);
			officeMenus.AddPicture(menuStop, 6);
			officeMenus.AddPicture(menuPublish, 7);
			officeMenus.AddPicture(menuClean, 8);
			officeMenus.AddPicture(menuBuild, 10);
			officeMenus.Start(this);

			explorer = new TestExplorer();
			explorer.SetOffice(officeMenus);
			explorer.SelectionFileCallback = new TestExplorer.ObjectSelectionFileCallback(SelectFile);
			explorer.SelectionTestCallback = new TestExplorer.ObjectSelectionTestCallback(SelectTest);
			explorer.Builded = new TestExplorer.NotifyMenuClick(Builded);
			explorer.Cleaned = new TestExplorer.NotifyMenuClick(Cleaned);
			explorer.ProcessExited = new EventHandler(ProcessExited);
			// The errors delegate is a static field of TestExplorer, not of this explorer, so this
			// form receives the errors of every build until other code assigns the field.
			TestExplorer.m_errorsDelegate = new TestExplorer.ErrorCompilationDelegate(ShowErrors);
			explorer.Show(dockPanel);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu = new MainMenu();
			this.menuFile = new MenuItem("&File");
			this.menuOpen = new MenuItem("&Open test...", new EventHandler(this.menuOpen_Click), Shortcut.CtrlO);
			this.menuSave = new MenuItem("&Save test", new EventHandler(this.menuSave_Click), Shortcut.CtrlS);
			this.menuDownload = new MenuItem("&Download test...", new EventHandler(this.menuDownload_Click));
			this.menuAddFile = new MenuItem("&Add file...", new EventHandler(this.menuAddFile_Click));
			this.menuSep1 = new MenuItem("-");
			this.menuPrint = new MenuItem("&Print preview...", new EventHandler(this.menuPrint_Click), Shortcut.CtrlP);
			this.menuSep2 = new MenuItem("-");
			this.menuExit = new MenuItem("E&xit", new EventHandler(this.menuExit_Click));
			this.menuTest = new MenuItem("&Test");
			this.menuBuild = new MenuItem("&Build", new EventHandler(this.menuBuild_Click), Shortcut.F6);
			this.menuClean = new MenuItem("&Clean", new EventHandler(this.menuClean_Click));
			this.menuRun = new MenuItem("&Run", new EventHandler(this.menuRun_Click), Shortcut.F5);
			this.menuStop = new MenuItem("S&top", new EventHandler(this.menuStop_Click), Shortcut.ShiftF5);
			this.menuSep3 = new MenuItem("-");
			this.menuPublish = new MenuItem("&Publish", new EventHandler(this.menuPublish_Click));
			this.imageList1 = new ImageList(this.components);
			this.officeMenus = new OfficeMenus(this.components);
			this.dockPanel = new DockPanel();
			this.propertyGrid = new PropertyGrid();
			this.splitterRight = new Splitter();
			this.splitterBottom = new Splitter();
			this.listErrors = new ListView();
			this.statusBar = new StatusBar();
			this.SuspendLayout();
			//
			// mainMenu
			//
			this.mainMenu.MenuItems.AddRange(new MenuItem[] { this.menuFile, this.menuTest });
			this.menuFile.MenuItems.AddRange(new MenuItem[] {
				this.menuOpen, this.menuSave, this.menuDownload, this.menuAddFile, this.menuSep1,
				this.menuPrint, this.menuSep2, this.menuExit });
			this.menuFile.Popup += new EventHandler(this.menu_Popup);
			this.menuTest.MenuItems.AddRange(new MenuItem[] {
				this.menuBuild, this.menuClean, this.menuRun, this.menuStop, this.menuSep3, this.menuPublish });
			this.menuTest.Popup += new EventHandler(this.menu_Popup);
			//
			// imageList1
			//
			this.imageList1.ImageSize = new Size(16, 16);
			this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = Color.Transparent;
			//
			// dockPanel
			//
			this.dockPanel.Dock = DockStyle.Fill;
			//
			// propertyGrid
			//
			this.propertyGrid.Dock = DockStyle.Right;
			this.propertyGrid.Width = 250;
			this.splitterRight.Dock = DockStyle.Right;
			//
			// listErrors
			//
			this.listErrors.Dock = DockStyle.Bottom;
			this.listErrors.Height = 120;
			this.listErrors.View = View.Details;
			this.listErrors.FullRowSelect = true;
			this.listErrors.Columns.Add("File", 250, HorizontalAlignment.Left);
			this.listErrors.Columns.Add("Line", 50, HorizontalAlignment.Right);
			this.listErrors.Columns.Add("Error", 500, HorizontalAlignment.Left);
			this.splitterBottom.Dock = DockStyle.Bottom;
			//
			// MainForm
			//
			this.ClientSize = new Size(1000, 700);
			this.Controls.Add(this.dockPanel);
			this.Controls.Add(this.splitterRight);
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.splitterBottom);
			this.Controls.Add(this.listErrors);
			this.Controls.Add(this.statusBar);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "Capturer";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The commands that act on a test are offered only once a test is open.
		/// </summary>
		private void menu_Popup(object sender, EventArgs e)
		{
			bool test = explorer.Test != null;
			menuSave.Enabled = menuAddFile.Enabled = test;
			menuBuild.Enabled = menuClean.Enabled = menuPublish.Enabled = test;
			// Run and Stop exclude each other: while explorer.InProcess holds, only Stop is
			// offered.
			menuRun.Enabled = test && !explorer.InProcess;
			menuStop.Enabled = explorer.InProcess;
			// Printing works on the active editor, so any other document, or none, disables it.
			menuPrint.Enabled = dockPanel.ActiveDocument is FileDoc;
		}

		/// <summary>
		/// Windows opens a shortcut's menu (raising its Popup) before running the command; Mono
		/// doesn't, so the commands' state is set here first.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			menu_Popup(this, EventArgs.Empty);
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// The open documents are closed first, each asking to save its changes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			foreach (DockContent document in dockPanel.Documents)
				document.Close();
			base.OnClosing(e);
		}

		/// <summary>
		/// The views show the test now open: its properties, and no errors of an earlier build.
		/// </summary>
		private void ShowTest()
		{
			propertyGrid.SelectedObject = explorer.Test;
			listErrors.Items.Clear();
		}

		private void menuOpen_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Test (*.xml)|*.xml";
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			explorer.LoadTest(dialog.FileName);
			ShowTest();
		}

		private void menuSave_Click(object sender, EventArgs e)
		{
			explorer.SaveTest();
		}

		private void menuDownload_Click(object sender, EventArgs e)
		{
			UploadForm dialog = new UploadForm();
			// An OK with no test chosen leaves the open test and the views unchanged.
			if (dialog.ShowDialog(this) == DialogResult.OK && dialog.Test != null)
			{
				explorer.Test = dialog.Test;
				ShowTest();
			}
		}

		/// <summary>
		/// Adds a file of the test's folder (a new name makes an empty file) to the test.
		/// </summary>
		private void menuAddFile_Click(object sender, EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			// Choosing an existing file raises no overwrite prompt. The file is added as it
			// stands, and the File.Exists check below keeps its contents.
			dialog.OverwritePrompt = false;
			// A relative test path resolves against the current folder, which Program sets to the
			// executable's folder.
			dialog.InitialDirectory = Path.GetFullPath(explorer.Test.Path);
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			SFile file = new SFile();
			file.Name = Path.GetFileName(dialog.FileName);
			file.Path = Path.GetDirectoryName(dialog.FileName);
			file.SetFileTypeFromExtension();
			// A refused name shows a message and returns before any file is created on disk.
			if (!explorer.AddFile(file))
			{
				MessageBox.Show(file.Name + ": the test has a file of that name already.", "Capturer");
				return;
			}
			// Close releases the handle that File.Create opens, so the new empty file is not kept
			// locked.
			if (!File.Exists(dialog.FileName))
				File.Create(dialog.FileName).Close();
		}

		private void menuPrint_Click(object sender, EventArgs e)
		{
			FileDoc doc = dockPanel.ActiveDocument as FileDoc;
			if (doc == null)
				return;
			// Both handlers share lines. BeginPrint fills it from the editor before the first
			// page, and each PrintPage hands the same array to doc.Print.
			string[] lines = null;
			PrintDocument document = new PrintDocument();
			document.DocumentName = doc.File.Name;
			document.BeginPrint += delegate(object s, PrintEventArgs pe) { lines = doc.BeginPrint(false); };
			document.PrintPage += delegate(object s, PrintPageEventArgs pe) { doc.Print(pe, lines); };
			PrintPreviewDialog preview = new PrintPreviewDialog();
			preview.Document = document;
			preview.ShowDialog(this);
		}

		private void menuExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void menuBuild_Click(object sender, EventArgs e)
		{
			explorer.Build();
			// Builded reads explorer.Test.Build, so it runs after Build to report that build's
			// outcome.
			Builded(sender, e);
		}

		private void menuClean_Click(object sender, EventArgs e)
		{
			explorer.Clean();
			Cleaned(sender, e);
		}

		private void menuRun_Click(object sender, EventArgs e)
		{
			explorer.Go();
			// The status changes only if Go actually started the test's program.
			if (explorer.InProcess)
				statusBar.Text = "Running " + explorer.Test.Name;
		}

		private void menuStop_Click(object sender, EventArgs e)
		{
			explorer.Stop();
		}

		private void menuPublish_Click(object sender, EventArgs e)
		{
			explorer.Publish();
		}

		private void SelectFile(SFile file)
		{
			propertyGrid.SelectedObject = file;
		}

		private void SelectTest(STest test)
		{
			propertyGrid.SelectedObject = test;
		}

		private void Builded(object sender, EventArgs e)
		{
			statusBar.Text = explorer.Test.Build ? "Build succeeded" : "Build failed";
		}

		private void Cleaned(object sender, EventArgs e)
		{
			statusBar.Text = "Cleaned";
		}

		/// <summary>
		/// Raised when the test's program ends.
		/// </summary>
		private void ProcessExited(object sender, EventArgs e)
		{
			// BeginInvoke queues the change on the form's own thread, so this handler can be
			// called from a thread other than the UI one.
			BeginInvoke(new MethodInvoker(delegate { statusBar.Text = "Process ended"; }));
		}

		private void ShowErrors(CompilerResults results)
		{
			// Clearing first keeps only the latest build's errors. Each error becomes a row of
			// file, line and message, matching the three columns.
			listErrors.Items.Clear();
			foreach (CompilerError error in results.Errors)
			{
				ListViewItem item = new ListViewItem(error.FileName);
				item.SubItems.Add(error.Line.ToString());
				item.SubItems.Add(error.ErrorText);
				listErrors.Items.Add(item);
			}
		}
	}
}
