// Stands in for the SyntaxEditor library's editor view: the selection and the edits made through
// it, the clipboard, line comments, find, and the mapping between points and text positions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// Only Normal exists in this stub, and Search below always matches literal text; the library's
	/// search types also include regular expressions and wildcards.
	/// </summary>
	public enum FindReplaceSearchType { Normal }

	/// <summary>StartOffset is the anchor, EndOffset the caret; either may be the larger.</summary>
	public class Selection
	{
		SyntaxEditor m_editor;
		int m_start, m_end;

		internal Selection(SyntaxEditor editor)
		{
			m_editor = editor;
		}

		int Clamp(int offset)
		{
			return Math.Max(0, Math.Min(offset, m_editor.Document.Length));
		}

		internal void Select(int start, int end)
		{
			m_start = Clamp(start);
			m_end = Clamp(end);
			m_editor.Invalidate();
		}

		public int StartOffset
		{
			get { return m_start; }
			set { Select(value, m_end); }
		}

		public int EndOffset
		{
			get { return m_end; }
			set { Select(m_start, value); }
		}

		internal int Min { get { return Math.Min(m_start, m_end); } }
		internal int Max { get { return Math.Max(m_start, m_end); } }
		public int Length { get { return Max - Min; } }
		public Position StartPosition { get { return m_editor.Document.OffsetToPosition(m_start); } }
		public Position EndPosition { get { return m_editor.Document.OffsetToPosition(m_end); } }

		public void SelectAll()
		{
			Select(0, m_editor.Document.Length);
		}

		public void MoveToDocumentStart()
		{
			Select(0, 0);
			m_editor.SelectedView.ScrollToCaret();
		}

		public void MoveToDocumentEnd()
		{
			Select(m_editor.Document.Length, m_editor.Document.Length);
			m_editor.SelectedView.ScrollToCaret();
		}
	}

	public class EditorView
	{
		SyntaxEditor m_editor;
		Selection m_selection;
		FindReplace m_findReplace;

		internal EditorView(SyntaxEditor editor)
		{
			m_editor = editor;
			m_selection = new Selection(editor);
			m_findReplace = new FindReplace(this);
		}

		public SyntaxEditor SyntaxEditor { get { return m_editor; } }
		public Selection Selection { get { return m_selection; } }
		public FindReplace FindReplace { get { return m_findReplace; } }
		public DisplayLineCollection DisplayLines { get { return new DisplayLineCollection(m_editor.DisplayStarts()); } }
		public bool HorizontalScrollbarVisible { get { return m_editor.HorizontalScrollBarShown; } }

		/// <summary>The view: the editor right of the indicator margin.</summary>
		public Rectangle Bounds
		{
			get
			{
				Rectangle bounds = m_editor.ClientRectangle;
				int indicators = m_editor.IndicatorMarginVisible ? m_editor.IndicatorMarginWidth : 0;
				return new Rectangle(bounds.X + indicators, bounds.Y, bounds.Width - indicators, bounds.Height);
			}
		}

		public Graphics CreateGraphics()
		{
			return m_editor.CreateGraphics();
		}

		public void Invalidate(Rectangle rectangle)
		{
			m_editor.Invalidate(rectangle);
		}

		public string SelectedText
		{
			get { return m_editor.Document.GetSubstring(m_selection.Min, m_selection.Length); }
			set { Replace(m_selection.Min, m_selection.Max, value); }
		}

		/// <summary>Replaces the selection; the caret goes after the text.</summary>
		public void InsertText(string text)
		{
			Replace(m_selection.Min, m_selection.Max, text);
		}

		// Keys do not change a read-only document, nor break the line of a single-line one;
		// calls of the program do.
		internal void Replace(int min, int max, string text)
		{
			Document document = m_editor.Document;
			if (m_editor.UserEdit && !document.Multiline)
				text = text.Replace("\r", "").Replace("\n", "");
			if (m_editor.UserEdit && document.ReadOnly || min == max && text.Length == 0)
				return;
			int length = document.Replace(min, max - min, text, false);
			m_selection.Select(min + length, min + length);
		}

		internal void DeleteBack()
		{
			if (m_selection.Length > 0)
				Replace(m_selection.Min, m_selection.Max, "");
			else if (m_selection.EndOffset > 0)
				Replace(m_selection.EndOffset - 1, m_selection.EndOffset, "");
		}

		internal void DeleteForward()
		{
			if (m_selection.Length > 0)
				Replace(m_selection.Min, m_selection.Max, "");
			else if (m_selection.EndOffset < m_editor.Document.Length)
				Replace(m_selection.EndOffset, m_selection.EndOffset + 1, "");
		}

		public void CopyToClipboard()
		{
			if (m_selection.Length > 0)
				Clipboard.SetText(SelectedText);
		}

		public void CutToClipboard()
		{
			if (m_selection.Length == 0)
				return;
			CopyToClipboard();
			InsertText("");
		}

		public void PasteFromClipboard()
		{
			if (Clipboard.ContainsText())
				InsertText(Clipboard.GetText());
		}

		/// <summary>Puts the marker at the start of each line the selection touches.</summary>
		public void CommentLines(string marker)
		{
			ChangeLines(line => marker + line);
		}

		/// <summary>Takes the marker away where a line starts with it, after its indentation.</summary>
		public void UncommentLines(string marker)
		{
			ChangeLines(line =>
			{
				string trimmed = line.TrimStart(' ', '\t');
				return trimmed.StartsWith(marker) ? line.Substring(0, line.Length - trimmed.Length) + trimmed.Substring(marker.Length) : line;
			});
		}

		// A selection that ends at the start of a line leaves that line out; the changed lines
		// end up selected. When no line changes, the document is left untouched.
		void ChangeLines(Func<string, string> change)
		{
			Document document = m_editor.Document;
			int first = document.Lines.IndexOf(m_selection.Min);
			int last = document.Lines.IndexOf(m_selection.Max);
			if (last > first && document.Lines[last].StartOffset == m_selection.Max)
				last--;
			int start = document.Lines[first].StartOffset, end = document.Lines[last].EndOffset;
			string text = document.GetSubstring(start, end - start);
			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = change(lines[i]);
			string changed = string.Join("\n", lines);
			if (changed == text)
				return;
			int length = document.Replace(start, end - start, changed, false);
			m_selection.Select(start, start + length);
		}

		/// <summary>The text position nearest to a point of the editor.</summary>
		public Position PositionFromLocation(Point location, LocationToOffsetAlgorithm algorithm)
		{
			List<int> starts = m_editor.DisplayStarts();
			int line = Math.Max(0, Math.Min(m_editor.FirstLine + location.Y / m_editor.LineHeight, starts.Count - 1));
			int column = Math.Max(0, (int)Math.Round((location.X - m_editor.TextLeft) / m_editor.CharWidth));
			return m_editor.Document.OffsetToPosition(m_editor.OffsetAt(starts, line, column));
		}

		/// <summary>The rectangle of the character at offset, in the editor's coordinates.</summary>
		public Rectangle GetCharacterBounds(int offset)
		{
			Document document = m_editor.Document;
			offset = Math.Max(0, Math.Min(offset, document.Length));
			List<int> starts = m_editor.DisplayStarts();
			int line = SyntaxEditor.DisplayLineOf(starts, offset);
			int column = m_editor.Column(starts[line], offset);
			int next = offset < document.Length && document.Text[offset] != '\n'
				? document.NextColumn(column, document.Text[offset]) : column + 1;
			float charWidth = m_editor.CharWidth;
			return new Rectangle(m_editor.TextLeft + (int)(column * charWidth), (line - m_editor.FirstLine) * m_editor.LineHeight,
				(int)((next - column) * charWidth), m_editor.LineHeight);
		}

		public void ScrollToCaret()
		{
			List<int> starts = m_editor.DisplayStarts();
			int line = SyntaxEditor.DisplayLineOf(starts, m_editor.Caret.Offset);
			m_editor.ScrollTo(line, m_editor.Column(starts[line], m_editor.Caret.Offset));
		}
	}

	public class FindReplaceOptions
	{
		public bool ChangeSelection { get; set; }
		public string FindText { get; set; }
		public bool MatchCase { get; set; }
		public bool MatchWholeWord { get; set; }
		public bool SearchHiddenText { get; set; }
		public bool SearchInSelection { get; set; }
		public FindReplaceSearchType SearchType { get; set; }
		public bool SearchUp { get; set; }
	}

	public class FindReplaceResult
	{
		internal FindReplaceResult(int offset, int length)
		{
			Offset = offset;
			Length = length;
		}

		public int Offset { get; private set; }
		public int Length { get; private set; }
	}

	public class FindReplaceResultSet
	{
		FindReplaceResult m_result;

		public FindReplaceResultSet()
		{
		}

		internal FindReplaceResultSet(FindReplaceResult result, bool pastEndOfDocument)
		{
			m_result = result;
			PastEndOfDocument = pastEndOfDocument;
		}

		public int Count { get { return m_result != null ? 1 : 0; } }
		public FindReplaceResult this[int index] { get { return m_result; } }

		/// <summary>The match was found only after the search went round the document.</summary>
		public bool PastEndOfDocument { get; private set; }
	}

	public class IncrementalSearch
	{
		public bool Active { get; set; }
	}

	public class FindReplace
	{
		EditorView m_view;
		IncrementalSearch m_incrementalSearch = new IncrementalSearch();

		internal FindReplace(EditorView view)
		{
			m_view = view;
		}

		public IncrementalSearch IncrementalSearch { get { return m_incrementalSearch; } }

		/// <summary>
		/// Finds the next match after the selection (before it when searching up), going round
		/// the document if need be; in the selection only, it does not go round.
		/// </summary>
		public FindReplaceResultSet Find(FindReplaceOptions options)
		{
			string text = m_view.SyntaxEditor.Document.Text, find = options.FindText ?? "";
			Selection selection = m_view.Selection;
			int min = options.SearchInSelection ? selection.Min : 0;
			int max = options.SearchInSelection ? selection.Max : text.Length;
			int from = options.SearchInSelection ? (options.SearchUp ? max : min) : (options.SearchUp ? selection.Min : selection.Max);
			int found = Search(text, find, options, min, max, from);
			bool wrapped = false;
			if (found < 0 && !options.SearchInSelection)
			{
				found = Search(text, find, options, min, max, options.SearchUp ? max : min);
				wrapped = found >= 0;
			}
			if (found < 0 || find.Length == 0)
				return new FindReplaceResultSet();
			if (options.ChangeSelection)
				selection.Select(found, found + find.Length);
			return new FindReplaceResultSet(new FindReplaceResult(found, find.Length), wrapped);
		}

		static int Search(string text, string find, FindReplaceOptions options, int min, int max, int from)
		{
			StringComparison comparison = options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			for (int i = options.SearchUp ? from - find.Length : from; options.SearchUp ? i >= min : i + find.Length <= max; i += options.SearchUp ? -1 : 1)
			{
				if (string.Compare(text, i, find, 0, find.Length, comparison) == 0 && (!options.MatchWholeWord
					|| ((i == 0 || !Document.IsWordChar(text[i - 1])) && (i + find.Length == text.Length || !Document.IsWordChar(text[i + find.Length])))))
					return i;
			}
			return -1;
		}
	}
}
