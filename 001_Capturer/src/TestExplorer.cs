/*
 * Shows one test as a tree, with a root node for the test and one child node per file, each
 * child's icon chosen by file type. Selecting a node, double-clicking it or using the right-click
 * menu works through the node's Tag: it reports to caller-supplied callbacks, opens editor
 * documents in the dock panel, or builds, cleans, deletes and publishes. A whole-test build
 * compiles every file into bin/output.exe under the test path, copies the helper libraries beside
 * it and records that path. Go then runs that program as a child process until it exits or Stop
 * kills it. Results of both whole-test and single-file builds go to the static error delegate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.CodeDom.Compiler;


using Dev4Arabs;

using WeifenLuo.WinFormsUI;


namespace Capturer
{
	/// <summary>
	/// Dockable explorer showing the current test and its files;
	/// </summary>
	public class TestExplorer : WeifenLuo.WinFormsUI.DockContent
	{
		#region delegates
		///////////////////////////////////////////////////////////////////
		public delegate void ObjectSelectionFileCallback(SFile file);
		public delegate void ObjectSelectionTestCallback(STest test);
		public delegate void ErrorCompilationDelegate(CompilerResults results);
		public delegate void NotifyMenuClick(Object sender, EventArgs e);

		/// <summary>
		/// Static, so it is shared by every explorer and is the only target the static single-file
		/// Build can report to; when null, compiler results are dropped.
		/// </summary>
		public static ErrorCompilationDelegate m_errorsDelegate = null;
		#endregion

		#region controls
		///////////////////////////////////////////////////////////////////
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemBuidl;
		private System.Windows.Forms.MenuItem menuItemClean;
		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.ComponentModel.IContainer components;
		private Dev4Arabs.OfficeMenus officeMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2; //=> Publish
		#endregion

		#region members
		///////////////////////////////////////////////////////////////////
		private string[] m_libs = null;
		private ObjectSelectionFileCallback m_selectionFileCallback = null;
		private ObjectSelectionTestCallback m_selectionTestCallback = null;
		/// <summary>
		/// Path of the last successful whole-test build. It is null after a failed build or a
		/// Clean, and Go does nothing while it is null.
		/// </summary>
		private string m_assemblyLocation = null;

		private STest m_test = null;

		/// <summary>
		/// Invoked only when the test root is built or cleaned from the menu; single-file builds
		/// and cleans do not raise them.
		/// </summary>
		private NotifyMenuClick m_builded = null;
		private NotifyMenuClick m_cleaned = null;
		#endregion

		/////////////////////////////////////////////
		public TestExplorer()
		{
			string executionPath = Path.GetDirectoryName(Application.ExecutablePath);
			
			// File.Copy in CopyLibs throws if any of these files is missing beside the executable,
			// so a successful build would then end with an exception.
			m_libs = new string[]{Path.Combine(executionPath, "LibCommon.dll"),
									 Path.Combine(executionPath, "LibWeb.dll"),
									 Path.Combine(executionPath, "LibWin.dll"),
									 Path.Combine(executionPath, "LibHTTP.dll"),
									 Path.Combine(executionPath, "LibTCP.dll"),
									 Path.Combine(executionPath, "Interop.SHDocVw.dll")};
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TestExplorer));
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemBuidl = new System.Windows.Forms.MenuItem();
			this.menuItemClean = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.ContextMenu = this.contextMenu1;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.ImageList = this.imageList1;
			this.treeView1.Indent = 19;
			this.treeView1.Location = new System.Drawing.Point(0, 25);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(246, 296);
			this.treeView1.TabIndex = 0;
			this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemBuidl,
																						 this.menuItemClean,
																						 this.menuItem3,
																						 this.menuItemDelete,
																						 this.menuItem1,
																						 this.menuItem2});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// menuItemBuidl
			// 
			this.menuItemBuidl.Index = 0;
			this.menuItemBuidl.Text = "Build";
			this.menuItemBuidl.Click += new System.EventHandler(this.menuItemBuidl_Click);
			// 
			// menuItemClean
			// 
			this.menuItemClean.Index = 1;
			this.menuItemClean.Text = "Clean";
			this.menuItemClean.Click += new System.EventHandler(this.menuItemClean_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 3;
			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 4;
			this.menuItem1.Text = "-";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 5;
			this.menuItem2.Text = "Publish";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// TestExplorer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(246, 323);
			this.Controls.Add(this.treeView1);
			this.DockPadding.Bottom = 2;
			this.DockPadding.Top = 25;
			this.HideOnClose = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TestExplorer";
			this.ShowHint = WeifenLuo.WinFormsUI.DockState.DockRight;
			this.Text = "Test Explorer";
			this.Load += new System.EventHandler(this.TestExplorer_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Assign SelectionFileCallback's delegate
		/// </summary>
		/////////////////////////////////////////
		public ObjectSelectionFileCallback SelectionFileCallback
		{
			get { return m_selectionFileCallback; }
			set { m_selectionFileCallback = value; }
		}

		/// <summary>
		/// Assign SelectionTestCallback's delegate
		/// </summary>
		/////////////////////////////////////////
		public ObjectSelectionTestCallback SelectionTestCallback
		{
			get { return m_selectionTestCallback; }
			set { m_selectionTestCallback = value; }
		}

		/// <summary>
		/// Get or set current test
		/// </summary>
		/////////////////////////////////////////
		public STest Test
		{
			get { return m_test; }
			set
			{
				m_test = value;
				// The tree is rebuilt from scratch, and the root must be added before the files
				// because AddTree always attaches to Nodes[0]. Assigning null leaves the tree
				// empty.
				treeView1.Nodes.Clear();
				if(m_test!=null)
				{
					TreeNode node = new TreeNode(m_test.Name);
					// Menu and popup handlers tell the root from file nodes by the runtime type of
					// Tag, so every node created here carries an STest or SFile.
					node.Tag = m_test;
					treeView1.Nodes.Add(node);
					for(int i=0;i<m_test.Files.Count;i++)
					{
						SFile file = (SFile)m_test.Files[i];
						AddTree(file);						
					}
					treeView1.ExpandAll();
				}
			}
		}

		/// <summary>
		/// Load test
		/// </summary>
		/// <param name="filename"></param>
		/////////////////////////////////////////
		public void LoadTest(string filename)
		{
			// Read and parse errors propagate to the caller, and the current test is replaced only
			// after setXml returns.
			StreamReader sr = new StreamReader(filename, System.Text.Encoding.UTF8);
			string content = sr.ReadToEnd();
			sr.Close();
			
			STest test = new STest();
			test.setXml(content);

			this.Test = test;						
			treeView1.ExpandAll();			
		}

		/// <summary>
		/// Save test
		/// </summary>
		/////////////////////////////////////////
		public void SaveTest()
		{
			if(m_test!=null)
			{
				m_test.Save();
			}
		}

		/// <summary>
		/// Returns false when no test is loaded or when a file with the same name, ignoring case,
		/// already exists; for example, "Main.cs" is rejected if "main.CS" is present. On success
		/// the file goes into both the model list and the tree so the two stay in step.
		/// </summary>
		public bool AddFile(SFile file)
		{
			if( m_test!=null )
			{
				if( this.FindFile(file.Name)!=null)
				{
					return false;
				}

				m_test.Files.Add(file);
				AddTree(file);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Add file to explorer
		/// </summary>
		/// <param name="file"></param>
		/////////////////////////////////////////
		private void AddTree(SFile file)
		{
			// Assumes the test root exists, which the Test setter guarantees before any file is
			// added.
			TreeNode testNode = treeView1.Nodes[0];
			if(testNode!=null)
			{
				int id = 0;
				// The id is an index into imageList1. TXT files and any type not listed share
				// image 12.
				switch(file.Type)
				{
					case SFile.FileType.CS:		id = 7;		break;
					case SFile.FileType.HTM:	id = 11;	break;
					case SFile.FileType.XML:	id = 10;	break;
					case SFile.FileType.TXT:	id = 12;	break;
					case SFile.FileType.VB:		id = 14;	break;
					default:					id = 12;	break;
				}
				TreeNode node = new TreeNode(file.Name, id, id);
				node.Tag = file;

				testNode.Nodes.Add(node);
			}
		}

		/// <summary>
		/// Event : double click on treeview
		/// </summary>
		/////////////////////////////////////////
		private void treeView1_DoubleClick(object sender, System.EventArgs e)
		{
			// The file is found by the node's text, so the root node opens nothing unless a file
			// has the test's name. An already open document is shown again instead of creating a
			// second one.
			if(sender.GetType()==typeof(TreeView) && treeView1.SelectedNode!=null)
			{
				string text = treeView1.SelectedNode.Text;
				SFile file = this.FindFile(text);
				if(file!=null)
				{
					DockContent content = FindContent(text);
					if(content==null)
					{
						FileDoc doc = new FileDoc();						
						doc.File = file;
						doc.SetOffice(officeMenu);
						officeMenu.Start(doc);
						doc.Show(this.DockPanel);				
					}
					else
					{
						content.Show(this.DockPanel);
					}
				}
			}
		}

		private DockContent FindContent(string text)
		{
			// Matching ignores case: FileDoc documents are compared by file name, and any other
			// document by its window caption.
			DockContent[] contents = this.DockPanel.Documents;
			foreach(DockContent content in contents)
			{
				if(content.GetType() == typeof(FileDoc))
				{
					FileDoc doc = (FileDoc)content;
					if(doc.File.Name.ToLower()==text.ToLower())
					{
						return content;
					}
				}
				else if(content.Text.ToLower()==text.ToLower())
				{
					return content;
				}
			}
			return null;
		}

		///////////////////////////////////////////////////////

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// The file lookup runs first, so a file named like the test wins. The root is matched
			// by a case-sensitive comparison with the test name, and any other node, or no
			// selection, sends null to the test callback. The file callback is never called with
			// null.
			if(sender.GetType()==typeof(TreeView))
			{
				if(treeView1.SelectedNode!=null)
				{
					string text = treeView1.SelectedNode.Text;
					SFile file = this.FindFile(text);
					if(file!=null)
					{
						if(m_selectionFileCallback != null)
						{
							m_selectionFileCallback(file);
						}
					}
					else if(m_test.Name.CompareTo(text)==0)
					{
						if(m_selectionTestCallback!=null)
						{
							m_selectionTestCallback(m_test);
						}
					}
					else
					{
						if(m_selectionTestCallback!=null)
						{
							m_selectionTestCallback(null);
						}
					}				
				}
				else 
				{
					if(m_selectionTestCallback!=null)
					{
						m_selectionTestCallback(null);
					}
				}
			}			
		}

		///////////////////////////////////////////////////////
		private SFile FindFile(string name)
		{
			// Linear scan that ignores case. A test must be loaded, since m_test is used without a
			// check.
			for(int i=0;i<m_test.Files.Count;i++)
			{
				SFile file = (SFile)m_test.Files[i];

				if(file.Name.ToLower().CompareTo(name.ToLower())==0)
				{
					return file;
				}
			}
			return null;
		}

		///////////////////////////////////////////////////////
		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			// Only file nodes can be deleted. The tree node and the list entry are removed
			// together so FindFile and the tree stay consistent.
			if(treeView1.SelectedNode!=null && treeView1.SelectedNode.Tag.GetType()==typeof(SFile))
			{
				SFile file = (SFile)treeView1.SelectedNode.Tag;
				treeView1.SelectedNode.Remove();
				m_test.Files.Remove(file);
			}
		}



		///////////////////////////////////////////////////////

		public NotifyMenuClick Builded
		{
			get{ return m_builded; }
			set{ m_builded = value; }
		}

		public NotifyMenuClick Cleaned
		{
			get{ return m_cleaned; }
			set{ m_cleaned = value; }
		}
		
		///////////////////////////////////////////////////////
		private void menuItemClean_Click(object sender, System.EventArgs e)
		{
			// Cleaning the root removes every output and raises Cleaned; cleaning a file removes
			// only that file's outputs and raises nothing.
			if(treeView1.SelectedNode!=null)
			{
				if(treeView1.SelectedNode.Tag.GetType()==typeof(STest))
				{
					Clean();
					if(m_cleaned!=null)
					{
						m_cleaned(sender, e);
					}
				}
				else if(treeView1.SelectedNode.Tag.GetType()==typeof(SFile))
				{
					SFile file = (SFile)treeView1.SelectedNode.Tag;
					Clean(file);
				}
			}			
		}

		/// <summary>
		/// Build one file
		/// </summary>
		/// <param name="file"></param>
		/////////////////////////////////////////
		public static void Build(string language, SFile file)
		{
			// Output folders are created under the file's own folder, not the test's. The result
			// is never stored in m_assemblyLocation, so Go cannot run a single-file build.
			string filename = file.Path + System.IO.Path.DirectorySeparatorChar + file.Name;

			string obj = file.Path + System.IO.Path.DirectorySeparatorChar + "obj";
			Directory.CreateDirectory(obj);
			
			string bin = file.Path + System.IO.Path.DirectorySeparatorChar + "bin";
			Directory.CreateDirectory(bin);
			
			bin += (System.IO.Path.DirectorySeparatorChar + "output.exe");

			try
			{
				// A delete failure, for example while output.exe is still running, is swallowed
				// and compilation goes ahead.
				File.Delete(bin);
			}
			catch(Exception ee)
			{
			}
			
			CompilerResults results = new CompilerResults(new TempFileCollection(obj));			
			ScriptEngine.AssemblyGenerator.CreateOutputDLLFromFile(language, bin, ref results, filename, null);
			
			if(m_errorsDelegate!=null)
			{
			    m_errorsDelegate(results);				
			}
		}

		public void Clean(SFile file)
		{
			// Deletes from obj and bin every file whose name starts with the base name. For
			// example, "Login.cs" gives the pattern "Login*.*", which also removes
			// LoginHelper.dll. A missing folder throws inside the try and is ignored.
			string name = System.IO.Path.GetFileNameWithoutExtension(file.Name);

			try
			{
				// obj
				string[] files = Directory.GetFiles(file.Path + System.IO.Path.DirectorySeparatorChar + "obj", name + "*.*");
				foreach(string f in files)
				{
					File.Delete(f);
				}
			}
			catch(Exception ee)
			{
			}
		    
			try
			{
				// bin
				string[] files = Directory.GetFiles(file.Path + System.IO.Path.DirectorySeparatorChar + "bin", name + "*.*");
				foreach(string f in files)
				{
					File.Delete(f);
				}
			}
			catch(Exception ee)
			{
			}
		}

		public void Build()
		{
			// Cleaning first resets m_assemblyLocation and Test.Build, so a failed build cannot
			// leave an older program runnable.
			Clean();
						
			DockContent[] contents = this.DockPanel.Documents;
			// Open FileDoc documents are saved before compiling so the compiler reads the current
			// text from disk. The pass repeats once per test file and is skipped when the test has
			// no files.
			for(int i=0;i<m_test.Files.Count;i++)
			{
				SFile file = (SFile)m_test.Files[i];
				foreach(DockContent content in contents)
				{
					if(content.GetType() == typeof(FileDoc))
					{
						FileDoc doc = (FileDoc)content;
						doc.SaveDoc();
					}
				}
			}
			
			ArrayList filenames = new ArrayList();

			string obj = m_test.Path + System.IO.Path.DirectorySeparatorChar + "obj";
			Directory.CreateDirectory(obj);
			
			string bin = m_test.Path + System.IO.Path.DirectorySeparatorChar + "bin";
			Directory.CreateDirectory(bin);
			
			// The whole-test output always lands in the test's own bin folder, whatever folders
			// its files live in.
			string location = bin + (System.IO.Path.DirectorySeparatorChar + "output.exe");
						
			{
				for(int i=0;i<m_test.Files.Count;i++)
				{
					SFile file = (SFile)m_test.Files[i];
					string filename = file.Path + System.IO.Path.DirectorySeparatorChar + file.Name;
					filenames.Add(filename);
				}
			}
			
			CompilerResults results = new CompilerResults(new TempFileCollection(obj));

			string[] names = new string[filenames.Count];
			{
				for(int i=0;i<filenames.Count;i++)
				{
					names[i] = (string)filenames[i];
				}
			}
			
			// Only bare file names are passed as references; CopyLibs later places the files
			// themselves in bin next to output.exe.
			string[] libs = new string[m_libs.Length];
			for(int i=0;i<m_libs.Length;i++)
			{
				libs[i] = Path.GetFileName(m_libs[i]);
			}
			

			// On success the output path is stored, Test.Build is set and the libraries are
			// copied; on failure the path is cleared. Results are reported in both cases.
			bool res = ScriptEngine.AssemblyGenerator.CreateOutputDLLFromFileBatch(m_test.Language, location, ref results, names, libs);
			if(res==true)
			{
				m_assemblyLocation = location;
				Test.Build = true;
				
				// copy libraries
				CopyLibs(bin);										
			}
			else
			{				
				m_assemblyLocation = null;
				Test.Build = false;
			}

			if(m_errorsDelegate!=null)
			{
				m_errorsDelegate(results);				
			}
		}

		/// <summary>
		/// Clean all
		/// </summary>
		/////////////////////////////////////////
		public void Clean()
		{
			// Clearing the location first stops Go from starting a program whose files are being
			// removed. Every dll in bin is then deleted, including the copied libraries.
			m_assemblyLocation = null;

			for(int i=0;i<m_test.Files.Count;i++)
			{
				SFile file = (SFile)m_test.Files[i];
				Clean(file);
			}

			string bin = m_test.Path + System.IO.Path.DirectorySeparatorChar + "bin";
			try
			{
				string[] libs = Directory.GetFiles(bin, "*.dll");
				foreach(string lib in libs)
				{
					File.Delete(lib);
				}
			}
			catch(Exception ee)
			{
			}

			bin += (System.IO.Path.DirectorySeparatorChar + "output.exe");
			try
			{
				File.Delete(bin);
			}
			catch(Exception ee)
			{
			    // Only a failure to delete output.exe is logged; earlier delete failures are
			    // silent.
			    System.Console.Out.WriteLine(ee.Message);
			}

			this.Test.Build = false;
		}

		/// <summary>
		/// The one child process started by Go, or null when none is running.
		/// </summary>
		private System.Diagnostics.Process process = null;
		/// <summary>
		/// Set by Go and cleared only when the current process exits or is disposed; the public
		/// setter can override it.
		/// </summary>
		bool inProcess = false;
		public bool InProcess
		{
			get{ return inProcess; }
			set{ inProcess = value; }
		}

		EventHandler processExited = null;
		public EventHandler ProcessExited
		{
			get{ return processExited; }
			set{ processExited = value; }
		}

		public void Go()
		{
			// Nothing starts until a whole-test build has succeeded.
			if(m_assemblyLocation!=null)
			{		    
				// The flag is raised before the old process is killed; the Exited handler of the
				// killed process leaves the new run's state alone.
				inProcess = true;
				
				if(process!=null)
				{
					process.Kill();
				}
				
				this.process = new System.Diagnostics.Process();
				process.EnableRaisingEvents = true;
				// Exited is handled on this window's thread, as Go and Stop are.
				process.SynchronizingObject = this;
				
				process.Exited += new EventHandler(process_Exited);
				// Disposing the current process clears the run state in the same way as an exit
				// does.
				process.Disposed += new EventHandler(process_Exited);
				
				process.StartInfo.FileName = m_assemblyLocation;
				process.StartInfo.CreateNoWindow = true;
				
				process.Start();
			}			
		}

		private void process_Exited(object sender, EventArgs e)
		{
			// A run that Go has already replaced changes nothing.
			if(sender!=process)
				return;
			// Clearing the field lets Stop and Go see that no run is active. ProcessExited then
			// receives the finished process as its sender.
			process = null;

			inProcess = false;
			if(processExited!=null)
			{
				processExited(sender, e);
			}
		}

		public void Stop()
		{
			// Only requests termination; the run state is cleared later by process_Exited when
			// Exited fires.
			if(process!=null)
			{
				process.Kill();
			}
		}


		/// <summary>
		/// Publishes through a host and port; the connection-string overload below is the other
		/// path, and Publish() picks between them.
		/// </summary>
		private bool Publish(string host, int port)
		{
			return this.m_test.Publish(host, port);
		}

        ///////////////////////////////
		private void TestExplorer_Load(object sender, System.EventArgs e)
		{
			// Texts are set by menu position (0 Build, 1 Clean, 3 Delete, 5 Publish). Positions 2
			// and 4 are separators, so these indexes must follow the order in InitializeComponent.
			this.Text = CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerTitle");

			
			this.contextMenu1.MenuItems[0].Text = CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerCtxMenuBuild");
			this.contextMenu1.MenuItems[1].Text = CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerCtxMenuClean");
			this.contextMenu1.MenuItems[3].Text = CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerCtxMenuDelete");
			this.contextMenu1.MenuItems[5].Text = CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerCtxMenuPublish");
		}

		private bool Publish(string cnxStr)
		{
			return this.m_test.Publish(cnxStr);
		}

		/// <summary>
		/// Set office
		/// </summary>
		/// <param name="office"></param>
		///////////////////////////////////////////
		public void SetOffice(OfficeMenus office)
		{						
			officeMenu = office;
			// Must be called before any double-click or context-menu popup, since both use
			// officeMenu without a null check.
			office.AddPicture(this.menuItemBuidl, 10);
		}

		private void CopyLibs(string dir)
		{
			for(int i=0;i<m_libs.Length;i++)
			{
				string name = Path.GetFileName(m_libs[i]);
				File.Copy(m_libs[i], Path.Combine(dir, name), true);
			}
		}

		/// <summary>
		/// Everything is hidden first and then shown by the selected node's Tag type. The root gets
		/// Build, Clean, a separator and Publish; a file gets Build, Clean, a separator and Delete.
		/// With no node selected, all items stay hidden.
		/// </summary>
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{			
			// build
			this.contextMenu1.MenuItems[0].Visible = false;

			// clean
			this.contextMenu1.MenuItems[1].Visible = false;

			// separateur
			this.contextMenu1.MenuItems[2].Visible = false;
				
			// delete
			this.contextMenu1.MenuItems[3].Visible = false;

			// separateur
			this.contextMenu1.MenuItems[4].Visible = false;

			// publish
			this.contextMenu1.MenuItems[5].Visible = false;
    		
			if(treeView1.SelectedNode!=null)
			{
				if(treeView1.SelectedNode.Tag.GetType()==typeof(STest))
				{
					// build
					this.contextMenu1.MenuItems[0].Visible = true;

					// clean
					this.contextMenu1.MenuItems[1].Visible = true;

					// separateur
					this.contextMenu1.MenuItems[2].Visible = false;
				
					// delete
					this.contextMenu1.MenuItems[3].Visible = false;

					// separateur
					this.contextMenu1.MenuItems[4].Visible = true;

					// publish
					this.contextMenu1.MenuItems[5].Visible = true;
				}
				else if(treeView1.SelectedNode.Tag.GetType()==typeof(SFile))
				{
					// build
					this.contextMenu1.MenuItems[0].Visible = true;

					// clean
					this.contextMenu1.MenuItems[1].Visible = true;

					// separateur
					this.contextMenu1.MenuItems[2].Visible = true;
				
					// delete
					this.contextMenu1.MenuItems[3].Visible = true;

					// separateur
					this.contextMenu1.MenuItems[4].Visible = false;

					// publish
					this.contextMenu1.MenuItems[5].Visible = false;
				}
				
			}
			// The picture is registered and the menu restarted on every popup, after visibility
			// has been decided.
			this.officeMenu.AddPicture(this.menuItemBuidl, 10);
			this.officeMenu.Start(this);
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Publish();
		}

		/// <summary>
		/// With collector access on, the host and port overload is used; its result is ignored, no
		/// message is shown and exceptions propagate. Otherwise, a connection string is built and
		/// success or failure is reported in a message box, and any exception is shown as its
		/// message.
		/// </summary>
		public void Publish()
		{
			if(CommonGui.Options.CollectorAccess)
			{
				Publish(CommonGui.Options.CollectorHost, CommonGui.Options.CollectorPort);
			}
			else
			{
				try
				{
					string cnxStr = CommonGui.Options.ConnexionStringBuild();
					bool ok = Publish(cnxStr);
					if(ok)
					{
						MessageBox.Show(CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerMsg1"), "Capturer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBox.Show(CommonGui.MyResourceManager.GetString("txtCaptureTestExplorerMsg2"), "Capturer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				catch(Exception ee)
				{
					MessageBox.Show(ee.Message, "Capturer");
				}
			}
		}

		private void treeView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Right-clicking selects the node under the cursor before the menu opens, so the popup
			// and click handlers act on that node. Right-clicking empty space selects nothing and
			// hides every item.
			if( e.Button== System.Windows.Forms.MouseButtons.Right )
			{
				treeView1.SelectedNode=treeView1.GetNodeAt( e.X, e.Y );
			}
		}
		
		/// <summary>
		/// Build
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/////////////////////////////////////////////////
		public void menuItemBuidl_Click(object sender, System.EventArgs e)
		{
			// The root runs the whole-test build and raises Builded. A file is compiled alone with
			// the test's language and raises no notification.
			if(treeView1.SelectedNode!=null)
			{
				if(treeView1.SelectedNode.Tag.GetType()==typeof(STest))
				{
					this.Build();
					
					if(m_builded!=null)
					{
						m_builded(sender, e);
					}

				}
				else if(treeView1.SelectedNode.Tag.GetType()==typeof(SFile))
				{
					SFile file = (SFile)treeView1.SelectedNode.Tag;
					Build(m_test.Language, file);
				}
			}
		}

				
	}
}
