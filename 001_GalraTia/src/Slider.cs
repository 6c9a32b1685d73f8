/*
 * A WinForms user control, exposed to COM, that wraps a TrackBar and implements IAimmsNetObject so
 * a container can configure it through a property tree. CreatePropertyTree registers the display
 * and contents properties and keeps a handle to each one, so it must run before NotifyNewData or
 * ApplyNewValue. NotifyNewData reads those properties back and applies them to the track bar,
 * widening the range before it sets the value and narrowing it afterwards. User changes flow from
 * ValueChanged or a left mouse-up into ApplyNewValue, which writes the position back and runs the
 * optional on-change procedure. Three flags decide whether a given ValueChanged event is written
 * back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using AimmsNetContainer;

namespace GalraTia
{
    [ComVisible(true)]
	[Guid("96b547f7-779f-45c7-9d02-ebc74cb6a0c7")]
    public class Slider : UserControl, IAimmsNetObject
    {
        /// <summary>
        /// Category and property IDs, in the 1000s for Display and the 2000s for Contents;
        /// CheckProperties compares TabID with MAIN_CATEGORY_CONTENTS and reports errors by these
        /// IDs.
        /// </summary>
        private const int MAIN_CATEGORY_DISPLAY = 1000;
        private const int PROP_DISPLAY_ORIENTATION = 1001;
        private const int SUB_CAT_DISPLAY_TICK = 1002;
        private const int PROP_DISPLAY_TICK_FREQUENCY = 1003;
        private const int PROP_DISPLAY_TICK_STYLE = 1004;
        private const int SUB_CAT_DISPLAY_CHANGE = 1005;
        private const int PROP_DISPLAY_CHANGE_SMALL_INCREMENT = 1006;
        private const int PROP_DISPLAY_CHANGE_LARGE_INCREMENT = 1007;
        private const int PROP_DISPLAY_CHANGE_UPDATE = 1008;

        private const int MAIN_CATEGORY_CONTENTS = 2000;
        private const int PROP_CONTENTS_MIN_VALUE = 2001;
        private const int PROP_CONTENTS_MAX_VALUE = 2002;
        private const int PROP_CONTENTS_POSITION = 2003;
        private const int SUB_CAT_CONTENTS_PROCEDURES = 2004;
        private const int PROP_CONTENTS_PROCEDURES_ON_CHANGE = 2005;

        /// <summary>
        /// Set in CreatePropertyTree and used by NotifyNewData, ApplyNewValue and the key handlers,
        /// so those need the property tree to exist first.
        /// </summary>
        private IAimmsNetContainer m_Container;
        
        /// <summary>
        /// Handles returned by the container; every read, write and change test on them uses index
        /// 0.
        /// </summary>
        private IAimmsNetPropertyCategory m_DisplayCategory;
        private IAimmsNetSimpleProperty m_Orientation;
        private IAimmsNetPropertyCategory m_Tick;
        private IAimmsNetSimpleProperty m_TickFrequency;
        private IAimmsNetSimpleProperty m_TickStyle;
        private IAimmsNetPropertyCategory m_Change;
        private IAimmsNetSimpleProperty m_ChangeSmallIncrement;
        private IAimmsNetSimpleProperty m_ChangeLargeIncrement;
        private IAimmsNetSimpleProperty m_ChangeUpdate;

        private IAimmsNetPropertyCategory m_ContentsCategory;
        private IAimmsNetSimpleProperty m_MinValue;
        private IAimmsNetSimpleProperty m_MaxValue;
        private IAimmsNetSimpleProperty m_Position;
        private IAimmsNetPropertyCategory m_Procedures;
        private IAimmsNetDataProperty m_ProcedureOnChange;

        /// <summary>
        /// Mirrors the "Update identifier continuously" property; while false, drag steps are
        /// written back only on mouse-up.
        /// </summary>
        private bool m_ContinuousUpdates;
        /// <summary>
        /// Set by NotifyNewData when the current value lies outside the new range, so OnChange
        /// skips the one ValueChanged event that results.
        /// </summary>
        private bool m_PositionChanged;
        /// <summary>
        /// True from a left mouse-down until the matching left mouse-up.
        /// </summary>
        private bool m_Captured;

        private System.ComponentModel.IContainer components;
        private TrackBar trackBar;

        public Slider()
        {
            InitializeComponent();
            m_PositionChanged = false;
            m_ContinuousUpdates = false;
            m_Captured = false;
        }

        #region IAimmsNetObject Members

        public int BackGroundColorID
        {
            get
            {
                return 0;
            }
        }

        public int Characteristics
        {
            get
            {
                return 18;
            }
        }

        public bool CheckProperties(int TabID, out int propId, out int index, out string errMessage)
        {
            // If this function returns false, propId and and index should be set 
            // to point to the property containing the error. errMessage should be set to 
            // hold an aprropriate error message

            propId = 0;
            index = 0;
            errMessage = "";

            if ( TabID == MAIN_CATEGORY_CONTENTS )
            {
                int minValue;
                int maxValue;
                // Only equal bounds are rejected: min 5, max 5 fails, but min 10, max 0 passes
                // because NotifyNewData swaps reversed bounds; if either value can't be read as an
                // int the check passes.
                if ( Variant.ToInt( m_MinValue.get_Value(0), out minValue ) && 
                    Variant.ToInt( m_MaxValue.get_Value(0), out maxValue ) &&
                    minValue == maxValue )
                {
                    errMessage = "You should specify different values for the minimum and the maximum value";
                    propId = PROP_CONTENTS_MIN_VALUE;
                    index = 0;
                    return false;
                }
            }
            return true;
        }

        public void CreatePropertyTree(IAimmsNetContainer container)
        {
            m_Container = container;

            m_DisplayCategory = m_Container.AddMainCategory( MAIN_CATEGORY_DISPLAY, "Display" );
            m_Orientation = m_DisplayCategory.AddSimpleProperty( 
                PROP_DISPLAY_ORIENTATION, "Orientation", 
                PropertyValueType.PROPERTY_KEYWORD, 
                1 );
            // These keywords must match the literal string comparisons in NotifyNewData, so
            // renaming one here means changing both places.
            string[] strKeywords = { "Horizontal", "Vertical" };
            m_Orientation.SetKeywords( strKeywords );
            m_Orientation.SetDefault( "Horizontal" );

            m_Tick = m_DisplayCategory.AddSubCategory( SUB_CAT_DISPLAY_TICK, "Tick properties", 1, 1 );

            m_TickFrequency = m_Tick.AddSimpleProperty( 
                PROP_DISPLAY_TICK_FREQUENCY, "Tick distance", 
                PropertyValueType.PROPERTY_INTEGER, 
                0 );
            // Passes 0 as the lower bound and null for the upper one.
            m_TickFrequency.SetBounds( 0, null );
            m_TickFrequency.SetDefault( 1 );

            m_TickStyle = m_Tick.AddSimpleProperty( 
                PROP_DISPLAY_TICK_STYLE, "Tick style",
                PropertyValueType.PROPERTY_KEYWORD,
                1 );
            // Compared literally in NotifyNewData; any unmatched text falls back to BottomRight,
            // which matches the "Bottom/Right" default.
            string[] tickKeywords = { "No ticks", "Top/Left", "Bottom/Right", "Both" };
            m_TickStyle.SetKeywords( tickKeywords );
            m_TickStyle.SetDefault( "Bottom/Right" );

            m_Change = m_DisplayCategory.AddSubCategory( SUB_CAT_DISPLAY_CHANGE, "Change properties", 1, 1 );
            m_ChangeSmallIncrement = m_Change.AddSimpleProperty( 
                PROP_DISPLAY_CHANGE_SMALL_INCREMENT, "Small incr. (arrow keys)",
                PropertyValueType.PROPERTY_INTEGER,
                0 );
            // The defaults of 1 and 5 here match the fallbacks NotifyNewData uses when a value
            // can't be read.
            m_ChangeSmallIncrement.SetBounds( 1, null );
            m_ChangeSmallIncrement.SetDefault( 1 );
            m_ChangeLargeIncrement = m_Change.AddSimpleProperty( 
                PROP_DISPLAY_CHANGE_LARGE_INCREMENT, "Large incr. (PgUp/PgDn keys)",
                PropertyValueType.PROPERTY_INTEGER,
                0 );
            m_ChangeLargeIncrement.SetBounds( 1, null );
            m_ChangeLargeIncrement.SetDefault( 5 );

            m_ChangeUpdate = m_Change.AddSimpleProperty( 
                PROP_DISPLAY_CHANGE_UPDATE, "Update identifier continuously",
                PropertyValueType.PROPERTY_BOOLEAN,
                0 );

            m_ContentsCategory = m_Container.AddMainCategory( MAIN_CATEGORY_CONTENTS, "Contents" );
            m_MinValue = m_ContentsCategory.AddSimpleProperty(
                PROP_CONTENTS_MIN_VALUE, "Minimum value",
                PropertyValueType.PROPERTY_INTEGER,
                0 );
            m_MinValue.Optional = false;

            m_MaxValue = m_ContentsCategory.AddSimpleProperty(
                PROP_CONTENTS_MAX_VALUE, "Maximum value",
                PropertyValueType.PROPERTY_INTEGER,
                0 );
            m_MaxValue.Optional = false;

            // The "Identifier" is the slider's value: NotifyNewData reads it into the track bar,
            // and ApplyNewValue writes the track bar's value back into it.
            m_Position = m_ContentsCategory.AddSimpleProperty(
                PROP_CONTENTS_POSITION, "Identifier",
                PropertyValueType.PROPERTY_INTEGER,
                0 );
            m_Position.Optional = false;

            m_Procedures = m_ContentsCategory.AddSubCategory( SUB_CAT_CONTENTS_PROCEDURES, "Procedures", 1, 1 );
            // Optional; ApplyNewValue runs it only when IsSpecified(0) holds.
            m_ProcedureOnChange = m_Procedures.AddDataProperty( 
                3, "On change",
                0 );
            m_ProcedureOnChange.Optional = true;
            m_ProcedureOnChange.SetAllowedDimensions( 0, 1, 0 );
            m_ProcedureOnChange.SetAllowedValueTypes( 0, 8 );
        }

        public void DetachNotify()
        {
        }

        /// <summary>
        /// Returns true for every property and index.
        /// </summary>
        public bool IsUserSwitchPropertyInvisible(int propId, int index)
        {
            return true;
        }

        /// <summary>
        /// Background colour, range and position are applied on every call, while orientation,
        /// ticks, increments and the update flag are applied only when IsChanged(0) reports a
        /// change; onlyDataChange is not read.
        /// </summary>
        public void NotifyNewData(int onlyDataChange)
        {
            trackBar.BackColor = Color.FromArgb( m_Container.BackgroundColor );

            if ( m_Orientation.IsChanged( 0 ) )
            {
                string orientation;
                // A failed conversion or an unknown keyword both give Horizontal.
                if ( Variant.ToString( m_Orientation.get_Value( 0 ), out orientation ) )
                {
                    if ( orientation == "Horizontal" )
                    {
                        trackBar.Orientation = Orientation.Horizontal;
                    }
                    else if ( orientation == "Vertical" )
                    {
                        trackBar.Orientation = Orientation.Vertical;
                    }
                    else
                    {
                        trackBar.Orientation = Orientation.Horizontal;
                    }
                }
                else
                {
                    trackBar.Orientation = Orientation.Horizontal;
                }
            }

            if ( m_TickFrequency.IsChanged( 0 ) )
            {
                int freq;
                // These fallbacks for failed conversions match the defaults set in
                // CreatePropertyTree.
                if ( !Variant.ToInt( m_TickFrequency.get_Value( 0 ), out freq ) )
                {
                    freq = 1;
                }
                trackBar.TickFrequency = freq;
            }

            if ( m_TickStyle.IsChanged( 0 ) )
            {
                string style;
                if ( !Variant.ToString( m_TickStyle.get_Value( 0 ), out style ) )
                {
                    style = "";
                }
                if ( style == "No ticks" )
                {
                    trackBar.TickStyle = TickStyle.None;
                }
                else if ( style == "Top/Left" )
                {
                    trackBar.TickStyle = TickStyle.TopLeft;
                }
                else if ( style == "Both" )
                {
                    trackBar.TickStyle = TickStyle.Both;
                }
                else
                {
                    trackBar.TickStyle = TickStyle.BottomRight;
                }
            }

            if ( m_ChangeSmallIncrement.IsChanged( 0 ) )
            {
                int inc;
                if ( !Variant.ToInt( m_ChangeSmallIncrement.get_Value( 0 ), out inc ) )
                {
                    inc = 1;
                }
                trackBar.SmallChange = inc;
            }

            if ( m_ChangeLargeIncrement.IsChanged( 0 ) )
            {
                int inc;
                if ( !Variant.ToInt( m_ChangeLargeIncrement.get_Value( 0 ), out inc ) )
                {
                    inc = 5;
                }
                trackBar.LargeChange = inc;
            }

            // Fallbacks when a property can't be read: range 0 to 10 and position 0.
            int minValue;
            if ( !Variant.ToInt( m_MinValue.get_Value( 0 ), out minValue ) )
            {
                minValue = 0;
            }

            int maxValue;
            if ( !Variant.ToInt( m_MaxValue.get_Value( 0 ), out maxValue ) )
            {
                maxValue = 10;
            }

            int position;
            if ( !Variant.ToInt( m_Position.get_Value( 0 ), out position ) )
            {
                position = 0;
            }

            // Snapshot of the old range and value, taken before any property of the track bar
            // changes.
            int curMin = trackBar.Minimum;
            int curMax = trackBar.Maximum;
            int curPos = trackBar.Value;

            // Reversed bounds are swapped, so min 10 and max 2 become the range 2 to 10.
            if ( minValue > maxValue )
            {
                int temp = minValue;
                minValue = maxValue;
                maxValue = temp;
            }

            // The old value lies outside the new range, so the track bar's value is about to
            // change; the flag makes OnChange skip that event instead of treating it as a user
            // change.
            if ( curPos < minValue )
            {
                curPos = minValue;
                m_PositionChanged = true; // Needed for event handling.
            }
            else if ( curPos > maxValue )
            {
                curPos = maxValue;
                m_PositionChanged = true; // Needed for event handling.
            }

            // Assuming that curMin <= curMax, make sure that the intervals are
            // always legal, so that we can properly set the new values
            if ( maxValue > curMax )
            {
                trackBar.Maximum = maxValue;
            }
            if ( minValue < curMin )
            {
                trackBar.Minimum = minValue;
            }

            // Make sure that position is within its range.
            if ( position < minValue )
            {
                position = minValue;
            }
            if ( position > maxValue)
            {
                position = maxValue;
            }

            trackBar.Value = position;

            // Narrowing happens only after Value is already inside the new range.
            if ( maxValue < curMax )
            {
                trackBar.Maximum = maxValue;
            }
            if ( minValue > curMin )
            {
                trackBar.Minimum = minValue;
            }

            if ( m_ChangeUpdate.IsChanged( 0 ) )
            {
                // A failed conversion turns continuous updates off.
                if ( !Variant.ToBool( m_ChangeUpdate.get_Value( 0 ), out m_ContinuousUpdates ) )
                {
                    m_ContinuousUpdates = false;
                }
            }

            // The slider is disabled when the identifier is specified but can't be updated, since
            // a moved value could not be written back.
            if (m_Position.IsSpecified(0) && !m_Position.Updatable(0)) {
                trackBar.Enabled = false;
            }
            else {
                trackBar.Enabled = true;
            }
        }

        public void PreferredSize(int inputSizeX, int inputSizeY, out int preferredSizeX, out int preferredSizeY)
        {
            // The host's size is kept along the slider's long axis, and the track bar's preferred
            // size is used across it.
            Size size = trackBar.GetPreferredSize( new Size( inputSizeX, inputSizeY ) );
            if ( trackBar.Orientation == Orientation.Horizontal )
            {
                preferredSizeY = size.Height;
                preferredSizeX = inputSizeX;
            }
            else
            {
                preferredSizeX = size.Width;
                preferredSizeY = inputSizeY;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Writes the track bar's value into the identifier only when the stored value can't be
        /// read as an int or differs from it. A ValueChanged event caused by NotifyNewData setting
        /// the same value therefore writes nothing and runs no procedure. The container is notified
        /// only when the procedure runs and Run returns true.
        /// </summary>
        private void ApplyNewValue()
        {
            // Get current value.
            int curValue = trackBar.Value;

            // Get AIMMS value.
            object existingValue = m_Position.get_Value( 0 );
            // Overwritten by the out parameter of Variant.ToInt.
            int oldValue = -1;

            // If there is a new value, update the AIMMS property and notify possible data change.
            if ( !Variant.ToInt( existingValue, out oldValue ) || oldValue != curValue )
            {
                // Written before the procedure runs, so the procedure sees the new value.
                m_Position.put_Value( 0, curValue );

                // Run change procedure if defined.
                if ( m_ProcedureOnChange.IsSpecified( 0 ) )
                {
                    int[] emptyGlobalArgs = new int[0];
                    if ( m_ProcedureOnChange.Run( 0, 0, emptyGlobalArgs, true ) )
                    {
                        m_Container.NotifyObjectDataChange();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Wired to Scroll but empty; every change is handled through ValueChanged.
        /// </summary>
        private void OnScroll(object sender, EventArgs e)
        {
        }

        // This event fires whenever the selection changes 
        private void OnChange(object sender, EventArgs e)
        {
            // This check comes before the flag test, so a pending m_PositionChanged survives a
            // drag and is consumed by the next event that passes it.
            if ( m_Captured && !m_ContinuousUpdates )
            {
                // Do not fire while slider is being manipulated and
                // continuous updates are not desired. This event part will
                // be done after the mouse is released.
                return;
            }

            // This event can be caused by a change of the position property,
            // in which case the event handling should quit.
            if(m_PositionChanged)
            {
                m_PositionChanged = false;
                return;
            }

            // Reached for keyboard changes, for drag steps when continuous updates are on, and
            // after the clamped value set by NotifyNewData.
            ApplyNewValue();
        }

        // The MouseCaptureChanged events occurs when the control is clicked/
        // dragged or when it loses focus (since the mouse then also is released.
        private void OnMouseCaptureChanged(object sender, System.EventArgs e)
        {
        }

        private void TrackbarMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button defers write-back; other buttons leave m_Captured false.
            if ( e.Button == MouseButtons.Left )
            {
                m_Captured = true;
            }
        }

        /// <summary>
        /// Writes the final value once, covering the drag steps that OnChange skipped; with
        /// continuous updates on, ApplyNewValue finds the value equal and does nothing.
        /// </summary>
        private void TrackbarMouseUp( object sender, MouseEventArgs e )
        {
            if ( m_Captured )
            {
                if ( e.Button == MouseButtons.Left )
                {
                    m_Captured = false;
                    ApplyNewValue();
                }
            }
        }

        private void trackBar_PreviewKeyDown( object sender, PreviewKeyDownEventArgs e )
        {
            // Marking Tab as a non-input key leaves focus movement to normal handling; the
            // container is told of the key, with 1 for Shift held and 0 otherwise.
            if ( e.KeyCode == Keys.Tab )
            {
                e.IsInputKey = false;
                m_Container.NotifyKeyPress( (int) Keys.Tab, e.Shift ? 1 : 0 );
            }
        }

        private void trackBar_KeyDown( object sender, KeyEventArgs e )
        {
            // Forwards Tab with the same Shift encoding as the PreviewKeyDown handler.
            if ( e.KeyCode == Keys.Tab )
            {
                m_Container.NotifyKeyPress( (int) Keys.Tab, e.Shift ? 1 : 0 );
            }
        }

        /// <summary>
        /// Disposes the designer component container if it exists, then the base control, which
        /// also disposes child controls such as trackBar.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The track bar fills the whole control, and the handlers that drive write-back are wired
        /// here, so the constructor calls it before it sets the flags.
        /// </summary>
        private void InitializeComponent()
        {
            this.trackBar = new System.Windows.Forms.TrackBar();
            ( (System.ComponentModel.ISupportInitialize) ( this.trackBar ) ).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            this.trackBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBar.Location = new System.Drawing.Point( 0, 0 );
            this.trackBar.Name = "trackBar";
            this.trackBar.Size = new System.Drawing.Size( 421, 100 );
            this.trackBar.TabIndex = 0;
            this.trackBar.Scroll += new System.EventHandler( this.OnScroll );
            this.trackBar.ValueChanged += new System.EventHandler( this.OnChange );
            this.trackBar.KeyDown += new System.Windows.Forms.KeyEventHandler( this.trackBar_KeyDown );
            this.trackBar.MouseCaptureChanged += new System.EventHandler( this.OnMouseCaptureChanged );
            this.trackBar.MouseDown += new System.Windows.Forms.MouseEventHandler( this.TrackbarMouseDown );
            this.trackBar.MouseUp += new System.Windows.Forms.MouseEventHandler( this.TrackbarMouseUp );
            this.trackBar.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler( this.trackBar_PreviewKeyDown );
            // 
            // Slider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.trackBar );
            this.DoubleBuffered = true;
            this.Name = "Slider";
            this.Size = new System.Drawing.Size( 421, 100 );
            ( (System.ComponentModel.ISupportInitialize) ( this.trackBar ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
