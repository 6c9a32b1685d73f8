using System;
using ActiproSoftware.SyntaxEditor;

namespace ProgrammingSupport
{
	/// <summary>
	/// The tokens a reference is read from, as Bravoza token ids.
	/// </summary>
	public enum eReferenceTokenType
	{
		IdentifierText = BravozaTokenIds.IdentifierToken,
		QuotedIdentifierText = BravozaTokenIds.LabelDefaultToken,
		PathSepSlash = BravozaTokenIds.DotToken,
		PathSepBackSlash = BravozaTokenIds.DoubleColonToken,
		BracketEndText = BravozaTokenIds.BracketEndToken
	}

	/// <summary>
	/// Summary description for PreviousReferenceFinder.
	/// </summary>
	public class PreviousReferenceFinder
	{
		/// <summary>
		/// Returns the token just before the stream position without moving the stream, or null at
		/// the start of the document.
		/// </summary>
		public Token PreviousValidToken(TokenStream pStream)
		{
			if (pStream.Position == 0)
			{
				return null;
			}

			return pStream.PeekReverse();
		}
		
		/// <summary>
		/// Virtual so subclasses can widen which tokens count as part of a reference name.
		/// </summary>
		public virtual bool IsIdentifierComponentToken(Token pToken)
		{
			if (pToken.ID == (int)eReferenceTokenType.IdentifierText)
				return true;
			else
				return false;
		}

		public virtual bool IsPathSeparator(Token pToken)
		{
			if (pToken.ID == (int)eReferenceTokenType.PathSepSlash ||
				pToken.ID == (int)eReferenceTokenType.PathSepBackSlash)
				return true;
			else
				return false;
		}

		/// <summary>
		/// When the previous token closes a tuple, rewinds the stream to its opening bracket and
		/// returns true; otherwise leaves the stream untouched.
		/// </summary>
		public bool SkipTuple(TokenStream pStream)
		{
			// Previous token: If it is a closing Bracket, we reached the closing Bracket of
			// a tuple. Each valid Attribute Reference contains only one Closing Bracket
			// which can be safely skipped and jumped over until we reach the Opening Bracket of
			// of the tuple
			Token pPrevToken = PreviousValidToken(pStream);
			if (pPrevToken != null && pPrevToken.ID == (int)eReferenceTokenType.BracketEndText)
			{ // Previous token is a closing Bracket
				// The matching opening bracket sits one nesting level above the closing one, e.g.
				// a closing bracket at depth 2 pairs with the opening bracket whose preceding
				// token is at depth 1.
				int nCurrentNestingDepth = pPrevToken.NestingDepth;
				do
				{
					// Searches backwards; if no opening bracket is found, or the one found opens the
					// text, the loop stops where the search left the stream.
					if (!pStream.Find("BracketStartToken", false))
					{ // The Ending Token '[' has not been found
						break;
					}

				} 
				while (PreviousValidToken(pStream) != null && PreviousValidToken(pStream).NestingDepth != (nCurrentNestingDepth-1));

				// Get the Token before the opening Bracket which is the last
				// token of an Attribute Reference
				pPrevToken = PreviousValidToken(pStream);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Walks backwards from the caret, prepending identifier and separator tokens to
		/// prevReference; e.g. reading "b", then "/", then "a" yields "a/b". Stops at the first
		/// token that is neither, or at document start.
		/// </summary>
		public void PrevReference(TokenStream pStream,
									ref string prevReference)
		{
			Token pPrevToken = PreviousValidToken(pStream);
			if (pPrevToken == null)
			{ // First Token has been parsed
				return;
			}

			if ((IsIdentifierComponentToken(pPrevToken)) || (IsPathSeparator(pPrevToken)))
			{
				// Add token to attribute path
				prevReference = pStream.Document.GetTokenText(pPrevToken) + prevReference;

				// Read the next token before starting another iteration
				pStream.ReadReverse();

				// Reiterate
				PrevReference(pStream, ref prevReference);
			}
			else if (SkipTuple(pStream))
			{
				// Tuple text is not added to the reference; only the tokens before it are
				// collected.
				PrevReference(pStream, ref prevReference);
			}
			else
			{ // Token which cannot be parsed has been reached so break up recursion
			} 
		}
	}
}
