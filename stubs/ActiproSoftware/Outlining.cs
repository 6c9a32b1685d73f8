// Stands in for the SyntaxEditor library's outlining as the editor shows it: a collapsed node keeps
// its state through the edits around it (an edit inside it opens it), and the editor's display
// lines join the lines that a collapsed node spans, showing its collapsed text in their place.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	public partial class OutliningManager
	{
		HashSet<string> m_collapsed;
		OutliningMode m_mode;

		/// <summary>Setting it builds the nodes anew, none unless Automatic.</summary>
		public OutliningMode Mode
		{
			get { return m_mode; }
			set
			{
				m_mode = value;
				Build(m_document.Language != null ? m_document.Language.SemanticParser as SemanticDefaultParser : null);
				OnChanged();
			}
		}

		/// <summary>Raised when a node is expanded or collapsed.</summary>
		internal event EventHandler Changed;

		internal void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Before a change of removed characters at offset by inserted ones: notes the collapsed
		/// nodes by key and the start they will have after it, leaving out those the change reaches into.
		/// </summary>
		internal void Follow(int offset, int removed, int inserted)
		{
			m_collapsed = new HashSet<string>();
			Collect(m_root, offset, removed, inserted);
		}

		void Collect(OutliningNode node, int offset, int removed, int inserted)
		{
			for (int i = 0; i < node.Count; i++)
			{
				OutliningNode child = node[i];
				bool inside = offset < child.EndOffset && offset + removed > child.StartOffset;
				if (!child.Expanded && !inside)
					m_collapsed.Add(Mark(child.Key, child.StartOffset < offset ? child.StartOffset : child.StartOffset - removed + inserted));
				Collect(child, offset, removed, inserted);
			}
		}

		/// <summary>The collapsed nodes noted before the change; without one, those of the nodes now.</summary>
		HashSet<string> TakeCollapsed()
		{
			if (m_collapsed == null)
				Follow(0, 0, 0);
			HashSet<string> collapsed = m_collapsed;
			m_collapsed = null;
			return collapsed;
		}

		static string Mark(string key, int startOffset)
		{
			return key + "@" + startOffset;
		}
	}

	public partial class OutliningNode
	{
		internal void SetExpanded(bool expanded)
		{
			if (m_expanded == expanded)
				return;
			m_expanded = expanded;
			m_document.Outlining.OnChanged();
		}

		/// <summary>Columns the collapsed text takes on its display line, a space on either side.</summary>
		internal int Width
		{
			get { return (CollapsedText ?? "").Length + 2; }
		}
	}

	public class DisplayLine
	{
		internal DisplayLine(int startOffset)
		{
			StartOffset = startOffset;
		}

		public int StartOffset { get; private set; }
	}

	/// <summary>Each document line is a display line, but the lines a collapsed node joins are one.</summary>
	public class DisplayLineCollection
	{
		List<int> m_starts;

		internal DisplayLineCollection(List<int> starts)
		{
			m_starts = starts;
		}

		public int Count { get { return m_starts.Count; } }
		public DisplayLine this[int index] { get { return new DisplayLine(m_starts[index]); } }
	}

	public partial class SyntaxEditor
	{
		// The layout of the display lines, made when first asked for after a change of the text or
		// of the outlining (null until then).
		List<int> m_displayStarts;
		List<OutliningNode> m_visibleNodes, m_folds;

		/// <summary>
		/// Lays the display lines out once for each change: the nodes no collapsed node hides, the
		/// outermost collapsed ones among them (both by start), and the start offsets of the display
		/// lines, which leave out what the collapsed nodes hide.
		/// </summary>
		void LayOutDisplayLines()
		{
			if (m_displayStarts != null)
				return;
			m_visibleNodes = new List<OutliningNode>();
			AddVisibleNodes(m_document.Outlining.RootNode, m_visibleNodes);
			m_folds = m_visibleNodes.FindAll(node => !node.Expanded);
			m_displayStarts = new List<int>();
			int fold = 0;
			for (int line = 0; line < m_document.LineCount; line++)
			{
				m_displayStarts.Add(m_document.LineStart(line));
				int end = m_document.LineEnd(line);
				for (; fold < m_folds.Count && m_folds[fold].StartOffset <= end; fold++)
					end = Math.Max(end, m_document.LineEnd(m_document.LineIndexOf(m_folds[fold].EndOffset)));
				line = m_document.LineIndexOf(end);
			}
		}

		static void AddVisibleNodes(OutliningNode node, List<OutliningNode> nodes)
		{
			for (int i = 0; i < node.Count; i++)
			{
				nodes.Add(node[i]);
				if (node[i].Expanded)
					AddVisibleNodes(node[i], nodes);
			}
		}

		/// <summary>The outermost collapsed nodes, by start: what the display lines leave out.</summary>
		internal List<OutliningNode> Folds()
		{
			LayOutDisplayLines();
			return m_folds;
		}

		/// <summary>The nodes no collapsed node hides, by start.</summary>
		List<OutliningNode> VisibleNodes()
		{
			LayOutDisplayLines();
			return m_visibleNodes;
		}

		/// <summary>The start offsets of the display lines.</summary>
		internal List<int> DisplayStarts()
		{
			LayOutDisplayLines();
			return m_displayStarts;
		}

		internal static int DisplayLineOf(List<int> starts, int offset)
		{
			int index = starts.BinarySearch(offset);
			return index >= 0 ? index : ~index - 1;
		}

		/// <summary>The offset where a display line ends, before its line break.</summary>
		internal int DisplayEnd(List<int> starts, int displayLine)
		{
			return displayLine + 1 < starts.Count ? starts[displayLine + 1] - 1 : m_document.Length;
		}

		internal int DisplayStartOf(int offset)
		{
			List<int> starts = DisplayStarts();
			return starts[DisplayLineOf(starts, offset)];
		}

		internal int DisplayEndOf(int offset)
		{
			List<int> starts = DisplayStarts();
			return DisplayEnd(starts, DisplayLineOf(starts, offset));
		}

		/// <summary>
		/// The display column of offset on the display line starting at lineStart: tabs expanded,
		/// a collapsed node as wide as its collapsed text; a hidden offset is at its node.
		/// </summary>
		internal int Column(int lineStart, int offset)
		{
			int column = 0, position = lineStart;
			foreach (OutliningNode fold in Folds())
			{
				if (fold.EndOffset <= lineStart || fold.StartOffset >= offset)
					continue;
				column = Advance(column, position, fold.StartOffset);
				if (offset < fold.EndOffset)
					return column;
				column += fold.Width;
				position = fold.EndOffset;
			}
			return Advance(column, position, offset);
		}

		int Advance(int column, int from, int to)
		{
			for (int i = from; i < to; i++)
				column = m_document.NextColumn(column, m_document.Text[i]);
			return column;
		}

		/// <summary>
		/// The offset at a display column of a display line: a column inside a tab or a collapsed
		/// node gives the offset before it, one past the end the line's end.
		/// </summary>
		internal int OffsetAt(List<int> starts, int displayLine, int column)
		{
			List<OutliningNode> folds = Folds();
			int offset = starts[displayLine], end = DisplayEnd(starts, displayLine), at = 0;
			while (offset < end)
			{
				OutliningNode fold = folds.Find(node => node.StartOffset == offset);
				int next = fold != null ? at + fold.Width : m_document.NextColumn(at, m_document.Text[offset]);
				if (next > column)
					break;
				at = next;
				offset = fold != null ? fold.EndOffset : offset + 1;
			}
			return offset;
		}

		/// <summary>An offset hidden in a collapsed node moves to the node's end going forward, else to its start.</summary>
		internal int OutsideFolds(int offset, bool forward)
		{
			foreach (OutliningNode fold in Folds())
			{
				if (fold.StartOffset < offset && offset < fold.EndOffset)
					return forward ? fold.EndOffset : fold.StartOffset;
			}
			return offset;
		}

		int LineMove(int lines)
		{
			List<int> starts = DisplayStarts();
			int line = DisplayLineOf(starts, m_caret.Offset);
			int column = Column(starts[line], m_caret.Offset);
			return OffsetAt(starts, Math.Max(0, Math.Min(line + lines, starts.Count - 1)), column);
		}

		/// <summary>Draws the text of a display line, each collapsed node on it as its collapsed text in a box.</summary>
		void DrawDisplayLine(Graphics g, string text, int start, int end, int left, int y, int lineHeight)
		{
			int offset = start;
			foreach (OutliningNode fold in Folds())
			{
				if (fold.StartOffset < start || fold.StartOffset > end)
					continue;
				DrawTokens(g, text, start, offset, fold.StartOffset, left, y, lineHeight);
				float x = left + Column(start, fold.StartOffset) * CharWidth;
				g.DrawRectangle(Pens.Gray, x + 1, y + 1, fold.Width * CharWidth - 2, lineHeight - 3);
				g.DrawString(fold.CollapsedText, Font, Brushes.Gray, x + CharWidth, y + (lineHeight - Font.Height) / 2, StringFormat.GenericTypographic);
				offset = fold.EndOffset;
			}
			DrawTokens(g, text, start, offset, end, left, y, lineHeight);
		}
	}
}
