// Stands in for the SyntaxEditor library's line indicators: the bookmarks, breakpoints and the like
// that a document keeps by line and the editor draws in its indicator margin.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	public class Indicator
	{
		public Indicator(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>An indicator of a whole line; the editor calls DrawGlyph in the margin of its line.</summary>
	public class LineIndicator : Indicator
	{
		public LineIndicator(string name, int displayPriority) : base(name)
		{
			DisplayPriority = displayPriority;
		}

		public int DisplayPriority { get; private set; }

		protected virtual void DrawGlyph(Graphics g, Rectangle bounds)
		{
		}

		internal void Draw(Graphics g, Rectangle bounds)
		{
			DrawGlyph(g, bounds);
		}
	}

	/// <summary>A plain glyph: a box in the back colour framed in the fore colour.</summary>
	public class BookmarkIndicator : LineIndicator
	{
		Color m_foreColor, m_backColor;

		public BookmarkIndicator(string name, int displayPriority, Color foreColor, Color backColor) : base(name, displayPriority)
		{
			m_foreColor = foreColor;
			m_backColor = backColor;
		}

		protected override void DrawGlyph(Graphics g, Rectangle bounds)
		{
			Rectangle box = new Rectangle(bounds.Left + 2, bounds.Top + (bounds.Height - 11) / 2, Math.Min(bounds.Width - 4, 11), 11);
			using (SolidBrush back = new SolidBrush(m_backColor))
				g.FillRectangle(back, box);
			using (Pen fore = new Pen(m_foreColor, 2))
				g.DrawRectangle(fore, box);
		}
	}

	/// <summary>The document's indicators, each on a line; a change tells the editor to repaint.</summary>
	public class DocumentIndicatorCollection
	{
		List<KeyValuePair<LineIndicator, int>> m_entries = new List<KeyValuePair<LineIndicator, int>>();

		internal event EventHandler Changed;

		public void Add(LineIndicator indicator, int lineIndex)
		{
			m_entries.Add(new KeyValuePair<LineIndicator, int>(indicator, lineIndex));
			OnChanged();
		}

		public void Remove(Indicator indicator)
		{
			m_entries.RemoveAll(entry => entry.Key == indicator);
			OnChanged();
		}

		public void Clear()
		{
			m_entries.Clear();
			OnChanged();
		}

		void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>The indicators of a line, lowest display priority first.</summary>
		internal LineIndicatorCollection AtLine(int lineIndex)
		{
			List<Indicator> indicators = new List<Indicator>();
			foreach (KeyValuePair<LineIndicator, int> entry in m_entries)
			{
				if (entry.Value == lineIndex)
					indicators.Add(entry.Key);
			}
			indicators.Sort((a, b) => ((LineIndicator)a).DisplayPriority.CompareTo(((LineIndicator)b).DisplayPriority));
			return new LineIndicatorCollection(indicators);
		}

		/// <summary>The first line from startLine on that holds an indicator of that name, else -1.</summary>
		internal int FindNext(int startLine, string name)
		{
			int found = -1;
			foreach (KeyValuePair<LineIndicator, int> entry in m_entries)
			{
				if (entry.Key.Name == name && entry.Value >= startLine && (found < 0 || entry.Value < found))
					found = entry.Value;
			}
			return found;
		}

		/// <summary>
		/// Indicators stay with their lines when lines are inserted or removed before them; those
		/// on lines that a change removes go with them.
		/// </summary>
		internal void Follow(int line, int removedBreaks, int insertedBreaks)
		{
			if (removedBreaks == 0 && insertedBreaks == 0)
				return;
			m_entries.RemoveAll(entry => entry.Value > line && entry.Value <= line + removedBreaks);
			for (int i = 0; i < m_entries.Count; i++)
			{
				if (m_entries[i].Value > line)
					m_entries[i] = new KeyValuePair<LineIndicator, int>(m_entries[i].Key, m_entries[i].Value - removedBreaks + insertedBreaks);
			}
			OnChanged();
		}
	}

	public class LineIndicatorCollection
	{
		List<Indicator> m_indicators;

		internal LineIndicatorCollection(List<Indicator> indicators)
		{
			m_indicators = indicators;
		}

		public int Count { get { return m_indicators.Count; } }
		public Indicator this[int index] { get { return m_indicators[index]; } }
	}
}
