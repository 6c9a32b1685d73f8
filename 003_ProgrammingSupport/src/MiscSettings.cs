/*
 * Holds the editor's user preferences (indentation, wrapping, margins, bracket and current-line
 * highlighting, snippet activation, literal checking, snippet folder) as a serializable object
 * whose properties carry Category and Description attributes for display in a property grid. Each
 * setter compares the new value with the stored one. Only when they differ does it store the value
 * and raise SettingsChanged through NotifySettingsChanged and OnSettingsChanged. The copy
 * constructor and clone produce an independent instance with the same values but none of the
 * original's subscribers, so an edited copy can be changed without notifying listeners of the
 * original.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for MiscSettings.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class MiscSettings
	{
		/// <summary>
		/// Sets the defaults a fresh instance starts with; no event is raised here because
		/// SettingsChanged has no subscribers yet during construction.
		/// </summary>
		public MiscSettings()
		{
			// default preferences are set here
			m_bAutoCollapseBlocks		= false;
			m_bAutoIndent				= true;
			m_bWordWrap					= false;
			m_bLineNumberMargin			= false;
			// Width in spaces; the TabWidth setter later accepts any int, including zero or
			// negative values, without a range check.
			m_nTabWidth					= 8;
			m_bConvertTabToSpaces		= false;
			m_bLineIndicator			= true;
			m_bBracketMatching			= true;
			m_bIndentationGuides		= true;

			m_colorBackground					= Color.White;
			m_colorBracketHighlightBackground	= Color.Yellow;
			// Transparent is a valid default for this border color; only the Background setter
			// rejects Transparent.
			m_colorBracketHighlightBorder		= Color.Transparent;
			m_colorBracketHighlightForeground	= Color.Red;
			m_colorCurrentLineBackground		= Color.WhiteSmoke;
			m_colorCurrentLineBorder			= Color.DarkGray;

			// Default behavior is to activate a code snippet when pressing the tabkey
			m_bTabActivatesSnippets				= true;
			m_CheckStyle						= LiteralElementCheckStyle.DefinedSetsOnly;
			// new default handling of snippetfolder
			m_SnippetFolder						= null;
		}

		/// <summary>
		/// Copy Constructor: It will create a clone of the given MiscSettings object
		/// </summary>
		public MiscSettings(MiscSettings otherMiscSettings)
		{
			// Copies every one of the eighteen preference fields straight into the backing fields,
			// bypassing the setters so no event fires, and does not copy SettingsChanged, so the
			// copy starts with no subscribers; passing null throws a NullReferenceException on the
			// first read.
			m_bAutoCollapseBlocks		= otherMiscSettings.m_bAutoCollapseBlocks;
			m_bAutoIndent				= otherMiscSettings.m_bAutoIndent;
			m_nTabWidth					= otherMiscSettings.m_nTabWidth;
			m_bConvertTabToSpaces		= otherMiscSettings.m_bConvertTabToSpaces;
			m_bWordWrap					= otherMiscSettings.m_bWordWrap;
			m_bLineIndicator			= otherMiscSettings.m_bLineIndicator;
			m_bBracketMatching			= otherMiscSettings.m_bBracketMatching;
			m_bIndentationGuides		= otherMiscSettings.m_bIndentationGuides;

			m_colorBackground					= otherMiscSettings.m_colorBackground;
			m_colorBracketHighlightBackground	= otherMiscSettings.m_colorBracketHighlightBackground;
			m_colorBracketHighlightBorder		= otherMiscSettings.m_colorBracketHighlightBorder;
			m_colorBracketHighlightForeground	= otherMiscSettings.m_colorBracketHighlightForeground;
			m_colorCurrentLineBackground		= otherMiscSettings.m_colorCurrentLineBackground;
			m_colorCurrentLineBorder			= otherMiscSettings.m_colorCurrentLineBorder;
			m_bLineNumberMargin = otherMiscSettings.m_bLineNumberMargin;
			m_bTabActivatesSnippets		= otherMiscSettings.m_bTabActivatesSnippets;
			m_CheckStyle				= otherMiscSettings.m_CheckStyle;
			m_SnippetFolder				= otherMiscSettings.m_SnippetFolder;
		}
			
		
		/// <summary>
		/// Raises SettingsChanged unconditionally; every setter calls it after storing a changed
		/// value, and callers can also call it directly to signal a change made without going
		/// through a setter. An exception thrown by a handler propagates to the caller after the
		/// field has already been updated.
		/// </summary>
		public void NotifySettingsChanged()
		{
			OnSettingsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Returns a new instance built by the copy constructor, so changing the clone's properties
		/// neither alters this object nor notifies this object's subscribers.
		/// </summary>
		public MiscSettings clone()
		{
			//then since the default shallowcopy provided by ICloneable doesn't
			// suit our purpose we create a deep copy(duplicate) separately
			return new MiscSettings(this);
		}

		#region Global Settings
		/// <summary>
		/// Number of spaces that make up the tab width
		/// </summary>
		[Category("Global Settings"), 
		Description("The number of spaces that make up the tab width")]
		public int TabWidth
		{
			get { return m_nTabWidth; }
			set 
			{
				// Equal values are ignored, so setting TabWidth to its current value (8 by
				// default) raises no event; setting it to 4 stores 4 and raises SettingsChanged
				// once.
				if (m_nTabWidth != value)
				{
					m_nTabWidth = value;
					// The field is assigned before notifying, so handlers that read TabWidth
					// already see the new value; the same order holds in every setter.
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether the snippets will get activated by pressing the tabkey
		/// </summary>
		[Category("Global Settings"), 
		Description("Whether to activate a code snippet when pressing the tabkey after typing the shortcut")]
		public bool TabActivatesSnippets
		{
			get { return m_bTabActivatesSnippets; }
			set 
			{
				if (m_bTabActivatesSnippets != value)
				{
					m_bTabActivatesSnippets = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// How to check the content of the literal elements
		/// </summary>
		[Category("Semantic Validation"), 
		Description("How to check the validity of literal elements")]
		public LiteralElementCheckStyle ElementCheckStyle
		{
			get { return m_CheckStyle; }
			set 
			{
				// Enum values are compared directly, so an undefined number cast to
				// LiteralElementCheckStyle is stored and announced like any other change.
				if (m_CheckStyle != value)
				{
					m_CheckStyle = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to convert a Tab character to spaces when Tab key is pressed
		/// </summary>
		[Category("Global Settings"), 
		Description("Whether to convert tabs to spaces when the Tab keys is pressed")]
		public bool ConvertTabToSpaces
		{
			get { return m_bConvertTabToSpaces; }
			set 
			{
				if (m_bConvertTabToSpaces != value)
				{
					m_bConvertTabToSpaces = value;
					NotifySettingsChanged();
				}
			}
		}

		#endregion		// Global Settings

		#region Initial Settings

		/// <summary>
		/// Whether to have all block nodes normally collapsed upon opening an attribute form
		/// </summary>
		[Category("Initial Settings"), 
		Description("Automatically collapse all block nodes upon opening an attribute form")]
		public bool AutoCollapseBlocks
		{
			get { return m_bAutoCollapseBlocks; }
			set 
			{ 
				if (m_bAutoCollapseBlocks != value)
				{
					m_bAutoCollapseBlocks = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to indent automatically on a newline
		/// </summary>
		[Category("Initial Settings"), 
		Description("Automatically indent on new line")]
		public bool AutoIndent
		{
			get { return m_bAutoIndent; }
			set 
			{ 
				if (m_bAutoIndent != value)
				{
					m_bAutoIndent = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to perform word wrapping
		/// </summary>
		[Category("Initial Settings"), 
		Description("Whether to perform word wrapping")]
		public bool WordWrap
		{
			get { return m_bWordWrap; }
			set 
			{ 
				if (m_bWordWrap != value)
				{
					m_bWordWrap = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to show the line number margin
		/// </summary>
		[Category("Initial Settings"), 
		Description("Whether to show the line number margin")]
		public bool LineNumberMargin
		{
			get { return m_bLineNumberMargin; }
			set 
			{ 
				if (m_bLineNumberMargin != value)
				{
					m_bLineNumberMargin = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to show the current line indicator
		/// </summary>
		[Category("Global Settings"), 
		Description("Whether to show the current line indicator")]
		public bool LineIndicator
		{
			get { return m_bLineIndicator; }
			set 
			{
				if (m_bLineIndicator != value) 
				{
					m_bLineIndicator = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to have bracket matching on
		/// </summary>
		[Category("Global Settings"), 
		Description("Whether to show the matching brackets")]
		public bool BracketMatching
		{
			get { return m_bBracketMatching; }
			set 
			{ 
				if (m_bBracketMatching != value)
				{
					m_bBracketMatching = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Whether to have indentation guides on
		/// </summary>
		[Category("Global Settings"), 
		Description("Whether to show the indentation guides")]
		public bool IndentationGuides
		{
			get { return m_bIndentationGuides; }
			set 
			{ 
				if (m_bIndentationGuides != value)
				{
					m_bIndentationGuides = value;
					NotifySettingsChanged();
				}
			}
		}
		#endregion		// Initial Settings

		#region Colors

		#region Document Colors

		/// <summary>
		/// Default background color
		/// </summary>
		[Category("Global Settings"), 
		Description("The default background color")]
		public System.Drawing.Color Background
		{
			get 
			{
				return m_colorBackground;
			}
			set 
			{
				// Color.Transparent is dropped silently: the stored background stays as it was and
				// no event is raised. Any other differing color is stored and announced.
				if (value != Color.Transparent && m_colorBackground != value)
				{
					m_colorBackground = value;
					NotifySettingsChanged();
				}
			}
		}

		#endregion  // Document Colors

		#region Bracket Highlighting Colors

		/// <summary>
		/// Highlight brackets background
		/// </summary>
		[Category("Global Settings"), 
		Description("The color to use when drawing the background of a highlighted bracket")]
		public System.Drawing.Color BracketHighlightBackground
		{
			get 
			{
				return m_colorBracketHighlightBackground;
			}
			set 
			{
				// Color equality also compares whether a color is named, so assigning
				// Color.FromArgb(255, 255, 0) while the stored value is Color.Yellow counts as a
				// change and raises the event even though both have the same ARGB value.
				if (m_colorBracketHighlightBackground != value)
				{
					m_colorBracketHighlightBackground = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Highlight brackets border
		/// </summary>
		[Category("Global Settings"), 
		Description("The color to use when drawing the border of a highlighted bracket")]
		public System.Drawing.Color BracketHighlightBorder
		{
			get 
			{
				return m_colorBracketHighlightBorder;
			}
			set 
			{
				if (m_colorBracketHighlightBorder != value)
				{
					m_colorBracketHighlightBorder = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Highlight brackets foreground
		/// </summary>
		[Category("Global Settings"), 
		Description("The color to use when drawing the foreground of a highlighted bracket")]
		public System.Drawing.Color BracketHighlightForeground
		{
			get 
			{
				return m_colorBracketHighlightForeground;
			}
			set 
			{
				if (m_colorBracketHighlightForeground != value)
				{
					m_colorBracketHighlightForeground = value;
					NotifySettingsChanged();
				}
			}
		}

		#endregion  // Bracket Highlighting Colors

		#region Current Line Colors

		/// <summary>
		/// Current line background
		/// </summary>
		[Category("Global Settings"), 
		Description("The color to use when drawing the background of the current line")]
		public System.Drawing.Color CurrentLineBackground
		{
			get 
			{
				return m_colorCurrentLineBackground;
			}
			set 
			{
				if (m_colorCurrentLineBackground != value)
				{
					m_colorCurrentLineBackground = value;
					NotifySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Current line border color
		/// </summary>
		[Category("Global Settings"), 
		Description("The color to use when drawing the border of the current line")]
		public System.Drawing.Color CurrentLineBorder
		{
			get 
			{
				return m_colorCurrentLineBorder;
			}
			set 
			{
				if (m_colorCurrentLineBorder != value)
				{
					m_colorCurrentLineBorder = value;
					NotifySettingsChanged();
				}
			}
		}

		#endregion		// Current Line Colors

		#endregion		// Colors

		#region   Snippet Features
		/// <summary>
		/// A public delegate field rather than an event, so subscribers should add themselves with
		/// += because assigning with = replaces all existing handlers. NonSerialized keeps
		/// subscribers out of the serialized form, leaving the field null after deserialization.
		/// </summary>
		[NonSerialized]
		public EventHandler SettingsChanged;

		/// <summary>
		/// User defined path to look for snippet files
		/// </summary>
		[Category("Snippet Settings"), 
		Description("The folder to scan for code-snippet files. In case of a non-existent path or when left empty, the installation default path will be used.")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public string SnippetFolder
		{
			get { return m_SnippetFolder; }
			set 
			{ 
				// String comparison is by value, so null and an empty string count as different
				// and switching between them raises the event; no check is made that the folder
				// exists.
				if (m_SnippetFolder != value)
				{
					m_SnippetFolder = value;
					NotifySettingsChanged();
				}
			}
		}
		#endregion		// Snippet Features

		#region Private Members

		#region Global Settings

		/// <summary>
		/// Backing fields for the properties; they are the data written when the object is
		/// serialized and exactly what the copy constructor transfers.
		/// </summary>
		private int m_nTabWidth;
		private bool m_bConvertTabToSpaces;
		private bool m_bTabActivatesSnippets;
		private LiteralElementCheckStyle m_CheckStyle;
		#endregion			// Global Settings

		#region Initial Settings
		private bool m_bAutoCollapseBlocks;
		private bool m_bAutoIndent;
		private bool m_bWordWrap;
		private bool m_bLineNumberMargin;
		private bool m_bLineIndicator;
		private bool m_bBracketMatching;
		private bool m_bIndentationGuides;
		#endregion			// InitialSettings

		#region Colors

		#region Document Colors
		private	Color m_colorBackground;
		#endregion			// Document Colors

		#region Bracket Highlighting Colors
		private	Color m_colorBracketHighlightBackground;
		private	Color m_colorBracketHighlightBorder;
		private	Color m_colorBracketHighlightForeground;
		#endregion			// Bracket Highlighting Colors

		#region Current Line Colors
		private	Color m_colorCurrentLineBackground;
		private	Color m_colorCurrentLineBorder;
		#endregion			// Current LineColors

		#endregion			// Colors

		private string m_SnippetFolder;
		#endregion		// Private Members

		/// <summary>
		/// Invokes every handler combined into SettingsChanged with this object as sender; with no
		/// subscribers nothing happens.
		/// </summary>
		private void OnSettingsChanged(EventArgs e)
		{
			// Copying the delegate to a local before the null test means a handler removed between
			// the test and the call cannot leave a null to invoke.
			EventHandler handler = this.SettingsChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
