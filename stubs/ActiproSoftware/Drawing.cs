// Stands in for the SyntaxEditor library's look-only drawing settings (borders and fills, a
// colour picker); the plain stand-in editor keeps their values and draws without them.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.Drawing
{
	public enum SimpleBorderStyle
	{
		Solid
	}

	public class SimpleBorder
	{
		public SimpleBorder(SimpleBorderStyle style, Color color)
		{
			Style = style;
			Color = color;
		}

		public SimpleBorderStyle Style { get; private set; }
		public Color Color { get; private set; }
	}

	public class SolidColorBackgroundFill
	{
		public SolidColorBackgroundFill(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }
	}
}

namespace ActiproSoftware.WinUICore
{
	// Shell until the settings dialog needs it: it picks no colour yet.
	public class StandardColorPickerPopup
	{
		public Point DesktopLocation { get; set; }
		public Color SelectedColor { get; set; }
		public event EventHandler SelectedColorChanged;

		public void ShowPopup(Control owner, bool focus)
		{
		}
	}
}

namespace ActiproSoftware.ComponentModel
{
	// The project imports this namespace and uses nothing of it; this type only makes it exist.
	public class ComponentModelNamespace
	{
	}
}
