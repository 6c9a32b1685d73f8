// Stands in for the margins of the SyntaxEditor library's editor control, left of the text: the
// indicator margin draws the glyphs of each line's indicators, the user margin is painted by its
// owner line by line and gives the owner's tooltips on hover, the selection margin shows a box for
// each outlining node that collapses or expands it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	public partial class SyntaxEditor
	{
		bool m_indicatorMarginVisible, m_userMarginVisible;
		int m_indicatorMarginWidth, m_userMarginWidth, m_selectionMarginWidth;

		public bool IndicatorMarginVisible
		{
			get { return m_indicatorMarginVisible; }
			set { m_indicatorMarginVisible = value; UpdateScrollBar(); Invalidate(); }
		}

		public int IndicatorMarginWidth
		{
			get { return m_indicatorMarginWidth; }
			set { m_indicatorMarginWidth = value; UpdateScrollBar(); Invalidate(); }
		}

		public bool UserMarginVisible
		{
			get { return m_userMarginVisible; }
			set { m_userMarginVisible = value; UpdateScrollBar(); Invalidate(); }
		}

		public int UserMarginWidth
		{
			get { return m_userMarginWidth; }
			set { m_userMarginWidth = value; UpdateScrollBar(); Invalidate(); }
		}

		public Font UserMarginFont { get; set; }

		public int SelectionMarginWidth
		{
			get { return m_selectionMarginWidth; }
			set { m_selectionMarginWidth = value; UpdateScrollBar(); Invalidate(); }
		}

		int UserMarginLeft
		{
			get { return (IndicatorMarginVisible ? IndicatorMarginWidth : 0) + (LineNumberMarginVisible ? LineNumberMarginWidth : 0); }
		}

		int SelectionMarginLeft
		{
			get { return UserMarginLeft + (UserMarginVisible ? UserMarginWidth : 0); }
		}

		// The document's indicators and outlining repaint the editor when they change.
		void WatchMargins(bool watch)
		{
			if (watch)
			{
				m_document.Indicators.Changed += Margins_Changed;
				m_document.Outlining.Changed += Margins_Changed;
			}
			else
			{
				m_document.Indicators.Changed -= Margins_Changed;
				m_document.Outlining.Changed -= Margins_Changed;
			}
		}

		void Margins_Changed(object sender, EventArgs e)
		{
			m_displayStarts = null;
			UpdateScrollBar();
			Invalidate();
		}

		static void Fill(Graphics g, SolidColorBackgroundFill fill, Color color, int left, int width, int height)
		{
			using (SolidBrush brush = new SolidBrush(fill != null ? fill.Color : color))
				g.FillRectangle(brush, left, 0, width, height);
		}

		/// <summary>The backgrounds of the indicator, user and selection margins.</summary>
		void PaintMargins(Graphics g)
		{
			if (IndicatorMarginVisible)
				Fill(g, IndicatorMarginBackgroundFill, SystemColors.Control, 0, IndicatorMarginWidth, ClientSize.Height);
			if (UserMarginVisible)
				Fill(g, UserMarginBackgroundFill, SystemColors.Control, UserMarginLeft, UserMarginWidth, ClientSize.Height);
			if (SelectionMarginWidth > 0)
				Fill(g, null, BackColor, SelectionMarginLeft, SelectionMarginWidth, ClientSize.Height);
		}

		/// <summary>The margins of one display line, which starts with document line line.</summary>
		void PaintMargins(Graphics g, int line, int start, int end, int y)
		{
			int lineHeight = LineHeight;
			if (IndicatorMarginVisible)
			{
				LineIndicatorCollection indicators = m_document.Lines[line].Indicators;
				for (int i = 0; i < indicators.Count; i++)
					((LineIndicator)indicators[i]).Draw(g, new Rectangle(2, y + (lineHeight - 14) / 2, IndicatorMarginWidth - 4, Math.Min(lineHeight, 14)));
			}
			if (UserMarginVisible && UserMarginPaint != null)
			{
				UserMarginPaintEventArgs args = new UserMarginPaintEventArgs();
				args.Graphics = g;
				args.Font = UserMarginFont ?? Font;
				args.DisplayLineBounds = new Rectangle(UserMarginLeft, y, UserMarginWidth, lineHeight);
				args.ForeColor = SystemColors.ControlDark;
				args.DocumentLineIndex = line;
				args.IsFirstDisplayLineForDocumentLine = true;
				args.IsLastDisplayLineForDocumentLine = true;
				g.SetClip(args.DisplayLineBounds);
				UserMarginPaint(this, args);
				g.ResetClip();
			}
			OutliningNode node = NodeOn(start, end);
			if (SelectionMarginWidth > 0 && node != null)
			{
				int size = Math.Min(9, SelectionMarginWidth - 2), left = SelectionMarginLeft + (SelectionMarginWidth - size) / 2, top = y + (lineHeight - size) / 2;
				g.FillRectangle(Brushes.White, left, top, size, size);
				g.DrawRectangle(Pens.Gray, left, top, size - 1, size - 1);
				g.DrawLine(Pens.Black, left + 2, top + size / 2, left + size - 3, top + size / 2);
				if (!node.Expanded)
					g.DrawLine(Pens.Black, left + size / 2, top + 2, left + size / 2, top + size - 3);
			}
		}

		/// <summary>The first node no collapsed node hides that starts on the display line from start to end.</summary>
		OutliningNode NodeOn(int start, int end)
		{
			return VisibleNodes().Find(node => node.StartOffset >= start && node.StartOffset <= end);
		}

		/// <summary>A click on a box of the selection margin collapses or expands its node. Returns whether the click was taken.</summary>
		bool MarginMouseDown(MouseEventArgs e)
		{
			int displayLine = DisplayLineAt(e.Location);
			if (e.Button != MouseButtons.Left || e.X < SelectionMarginLeft || e.X >= SelectionMarginLeft + SelectionMarginWidth || displayLine < 0)
				return false;
			List<int> starts = DisplayStarts();
			OutliningNode node = NodeOn(starts[displayLine], DisplayEnd(starts, displayLine));
			if (node != null)
				node.ToggleExpansion();
			return node != null;
		}

		/// <summary>The display line of the user margin under a point, or -1.</summary>
		int UserMarginLineAt(Point location)
		{
			bool over = UserMarginVisible && location.X >= UserMarginLeft && location.X < UserMarginLeft + UserMarginWidth;
			return over ? DisplayLineAt(location) : -1;
		}

		/// <summary>The tooltip the owner of the user margin gives one of its lines, or null.</summary>
		string UserMarginHoverText(int displayLine)
		{
			if (UserMarginMouseHover == null)
				return null;
			UserMarginMouseEventArgs args = new UserMarginMouseEventArgs();
			args.View = m_view;
			args.DisplayLineIndex = displayLine;
			UserMarginMouseHover(this, args);
			return args.Cancel ? args.ToolTipText : null;
		}
	}
}
