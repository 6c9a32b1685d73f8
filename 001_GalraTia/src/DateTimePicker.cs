/*
 * Wraps a Windows Forms date/time picker as a control for a host reached through the
 * AimmsNetContainer interfaces. The host must call CreatePropertyTree first: it registers the
 * Display and Contents properties and keeps each handle in a field, and CheckProperties,
 * NotifyNewData and OnValueChanged read those fields. NotifyNewData pushes host state into the
 * picker: the style, the font, a format string and the value clamped to the allowed range. The
 * format comes from predefined keyword choices or from a %-pattern, which
 * CheckCustomDateTimeFormat validates and GetNextSpecifier translates. OnValueChanged writes user
 * picks back and runs the on-change procedure, and Tab presses are passed to the host.
 */
namespace GalraTia
{
  using System;
  using System.Runtime.InteropServices;
  using System.ComponentModel;
  using System.Collections;
  using System.Windows.Forms;
  using System.Drawing;
  using System.Drawing.Imaging;
  using AimmsNetContainer;

  /// <summary>
  /// Wrapper of the control Microsoft.
  /// </summary>
  [ComVisibleAttribute(true)]
  [GuidAttribute("14d5fb8e-c7fc-4f24-9c72-c6430582de22")]
  public class DateTimePicker : System.Windows.Forms.UserControl, AimmsNetContainer.IAimmsNetObject
  {
    // Unique identifiers of property categories, properties, data properties, sets of set properties and members of sets.
    // These identifiers must be unique within their domain. To satisfy leading IDE's a unique identifier is chosen.
    // If the IDE requires seperate identifiers these constants could be different.
    private const int MAIN_CATEGORY_DISPLAY                        = 1000;
    /// <summary>
    /// Ids under the Display category. Each one is passed to AddMainCategory, AddSubCategory or
    /// AddSimpleProperty in CreatePropertyTree. Some reappear as switch ids in LinkToSwitchProperty
    /// or as the Location reported by CheckProperties, so every value must stay distinct.
    /// </summary>
    private const int PROP_DISPLAY_CONTROL_TYPE                    = 1001;
    private const int SUB_CAT_DISPLAY_DATE_FORMAT                  = 1008;
    /// <summary>
    /// Switch whose keyword position, counted from 0, picks which of the nine format properties
    /// below NotifyNewData reads. LinkToSwitchProperty counts the same positions from 1.
    /// </summary>
    private const int PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME      = 1009;
    private const int PROP_DISPLAY_DATE_FORMAT_DFMF                = 1010;
    private const int PROP_DISPLAY_DATE_FORMAT_DFMA                = 1011;
    private const int PROP_DISPLAY_DATE_FORMAT_DF                  = 1012;
    private const int PROP_DISPLAY_DATE_FORMAT_DAMF                = 1013;
    private const int PROP_DISPLAY_DATE_FORMAT_DAMA                = 1014;
    private const int PROP_DISPLAY_DATE_FORMAT_DA                  = 1015;
    private const int PROP_DISPLAY_DATE_FORMAT_MF                  = 1016;
    private const int PROP_DISPLAY_DATE_FORMAT_MA                  = 1017;
    private const int PROP_DISPLAY_DATE_FORMAT_NONE                = 1018;
    private const int SUB_CAT_DISPLAY_TIME_FORMAT                  = 1019;
    /// <summary>
    /// Switch for the time part. The hour format, leading-zero and seconds properties all link to
    /// it.
    /// </summary>
    private const int PROP_DISPLAY_TIME_FORMAT_SHOW                = 1020;
    private const int PROP_DISPLAY_TIME_FORMAT_HOUR_FORMAT         = 1021;
    private const int PROP_DISPLAY_TIME_FORMAT_SHOW_HOUR_LEADING_ZERO = 1022;
    private const int PROP_DISPLAY_TIME_FORMAT_SHOW_SECONDS        = 1023;
    /// <summary>
    /// Predefined/custom switch. The custom pattern, the day/month switch and the time sub-category
    /// are all linked to this id.
    /// </summary>
    private const int PROP_DISPLAY_USE_PREDEFINED_DATETIME_FORMAT  = 1024;
    private const int PROP_DISPLAY_CUSTOM_DATETIME_FORMAT          = 1025;
    private const int PROP_DISPLAY_FONT                            = 1026;

    /// <summary>
    /// Ids under the Contents category. PROP_VALUE and PROP_MIN_VALUE also serve as the Location
    /// that CheckProperties reports.
    /// </summary>
    private const int MAIN_CATEGORY_CONTENTS                       = 2000;
    private const int PROP_VALUE                                   = 2001;
    private const int PROP_MIN_VALUE                               = 2002;
    private const int PROP_MAX_VALUE                               = 2003;

    /// <summary>
    /// Sub-category id for the procedure properties created at the end of CreatePropertyTree.
    /// </summary>
    private const int SUB_CAT_CONTENTS_PROCEDURES                  = 2004;
    private const int PROP_CONTENTS_PROCEDURES_ON_CHANGE           = 2005;

    /// <summary>
    /// The picker's own MinDate and MaxDate as created by InitializeComponent, captured in the
    /// constructor. NotifyNewData falls back to them when the allowed-date identifiers are missing
    /// or too early, and it reuses the minimum while it temporarily widens the range.
    /// </summary>
    private DateTime                             m_DefaultMinDate;
    private DateTime                             m_DefaultMaxDate;
    /// <summary>
    /// Host container given to CreatePropertyTree. The key handlers and OnValueChanged call back
    /// into it.
    /// </summary>
    private IAimmsNetContainer                   m_Container;
    private IAimmsNetPropertyCategory            m_DisplayCategory;
    /// <summary>
    /// These property handles stay null until CreatePropertyTree fills them. CheckProperties,
    /// NotifyNewData and OnValueChanged read them without a null check.
    /// </summary>
    private IAimmsNetSimpleProperty              m_DisplayFont;

    private IAimmsNetSimpleProperty              m_ControlType;

    private IAimmsNetPropertyCategory            m_DisplayDateFormat;
    private IAimmsNetSimpleProperty              m_DisplayUsePredefinedDateTimeFormat;
    private IAimmsNetSimpleProperty              m_DisplayCustomDateTimeFormat;
    /// <summary>
    /// Nine-keyword switch. Its selected position chooses one of m_DisplayDateFormatDFMF through
    /// m_DisplayDateFormatNone, in that order.
    /// </summary>
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDayMonthName;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDFMF;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDFMA;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDF;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDAMF;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDAMA;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatDA;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatMF;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatMA;
    private IAimmsNetSimpleProperty              m_DisplayDateFormatNone;

    private IAimmsNetPropertyCategory            m_DisplayTimeFormat;
    /// <summary>
    /// Yes/No keyword properties. In NotifyNewData a value of 0 means the first keyword, Yes.
    /// </summary>
    private IAimmsNetSimpleProperty              m_DisplayTimeFormatShow;
    private IAimmsNetSimpleProperty              m_DisplayTimeFormatHourFormat;
    private IAimmsNetSimpleProperty              m_DisplayTimeFormatShowHourLeadingZero;
	private IAimmsNetSimpleProperty              m_DisplayTimeFormatShowSeconds;

    private IAimmsNetPropertyCategory            m_ContentsCategory;
    /// <summary>
    /// Identifier bound to the picker. It is required and must be updatable. It receives clamped
    /// values from NotifyNewData and user picks from OnValueChanged.
    /// </summary>
    private IAimmsNetSimpleProperty              m_Value;
    /// <summary>
    /// Optional bounds. A value that cannot be read, or one on or before the guard date in
    /// NotifyNewData, leaves the picker's default bound in place.
    /// </summary>
    private IAimmsNetSimpleProperty              m_MinValue;
    private IAimmsNetSimpleProperty              m_MaxValue;
		
	  private IAimmsNetPropertyCategory            m_Procedures;
	  /// <summary>
	  /// Procedure that OnValueChanged runs after a user change has been written to m_Value.
	  /// </summary>
	  private IAimmsNetDataProperty                m_ProcedureOnChange;

    /// <summary>
    /// Last picker value handled by OnValueChanged, so a repeated ValueChanged for the same date is
    /// ignored.
    /// </summary>
    private DateTime                             m_LastDate;

    private System.ComponentModel.IContainer     components;
    /// <summary>
    /// The hosted picker. It is docked to fill the whole user control.
    /// </summary>
    private System.Windows.Forms.DateTimePicker  m_DateTimePicker;

    /// <summary>
    /// Constructor of the DateTimePicker.
    /// </summary>
    public DateTimePicker()
    {
      // Must run first because it creates m_DateTimePicker, whose bounds the next lines read.
      InitializeComponent();
      
      // These are the picker's bounds before any identifier has narrowed them.
      m_DefaultMinDate = m_DateTimePicker.MinDate;
      m_DefaultMaxDate = m_DateTimePicker.MaxDate;
      // OnValueChanged compares each new picker value with this one, so it starts at the picker's
      // minimum.
      m_LastDate = m_DateTimePicker.MinDate;
    } // Constructor

    /// <summary>
    /// Id of the background color property for child controls.
    /// </summary>
    public int BackGroundColorID
    {
      get
      {
        return 0;
      } // get
    } // BackGroundColorID

    /// <summary>
    /// Flags to fine-tune the behavior of the control.
    /// </summary>
    public int Characteristics
    {
      get
      {
        return 18;
      } // get
    } // Characteristics

    /// <summary>
    /// CheckProperties is called when checking properties in the Application Model Development Kit.
    /// </summary>
    /// <param name="TabID">The ID of the property tab to be checked.</param>
    /// <param name="Location">The location of the property. See Reference.</param>
    /// <param name="multiplicity">If location then this is the multiplicity number of the property.</param>
    /// <param name="errMessage">If the property is wrong, this string contains a message that is presented to the user.</param>
    /// <returns></returns>
    public bool CheckProperties ( int TabID, out int Location, out int multiplicity, out string errMessage )
    {
      // C# requires the out values to be set before any return. These are the values reported when
      // every check passes.
      Location = 0;
      multiplicity = 0;
      errMessage = "";
      // Only the tab being checked is validated. Tabs other than Contents and Display always pass.
      if ( TabID == MAIN_CATEGORY_CONTENTS )
      {
        DateTime firstDate;
        DateTime lastDate;
        // OnValueChanged writes the picked date back through put_Value, so a bound identifier that
        // cannot be updated is rejected.
        if ( m_Value.IsSpecified(0) && !m_Value.Updatable(0) )
        {
          errMessage = "The identifier you specified should be updatable";
          Location = PROP_VALUE;
          multiplicity = 0;
          return false;
        } // if

        // Reported only when both bounds are specified and both convert to dates. If either
        // conversion fails, the pair is accepted here.
        if ( m_MinValue.IsSpecified(0) && m_MaxValue.IsSpecified(0)
          && Variant.ToDateTime(m_MinValue.get_Value(0), out firstDate)
          && Variant.ToDateTime(m_MaxValue.get_Value(0), out lastDate)
          && firstDate > lastDate)
        {
          errMessage = "First date allowed should lie before last date allowed.";
          Location = PROP_MIN_VALUE;
          multiplicity = 0;
          return false;
        }
      } // if
      else if ( TabID == MAIN_CATEGORY_DISPLAY ) 
      {
        string val;
        // The custom pattern is validated only in custom mode, that is, when the switch reads
        // exactly No.
        if (Variant.ToString(m_DisplayUsePredefinedDateTimeFormat.ValueOrDefault(0), out val) && val=="No")
        {
          // If the pattern cannot be read as a string, nothing is checked here. NotifyNewData then
          // uses its own built-in pattern instead.
          if (Variant.ToString(m_DisplayCustomDateTimeFormat.get_Value(0), out val))
          { 
            // Null means the pattern passed. Any message goes straight to the host together with
            // the id of the custom-format property.
            errMessage = CheckCustomDateTimeFormat(val);
            if (errMessage != null)
            {
              Location = PROP_DISPLAY_CUSTOM_DATETIME_FORMAT;
              multiplicity = 0;
              return false;
            } // if
          } // if
        } // if
      } // if
      return true;
    } // CheckProperties
    
    /// <summary>
    /// Create the individual tabs and their properties.
    /// </summary>
    /// <param name="container">The fill-in property container.</param>
    public void CreatePropertyTree ( IAimmsNetContainer container )
    {
      // Kept for the host callbacks made by the key handlers and OnValueChanged.
      m_Container = container;
      // Shared keyword list: position 0 is Yes and position 1 is No. NotifyNewData compares
      // against these positions or against the text No.
      string[] yesNo = { "Yes", "No" };

      m_DisplayCategory = m_Container.AddMainCategory(MAIN_CATEGORY_DISPLAY, "Display");

            // The font value is applied to the picker on every NotifyNewData call, whether or not
            // it changed.
            m_DisplayFont = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_FONT, "Font", PropertyValueType.PropertyValue_Font, 1);

      {
        // NotifyNewData compares its string value with the text Spin button. Any other text gives
        // the dropdown calendar.
        m_ControlType = m_DisplayCategory.AddSimpleProperty(PROP_DISPLAY_CONTROL_TYPE, "Control type", PropertyValueType.PropertyValue_String, 1);
        string[] typeKeywords = {"Spin button", "Dropdown calendar"};
        m_ControlType.SetKeywords(typeKeywords);
        m_ControlType.SetDefault(typeKeywords[1]);
      }

      {
        m_DisplayDateFormat                     = m_DisplayCategory.AddSubCategory(          SUB_CAT_DISPLAY_DATE_FORMAT,                      "Date format",                   1, 1);
        {
          // Yes/No switch between the predefined keyword formats and a free %-pattern. The default
          // is Yes.
          m_DisplayUsePredefinedDateTimeFormat  = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_USE_PREDEFINED_DATETIME_FORMAT,		"Use predefined date/time format",	PropertyValueType.PropertyValue_String, 1);
          m_DisplayUsePredefinedDateTimeFormat.SetKeywords(yesNo);
          m_DisplayUsePredefinedDateTimeFormat.SetDefault(yesNo[0]);
          // Pattern checked by CheckCustomDateTimeFormat and translated by GetNextSpecifier. It is
          // visible only while the switch above holds its second keyword, No.
          m_DisplayCustomDateTimeFormat         = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_CUSTOM_DATETIME_FORMAT,				"Custom date/time format",       PropertyValueType.PropertyValue_String, 0);
          m_DisplayCustomDateTimeFormat.LinkToSwitchProperty(PROP_DISPLAY_USE_PREDEFINED_DATETIME_FORMAT, new int[] {2});
          {
            // The default keywords[8] agrees with the fallback value 8 in NotifyNewData; both mean
            // (None)/1.
            m_DisplayDateFormatDayMonthName       = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME,          "Day/month name",                PropertyValueType.PropertyValue_Keywords,1);
            string[] keywords    = { "Monday/January", "Monday/Jan", "Monday/1", "Mon/January", "Mon/Jan", "Mon/1", "(None)/January", "(None)/Jan", "(None)/1" };
            m_DisplayDateFormatDayMonthName.SetKeywords(keywords);
            m_DisplayDateFormatDayMonthName.SetDefault(   keywords[8]);         
            // Shown only for the first keyword, Yes, of the predefined switch.
            m_DisplayDateFormatDayMonthName.LinkToSwitchProperty(PROP_DISPLAY_USE_PREDEFINED_DATETIME_FORMAT, new int[] {1});
            // Each of the nine format properties is linked to one position of the day/month-name
            // switch, 1 to 9. NotifyNewData reads the same property under case 0 to 8.
            m_DisplayDateFormatDFMF               = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DFMF,                    "Monday/January format",         PropertyValueType.PropertyValue_Keywords,1);
            // Keyword order must match the case order in NotifyNewData: position 0 here is case 0
            // there, and likewise for every list below.
            string[] dateFMF     = { "Monday, January 3, 2000", "Monday, January 03, 2000", "Monday, 3 January, 2000", "Monday, 03 January, 2000" };           
            m_DisplayDateFormatDFMF.SetKeywords(dateFMF);
            m_DisplayDateFormatDFMF.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {1});
            m_DisplayDateFormatDFMA               = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DFMA,                    "Monday/Jan format",             PropertyValueType.PropertyValue_Keywords,1);
            string[] dateFMA     = { "Monday, Jan 3, 2000", "Monday, Jan 03, 2000", "Monday, 3 Jan, 2000", "Monday, 03 Jan, 2000" };           
            m_DisplayDateFormatDFMA.SetKeywords(dateFMA);
            m_DisplayDateFormatDFMA.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {2});
            m_DisplayDateFormatDF                 = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DF,                      "Monday/1 format  ",             PropertyValueType.PropertyValue_Keywords,1);
            // Twelve numeric layouts that pair with cases 0 to 11 of the matching switch in
            // NotifyNewData. For example, position 7 here becomes dddd',' yyyy'/'MM'/'dd.
            string[] dateNF      = { "Monday, 1/31/2000", "Monday, 01/31/2000", "Monday, 31/1/2000", "Monday, 31/01/2000", "Monday, 31-1-2000", "Monday, 31-01-2000",
                                     "Monday, 2000/1/31", "Monday, 2000/01/31", "Monday, 2000/31/1", "Monday, 2000/31/01", "Monday, 2000-31-1", "Monday, 2000-31-01" };           
            m_DisplayDateFormatDF.SetKeywords(dateNF);
            m_DisplayDateFormatDF.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {3});
            m_DisplayDateFormatDAMF               = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DAMF,                    "Mon/January format",            PropertyValueType.PropertyValue_Keywords,1);
            string[] dayFMF      = { "Mon, January 3, 2000", "Mon, January 03, 2000", "Mon, 3 January, 2000", "Mon, 03 January, 2000" };           
            m_DisplayDateFormatDAMF.SetKeywords(dayFMF);
            m_DisplayDateFormatDAMF.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {4});
            m_DisplayDateFormatDAMA               = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DAMA,                    "Mon/Jan format",                PropertyValueType.PropertyValue_Keywords,1);
            string[] dayFMA      = { "Mon, Jan 3, 2000", "Mon, Jan 03, 2000", "Mon, 3 Jan, 2000", "Mon, 03 Jan, 2000" };           
            m_DisplayDateFormatDAMA.SetKeywords(dayFMA);
            m_DisplayDateFormatDAMA.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {5});
            m_DisplayDateFormatDA                 = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_DA,                      "Mon/1 format",                  PropertyValueType.PropertyValue_Keywords,1);
            string[] dayNF       = { "Mon, 1/31/2000", "Mon, 01/31/2000", "Mon, 31/1/2000", "Mon, 31/01/2000", "Mon, 31-1-2000", "Mon, 31-01-2000",
                                     "Mon, 2000/1/31", "Mon, 2000/01/31", "Mon, 2000/31/1", "Mon, 2000/31/01", "Mon, 2000-31-1", "Mon, 2000-31-01" };           
            m_DisplayDateFormatDA.SetKeywords(dayNF);
            m_DisplayDateFormatDA.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {6});
            m_DisplayDateFormatMF                 = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_MF,                      "None/January format",            PropertyValueType.PropertyValue_Keywords,1);
            string[] noneFMF     = { "January 3, 2000", "January 03, 2000", "3 January, 2000", "03 January, 2000" };           
            m_DisplayDateFormatMF.SetKeywords(noneFMF);
            m_DisplayDateFormatMF.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {7});
            m_DisplayDateFormatMA                 = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_MA,                      "None/Jan format",                PropertyValueType.PropertyValue_Keywords,1);
            string[] noneFMA     = { "Jan 3, 2000", "Jan 03, 2000", "3 Jan, 2000", "03 Jan, 2000" };           
            m_DisplayDateFormatMA.SetKeywords(noneFMA);
            m_DisplayDateFormatMA.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {8});
            m_DisplayDateFormatNone               = m_DisplayDateFormat.AddSimpleProperty(      PROP_DISPLAY_DATE_FORMAT_NONE,                    "None/1 format",                  PropertyValueType.PropertyValue_Keywords,1);
            string[] noneNF      = { "1/31/2000", "01/31/2000", "31/1/2000", "31/01/2000", "31-1-2000", "31-01-2000",
                                     "2000/1/31", "2000/01/31", "2000/31/1", "2000/31/01", "2000-31-1", "2000-31-01" };           
            m_DisplayDateFormatNone.SetKeywords(noneNF);
            m_DisplayDateFormatNone.LinkToSwitchProperty(PROP_DISPLAY_DATE_FORMAT_DAY_MONTH_NAME, new int[] {9});
          }
        }
        {
          // The whole time sub-category is shown only in predefined mode. A custom pattern carries
          // its own time specifiers instead.
          m_DisplayTimeFormat                   = m_DisplayCategory.AddSubCategory(          SUB_CAT_DISPLAY_TIME_FORMAT, "Time format", 1, 1);
          m_DisplayTimeFormat.LinkToSwitchProperty(PROP_DISPLAY_USE_PREDEFINED_DATETIME_FORMAT, new int[] {1});
          m_DisplayTimeFormatShow               = m_DisplayTimeFormat.AddSimpleProperty(      PROP_DISPLAY_TIME_FORMAT_SHOW,                    "Show time component",            PropertyValueType.PropertyValue_Keywords,1);
          m_DisplayTimeFormatShow.SetKeywords(yesNo);
          // The default is No, so predefined formats show only the date until the user turns the
          // time on.
          m_DisplayTimeFormatShow.SetDefault(yesNo[1]);

          m_DisplayTimeFormatHourFormat         = m_DisplayTimeFormat.AddSimpleProperty(      PROP_DISPLAY_TIME_FORMAT_HOUR_FORMAT,             "Hour format",                    PropertyValueType.PropertyValue_Keywords,1);
          string[] hourFormat                   = { "24-hour", "AM/PM" };           
          m_DisplayTimeFormatHourFormat.SetKeywords(hourFormat);
          m_DisplayTimeFormatHourFormat.SetDefault(hourFormat[0]);
          // Hour format, leading zero and seconds appear only while Show time component is Yes.
          m_DisplayTimeFormatHourFormat.LinkToSwitchProperty(PROP_DISPLAY_TIME_FORMAT_SHOW, new int[] {1});
          m_DisplayTimeFormatShowHourLeadingZero= m_DisplayTimeFormat.AddSimpleProperty(      PROP_DISPLAY_TIME_FORMAT_SHOW_HOUR_LEADING_ZERO,  "Show hour leading zero",        PropertyValueType.PropertyValue_Keywords,1);
          m_DisplayTimeFormatShowHourLeadingZero.SetKeywords(yesNo);
          m_DisplayTimeFormatShowHourLeadingZero.SetDefault(yesNo[1]);
          m_DisplayTimeFormatShowHourLeadingZero.LinkToSwitchProperty(PROP_DISPLAY_TIME_FORMAT_SHOW, new int[] {1});
          m_DisplayTimeFormatShowSeconds        = m_DisplayTimeFormat.AddSimpleProperty(      PROP_DISPLAY_TIME_FORMAT_SHOW_SECONDS,            "Show seconds",                   PropertyValueType.PropertyValue_Keywords,1);
          m_DisplayTimeFormatShowSeconds.SetKeywords(yesNo);
          m_DisplayTimeFormatShowSeconds.SetDefault(yesNo[1]);
          m_DisplayTimeFormatShowSeconds.LinkToSwitchProperty(PROP_DISPLAY_TIME_FORMAT_SHOW, new int[] {1});
        }
      }

      m_ContentsCategory = m_Container.AddMainCategory(MAIN_CATEGORY_CONTENTS, "Contents");
      // Required identifier. CheckProperties additionally demands that it be updatable.
      m_Value = m_ContentsCategory.AddSimpleProperty(PROP_VALUE, "Identifier", PropertyValueType.PropertyValue_Identifier, 0);
      m_Value.Optional = false;

      // Range identifiers are optional. CheckProperties compares them only when both are given.
      m_MinValue = m_ContentsCategory.AddSimpleProperty(PROP_MIN_VALUE, "First date allowed", PropertyValueType.PropertyValue_Identifier, 0);

      m_MaxValue = m_ContentsCategory.AddSimpleProperty(PROP_MAX_VALUE, "Last date allowed", PropertyValueType.PropertyValue_Identifier, 0);
		    
		  m_Procedures = m_ContentsCategory.AddSubCategory(SUB_CAT_CONTENTS_PROCEDURES, "Procedures", 1, 1);	

	    // Optional procedure that OnValueChanged runs after it writes a user pick.
	    m_ProcedureOnChange = m_Procedures.AddDataProperty(3, "On change", 0);
	    m_ProcedureOnChange.Optional = true;
	    m_ProcedureOnChange.SetAllowedDimensions(0, 1, 0);
	    m_ProcedureOnChange.SetAllowedValueTypes(0, 8);
    } // CreatePropertyTree

    /// <summary>
    /// DetachNotify is called whenever the inspected object in the GUI-Builder of the host application is changed by the user.
    /// </summary>
    public void DetachNotify()
    {
    } // DetachNotify

    /// <summary>
    /// This function is called to determine whether a switch property is invisible or not.
    /// </summary>
    /// <param name="propId">The id of the switch property</param>
    /// <param name="index">The multiplicity of the switch property</param>
    /// <returns>A boolean which indicates if a switch property is invisible or not</returns>
    public bool IsUserSwitchPropertyInvisible(int propId, int index)
    {
      // The control itself never hides a switch property. Visibility follows only the links set in
      // CreatePropertyTree.
      return false;
    } // IsUserSwitchPropertyInvisible

    /// <summary>
    /// NotifyNewData is called whenever the control also needs to be updated.
    /// Always update all changed properties.
    /// </summary>
    /// <param name="onlyDataChange">(Unused.) A flag whether only the data has changed or also other information as color, size etc.</param>
    public void NotifyNewData ( int onlyDataChange )
    {
      int value;
      bool customDateTimeFormat;
      string datestring;

      // The style is touched only when the host reports a change. The font and format below, by
      // contrast, are reapplied on every call.
      if (m_ControlType.IsChanged(0))
      {
        Variant.ToString(m_ControlType.get_Value(0), out datestring);
        // Exact string match. Any other text selects the dropdown calendar.
        if (datestring=="Spin button")
        { 
          m_DateTimePicker.ShowUpDown = true;
        } else
        {
  	      m_DateTimePicker.ShowUpDown = false;
        } // if
      } // if

      m_DateTimePicker.Font = Variant.ToFont(m_DisplayFont.get_Value(0));

      // The picker always runs in Custom mode, so the string assembled below alone decides what is
      // displayed.
      m_DateTimePicker.Format = DateTimePickerFormat.Custom;
      customDateTimeFormat = false;
      // Custom mode is chosen only by the exact text No. Anything else falls through to the
      // predefined branch.
      Variant.ToString(m_DisplayUsePredefinedDateTimeFormat.ValueOrDefault(0), out datestring);
      if (datestring == "No") customDateTimeFormat = true;
      // Reset so that the builders below append to an empty string.
      datestring = "";
      if (customDateTimeFormat)
      {   
        string customDateTimeFormatString;
        // If no usable pattern is set, this built-in one is used. It translates to yyyy-MM-dd.
        if (!Variant.ToString(m_DisplayCustomDateTimeFormat.get_Value(0), out customDateTimeFormatString)) customDateTimeFormatString = "%c%y-%m-%d";
        string errormessage = CheckCustomDateTimeFormat(customDateTimeFormatString); 
        // An invalid pattern shows a fixed message in the picker and returns early. The value,
        // range and Enabled steps at the end of this method are then skipped for this call.
        if (errormessage != null)
        {
          // Letters that the picker would read as format codes are quoted, so the message shows as
          // plain text.
          m_DateTimePicker.CustomFormat = "Ille'g'al for'm'a't'";
          return;
        } // if
        string ts;
        {
          // Each GetNextSpecifier call translates one piece starting at si and returns false for
          // the final piece, which is still left in ts. Example: for %d/%m the calls give dd, then
          // /, then MM with false, so after the append below datestring is dd/MM.
          int si=0,parsedlen;
          while (GetNextSpecifier(customDateTimeFormatString,si, out ts, out parsedlen)) { datestring += ts; si += parsedlen; } 
        }
        // Appends the piece that came back with false. If that call recognised nothing, ts is
        // null, and concatenating null adds nothing.
        datestring += ts;
      } else
      {
        // Fallback kept if the selected case leaves it unchanged. It matches keyword 0 of the
        // None/1 list.
        datestring = "M'/'d'/'yyyy";
        // 8 is the position of (None)/1, the default keyword set in CreatePropertyTree. It also
        // stands when the switch is unspecified or unreadable.
        value = 8;
        if (m_DisplayDateFormatDayMonthName.IsSpecified(0) && !Variant.ToInt(m_DisplayDateFormatDayMonthName.get_Value( 0 ), out value))
        {
          value = 8;            
        } // if

        // The switch position picks one of nine format properties, and that property's keyword
        // position picks the pattern; text in single quotes is literal for the picker. Example:
        // (None)/1 with 31/01/2000 gives case 8, then case 3, which is dd'/'MM'/'yyyy.
        switch (value) 
        {   
          case 0: // MonthName
            // ToIntRange is given the range 0 to 3, one number per keyword in the list, with 0 as
            // its last argument.
            switch (Variant.ToIntRange(m_DisplayDateFormatDFMF.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "dddd',' MMMM d',' yyyy"; break;
              case 1: datestring = "dddd',' MMMM dd',' yyyy"; break;
              case 2: datestring = "dddd',' d MMMM',' yyyy"; break;
              case 3: datestring = "dddd',' dd MMMM',' yyyy"; break;
            };
            break;
          case 1: // Abbr MonthName
            switch (Variant.ToIntRange(m_DisplayDateFormatDFMA.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "dddd',' MMM d',' yyyy"; break;
              case 1: datestring = "dddd',' MMM dd',' yyyy"; break;
              case 2: datestring = "dddd',' d MMM',' yyyy"; break;
              case 3: datestring = "dddd',' dd MMM',' yyyy"; break;
            };
            break;
          case 2: // nr/nr
            // The numeric lists have twelve keywords, hence the range 0 to 11.
            switch (Variant.ToIntRange(m_DisplayDateFormatDF.get_Value(0), 0, 11, 0))
            { 
              case 0: datestring = "dddd',' M'/'d'/'yyyy"; break;
              case 1: datestring = "dddd',' MM'/'dd'/'yyyy"; break;
              case 2: datestring = "dddd',' d'/'M'/'yyyy"; break;
              case 3: datestring = "dddd',' dd'/'MM'/'yyyy"; break;
              case 4: datestring = "dddd',' d'-'M'-'yyyy"; break;
              case 5: datestring = "dddd',' dd'-'MM'-'yyyy"; break;
              case 6: datestring = "dddd',' yyyy'/'M'/'d"; break;
              case 7: datestring = "dddd',' yyyy'/'MM'/'dd"; break;
              case 8: datestring = "dddd',' yyyy'/'d'/'M"; break;
              case 9: datestring = "dddd',' yyyy'/'dd'/'MM"; break;
              case 10: datestring = "dddd',' yyyy'-'d'-'M"; break;
              case 11: datestring = "dddd',' yyyy'-'dd'-'MM"; break;
            };
            break;
          // Cases 3 to 5 repeat cases 0 to 2 with the short day name ddd in place of dddd.
          case 3: // DayName
            switch (Variant.ToIntRange(m_DisplayDateFormatDAMF.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "ddd',' MMMM d',' yyyy"; break;
              case 1: datestring = "ddd',' MMMM dd',' yyyy"; break;
              case 2: datestring = "ddd',' d MMMM',' yyyy"; break;
              case 3: datestring = "ddd',' dd MMMM',' yyyy"; break;
            };
            break;
          case 4: // Abbr DayName
            switch (Variant.ToIntRange(m_DisplayDateFormatDAMA.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "ddd',' MMM d',' yyyy"; break;
              case 1: datestring = "ddd',' MMM dd',' yyyy"; break;
              case 2: datestring = "ddd',' d MMM',' yyyy"; break;
              case 3: datestring = "ddd',' dd MMM',' yyyy"; break;
            };
            break;
          case 5: // Day/nr
            switch (Variant.ToIntRange(m_DisplayDateFormatDA.get_Value(0), 0, 11, 0))
            { 
              case 0: datestring = "ddd',' M'/'d'/'yyyy"; break;
              case 1: datestring = "ddd',' MM'/'dd'/'yyyy"; break;
              case 2: datestring = "ddd',' d'/'M'/'yyyy"; break;
              case 3: datestring = "ddd',' dd'/'MM'/'yyyy"; break;
              case 4: datestring = "ddd',' d'-'M'-'yyyy"; break;
              case 5: datestring = "ddd',' dd'-'MM'-'yyyy"; break;
              case 6: datestring = "ddd',' yyyy'/'M'/'d"; break;
              case 7: datestring = "ddd',' yyyy'/'MM'/'dd"; break;
              case 8: datestring = "ddd',' yyyy'/'d'/'M"; break;
              case 9: datestring = "ddd',' yyyy'/'dd'/'MM"; break;
              case 10: datestring = "ddd',' yyyy'-'d'-'M"; break;
              case 11: datestring = "ddd',' yyyy'-'dd'-'MM"; break;
            };
            break;
          // Cases 6 to 8 carry no day name at all.
          case 6: // nrMonth
            switch (Variant.ToIntRange(m_DisplayDateFormatMF.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "MMMM d',' yyyy"; break;
              case 1: datestring = "MMMM dd',' yyyy"; break;
              case 2: datestring = "d MMMM',' yyyy"; break;
              case 3: datestring = "dd MMMM',' yyyy"; break;
            };
            break;
          case 7: // nrAbbrMonth
            switch (Variant.ToIntRange(m_DisplayDateFormatMA.get_Value(0), 0, 3, 0)) 
            {   
              case 0: datestring = "MMM d',' yyyy"; break;
              case 1: datestring = "MMM dd',' yyyy"; break;
              case 2: datestring = "d MMM',' yyyy"; break;
              case 3: datestring = "dd MMM',' yyyy"; break;
            };
            break;
          case 8: // nr/nr
            switch (Variant.ToIntRange(m_DisplayDateFormatNone.get_Value(0), 0, 11, 0))
            { 
              case 0: datestring = "M'/'d'/'yyyy"; break;
              case 1: datestring = "MM'/'dd'/'yyyy"; break;
              case 2: datestring = "d'/'M'/'yyyy"; break;
              case 3: datestring = "dd'/'MM'/'yyyy"; break;
              case 4: datestring = "d'-'M'-'yyyy"; break;
              case 5: datestring = "dd'-'MM'-'yyyy"; break;
              case 6: datestring = "yyyy'/'M'/'d"; break;
              case 7: datestring = "yyyy'/'MM'/'dd"; break;
              case 8: datestring = "yyyy'/'d'/'M"; break;
              case 9: datestring = "yyyy'/'dd'/'MM"; break;
              case 10: datestring = "yyyy'-'d'-'M"; break;
              case 11: datestring = "yyyy'-'dd'-'MM"; break;
            };
            break;
        }
        // The space is added only when the time part is wanted, and the flag then gates every time
        // step below.
        bool addedBlanc = false;
        // A value of 0 is the first keyword, Yes.
        if (Variant.ToInt(m_DisplayTimeFormatShow.ValueOrDefault(0), out value) && value==0 && datestring[0]!=0)
        {
          datestring += " ";
          addedBlanc = true;
        } // if

        if (addedBlanc)
        {
          bool isAMPM = false;
          int hourFormat;

          // An hour format that cannot be read counts as 0, the 24-hour keyword.
          if (!Variant.ToInt(m_DisplayTimeFormatHourFormat.get_Value(0), out hourFormat)) hourFormat=0;
          
          if (hourFormat==0) // 24H
          {
          	int leadingZero;
          	// Keyword 0 (Yes) gives a two-digit hour. A value that cannot be read counts as 1
          	// (No).
          	if (!Variant.ToInt(m_DisplayTimeFormatShowHourLeadingZero.ValueOrDefault(0), out leadingZero)) leadingZero=1;
          	if (leadingZero==0)
          	{
              // HH is the 24-hour clock with a leading zero and H is without one. Minutes always
              // have two digits.
              datestring += "HH':'mm";
            } else
            {
              datestring += "H':'mm";
            }
          } else // AM/PM
          {
        		int leadingZero;
        		if (!Variant.ToInt(m_DisplayTimeFormatShowHourLeadingZero.ValueOrDefault(0), out leadingZero)) leadingZero=1;
        		if (leadingZero==0)
        		{
              // hh and h are the 12-hour counterparts. The AM/PM marker tt is added after any
              // seconds.
              datestring += "hh':'mm";
            } else
            {
              datestring += "h':'mm";
            } // if
            isAMPM = true;
          } // if

        	// Seconds are added only for keyword 0, Yes. A value that cannot be read leaves them
        	// out.
        	if (Variant.ToInt(m_DisplayTimeFormatShowSeconds.get_Value(0), out value) && value==0)
        	{
            datestring += "':'ss";
          } // if

          // Example: AM/PM, leading zero No and seconds Yes append h':'mm':'ss tt after the date
          // and its space.
          if (isAMPM)
          {
            datestring += " tt";
          } // if
        } // if
      } // if
      m_DateTimePicker.CustomFormat = datestring;

      // Any exception from a conversion or from the picker's range and value setters is caught and
      // dropped. The picker keeps whatever bounds were already set, and Enabled is still set
      // afterwards.
      try
      {
        DateTime tvalue;
        bool isDefinedVar = false;

        // Only a value that converts is pushed into the picker. The clamping below still runs on
        // tvalue either way.
        if (Variant.ToDateTime(m_Value.get_Value(0),out tvalue))
        {
          isDefinedVar = true;
        } // if

        DateTime tmindatetime;
        DateTime tmaxdatetime;
        // Bounds on or before this date count as not given and are replaced by the picker's own
        // defaults.
        DateTime onGuardDateTime = new DateTime(1899, 12, 30);
        if (!Variant.ToDateTime(m_MinValue.get_Value( 0 ),out tmindatetime) || tmindatetime<=onGuardDateTime)
        {
          tmindatetime = m_DefaultMinDate;
        }
        if (!Variant.ToDateTime(m_MaxValue.get_Value( 0 ),out tmaxdatetime) || tmaxdatetime<=onGuardDateTime)
        {
          tmaxdatetime = m_DefaultMaxDate;
        } // if

        // Val can be larger than the maximum time we allow. Extend limit temporary.
        m_DateTimePicker.MinDate = m_DefaultMinDate;
        // Setting Value outside the current MinDate..MaxDate throws, so the range is opened here.
        // The real bounds are applied only after Value, on the last lines of this block.
        m_DateTimePicker.MaxDate = new DateTime(9998, 12, 31);
        
        // The value is clamped into the allowed range, and the clamped date is written back to the
        // identifier so host and picker agree. Example: a value before the first allowed date
        // becomes that first date in both.
        if (tmindatetime>tvalue)
        {
          tvalue = tmindatetime;
          m_Value.put_Value(0,tvalue);
        } 
        else if (tmaxdatetime<tvalue)
        {
          tvalue = tmaxdatetime;
          m_Value.put_Value(0,tvalue);
        } // if

        // Value is assigned only when it differs. The assignment raises ValueChanged and so runs
        // OnValueChanged.
        if (isDefinedVar && m_DateTimePicker.Value!=tvalue)
        {
          m_DateTimePicker.Value = tvalue;   
        } // if

        // Narrowing last cannot reject the value, because it has already been clamped into this
        // range.
        m_DateTimePicker.MinDate = tmindatetime;
        m_DateTimePicker.MaxDate = tmaxdatetime;
      }
      catch
      {
      } // catch

      // Runs after the try block, and so also after a swallowed exception. It does not run after
      // the early return for an invalid pattern.
      m_DateTimePicker.Enabled = true;
    } // NotifyNewData

    /// <summary>
    /// Tell the host the preferred size of this control, or veto resizing at all.
    /// <p>If the host does not support this call, the control may not be resized at all.</p>
    /// <p>If you return an incomplete or invalid resize (for instance a threshold exceeded) then
    /// the control will be resized, but the control will also be invalidated, and the host redraws
    /// the control as if his was a family member with the
    /// <c>NCHAR_RESIZE_NONE</c> tag set.</p>
    /// </summary>
    /// <param name="inputSizeX">Requested width of the control in pixels.</param>
    /// <param name="inputSizeY">Requested height of the control in pixels.</param>
    /// <param name="preferredSizeX">Preferred width of the control in pixels.</param>
    /// <param name="preferredSizeY">Preferred height of the control in pixels.</param>
    public void PreferredSize ( int inputSizeX, int inputSizeY, out int preferredSizeX, out int preferredSizeY )
    {
      // Every requested size is accepted unchanged. The docked picker fills whatever area results.
      preferredSizeX = inputSizeX;
      preferredSizeY = inputSizeY;
    } // PreferredSize

    /// <summary>
    /// Check the custom date string 
    /// </summary>
    /// <param name="formatString">The string to be checked</param>
    /// <returns>null if the string is correct, otherways an error message</returns>
    private string CheckCustomDateTimeFormat(string formatString)
    {
      // Walks the pattern once. A % must start a known specifier, any other character must be a
      // delimiter, and a table records specifiers already seen so that each may appear only once.
      int nc = formatString.Length;
      if (nc==0) return "The empty string is not allowed as the date format string.";
      // Keys are single chars for the plain specifiers and the strings cy, Am and Aw for the
      // compound ones, so %y and the y inside %c%y are tracked separately.
      Hashtable hash = new Hashtable();
      // Must stay identical to the list in GetNextSpecifier, which passes these characters through
      // as literals.
      string delims = ",-()[]{}.':;/<> ";
      for (int i=0; i<nc; i++)
      {
        char ch = formatString[i];
        if (ch == '%')
        {
          i++;
          // A trailing % reads as character 0, which reaches the final error branch with an empty
          // remainder.
          ch = i<nc ? formatString[i] : (char)0;
          switch(ch)
          {
            case 'd':
            case 'y':
            case 'm':
            case 'h':
            case 'H':
            case 'M':
            case 'S':
            case 'p':
              if (hash.ContainsKey(ch))
              {
                return "Only one instance of specifier '%"+ch+"' allowed in format string";
              } // if
              hash.Add(ch,1);
              break;
            default:
              if (ch == 'c')
              {
                i++;
                // Steps past the 'c' and requires the literal "%y" next. i then moves onto its 'y', and
                // the for loop's own increment lands on the character after the "%y".
                if (i+2<=nc && formatString.Substring(i,2)=="%y") 
                {
                  if (hash.ContainsKey("cy"))
                  {
                    return "Only one instance of specifier '%c%y' allowed in format string";
                  } // if
                  hash.Add("cy",1);
                  i+=1;
                }
                else
                {
                  return "'%c' must be followed by '%y' in format string";
                } // if
              }
              else if (ch == 's')
              {
                // %s, the no-leading-zero form, must be followed by one of these letters. It is
                // not added to the duplicate table.
                i++;
                ch = i<nc ? formatString[i] : (char)0;
                if ("dmhHMSy".IndexOf(ch) == -1)
                {
                  return "After '%s', one of the characters \"d m h y H M S\" is expected. Position "+i+": near '"+formatString.Substring(i)+"'";
                } // if
                // i points at the letter after the 's'; the for loop's increment steps past it.
              }
              else if (ch == 'A')
              {
                i++;  // skip defining specifier
                ch = i<nc ? formatString[i] : (char)0;
                // i now points at the opening bar of the set name.
                i++;
                bool found = false;
                if (ch == 'm')
                {
                    // The length check comes first so that Substring never runs past the end, and
                    // the comparison ignores case. Example: %Am|AllMonths| moves i past the eleven
                    // characters of the name.
                    if (i+11<=nc && formatString.Substring(i,11).Equals("|AllMonths|",StringComparison.CurrentCultureIgnoreCase))
                    {
                      if (hash.ContainsKey("Am"))
                      {
                        return "Only 1 instance of specifier '%Am' allowed in format string";
                      } // if
                      hash.Add("Am",1);
                      i+=11;
                      found = true;
                    }
                    else if (i+15<=nc && formatString.Substring(i,15).Equals("|AllAbbrMonths|",StringComparison.CurrentCultureIgnoreCase))
                    {
                      if (hash.ContainsKey("Am"))
                      {
                        return "Only 1 instance of specifier '%Am' allowed in format string";
                      } // if
                      hash.Add("Am",1);
                      i+=15;
                      found = true;
                    } // if
                }
                else if (ch == 'w')
                {
                    if (i+13<=nc && formatString.Substring(i,13).Equals("|AllWeekdays|",StringComparison.CurrentCultureIgnoreCase))
                    {
                      if (hash.ContainsKey("Aw"))
                      {
                        return "Only 1 instance of specifier '%Aw' allowed in format string";
                      } // if
                      hash.Add("Aw",1);
                      i+=13;
                      found = true;
                    }
                    else if (i+17<=nc && formatString.Substring(i,17).Equals("|AllAbbrWeekdays|",StringComparison.CurrentCultureIgnoreCase))
                    {
                      if (hash.ContainsKey("Aw"))
                      {
                        return "Only 1 instance of specifier '%Aw' allowed in format string";
                      } // if
                      hash.Add("Aw",1);
                      i+=17;
                      found = true;
                    } // if
                } // if
                if (!found)
                {
                  // i can exceed nc by one, hence Math.Min. Example: for the pattern %A, nc is 2
                  // and i reaches 3, so the remainder shown is empty.
                  return "Illegal set-identifier after '%A' in format string at position "+i+": near '"+formatString.Substring(Math.Min(i,nc))+"'";
                } // if
                i--; // back onto the set name's closing '|': the for loop's increment steps past it
              }
              else
              {
                // A letter after % that none of the branches above handles ends the check here.
                return "Illegal character in format string at position "+i+": near '"+formatString.Substring(i)+"'";
              } // if
              break;
          } // switch
        } else
        {
          if (delims.IndexOf(ch) == -1)
          {
            // This message gives a position counted from 1, whereas the %-errors above give the
            // raw index.
            return "Illegal character(s) in format string at position "+(i+1)+": near '"+formatString.Substring(i)+"'";
          } // if
        } // if
      } // for
      return null; // no error found
    } // CheckCustomDateTimeFormat

    /// <summary>
    /// Translates the next specifier from the given input string.
    /// At end of the input string return false.
    /// </summary>
    /// <param name="customFormat">The string to translate</param>
    /// <param name="from">Index where parsing starts</param>
    /// <param name="translatedSpecifier">The translated specifier (null if from reaches the end of the input string)</param>
    /// <param name="parsed_length">The number of parsed character in the input string</param>
    /// <returns>False if the translated specifier ends the input string or none could be translated, true otherwise.</returns>
    private bool GetNextSpecifier(string customFormat, int from, out string translatedSpecifier, out int parsed_length)
    {
      // The out values are preset so that every exit leaves them defined. A null result signals
      // that nothing was recognised.
      translatedSpecifier = null;
      parsed_length = 0;
      // Assumes a pattern already accepted by CheckCustomDateTimeFormat, which NotifyNewData runs
      // first. The character at from is not checked to be a %.
      int len = customFormat.Length;
      int pos = from;
      string delims = ",-()[]{}.':;/<> ";
      char ch = pos<len ? customFormat[pos] : (char)0;
      if (delims.IndexOf(ch)>=0)
      {
        // A single quote would open a literal section in the picker's format; quoted and doubled
        // it shows as one quote.
        translatedSpecifier = ch=='\'' ? "''''" : ch.ToString();
        parsed_length = 1;
        // True unless this delimiter is the last character of the pattern.
        return (len-from != 1); 
      } // if

      // from pointed at the %; this steps to the specifier letter.
      ch = ++pos < len ? customFormat[pos] : (char)0;
      bool leadingZero = true;
      // %s marks the no-leading-zero form, which is one character longer.
      if (ch=='s')
      {
        leadingZero = false;
        ch = ++pos < len ? customFormat[pos] : (char)0;
      } // if
      switch (ch)
      {
        // Consumes two characters for %d and three for %sd, and the return compares that length
        // with what was left. Example: for %sd at the end, len-from is 3, so the call returns
        // false.
        case 'd':
          translatedSpecifier = leadingZero?"dd":"d";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        // Lowercase %m is the month (MM). Uppercase %M below is minutes (mm).
        case 'm':
          translatedSpecifier = leadingZero?"MM":"M";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        case 'y':
          translatedSpecifier = leadingZero?"yy":"y";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        // Only the %c is consumed here. The %y after it is translated by the next call to yy as
        // well, so %c%y yields yyyy.
        case 'c':
          translatedSpecifier = "yy";   // we can not handle 3 digit years in our current environment.
          parsed_length = 2;
          return (len-from != parsed_length);
        case 'h':
          translatedSpecifier = leadingZero?"hh":"h";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        case 'H':
          translatedSpecifier = leadingZero?"HH":"H";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        case 'M':
          translatedSpecifier = leadingZero?"mm":"m";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        case 'S':
          translatedSpecifier = leadingZero?"ss":"s";
          parsed_length = leadingZero?2:3;
          return (len-from != parsed_length);
        // The AM/PM marker. It always consumes two characters.
        case 'p':
          translatedSpecifier = "tt";
          parsed_length = 2;
          return (len-from != 2);
        default:
          // must be %A(m,w)
          ch = ++pos < len ? customFormat[pos] : (char)0; // ch is the 'after' character of the module
          // pos now sits at the bar that opens the set name.
          ++pos;
          if (ch=='m')
          {
            // parsed_length counts the %, the A and the m or w before the name. Example:
            // %Aw|AllWeekdays| consumes 3+13 characters and becomes dddd.
            if (pos<len && customFormat.Substring(pos,11).Equals("|AllMonths|",StringComparison.CurrentCultureIgnoreCase))
            {
              translatedSpecifier = "MMMM";
              parsed_length = 3+11;
              return (len-from != parsed_length);
            }
            else if (pos<len && customFormat.Substring(pos,15).Equals("|AllAbbrMonths|",StringComparison.CurrentCultureIgnoreCase))
            {
              translatedSpecifier = "MMM";
              parsed_length = 3+15;
              return (len-from != parsed_length);
            } // if
          }
          else if (ch=='w')
          {
            if (pos<len && customFormat.Substring(pos,13).Equals("|AllWeekdays|",StringComparison.CurrentCultureIgnoreCase))
            {
              translatedSpecifier = "dddd";
              parsed_length = 3+13;
              return (len-from != parsed_length);
            }
            else if (pos<len && customFormat.Substring(pos,17).Equals("|AllAbbrWeekdays|",StringComparison.CurrentCultureIgnoreCase))
            {
              translatedSpecifier = "ddd";
              parsed_length = 3+17;
              return (len-from != parsed_length);
            } // if
          } // if
          // No set name matched, so control falls through to return false with a null result.
          break;
      } // switch  
      return false;
    }  // GetNextSpecifier

    /// <summary>
    /// Copies a changed picker date into the bound identifier and runs the on-change procedure.
    /// InitializeComponent wires it to the picker's ValueChanged.
    /// </summary>
    private void OnValueChanged(object sender, System.EventArgs e)
    {
      DateTime originalValue;
     
      // Without a writable identifier, the pick is neither stored nor reported.
      if (!m_Value.IsSpecified(0) || !m_Value.Updatable(0)) return;

      // Ignores repeated events for a date already handled.
      if (m_LastDate==m_DateTimePicker.Value) return;
      m_LastDate = m_DateTimePicker.Value;
      // Writes only when the identifier cannot be read or holds a different date. When
      // NotifyNewData has just set the picker from the identifier, the two normally match and
      // nothing is written back.
      if (!Variant.ToDateTime(m_Value.get_Value(0), out originalValue) || originalValue != m_DateTimePicker.Value)
      {
        m_Value.put_Value(0, m_DateTimePicker.Value);
           
        if (m_ProcedureOnChange.IsSpecified(0))
        {
          int[] dims = {}; 

          // Run's result decides whether the container is told that the object data changed.
          if (m_ProcedureOnChange.Run(0, 0, dims, false))
          {
            m_Container.NotifyObjectDataChange();
          } // if
        } //if
      } // if
    } // OnValueChanged

    private void DateTimePicker_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // Tab is reported to the host with 1 when Shift is held and 0 otherwise, so the container
      // handles the focus move.
      if (e.KeyCode == Keys.Tab)
      {
        m_Container.NotifyKeyPress((int)Keys.Tab, e.Shift == true ? 1 : 0 );
      } // if
    } // DateTimePicker_KeyDown

    private void DateTimePicker_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
    {
      if (e.KeyCode == Keys.Tab)
      {
        // Marking Tab as not an input key keeps the picker from taking it as input. The host is
        // then notified.
        e.IsInputKey = false;
        m_Container.NotifyKeyPress((int)Keys.Tab, e.Shift == true ? 1 : 0 );
      } // if
    } //DateTimePicker_PreviewKeyDown

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit dispose. The base class is
			// disposed in both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				} // if
			} // if
			base.Dispose( disposing );
		} // Dispose

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.m_DateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			//
      // m_DateTimePicker
			//
			this.m_DateTimePicker.AllowDrop = true;
			this.m_DateTimePicker.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_DateTimePicker.Location = new System.Drawing.Point(0, 0);
      this.m_DateTimePicker.Name = "m_DateTimePicker";
			this.m_DateTimePicker.Size = new System.Drawing.Size(150, 20);
      this.m_DateTimePicker.TabIndex = 0;
      this.m_DateTimePicker.ValueChanged += new System.EventHandler(this.OnValueChanged);
			//
			// DateTimePicker
			//
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_DateTimePicker);
			this.Name = "DateTimePicker";
      this.m_DateTimePicker.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DateTimePicker_KeyDown);
      this.m_DateTimePicker.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.DateTimePicker_PreviewKeyDown);
			this.ResumeLayout(false);

    }
		#endregion
  } // DateTimePicker
} // GalraTia
