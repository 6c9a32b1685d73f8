using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Commands;

namespace ProgrammingSupport
{
	/// <summary>
	/// Inserts a new line that has the same indentation as the previous line
	/// </summary>
	internal class SmartInsertLineBreakCommand : EditCommand
	{
		public SmartInsertLineBreakCommand()
		{
		}

		/// <summary>
		/// Inserts a line break plus the leading whitespace of the current line, never more than
		/// the caret column.
		/// </summary>
		public override void Execute(EditCommandContext context) 
		{
			// Initialize
			string indentText="\n"; 

			// Check if column > 0 means not first character of line to build
			// an indent string of the same size as the previous one
			if (context.SyntaxEditor.Caret.Position.Character > 0)
				indentText += GetIndentText(context.Document, context.SyntaxEditor.Caret.Position.Line, context.SyntaxEditor.Caret.Position.Character);
			
			// Insert the line break followed by the indentation
			context.View.InsertText(indentText);
		}

		// Helper-Methods
		protected bool IsIndentationChar(char c)
		{
			if (c == ' ' || c == '\t')
				return true;
			else
				return false;
		}

		protected string GetIndentText(Document pDocument, int nLineNr, int nColumnNr)
		{
			// The indent is read from the caret's line, up to the caret column.
			int nStart = pDocument.Lines[nLineNr].StartOffset;
			int nStop = pDocument.Lines[nLineNr].EndOffset;

			// Build the indention string character-wise for maximum abilities
			int nLoop = nStart;
			int	nColumns = 0;
			// Sized to the whole line so the buffer can hold every leading whitespace character.
			char[] caTextBuf = new char[nStop-nStart];
			// Stops at the first non-blank, line end, or caret column; with the caret inside the
			// indentation, only the part left of it is copied.
			while(nLoop < nStop && IsIndentationChar(pDocument.Text[nLoop]) && nColumns < nColumnNr)
			{
				caTextBuf[nLoop-nStart] = pDocument.Text[nLoop];
				nLoop++;
				nColumns++;
			}
		
			// Length equals the number of copied characters; an unindented line yields an empty
			// string.
			return new string(caTextBuf, 0, nLoop-nStart);
		}
	}
}
