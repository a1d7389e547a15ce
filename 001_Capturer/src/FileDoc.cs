/*
 * Hosts one text file in a dockable window built around a Scintilla editor, with Edit and Search
 * menus, bookmarks, brace commands, code completion and plain-text printing. Assigning the File
 * property picks a highlighting language from the file type and loads the text from the file's
 * path and name; SaveDoc writes it back there. One modified flag, mirrored by a trailing " *" in
 * the window title, is set by the editor's change handlers, cleared by loading or saving, and
 * checked when the window closes. Printing is a two-step protocol: BeginPrint splits the text and
 * resets a line cursor, then Print is called once per page and advances that cursor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using WeifenLuo.WinFormsUI;
using LibCommon;
using Scintilla;
namespace Capturer
{
	/// <summary>
	/// A dock-panel document whose editor is created in the constructor rather than in the designer
	/// code; the Edit and Search menus are merged into the host's menu by their MergeOrder values 1
	/// and 2.
	/// </summary>
	public class FileDoc : WeifenLuo.WinFormsUI.DockContent
	{
        private MainMenu mainMenu;
        private MenuItem menuItem1;
        private MenuItem menuItemUndo;
        private MenuItem menuItemRedo;
        private MenuItem menuItem2;
        private MenuItem menuItemCut;
        private MenuItem menuItemCopy;
        private MenuItem menuItemPaste;
        private MenuItem menuItemMargin;
        private MenuItem menuItemSelectBrace;
        private MenuItem menuItemMatchBrace;
        private MenuItem menuItem5;
        private MenuItem menuItem6;
        private ContextMenu contextMenu1;
        private MenuItem menuItemCtxUndo;
        private MenuItem menuItemCtxRedo;
        private MenuItem menuItem3;
        private MenuItem menuItemCtxCut;
        private MenuItem menuItemCtxCopy;
        private MenuItem menuItemCtxPaste;
        private MenuItem menuItem4;
        private MenuItem menuItemCtxSelectAll;
        private MenuItem menuItem7;
        private MenuItem menuItemToogleBook;
        private MenuItem menuItemNextbookmark;
        private MenuItem menuItemPreviousBookmark;
        private MenuItem menuItemClearAll;
        /// <summary>
        /// Public, so other code can reach the editor directly, for example to print or inspect the
        /// selection.
        /// </summary>
        public Scintilla.ScintillaControl scintillaControl1;
        /// <summary>
        /// Loaded once per document in the constructor and kept so GetAutoCompleteKeywords can read
        /// keyword classes from it later.
        /// </summary>
        private Scintilla.Configuration.Scintilla config = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Static, so every open document shares one manager for method lists and call-tip
        /// signatures.
        /// </summary>
        private static CommonGui.SignatureMethodManager mManager = new CommonGui.SignatureMethodManager();
        /// <summary>
        /// Starts as an empty SFile so the title and persist string have a file before the File
        /// property is assigned; the File setter can replace it with null.
        /// </summary>
        private SFile m_file  = new SFile();
        /// <summary>
        /// Starts true, so a new document shows " *" and asks to be saved on close until a load or
        /// save clears it.
        /// </summary>
        private bool  m_modified = true;
        /// <summary>
        /// Index of the next line Print will draw; it persists between PrintPage calls so a later
        /// page resumes where the previous one stopped.
        /// </summary>
        private int   linesPrinted = 0;        
		public FileDoc()
		{
			//
			// Required for Windows Form Designer support
			//
            this.scintillaControl1 = new Scintilla.ScintillaControl();
            // 
            // scintillaControl1
            // 
            this.scintillaControl1.AnchorPosition = 0;
            // 32 is the space character, matching the space-joined lists built by
            // GetAutoCompleteKeywords and returned for member completion.
            this.scintillaControl1.AutoCSeparator = 32;
            this.scintillaControl1.AutoCTypeSeparator = 63;
            this.scintillaControl1.CaretFore = 0;
            this.scintillaControl1.CaretLineBack = 65535;
            this.scintillaControl1.CaretPeriod = 500;
            this.scintillaControl1.CaretWidth = 1;
            this.scintillaControl1.CodePage = 0;
            this.scintillaControl1.Configuration = null;
            this.scintillaControl1.ControlCharSymbol = 0;
            this.scintillaControl1.CurrentPos = 0;
            this.scintillaControl1.CursorType = -1;
            this.scintillaControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scintillaControl1.DocPointer = 226082624;
            this.scintillaControl1.EdgeColour = 12632256;
            this.scintillaControl1.EdgeColumn = 0;
            this.scintillaControl1.EdgeMode = 0;
            this.scintillaControl1.EndAtLastLine = 1;
            this.scintillaControl1.EndOfLineMode = Scintilla.Enums.EndOfLine.CarriageReturnLineFeed;
            this.scintillaControl1.EOLMode = 0;
            this.scintillaControl1.HighlightGuide = 0;
            this.scintillaControl1.Indent = 0;
            this.scintillaControl1.IsAutoCGetAutoHide = true;
            this.scintillaControl1.IsAutoCGetCancelAtStart = true;
            this.scintillaControl1.IsAutoCGetChooseSingle = false;
            this.scintillaControl1.IsAutoCGetDropRestOfWord = true;
            this.scintillaControl1.IsAutoCGetIgnoreCase = false;
            this.scintillaControl1.IsBackSpaceUnIndents = false;
            this.scintillaControl1.IsBufferedDraw = true;
            this.scintillaControl1.IsCaretLineVisible = false;
            this.scintillaControl1.IsFocus = false;
            this.scintillaControl1.IsHScrollBar = true;
            this.scintillaControl1.IsIndentationGuides = false;
            this.scintillaControl1.IsMouseDownCaptures = true;
            this.scintillaControl1.IsOvertype = false;
            this.scintillaControl1.IsReadOnly = false;
            this.scintillaControl1.IsTabIndents = true;
            this.scintillaControl1.IsTwoPhaseDraw = true;
            this.scintillaControl1.IsUndoCollection = true;
            this.scintillaControl1.IsUsePalette = false;
            this.scintillaControl1.IsUseTabs = true;
            this.scintillaControl1.IsViewEOL = false;
            this.scintillaControl1.IsVScrollBar = true;
            this.scintillaControl1.LayoutCache = 1;
            this.scintillaControl1.Lexer = 0;
            this.scintillaControl1.Location = new System.Drawing.Point(0, 0);
            this.scintillaControl1.MarginLeft = 0;
            this.scintillaControl1.MarginRight = 0;
            this.scintillaControl1.ModEventMask = 3959;
            this.scintillaControl1.MouseDwellTime = 10000000;
            this.scintillaControl1.Name = "scintillaControl1";
            this.scintillaControl1.PrintColourMode = 0;
            this.scintillaControl1.PrintMagnification = 0;
            this.scintillaControl1.PrintWrapMode = 1;
            this.scintillaControl1.ScrollWidth = 2000;
            this.scintillaControl1.SearchFlags = 0;
            this.scintillaControl1.SelectionEnd = 0;
            this.scintillaControl1.SelectionMode = 0;
            this.scintillaControl1.SelectionStart = 0;
            this.scintillaControl1.Size = new System.Drawing.Size(944, 566);
            this.scintillaControl1.Status = 0;
            this.scintillaControl1.StyleBits = 5;
            this.scintillaControl1.TabIndex = 0;
            this.scintillaControl1.TabWidth = 8;
            this.scintillaControl1.TargetEnd = 0;
            this.scintillaControl1.TargetStart = 0;
            this.scintillaControl1.ViewWhitespace = Scintilla.Enums.WhiteSpace.Invisible;
            this.scintillaControl1.ViewWS = 0;
            this.scintillaControl1.WrapMode = 0;
            this.scintillaControl1.WrapStartIndent = 0;
            this.scintillaControl1.WrapVisualFlags = 0;
            this.scintillaControl1.WrapVisualFlagsLocation = 0;
            this.scintillaControl1.XOffset = 0;
            this.scintillaControl1.ZoomLevel = 0;
            // 

            InitializeComponent();

            // The editor is added only after InitializeComponent has set up the form, and
            // DockStyle.Fill makes it cover the whole client area.
            this.Controls.Add(this.scintillaControl1);
            // 
            // scintillaControl1
            // 
            this.scintillaControl1.Text = "";

           // The configuration is read from the ScintillaNET.xml resource through this assembly,
           // so the file must be embedded in the same assembly as this class.
           Scintilla.Configuration.ConfigurationUtility cu = new Scintilla.Configuration.ConfigurationUtility(this.GetType().Module.Assembly);
           config = (Scintilla.Configuration.Scintilla) cu.LoadConfiguration(typeof(Scintilla.Configuration.Scintilla), "ScintillaNET.xml");
           this.scintillaControl1.Configuration = config;
           // Set after the configuration is assigned, so the final code page is UTF-8 whatever the
           // earlier value; editor positions then count UTF-8 bytes, which auto_complete relies
           // on.
           this.scintillaControl1.CodePage = 65001;

           // These events drive the modified flag, and CharAdded also triggers completion. Text
           // inserted without typing (a paste, a redo) marks it through the TextDeleted handler.
           scintillaControl1.CharAdded += new Scintilla.CharAddedHandler(this.scintillaControl1_CharAdded);
           // TextDeleted and TextInserted share one handler because both only mark the document
           // modified; the handler ignores position and length.
           scintillaControl1.TextDeleted += new Scintilla.TextDeletedHandler(this.scintillaControl1_TextDeleted);
           scintillaControl1.TextInserted += new Scintilla.TextInsertedHandler(this.scintillaControl1_TextDeleted);
           scintillaControl1.Property("autocompleteword", "1");

           this.Text = m_file.Name + " *";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released here; the editor is owned by the form's
			// Controls collection and is disposed with it by the base class.
			if( disposing )
			{
				if(components != null)
				{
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
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FileDoc));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemUndo = new System.Windows.Forms.MenuItem();
            this.menuItemRedo = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemCut = new System.Windows.Forms.MenuItem();
            this.menuItemCopy = new System.Windows.Forms.MenuItem();
            this.menuItemPaste = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItemMatchBrace = new System.Windows.Forms.MenuItem();
            this.menuItemSelectBrace = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemMargin = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemToogleBook = new System.Windows.Forms.MenuItem();
            this.menuItemNextbookmark = new System.Windows.Forms.MenuItem();
            this.menuItemPreviousBookmark = new System.Windows.Forms.MenuItem();
            this.menuItemClearAll = new System.Windows.Forms.MenuItem();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemCtxUndo = new System.Windows.Forms.MenuItem();
            this.menuItemCtxRedo = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemCtxCut = new System.Windows.Forms.MenuItem();
            this.menuItemCtxCopy = new System.Windows.Forms.MenuItem();
            this.menuItemCtxPaste = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemCtxSelectAll = new System.Windows.Forms.MenuItem();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[2] {
                                                                                      this.menuItem1,
                                                                                      this.menuItem7});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[11] {
                                                                                         this.menuItemUndo,
                                                                                         this.menuItemRedo,
                                                                                         this.menuItem2,
                                                                                         this.menuItemCut,
                                                                                         this.menuItemCopy,
                                                                                         this.menuItemPaste,
                                                                                         this.menuItem5,
                                                                                         this.menuItemMatchBrace,
                                                                                         this.menuItemSelectBrace,
                                                                                         this.menuItem6,
                                                                                         this.menuItemMargin});
            this.menuItem1.MergeOrder = 1;
            this.menuItem1.Text = "Edit";
            // 
            // menuItemUndo
            // 
            this.menuItemUndo.Index = 0;
            this.menuItemUndo.Text = "Undo";
            this.menuItemUndo.Click += new System.EventHandler(this.menuItemUndo_Click);
            // 
            // menuItemRedo
            // 
            this.menuItemRedo.Index = 1;
            this.menuItemRedo.Text = "Redo";
            this.menuItemRedo.Click += new System.EventHandler(this.menuItemRedo_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // menuItemCut
            // 
            this.menuItemCut.Index = 3;
            this.menuItemCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.menuItemCut.Text = "Cut";
            this.menuItemCut.Click += new System.EventHandler(this.menuItemCut_Click);
            // 
            // menuItemCopy
            // 
            this.menuItemCopy.Index = 4;
            this.menuItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuItemCopy.Text = "Copy";
            this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
            // 
            // menuItemPaste
            // 
            this.menuItemPaste.Index = 5;
            this.menuItemPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuItemPaste.Text = "Paste";
            this.menuItemPaste.Click += new System.EventHandler(this.menuItemPaste_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 6;
            this.menuItem5.Text = "-";
            // 
            // menuItemMatchBrace
            // 
            this.menuItemMatchBrace.Index = 7;
            this.menuItemMatchBrace.Text = "Match Brace";
            this.menuItemMatchBrace.Click += new System.EventHandler(this.menuItemMatchBrace_Click);
            // 
            // menuItemSelectBrace
            // 
            this.menuItemSelectBrace.Index = 8;
            this.menuItemSelectBrace.Text = "Select to Brace";
            this.menuItemSelectBrace.Click += new System.EventHandler(this.menuItemSelectBrace_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 9;
            this.menuItem6.Text = "-";
            // 
            // menuItemMargin
            // 
            this.menuItemMargin.Index = 10;
            this.menuItemMargin.Text = "Margin";
            this.menuItemMargin.Click += new System.EventHandler(this.menuItemMargin_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[4] {
                                                                                       this.menuItemToogleBook,
                                                                                       this.menuItemNextbookmark,
                                                                                       this.menuItemPreviousBookmark,
                                                                                       this.menuItemClearAll});
            this.menuItem7.MergeOrder = 2;
            this.menuItem7.Text = "Search";
            // 
            // menuItemToogleBook
            // 
            this.menuItemToogleBook.Index = 0;
            this.menuItemToogleBook.Shortcut = System.Windows.Forms.Shortcut.CtrlF2;
            this.menuItemToogleBook.Text = "Toogle Bookmark";
            this.menuItemToogleBook.Click += new System.EventHandler(this.menuItemToogleBook_Click);
            // 
            // menuItemNextbookmark
            // 
            this.menuItemNextbookmark.Index = 1;
            this.menuItemNextbookmark.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.menuItemNextbookmark.Text = "Next Bookmark";
            this.menuItemNextbookmark.Click += new System.EventHandler(this.menuItemNextbookmark_Click);
            // 
            // menuItemPreviousBookmark
            // 
            this.menuItemPreviousBookmark.Index = 2;
            this.menuItemPreviousBookmark.Shortcut = System.Windows.Forms.Shortcut.ShiftF2;
            this.menuItemPreviousBookmark.Text = "Previous Bookmark";
            this.menuItemPreviousBookmark.Click += new System.EventHandler(this.menuItemPreviousBookmark_Click);
            // 
            // menuItemClearAll
            // 
            this.menuItemClearAll.Index = 3;
            this.menuItemClearAll.Text = "Clear All Bookmarks";
            this.menuItemClearAll.Click += new System.EventHandler(this.menuItemClearAll_Click);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[8] {
                                                                                           this.menuItemCtxUndo,
                                                                                           this.menuItemCtxRedo,
                                                                                           this.menuItem3,
                                                                                           this.menuItemCtxCut,
                                                                                           this.menuItemCtxCopy,
                                                                                           this.menuItemCtxPaste,
                                                                                           this.menuItem4,
                                                                                           this.menuItemCtxSelectAll});
            // 
            // menuItemCtxUndo
            // 
            this.menuItemCtxUndo.Index = 0;
            this.menuItemCtxUndo.Text = "Undo";
            this.menuItemCtxUndo.Click += new System.EventHandler(this.menuItemCtxUndo_Click);
            // 
            // menuItemCtxRedo
            // 
            this.menuItemCtxRedo.Index = 1;
            this.menuItemCtxRedo.Text = "Redo";
            this.menuItemCtxRedo.Click += new System.EventHandler(this.menuItemCtxRedo_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // menuItemCtxCut
            // 
            this.menuItemCtxCut.Index = 3;
            this.menuItemCtxCut.Text = "Cut";
            this.menuItemCtxCut.Click += new System.EventHandler(this.menuItemCtxCut_Click);
            // 
            // menuItemCtxCopy
            // 
            this.menuItemCtxCopy.Index = 4;
            this.menuItemCtxCopy.Text = "Copy";
            this.menuItemCtxCopy.Click += new System.EventHandler(this.menuItemCtxCopy_Click);
            // 
            // menuItemCtxPaste
            // 
            this.menuItemCtxPaste.Index = 5;
            this.menuItemCtxPaste.Text = "Paste";
            this.menuItemCtxPaste.Click += new System.EventHandler(this.menuItemCtxPaste_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 6;
            this.menuItem4.Text = "-";
            // 
            // menuItemCtxSelectAll
            // 
            this.menuItemCtxSelectAll.Index = 7;
            this.menuItemCtxSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuItemCtxSelectAll.Text = "Select All";
            this.menuItemCtxSelectAll.Click += new System.EventHandler(this.menuItemCtxSelectAll_Click);
            // 
            // FileDoc
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(216, 169);
            this.ContextMenu = this.contextMenu1;
            this.DockPadding.All = 2;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.Name = "FileDoc";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FileDoc_Closing);
            this.Load += new System.EventHandler(this.FileDoc_Load);

        }
		#endregion
        /// <summary>
        /// The docking library stores this string when it saves the layout; it is the type name,
        /// the full file path and the bare file name joined by commas, e.g.
        /// "Capturer.FileDoc,C:\work\a.cs,a.cs" for path "C:\work" and name "a.cs".
        /// </summary>
        protected override string GetPersistString()
        {
            return this.GetType().ToString() + "," + m_file.Path + System.IO.Path.DirectorySeparatorChar + m_file.Name + "," + m_file.Name;
        }

        /// <summary>
        /// Handles the Edit menu's Undo item.
        /// </summary>
        private void menuItemUndo_Click(object sender, System.EventArgs e)
        {
            // Undo, like the other edit commands below, goes straight to the editor; the menu and
            // context-menu handlers are duplicates of each other.
            scintillaControl1.Undo();
        }
     
        /// <summary>
        /// Writes only when there are unsaved changes, so calling it on an unmodified document does
        /// nothing.
        /// </summary>
        public void SaveDoc()
        {
            if (m_modified)
            {
                // With no folder set there is nowhere to write: the error box is shown and the
                // method returns with the flag still set, so the title keeps its " *".
                if (m_file.Path.Length == 0)
                {
                    MessageBox.Show(CommonGui.MyResourceManager.GetString("txtCaptureFileDocMsg1"), "Capturer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                {
                    // The target folder is created first so the StreamWriter below can create the
                    // file, which it overwrites if present.
                    if (!Directory.Exists(m_file.Path)) Directory.CreateDirectory(m_file.Path);
                    StreamWriter sw = new StreamWriter(m_file.Path + System.IO.Path.DirectorySeparatorChar + m_file.Name);
                    sw.Write(scintillaControl1.Text);
                    sw.Close();
                }

                // Flag and title are cleared only after the write has finished; if the writer
                // throws, the document stays marked modified.
                m_modified = false;
                this.Text = m_file.Name;
             }
        }

        /// <summary>
        /// Replaces the editor text with the file's contents when the file exists; a missing file
        /// leaves the text, the flag and the title exactly as they were.
        /// </summary>
        public void LoadDoc(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
               StreamReader sr = new StreamReader(filename, Encoding.UTF8);
               scintillaControl1.Text = sr.ReadToEnd();
               sr.Close();
               // The flag is cleared after the text is replaced, so the document reads as
               // unmodified even if setting the text raised the change handlers wired in the
               // constructor.
               m_modified = false;
               this.Text = m_file.Name;

                // Hides margin 1, the margin the Margin menu item widens to 40; the item's check
                // mark is not changed here.
                scintillaControl1.SetMarginWidthN(1, 0);
            }
        }

        public SFile File
        {
            get { return m_file; }
            // Setting the file also loads it, so assign Path and Name on the SFile before handing
            // it over; a null value is stored but nothing else happens.
            set
            {
                m_file = value;
                if (m_file != null)
                {
                    m_file.SetFileTypeFromExtension();
                    // XML and TXT clear the language, giving no highlighting; any other type keeps
                    // whatever language was set before.
                    switch (m_file.Type)
                    {
                        case SFile.FileType.CS:
                            scintillaControl1.ConfigurationLanguage = "C#";
                            break;
                        case SFile.FileType.HTM:
                            scintillaControl1.ConfigurationLanguage = "hypertext";
                            break;
                        case SFile.FileType.XML:
                            scintillaControl1.ConfigurationLanguage = "";
                            break;
                        case SFile.FileType.TXT:
                            scintillaControl1.ConfigurationLanguage = "";
                            break;
                       case SFile.FileType.VB:
                            scintillaControl1.ConfigurationLanguage = "VB.Net";
                            break;
                   }

                    // The title is set from the current flag before loading; if the file exists,
                    // LoadDoc then clears the flag and the star.
                    if (m_modified)
                    {
                        this.Text = m_file.Name + " *";
                    }
                    else
                    {
                        this.Text = m_file.Name;
                    }
                    // The full name is the path, the platform separator and the name, the same
                    // form SaveDoc writes to and GetPersistString records.
                    LoadDoc(m_file.Path + System.IO.Path.DirectorySeparatorChar + m_file.Name);

                 }
                

            }
        }

        /// <summary>
        /// Lets the host mark or clear the document; the title is updated with the flag so the two
        /// always agree.
        /// </summary>
        public bool Modified
        {
            get { return m_modified;   }
            set { 
                   m_modified = value;
                    if (m_modified)
                    {
                      this.Text = m_file.Name + " *";
                    }
                    else
                    {
                       this.Text = m_file.Name;
                   }
                }
        }
          
        /// <summary>
        /// Runs for each typed character: marks the document modified, then hands the character to
        /// completion.
        /// </summary>
        private void scintillaControl1_CharAdded(ScintillaControl pSender, int ch)
        {
              m_modified = true;
              this.Text =  m_file.Name + " *";

              auto_complete(pSender, ch);
        }
        /// <summary>
        /// Chooses one of three completions from the typed character: '(' shows a signature call
        /// tip, '.' shows a member list, anything else shows matching keywords.
        /// </summary>
        private void auto_complete(ScintillaControl doc, int character)
        {
           int pos = scintillaControl1.CurrentPos;
           if (character == '(')
           {
              // The '(' is at pos - 1, so the word found ends just before it: typing "Foo(" with
              // the caret at byte 4 gives start 0, end 3 and the word "Foo".
              int wordStartPos = scintillaControl1.WordStartPosition(
               pos - 1, true);
              int wordEndPos = scintillaControl1.WordEndPosition(
               pos - 1, true);
               // Positions count bytes of the UTF-8 text (CodePage 65001), so the word is cut from
               // its bytes.
               string textToComplete = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(this.scintillaControl1.Text),
               wordStartPos, wordEndPos - wordStartPos);

              // Show method parameters
              string autoCompletecallTip = GetAutoCompleteCallTip(
               textToComplete);
              // A single space counts as empty, so no tip appears when the manager returns "" or "
              // ".
              if (autoCompletecallTip.Length > 0 && !autoCompletecallTip.Equals(" "))
              {
                 scintillaControl1.CallTipShow(
                  scintillaControl1.CurrentPos, autoCompletecallTip);
              }
           }
           else if (character == '.')
           {
              // As with '(', pos - 1 is the '.' itself, so this picks the identifier in front of
              // it, e.g. "obj" in "obj.".
              int wordStartPos = scintillaControl1.WordStartPosition(
               pos - 1, true);
              int wordEndPos = scintillaControl1.WordEndPosition(
               pos - 1, true);

              // Hide method parameters
              scintillaControl1.CallTipCancel();

              string textToComplete = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(scintillaControl1.Text),
               wordStartPos, wordEndPos - wordStartPos);
   
              // Show all public methods and properties
              string lstText = GetAutoCompleteMethods(textToComplete);
              // Zero is passed as the typed length because nothing has been typed after the '.'
              // yet, so the whole list is offered.
              if (lstText.Length > 0 && !lstText.Equals(" "))
              {
                scintillaControl1.AutoCShow(0,lstText);
              }
           }
           else
           {
               // Here the word around the caret itself is taken, i.e. the partial word the user is
               // still typing.
               int wordStartPos = scintillaControl1.WordStartPosition(
                  pos, true);
               int wordEndPos = scintillaControl1.WordEndPosition(
                 pos, true);

               // Hide method parameters
               scintillaControl1.CallTipCancel();

               string textToComplete = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(this.scintillaControl1.Text),
                   wordStartPos, wordEndPos - wordStartPos);

              // Show keywords starting with textToComplete
              if (textToComplete.Length > 0 && !textToComplete.Equals(" "))
              {
                  // Passing the word's byte length tells the editor how much of each entry is
                  // already typed: for "pu" it is 2, and choosing "public" inserts the remaining
                  // "blic".
                  scintillaControl1.AutoCShow(wordEndPos - wordStartPos, GetAutoCompleteKeywords(textToComplete));
              }
           }
        }
        /// <summary>
        /// Builds a space-separated list of the keywords that start with the given prefix; case
        /// matters, and for "pu" over "public private protected" the result is "public".
        /// </summary>
        private string GetAutoCompleteKeywords(string name)
        {
           Scintilla.Configuration.KeywordClass kw = null;
           // Only C#, hypertext and VB files have keyword classes here; XML, TXT and any other
           // type leave kw null and return an empty string.
           switch (m_file.Type)
           {
               case SFile.FileType.CS :
                    kw = config.GetKeywordClass("C#");
                    break;
                case SFile.FileType.HTM :
                    kw = config.GetKeywordClass("hypertext");
                    break;
              case SFile.FileType.VB :
                    kw = config.GetKeywordClass("VB.Net");
                    break;
           }
           string lstText = string.Empty;
           if (kw != null)
           {
               // Split the text if more than one word in the autocomplete
                string[] autoCompleteOptions = kw.val.Split(                
                  new char[0]);
                for (int i = 0; i < autoCompleteOptions.Length; i++)
                {
              // Choose the words starting with the name parameter
                  if (autoCompleteOptions[i].StartsWith(name))
                  {

                     if (i == 0)
                        lstText += autoCompleteOptions[i];
                     else
                        lstText += " " + autoCompleteOptions[i];
                  }
               }
            }

            return lstText;
        }

    // Get all the class methods
    private string GetAutoCompleteMethods(string name)
    {
         // Whatever string the shared manager returns for the name is shown as-is, so it must be
         // space-separated to match the editor's AutoCSeparator.
         return mManager.GetMethods(name);
    }

    // Get the signature of a method
    private string GetAutoCompleteCallTip(string name)
    {
            // The returned signature text is shown as the call tip; an empty string or a single
            // space suppresses it.
            return mManager.GetSignature(name);
     }

        private void menuItemRedo_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Redo();
        }
        /// <summary>
        /// Must be called before the first Print of a job, since it resets the shared line cursor
        /// and supplies the array Print walks through.
        /// </summary>
        public string[] BeginPrint(bool selection)
        {
            linesPrinted = 0;
            // Split produces errors in certain situations so we
            // need to specify the carriage return char and then
            // remove any padding the end of the lines created.

            char[] sep = { '\n' };
            string[] lines;

            if (selection)
                lines = scintillaControl1.SelText.Split(sep);
            else
                lines = scintillaControl1.Text.Split(sep);

            // Entries are overwritten in place; only the contents change, so the foreach stays
            // valid.
            int count = 0;
            // Trimming '\r' turns the CRLF lines this editor produces into plain lines, e.g. "int
            // a;\r" prints as "int a;".
            char[] padchar = { '\r' };

            foreach (string line in lines)
            {
                lines[count++] = line.TrimEnd(padchar);
            }

            return lines;
        }

        /// <summary>
        /// Draws lines from the current cursor at a fixed 15-unit spacing until the margin bottom
        /// is reached; with a top margin of 100 and bottom of 1000, a page holds 60 lines, since
        /// after the 60th line the next position is 1000.
        /// </summary>
        public void Print(System.Drawing.Printing.PrintPageEventArgs e, string[] lines)
        {
            int leftMargin = e.MarginBounds.Left;
            int topMargin = e.MarginBounds.Top;

            // Print each line of the file.
            SolidBrush brush = new SolidBrush(this.scintillaControl1.ForeColor);
            // Uses the editor control's font and fore colour, so the output is plain text without
            // syntax colouring.
            Font font = scintillaControl1.Font; 
            while (linesPrinted < lines.Length)
            {
                e.Graphics.DrawString(lines[linesPrinted++],
                font, brush, leftMargin,
                topMargin);
                topMargin += 15;
                // Returning with HasMorePages set keeps linesPrinted where it is, so the next
                // PrintPage call continues with the following line.
                if (topMargin >= e.MarginBounds.Bottom)
                {
                    e.HasMorePages = true;
                    return;
                }
            }
            // Resetting after the last line lets the same array be printed again, for example by a
            // preview followed by a real print.
            linesPrinted = 0;
            e.HasMorePages = false;
        }

        private void menuItemCut_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Cut();
        }

        private void menuItemCopy_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Copy();
        }

        private void menuItemPaste_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Paste();
        }

        private void menuItemCtxUndo_Click(object sender, System.EventArgs e)
        {
                        scintillaControl1.Undo();
        }

        private void menuItemCtxRedo_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Redo();
        }

        private void menuItemCtxCut_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Cut();
        }

        private void menuItemCtxCopy_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Copy();
        }

        private void menuItemCtxPaste_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.Paste();
        }

        private void menuItemCtxSelectAll_Click(object sender, System.EventArgs e)
        {
            scintillaControl1.SelectAll();
        }

        /// <summary>
        /// Asks whether to save only when there are unsaved changes; Yes saves, No discards, and
        /// there is no option to keep the window open.
        /// </summary>
        public void CloseDoc()
        {
            if (m_modified)
            {
                DialogResult dr;
                dr = MessageBox.Show(CommonGui.MyResourceManager.GetString("txtCaptureFileDocMsg2") + File.Name + CommonGui.MyResourceManager.GetString("txtCaptureFileDocMsg3"), "Capturer", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    SaveDoc();
                }
            }
        }

        /// <summary>
        /// The closing event is never cancelled here, so the window closes whatever the answer, and
        /// also after SaveDoc reports a missing folder.
        /// </summary>
        private void FileDoc_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseDoc();
        }

        /// <summary>
        /// Shared by deletions and insertions; any text change marks the document modified and
        /// stars the title.
        /// </summary>
        private void scintillaControl1_TextDeleted(ScintillaControl pSender, int position, int length, int linesAdded)
        {
              m_modified = true;
              this.Text = m_file.Name + " *";
         }

        private void menuItemMatchBrace_Click(object sender, System.EventArgs e)
        {
            // BraceMatch gives the position of the partner of the brace at the caret, or -1 when
            // there is no brace there or no partner.
            int braceOpposite = scintillaControl1.BraceMatch(scintillaControl1.CurrentPos);

            // Selects just the one matching brace character, which moves the caret onto it.
            if (braceOpposite >= 0)
                scintillaControl1.SetSel(braceOpposite, braceOpposite + 1);
         }

        private void menuItemSelectBrace_Click(object sender, System.EventArgs e)
        {
            // Select to brace
            int braceAtCaret = scintillaControl1.CurrentPos;
            // The selection runs from the caret to the partner's position: with '{' at 5 and '}'
            // at 20 it spans 5 to 20, so the closing brace itself is not included.
            int braceOpposite = scintillaControl1.BraceMatch(braceAtCaret);

            if (braceAtCaret >= 0 && braceOpposite >= 0)
                scintillaControl1.SetSel(braceAtCaret, braceOpposite);
        }

        private void menuItemMargin_Click(object sender, System.EventArgs e)
        {
            // The check mark records whether margin 1 is shown; it is flipped after the width
            // change so the two stay in step.
            if (!menuItemMargin.Checked)
                scintillaControl1.SetMarginWidthN(1, 40);
            else
                scintillaControl1.SetMarginWidthN(1, 0);

            menuItemMargin.Checked = !menuItemMargin.Checked;
        }

        private void menuItemToogleBook_Click(object sender, System.EventArgs e)
        {
            // Toggle a bookmark
            int lineNumber = scintillaControl1.LineFromPosition(scintillaControl1.CurrentPos);
            // MarkerGet returns a bit mask of the markers on the line, and marker 0 is bit value
            // 1.
            int markerAlreadySet = scintillaControl1.MarkerGet(lineNumber);

            // Sets a bit flag so need to extract it first
            if (markerAlreadySet == 1)
                scintillaControl1.MarkerDelete(lineNumber, 0);
            else
                scintillaControl1.MarkerAdd(lineNumber, 0);
        }

        private void menuItemNextbookmark_Click(object sender, System.EventArgs e)
        {
            // Goto next bookmark
            int lineAtCaret = scintillaControl1.LineFromPosition(scintillaControl1.CurrentPos);
            // Searching from the next line, with mask 1 for marker 0, skips a bookmark on the
            // caret's own line so repeated presses move forward.
            int nextLine = scintillaControl1.MarkerNext(lineAtCaret + 1, 1);

            // at the end of the doc? go back to start
            if (nextLine == -1)
                nextLine = scintillaControl1.MarkerNext(0, 1);

            // Some lines have markers
            if (nextLine != -1)
            {
                // setup next selection
                scintillaControl1.GotoLine(nextLine);
            }
        }

        private void menuItemPreviousBookmark_Click(object sender, System.EventArgs e)
        {
            // Go backwards from the current caret position
            int lineAtCaret = scintillaControl1.LineFromPosition(scintillaControl1.CurrentPos);
            // Starting one line above the caret keeps the current line's bookmark from being found
            // again.
            int prevLine = scintillaControl1.MarkerPrevious(lineAtCaret - 1, 1);

            // If the start of the file then go to the end
            if (prevLine == -1)
                prevLine = scintillaControl1.MarkerPrevious(scintillaControl1.LineCount, 1);

            // Found a marker so move the selection
            if (prevLine != -1)
            {
                // setup next selection
                scintillaControl1.GotoLine(prevLine);
            }
        }

        private void menuItemClearAll_Click(object sender, System.EventArgs e)
        {
            // Remove all markers in all rows
            scintillaControl1.MarkerDeleteAll(0);
        }

       /// <summary>
       /// Gives each command the same picture index in both the Edit menu and the context menu so
       /// the two menus look alike.
       /// </summary>
       public void SetOffice(Dev4Arabs.OfficeMenus office)
       {
          office.AddPicture(this.menuItemUndo, 16);
          office.AddPicture(this.menuItemCtxUndo, 16);

          office.AddPicture(this.menuItemRedo, 17);
          office.AddPicture(this.menuItemCtxRedo, 17);

          office.AddPicture(this.menuItemCut, 22);
          office.AddPicture(this.menuItemCtxCut, 22);

          office.AddPicture(this.menuItemCopy, 23);
          office.AddPicture(this.menuItemCtxCopy, 23);

          office.AddPicture(this.menuItemPaste, 24);
          office.AddPicture(this.menuItemCtxPaste, 24);

          office.AddPicture(this.menuItemToogleBook, 18);
          office.AddPicture(this.menuItemNextbookmark, 19);
          office.AddPicture(this.menuItemPreviousBookmark, 20);
          office.AddPicture(this.menuItemClearAll, 21);

        }

 
        /// <summary>
        /// Replaces menu captions with localized strings by position, so these indices must follow
        /// the order of the items added in InitializeComponent.
        /// </summary>
        private void FileDoc_Load(object sender, System.EventArgs e)
        {
            // Context-menu indices 2 and 6 are separators and are skipped.
            this.ContextMenu.MenuItems[0].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocUndo");
            this.ContextMenu.MenuItems[1].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocRedo");
            this.ContextMenu.MenuItems[3].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocCut");
            this.ContextMenu.MenuItems[4].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocCopy");
            this.ContextMenu.MenuItems[5].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocPaste");
            this.ContextMenu.MenuItems[7].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocSelectAll");

            // In the Edit menu, separators sit at indices 2, 6 and 9 and are skipped.
            this.mainMenu.MenuItems[0].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocEdit");
            this.mainMenu.MenuItems[0].MenuItems[0].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocUndo");
            this.mainMenu.MenuItems[0].MenuItems[1].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocRedo");
            this.mainMenu.MenuItems[0].MenuItems[3].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocCut");
            this.mainMenu.MenuItems[0].MenuItems[4].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocCopy");
            this.mainMenu.MenuItems[0].MenuItems[5].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocPaste");
            this.mainMenu.MenuItems[0].MenuItems[7].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocMatchBrace");
            this.mainMenu.MenuItems[0].MenuItems[8].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocSelectBrace");
            this.mainMenu.MenuItems[0].MenuItems[10].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocMargin");

            // The Search menu has four items and no separators, so indices 0 to 3 are all
            // captioned.
            this.mainMenu.MenuItems[1].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocSearch");
            this.mainMenu.MenuItems[1].MenuItems[0].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocToogleBook");
            this.mainMenu.MenuItems[1].MenuItems[1].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocNextBook");
            this.mainMenu.MenuItems[1].MenuItems[2].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocPreviousBook");
            this.mainMenu.MenuItems[1].MenuItems[3].Text = CommonGui.MyResourceManager.GetString("txtCaptureFileDocClearBooks");
            
        }
 }
}
