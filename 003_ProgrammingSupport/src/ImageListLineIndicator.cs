/*
 * Provides a line indicator whose glyph is one image from an image list, chosen by index.
 */
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for ImageListLineIndicator.
	/// </summary>
	public class ImageListLineIndicator: LineIndicator
	{
		protected ImageList m_pImgList;
		protected int m_iCurrentImage;

		public ImageListLineIndicator(string strName, 
									  int displayPriority,
									  ImageList pImgList, int iInitialImage): 
			base(strName, displayPriority)
		{
			m_pImgList = pImgList;
			m_iCurrentImage = iInitialImage;
		}

		protected override void DrawGlyph(Graphics pGraphics, Rectangle bounds)
		{
			// Draws at the top-left corner of bounds at the image list's own image size, so the
			// size of bounds does not scale the image.
			m_pImgList.Draw(pGraphics, bounds.Left, bounds.Top, m_iCurrentImage);
		}

	}
}
