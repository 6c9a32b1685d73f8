/*
 * Manages the syntax editor's shared state behind a lazily created singleton: language
 * definitions, highlighting categories, default font, misc settings, image lists and profiler
 * brushes. Several public members run Initialize on first use. It builds the languages, defaults,
 * image lists and brushes, then round-trips the highlighting collection. Settings are read from
 * the newest versioned config file that is not newer than this assembly, searched across the
 * current-user, old current-user and all-users folders, and are written to the current-user folder
 * under the running version. Changes go through the no-notify setters and then raise
 * SettingsChanged. The language definition strings and folders are read during initialization and
 * loading, so later changes do not reach languages already built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Drawing;
using ActiproSoftware.SyntaxEditor;

namespace ProgrammingSupport
{

/// <summary>
/// One instance, reached through Singleton, owns all editor settings. Index into m_language with a
/// DefinedLanguage.Languages value.
/// </summary>
public class SynEditControlManagerImpl : SyntaxSupport
{
	ImageList m_imgListBreakpoints;
	ImageList m_imgListCallstack;
	ImageList m_imgListIdentifierTypes;

	/// <summary>
	/// Holds one entry per Languages value below NUM_LANGUAGES; it stays null until Initialize
	/// runs.
	/// </summary>
	DefinedLanguage[]	m_language;
	/// <summary>
	/// Highlighting categories as built from the language defaults during Initialize, before any
	/// loaded settings are applied.
	/// </summary>
	LanguageHighlightingCategoryCollection	m_defaultHCC;
	DefaultFont			m_defaultFont;
	MiscSettings		m_miscSettings;
	CodeSnippetFolder   m_CodeSnippetFolder;
	System.Drawing.SolidBrush[] m_profilerBrush;

	string 	m_strAllUsersConfigFolder;
	string 	m_strOLDCurrentUserConfigFolder;
	string 	m_strCurrentUserConfigFolder;
	string 	m_strConfigFilename;
	string 	m_strConfigFilenameExt;
	
	/// <summary>
	/// Extra pixels added to the font height for each displayed line.
	/// </summary>
	int	m_deltaDisplayLineFontHeight;


	public int fontHeight
	{
		get
		{
			if( !m_bInitialized )
			{
				Initialize();
			}
			// Adds the fixed extra spacing to the font height; for example, a font Height of 15
			// gives 19.
			return m_defaultFont.Font.Height + m_deltaDisplayLineFontHeight;
		}
	}

	public ISyntaxSupport CallBack
	{
		set
		{
			m_SyntaxSupport = value;
		}
		get
		{     
			return m_SyntaxSupport;
		}
	}

	/// <summary>
	/// Type 2 sets the all-users folder, 3 the current-user folder and 4 the old current-user
	/// folder; any other value is ignored.
	/// </summary>
	public void SetFolder(String folderName, int folderType)
	{
		switch(folderType)
		{	
			case 2:
				m_strAllUsersConfigFolder = folderName;
				break;
			case 3:
				m_strCurrentUserConfigFolder = folderName;
				break;

			case 4:
				m_strOLDCurrentUserConfigFolder = folderName;
				break;
		}
	}
	
	/// <summary>
	/// Cuts the given bitmap into width-by-height tiles and replaces the identifier-type image list
	/// with them.
	/// </summary>
	public void SetTokenIconsBitmap(System.IntPtr bitmap, System.Int32 width, System.Int32 height)
	{
		try
		{
			m_imgListIdentifierTypes = new ImageList();
			m_imgListIdentifierTypes.ImageSize = new System.Drawing.Size(width,height);
			m_imgListIdentifierTypes.TransparentColor = System.Drawing.Color.White;

			System.Drawing.Bitmap tokensBitmap = System.Drawing.Image.FromHbitmap( bitmap );
			
			System.Drawing.Size	imgSize = new System.Drawing.Size(width,height);
			System.Drawing.Point srcPoint = new System.Drawing.Point();

			System.Drawing.GraphicsUnit srcGraphicsUnit = System.Drawing.GraphicsUnit.Pixel;

			// Tiles are taken row by row, left to right, so an image's index is row * columns +
			// column. For example, a 64x16 bitmap with 16x16 tiles yields indices 0 to 3.
			for( srcPoint.Y = 0 ; srcPoint.Y < tokensBitmap.Height ; srcPoint.Y += imgSize.Height )
			{
				for( srcPoint.X = 0 ; srcPoint.X < tokensBitmap.Width ; srcPoint.X += imgSize.Width )
				{
					System.Drawing.Rectangle rect = new System.Drawing.Rectangle(srcPoint, imgSize);
					System.Drawing.Image img = new System.Drawing.Bitmap(imgSize.Width, imgSize.Height);
					System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(img);
					gfx.DrawImage(tokensBitmap, 0, 0, rect, srcGraphicsUnit);
					gfx.Dispose();

					m_imgListIdentifierTypes.Images.Add(img);
				}
			}
			tokensBitmap.Dispose();
		}
		catch(System.Exception e)
		{
			// Any failure, including a bad bitmap handle, surfaces as this single wrapped
			// exception.
			throw new System.Exception("Unable to load image list for identifier types", e);
		}
	}


	// --
	string m_strCommentLanguage;

	public void SetBravozaLanguageDefinition(string bravozaLanguage)
	{
		// Replaces the placeholder assembly name with this assembly's simple name. LoadLanguages
		// reads the result, so calling this after initialization has no effect on the built
		// languages.
		m_strBravozaLanguage = bravozaLanguage.Replace( "ProgrammingSupportAssembly", Assembly.GetExecutingAssembly().GetName().Name );
	}

	public void SetCommentLanguageDefinition( string commentLanguage )
	{
		m_strCommentLanguage = commentLanguage.Replace( "ProgrammingSupportAssembly", Assembly.GetExecutingAssembly().GetName().Name );		
	}

	// --
	public int FindBestMatch( ref System.IO.FileInfo[] arrayFiles , out System.Version bestVersion )
	{
		System.Version currentVersion;
		// Stays -1 when no file qualifies, and bestVersion then stays 0.0.0.0.
		int			   result = -1;

		currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
		bestVersion = new System.Version( 0, 0, 0, 0 );

		if( arrayFiles.Length >= 1 )
		{
			for(int i=0;i<arrayFiles.Length;++i )
			{
				System.Version tmpVersion;

				// A file whose middle part is no version, such as a renamed copy, is passed over.
				if( !System.Version.TryParse( arrayFiles[i].Name.Substring( m_strConfigFilename.Length+1,  arrayFiles[i].Name.Length - m_strConfigFilename.Length - 2 - m_strConfigFilenameExt.Length ), out tmpVersion ) )
				{
					continue;
				}

				// Keeps the highest version not newer than the running assembly. A strict
				// comparison keeps the first of equal versions and never picks 0.0.0.0. For
				// example, with assembly 2.1 and files 1.0, 2.0 and 3.0, the result is 2.0.
				if( ( tmpVersion <= currentVersion ) && ( tmpVersion > bestVersion) )
				{
					bestVersion = tmpVersion;
					result = i;
				}
			}
		}

		return result;
	}
		

	/// <summary>
	/// Returns a versioned file when one exists, otherwise an unversioned file. It returns false
	/// only when no candidate file is found anywhere.
	/// </summary>
	public bool FindConfigFile( out string strConfigFilename )
	{
		System.IO.FileInfo[]	  currentConfigFiles;
		System.Version			  currentUserVersion;
		int						  bestCurrentUserFound = -1;

		currentConfigFiles = null;
		currentUserVersion = new System.Version( 0, 0, 0, 0 );
		if(  System.IO.Directory.Exists( m_strCurrentUserConfigFolder ) )
		{
			System.IO.DirectoryInfo tmpCurrentUserConfigFolder = new System.IO.DirectoryInfo( m_strCurrentUserConfigFolder );
			// The pattern selects versioned names such as SyntaxEditor-2.0.0.0.cfg.
			// Directory.Exists is false for an unset (empty) folder, so unset folders are skipped.
			currentConfigFiles = tmpCurrentUserConfigFolder.GetFiles( m_strConfigFilename + "-*." + m_strConfigFilenameExt);
		
			bestCurrentUserFound = FindBestMatch( ref currentConfigFiles, out currentUserVersion );

		}
		// The old current-user folder is searched only when the current-user folder yields no
		// usable file.
		if( bestCurrentUserFound == -1 )
		{
			currentUserVersion = new System.Version( 0, 0, 0, 0 );
			currentConfigFiles = null;

			if(  System.IO.Directory.Exists( m_strOLDCurrentUserConfigFolder ) )
			{
				System.IO.DirectoryInfo oldCurrentUserConfigFolder = new System.IO.DirectoryInfo( m_strOLDCurrentUserConfigFolder );

				currentConfigFiles = oldCurrentUserConfigFolder.GetFiles( m_strConfigFilename + "-*." + m_strConfigFilenameExt);
		
				bestCurrentUserFound = FindBestMatch( ref currentConfigFiles, out currentUserVersion );
			}
		}

		System.Version allUsersVersion;
		System.IO.FileInfo[]	  allUsersConfigFiles;
		int	      bestAllUsersFound = -1;

		allUsersVersion = new System.Version( 0, 0, 0, 0 );
		allUsersConfigFiles = null;

        if( System.IO.Directory.Exists( m_strAllUsersConfigFolder ) )
		{
			System.IO.DirectoryInfo allUsersConfigFolder = new System.IO.DirectoryInfo( m_strAllUsersConfigFolder );
			allUsersConfigFiles = allUsersConfigFolder.GetFiles( m_strConfigFilename + "-*." + m_strConfigFilenameExt);
		
			bestAllUsersFound = FindBestMatch( ref allUsersConfigFiles, out allUsersVersion );
		}

		strConfigFilename = "";

		if( bestCurrentUserFound == -1 && bestAllUsersFound != -1 )
		{
			strConfigFilename = allUsersConfigFiles[bestAllUsersFound].FullName;
		}
		else if( bestCurrentUserFound != -1 && bestAllUsersFound == -1 )
		{
			strConfigFilename = currentConfigFiles[bestCurrentUserFound].FullName;
		}
		else if( bestCurrentUserFound != -1 && bestAllUsersFound != -1 )
		{
			// The current-user file wins ties; for example, current-user 1.3 against all-users 1.3
			// picks current-user, while current-user 1.2 against all-users 1.3 picks all-users.
			if( currentUserVersion >= allUsersVersion )
			{
				strConfigFilename = currentConfigFiles[bestCurrentUserFound].FullName;
			}
			else
			{
				strConfigFilename = allUsersConfigFiles[bestAllUsersFound].FullName;
			}
		}




		// With no versioned file found, the fallback is the unversioned SyntaxEditor.cfg, tried in
		// the current-user, old current-user and all-users folders, in that order.
		if( strConfigFilename == "" )
		{
			strConfigFilename = m_strCurrentUserConfigFolder + "\\";
			
			strConfigFilename += m_strConfigFilename;
			strConfigFilename += ".";
			strConfigFilename += m_strConfigFilenameExt;

            //test in the old current user folder
            if( File.Exists( strConfigFilename ) == false )
            {
                strConfigFilename = m_strOLDCurrentUserConfigFolder + "\\";

                strConfigFilename += m_strConfigFilename;
                strConfigFilename += ".";
                strConfigFilename += m_strConfigFilenameExt;

                //test in the common folder
                if( System.IO.File.Exists( strConfigFilename ) == false )
                {
                    strConfigFilename = m_strAllUsersConfigFolder + "\\";

                    strConfigFilename += m_strConfigFilename;
                    strConfigFilename += ".";
                    strConfigFilename += m_strConfigFilenameExt;


                    if( System.IO.File.Exists( strConfigFilename ) == false )
                    {
                        return false;
                    }
                }
            }
			
		}
		return true;
	}

	/// <summary>
	/// Returns true when there is nothing to load, true after a successful load, and false when
	/// opening or reading the file fails. Exceptions are swallowed.
	/// </summary>
	public bool LoadSettings()
	{
		if( !m_bInitialized )
		{
			Initialize();
		}

		string strFilename;

		if( FindConfigFile( out strFilename ) == false )
		{
			return true;
		}

		FileStream settingsFileStream = null;
		bool	res = false;

		try
		{
			settingsFileStream = new FileStream(strFilename, FileMode.Open, FileAccess.Read,FileShare.Read);
		
			if( settingsFileStream != null )
			{
				
				//load actipro cfg
				IFormatter format = new BinaryFormatter();
				// The binder lets files written by another version of this assembly bind to the
				// current types, and rejects types outside the settings.
				format.Binder=new MultiVersionDeserializationBinder();
			
				OnLoad( format, settingsFileStream );
				res = true;
			}
		}
		catch(System.Exception )
		{   
			//no settings 
		}  

		if( settingsFileStream != null )
		{
			settingsFileStream.Close();
			settingsFileStream.Dispose();
		}
		return res;
	}

	/// <summary>
	/// Always writes SyntaxEditor-&lt;assembly version&gt;.cfg in the current-user folder, creating
	/// the folder if needed. FindConfigFile later picks it up as an exact version match.
	/// </summary>
	public bool StoreSettings()
	{

		if( !m_bInitialized )
		{
			Initialize();
		}

		string strFilename = m_strCurrentUserConfigFolder + "\\";
		System.IO.Directory.CreateDirectory( m_strCurrentUserConfigFolder );

		System.Version fileVersion = Assembly.GetExecutingAssembly().GetName().Version;

		strFilename += m_strConfigFilename;
		strFilename += "-";
		strFilename += fileVersion.ToString();
		strFilename += ".";
		strFilename += m_strConfigFilenameExt;
				

		FileStream settingsFileStream = null;
		bool	bResult = false;

		try
		{
			// FileMode.Create truncates an existing file of the same version.
			settingsFileStream = new FileStream(strFilename, FileMode.Create, FileAccess.Write, FileShare.Write);
		
			if( settingsFileStream != null )
			{
				
				//store actipro cfg
				IFormatter format = new BinaryFormatter();
		
				OnStore( format, settingsFileStream );
				bResult = true;
			}
		}
		catch(System.Exception)
		{   
		}  

		if( settingsFileStream != null )
		{
			settingsFileStream.Close();
			settingsFileStream.Dispose();
		}
		return bResult;
	}

	public void ConfigureSettings()
	{
		if( !m_bInitialized )
		{
			Initialize();
		}

		// Settings are applied and saved only when the dialog closes with OK.
		SynEditSettingsForm dlg = new SynEditSettingsForm();

		if(dlg.ShowDialog() == DialogResult.OK)
		{
			dlg.ApplySettings();
			StoreSettings();
		}
	}

	public event System.EventHandler SettingsChanged;
	public event System.EventHandler ExternalParserChanged;
	public event System.EventHandler VerifyVisibilityEvent;

	public void ReparseAll()
	{
		if( !m_bInitialized )
		{
			Initialize();
		}

		// Tables are reset before the event, so handlers see the reset state.
		ResetTables();
		NotifyExternalParserChanged();
	}

	public void VerifyVisibility()
	{
		if( !m_bInitialized )
		{
			Initialize();
		}

		NotifyVerifyVisibility();
	}
	
	public ISynEditControl createSynEditControl()
	{
		if( !m_bInitialized )
		{
			Initialize();
		}

		ISynEditControl res = null;
		try
		{
      res = new SynEditControl();
    }
    catch( Exception exc )
    {
		  throw new Exception("Unable to create the Syntax Editor Control", exc);
    }

		return res;
	}

	/// <summary>
	/// Shared instance created by Singleton and dropped by Destroy. After Destroy, the next
	/// Singleton call returns a fresh, uninitialized instance.
	/// </summary>
	static private SynEditControlManagerImpl theSHLManager = null;
	public SynEditControlManagerImpl()
	{  
		m_bInitialized = false;
         
		m_deltaDisplayLineFontHeight = 4;

		m_language = null;
		m_miscSettings = null;
		m_defaultFont = null;
		m_profilerBrush = null;

		m_strAllUsersConfigFolder = "";
		m_strCurrentUserConfigFolder = "";
		m_strOLDCurrentUserConfigFolder = "";
		// Base name and extension combine into SyntaxEditor.cfg or SyntaxEditor-<version>.cfg.
		// FindBestMatch depends on this exact shape.
		m_strConfigFilename = "SyntaxEditor";
		m_strConfigFilenameExt = "cfg";
	}

  
	static public SynEditControlManagerImpl Singleton()
	{
		if( theSHLManager == null )
		{
			theSHLManager = new SynEditControlManagerImpl();
		}
		return theSHLManager;
	}

	static public void Destroy()
	{
		if( theSHLManager != null )
		{
			if( theSHLManager.CallBack != null )
			{
				theSHLManager.CallBack = null;
			}
			theSHLManager = null;
		}
	}
  
	bool	m_bInitialized;

	private void LoadLanguages()
	{
		try
		{
			// Array indices equal the Languages enum values, which retrieve_Language and
			// GetHighlightStyle rely on.
			int numLanguages = (int)DefinedLanguage.Languages.NUM_LANGUAGES;
			m_language = new DefinedLanguage[numLanguages];

			for(int i=0;i<numLanguages;++i)
			{
				switch( (DefinedLanguage.Languages)i )
				{
					case DefinedLanguage.Languages.LANG_NONE:
					{
						m_language[i] = new DefinedLanguageNone();
					}
					break;
					case DefinedLanguage.Languages.LANG_BRAVOZA:
					{
						m_language[i] = new DefinedLanguageBRAVOZA(m_strBravozaLanguage);
					}
					break;

					case DefinedLanguage.Languages.LANG_COMMENT:
					{
						m_language[i] = new DefinedLanguageComment(m_strCommentLanguage);
					}
					break;
				}

				// A Languages value without a case above leaves a null entry. This call then
				// throws, and the error is reported as "Unable to create the languages".
				m_language[i].Defaults();
            }
		}
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to create the languages", e);
		}
	}

	private void LoadMiscSettings()
	{
		try
		{
			m_miscSettings = new MiscSettings();
			m_defaultFont = new DefaultFont(new System.Drawing.Font("Courier New",9));
		}
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to apply the default settings", e);
		}
	}

	string m_strBravozaLanguage;

	private void LoadProfilerColumns()
	{
		try
		{
			// Brush index order follows this array: 0 blue, 1 red, 2 green.
			System.Drawing.Color[] brushColor = new System.Drawing.Color[] { 
				System.Drawing.Color.Blue, 
				System.Drawing.Color.Red, 
				System.Drawing.Color.Green 
			};

			m_profilerBrush = new System.Drawing.SolidBrush[brushColor.Length];
			for(int i=0;i<m_profilerBrush.Length;++i)
			{
				m_profilerBrush[i] = new System.Drawing.SolidBrush(brushColor[i]);
			}
		}
			
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to initialize the profiler brushes", e);
		}
	}


	private void TriggerStuff()
	{
		try
		{
			// Reading LanguageHCC builds the collection from every language. Writing it back sends
			// the collection through set_LanguageHCC_noNotify and NotifySettingsChanged, so
			// languages, default font and check style all start from one consistent set.
			m_defaultHCC = LanguageHCC;
			
			//trigger some initialization which are needed later on in the program
			LanguageHCC = m_defaultHCC;
		}
		catch (System.Exception e)
		{
			throw new System.Exception("Unable to initialize the lexical states", e);
		}
	}

	private void Initialize()
	{
		// Languages come first because LanguageHCC iterates them. Misc settings and font must
		// exist before TriggerStuff, whose setter reads m_defaultFont and
		// m_miscSettings.ElementCheckStyle.
		LoadLanguages();
		LoadMiscSettings();

		LoadImageLists();
		LoadProfilerColumns();

		TriggerStuff();

		// If any earlier step throws, the flag stays false, and the next initializing call repeats
		// every step. Setting it before the control is built means this class's lazy members
		// called during that construction skip Initialize.
		m_bInitialized = true;
		
		try
		{
			// Builds one control immediately, so a control that cannot be created fails here with
			// a wrapped exception.
			new SynEditControl();
		}
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to create the Syntax Editor Control", e);
		}
	}

	
	private void LoadImageLists()
	{
		LoadImageBreakpointsList();
		LoadImageCallstackList();
		LoadImageIdentifierTypeList();
	}

	private void LoadImageIdentifierTypeList()
	{

	}
	private void LoadImageBreakpointsList()
	{
		try
		{
			m_imgListBreakpoints = new ImageList();
			m_imgListBreakpoints.ImageSize = new System.Drawing.Size(14,14);
			m_imgListBreakpoints.TransparentColor = Color.Cyan;

			// Index order is enabled, disabled, conditional. A missing resource makes the Bitmap
			// constructor fail, which is reported as "Unable to load image list for breakpoints".
			m_imgListBreakpoints.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Breakpoints.bp_enabled.bmp")));
			m_imgListBreakpoints.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Breakpoints.bp_disabled.bmp")));
			m_imgListBreakpoints.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Breakpoints.bp_conditional.bmp")));
		}
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to load image list for breakpoints", e);
		}
	}

	private void LoadImageCallstackList()
	{
		try
		{
			m_imgListCallstack = new ImageList();
			m_imgListCallstack.ImageSize = new System.Drawing.Size(14,14);
			m_imgListCallstack.TransparentColor = Color.Cyan;

			// Index order is current, return, end of procedure. Cyan pixels render transparent.
			m_imgListCallstack.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Callstack.cs_current.bmp")));
			m_imgListCallstack.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Callstack.cs_return.bmp")));
			m_imgListCallstack.Images.Add(new System.Drawing.Bitmap(this.GetType().Assembly.GetManifestResourceStream("Bitmaps.Callstack.cs_endproc.bmp")));
		}
		catch(System.Exception e)
		{
			throw new System.Exception("Unable to load image list for callstack", e);
		}
	}
	public override HighlightingStyle GetHighlightStyle(int iStyle)
	{
		// Styles always come from the BRAVOZA language, whatever language a caller edits. This
		// needs a prior Initialize, because m_language is null until then.
		return m_language[(int)DefinedLanguage.Languages.LANG_BRAVOZA].Syntax.HighlightingStyles[iStyle];
	}
	public override HighlightingStyle GetUnknownStyle()
	{
		return GetHighlightStyle( (int)DefinedLanguageBRAVOZA.SECTION_NAMES.SN_UNKNOWN );
	}
	public override HighlightingStyle GetPartialStyle()
	{
		return GetHighlightStyle( (int)DefinedLanguageBRAVOZA.SECTION_NAMES.SN_FOLLOWING );
	}

	/// <summary>
	/// nLanguage is a Languages value; there is no initialization check here.
	/// </summary>
	public SyntaxLanguage retrieve_Language( int nLanguage )
	{
		return m_language[nLanguage].Syntax;
	}

	public SemanticParser retrieve_SemanticParser( int nLanguage )
	{
		return m_language[nLanguage].Parser;
	}

	public ImageList CallstackImgList
	{
		get
		{
			return m_imgListCallstack;
		}
	}
	public ImageList BreakpointImgList
	{
		get
		{
			return m_imgListBreakpoints;
		}
	}
	/// <summary>
	/// Stays null until SetTokenIconsBitmap has run.
	/// </summary>
	public ImageList IdentifierTypesImgList
	{
		get
		{
			return m_imgListIdentifierTypes;
		}
	}
	public CodeSnippetFolder CodeSnippetFolder
	{
		get
		{
			return m_CodeSnippetFolder;
		}
	}
	public System.Drawing.SolidBrush[] ProfilerBrush
	{
		get
		{
			return m_profilerBrush;
		}
	}
	
	public System.Drawing.Font Font
	{
		get
		{
			return m_defaultFont.Font;
		}
	}

	public LanguageHighlightingCategoryCollection DefaultLanguageHCC
	{
		get
		{
			// Returns a clone, so callers cannot change the stored defaults.
			return m_defaultHCC.Clone();
		}
	}

	public LanguageHighlightingCategoryCollection LanguageHCC
	{
		get
		{
			// Builds a fresh collection on each read, seeded with a new DefaultFont around the
			// current font. Each language appends its categories in enum order.
			LanguageHighlightingCategoryCollection res = new LanguageHighlightingCategoryCollection(new DefaultFont(m_defaultFont.Font));
			for(int i=0;i<m_language.Length;++i)
			{
				m_language[i].appendTo( res );
			}
			return res;
			
		}
		set
		{
			set_LanguageHCC_noNotify(value);
			NotifySettingsChanged();
		}
	}


	public MiscSettings Settings
	{
		get
		{
			return m_miscSettings;
		}
		set
		{
			set_MiscSettings_noNotify(value);
			NotifySettingsChanged();
		}
	}

	//this should not be used by anyone outside synEditControlManager
	public void set_MiscSettings_noNotify(MiscSettings otherMiscSettings)
	{
		m_miscSettings = otherMiscSettings;
		// The snippet folder is rebuilt on every settings change, so it always follows
		// SnippetFolder.
		setCodeSnippetFolder(m_miscSettings.SnippetFolder);
	}

	private void setCodeSnippetFolder(string codeSnippetFolder)
	{
		// If the configured folder does not exist, Snippets next to the parent of the executable's
		// folder is used. For example, an executable in <root>\bin gives <root>\Snippets.
		if( System.IO.Directory.Exists( codeSnippetFolder ) )
		{
			m_CodeSnippetFolder = new CodeSnippetFolder(
				"root",codeSnippetFolder);
		}
		else
		{
			string codeSnippetFolderAbs="";
			FileInfo fi=new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
			codeSnippetFolderAbs=fi.Directory.Parent.FullName+"\\Snippets";
			m_CodeSnippetFolder=new CodeSnippetFolder(
				"root",codeSnippetFolderAbs);
		}
	}
	
	//this should not be used by anyone outside synEditControlManager
	public void set_LanguageHCC_noNotify(LanguageHighlightingCategoryCollection collection)
	{
		// The collection's base font becomes the default font that fontHeight and Font report.
		m_defaultFont = collection.BaseFont ;
         
		for(int i=0;i<m_language.Length;++i)
		{
			m_language[i].updateFrom(collection);
		}
	}


	public void NotifySettingsChanged()
	{
		// The check style is pushed before the event is raised, so handlers see it already
		// applied.
		SetLiteralCheckStyle( m_miscSettings.ElementCheckStyle );
		OnSettingsChanged(EventArgs.Empty);
	}

	public void NotifyExternalParserChanged()
	{
		OnExternalParserChanged(EventArgs.Empty);
	}

	public void NotifyVerifyVisibility()
	{
		OnVerifyVisibility(EventArgs.Empty);
	}

	protected void OnSettingsChanged(EventArgs e)
	{
		if (this.SettingsChanged != null) {
			this.SettingsChanged(this, e);
		}
	}

	protected void OnExternalParserChanged(EventArgs e)
	{
		if (this.ExternalParserChanged != null) {
			this.ExternalParserChanged(this, e);
		}
	}

	protected void OnVerifyVisibility(EventArgs e)
	{
		if (this.VerifyVisibilityEvent != null) {
			this.VerifyVisibilityEvent(this, e);
		}
	}

	private void OnStore( IFormatter format, Stream outputStream )
	{
		LanguageHighlightingCategoryCollection hcc = LanguageHCC;
		
		// Highlighting comes first and misc settings second; OnLoad reads them in the same order.
		format.Serialize( outputStream, hcc );
		format.Serialize( outputStream, m_miscSettings );
	}

	private void OnLoad( IFormatter format, Stream inputStream )
	{

		// Both objects are read before either is applied, so a stream that fails while being read
		// leaves the current settings unchanged.
		LanguageHighlightingCategoryCollection hcc = (LanguageHighlightingCategoryCollection)format.Deserialize( inputStream );
    	MiscSettings miscSettings = (MiscSettings)format.Deserialize( inputStream );

		set_LanguageHCC_noNotify( hcc );
		set_MiscSettings_noNotify( miscSettings );

		NotifySettingsChanged();
	}
}

// --
// Reads the settings a former version of this assembly wrote: its types bind to this version.
// Only the types a settings file holds are read; any other type stops the load.
// --
public class MultiVersionDeserializationBinder : SerializationBinder
{
	/// <summary>
	/// Allowed types: the settings classes and the framework types they contain. Anything else is
	/// rejected.
	/// </summary>
	static readonly Type[] s_settingsTypes = { typeof(LanguageHighlightingCategoryCollection), typeof(LanguageHighlightingCategory),
		typeof(LanguageHighlightingStyle), typeof(DefaultFont), typeof(MiscSettings), typeof(LiteralElementCheckStyle),
		typeof(System.Collections.ArrayList), typeof(System.Drawing.Color) };

	public override Type BindToType(string assemblyName, string typeName)
	{
		Assembly current = Assembly.GetExecutingAssembly();
		Type type;
		// Names from this assembly match by simple name only, so a file stored under any version
		// binds to the current types.
		if (new AssemblyName(assemblyName).Name == current.GetName().Name)
		{
			type = current.GetType(typeName);
		}
		else
		{
			// Type.GetType returns null for an unresolvable name, and a null type is not in the
			// list, so it is rejected below.
			type = Type.GetType(typeName + ", " + assemblyName);
		}
		if (Array.IndexOf(s_settingsTypes, type) < 0)
		{
			throw new SerializationException("Not a type of the settings: " + typeName);
		}
		return type;
	}
}

// --
// this is a helper class, to get an ActiproSyntaxEditor control
// all we want to do is to catch and ignore the two exceptions
// the control throws, when no document is present.
// --
internal class TmpActiproSyntaxEditor : ActiproSoftware.SyntaxEditor.SyntaxEditor
{
	public TmpActiproSyntaxEditor()
	{	}

	protected override void OnGotFocus(
		System.EventArgs e)
	{
		try
		{
			// Any exception from the base handler is discarded, not only the two described above.
			base.OnGotFocus(e);
		}
		catch (System.Exception)
		{
		}
	}

	protected override void OnLostFocus(
		System.EventArgs e)
	{
		try
		{
			base.OnLostFocus(e);
		}
		catch (System.Exception)
		{
		}
	}
}

}
