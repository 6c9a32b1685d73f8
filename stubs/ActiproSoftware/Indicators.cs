// Stands in for the SyntaxEditor library's line indicators (bookmarks, breakpoints and the like in
// the indicator margin). For now they compile and hold nothing: the margin comes with the
// indicator work.
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	public class Indicator
	{
		public Indicator(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class LineIndicator : Indicator
	{
		public LineIndicator(string name, int displayPriority) : base(name)
		{
			DisplayPriority = displayPriority;
		}

		public int DisplayPriority { get; private set; }

		protected virtual void DrawGlyph(Graphics g, Rectangle bounds)
		{
		}
	}

	public class BookmarkIndicator : LineIndicator
	{
		public BookmarkIndicator(string name, int displayPriority, Color foreColor, Color backColor) : base(name, displayPriority)
		{
		}
	}

	public class DocumentIndicatorCollection
	{
		public void Add(LineIndicator indicator, int lineIndex)
		{
		}

		public void Remove(Indicator indicator)
		{
		}

		public void Clear()
		{
		}
	}

	public class LineIndicatorCollection
	{
		public int Count { get { return 0; } }
		public Indicator this[int index] { get { return null; } }
	}
}
