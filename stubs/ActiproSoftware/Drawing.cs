// Stands in for the SyntaxEditor library's look-only drawing settings (borders and fills), which
// the plain stand-in editor keeps and mostly draws without, and for its colour picker popup.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.Drawing
{
	public enum SimpleBorderStyle
	{
		Solid
	}

	public class SimpleBorder
	{
		public SimpleBorder(SimpleBorderStyle style, Color color)
		{
			Style = style;
			Color = color;
		}

		public SimpleBorderStyle Style { get; private set; }
		public Color Color { get; private set; }
	}

	public class SolidColorBackgroundFill
	{
		public SolidColorBackgroundFill(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }
	}
}

namespace ActiproSoftware.WinUICore
{
	/// <summary>
	/// A plain colour pick list that pops up at DesktopLocation: a click or Enter picks the colour
	/// and raises SelectedColorChanged, Escape or leaving it closes it.
	/// </summary>
	public class StandardColorPickerPopup : Form
	{
		ListBox m_list = new ListBox();

		public StandardColorPickerPopup()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(170, 220);
			m_list.Dock = DockStyle.Fill;
			m_list.DrawMode = DrawMode.OwnerDrawFixed;
			m_list.ItemHeight = 16;
			foreach (KnownColor known in Enum.GetValues(typeof(KnownColor)))
			{
				Color color = Color.FromKnownColor(known);
				if (!color.IsSystemColor)
					m_list.Items.Add(color);
			}
			m_list.DrawItem += List_DrawItem;
			m_list.Click += (sender, e) => Pick();
			m_list.KeyDown += List_KeyDown;
			Controls.Add(m_list);
			Deactivate += (sender, e) => Hide();
		}

		public Color SelectedColor { get; set; }
		public event EventHandler SelectedColorChanged;

		public void ShowPopup(Control owner, bool focus)
		{
			Owner = owner.FindForm();
			Show();
			if (focus)
				m_list.Focus();
		}

		void Pick()
		{
			if (m_list.SelectedItem == null)
				return;
			Hide();
			SelectedColor = (Color)m_list.SelectedItem;
			if (SelectedColorChanged != null)
				SelectedColorChanged(this, EventArgs.Empty);
		}

		void List_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				Pick();
			else if (e.KeyCode == Keys.Escape)
				Hide();
		}

		void List_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
				return;
			e.DrawBackground();
			Color color = (Color)m_list.Items[e.Index];
			using (SolidBrush swatch = new SolidBrush(color))
				e.Graphics.FillRectangle(swatch, e.Bounds.Left + 2, e.Bounds.Top + 2, 20, e.Bounds.Height - 4);
			e.Graphics.DrawRectangle(Pens.Black, e.Bounds.Left + 2, e.Bounds.Top + 2, 20, e.Bounds.Height - 4);
			using (SolidBrush text = new SolidBrush(e.ForeColor))
				e.Graphics.DrawString(color.Name, e.Font, text, e.Bounds.Left + 26, e.Bounds.Top + 1);
		}
	}
}

namespace ActiproSoftware.ComponentModel
{
	// The project imports this namespace and uses nothing of it; this type only makes it exist.
	public class ComponentModelNamespace
	{
	}
}
