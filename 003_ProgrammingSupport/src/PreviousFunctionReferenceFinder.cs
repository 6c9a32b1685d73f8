/*
 * Widens the base finder's identifier test: when a reference is read backwards token by token,
 * quoted identifier tokens count as name parts alongside plain identifiers.
 */
using ActiproSoftware.SyntaxEditor;

namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for PreviousFunctionReferenceFinder.
	/// </summary>
	public class PreviousFunctionReferenceFinder:PreviousReferenceFinder
	{
		public override bool IsIdentifierComponentToken(Token pToken)
		{
			if ((pToken.ID == (int)eReferenceTokenType.IdentifierText) ||
				(pToken.ID == (int)eReferenceTokenType.QuotedIdentifierText))
				return true;
			else
				return false;
		}
	}
}
