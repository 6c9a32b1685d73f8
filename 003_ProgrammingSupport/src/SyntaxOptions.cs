using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

// ---------------------------------------------
// Three structures within this define tables to
// store data structures within the language table.
//
// The language table defines a collection of categories and styles that are
// not affected by the current language. The data structure within the Language
// table allows to define a default language with overrides. The SyntaxLanguage
// allows to append the defined language with another language...
//
//
//
//
//
//
//    
//    	                        +-------------+         
//	    	                    |   Default   |         
//	    	                    |  Language   |         
//	    	                    |  _syntax    |         
//	    	                    +-------------+         
//	    	                           |                
//	           +------------+          |                
//	           | BRAVOZA      |          |                
//	           | Error      |----------+                
//	           |            |          |                
//	           +------------+          |                
//	                          +-------------+         
//	                          |  Selected   |         
//	        bravoza.plugin      |  Language   |         
//	        --> m_HLCategories|  _syntax    |         
//	                          |    Tag -+   |         
//	                          +---------|---+         
//	                                    |             
//	           +------------+           |             
//	           | BRAVOZA      |           |             
//	           | Default    |-----------+             
//	           |            |           |             
//	           +------------+           |             
//	                          +---------V---+         
//	        SyntaxForm        |  Editor     |         
//	        --> ui_....       |  Language   |         
//	                          |  _syntax    |         
//	                          +-------------+         
// ---------------------------------------------

namespace ProgrammingSupport
{
	// ---------------------------------------------
	// Default font information for the category viewer
	// must be able to save and load result in deep copy
	// structure
	// ---------------------------------------------
	
	[Serializable]
	[ComVisible(false)]
	public class DefaultFont
	{
		[NonSerialized]
		System.Drawing.Font m_font;
		string m_fontName;
		float m_fontSize;

		public DefaultFont(System.Drawing.Font _font)
		{
			Font = _font;
		}
		public System.Drawing.Font Font
		{
			// The Font is not serialized. After deserialization it is rebuilt from the saved name
			// and size, always in Regular style.
			get { if (m_font == null) m_font = new System.Drawing.Font(m_fontName, m_fontSize, FontStyle.Regular);
				  return m_font; 
				}
			set { m_font = value;
				  m_fontName = m_font.FontFamily.Name;
				  m_fontSize = m_font.Size;
				}
		}
		public DefaultFont Clone()
		{
			// The clone shares this Font instance and copies its name and size.
			return new DefaultFont(this.Font);
		}
	}


	// ---------------------------------------------
	// A category is defined as a collection of styles
	// and updates the category parameters if a style is changed 
	// Further, it operates on all styles within a category simultaneously
	// ---------------------------------------------
	
	[Serializable]
	[ComVisible(false)]
	public class LanguageHighlightingCategory : System.Collections.CollectionBase
	{
		public string m_name; //The name of the category
		public string Name
		{
			get
			{
				return m_name;
			}
		}
		public LanguageHighlightingCategory Clone()
		{
			LanguageHighlightingCategory newCategory = new LanguageHighlightingCategory(m_name);
			// These copies are overwritten by the Add calls below, which reseed the aggregates
			// from the cloned styles. They survive only when the category has no styles.
			newCategory.m_foreColor = this.m_foreColor;
			newCategory.m_backColor = this.m_backColor;
			newCategory.m_bold      = this.m_bold;
			newCategory.m_italic    = this.m_italic;
			newCategory.m_underline = this.m_underline;
			for (int i = 0; i < this.Count; ++i)
			{
				newCategory.Add(this[i].Clone());
			}
			return newCategory;
		}

		/// <summary>
		/// The aggregates are not serialized. A deserialized category holds default values until an
		/// indexer set or Remove runs UpdateFull.
		/// </summary>
		[NonSerialized]
		private Color m_foreColor;
		[NonSerialized]
		private Color m_backColor;
		[NonSerialized]
		private CheckState m_bold;
		[NonSerialized]
		private CheckState m_italic;
		[NonSerialized]
		private CheckState m_underline;

		public LanguageHighlightingCategory(string _name)
		{
			m_name = _name;
			m_foreColor = Color.Empty;
			m_backColor = Color.Empty;
			m_bold		= CheckState.Indeterminate;
			m_italic	= CheckState.Indeterminate;
			m_underline	= CheckState.Indeterminate;
		}

		// Supports indexed access

		public LanguageHighlightingStyle this[int index]
		{
			get
			{
				return (LanguageHighlightingStyle)List[index];
			}
			set
			{
				List[index] = value;
				UpdateFull();
			}
		}

		public int Add(LanguageHighlightingStyle value)
		{
			// Adding folds into the aggregate incrementally. The first style seeds it.
			UpdateExtend(value, List.Count == 0);
			return List.Add(value);
		}

		public int IndexOf(LanguageHighlightingStyle value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, LanguageHighlightingStyle value)
		{
			UpdateExtend(value, List.Count == 0);
			List.Insert(index, value);
		}

		public void Remove(LanguageHighlightingStyle value)
		{
			// A removed style cannot be subtracted from the aggregate, so it is rebuilt from all
			// remaining styles.
			List.Remove(value);
			UpdateFull();
		}

		public bool Contains(LanguageHighlightingStyle value)
		{
			return List.Contains(value);
		}

		public string previewText
		{
			get
			{
				// With no style or more than one the preview is generic. With one style it is
				// that style's own text.
				if (List.Count != 1)
				{
					return "Syntax Style";
				}
				else
				{
					return this[0].previewText;
				}
			}
		}

		public Color foreColor
		{
			get
			{
				return m_foreColor;
			}
			set
			{	//reject unsupported actions
				// Empty means "mixed" and cannot be pushed to the styles, so it is ignored.
				if (value == Color.Empty) return;
				m_foreColor = value;
				//apply changes to the underlying styles by setting properties
				for (int i = 0; i < this.List.Count; ++i)
				{
					this[i].foreColor = m_foreColor;
				}
			}
		}

		public Color backColor
		{
			get
			{
				return m_backColor;
			}
			set
			{	//reject unsupported actions
				if (value == Color.Empty) return;
				m_backColor = value;
				//apply changes to underlying styles by setting properties
				for (int i = 0; i < this.List.Count; ++i)
				{
					this[i].backColor = m_backColor;
				}
			}
		}
		public CheckState bold
		{
			get
			{
				return m_bold;
			}
			set
			{	//reject unsupported actions
				// Indeterminate means "mixed" and is ignored. Checked sets bold on every style,
				// Unchecked clears it.
				if (value == CheckState.Indeterminate) return;
				m_bold = value;
				//apply changes to underlying styles by setting properties
				bool applyBold = m_bold == CheckState.Checked;
				for (int i = 0; i < this.List.Count; ++i)
				{
					this[i].bold = applyBold;
				}
			}
		}
		public CheckState italic
		{
			get
			{
				return m_italic;
			}
			set
			{	//reject unsupported actions
				if (value == CheckState.Indeterminate) return;
				m_italic = value;
				//apply changes to underlying styles by setting properties
				bool applyItalic = m_italic == CheckState.Checked;
				for (int i = 0; i < this.List.Count; ++i)
				{
					this[i].italic = applyItalic;
				}
			}
		}
		public CheckState underline
		{
			get
			{
				return m_underline;
			}
			set
			{	//reject unsupported actions
				if (value == CheckState.Indeterminate) return;
				m_underline = value;
				//apply changes to underlying styles by setting properties
				bool applyUnderline = m_underline == CheckState.Checked;
				for (int i = 0; i < this.List.Count; ++i)
				{
					this[i].underline = applyUnderline;
				}
			}
		}

		private void UpdateExtend(LanguageHighlightingStyle value, bool bFirst)
		{
			if (bFirst)
			{
				m_foreColor = value.foreColor;
				m_backColor = value.backColor;
				m_bold		= value.bold ? CheckState.Checked : CheckState.Unchecked;
				m_italic	= value.italic ? CheckState.Checked : CheckState.Unchecked;
				m_underline	= value.underline ? CheckState.Checked : CheckState.Unchecked;
				return;
			}

			// Once the styles disagree, the value becomes mixed. For example, bold then non-bold
			// gives Indeterminate.
			if (m_foreColor != value.foreColor) { m_foreColor = Color.Empty; }
			if (m_backColor != value.backColor) { m_backColor = Color.Empty; }
			if ((!value.bold && m_bold == CheckState.Checked) 
				|| ( value.bold && m_bold == CheckState.Unchecked) ) 
			{ 
				m_bold = CheckState.Indeterminate; 
			}
			if ((!value.italic && m_italic == CheckState.Checked) 
				|| ( value.italic && m_italic == CheckState.Unchecked) ) 
			{ 
				m_italic = CheckState.Indeterminate; 
			}
			if ((!value.underline && m_underline == CheckState.Checked) 
				|| ( value.underline && m_underline == CheckState.Unchecked) ) 
			{ 
				m_underline = CheckState.Indeterminate; 
			}
		}
		private void UpdateFull()
		{
			if(this.List.Count == 0)
			{
				m_foreColor		= Color.Empty;
				m_backColor		= Color.Empty;
				m_bold			= CheckState.Indeterminate;
				m_italic		= CheckState.Indeterminate;
				m_underline		= CheckState.Indeterminate;
				return;
			}

			UpdateExtend(this[0], true);
			for (int i = 1; i < this.List.Count; ++i)
			{
				UpdateExtend(this[i], false);
			}
		}
	}

	public abstract class DefinedLanguage
	{
		protected SyntaxLanguage m_syntax;
		protected Languages m_Language;

		public enum Languages
		{
			LANG_NONE = 0,
			LANG_BRAVOZA = 1, 
			 /// <summary>
			 /// New languages go before NUM_LANGUAGES so that it stays the count.
			 /// </summary>
			 LANG_COMMENT = 2,
			// insert large extensions here
			NUM_LANGUAGES
		};

		public abstract void Defaults();
		
		protected DefinedLanguage(Languages _language)
		{
			m_Language = _language;
		}

		/// <summary>
		/// The base contributes no categories and returns false.
		/// </summary>
		public virtual bool appendTo(LanguageHighlightingCategoryCollection collection)
		{
			return false;
		}

		public virtual bool updateFrom(LanguageHighlightingCategoryCollection collection)
		{
			m_syntax.IsUpdating = true;
			for (int i = 0; i < collection.Count; ++i)
			{
				LanguageHighlightingCategory cat = collection[i];
				for (int j = 0; j < cat.Count; ++j)
				{
					LanguageHighlightingStyle src = cat[j];
					// Only styles whose languageKey equals this syntax key are applied. src.key is
					// then used as the index into the syntax's styles.
					if (src.languageKey == m_syntax.Key)
					{
						HighlightingStyle dst = m_syntax.HighlightingStyles[src.key].Clone();
						
						dst.ForeColor = src.foreColor;
						dst.BackColor = src.backColor;
						dst.Bold = src.bold;
						dst.Italic = src.italic;
						dst.Underline = src.underline;

						m_syntax.HighlightingStyles.Add(dst);
					}
				}
			}
			m_syntax.IsUpdating = false;
			return true;
		}
		public virtual SemanticParser Parser
		{
			get
			{
				return null;
			}
		}

		public virtual SyntaxLanguage Syntax
		{
			get
			{
				return m_syntax;
			}
		}
	}       



	[Serializable]
	[ComVisible(false)]
	public class LanguageHighlightingCategoryCollection : System.Collections.CollectionBase
	{
		private DefaultFont m_BaseFont;

		public LanguageHighlightingCategoryCollection(DefaultFont baseFont)
		{
			m_BaseFont = baseFont;
		}
		public DefaultFont BaseFont
		{
			get { return m_BaseFont; }
		}

		// Supports indexed access

		public LanguageHighlightingCategory this[int index]
		{
			get
			{
				return (LanguageHighlightingCategory)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		// Supports typed parameters for Add, IndexOf, Insert, and Remove
		// methods.  Also supports Contains and the public List property.

		public int Add(LanguageHighlightingCategory value)
		{
			return List.Add(value);
		}

		public int IndexOf(LanguageHighlightingCategory value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, LanguageHighlightingCategory value)
		{
		    List.Insert(index, value);
		}

		public void Remove(LanguageHighlightingCategory value)
		{
			List.Remove(value);
		}

		public bool Contains(LanguageHighlightingCategory value)
		{
			// If value is not of type LanguageHighlightingCategory, this will
			// return false.
			return List.Contains(value);
		}

		public LanguageHighlightingCategoryCollection Clone()
		{
			// Deep copy of the categories and their styles. BaseFont.Clone shares the Font object.
			LanguageHighlightingCategoryCollection newCollection = new LanguageHighlightingCategoryCollection(this.BaseFont.Clone());
			for (int i = 0; i < this.Count; ++i)
			{
				newCollection.Add(this[i].Clone());			
			}
			return newCollection;
		}
	}

	// ---------------------------------------------
	// A style for defining the categories
	// ---------------------------------------------
	
	[Serializable]
	[ComVisible(false)]
	public class LanguageHighlightingStyle
	{
		/// <summary>
		/// Copies the editable fields out of the library style, so edits here do not touch the
		/// syntax until updateFrom runs.
		/// </summary>
		public LanguageHighlightingStyle(string _languageKey, ActiproSoftware.SyntaxEditor.HighlightingStyle _highLightStyle, string _previewText)
		{
			languageKey = _languageKey;
			name        = _highLightStyle.Name;
			key         = _highLightStyle.Key;
			foreColor	= _highLightStyle.ForeColor;
			backColor	= _highLightStyle.BackColor;
			bold		= _highLightStyle.Bold;
			italic		= _highLightStyle.Italic;
			underline	= _highLightStyle.Underline;
			previewText = _previewText; 
		}

		public LanguageHighlightingStyle(LanguageHighlightingStyle otherStyle)
		{
			languageKey = otherStyle.languageKey;
			name        = otherStyle.name;
			key         = otherStyle.key;
			foreColor	= otherStyle.foreColor;
			backColor	= otherStyle.backColor;
			bold		= otherStyle.bold;
			italic		= otherStyle.italic;
			underline	= otherStyle.underline;
			previewText = otherStyle.previewText; 
		}

		/// <summary>
		/// Returns the style name, used when the style is shown as text.
		/// </summary>
		public override string ToString()
		{
			return name;
		}
		public LanguageHighlightingStyle Clone()
		{
			return new LanguageHighlightingStyle(this);
		}
		public string languageKey;
		public string name;
		public string key;
		public Color foreColor;
		public Color backColor;
		public bool bold;
		public bool italic;
		public bool underline;
		/// <summary>
		/// Not serialized, so a deserialized style has a null preview text.
		/// </summary>
		[NonSerialized]
		public string previewText; 
	}
}
