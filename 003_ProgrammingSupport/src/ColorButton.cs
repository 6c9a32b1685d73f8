using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.WinUICore;

namespace ProgrammingSupport
{
	/// <summary>
	/// Defines a button to select a color.
	/// </summary>
	public class ColorButton : Button
	{
		// Represents the selected color of this button
		private Color color = Color.Red;
		// keeps track of wether the selected color has been altered
		private bool m_bColorAltered;
		/// <summary>
		/// When false, a Transparent pick from the popup is ignored and the current color is kept.
		/// </summary>
		private bool m_bTransparentAllowed;
		private StandardColorPickerPopup dropDown;

		/// <summary>
		/// Initializes a new instance of the ColorButton class.
		/// </summary>
		public ColorButton()
		{
			this.BackColor = SystemColors.Window;
			this.Text = null;
			// Double buffer the control to get rid of flicker
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Raised when a new color is selected in the dropdown.
		/// </summary>
		[Category("Behavior")]
		[Description("Occurs when the selected color is changed.")]
		public event EventHandler ColorChanged;

		/// <summary>
		/// Forwards the SelectedColorChanged event.
		/// </summary>
		private void dropDown_SelectedColorChanged(object sender, EventArgs e)
		{
			// A Transparent pick only takes effect when Reset was last called with transparency
			// allowed.
			if( dropDown.SelectedColor != Color.Transparent || m_bTransparentAllowed )
				this.Color = dropDown.SelectedColor;
		}

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		public Color Color
		{
			get 
			{
				return(color);
			}
			set 
			{
				// Assigning the same color raises no event and leaves ColorAltered unchanged.
				if (color == value) return;
				m_bColorAltered = true;
				color = value;
				Invalidate();
				OnColorChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// True once any different color has been assigned since the last Reset, including
		/// assignments made in code.
		/// </summary>
		public bool ColorAltered
		{
			get { return m_bColorAltered; }
		}

		/// <summary>
		/// Clears the altered flag without changing the color, so a caller can load a color and
		/// then detect user edits.
		/// </summary>
		public void Reset(bool bAllowTransparent)
		{
			m_bColorAltered = false;
			m_bTransparentAllowed = bAllowTransparent;
		}

		/// <summary>
		/// Handles clicks on this button.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			// The popup is created on first click and reused, so the handler is attached only
			// once.
			if( dropDown == null )
			{
				dropDown = new StandardColorPickerPopup();
				dropDown.SelectedColorChanged += new EventHandler(dropDown_SelectedColorChanged);
			}
			// Opens the popup directly under the control's bottom-left corner, in screen
			// coordinates.
			dropDown.DesktopLocation = this.PointToScreen(new Point(this.ClientRectangle.Left, this.ClientRectangle.Bottom));
			dropDown.ShowPopup(this, true);

			base.OnClick (e);
		}

		/// <summary>
		/// Raises the ColorChanged event.
		/// </summary>
		protected virtual void OnColorChanged(EventArgs e)
		{
			// Call the ColorChanged event if there is a handler attached
			if (ColorChanged != null)
				ColorChanged(this, e);
		}

		/// <summary>
		/// Paint the combo box
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// Cache the graphics object
			Graphics g = e.Graphics;
			g.FillRectangle(SystemBrushes.Window, ClientRectangle);
			ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);

			// paint the button
			Rectangle buttonRect = new Rectangle(ClientRectangle.Right - 19, ClientRectangle.Top + 2, 17, ClientRectangle.Height - 4);
			int buttonOffset = 0;
			// Draws the drop button pressed while the left button is held inside the control; the
			// glyph then shifts by one pixel.
			if( Control.MouseButtons == MouseButtons.Left && RectangleToScreen(ClientRectangle).Contains(Control.MousePosition) )
			{
				g.FillRectangle(SystemBrushes.Control, buttonRect);
				g.DrawRectangle(SystemPens.ControlDark, buttonRect.Left, buttonRect.Top, buttonRect.Width - 1, buttonRect.Height - 1);
				buttonOffset = 1;
			}
			else
			{
				g.FillRectangle(SystemBrushes.Control, buttonRect);
				ControlPaint.DrawBorder3D(g, buttonRect, Border3DStyle.Raised);
			}
			// For a 21 pixel high control the button is 17 wide and 17 high, so midY is its top
			// plus 6.
			int midX = buttonRect.Left + buttonOffset + 5;
			int midY = buttonRect.Top + buttonOffset + (buttonRect.Height - 4) / 2;
			g.DrawLine(SystemPens.ControlText, new Point(midX, midY), new Point(midX + 6, midY));
			g.DrawLine(SystemPens.ControlText, new Point(midX+1, midY+1), new Point(midX+5, midY+1));
			g.DrawLine(SystemPens.ControlText, new Point(midX+2, midY+2), new Point(midX+4, midY+2));
			// The glyph is a downward arrow whose rows narrow from 7 to 1 pixels.
			g.DrawLine(SystemPens.ControlText, new Point(midX+3, midY+2), new Point(midX+3, midY+3));

			if (Focused)
			{
				Rectangle focusRect = ClientRectangle;
				focusRect.Inflate(-3, -3);
				// The focus highlight stops one pixel left of the drop button.
				focusRect.Width = buttonRect.Left - focusRect.Left - 1;
				g.FillRectangle(SystemBrushes.Highlight, focusRect);
			}

			// invert fill the input color
			buttonRect = ClientRectangle;
			buttonRect.Inflate(-4, -4);
			// The swatch is square and sized from the inset height, 13 by 13 for a height of 21.
			buttonRect.Width = buttonRect.Height;
			using (SolidBrush brush = new SolidBrush(color))
				g.FillRectangle(brush, buttonRect);
			g.DrawRectangle(SystemPens.ControlText, buttonRect.Left, buttonRect.Top, buttonRect.Width - 1, buttonRect.Height - 1);

			// Colors are shown as "R, G, B" unless they are Color.Empty or a named color;
			// Color.Transparent is named and so shows its name.
			string text = color.R.ToString() + ", " + color.G.ToString() + ", " + color.B.ToString();
			if( color == Color.Empty )
				text = "Transparent";
			else if( color.IsNamedColor )
				text = color.Name;
			// Get the text
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.LineAlignment = StringAlignment.Center;
			// The text area starts 4 pixels right of the swatch and leaves 20 pixels for the drop
			// button.
			buttonRect = new Rectangle(buttonRect.Right + 4, ClientRectangle.Top, 
									   ClientRectangle.Width - buttonRect.Right - 20, 
									   ClientRectangle.Height);
			g.DrawString(text, Font, Focused ? SystemBrushes.HighlightText : SystemBrushes.ControlText, buttonRect, format);
			format.Dispose();
		}

		/// <summary>
		/// Handles a resize event
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// The height is fixed at 21; any other height is reset, and the setter triggers
			// another resize that reaches the base handler.
			if (Height != 21)
				Height = 21;
			else
				base.OnResize(e);
		}
	}
}
