// Stands in for the SyntaxEditor library's editor control: a plain WinForms control that paints
// the document's tokens in their styles with a line-number margin, keeps a caret and a selection
// moved by mouse and keys, scrolls both ways, and turns keys into edit commands. Borders, fills,
// bracket and current-line highlighting, indentation guides and word-wrap glyphs only keep their
// values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.Drawing;
using ActiproSoftware.SyntaxEditor.Commands;

namespace ActiproSoftware.SyntaxEditor
{
	public enum ScrollBarType { None, Horizontal, Vertical, Both, ForcedHorizontal, ForcedVertical, ForcedBoth }
	public enum WordWrapType { None, Word }
	public enum IndentType { None }
	public enum LocationToOffsetAlgorithm { Default }

	public class Caret
	{
		SyntaxEditor m_editor;

		internal Caret(SyntaxEditor editor)
		{
			m_editor = editor;
		}

		/// <summary>The caret is the end of the selection.</summary>
		public int Offset { get { return m_editor.SelectedView.Selection.EndOffset; } }
		public Position Position { get { return m_editor.Document.OffsetToPosition(Offset); } }
	}

	public partial class SyntaxEditor : Control
	{
		Document m_document;
		EditorView m_view;
		Caret m_caret;
		IntelliPrompt m_intelliPrompt;
		VScrollBar m_vScroll = new VScrollBar();
		HScrollBar m_hScroll = new HScrollBar();
		int m_firstLine, m_firstColumn;
		bool m_hScrollShown;
		int m_suspended;
		bool m_dragging, m_userEdit, m_pressHandled;
		Keys m_keyData;
		float m_charWidth;
		Dictionary<FontStyle, Font> m_fonts = new Dictionary<FontStyle, Font>();
		ScrollBarType m_scrollBarType = ScrollBarType.Both;
		bool m_lineNumberMarginVisible;
		int m_minimumDisplayLineHeight;

		public SyntaxEditor()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
			m_view = new EditorView(this);
			m_caret = new Caret(this);
			m_intelliPrompt = new IntelliPrompt(this);
			m_vScroll.Dock = DockStyle.Right;
			m_vScroll.Cursor = Cursors.Default;
			m_vScroll.Scroll += (sender, e) => { m_firstLine = m_vScroll.Value; Invalidate(); };
			Controls.Add(m_vScroll);
			m_hScroll.Dock = DockStyle.Bottom;
			m_hScroll.Cursor = Cursors.Default;
			m_hScroll.Scroll += (sender, e) => { m_firstColumn = m_hScroll.Value; Invalidate(); };
			Controls.Add(m_hScroll);
			Cursor = Cursors.IBeam;
			BackColor = Color.White;
			ForeColor = Color.Black;
			AcceptsTab = true;
			IndicatorMarginWidth = 18;
			UserMarginWidth = 20;
			Document = new Document();
		}

		public event DocumentModificationEventHandler DocumentTextChanged;
		public event SyntaxLanguageEventHandler DocumentSyntaxLanguageLoading;
		public event SyntaxLanguageEventHandler DocumentSyntaxLanguageLoaded;
		public event KeyTypingEventHandler KeyTyping;
		public event TriggerEventHandler Trigger;
		public event TokenMouseEventHandler TokenMouseDown;
		public event TokenMouseEventHandler TokenMouseHover;
		public event ContextMenuRequestEventHandler ContextMenuRequested;
#pragma warning disable 67 // the plain stand-in indents nothing of its own for a handler to change
		public event SmartIndentEventHandler SmartIndent;
#pragma warning restore 67
		public event UserMarginPaintEventHandler UserMarginPaint;
		public event UserMarginMouseEventHandler UserMarginMouseHover;
		public event CancelEventHandler IntelliPromptMemberListClosing;
		public event CancelEventHandler IntelliPromptMemberListClosed;
		public event EventHandler IntelliPromptMemberListItemDescriptionRequested;
		public event EventHandler IntelliPromptMemberListSelectedItemChanged;

		// Look-only settings: kept, not drawn.
		public SimpleBorder Border { get; set; }
		public Color BracketHighlightBackColor { get; set; }
		public Color BracketHighlightBorderColor { get; set; }
		public Color BracketHighlightForeColor { get; set; }
		public bool BracketHighlightingVisible { get; set; }
		public Color CurrentLineHighlightBackColor { get; set; }
		public Color CurrentLineHighlightBorderColor { get; set; }
		public bool CurrentLineHighlightingVisible { get; set; }
		/// <summary>
		/// Only kept in this stub. A right click raises ContextMenuRequested and shows no menu of
		/// its own, while the library shows its default context menu when this is set.
		/// </summary>
		public bool DefaultContextMenuEnabled { get; set; }
		public IndentType IndentType { get; set; }
		public bool IndentationGuidesVisible { get; set; }
		public SolidColorBackgroundFill IndicatorMarginBackgroundFill { get; set; }
		public SolidColorBackgroundFill TextAreaDisabledBackgroundFill { get; set; }
		public SolidColorBackgroundFill UserMarginBackgroundFill { get; set; }
		public bool UnicodeEnabled { get; set; }
		public bool UseDisabledRenderingForReadOnlyMode { get; set; }
		public bool WordWrapGlyphVisible { get; set; }
		public WordWrapType WordWrap { get; set; }
		public Font LineNumberMarginFont { get; set; }

		public void ResetDoubleBufferCanvas(bool invalidate)
		{
			if (invalidate)
				Invalidate();
		}

		// The margins: indicator, line numbers, user, selection; the text follows them.
		public bool LineNumberMarginVisible
		{
			get { return m_lineNumberMarginVisible; }
			set { m_lineNumberMarginVisible = value; UpdateScrollBar(); Invalidate(); }
		}

		/// <summary>Room for the digits of the last line number.</summary>
		public int LineNumberMarginWidth
		{
			get { return (int)(Math.Max(3, m_document.Lines.Count.ToString().Length) * CharWidth) + 8; }
		}

		/// <summary>The text area starts right of the margins; the text in it is scrolled by whole columns.</summary>
		internal int TextAreaLeft
		{
			get
			{
				return SelectionMarginLeft + SelectionMarginWidth;
			}
		}

		internal int TextLeft { get { return TextAreaLeft + 2 - (int)(m_firstColumn * CharWidth); } }

		public bool AcceptsTab { get; set; }
		public bool ConvertTabsToSpaces { get; set; }

		/// <summary>With it set, the selection is not shown while the editor has no focus.</summary>
		public bool HideSelection { get; set; }

		public int MinimumDisplayLineHeight
		{
			get { return m_minimumDisplayLineHeight; }
			set { m_minimumDisplayLineHeight = value; Invalidate(); }
		}

		internal int LineHeight { get { return Math.Max(Font.Height, m_minimumDisplayLineHeight); } }

		internal float CharWidth
		{
			get
			{
				if (m_charWidth == 0)
				{
					using (Bitmap bitmap = new Bitmap(1, 1))
					using (Graphics g = Graphics.FromImage(bitmap))
						m_charWidth = g.MeasureString("MMMMMMMMMM", Font, PointF.Empty, StringFormat.GenericTypographic).Width / 10;
				}
				return m_charWidth;
			}
		}

		internal int VisibleLines { get { return Math.Max(1, (ClientSize.Height - (m_hScrollShown ? m_hScroll.Height : 0)) / LineHeight); } }
		internal int VisibleColumns { get { return Math.Max(1, (int)((ClientSize.Width - TextAreaLeft - 2 - (m_vScroll.Visible ? m_vScroll.Width : 0)) / CharWidth)); } }
		internal bool HorizontalScrollBarShown { get { return m_hScrollShown; } }
		internal int FirstLine { get { return m_firstLine; } }

		public ScrollBarType ScrollBarType
		{
			get { return m_scrollBarType; }
			set { m_scrollBarType = value; UpdateScrollBar(); }
		}

		public bool PaintingSuspended { get { return m_suspended > 0; } }

		public void SuspendPainting()
		{
			m_suspended++;
		}

		public void ResumePainting()
		{
			if (m_suspended > 0 && --m_suspended == 0)
				Invalidate();
		}

		public IntelliPrompt IntelliPrompt { get { return m_intelliPrompt; } }
		public EditorView SelectedView { get { return m_view; } }
		public Caret Caret { get { return m_caret; } }

		public Document Document
		{
			get { return m_document; }
			set
			{
				if (m_document != null)
				{
					m_document.TextChanged -= Document_TextChanged;
					m_document.LanguageLoading -= Document_LanguageLoading;
					m_document.LanguageLoaded -= Document_LanguageLoaded;
					WatchMargins(false);
				}
				m_document = value;
				m_displayStarts = null;
				m_document.TextChanged += Document_TextChanged;
				m_document.LanguageLoading += Document_LanguageLoading;
				m_document.LanguageLoaded += Document_LanguageLoaded;
				WatchMargins(true);
				m_view.Selection.Select(0, 0);
				m_firstLine = m_firstColumn = 0;
				UpdateScrollBar();
				Invalidate();
			}
		}

		void Document_LanguageLoading(object sender, SyntaxLanguageEventArgs e)
		{
			if (DocumentSyntaxLanguageLoading != null)
				DocumentSyntaxLanguageLoading(this, e);
		}

		void Document_LanguageLoaded(object sender, SyntaxLanguageEventArgs e)
		{
			if (DocumentSyntaxLanguageLoaded != null)
				DocumentSyntaxLanguageLoaded(this, e);
		}

		// The selection follows the text around a change: offsets after it move with it, offsets
		// inside what was removed go to the end of what was inserted. A hover on the text before
		// it ends.
		void Document_TextChanged(object sender, DocumentModificationEventArgs e)
		{
			m_displayStarts = null;
			HideHoverTip();
			Selection selection = m_view.Selection;
			selection.Select(Follow(selection.StartOffset, e), Follow(selection.EndOffset, e));
			UpdateScrollBar();
			Invalidate();
			if (e.RemovedLength + e.InsertedLength > 0 && DocumentTextChanged != null)
				DocumentTextChanged(this, e);
		}

		static int Follow(int offset, DocumentModificationEventArgs e)
		{
			if (offset <= e.Offset)
				return offset;
			if (offset >= e.Offset + e.RemovedLength)
				return offset - e.RemovedLength + e.InsertedLength;
			return e.Offset + e.InsertedLength;
		}

		internal bool UserEdit { get { return m_userEdit; } }

		// Each bar is shown as the type allows: a forced one always, the other when the text does not fit.
		internal void UpdateScrollBar()
		{
			if (m_document == null)
				return;
			List<int> starts = DisplayStarts();
			int lines = starts.Count, columns = 0;
			for (int i = 0; i < lines; i++)
				columns = Math.Max(columns, Column(starts[i], DisplayEnd(starts, i)));
			m_hScrollShown = ShowScrollBar(ScrollBarType.Horizontal, ScrollBarType.ForcedHorizontal, columns > VisibleColumns);
			m_hScroll.Visible = m_hScrollShown;
			m_firstColumn = Math.Max(0, Math.Min(m_firstColumn, columns - VisibleColumns + 1));
			m_hScroll.Minimum = 0;
			m_hScroll.LargeChange = VisibleColumns;
			m_hScroll.Maximum = Math.Max(0, columns);
			m_hScroll.Value = Math.Min(m_firstColumn, m_hScroll.Maximum);
			m_vScroll.Visible = ShowScrollBar(ScrollBarType.Vertical, ScrollBarType.ForcedVertical, lines > VisibleLines);
			m_firstLine = Math.Max(0, Math.Min(m_firstLine, lines - 1));
			m_vScroll.Minimum = 0;
			m_vScroll.LargeChange = VisibleLines;
			m_vScroll.Maximum = Math.Max(0, lines - 1 + VisibleLines - 1);
			m_vScroll.Value = Math.Min(m_firstLine, m_vScroll.Maximum);
		}

		bool ShowScrollBar(ScrollBarType type, ScrollBarType forced, bool needed)
		{
			return m_scrollBarType == forced || m_scrollBarType == ScrollBarType.ForcedBoth
				|| needed && (m_scrollBarType == type || m_scrollBarType == ScrollBarType.Both);
		}

		// Only a move updates the bars: every change of the text, margins or size has already measured them.
		internal void ScrollTo(int line, int column)
		{
			int firstLine = m_firstLine, firstColumn = m_firstColumn;
			if (line < m_firstLine)
				m_firstLine = line;
			else if (line >= m_firstLine + VisibleLines)
				m_firstLine = line - VisibleLines + 1;
			if (column < m_firstColumn)
				m_firstColumn = column;
			else if (column >= m_firstColumn + VisibleColumns)
				m_firstColumn = column - VisibleColumns + 1;
			if (m_firstLine == firstLine && m_firstColumn == firstColumn)
				return;
			UpdateScrollBar();
			Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			m_charWidth = 0;
			foreach (Font font in m_fonts.Values)
				font.Dispose();
			m_fonts.Clear();
			UpdateScrollBar();
			base.OnFontChanged(e);
		}

		protected override void OnResize(EventArgs e)
		{
			UpdateScrollBar();
			base.OnResize(e);
		}

		Font StyleFont(FontStyle style)
		{
			if (style == FontStyle.Regular)
				return Font;
			Font font;
			if (!m_fonts.TryGetValue(style, out font))
				m_fonts[style] = font = new Font(Font, style);
			return font;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (PaintingSuspended)
				return;
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			int lineHeight = LineHeight, left = TextLeft;
			float charWidth = CharWidth;
			int selectionMin = m_view.Selection.Min, selectionMax = m_view.Selection.Max;
			bool showSelection = selectionMin < selectionMax && (Focused || !HideSelection);
			int numbersLeft = IndicatorMarginVisible ? IndicatorMarginWidth : 0;
			if (LineNumberMarginVisible)
				g.FillRectangle(SystemBrushes.Control, numbersLeft, 0, LineNumberMarginWidth, ClientSize.Height);
			PaintMargins(g);
			Rectangle textArea = new Rectangle(TextAreaLeft, 0, ClientSize.Width - TextAreaLeft, ClientSize.Height);
			string text = m_document.Text;
			List<int> starts = DisplayStarts();
			using (SolidBrush selectionBrush = new SolidBrush(Color.FromArgb(173, 214, 255)))
			{
				// Each display line shows its first document line, and the lines a collapsed node joins to it.
				for (int display = m_firstLine, y = 0; display < starts.Count && y < ClientSize.Height; display++, y += lineHeight)
				{
					int start = starts[display], end = DisplayEnd(starts, display), line = m_document.LineIndexOf(start);
					PaintMargins(g, line, start, end, y);
					if (LineNumberMarginVisible)
						TextRenderer.DrawText(g, (line + 1).ToString(), Font, new Rectangle(numbersLeft, y, LineNumberMarginWidth - 4, lineHeight),
							SystemColors.GrayText, TextFormatFlags.Right | TextFormatFlags.NoPadding);
					g.SetClip(textArea);
					if (showSelection && selectionMin <= end && selectionMax > start)
					{
						float x0 = left + Column(start, Math.Max(start, selectionMin)) * charWidth;
						float x1 = selectionMax > end ? ClientSize.Width : left + Column(start, selectionMax) * charWidth;
						g.FillRectangle(selectionBrush, x0, y, x1 - x0, lineHeight);
					}
					DrawDisplayLine(g, text, start, end, left, y, lineHeight);
					g.ResetClip();
				}
			}
			if (Focused)
			{
				Rectangle caret = m_view.GetCharacterBounds(m_caret.Offset);
				if (caret.Left >= textArea.Left)
					g.DrawLine(Pens.Black, caret.Left, caret.Top, caret.Left, caret.Bottom - 1);
			}
			base.OnPaint(e);
		}

		// Each token part from offset to end is drawn in the token's custom style, else its own.
		void DrawTokens(Graphics g, string text, int lineStart, int offset, int end, int left, int y, int lineHeight)
		{
			TokenCollection tokens = m_document.Tokens;
			for (int index = tokens.IndexOf(offset); offset < end; index++)
			{
				int partEnd = index < tokens.Count ? Math.Min(end, tokens[index].StartOffset + tokens[index].Length) : end;
				HighlightingStyle style = index < tokens.Count ? tokens[index].CustomHighlightingStyle ?? tokens[index].HighlightingStyle : null;
				DrawPart(g, text, lineStart, offset, partEnd, style, left, y, lineHeight);
				offset = partEnd;
			}
		}

		void DrawPart(Graphics g, string text, int lineStart, int start, int end, HighlightingStyle style, int left, int y, int lineHeight)
		{
			if (start >= end)
				return;
			int column = Column(lineStart, start);
			string part = ExpandTabs(text.Substring(start, end - start), column);
			float x = left + column * CharWidth;
			Color fore = style != null && !style.ForeColor.IsEmpty ? style.ForeColor : ForeColor;
			FontStyle fontStyle = FontStyle.Regular;
			if (style != null)
			{
				if (!style.BackColor.IsEmpty)
				{
					using (SolidBrush back = new SolidBrush(style.BackColor))
						g.FillRectangle(back, x, y, part.Length * CharWidth, lineHeight);
				}
				fontStyle = (style.Bold ? FontStyle.Bold : 0) | (style.Italic ? FontStyle.Italic : 0) | (style.Underline ? FontStyle.Underline : 0);
			}
			using (SolidBrush brush = new SolidBrush(fore))
				g.DrawString(part, StyleFont(fontStyle), brush, x, y + (lineHeight - Font.Height) / 2, StringFormat.GenericTypographic);
		}

		string ExpandTabs(string part, int column)
		{
			if (part.IndexOf('\t') < 0)
				return part;
			System.Text.StringBuilder expanded = new System.Text.StringBuilder();
			foreach (char c in part)
			{
				int next = m_document.NextColumn(column, c);
				expanded.Append(c == '\t' ? new string(' ', next - column) : c.ToString());
				column = next;
			}
			return expanded.ToString();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Return:
				case Keys.Tab:
				case Keys.Escape:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Raises KeyDown first; a handled key goes no further. Otherwise the key's command is
		/// offered to KeyTyping and then run. Characters come through OnKeyPress.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			m_keyData = e.KeyData;
			m_pressHandled = e.Handled;
			if (e.Handled)
			{
				e.SuppressKeyPress = true;
				return;
			}
			EditCommand command = InterceptKey(e.KeyData) ? null : CommandFor(e.KeyData);
			if (command == null)
				return;
			e.Handled = true;
			e.SuppressKeyPress = true;
			RunTyped(e.KeyData, command);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.Handled || m_pressHandled || e.KeyChar < ' ')
				return;
			char c = e.KeyChar;
			e.Handled = true;
			RunTyped(m_keyData, new KeyCommand(context => context.View.InsertText(c.ToString())));
			AfterTyped(c);
		}

		void RunTyped(Keys keyData, EditCommand command)
		{
			KeyTypingEventArgs args = new KeyTypingEventArgs(keyData, command);
			if (KeyTyping != null)
				KeyTyping(this, args);
			if (args.Command == null)
				return;
			m_userEdit = true;
			try
			{
				args.Command.Execute(new EditCommandContext(this));
			}
			finally
			{
				m_userEdit = false;
			}
			m_view.ScrollToCaret();
			AfterCommand();
		}

		EditCommand CommandFor(Keys keyData)
		{
			bool shift = (keyData & Keys.Shift) != 0, control = (keyData & Keys.Control) != 0;
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Return:
					return new InsertLineBreakCommand();
				case Keys.Tab:
					if (!AcceptsTab || control)
						return null;
					string tab = ConvertTabsToSpaces ? new string(' ', Math.Max(1, m_document.SpacesInTab)) : "\t";
					return new KeyCommand(context => context.View.InsertText(tab));
				case Keys.Back:
					return new KeyCommand(context => context.View.DeleteBack());
				case Keys.Delete:
					return new KeyCommand(context => context.View.DeleteForward());
				// Control is ignored for Left and Right in this stub, so Ctrl+Left and Ctrl+Right
				// move one character rather than one word as in the library.
				case Keys.Left:
					return MoveCaret(shift, () => OutsideFolds(m_caret.Offset - 1, false));
				case Keys.Right:
					return MoveCaret(shift, () => OutsideFolds(m_caret.Offset + 1, true));
				case Keys.Up:
					return MoveCaret(shift, () => LineMove(-1));
				case Keys.Down:
					return MoveCaret(shift, () => LineMove(1));
				case Keys.PageUp:
					return MoveCaret(shift, () => LineMove(-VisibleLines));
				case Keys.PageDown:
					return MoveCaret(shift, () => LineMove(VisibleLines));
				case Keys.Home:
					return MoveCaret(shift, () => control ? 0 : DisplayStartOf(m_caret.Offset));
				case Keys.End:
					return MoveCaret(shift, () => control ? m_document.Length : DisplayEndOf(m_caret.Offset));
				case Keys.A:
					return control ? new KeyCommand(context => context.View.Selection.SelectAll()) : null;
				case Keys.C:
					return control ? new KeyCommand(context => context.View.CopyToClipboard()) : null;
				case Keys.X:
					return control ? new KeyCommand(context => context.View.CutToClipboard()) : null;
				case Keys.V:
					return control ? new KeyCommand(context => context.View.PasteFromClipboard()) : null;
				// Only undo is bound in this stub. Ctrl+Y, which redoes in the library, gets no
				// command here.
				case Keys.Z:
					return control ? new KeyCommand(context => context.Document.UndoRedo.Undo()) : null;
			}
			return null;
		}

		EditCommand MoveCaret(bool extend, Func<int> target)
		{
			return new KeyCommand(context =>
			{
				int offset = Math.Max(0, Math.Min(target(), m_document.Length));
				context.View.Selection.Select(extend ? context.View.Selection.StartOffset : offset, offset);
			});
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (MouseDownHandled(e) || MarginMouseDown(e) || e.Button != MouseButtons.Left)
				return;
			int offset = m_document.PositionToOffset(m_view.PositionFromLocation(e.Location, LocationToOffsetAlgorithm.Default));
			m_view.Selection.Select((ModifierKeys & Keys.Shift) != 0 ? m_view.Selection.StartOffset : offset, offset);
			m_dragging = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			TrackHover(e.Location);
			if (m_dragging)
			{
				int offset = m_document.PositionToOffset(m_view.PositionFromLocation(e.Location, LocationToOffsetAlgorithm.Default));
				m_view.Selection.Select(m_view.Selection.StartOffset, offset);
				m_view.ScrollToCaret();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			m_dragging = false;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			m_firstLine = Math.Max(0, Math.Min(m_firstLine - Math.Sign(e.Delta) * 3, m_document.Lines.Count - 1));
			UpdateScrollBar();
			Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			ClosePopups();
			Invalidate();
		}
	}
}
