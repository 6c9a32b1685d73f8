/*
 * Wraps a FontFamily and returns its name from ToString, so the object displays as that name.
 */
namespace ProgrammingSupport
{
	public class SyntaxEditorFontFamily
	{
		public System.Drawing.FontFamily m_fontFamily;

		public SyntaxEditorFontFamily( System.Drawing.FontFamily _fontFamily )
		{
			m_fontFamily = _fontFamily;
		}

		public override string ToString()
		{
			return m_fontFamily.Name;
		}
		
	}
}
