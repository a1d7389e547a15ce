// Stand-in for the WeifenLuo.WinFormsUI docking library (the old DockPanel Suite API, not served by
// any registry in this form): DockContent, DockPanel and DockState, only the members the Capturer
// uses. A DockPanel keeps side panes (left, right, bottom) and a tab control for documents; a
// DockContent is a Form shown inside it without its own frame.
using System;
using System.Collections;
using System.ComponentModel;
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

		private MainMenu m_formMenu = null;

		public DockPanel()
		{
			m_documents.Dock = DockStyle.Fill;
			m_documents.SelectedIndexChanged += new EventHandler(documents_SelectedIndexChanged);
			Controls.Add(m_documents);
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
		/// MDI child's menu is.
		/// </summary>
		private void documents_SelectedIndexChanged(object sender, EventArgs e)
		{
			Form form = FindForm();
			if (form == null)
				return;
			if (m_formMenu == null)
				m_formMenu = form.Menu;
			DockContent content = ActiveDocument;
			if (m_formMenu == null || content == null || content.Menu == null)
			{
				form.Menu = m_formMenu;
				return;
			}
			MainMenu merged = m_formMenu.CloneMenu();
			merged.MergeMenu(content.Menu);
			form.Menu = merged;
		}

		private void content_TextChanged(object sender, EventArgs e)
		{
			Control content = (Control)sender;
			if (content.Parent is TabPage)
				content.Parent.Text = content.Text;
		}
	}
}
