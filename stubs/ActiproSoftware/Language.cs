// Stands in for the SyntaxEditor library's dynamic languages: the loader of the 4.0 XML language
// definition (as much of it as the shipped definitions use), the highlighting styles, the
// lexical states and the lexer that turns a text into tokens.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor
{
	public class HighlightingStyle
	{
		public HighlightingStyle(string key, string name, Color foreColor, Color backColor, bool bold, bool italic, bool underline)
		{
			Key = key;
			Name = name;
			ForeColor = foreColor;
			BackColor = backColor;
			Bold = bold;
			Italic = italic;
			Underline = underline;
		}

		public string Key { get; private set; }
		public string Name { get; set; }
		public Color ForeColor { get; set; }
		public Color BackColor { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }

		public HighlightingStyle Clone()
		{
			return (HighlightingStyle)MemberwiseClone();
		}
	}

	/// <summary>Keeps the definition's order; adding a style under a known key replaces it in place.</summary>
	public class HighlightingStyleCollection
	{
		List<HighlightingStyle> m_styles = new List<HighlightingStyle>();

		public int Count { get { return m_styles.Count; } }
		public HighlightingStyle this[int index] { get { return m_styles[index]; } }

		public HighlightingStyle this[string key]
		{
			get { return m_styles.Find(style => style.Key == key); }
		}

		public void Add(HighlightingStyle style)
		{
			int index = m_styles.FindIndex(known => known.Key == style.Key);
			if (index >= 0)
				m_styles[index] = style;
			else
				m_styles.Add(style);
		}
	}

	/// <summary>Literal patterns or one regular expression giving a token id, key and style.</summary>
	internal class PatternGroup
	{
		public int TokenID;
		public string TokenKey, StyleKey;
		public bool IsWhitespace;
		public List<string> Patterns = new List<string>();
		public Regex Pattern, LookAhead;
		public bool IgnoreCase;

		/// <summary>The length of the longest match at pos, or -1.</summary>
		public int Match(string text, int pos)
		{
			if (Pattern != null)
			{
				Match match = Pattern.Match(text, pos);
				return match.Success ? match.Length : -1;
			}
			int best = -1;
			foreach (string pattern in Patterns)
			{
				if (pattern.Length > best && pos + pattern.Length <= text.Length
					&& string.Compare(text, pos, pattern, 0, pattern.Length, IgnoreCase, CultureInfo.InvariantCulture) == 0
					&& (LookAhead == null || LookAhead.IsMatch(text, pos + pattern.Length)))
					best = pattern.Length;
			}
			return best;
		}
	}

	/// <summary>Enters its state on the start pattern and leaves it on the end pattern.</summary>
	internal class Scope
	{
		public PatternGroup Start, End;
	}

	public class LexicalState
	{
		internal List<PatternGroup> PatternGroups = new List<PatternGroup>();
		internal List<LexicalState> ChildStates = new List<LexicalState>();
		internal List<Scope> Scopes = new List<Scope>();
		internal int DefaultTokenID;
		internal string DefaultTokenKey = "";

		public LexicalState(string key)
		{
			Key = key;
		}

		public string Key { get; private set; }
		public int ID { get; internal set; }
		public HighlightingStyle DefaultHighlightingStyle { get; set; }
	}

	public class LexicalStateCollection
	{
		List<LexicalState> m_states = new List<LexicalState>();

		public int Count { get { return m_states.Count; } }
		public LexicalState this[int index] { get { return m_states[index]; } }
		public LexicalState this[string key] { get { return m_states.Find(state => state.Key == key); } }

		public void Add(LexicalState state)
		{
			m_states.Add(state);
		}
	}

	/// <summary>A character that, typed in one of its states, raises the editor's Trigger event.</summary>
	public class Trigger
	{
		internal List<string> StateKeys = new List<string>();

		internal Trigger(string key, string character)
		{
			Key = key;
			Character = character;
		}

		public string Key { get; private set; }
		public string Character { get; private set; }
	}

	public class SyntaxLanguage
	{
		HighlightingStyleCollection m_styles = new HighlightingStyleCollection();
		LexicalStateCollection m_states = new LexicalStateCollection();
		internal List<Trigger> Triggers = new List<Trigger>();

		/// <summary>A new language already holds a "DefaultStyle".</summary>
		public SyntaxLanguage(string key, bool secure)
		{
			Key = key;
			m_styles.Add(new HighlightingStyle("DefaultStyle", "Default Text", Color.Empty, Color.Empty, false, false, false));
		}

		public string Key { get; private set; }
		public object Tag { get; set; }
		public bool IsUpdating { get; set; }
		public HighlightingStyleCollection HighlightingStyles { get { return m_styles; } }
		public LexicalStateCollection LexicalStates { get { return m_states; } }
		public LexicalState DefaultLexicalState { get; set; }
		public SemanticParser SemanticParser { get; set; }

		/// <summary>
		/// Reads a definition: the language key, the styles in order, the states with their ids,
		/// default tokens, scopes, pattern groups and child states, and the triggers. The first
		/// state is the default one.
		/// </summary>
		public static SyntaxLanguage LoadFromXml(Stream stream, int encryptionKey)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(stream);
			XmlElement root = xml.DocumentElement;
			SyntaxLanguage language = new SyntaxLanguage(root.GetAttribute("Key"), false);

			foreach (XmlElement style in Children(root, "Styles", "Style"))
			{
				language.m_styles.Add(new HighlightingStyle(style.GetAttribute("Key"), style.GetAttribute("Name"),
					ToColor(style.GetAttribute("ForeColor")), ToColor(style.GetAttribute("BackColor")),
					style.GetAttribute("Bold") == "True", style.GetAttribute("Italic") == "True", style.GetAttribute("Underline") == "True"));
			}

			List<XmlElement> states = Children(root, "States", "State");
			foreach (XmlElement element in states)
			{
				LexicalState state = new LexicalState(element.GetAttribute("Key"));
				state.ID = ToInt(element.GetAttribute("ID"));
				state.DefaultTokenID = ToInt(element.GetAttribute("DefaultTokenID"));
				state.DefaultTokenKey = element.GetAttribute("DefaultTokenKey");
				state.DefaultHighlightingStyle = language.m_styles[element.GetAttribute("Style")];
				foreach (XmlElement scope in Children(element, "Scopes", "Scope"))
				{
					Scope read = new Scope();
					foreach (XmlElement group in scope.ChildNodes.OfType<XmlElement>())
					{
						if (group.GetAttribute("Type") == "StartScope")
							read.Start = ReadGroup(group);
						else
							read.End = ReadGroup(group);
					}
					state.Scopes.Add(read);
				}
				foreach (XmlElement group in Children(element, "PatternGroups", null))
					state.PatternGroups.Add(ReadGroup(group));
				language.m_states.Add(state);
			}
			for (int i = 0; i < states.Count; i++)
			{
				foreach (XmlElement child in Children(states[i], "ChildStates", "ChildState"))
					language.m_states[i].ChildStates.Add(language.m_states[child.GetAttribute("Key")]);
			}
			if (language.m_states.Count > 0)
				language.DefaultLexicalState = language.m_states[0];

			foreach (XmlElement element in Children(root, "Triggers", "Trigger"))
			{
				Trigger trigger = new Trigger(element.GetAttribute("Key"), element.GetAttribute("Character"));
				foreach (XmlElement state in Children(element, "States", "State"))
					trigger.StateKeys.Add(state.GetAttribute("Key"));
				language.Triggers.Add(trigger);
			}
			return language;
		}

		static List<XmlElement> Children(XmlElement parent, string listName, string itemName)
		{
			List<XmlElement> items = new List<XmlElement>();
			foreach (XmlElement list in parent.ChildNodes.OfType<XmlElement>())
			{
				if (list.LocalName != listName)
					continue;
				foreach (XmlElement item in list.ChildNodes.OfType<XmlElement>())
				{
					if (itemName == null || item.LocalName == itemName)
						items.Add(item);
				}
			}
			return items;
		}

		// An ExplicitPatternGroup lists its patterns in PatternValue or, separated by white space,
		// in ExplicitPatterns; a RegexPatternGroup has one regular expression in PatternValue.
		static PatternGroup ReadGroup(XmlElement element)
		{
			PatternGroup group = new PatternGroup();
			group.TokenID = ToInt(element.GetAttribute("TokenID"));
			group.TokenKey = element.GetAttribute("TokenKey");
			group.StyleKey = element.GetAttribute("Style");
			group.IsWhitespace = element.GetAttribute("IsWhitespace") == "True";
			group.IgnoreCase = element.GetAttribute("CaseSensitivity") == "Insensitive" || element.GetAttribute("CaseSensitivity") == "AutoCorrect";
			RegexOptions options = RegexOptions.CultureInvariant | (group.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
			string value = element.GetAttribute("PatternValue");
			if (element.LocalName == "RegexPatternGroup")
				group.Pattern = new Regex(@"\G(?:" + value + ")", options);
			else
			{
				if (value.Length > 0)
					group.Patterns.Add(value);
				foreach (XmlElement patterns in element.ChildNodes.OfType<XmlElement>())
					group.Patterns.AddRange(patterns.InnerText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			}
			if (element.HasAttribute("LookAhead"))
				group.LookAhead = new Regex(@"\G(?:" + element.GetAttribute("LookAhead") + ")", options);
			return group;
		}

		static Color ToColor(string text)
		{
			if (text.Length == 0 || text == "Default")
				return Color.Empty;
			return text[0] == '#' ? ColorTranslator.FromHtml(text) : Color.FromName(text);
		}

		static int ToInt(string text)
		{
			return text.Length == 0 ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
		}

		// Styles are looked up by key when lexing, so a style replaced by Add shows at once.
		HighlightingStyle Style(string key, HighlightingStyle fallback)
		{
			HighlightingStyle style = key != null ? m_styles[key] : null;
			if (style == null && fallback != null)
				style = m_styles[fallback.Key] ?? fallback;
			return style;
		}

		/// <summary>
		/// Lexes the text. At each place the end of the scope that entered the current state is
		/// tried first (an empty match leaves the state without a token); else the longest match
		/// among the child states' scope starts and the state's pattern groups wins, earlier ones
		/// on a tie; characters nothing matches form the state's default token. Scope start and
		/// end tokens belong to the outer state; the start keeps the outer nesting depth, the
		/// tokens inside and the end token are one deeper.
		/// </summary>
		internal List<Token> Lex(string text, ref LexicalState endState, ref int endDepth)
		{
			List<Token> tokens = new List<Token>();
			LexicalState state = DefaultLexicalState;
			if (state == null)
				return tokens;
			Stack<KeyValuePair<LexicalState, Scope>> scopes = new Stack<KeyValuePair<LexicalState, Scope>>();
			int pos = 0, run = -1;
			while (pos <= text.Length)
			{
				if (scopes.Count > 0 && pos < text.Length)
				{
					Scope scope = scopes.Peek().Value;
					int length = scope.End.Match(text, pos);
					if (length >= 0)
					{
						AddRun(tokens, state, ref run, pos, scopes.Count);
						LexicalState outer = scopes.Pop().Key;
						if (length > 0)
							tokens.Add(NewToken(scope.End, pos, length, outer, scopes.Count + 1));
						state = outer;
						pos += length;
						continue;
					}
				}
				if (pos == text.Length)
					break;
				int best = 0;
				PatternGroup bestGroup = null;
				Scope bestScope = null;
				LexicalState bestChild = null;
				foreach (LexicalState child in state.ChildStates)
				{
					foreach (Scope scope in child.Scopes)
					{
						int length = scope.Start.Match(text, pos);
						if (length > best)
						{
							best = length;
							bestGroup = scope.Start;
							bestScope = scope;
							bestChild = child;
						}
					}
				}
				foreach (PatternGroup group in state.PatternGroups)
				{
					int length = group.Match(text, pos);
					if (length > best)
					{
						best = length;
						bestGroup = group;
						bestScope = null;
					}
				}
				if (bestGroup == null)
				{
					if (run < 0)
						run = pos;
					pos++;
					continue;
				}
				AddRun(tokens, state, ref run, pos, scopes.Count);
				tokens.Add(NewToken(bestGroup, pos, best, state, scopes.Count));
				if (bestScope != null)
				{
					scopes.Push(new KeyValuePair<LexicalState, Scope>(state, bestScope));
					state = bestChild;
				}
				pos += best;
			}
			AddRun(tokens, state, ref run, text.Length, scopes.Count);
			endState = state;
			endDepth = scopes.Count;
			return tokens;
		}

		Token NewToken(PatternGroup group, int start, int length, LexicalState state, int depth)
		{
			return new Token(group.TokenID, group.TokenKey, Style(group.StyleKey, state.DefaultHighlightingStyle),
				group.IsWhitespace, start, length, state, depth);
		}

		void AddRun(List<Token> tokens, LexicalState state, ref int run, int end, int depth)
		{
			if (run < 0)
				return;
			tokens.Add(new Token(state.DefaultTokenID, state.DefaultTokenKey, Style(null, state.DefaultHighlightingStyle),
				false, run, end - run, state, depth));
			run = -1;
		}
	}

	public class Token
	{
		internal Token(int id, string key, HighlightingStyle style, bool isWhitespace, int start, int length, LexicalState state, int depth)
		{
			ID = id;
			Key = key;
			HighlightingStyle = style;
			IsWhitespace = isWhitespace;
			StartOffset = start;
			Length = length;
			LexicalState = state;
			NestingDepth = depth;
		}

		public int ID { get; private set; }
		public string Key { get; private set; }
		public int StartOffset { get; private set; }
		public int Length { get; private set; }

		/// <summary>The offset of the token's last character; the empty token after the last one ends where it starts.</summary>
		public int EndOffset { get { return StartOffset + Math.Max(Length, 1) - 1; } }

		public bool IsWhitespace { get; private set; }
		public LexicalState LexicalState { get; private set; }
		public int NestingDepth { get; private set; }

		/// <summary>The style of the lexer; CustomHighlightingStyle overrides it when set.</summary>
		public HighlightingStyle HighlightingStyle { get; private set; }

		public HighlightingStyle CustomHighlightingStyle { get; set; }
		public object SemanticParseData { get; set; }
	}

	public class TokenCollection
	{
		Document m_document;
		List<Token> m_tokens;
		Token m_end;

		internal TokenCollection(Document document, List<Token> tokens, Token end)
		{
			m_document = document;
			m_tokens = tokens;
			m_end = end;
		}

		public Document Document { get { return m_document; } }
		public int Count { get { return m_tokens.Count; } }
		public Token this[int index] { get { return m_tokens[index]; } }

		/// <summary>The empty token after the last one, in the state and depth the text ends in.</summary>
		internal Token End { get { return m_end; } }

		/// <summary>The index of the token holding offset; Count at or past the text's end.</summary>
		public int IndexOf(int offset)
		{
			int low = 0, high = m_tokens.Count - 1;
			while (low <= high)
			{
				int middle = (low + high) / 2;
				if (m_tokens[middle].EndOffset < offset)
					low = middle + 1;
				else if (m_tokens[middle].StartOffset > offset)
					high = middle - 1;
				else
					return middle;
			}
			return low;
		}
	}

	/// <summary>
	/// Position is the index of the token Peek returns; past the last token Peek returns an empty
	/// end token, never null.
	/// </summary>
	public class TokenStream
	{
		TokenCollection m_tokens;
		int m_position;

		internal TokenStream(TokenCollection tokens, int position)
		{
			m_tokens = tokens;
			Position = position;
		}

		public Document Document { get { return m_tokens.Document; } }
		public bool IsPastEnd { get { return m_position >= m_tokens.Count; } }

		public int Position
		{
			get { return m_position; }
			set { m_position = Math.Max(0, Math.Min(value, m_tokens.Count)); }
		}

		public Token Peek()
		{
			return IsPastEnd ? m_tokens.End : m_tokens[m_position];
		}

		public Token Read()
		{
			Token token = Peek();
			Position = m_position + 1;
			return token;
		}

		public Token PeekReverse()
		{
			return m_position > 0 ? m_tokens[m_position - 1] : null;
		}

		/// <summary>Steps back one token and returns it; null at the start.</summary>
		public Token ReadReverse()
		{
			if (m_position == 0)
				return null;
			m_position--;
			return m_tokens[m_position];
		}

		/// <summary>Moves to the next (or previous) token with that key, past the current one.</summary>
		public bool Find(string key, bool forward)
		{
			while (forward ? m_position < m_tokens.Count : m_position > 0)
			{
				m_position += forward ? 1 : -1;
				if (m_position < m_tokens.Count && m_tokens[m_position].Key == key)
					return true;
			}
			return false;
		}
	}
}
