// Stand-in for the Dev4Arabs OfficeMenus component (not served by any registry): menus drawn
// with a picture beside each item. AddPicture ties a menu item to an image of ImageList; Start
// makes the menu items of a form (its main and context menus, and every item given a picture)
// owner-drawn, each with its picture, if any, in a left column.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Dev4Arabs
{
	public class OfficeMenus : Component
	{
		private ImageList m_imageList = null;
		private Hashtable m_pictures = new Hashtable();
		private Hashtable m_started = new Hashtable();

		public OfficeMenus()
		{
		}

		public OfficeMenus(IContainer container)
		{
			container.Add(this);
		}

		public ImageList ImageList
		{
			get { return m_imageList; }
			set { m_imageList = value; }
		}

		public void AddPicture(MenuItem item, int index)
		{
			m_pictures[item] = index;
			Hook(item);
		}

		public void Start(Form form)
		{
			if (form.Menu != null)
				foreach (MenuItem item in form.Menu.MenuItems)
					HookAll(item, true);
			if (form.ContextMenu != null)
				foreach (MenuItem item in form.ContextMenu.MenuItems)
					HookAll(item, false);
		}

		private void HookAll(MenuItem item, bool topBar)
		{
			// The items of a menu bar keep their plain look; their drop-downs are drawn.
			if (!topBar)
				Hook(item);
			foreach (MenuItem child in item.MenuItems)
				HookAll(child, false);
		}

		private void Hook(MenuItem item)
		{
			if (m_started.ContainsKey(item))
				return;
			m_started[item] = true;
			item.OwnerDraw = true;
			item.MeasureItem += new MeasureItemEventHandler(item_MeasureItem);
			item.DrawItem += new DrawItemEventHandler(item_DrawItem);
		}

		private Image Picture(MenuItem item)
		{
			if (m_imageList == null || !m_pictures.ContainsKey(item))
				return null;
			int index = (int)m_pictures[item];
			if (index < 0 || index >= m_imageList.Images.Count)
				return null;
			return m_imageList.Images[index];
		}

		private void item_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			if (item.Text == "-")
			{
				e.ItemHeight = 5;
				e.ItemWidth = 20;
				return;
			}
			SizeF size = e.Graphics.MeasureString(item.Text + "\t" + ShortcutText(item), SystemInformation.MenuFont);
			e.ItemHeight = Math.Max(22, (int)size.Height + 6);
			e.ItemWidth = (int)size.Width + 24 + 20;
		}

		private void item_DrawItem(object sender, DrawItemEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			Rectangle r = e.Bounds;
			bool selected = (e.State & DrawItemState.Selected) != 0 && item.Enabled;
			e.Graphics.FillRectangle(SystemBrushes.Menu, r);
			e.Graphics.FillRectangle(SystemBrushes.Control, r.Left, r.Top, 24, r.Height);
			if (item.Text == "-")
			{
				e.Graphics.DrawLine(SystemPens.ControlDark, r.Left + 26, r.Top + r.Height / 2, r.Right, r.Top + r.Height / 2);
				return;
			}
			if (selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, r.Left + 1, r.Top + 1, r.Width - 2, r.Height - 2);
			}
			Image picture = Picture(item);
			if (picture != null)
				e.Graphics.DrawImage(picture, r.Left + 4, r.Top + (r.Height - 16) / 2, 16, 16);
			else if (item.Checked)
				e.Graphics.DrawString("\u2713", SystemInformation.MenuFont, SystemBrushes.MenuText, r.Left + 5, r.Top + 3);
			Brush brush = !item.Enabled ? SystemBrushes.GrayText : (selected ? SystemBrushes.HighlightText : SystemBrushes.MenuText);
			StringFormat format = new StringFormat();
			// The & of a mnemonic is not drawn; the letter after it is underlined.
			format.HotkeyPrefix = HotkeyPrefix.Show;
			format.LineAlignment = StringAlignment.Center;
			RectangleF text = new RectangleF(r.Left + 28, r.Top, r.Width - 32, r.Height);
			e.Graphics.DrawString(item.Text, SystemInformation.MenuFont, brush, text, format);
			format.Alignment = StringAlignment.Far;
			e.Graphics.DrawString(ShortcutText(item), SystemInformation.MenuFont, brush, text, format);
		}

		private static string ShortcutText(MenuItem item)
		{
			if (item.Shortcut == Shortcut.None || !item.ShowShortcut)
				return string.Empty;
			return TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)item.Shortcut);
		}
	}
}
