/*
 * Hosts a month calendar inside an Aimms container and keeps its selected dates in step with Aimms
 * date identifiers. CreatePropertyTree registers the display and contents properties and keeps
 * their handles in fields, which the other methods then read, so it must run before
 * CheckProperties, NotifyNewData or any user input reaches the control. NotifyNewData pulls
 * changed property values into the calendar and then selects the range given by the begin and end
 * identifiers when it passes the checks. When the user selects dates or presses Enter,
 * HandleNewSelection writes the selection back to those identifiers and runs the on-change
 * procedure. The shared ignoreDateUpdates flag stops a notification that arrives during that
 * write-back from pushing the identifier values back onto the calendar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using AimmsNetContainer;

namespace GalraTia
{
	#region Month View
    /// <summary>
    /// COM-visible user control that the container drives through the IAimmsNetObject members
    /// below.
    /// </summary>
    [ComVisible(true)]
    [Guid("65c1c4e1-db2a-40a1-897e-7d38392613b1")]
    public class MonthView : System.Windows.Forms.UserControl, IAimmsNetObject
	{
        /// <summary>
        /// Only the calendar exists after construction; every property field stays null until the
        /// container calls CreatePropertyTree.
        /// </summary>
        public MonthView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #region Container Registration
        private AimmsNetContainer.IAimmsNetContainer m_Container;
        /// <summary>
        /// Set by HandleNewSelection while it writes identifiers, and read by NotifyNewData to skip
        /// the selection step; both the normal path and the catch clear it again, so one failed
        /// write cannot block later syncs.
        /// </summary>
        private bool ignoreDateUpdates = false;

        /// <summary>
        /// These IDs are handed to the container when properties are created and come back as TabID
        /// and Location in CheckProperties, so changing one changes how the container identifies
        /// that tab or property.
        /// </summary>
        const int MAIN_CATEGORY_DISPLAY = 1000;

        const int PROP_DISPLAY_APPEARANCE_SHOW_TODAY = 1004;
        const int PROP_DISPLAY_APPEARANCE_SHOW_WEEK_NUMBERS = 1005;
        const int PROP_DISPLAY_APPEARANCE_START_OF_WEEK = 1006;
        const int PROP_DISPLAY_APPEARANCE_SCROLL_RATE = 1007;
        const int PROP_DISPLAY_APPEARANCE_SHOW_TODAY_CIRCLE = 1015;

        const int MAIN_CATEGORY_CONTENTS = 2000;

        const int PROP_CONTENTS_IDENTIFIER1 = 2001;
        const int PROP_CONTENTS_IDENTIFIER2 = 2002;
        const int PROP_CONTENTS_MIN_DATE = 2003;
        const int PROP_CONTENTS_MAX_DATE = 2004;
        const int PROP_CONTENTS_MAX_SELECTION_COUNT = 2005;

        const int SUB_CAT_PROCEDURES = 2006;

        const int PROP_PROCEDURE_ON_CHANGE = 2007;

        private IAimmsNetPropertyCategory  m_DisplayCategory= null;
        private IAimmsNetSimpleProperty    m_AppearanceShowToday= null;
        private IAimmsNetSimpleProperty    m_AppearanceShowWeekNumbers= null;
        private IAimmsNetSimpleProperty    m_AppearanceStartOfWeek= null;
        private IAimmsNetSimpleProperty    m_AppearanceScrollRate= null;

        private IAimmsNetPropertyCategory  m_ContentsCategory= null;
        private IAimmsNetSimpleProperty    m_Identifier1= null;
        private IAimmsNetSimpleProperty    m_Identifier2= null;
        private IAimmsNetSimpleProperty    m_MinDate= null;
        private IAimmsNetSimpleProperty    m_MaxDate= null;
        private IAimmsNetSimpleProperty    m_MaxSelectionCount= null;

        private IAimmsNetPropertyCategory  m_Procedures;
        private IAimmsNetDataProperty      m_ProcedureOnChange;
        private IAimmsNetSimpleProperty    m_AppearanceShowTodayCircle= null;

        public int Characteristics
        {
			get
			{
                return 18;
			}
		}

        public int BackGroundColorID
        {
			get
			{
				return 0;
			}
		}

        /// <summary>
        /// Only the Contents tab is validated, and the first failing check returns false with
        /// Location set to the offending property's ID; every other tab passes.
        /// </summary>
        public bool CheckProperties(int TabID, out int Location, out int multiplicity, out string errMessage)
        {
            Location = 0;
            multiplicity = 0;
            errMessage = "";

            if (TabID == MAIN_CATEGORY_CONTENTS)
            {
                if (m_Identifier1.IsSpecified(0) && !m_Identifier1.Updatable(0))
                {
                    errMessage = "The identifier specified for 'Begin date' should be updatable.";
                    Location = PROP_CONTENTS_IDENTIFIER1;
                    multiplicity = 0;
                    return false;
                }
                if (m_Identifier2.IsSpecified(0) && !m_Identifier2.Updatable(0))
                {
                    errMessage = "The identifier specified for 'End date' should be updatable.";
                    Location = PROP_CONTENTS_IDENTIFIER2;
                    multiplicity = 0;
                    return false;
                }

                int maxSelectionCount;
                // A count that is missing, unreadable or 1 or less passes; for example, a count of
                // 3 with no End date fails and points at PROP_CONTENTS_IDENTIFIER2.
                if (m_MaxSelectionCount.IsSpecified(0))
                {
                    // Either non-specified (default: 1)
                    if (Variant.ToInt(m_MaxSelectionCount.get_Value(0), out maxSelectionCount) && maxSelectionCount > 1)
                    {
                        if (!m_Identifier2.IsSpecified(0))
                        {
                            errMessage = "If \"Max. number selections allowed\" is greater than 1, you must specify the \"End date\" property";
                            Location = PROP_CONTENTS_IDENTIFIER2;
                            multiplicity = 0;
                            return false;
                        }
                    }
                }

                DateTime minDate, maxDate;
                // The check runs only when both limits are specified and convert to dates, and
                // equal limits pass because only a first date strictly later than the last is
                // rejected.
                if (m_MinDate.IsSpecified(0) && m_MaxDate.IsSpecified(0) &&
                    Variant.ToDateTime(m_MinDate.get_Value(0), out minDate) &&
                    Variant.ToDateTime(m_MaxDate.get_Value(0), out maxDate))
                {
                    if (minDate > maxDate)
                    {
                        errMessage = "First date allowed should lie before last date allowed.";
                        Location = PROP_CONTENTS_MIN_DATE;
                        multiplicity = 0;
                        return false;
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Builds two main categories, Display and Contents, plus a Procedures subcategory under
        /// Contents, and sets the defaults that ValueOrDefault returns in NotifyNewData when no
        /// value is given.
        /// </summary>
        public void CreatePropertyTree(AimmsNetContainer.IAimmsNetContainer container) 
        {
			m_Container = container;

            m_DisplayCategory = m_Container.AddMainCategory(MAIN_CATEGORY_DISPLAY,"Display");
            m_AppearanceShowToday = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_APPEARANCE_SHOW_TODAY,"Show 'today'",PropertyValueType.ValueTypeINTEGER, 0);
            m_AppearanceShowToday.SetDefault(true);
            m_AppearanceShowTodayCircle = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_APPEARANCE_SHOW_TODAY_CIRCLE, "Show 'today' circle", PropertyValueType.ValueTypeINTEGER, 0);
            m_AppearanceShowTodayCircle.SetDefault(true);
            m_AppearanceShowWeekNumbers = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_APPEARANCE_SHOW_WEEK_NUMBERS,"Show week numbers",PropertyValueType.ValueTypeINTEGER, 0);
            m_AppearanceStartOfWeek = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_APPEARANCE_START_OF_WEEK,"First day of week",PropertyValueType.ValueTypeELEMENT, 0);
            // The keyword order must match the Day array in NotifyNewData, which maps the element
            // index to a weekday with Sunday at 0.
            string[] weekdays = {"Sunday","Monday","Tuesday","Wednesday","Thursday","Friday","Saturday"};
            m_AppearanceStartOfWeek.SetKeywords(weekdays);
            m_AppearanceStartOfWeek.SetDefault("Sunday");
            m_AppearanceScrollRate = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_APPEARANCE_SCROLL_RATE,"Scroll rate",PropertyValueType.ValueTypeELEMENT, 0);
            m_AppearanceScrollRate.SetDefault(1);

            m_ContentsCategory = m_Container.AddMainCategory(MAIN_CATEGORY_CONTENTS,"Contents");
            m_Identifier1 = m_ContentsCategory.AddSimpleProperty(PROP_CONTENTS_IDENTIFIER1,"Begin date",PropertyValueType.ValueTypeDATE, 0);
            // Begin date is the only required date identifier; End date is needed only when more
            // than one date may be selected, which CheckProperties enforces.
            m_Identifier1.Optional = false;
            m_Identifier2 = m_ContentsCategory.AddSimpleProperty(PROP_CONTENTS_IDENTIFIER2,"End date",PropertyValueType.ValueTypeDATE, 0);
            m_MinDate = m_ContentsCategory.AddSimpleProperty(PROP_CONTENTS_MIN_DATE,"First date allowed",PropertyValueType.ValueTypeDATE, 0);
            m_MaxDate = m_ContentsCategory.AddSimpleProperty(PROP_CONTENTS_MAX_DATE,"Last date allowed",PropertyValueType.ValueTypeDATE, 0);
            m_MaxSelectionCount = m_ContentsCategory.AddSimpleProperty(PROP_CONTENTS_MAX_SELECTION_COUNT, "Max. number of dates", PropertyValueType.ValueTypeELEMENT, 0);
            m_MaxSelectionCount.SetDefault(1);

            // HandleNewSelection runs the On change procedure only when it is specified and a
            // selection write actually changed an identifier.
            m_Procedures = m_ContentsCategory.AddSubCategory(SUB_CAT_PROCEDURES,"Procedures", 1, 1);
            m_ProcedureOnChange = m_Procedures.AddDataProperty(3,"On change", 0);
            m_ProcedureOnChange.Optional = true;
            m_ProcedureOnChange.SetAllowedDimensions(0,0,0);
            m_ProcedureOnChange.SetAllowedValueTypes(0, 8);

		}

        public bool IsUserSwitchPropertyInvisible(int propId, int index)
        {
            return false;
        }

        public void DetachNotify()
        {
        }
        #endregion
        
        /// <summary>
        /// Each display property is applied only when the container reports it changed, but the
        /// selection count and the selection itself are re-evaluated on every call.
        /// </summary>
        public void NotifyNewData(int onlyDataChanged) 
        {
            bool showFlag;

            // The local name showFlag holds the "Show 'today'" and week-number flags here; an
            // unreadable value falls back to the calendar's usual look.
            if (m_AppearanceShowToday.IsChanged(0))
            {
                // An unreadable value keeps the calendar's normal look: today shown and today
                // circle shown, week numbers hidden.
                if (!Variant.ToBool(m_AppearanceShowToday.ValueOrDefault(0), out showFlag))
                {
                    showFlag = true;
                }
                m_MonthCalendar.ShowToday = showFlag;
            }

            bool showTodayCircle;

            if(m_AppearanceShowTodayCircle.IsChanged(0))
            {
                if(!Variant.ToBool(m_AppearanceShowTodayCircle.ValueOrDefault(0), out showTodayCircle))
                {
                    showTodayCircle = true;
                }
                m_MonthCalendar.ShowTodayCircle = showTodayCircle;
            }

            if (m_AppearanceShowWeekNumbers.IsChanged(0))
            {
                if (!Variant.ToBool(m_AppearanceShowWeekNumbers.ValueOrDefault(0), out showFlag))
                {
                    showFlag = false;
                }
                m_MonthCalendar.ShowWeekNumbers = showFlag;
            }

            if (m_AppearanceStartOfWeek.IsChanged(0))
            {
                int startOfWeek;
                if (!Variant.ToInt(m_AppearanceStartOfWeek.ValueOrDefault(0), out startOfWeek))
                {
                    startOfWeek = 0;
                }
                Day[] days = {Day.Sunday,Day.Monday,Day.Tuesday,Day.Wednesday,Day.Thursday,Day.Friday,Day.Saturday};
                // The modulo keeps an index of 7 or more inside the array; for example, 8 % 7 = 1
                // selects Monday.
                m_MonthCalendar.FirstDayOfWeek = days[startOfWeek % 7];
            }

            if (m_AppearanceScrollRate.IsChanged(0))
            {
                int scrollRate;
                if (!Variant.ToInt(m_AppearanceScrollRate.ValueOrDefault(0), out scrollRate))
                {
                    scrollRate = 1;
                }
                m_MonthCalendar.ScrollChange = scrollRate;
            }

            if (m_MinDate.IsChanged(0))
            {
                DateTime mindate;
                if (Variant.ToDateTime(m_MinDate.get_Value(0), out mindate))
                {
                    // A first date after the old last date would be refused; the last date is set below.
                    if (mindate.Date > m_MonthCalendar.MaxDate) m_MonthCalendar.MaxDate = mindate.Date;
                    m_MonthCalendar.MinDate = mindate.Date;
                }
                else
                {
                    // An unreadable first date resets the lower limit to 1753-01-01, the earliest
                    // date the WinForms calendar accepts; the upper fallback below, 9998-12-31, is
                    // its latest.
                    m_MonthCalendar.MinDate = new DateTime(1753,1,1);
                }
            }

            if (m_MaxDate.IsChanged(0))
            {
                DateTime maxdate;
                if (Variant.ToDateTime(m_MaxDate.get_Value(0), out maxdate))
                {
                    m_MonthCalendar.MaxDate = maxdate.Date;
                }
                else
                {
                    m_MonthCalendar.MaxDate = new DateTime(9998,12,31);
                }
            }

            {
                // Applied on every call, so selectRange below always follows the current property
                // value; an unreadable count falls back to a single date.
                int maxSelectionCount;
                if (!Variant.ToInt(m_MaxSelectionCount.ValueOrDefault(0), out maxSelectionCount))
                {
                    maxSelectionCount = 1;
                }
                m_MonthCalendar.MaxSelectionCount = maxSelectionCount;
            }

            // With a single-date limit, the End date identifier is ignored and the range collapses
            // to the begin date.
            bool selectRange = (m_MonthCalendar.MaxSelectionCount > 1);
            if (!ignoreDateUpdates)
            {
                bool illegalValues = false;
                DateTime startDate;
                if (!Variant.ToDateTime(m_Identifier1.get_Value(0), out startDate))
                {
                    // If the begin identifier cannot be read, the calendar's own current start is
                    // used, so the range check below compares the calendar against itself.
                    startDate = m_MonthCalendar.SelectionStart;
                }
                startDate = startDate.Date;

                DateTime endDate;
                if (!selectRange)
                {
                    endDate = startDate;
                }
                else
                {
                    if (!Variant.ToDateTime(m_Identifier2.get_Value(0), out endDate))
                    {
                        endDate = startDate;
                    }
                    endDate = endDate.Date;
                }

                DateTime minDate = m_MonthCalendar.MinDate;
                DateTime maxDate = m_MonthCalendar.MaxDate;
                // The longest allowed range ends MaxSelectionCount - 1 days after the start; for
                // example, a start of 10 March with a count of 7 gives a limit of 16 March, so an
                // end of 17 March is rejected.
                DateTime endDateLimit = startDate.AddDays(m_MonthCalendar.MaxSelectionCount - 1);

                // Check selection
                if (startDate > endDate)
                {
                    // An illegal range leaves the calendar's current selection in place and does
                    // not correct the identifiers in Aimms.
                    illegalValues = true;
                }
                else if (endDate > endDateLimit)
                {
                    illegalValues = true;
                }
                else if (startDate < minDate)
                {
                    illegalValues = true;
                }
                else if (endDate > maxDate)
                {
                    illegalValues = true;
                }

                // Select new range
                if (!illegalValues)
                {
                    try
                    {
                        // Any exception the calendar throws while setting this range is swallowed,
                        // which also leaves the previous selection in place.
                        m_MonthCalendar.SelectionRange = new SelectionRange(startDate, endDate);
                    }
                    catch
                    {}
                }
            }

            // A zero argument marks a notification that is not a pure data change, and only such
            // calls enable the calendar.
            if (onlyDataChanged == 0)
            {
                m_MonthCalendar.Enabled = true;
            }
        }

        public void PreferredSize(int inputSizeX, int inputSizeY, out int preferredSizeX, out int preferredSizeY)
        {
            preferredSizeX = inputSizeX;
            preferredSizeY = inputSizeY;
        }

        private void OnDateChanged(object sender, System.Windows.Forms.DateRangeEventArgs e)
        {
            // Placeholder; may be needed if the same Aimms identifier will be changed while navigating
        }

        // Called from windows events
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter first commits the highlighted selection to Aimms and then forwards the key to
            // the container with a modifier of 0.
            if (e.KeyChar == '\r')
            {
                // Enter - select active date
                HandleNewSelection();

                // Notify Aimms that a close is requested
                m_Container.NotifyKeyPress((int)Keys.Enter, 0);
            }
            else       
                if (e.KeyChar == '\t')
            {
                // Tab
                m_Container.NotifyKeyPress((int)Keys.Tab, ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)?1:0);            
                // The Tab key is marked as handled so the calendar does not process it as well;
                // the container receives it with 1 when Shift is held.
                e.Handled=true;
            }
        }

        // Called from windows events
        private void OnDateSelected(object sender, System.Windows.Forms.DateRangeEventArgs e)
        {
            HandleNewSelection();
        }

        // Can be called from various places, like if user presses enter in datepicker, or clicks outside selected range
        private void HandleNewSelection()
        {
            // Each bound is compared with its identifier, and only the bounds that differ are
            // written. For example, identifiers holding 1–3 March against a new selection of 1–5
            // March write only the end date. An unspecified or unreadable identifier takes the
            // calendar's own value, so it is never written.
            try
            {
                DateTime begin = m_MonthCalendar.SelectionStart;
                if (m_Identifier1.IsSpecified(0) && !Variant.ToDateTime(m_Identifier1.get_Value(0), out begin))
                {
                    begin = m_MonthCalendar.SelectionStart;
                }

                DateTime end = m_MonthCalendar.SelectionEnd;
                if (m_Identifier2.IsSpecified(0) && !Variant.ToDateTime(m_Identifier2.get_Value(0), out end))
                {
                    end = m_MonthCalendar.SelectionEnd;
                }

                // Write selection to Aimms
                bool hasChanged = false;

                // We've just manuall selected a new range. Ignore updates to avoid extra round-trip
                ignoreDateUpdates = true;

                if (begin != m_MonthCalendar.SelectionStart)
                {
                    hasChanged = true;
                    // The calendar's selection, not the value read from the identifier, is what is
                    // stored in Aimms.
                    m_Identifier1.put_Value(0, m_MonthCalendar.SelectionStart);
                }
                if (end != m_MonthCalendar.SelectionEnd)
                {
                    hasChanged = true;
                    m_Identifier2.put_Value(0, m_MonthCalendar.SelectionEnd);
                }

                // The catch below resets this flag too when put_Value throws.
                ignoreDateUpdates = false;

                if (hasChanged)
                {
                    // Selection has changed; user selected a new date
                    if (m_ProcedureOnChange.IsSpecified(0))
                    {
                        // The procedure runs at most once per selection and only after at least
                        // one identifier was written.
                        m_ProcedureOnChange.Run(0, 0, new int[0], true);
                    }
                }
            }
            catch
            {
                // A failed write or a failed procedure run ends here silently; the only recovery
                // is clearing the flag so NotifyNewData can sync again.
                ignoreDateUpdates = false;
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container's components and then the control itself through the
			// base class.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_MonthCalendar = new System.Windows.Forms.MonthCalendar();
            this.SuspendLayout();
            // 
            // m_MonthCalendar
            // 
            this.m_MonthCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_MonthCalendar.Location = new System.Drawing.Point(0, 0);
            this.m_MonthCalendar.Name = "m_MonthCalendar";
            this.m_MonthCalendar.TabIndex = 0;
            this.m_MonthCalendar.DateChanged += new System.Windows.Forms.DateRangeEventHandler(this.OnDateChanged);
            this.m_MonthCalendar.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.OnDateSelected);
            this.m_MonthCalendar.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            // 
            // MonthView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_MonthCalendar);
            this.Name = "MonthView";
            this.Size = new System.Drawing.Size(260, 226);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion
        /// <summary>
        /// Created in InitializeComponent, which the constructor calls, so every method can use it
        /// before any container call arrives.
        /// </summary>
        private MonthCalendar m_MonthCalendar;


	}
    #endregion

}
