/*
 * Defines three language definitions for the editor and the parser the BRAVOZA language uses. The
 * comment and BRAVOZA definitions parse their SyntaxLanguage from an XML string given at
 * construction, while the None definition builds a plain language in code. Defaults must run
 * first, because appendTo, updateFrom and Parser all read state that Defaults creates. updateFrom
 * copies edited colors and font flags from a category collection back into the syntax styles. The
 * parser marks outlining regions from start and end tokens and labels collapsed nodes. After each
 * parse it clears and re-detects identifier highlighting through the TokenColorizerHelper kept in
 * the document's Tag.
 */
using System;
using ActiproSoftware.SyntaxEditor;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using ActiproSoftware.ComponentModel;
using System.Runtime.Remoting;
using System.IO;

namespace ProgrammingSupport
{
	// -------------------------------------------------
	//	DefinedLanguageComment overrides BRAVOZA with comment style 
	// -------------------------------------------------
	[ComVisible(false)]
	
	internal class DefinedLanguageComment : DefinedLanguage
	{
		/// <summary>
		/// XML language definition text, kept as given until Defaults parses it.
		/// </summary>
		string m_strLanguageDef;

		public DefinedLanguageComment(string strLanguageDef) : base(Languages.LANG_COMMENT)
		{
			m_strLanguageDef = strLanguageDef;
		}

		// -------------------------------
		// Initialize itself with the defaults
		public override void Defaults()
		{
			// Encoding.ASCII turns every non-ASCII character of the definition into '?' before
			// LoadFromXml reads it.
			MemoryStream ms = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(m_strLanguageDef));    
			m_syntax = SyntaxLanguage.LoadFromXml(ms, 0);
			// Tag points back to this definition, so a holder of the SyntaxLanguage can reach the
			// DefinedLanguage that built it.
			m_syntax.Tag = this;			
		}

		// -------------------------------
		// Append to a LanguageHighlightingCategoryCollection
		public override bool appendTo(LanguageHighlightingCategoryCollection collection)
		{
			// Adds no category of its own. Its two styles are set from the BRAVOZA entries that
			// updateFrom looks for.
			return true;
		}

		// -------------------------------
		public override bool updateFrom(LanguageHighlightingCategoryCollection collection)
		{
			// IsUpdating is set before the style replacements and cleared after both loops, so the
			// changes are applied as one batch.
			m_syntax.IsUpdating = true;
			for (int i = 0; i < collection.Count; ++i)
			{
				LanguageHighlightingCategory cat = collection[i];
				for (int j = 0; j < cat.Count; ++j)
				{
					LanguageHighlightingStyle src = cat[j];
					// Matching is by exact, case-sensitive key compare. Styles of any other
					// language or key in the collection are ignored.
					if (src.languageKey == "BRAVOZA" && src.key == "CommentStyle")
					{
						// Cloning the loaded style keeps its key and every property not copied
						// below. This relies on the loaded definition having a style with this
						// key.
						HighlightingStyle dst = m_syntax.HighlightingStyles["CommentStyle"].Clone();

						dst.ForeColor = src.foreColor;
						dst.BackColor = src.backColor;
						dst.Bold = src.bold;
						dst.Italic = src.italic;
						dst.Underline = src.underline;

						m_syntax.HighlightingStyles.Add(dst);
					}
					else if (src.languageKey == "BRAVOZA" && src.key == "CommentURLStyle")
					{
						HighlightingStyle dst = m_syntax.HighlightingStyles["CommentURLStyle"].Clone();

						dst.ForeColor = src.foreColor;
						dst.BackColor = src.backColor;
						dst.Bold = src.bold;
						dst.Italic = src.italic;
						dst.Underline = src.underline;

						m_syntax.HighlightingStyles.Add(dst);
					}
				}
			}

			m_syntax.IsUpdating = false;
			return false;
		}
	}

	// -------------------------------------------------
	//	DefaultLanguageNone overrides 
	// -------------------------------------------------
	[ComVisible(false)]
	public class DefinedLanguageNone : DefinedLanguage
	{
		public DefinedLanguageNone() : base(Languages.LANG_NONE)
		{
		}

		// -------------------------------
		// Initialize itself with the defaults
		public override void Defaults()
		{
			// Builds the language in code rather than from XML. It has one lexical state with no
			// patterns, so all text gets the language's own DefaultStyle.
			m_syntax = new SyntaxLanguage("Plain", false);
			HighlightingStyle defaultStyle = m_syntax.HighlightingStyles["DefaultStyle"];
			
			LexicalState newState = new LexicalState("DefaultState");
			// -- Set the highlighting style to the lexical state
			newState.DefaultHighlightingStyle = defaultStyle;
			m_syntax.LexicalStates.Add(newState);
			// As the default state it is where every token starts, and since nothing leads out of
			// it every token stays there.
			m_syntax.DefaultLexicalState = newState;
			m_syntax.Tag = this;
		}
		// -------------------------------
		// Append to a LanguageHighlightingCategoryCollection
		public override bool appendTo(LanguageHighlightingCategoryCollection pCollection)
		{
			return true;
		}

		// -------------------------------
		public override bool updateFrom(LanguageHighlightingCategoryCollection collection)
		{
			m_syntax.IsUpdating = true;
			for (int i = 0; i < collection.Count; ++i)
			{
				LanguageHighlightingCategory cat = collection[i];
				for (int j = 0; j < cat.Count; ++j)
				{
					LanguageHighlightingStyle src = cat[j];
					// Only the BRAVOZA DefaultStyle entry is applied here, so plain text follows
					// the default colors edited for BRAVOZA.
					if (src.languageKey == "BRAVOZA" && src.key == "DefaultStyle")
					{
						HighlightingStyle dst = m_syntax.HighlightingStyles["DefaultStyle"].Clone();

						dst.ForeColor = src.foreColor;
						dst.BackColor = src.backColor;
						dst.Bold      = src.bold;
						dst.Italic    = src.italic;
						dst.Underline = src.underline;

						m_syntax.HighlightingStyles.Add(dst);
					}
				}
			}

			m_syntax.IsUpdating = false;

			return false;
		}
	}

	// -----------------------------------------------
	// Parser for BRAVOZA syntax analysis and outlining.
	// The different handling for screen draw ad tool tip 
	// causes double parse phases. A single parse is too slow.
	// -----------------------------------------------

	public class BRAVOZAParser : SemanticDefaultParser
	{
		// -----------------------------------------------
        public override AutomaticOutliningSupportType AutomaticOutliningSupportType
        {
            // TokenBased means outlining nodes come from GetTokenOutliningAction, which is called
            // with the stream at each token.
            get { return AutomaticOutliningSupportType.TokenBased; }
        }

		// -----------------------------------------------
		// Ignite collapse progression
		public override void /* I */ GetTokenOutliningAction(TokenStream tokenStream, ref string outliningKey, ref OutliningNodeAction tokenAction)
		{
			// Each start token opens a node and its end token closes one with the same key. Any
			// token not listed leaves outliningKey and tokenAction unchanged.
			switch (tokenStream.Peek().ID)
			{
                case BravozaTokenIds.MultiLineCommentStartToken: // BEGIN COMMENT_SLASH_STAR
                    outliningKey = "MultiLineComment";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.MultiLineCommentEndToken: // END COMMENT_SLASH_STAR
                    outliningKey = "MultiLineComment";
                    tokenAction = OutliningNodeAction.End;
                    break;
                // Repeat, for, while, if and switch all share the CodeBlock key. Braces use
                // NestedBlock, which is the only key PostParse auto-collapses.
                case BravozaTokenIds.RepeatStartToken: // BEGIN REPEAT
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.EndRepeatStartToken: // END REPEAT
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
				case BravozaTokenIds.ForStartToken: // BEGIN FOR
					outliningKey = "CodeBlock";
					tokenAction = OutliningNodeAction.Start;
					break;
                case BravozaTokenIds.EndForStartToken: // END FOR
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
                case BravozaTokenIds.WhileStartToken: // BEGIN WHILE
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.EndWhileStartToken: // END WHILE
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
                case BravozaTokenIds.IfStartToken: // BEGIN IF
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.EndIfStartToken: // END IF
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
                case BravozaTokenIds.SwitchStartToken: // BEGIN SWITCH
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.EndSwitchStartToken: // END SWITCH
                    outliningKey = "CodeBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
                case BravozaTokenIds.BlockStartToken: // BEGIN BRACE 
                    outliningKey = "NestedBlock";
                    tokenAction = OutliningNodeAction.Start;
                    break;
                case BravozaTokenIds.EndBlockStartToken: // END BRACE
                    outliningKey = "NestedBlock";
                    tokenAction = OutliningNodeAction.End;
                    break;
            }
		}

		public override void /* I */ PreParse(Document document, DocumentModification modification)
		{
			TokenColorizerHelper tokenColorizerHelper = (TokenColorizerHelper)document.Tag;

			base.PreParse(document, modification);
		}

		
		
		protected void ResetAnalyzedTokens(TokenStream tokenStream)
		{
			// With int.MaxValue as the end bound, the loop runs until the stream is past its last
			// token.
			ResetAnalyzedTokens(tokenStream, int.MaxValue);
		}
		protected void ResetAnalyzedTokens(TokenStream tokenStream, int endPosition)
		{
			// Stops at the first token whose position is at or beyond endPosition, so that token
			// is not cleared.
			while (!(tokenStream.IsPastEnd || tokenStream.Position >= endPosition))
            {
				Token token = tokenStream.Peek();
				// Clearing first means a token no longer matched as an identifier falls back to
				// its lexical style.
				token.CustomHighlightingStyle = null;
				token.SemanticParseData = null;
				tokenStream.Read();
			}
		}
 
		protected void DetectIdentifierTypes(TokenStream tokenStream, TokenColorizerHelper tokenColorizerHelper)
		{
			DetectIdentifierTypes(tokenStream, tokenColorizerHelper, int.MaxValue);
		}
		protected void DetectIdentifierTypes(TokenStream tokenStream, TokenColorizerHelper tokenColorizerHelper, int endPosition)
		{
			// With no helper, no token gets identifier highlighting and the stream is left unread.
			if (tokenColorizerHelper != null)
			{
				TokenColorizer tokenColorizer = new TokenColorizer(tokenColorizerHelper);
				while (!(tokenStream.IsPastEnd || tokenStream.Position >= endPosition))
				{
					// After a failed match one token is consumed and the colorizer reset, so the
					// next attempt starts on the following token.
					if (!tokenColorizer.MatchStatement(tokenStream))
					{
						// On a pas trouvé d'identifieur, on le saute !
						tokenColorizer.ConsumeSingle(tokenStream);
                        tokenColorizer.Reset();
					}
				}
			}
		}

		public override void /* II */ PostParse(Document document, DocumentModification modification)
		{
			// The document's Tag must hold a TokenColorizerHelper. With a null Tag nothing is
			// reanalyzed, and a Tag of another type makes the cast throw InvalidCastException.
			TokenColorizerHelper tokenColorizerHelper = (TokenColorizerHelper)document.Tag;

			if (tokenColorizerHelper == null) return;

			int parseStartPos = 0;
			int parseEndPos = int.MaxValue;
			TokenStream tokenStream = document.GetTokenStream(parseStartPos);

			// After an edit the range is widened from the changed tokens to SemiColonToken
			// neighbors. The stream is searched backward from the first changed token and forward
			// from the last, so a statement cut by the edit is reanalyzed whole.
			if (!modification.HasFlag(DocumentModificationFlags.NewDocumentText))
            {
				// -------------
				// Optimized reparse.
				// It is not the initial parse so we can use the dependency ranges
				// to find the range to repair
				int startToken = document.Tokens.IndexOf(modification.LexicalParseOffsetRange.Min);
				int endToken = document.Tokens.IndexOf(modification.LexicalParseOffsetRange.Max);
				tokenStream = document.GetTokenStream(startToken);
				TokenStreamSearcher.FindBackward(tokenStream, BravozaTokenIds.SemiColonToken);
				parseStartPos = tokenStream.Position;
				tokenStream = document.GetTokenStream(endToken);
				TokenStreamSearcher.FindForward(tokenStream, BravozaTokenIds.SemiColonToken);
				parseEndPos = tokenStream.Position;
				// The stream is reopened at the start bound because the forward search moved it to
				// the end bound.
				tokenStream = document.GetTokenStream(parseStartPos);
			}
			else
			{
				// -------------
				// Full rescan.
				// The initial parse, we are always allowed to use this range without 
				// lookups in dependency tables.
				if (SynEditControlManagerImpl.Singleton().Settings.AutoCollapseBlocks)
				{   
					// Brace blocks are collapsed only on a new document text and only when the
					// setting asks for it. Later edits never collapse anything.
					document.Outlining.RootNode.CollapseDescendants("NestedBlock");
				}
			}

			// Reset and detection cover the same range. A fresh stream is needed because resetting
			// read the first stream up to the end bound.
			ResetAnalyzedTokens(tokenStream, parseEndPos);
			
			tokenStream = document.GetTokenStream(parseStartPos);
			DetectIdentifierTypes(tokenStream, tokenColorizerHelper, parseEndPos);
		}

		// -----------------------------------------------
		public void ManualReparse(Document document, TokenColorizerHelper tokenColorizerHelper)
		{
			// Reanalyzes the whole document whatever was edited, with a new stream for each pass.
			ResetAnalyzedTokens(document.GetTokenStream(0));
			DetectIdentifierTypes(document.GetTokenStream(0), tokenColorizerHelper);
		}

		// -----------------------------------------------
		// -----------------------------------------------
		// Manage outlining within parsing for faster responsiveness
		// -----------------------------------------------
		// Reduce string size with appended ...
		public string CompressString(string strSrc, int maxLen)
		{
			// Example: "abcdef" with maxLen 3 gives "abc...". A string exactly maxLen long is
			// returned unchanged.
			if (strSrc.Length > maxLen)
			{
				return strSrc.Substring(0, maxLen) + "...";
			}
			return strSrc;
		}
		// -----------------------------------------------
		public string GetCollapsedText(OutliningNode node, string strName, int tokenEndType, string tokenEndName)
		{
			TokenCollection tokens = node.Document.Tokens;
			
			// The label text starts at the first non-whitespace token after the node's start
			// token.
			int baseId = tokens.IndexOf(node.StartOffset) + 1;
			int tokenEndbase = tokens.IndexOf(node.EndOffset);
			while (baseId <= tokenEndbase && tokens[baseId].IsWhitespace)
			{
				// Skip white space
				++baseId;
			}
			

			// forward search to test defined token[Depth][Text]
			int iEndToken = baseId;

			// A node holding only whitespace after its keyword gets the bare name, e.g. "for ...".
			if (iEndToken > tokenEndbase)
			{
				return strName + " ...";
			}
			// The terminator must sit at the same nesting depth as the first token, so a nested
			// "do" or "then" does not end the scan early. A node that ends the text ends the scan
			// at the last token.
			int iIndent = tokens[iEndToken].NestingDepth;
			// Scans up to the node's last token for the terminator word at the first token's
			// depth. If none is found the index ends one past the node, so the text runs through
			// the node's last token.
			while (!((iEndToken > tokenEndbase) || iEndToken >= tokens.Count
						|| (tokens[iEndToken].NestingDepth == iIndent
						&& tokens[iEndToken].ID == tokenEndType 
						&& tokens.Document.GetTokenText(tokens[iEndToken]) == tokenEndName)))
			{
				iEndToken++;
			}

			// calculate count
			int count = 0;
			// The text runs from the first token's start to the terminator's start. For "for i = 1
			// to 10 do" that yields "for i = 1 to 10 ", keeping the space before "do".
			if (iEndToken < tokens.Count &&
				baseId < tokens.Count)
			{
				count = tokens[iEndToken].StartOffset - tokens[baseId].StartOffset;
			}
			// The excerpt is cut to 70 characters plus "..." and put after the name and one space.
			return strName + " " + CompressString(tokens.Document.Text.Substring(tokens[baseId].StartOffset, count), 70);
		}
		// -----------------------------------------------

		public override void /* I */ SetOutliningNodeCollapsedText(OutliningNode node)
		{
			TokenCollection tokens = node.Document.Tokens;
			
			int baseId = tokens.IndexOf(node.StartOffset);
			// The node's start token picks the label. Any token ID without a case leaves
			// CollapsedText as it was.
			int ID = tokens[baseId].ID;

            switch (ID)
            {
                case BravozaTokenIds.MultiLineCommentStartToken: // multilinecomment
                    node.CollapsedText = "/*...*/";
                    break;
                case BravozaTokenIds.RepeatStartToken: // repeat - end (l) repeat
                    node.CollapsedText = "repeat...";
                    break;
                case BravozaTokenIds.ForStartToken: // for - end (l) for
                    node.CollapsedText = GetCollapsedText(node, "for", BravozaTokenIds.ReservedWordToken,"do");
                    break;
                case BravozaTokenIds.IfStartToken: // if - end (l) if
                    node.CollapsedText = GetCollapsedText(node, "if", BravozaTokenIds.ReservedWordToken, "then");
                    break;
                case BravozaTokenIds.WhileStartToken: // while
                    node.CollapsedText = GetCollapsedText(node, "while", BravozaTokenIds.ReservedWordToken, "do");
                    break;
                case BravozaTokenIds.SwitchStartToken: // switch
                    node.CollapsedText = "switch...";
                    break;
                case BravozaTokenIds.BlockStartToken: // nested brace
                    // The nested brace is noisy if we use ...
                    // Search back for declaration token or previous brace (we assume it is the end)
                    int k = baseId + 1;
                    while (k < tokens.Count && tokens[k].IsWhitespace)
                    {
                        // Skip white space
                        ++k;
                    }
                    if (k < tokens.Count && tokens[k].ID == BravozaTokenIds.CommentStartToken)
                    {
                        // The label starts empty and takes each token's text until the comment end
                        // token or a token outside the single-line comment state.
                        node.CollapsedText = "";
                        k++;
                        // Found a declaration... get all strings until the termination
                        while (k < tokens.Count && tokens[k].LexicalState.ID == BravozaStateIds.SingleLineCommentState)
                        {
                            if (tokens[k].ID == BravozaTokenIds.CommentEndToken)
                            {
                                break;
                            }
                            node.CollapsedText += tokens.Document.GetTokenText(tokens[k]);
                            k++;
                        }
                    }
                    else
                    {
                        node.CollapsedText = "block...";
                    }
                    break;
            }
		}
	}

	/// <summary>
	/// The main definition: it loads its language from XML, owns a BRAVOZAParser, and is the one of
	/// the three whose appendTo adds categories.
	/// </summary>
	[ComVisible(false)]
	public class DefinedLanguageBRAVOZA : DefinedLanguage
	{
		// Positions in the definition's styles of the unknown identifier style and of the style
		// of an identifier being typed.
		public enum SECTION_NAMES
		{
			SN_UNKNOWN = 23,
			SN_FOLLOWING = 24
		}

		BRAVOZAParser m_parser;

		string m_strLanguageDef;

		public DefinedLanguageBRAVOZA(string strLanguageDef) : base(Languages.LANG_BRAVOZA)
		{
			m_strLanguageDef = strLanguageDef;
		}

		// -------------------------------
		// Initialize itself with the defaults
		public override void Defaults()
		{

			MemoryStream ms = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(m_strLanguageDef));
			m_syntax = SyntaxLanguage.LoadFromXml(ms, 0);
            m_syntax.Tag = this;
            // The parser is created here, so Parser returns null until Defaults has run.
            m_parser = new BRAVOZAParser();

		}

		public override SemanticParser Parser
		{
			get
			{
				return m_parser;
			}
		}
		
		// -------------------------------
		// Append to a LanguageHighlightingCategoryCollection
		public override bool appendTo(LanguageHighlightingCategoryCollection collection)
		{
			// Styles whose key starts with "BRAVOZA_IDTYPE" go to the Identifier category. Every
			// other style goes to a category named after the syntax key, with sample preview text.
			string categoryIdType = "BRAVOZA_IDTYPE";
			LanguageHighlightingCategory identiftierCategory = new LanguageHighlightingCategory("Identifier");
			LanguageHighlightingCategory syntaxCategory = new LanguageHighlightingCategory(m_syntax.Key);
			for (int i = 0; i < m_syntax.HighlightingStyles.Count; ++i)
			{
				string key = m_syntax.HighlightingStyles[i].Key;
				// Cuts the key to at most the prefix length, so a key such as "BRAVOZA_IDTYPE_VAR"
				// compares as "BRAVOZA_IDTYPE". Math.Min keeps a shorter key like "NumberStyle"
				// whole instead of letting Substring throw.
				key = key.Substring(0, Math.Min(categoryIdType.Length, key.Length));
				// Any style without a case in the switch below keeps this generic preview.
				string previewText = "Syntax Style";
				if (key == categoryIdType)
				{
					// The bare "BRAVOZA_IDTYPE" style is left out of both categories. Only keys
					// that extend it go to Identifier.
					if (m_syntax.HighlightingStyles[i].Key != categoryIdType)
					{
						identiftierCategory.Add(new LanguageHighlightingStyle(m_syntax.Key, m_syntax.HighlightingStyles[i], previewText));
					}
				}
				else
				{
					// set the preview text
					switch (m_syntax.HighlightingStyles[i].Key)
					{
						case "ReservedWordStyle":
							previewText = "for display solve";
							break;
						case "OperatorStyle":
							previewText = "+ - * / ^ $";
							break;
						case "NumberStyle":
							previewText = "3.14 1e6";
							break;
						case "LabelStyle":
							previewText = "'My Label'";
							break;
						case "StringStyle":
							previewText = "\"My Text\"";
							break;
						case "CommentStyle":
							previewText = "! This is a comment";
							break;
						case "PunctuatorStyle":
							previewText = ". , ; :";
							break;
						case "CommentURLStyle":
							previewText = "www.bravoza.example";
							break;
					}
					syntaxCategory.Add(new LanguageHighlightingStyle(m_syntax.Key, m_syntax.HighlightingStyles[i], previewText));
				}
			}
			// Both categories are added even when empty, so each call adds two categories to the
			// collection.
			collection.Add(identiftierCategory);
			collection.Add(syntaxCategory);
			return true;
		}
	}
}
