// Stand-in for the WeifenLuo.WinFormsUI docking library (the old DockPanel Suite API, not served by
// any registry in this form): DockContent, DockPanel and DockState, only the members the Capturer
// uses. A DockPanel keeps side panes (left, right, bottom) and a tab control for documents, with a
// button that closes the active document; a DockContent is a Form shown inside it without its own
// frame.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI
{
	public enum DockState
	{
		Unknown,
		Float,
		Document,
		DockTop,
		DockLeft,
		DockBottom,
		DockRight,
		Hidden
	}

	public class DockContent : Form
	{
		private bool m_hideOnClose = false;
		private DockState m_showHint = DockState.Document;
		private DockPanel m_dockPanel = null;

		[DefaultValue(false)]
		public bool HideOnClose
		{
			get { return m_hideOnClose; }
			set { m_hideOnClose = value; }
		}

		[DefaultValue(DockState.Document)]
		public DockState ShowHint
		{
			get { return m_showHint; }
			set { m_showHint = value; }
		}

		[Browsable(false)]
		public DockPanel DockPanel
		{
			get { return m_dockPanel; }
		}

		/// <summary>
		/// Places the content in the panel (in the pane its ShowHint names, or as a document tab),
		/// or brings it forward when it is already there.
		/// </summary>
		public void Show(DockPanel dockPanel)
		{
			if (m_dockPanel != dockPanel)
			{
				m_dockPanel = dockPanel;
				dockPanel.Add(this);
			}
			Show();
			dockPanel.Activate(this);
		}

		/// <summary>
		/// The string that names this content when a layout is saved.
		/// </summary>
		protected virtual string GetPersistString()
		{
			return GetType().ToString();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel && m_hideOnClose)
			{
				e.Cancel = true;
				Hide();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (m_dockPanel != null)
				m_dockPanel.Remove(this);
			m_dockPanel = null;
		}
	}

	public class DockPanel : Panel
	{
		private TabControl m_documents = new TabControl();
		private Hashtable m_panes = new Hashtable();
		private ArrayList m_contents = new ArrayList();
		private Button m_close = new Button();

		private ArrayList m_merged = new ArrayList();

		public DockPanel()
		{
			m_documents.Dock = DockStyle.Fill;
			m_documents.SelectedIndexChanged += new EventHandler(documents_SelectedIndexChanged);
			Controls.Add(m_documents);
			m_close.Text = "x";
			m_close.FlatStyle = FlatStyle.Flat;
			m_close.Size = new Size(22, 22);
			m_close.Visible = false;
			m_close.Click += new EventHandler(close_Click);
			Controls.Add(m_close);
		}

		/// <summary>
		/// The contents shown as documents, in the order they were opened.
		/// </summary>
		[Browsable(false)]
		public DockContent[] Documents
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (DockContent content in m_contents)
					if (Pane(content.ShowHint) == null)
						list.Add(content);
				return (DockContent[])list.ToArray(typeof(DockContent));
			}
		}

		/// <summary>
		/// The document whose tab is selected, or null.
		/// </summary>
		[Browsable(false)]
		public DockContent ActiveDocument
		{
			get
			{
				TabPage page = m_documents.SelectedTab;
				return page == null ? null : (DockContent)page.Tag;
			}
		}

		internal void Add(DockContent content)
		{
			m_contents.Add(content);
			content.TopLevel = false;
			content.FormBorderStyle = FormBorderStyle.None;
			content.Dock = DockStyle.Fill;

			Control pane = Pane(content.ShowHint);
			if (pane == null)
			{
				TabPage page = new TabPage(content.Text);
				page.Tag = content;
				page.Controls.Add(content);
				content.TextChanged += new EventHandler(content_TextChanged);
				m_documents.TabPages.Add(page);
				return;
			}
			if (pane.Controls.Count == 0)
			{
				// The first content of a side opens that side's pane, with a splitter to size it.
				Splitter splitter = new Splitter();
				splitter.Dock = pane.Dock;
				Controls.Add(splitter);
				Controls.Add(pane);
				Controls.SetChildIndex(m_documents, 0);
				Controls.SetChildIndex(splitter, 1);
			}
			pane.Controls.Add(content);
		}

		internal void Remove(DockContent content)
		{
			m_contents.Remove(content);
			if (content.Parent is TabPage)
			{
				// Under Mono, TabControl throws when the selected last tab goes while the form's
				// active control is in it, so the tabs themselves take it first.
				Form form = FindForm();
				if (form != null && content.Parent.Contains(form.ActiveControl))
					form.ActiveControl = m_documents;
				m_documents.TabPages.Remove((TabPage)content.Parent);
				documents_SelectedIndexChanged(this, EventArgs.Empty);
			}
			else if (content.Parent != null)
				content.Parent.Controls.Remove(content);
		}

		internal void Activate(DockContent content)
		{
			if (content.Parent is TabPage)
				m_documents.SelectedTab = (TabPage)content.Parent;
			else if (content.Parent != null)
				content.BringToFront();
			documents_SelectedIndexChanged(this, EventArgs.Empty);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// The close button sits at the right end of the document tabs.
			m_close.Location = new Point(m_documents.Right - m_close.Width - 2, m_documents.Top + 1);
		}

		private Control Pane(DockState state)
		{
			DockStyle dock;
			switch (state)
			{
				case DockState.DockLeft: dock = DockStyle.Left; break;
				case DockState.DockRight: dock = DockStyle.Right; break;
				case DockState.DockTop: dock = DockStyle.Top; break;
				case DockState.DockBottom: dock = DockStyle.Bottom; break;
				default: return null;
			}
			Panel pane = (Panel)m_panes[dock];
			if (pane == null)
			{
				pane = new Panel();
				pane.Dock = dock;
				if (dock == DockStyle.Left || dock == DockStyle.Right)
					pane.Width = 250;
				else
					pane.Height = 150;
				m_panes[dock] = pane;
			}
			return pane;
		}

		/// <summary>
		/// The menu of the selected document, if it has one, is merged into its form's menu, as an
		/// MDI child's menu is. The form keeps its own items, so their state stays the one shown;
		/// the items the merge added (MenuMerge.Add) are taken out again for the next document.
		/// </summary>
		private void documents_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_close.Visible = m_documents.TabCount > 0;
			m_close.BringToFront();
			Form form = FindForm();
			if (form == null || form.Menu == null)
				return;
			foreach (MenuItem item in m_merged)
				form.Menu.MenuItems.Remove(item);
			m_merged.Clear();
			DockContent content = ActiveDocument;
			if (content == null || content.Menu == null)
				return;
			ArrayList before = new ArrayList(form.Menu.MenuItems);
			form.Menu.MergeMenu(content.Menu);
			foreach (MenuItem item in form.Menu.MenuItems)
				if (!before.Contains(item))
					m_merged.Add(item);
		}

		/// <summary>
		/// Closes the active document as its tab's close button does: its Closing comes first.
		/// </summary>
		private void close_Click(object sender, EventArgs e)
		{
			DockContent content = ActiveDocument;
			if (content != null)
				content.Close();
		}

		private void content_TextChanged(object sender, EventArgs e)
		{
			Control content = (Control)sender;
			if (content.Parent is TabPage)
				content.Parent.Text = content.Text;
		}
	}
}
