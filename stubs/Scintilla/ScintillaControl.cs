// Stand-in for ScintillaNET's Scintilla.ScintillaControl (the old editor control API, not served
// by any registry): a multi-line text box with the members FileDoc uses. It keeps its own
// undo/redo history, uses the clipboard, finds word starts/ends and matching braces, keeps
// per-line marker masks drawn in a left margin, shows call tips and completion lists, and raises
// CharAdded as the user types and TextDeleted and TextInserted whenever text is removed or added.
// As in the real control, positions count bytes of the UTF-8 text when CodePage is 65001. No
// syntax colouring.
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Scintilla
{
	public delegate void CharAddedHandler(ScintillaControl pSender, int ch);
	public delegate void TextDeletedHandler(ScintillaControl pSender, int position, int length, int linesAdded);
	public delegate void TextInsertedHandler(ScintillaControl pSender, int position, int length, int linesAdded);

	public class ScintillaControl : UserControl
	{
		public event CharAddedHandler CharAdded;
		public event TextDeletedHandler TextDeleted;
		public event TextInsertedHandler TextInserted;

		private TextBox m_text = new TextBox();
		private Panel m_margin = new Panel();
		private ListBox m_list = new ListBox();
		private ToolTip m_tip = new ToolTip();
		private int m_listStart = 0;

		private Stack m_undo = new Stack();
		private Stack m_redo = new Stack();
		private bool m_replaying = false;
		private string m_last = string.Empty;
		private int m_lastCaret = 0;
		private char m_pendingChar = '\0';
		private int m_anchor = -1, m_caret = -1;

		private Hashtable m_markers = new Hashtable();
		private int[] m_marginWidths = new int[] { 0, 16, 0 };
		private Hashtable m_properties = new Hashtable();

		public ScintillaControl()
		{
			Font = new Font(FontFamily.GenericMonospace, 10);
			m_text.Multiline = true;
			m_text.AcceptsTab = true;
			m_text.AcceptsReturn = true;
			m_text.WordWrap = false;
			m_text.ScrollBars = ScrollBars.Both;
			m_text.HideSelection = false;
			m_text.Dock = DockStyle.Fill;
			m_text.KeyPress += new KeyPressEventHandler(text_KeyPress);
			m_text.KeyDown += new KeyEventHandler(text_KeyDown);
			m_text.TextChanged += new EventHandler(text_TextChanged);
			m_text.MouseWheel += new MouseEventHandler(text_Scrolled);
			m_text.KeyUp += new KeyEventHandler(text_Scrolled);
			m_margin.Dock = DockStyle.Left;
			m_margin.BackColor = SystemColors.Control;
			m_margin.Paint += new PaintEventHandler(margin_Paint);
			m_list.Visible = false;
			m_list.Size = new Size(200, 120);
			m_list.DoubleClick += new EventHandler(list_DoubleClick);
			m_list.KeyDown += new KeyEventHandler(text_KeyDown);
			Controls.Add(m_list);
			Controls.Add(m_text);
			Controls.Add(m_margin);
			UpdateMargin();
		}

		#region settings
		/// <summary>
		/// These settings are only stored and read back. Apart from CodePage, the AutoC ones and
		/// IsUndoCollection, none of them changes the text box, while in ScintillaNET they
		/// configure the editor (TabWidth, WrapMode, ZoomLevel and so on). AnchorPosition here has
		/// no link to the selection, unlike the real property, which reads and moves the anchor.
		/// </summary>
		public int AnchorPosition { get; set; }
		public int AutoCSeparator { get; set; }
		public int AutoCTypeSeparator { get; set; }
		public int CaretFore { get; set; }
		public int CaretLineBack { get; set; }
		public int CaretPeriod { get; set; }
		public int CaretWidth { get; set; }
		public int CodePage { get; set; }
		public Configuration.Scintilla Configuration { get; set; }
		public string ConfigurationLanguage { get; set; }
		public int ControlCharSymbol { get; set; }
		public int CursorType { get; set; }
		public int DocPointer { get; set; }
		public int EdgeColour { get; set; }
		public int EdgeColumn { get; set; }
		public int EdgeMode { get; set; }
		public int EndAtLastLine { get; set; }
		public Enums.EndOfLine EndOfLineMode { get; set; }
		public int EOLMode { get; set; }
		public int HighlightGuide { get; set; }
		public int Indent { get; set; }
		/// <summary>
		/// IsAutoCGetAutoHide and IsAutoCGetCancelAtStart start false in this stub, while Scintilla
		/// turns both on by default. IsAutoCGetChooseSingle and IsAutoCGetDropRestOfWord are not
		/// used here.
		/// </summary>
		public bool IsAutoCGetAutoHide { get; set; }
		public bool IsAutoCGetCancelAtStart { get; set; }
		public bool IsAutoCGetChooseSingle { get; set; }
		public bool IsAutoCGetDropRestOfWord { get; set; }
		public bool IsAutoCGetIgnoreCase { get; set; }
		public bool IsBackSpaceUnIndents { get; set; }
		public bool IsBufferedDraw { get; set; }
		public bool IsCaretLineVisible { get; set; }
		public bool IsFocus { get; set; }
		public bool IsIndentationGuides { get; set; }
		public bool IsMouseDownCaptures { get; set; }
		public bool IsOvertype { get; set; }
		public bool IsTabIndents { get; set; }
		public bool IsTwoPhaseDraw { get; set; }
		public bool IsUndoCollection { get; set; }
		public bool IsUsePalette { get; set; }
		public bool IsUseTabs { get; set; }
		public bool IsViewEOL { get; set; }
		public int LayoutCache { get; set; }
		public int Lexer { get; set; }
		public int MarginLeft { get; set; }
		public int MarginRight { get; set; }
		public int ModEventMask { get; set; }
		public int MouseDwellTime { get; set; }
		public int PrintColourMode { get; set; }
		public int PrintMagnification { get; set; }
		public int PrintWrapMode { get; set; }
		public int ScrollWidth { get; set; }
		public int SearchFlags { get; set; }
		public int SelectionMode { get; set; }
		public int Status { get; set; }
		public int StyleBits { get; set; }
		public int TabWidth { get; set; }
		public int TargetEnd { get; set; }
		public int TargetStart { get; set; }
		public Enums.WhiteSpace ViewWhitespace { get; set; }
		public int ViewWS { get; set; }
		public int WrapMode { get; set; }
		public int WrapStartIndent { get; set; }
		public int WrapVisualFlags { get; set; }
		public int WrapVisualFlagsLocation { get; set; }
		public int XOffset { get; set; }
		public int ZoomLevel { get; set; }

		public bool IsHScrollBar
		{
			get { return (m_text.ScrollBars & ScrollBars.Horizontal) != 0; }
			set { m_text.ScrollBars = value ? (m_text.ScrollBars | ScrollBars.Horizontal) : (m_text.ScrollBars & ~ScrollBars.Horizontal); }
		}

		public bool IsVScrollBar
		{
			get { return (m_text.ScrollBars & ScrollBars.Vertical) != 0; }
			set { m_text.ScrollBars = value ? (m_text.ScrollBars | ScrollBars.Vertical) : (m_text.ScrollBars & ~ScrollBars.Vertical); }
		}

		public bool IsReadOnly
		{
			get { return m_text.ReadOnly; }
			set { m_text.ReadOnly = value; }
		}

		/// <summary>
		/// The value goes into a table that nothing reads, unlike Scintilla, where it sets a lexer
		/// option.
		/// </summary>
		public void Property(string key, string value)
		{
			m_properties[key] = value;
		}
		#endregion

		#region text and selection
		public override string Text
		{
			get { return m_text.Text; }
			set
			{
				m_text.Text = value;
				SetSel(0, 0);
			}
		}

		public string SelText
		{
			get { return m_text.SelectedText; }
		}

		public int SelectionStart
		{
			get { return ToPos(m_text.SelectionStart); }
			set { m_text.SelectionStart = ToIndex(value); }
		}

		public int SelectionEnd
		{
			get { return ToPos(m_text.SelectionStart + m_text.SelectionLength); }
			set { m_text.SelectionLength = Math.Max(0, ToIndex(value) - m_text.SelectionStart); }
		}

		/// <summary>
		/// The position of a character index of the text: its UTF-8 byte offset when CodePage is 65001.
		/// </summary>
		private int ToPos(int index)
		{
			string text = m_text.Text;
			index = Math.Max(0, Math.Min(index, text.Length));
			return CodePage == 65001 ? Encoding.UTF8.GetByteCount(text.Substring(0, index)) : index;
		}

		/// <summary>
		/// The character index of a position, the reverse of ToPos.
		/// </summary>
		private int ToIndex(int pos)
		{
			if (CodePage != 65001)
				return pos;
			byte[] bytes = Encoding.UTF8.GetBytes(m_text.Text);
			return Encoding.UTF8.GetCharCount(bytes, 0, Math.Max(0, Math.Min(pos, bytes.Length)));
		}

		public int CurrentPos
		{
			get { return ToPos(Caret); }
			set { SetSel(value, value); }
		}

		/// <summary>
		/// The caret's index: the end of the selection that SetSel moved last, else the selection end.
		/// </summary>
		private int Caret
		{
			get
			{
				if (m_text.SelectionLength > 0 && m_caret >= 0
					&& Math.Min(m_anchor, m_caret) == m_text.SelectionStart
					&& Math.Abs(m_caret - m_anchor) == m_text.SelectionLength)
					return m_caret;
				return m_text.SelectionStart + m_text.SelectionLength;
			}
		}

		public void SetSel(int anchor, int caret)
		{
			SelectIndexes(ToIndex(anchor), ToIndex(caret));
		}

		private void SelectIndexes(int anchor, int caret)
		{
			int length = m_text.TextLength;
			anchor = Math.Max(0, Math.Min(anchor, length));
			caret = Math.Max(0, Math.Min(caret, length));
			m_anchor = anchor;
			m_caret = caret;
			m_text.Select(Math.Min(anchor, caret), Math.Abs(caret - anchor));
		}

		public void SelectAll()
		{
			m_text.SelectAll();
		}

		public void Cut()
		{
			m_text.Cut();
		}

		public void Copy()
		{
			m_text.Copy();
		}

		public void Paste()
		{
			m_text.Paste();
		}

		public void Undo()
		{
			Replay(m_undo, m_redo);
		}

		public void Redo()
		{
			Replay(m_redo, m_undo);
		}

		private void Replay(Stack from, Stack to)
		{
			if (from.Count == 0)
				return;
			object[] state = (object[])from.Pop();
			to.Push(new object[] { m_text.Text, Caret });
			m_replaying = true;
			m_text.Text = (string)state[0];
			m_replaying = false;
			SelectIndexes((int)state[1], (int)state[1]);
		}

		/// <summary>
		/// onlyWordCharacters is ignored, and the scan stops at the first character that is not a
		/// letter, digit or underscore. In Scintilla, false lets the first character set the kind
		/// of run, so a stretch of non-word characters is crossed as well.
		/// </summary>
		public int WordStartPosition(int pos, bool onlyWordCharacters)
		{
			string text = m_text.Text;
			pos = Math.Max(0, Math.Min(ToIndex(pos), text.Length));
			while (pos > 0 && IsWordChar(text[pos - 1]))
				pos--;
			return ToPos(pos);
		}

		public int WordEndPosition(int pos, bool onlyWordCharacters)
		{
			string text = m_text.Text;
			pos = Math.Max(0, Math.Min(ToIndex(pos), text.Length));
			while (pos < text.Length && IsWordChar(text[pos]))
				pos++;
			return ToPos(pos);
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// The position of the brace that matches the one at pos, or -1.
		/// </summary>
		public int BraceMatch(int pos)
		{
			const string braces = "()[]{}<>";
			string text = m_text.Text;
			if (pos < 0 || (pos = ToIndex(pos)) >= text.Length)
				return -1;
			int kind = braces.IndexOf(text[pos]);
			if (kind < 0)
				return -1;
			char open = braces[kind & ~1], close = braces[kind | 1];
			int step = (kind % 2 == 0) ? 1 : -1;
			int depth = 0;
			for (int i = pos; i >= 0 && i < text.Length; i += step)
			{
				if (text[i] == open) depth += step;
				else if (text[i] == close) depth -= step;
				if (depth == 0)
					return ToPos(i);
			}
			return -1;
		}
		#endregion

		#region lines and markers
		public int LineCount
		{
			get { return m_text.Text.Split('\n').Length; }
		}

		public int LineFromPosition(int pos)
		{
			string text = m_text.Text;
			int line = 0;
			pos = ToIndex(pos);
			for (int i = 0; i < pos && i < text.Length; i++)
				if (text[i] == '\n')
					line++;
			return line;
		}

		private int PositionFromLine(int line)
		{
			string text = m_text.Text;
			int pos = 0;
			for (int l = 0; l < line; l++)
			{
				int next = text.IndexOf('\n', pos);
				if (next < 0)
					return text.Length;
				pos = next + 1;
			}
			return pos;
		}

		public void GotoLine(int line)
		{
			int pos = PositionFromLine(line);
			SelectIndexes(pos, pos);
			m_text.ScrollToCaret();
		}

		public int MarkerGet(int line)
		{
			return m_markers.ContainsKey(line) ? (int)m_markers[line] : 0;
		}

		/// <summary>
		/// Returns the line number, where Scintilla returns a handle for the new marker.
		/// </summary>
		public int MarkerAdd(int line, int markerNumber)
		{
			m_markers[line] = MarkerGet(line) | (1 << markerNumber);
			m_margin.Invalidate();
			return line;
		}

		public void MarkerDelete(int line, int markerNumber)
		{
			int mask = MarkerGet(line) & ~(1 << markerNumber);
			if (mask == 0)
				m_markers.Remove(line);
			else
				m_markers[line] = mask;
			m_margin.Invalidate();
		}

		/// <summary>
		/// Removes the marker from every line; -1 removes all markers.
		/// </summary>
		public void MarkerDeleteAll(int markerNumber)
		{
			foreach (int line in new ArrayList(m_markers.Keys))
			{
				if (markerNumber < 0)
					m_markers.Remove(line);
				else
					MarkerDelete(line, markerNumber);
			}
			m_margin.Invalidate();
		}

		public int MarkerNext(int lineStart, int markerMask)
		{
			int count = LineCount;
			for (int line = Math.Max(0, lineStart); line < count; line++)
				if ((MarkerGet(line) & markerMask) != 0)
					return line;
			return -1;
		}

		public int MarkerPrevious(int lineStart, int markerMask)
		{
			for (int line = Math.Min(lineStart, LineCount - 1); line >= 0; line--)
				if ((MarkerGet(line) & markerMask) != 0)
					return line;
			return -1;
		}

		public void SetMarginWidthN(int margin, int pixelWidth)
		{
			m_marginWidths[margin] = pixelWidth;
			UpdateMargin();
		}

		private void UpdateMargin()
		{
			int width = 0;
			foreach (int w in m_marginWidths)
				width += w;
			m_margin.Width = width;
			m_margin.Visible = width > 0;
			m_margin.Invalidate();
		}

		/// <summary>
		/// Every marked line gets the same blue dot whatever its marker numbers, unlike Scintilla,
		/// which draws each marker's own symbol.
		/// </summary>
		private void margin_Paint(object sender, PaintEventArgs e)
		{
			foreach (int line in m_markers.Keys)
			{
				Point p = m_text.GetPositionFromCharIndex(PositionFromLine(line));
				int size = Math.Min(10, m_margin.Width - 2);
				if (size > 0)
					e.Graphics.FillEllipse(Brushes.RoyalBlue, m_margin.Width - size - 2, p.Y + m_text.Top + 2, size, size);
			}
		}
		#endregion

		#region call tips and completion
		public void CallTipShow(int pos, string definition)
		{
			m_tip.Show(definition, m_text, CaretPoint(ToIndex(pos)));
		}

		public void CallTipCancel()
		{
			m_tip.Hide(m_text);
		}

		/// <summary>
		/// Lists the words of itemList (separated by AutoCSeparator) below the caret. The list stands
		/// for the text from its start, lenEntered characters before the caret, to the caret; the
		/// chosen word replaces that text.
		/// </summary>
		public void AutoCShow(int lenEntered, string itemList)
		{
			m_list.Items.Clear();
			// AutoCSeparator starts at 0 here, not at Scintilla's default of a space, so a
			// space-separated list shows as a single item until it is set. AutoCTypeSeparator is
			// not used, so a type suffix stays part of the word.
			foreach (string item in itemList.Split((char)AutoCSeparator))
				if (item.Length > 0)
					m_list.Items.Add(item);
			if (m_list.Items.Count == 0)
			{
				m_list.Visible = false;
				return;
			}
			m_listStart = ToIndex(CurrentPos - lenEntered);
			Point p = CaretPoint(Caret);
			m_list.Location = new Point(m_text.Left + p.X, m_text.Top + p.Y + Font.Height + 2);
			m_list.Visible = true;
			m_list.BringToFront();
			AutoCSelect();
		}

		/// <summary>
		/// Selects the first word that starts with the text from the list's start to the caret. The
		/// list hides when the caret is before its start (IsAutoCGetCancelAtStart) or no word
		/// matches (IsAutoCGetAutoHide).
		/// </summary>
		private void AutoCSelect()
		{
			int caret = Caret;
			if (caret < m_listStart && IsAutoCGetCancelAtStart)
			{
				m_list.Visible = false;
				return;
			}
			int start = Math.Max(0, Math.Min(m_listStart, caret));
			string entered = m_text.Text.Substring(start, caret - start);
			StringComparison comparison = IsAutoCGetIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			for (int i = 0; i < m_list.Items.Count; i++)
			{
				if (((string)m_list.Items[i]).StartsWith(entered, comparison))
				{
					m_list.SelectedIndex = i;
					return;
				}
			}
			if (IsAutoCGetAutoHide)
				m_list.Visible = false;
		}

		private Point CaretPoint(int pos)
		{
			if (m_text.TextLength == 0)
				return Point.Empty;
			return m_text.GetPositionFromCharIndex(Math.Min(pos, m_text.TextLength - 1));
		}

		private void AutoCComplete()
		{
			string word = (string)m_list.SelectedItem;
			m_list.Visible = false;
			if (word == null)
				return;
			SelectIndexes(m_listStart, Caret);
			m_text.SelectedText = word;
			m_text.Focus();
		}

		private void list_DoubleClick(object sender, EventArgs e)
		{
			AutoCComplete();
		}
		#endregion

		#region typing
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			m_text.Focus();
		}

		private void text_KeyDown(object sender, KeyEventArgs e)
		{
			if (!m_list.Visible)
				return;
			switch (e.KeyCode)
			{
				case Keys.Up:
					m_list.SelectedIndex = Math.Max(0, m_list.SelectedIndex - 1);
					break;
				case Keys.Down:
					m_list.SelectedIndex = Math.Min(m_list.Items.Count - 1, m_list.SelectedIndex + 1);
					break;
				case Keys.Enter:
				case Keys.Tab:
					AutoCComplete();
					break;
				case Keys.Escape:
					m_list.Visible = false;
					break;
				default:
					return;
			}
			e.Handled = true;
			e.SuppressKeyPress = true;
		}

		private void text_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) || e.KeyChar == '\r' || e.KeyChar == '\t')
				m_pendingChar = e.KeyChar == '\r' ? '\n' : e.KeyChar;
			else
				m_pendingChar = '\0';
		}

		private void text_TextChanged(object sender, EventArgs e)
		{
			string old = m_last, now = m_text.Text;
			// IsUndoCollection starts false in this stub, so nothing is recorded for Undo until it
			// is set, whereas Scintilla collects undo by default.
			if (!m_replaying && IsUndoCollection)
			{
				m_undo.Push(new object[] { old, m_lastCaret });
				m_redo.Clear();
			}
			m_last = now;
			m_lastCaret = m_text.SelectionStart;
			m_anchor = m_caret = -1;

			// The removed part is what lies between the common beginning and the common end.
			int prefix = 0;
			while (prefix < old.Length && prefix < now.Length && old[prefix] == now[prefix])
				prefix++;
			int suffix = 0;
			while (suffix < old.Length - prefix && suffix < now.Length - prefix
				&& old[old.Length - 1 - suffix] == now[now.Length - 1 - suffix])
				suffix++;
			int removed = old.Length - prefix - suffix;
			if (removed > 0 && TextDeleted != null)
			{
				int lines = old.Substring(prefix, removed).Split('\n').Length - 1;
				TextDeleted(this, prefix, removed, -lines);
			}
			int inserted = now.Length - prefix - suffix;
			if (inserted > 0 && TextInserted != null)
				TextInserted(this, prefix, inserted, now.Substring(prefix, inserted).Split('\n').Length - 1);

			char typed = m_pendingChar;
			m_pendingChar = '\0';
			if (typed != '\0' && CharAdded != null)
				CharAdded(this, typed);
			if (m_list.Visible)
				AutoCSelect();
			m_margin.Invalidate();
		}

		private void text_Scrolled(object sender, EventArgs e)
		{
			m_margin.Invalidate();
		}
		#endregion
	}
}
