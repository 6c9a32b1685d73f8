// Stands in for the SyntaxEditor library's popup windows: the tip (simple bold and line-break
// markup) and the list (items with their icons). Each floats over the editor's top-level control
// as a child of it, so the editor keeps the focus (Mono gives a window of its own the focus).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	internal class Popup : Control
	{
		public Popup()
		{
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = SystemColors.Info;
			ForeColor = SystemColors.InfoText;
			Visible = false;
		}

		/// <summary>
		/// Shows the popup at a point of the editor, kept inside the top-level control; where it
		/// does not fit below, it goes above the line (of the height given) the point is under.
		/// </summary>
		public void ShowAt(Control editor, Point location, int line = 0)
		{
			Control host = editor.TopLevelControl ?? editor;
			if (Parent != host)
				host.Controls.Add(this);
			Font = editor.Font;
			Size = Measure();
			Point point = host.PointToClient(editor.PointToScreen(location));
			if (point.Y + Height > host.ClientSize.Height && point.Y - line - Height >= 0)
				point.Y -= line + Height;
			Location = new Point(Math.Max(0, Math.Min(point.X, host.ClientSize.Width - Width)), Math.Max(0, Math.Min(point.Y, host.ClientSize.Height - Height)));
			Visible = true;
			BringToFront();
			Invalidate();
		}

		protected virtual Size Measure()
		{
			return Size;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
			base.OnPaint(e);
		}
	}

	/// <summary>A tip: &lt;b&gt; and &lt;/b&gt; switch bold, &lt;br/&gt; breaks the line, entities are decoded.</summary>
	internal class TipPopup : Popup
	{
		static readonly Regex s_tags = new Regex(@"(</?b>|<br\s*/?>)", RegexOptions.IgnoreCase);
		List<List<KeyValuePair<string, bool>>> m_lines = new List<List<KeyValuePair<string, bool>>>();
		Font m_bold;

		public string Markup
		{
			set
			{
				m_lines.Clear();
				m_lines.Add(new List<KeyValuePair<string, bool>>());
				bool bold = false;
				foreach (string part in s_tags.Split(value ?? ""))
				{
					string tag = part.ToLowerInvariant();
					if (tag == "<b>" || tag == "</b>")
						bold = tag == "<b>";
					else if (tag.StartsWith("<br"))
						m_lines.Add(new List<KeyValuePair<string, bool>>());
					else if (part.Length > 0)
						m_lines[m_lines.Count - 1].Add(new KeyValuePair<string, bool>(WebUtility.HtmlDecode(part), bold));
				}
			}
		}

		// Each run is measured and drawn with its own font, one line under the other.
		protected override Size Measure()
		{
			int width = 0;
			foreach (var line in m_lines)
			{
				int x = 0;
				foreach (var run in line)
					x += TextRenderer.MeasureText(run.Key, RunFont(run.Value), Size.Empty, TextFormatFlags.NoPadding).Width;
				width = Math.Max(width, x);
			}
			return new Size(width + 8, m_lines.Count * Font.Height + 6);
		}

		Font RunFont(bool bold)
		{
			if (bold && (m_bold == null || m_bold.Size != Font.Size || m_bold.FontFamily.Name != Font.FontFamily.Name))
				m_bold = new Font(Font, FontStyle.Bold);
			return bold ? m_bold : Font;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			for (int i = 0; i < m_lines.Count; i++)
			{
				int x = 4;
				foreach (var run in m_lines[i])
				{
					Font font = RunFont(run.Value);
					TextRenderer.DrawText(e.Graphics, run.Key, font, new Point(x, 3 + i * Font.Height), ForeColor, TextFormatFlags.NoPadding);
					x += TextRenderer.MeasureText(run.Key, font, Size.Empty, TextFormatFlags.NoPadding).Width;
				}
			}
			base.OnPaint(e);
		}
	}

	/// <summary>A list of texts with icons, one selected, scrolled to keep it in sight.</summary>
	internal class ListPopup : Popup
	{
		const int Rows = 8;
		List<KeyValuePair<string, int>> m_items = new List<KeyValuePair<string, int>>();
		int m_selected, m_top;

		public ListPopup()
		{
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
		}

		public ImageList ImageList { get; set; }

		/// <summary>A click selects an item (true with a double click).</summary>
		public event Action<int, bool> ItemClicked;

		public void SetItems(List<KeyValuePair<string, int>> items)
		{
			m_items = items;
			m_top = 0;
			m_selected = 0;
		}

		public int SelectedIndex
		{
			get { return m_selected; }
			set
			{
				m_selected = Math.Max(0, Math.Min(value, m_items.Count - 1));
				if (m_selected < m_top)
					m_top = m_selected;
				else if (m_selected >= m_top + Rows)
					m_top = m_selected - Rows + 1;
				Invalidate();
			}
		}

		int RowHeight { get { return Math.Max(Font.Height, 16) + 2; } }

		protected override Size Measure()
		{
			int width = 120;
			foreach (var item in m_items)
				width = Math.Max(width, TextRenderer.MeasureText(item.Key, Font).Width + 28);
			return new Size(width, Math.Max(1, Math.Min(Rows, m_items.Count)) * RowHeight + 2);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			for (int i = m_top; i < m_items.Count && i < m_top + Rows; i++)
			{
				Rectangle row = new Rectangle(1, 1 + (i - m_top) * RowHeight, Width - 2, RowHeight);
				if (i == m_selected)
					e.Graphics.FillRectangle(SystemBrushes.Highlight, row);
				if (ImageList != null && m_items[i].Value >= 0 && m_items[i].Value < ImageList.Images.Count)
					ImageList.Draw(e.Graphics, row.Left + 2, row.Top + (row.Height - ImageList.ImageSize.Height) / 2, m_items[i].Value);
				TextRenderer.DrawText(e.Graphics, m_items[i].Key, Font, new Rectangle(row.Left + 22, row.Top, row.Width - 22, row.Height),
					i == m_selected ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
			}
			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int index = m_top + (e.Y - 1) / RowHeight;
			if (index < m_items.Count && ItemClicked != null)
				ItemClicked(index, e.Clicks > 1);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			m_top = Math.Max(0, Math.Min(m_top - Math.Sign(e.Delta), m_items.Count - Rows));
			Invalidate();
		}
	}
}
