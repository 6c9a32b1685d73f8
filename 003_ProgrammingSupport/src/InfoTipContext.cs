/*
 * Holds an info tip's text, the token that started it and where it appears. Show fills and pops up
 * the tip, and Position converts between a line number and a document offset.
 */
using ActiproSoftware.SyntaxEditor ;

namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for InfoTipContext.
	/// </summary>
	public class InfoTipContext
	{
		public Token				startToken;
		public string				tipText;
		public Token				firstMatchingToken;
		public Token				firstSemiColonToken;
		/// <summary>
		/// Points to an earlier context so that contexts can form a chain; it is null for a new
		/// one.
		/// </summary>
		public InfoTipContext		Prev;
		public InfoTipContext.Position	currentDisplayPosition;

		public InfoTipContext(Token _startToken, string _tipText)
		{
			startToken = _startToken;
			tipText  = _tipText;
			Prev = null;
			currentDisplayPosition = new Position();
		}
		
		public void Show(IntelliPromptInfoTip pInfoTip, bool bResetText) // Sets Current display position and pops it up
		{
			// When false, the tip keeps whatever Info entries it already holds.
			if( bResetText )
			{
				pInfoTip.Info.Clear();
				pInfoTip.Info.Add(tipText);
			}
			pInfoTip.Show(currentDisplayPosition.offset);
		}

		public class Position
		{
			public		int	line, offset;

			public		Position()
			{
				line	= 0;
				offset	= 0;
			}

			public		void	Offset2Line(Document	pDocument)
			{
				ActiproSoftware.SyntaxEditor.Position	position = pDocument.OffsetToPosition(offset);
				line	= position.Line;
			}

			public		void	Line2Offset(Document	pDocument)
			{
				// Column 0 makes offset the start of the line, not the earlier offset within it.
				ActiproSoftware.SyntaxEditor.Position	position = new ActiproSoftware.SyntaxEditor.Position(line, 0);
				offset	= pDocument.PositionToOffset(position);
			}

		}
	}
}
