// Stands in for the SyntaxEditor library's document: the text with its lines, positions, undo and
// files; after each change it lexes the text again, builds the outlining nodes and runs the
// language's semantic parser, all before the change returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>A line and a display column (tabs expanded), both zero-based.</summary>
	public class Position
	{
		int m_line, m_character;

		public Position(int line, int character)
		{
			m_line = line;
			m_character = character;
		}

		public int Line { get { return m_line; } }
		public int Character { get { return m_character; } }
	}

	public class TextRange
	{
		int m_min, m_max;

		public TextRange(int min, int max)
		{
			m_min = min;
			m_max = max;
		}

		public int Min { get { return m_min; } }
		public int Max { get { return m_max; } }
	}

	[Flags]
	public enum DocumentModificationFlags
	{
		None = 0,
		NewDocumentText = 1
	}

	public enum LineEndStyle
	{
		System
	}

	/// <summary>What the parser is told about a change: the whole text is lexed again each time.</summary>
	public class DocumentModification
	{
		DocumentModificationFlags m_flags;
		TextRange m_range;

		internal DocumentModification(DocumentModificationFlags flags, TextRange range)
		{
			m_flags = flags;
			m_range = range;
		}

		public TextRange LexicalParseOffsetRange { get { return m_range; } }

		public bool HasFlag(DocumentModificationFlags flag)
		{
			return (m_flags & flag) == flag;
		}
	}

	public class Document
	{
		static readonly LexicalState s_plainState = new LexicalState("PlainState");

		string m_text = "";
		List<int> m_lineStarts = new List<int>();
		SyntaxLanguage m_language;
		TokenCollection m_tokens;
		UndoRedoManager m_undoRedo;
		OutliningManager m_outlining;
		DocumentIndicatorCollection m_indicators;

		public Document()
		{
			m_lineStarts.Add(0);
			m_undoRedo = new UndoRedoManager(this);
			m_outlining = new OutliningManager(this);
			m_indicators = new DocumentIndicatorCollection();
			m_tokens = new TokenCollection(this, new List<Token>(), new Token(0, "", null, false, 0, 0, s_plainState, 0));
			SpacesInTab = 4;
			Multiline = true;
		}

		// The editor showing this document turns these into its own events.
		internal event SyntaxLanguageEventHandler LanguageLoading;
		internal event SyntaxLanguageEventHandler LanguageLoaded;
		internal event DocumentModificationEventHandler TextChanged;

		public object Tag { get; set; }
		public bool ReadOnly { get; set; }
		public bool Multiline { get; set; }
		public int SpacesInTab { get; set; }
		public UndoRedoManager UndoRedo { get { return m_undoRedo; } }
		public OutliningManager Outlining { get { return m_outlining; } }
		public DocumentIndicatorCollection Indicators { get { return m_indicators; } }
		public TokenCollection Tokens { get { return m_tokens; } }
		public DocumentLineCollection Lines { get { return new DocumentLineCollection(this); } }
		public int Length { get { return m_text.Length; } }

		/// <summary>Setting the text is a new document text for the parser.</summary>
		public string Text
		{
			get { return m_text; }
			set { Replace(0, m_text.Length, value, true); }
		}

		/// <summary>Setting it, even to the same language, lexes and parses the text again.</summary>
		public SyntaxLanguage Language
		{
			get { return m_language; }
			set
			{
				m_language = value;
				if (LanguageLoading != null)
					LanguageLoading(this, new SyntaxLanguageEventArgs(value));
				Parse(new DocumentModification(DocumentModificationFlags.None, new TextRange(0, m_text.Length)));
				if (LanguageLoaded != null)
					LanguageLoaded(this, new SyntaxLanguageEventArgs(value));
				if (TextChanged != null)
					TextChanged(this, new DocumentModificationEventArgs(0, 0, 0));
			}
		}

		/// <summary>
		/// Replaces length characters at offset; line ends become "\n". Returns the length of the
		/// text inserted.
		/// </summary>
		internal int Replace(int offset, int length, string text, bool newDocumentText)
		{
			text = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
			string removed = m_text.Substring(offset, length);
			m_undoRedo.Record(offset, removed, text);
			// The collapsed nodes and the indicators follow the change.
			m_outlining.Follow(offset, removed.Length, text.Length);
			m_indicators.Follow(LineIndexOf(offset), removed.Split('\n').Length - 1, text.Split('\n').Length - 1);
			m_text = m_text.Substring(0, offset) + text + m_text.Substring(offset + length);
			m_lineStarts.Clear();
			m_lineStarts.Add(0);
			for (int i = 0; i < m_text.Length; i++)
			{
				if (m_text[i] == '\n')
					m_lineStarts.Add(i + 1);
			}
			Parse(new DocumentModification(newDocumentText ? DocumentModificationFlags.NewDocumentText : DocumentModificationFlags.None,
				new TextRange(0, m_text.Length)));
			if (TextChanged != null)
				TextChanged(this, new DocumentModificationEventArgs(offset, removed.Length, text.Length));
			return text.Length;
		}

		// Lexes the whole text, builds the outlining nodes, then runs the parser's PreParse and PostParse.
		void Parse(DocumentModification modification)
		{
			LexicalState endState = s_plainState;
			int endDepth = 0;
			List<Token> tokens = m_language != null ? m_language.Lex(m_text, ref endState, ref endDepth) : new List<Token>();
			m_tokens = new TokenCollection(this, tokens, new Token(0, "", null, false, m_text.Length, 0, endState, endDepth));

			SemanticDefaultParser parser = m_language != null ? m_language.SemanticParser as SemanticDefaultParser : null;
			m_outlining.Build(parser);
			if (parser != null)
			{
				parser.PreParse(this, modification);
				parser.PostParse(this, modification);
			}
		}

		internal int LineStart(int line)
		{
			return m_lineStarts[line];
		}

		internal int LineCount
		{
			get { return m_lineStarts.Count; }
		}

		internal int LineIndexOf(int offset)
		{
			int index = m_lineStarts.BinarySearch(offset);
			return index >= 0 ? index : ~index - 1;
		}

		internal int LineEnd(int line)
		{
			return line + 1 < m_lineStarts.Count ? m_lineStarts[line + 1] - 1 : m_text.Length;
		}

		internal int NextColumn(int column, char c)
		{
			return c == '\t' ? (column / Math.Max(1, SpacesInTab) + 1) * Math.Max(1, SpacesInTab) : column + 1;
		}

		public Position OffsetToPosition(int offset)
		{
			offset = Math.Max(0, Math.Min(offset, m_text.Length));
			int line = LineIndexOf(offset);
			int column = 0;
			for (int i = m_lineStarts[line]; i < offset; i++)
				column = NextColumn(column, m_text[i]);
			return new Position(line, column);
		}

		/// <summary>A column inside a tab, or past the line end, gives the offset before it.</summary>
		public int PositionToOffset(Position position)
		{
			int line = Math.Max(0, Math.Min(position.Line, m_lineStarts.Count - 1));
			int offset = m_lineStarts[line];
			int end = LineEnd(line);
			int column = 0;
			while (offset < end)
			{
				int next = NextColumn(column, m_text[offset]);
				if (next > position.Character)
					break;
				column = next;
				offset++;
			}
			return offset;
		}

		public string GetSubstring(int offset, int length)
		{
			return m_text.Substring(offset, length);
		}

		/// <summary>The letters, digits and underscores around offset; another character is a word alone.</summary>
		public TextRange GetWordRange(int offset)
		{
			if (offset >= m_text.Length || !IsWordChar(m_text[offset]))
				return new TextRange(offset, Math.Min(offset + 1, m_text.Length));
			int min = offset, max = offset;
			while (min > 0 && IsWordChar(m_text[min - 1]))
				min--;
			while (max < m_text.Length && IsWordChar(m_text[max]))
				max++;
			return new TextRange(min, max);
		}

		internal static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		public string GetTokenText(Token token)
		{
			return m_text.Substring(token.StartOffset, token.Length);
		}

		public TokenStream GetTokenStream(int tokenIndex)
		{
			return new TokenStream(m_tokens, tokenIndex);
		}

		/// <summary>A token of an earlier lexing is found again by its offset.</summary>
		public TokenStream GetTokenStream(Token token)
		{
			int index = m_tokens.IndexOf(token.StartOffset);
			return new TokenStream(m_tokens, index);
		}

		/// <summary>The encoding comes from the byte-order mark; without one the system's is used.</summary>
		public void LoadFile(string path)
		{
			LoadFile(path, Encoding.Default);
		}

		/// <summary>A byte-order mark still wins; the encoding's exceptions pass unchanged.</summary>
		public void LoadFile(string path, Encoding encoding)
		{
			string text;
			using (StreamReader reader = new StreamReader(path, encoding, true))
				text = reader.ReadToEnd();
			Text = text;
			m_undoRedo.Clear();
		}

		/// <summary>The text is encoded before the file is opened, so a text the encoding can't hold leaves the file as it was.</summary>
		public void SaveFile(string path, Encoding encoding, LineEndStyle lineEndStyle)
		{
			byte[] preamble = encoding.GetPreamble(), bytes = encoding.GetBytes(m_text.Replace("\n", Environment.NewLine));
			using (FileStream file = File.Create(path))
			{
				file.Write(preamble, 0, preamble.Length);
				file.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>The first line from startLine on that holds an indicator of that name, else -1.</summary>
		public int FindNextLineIndicator(int startLine, string name)
		{
			return m_indicators.FindNext(startLine, name);
		}
	}

	public class DocumentLine
	{
		Document m_document;
		int m_index;

		internal DocumentLine(Document document, int index)
		{
			m_document = document;
			m_index = index;
		}

		public int StartOffset { get { return m_document.LineStart(m_index); } }

		/// <summary>The offset of the line end, before its line break.</summary>
		public int EndOffset { get { return m_document.LineEnd(m_index); } }

		public int Length { get { return EndOffset - StartOffset; } }

		public string Text
		{
			get { return m_document.GetSubstring(StartOffset, Length); }
			set { m_document.Replace(StartOffset, Length, value, false); }
		}

		public LineIndicatorCollection Indicators { get { return m_document.Indicators.AtLine(m_index); } }
	}

	public class DocumentLineCollection
	{
		Document m_document;

		internal DocumentLineCollection(Document document)
		{
			m_document = document;
		}

		public int Count { get { return m_document.LineCount; } }

		public DocumentLine this[int index]
		{
			get
			{
				if (index < 0 || index >= m_document.LineCount)
					throw new ArgumentOutOfRangeException("index");
				return new DocumentLine(m_document, index);
			}
		}

		/// <summary>The index of the line that holds the offset.</summary>
		public int IndexOf(int offset)
		{
			return m_document.LineIndexOf(Math.Max(0, Math.Min(offset, m_document.Length)));
		}
	}

	/// <summary>Each change is one step; Undo takes the last one back.</summary>
	public class UndoRedoManager
	{
		class Step
		{
			public int Offset;
			public string Removed, Inserted;
		}

		Document m_document;
		List<Step> m_steps = new List<Step>();
		bool m_undoing;

		internal UndoRedoManager(Document document)
		{
			m_document = document;
		}

		internal void Record(int offset, string removed, string inserted)
		{
			if (!m_undoing)
				m_steps.Add(new Step { Offset = offset, Removed = removed, Inserted = inserted });
		}

		public void Undo()
		{
			if (m_steps.Count == 0)
				return;
			Step step = m_steps[m_steps.Count - 1];
			m_steps.RemoveAt(m_steps.Count - 1);
			m_undoing = true;
			try
			{
				m_document.Replace(step.Offset, step.Inserted.Length, step.Removed, false);
			}
			finally
			{
				m_undoing = false;
			}
		}

		public void Clear()
		{
			m_steps.Clear();
		}
	}
}
