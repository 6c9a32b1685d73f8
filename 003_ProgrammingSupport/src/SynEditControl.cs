/*
 * Hosts a syntax-highlighting editor inside a COM-visible user control that a host program drives
 * through the public members and hears from through an ISynEditControlCallback. Initialize must
 * run before use: it stores the callback, gives the editor a fresh document tagged with a
 * colorizer helper, and subscribes to the shared SynEditControlManagerImpl singleton. That
 * singleton supplies the settings, languages, semantic parsers, member tables, image lists and
 * snippets that this control reads. Editor events are passed back to the host through the
 * callback: text changes, focus, context menus, tooltips, profiler margin data and special keys.
 * Auto-completion walks the token stream backwards from the caret to find the word to replace and
 * the member table that supplies candidates. Uninitialize detaches from the singleton and disposes
 * the editor.
 */
namespace ProgrammingSupport {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using ActiproSoftware.SyntaxEditor;
    using ActiproSoftware.SyntaxEditor.Commands;

    /// <summary>
    /// Most members forward to the single hosted syntaxEditor. Handlers for context menus, key
    /// presses, margin painting and tooltips call m_callBack without checking it for null, so
    /// Initialize must have run before the user can interact with the control.
    /// </summary>
    public class SynEditControl : UserControl, ISynEditControl {
        /// <summary>
        /// Bit flags that the host ORs together into FindAndSelect's findFlags; each one is tested
        /// with its own mask. For example, 0x0011 combines FIND_FORWARD and FIND_IGNORECASE into a
        /// forward, case-insensitive search.
        /// </summary>
        private int FIND_FORWARD = 0x0001;
        private int FIND_BACKWARD = 0x0002;
        private int FIND_IGNORECASE = 0x0010;
        private int FIND_WORDSONLY = 0x0020;
        private int FIND_SELECTION_ONLY = 0x0040;

        /// <summary>
        /// Result codes returned by the file methods. EDIT_OK (0) is success, and each nonzero
        /// value names the category of exception that was caught, so the host can switch on a
        /// number without ever seeing the exception.
        /// </summary>
        private int EDIT_ERROR_GENERAL = 1;
        private int EDIT_ERROR_SHARING = 2;
        private int EDIT_ERROR_NOFILE = 3;
        private int EDIT_ERROR_IO = 4;
        private int EDIT_ERROR_NOMEM = 5;
        /// <summary>
        /// Only InsertEncodedFile, SaveEncodedFile and LoadEncodedFile return this code.
        /// InsertFile, SaveFile and LoadFile report a fallback exception through their general
        /// handler, as EDIT_ERROR_GENERAL.
        /// </summary>
        private int EDIT_ERROR_ENCODING = 6;
        private int EDIT_OK = 0;
        /// <summary>
        /// Compared with Marshal.GetHRForException of a caught IOException to separate a sharing
        /// violation (the file is locked by another process) from other I/O failures. The cast
        /// needs unchecked because the hexadecimal value is larger than int.MaxValue.
        /// </summary>
        private const int HResultSharingViolation = unchecked((int)0x80070020);

        /// <summary>
        /// Initializes state before InitializeComponent builds the editor. The three command
        /// objects are created once and reused for every keystroke by syntaxEditor_KeyTyping, which
        /// compares commands against the default line-break command's type and substitutes the
        /// other two.
        /// </summary>
        public SynEditControl() {
            m_bWantSpecial = false;
            m_bSmartIndent = false;
            m_nProfilerColumns = 0;
            m_arrayProfilerColumnOffset = null;
            m_pSmartLineBreakCommand = new SmartInsertLineBreakCommand();
            m_pValidateInfoTipCommand = new ValidateInfoTipCommand();
            m_pDefaultLineBreakCommand = new InsertLineBreakCommand();
            // The first updateSettings call, made on Load, looks up the syntax language by this
            // number unless the host has already set Language.
            m_lLanguage = 0;
            m_bMultiLineFeatures = false;
            // A zero ExternalMemberID and a null accessor array both mean "not fetched yet". The
            // first read of either property therefore calls UpdateAccessorTree, which asks the
            // host for both values.
            m_cached_ExternalMemberID = 0;
            m_cached_accessorNodes = null;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// The delegates are kept in fields so that UnregisterHandlers can remove exactly these
        /// instances from the singleton's events. While they stay subscribed, the longer-lived
        /// singleton holds a reference to this control through them.
        /// </summary>
        EventHandler settingsChangedHandler;
        EventHandler externalParserChangedHandler;
        EventHandler VerifyVisibilityHandler;
        /// <summary>
        /// Created in Initialize, stored as the document's Tag and passed to
        /// BRAVOZAParser.ManualReparse in ReparseText.
        /// </summary>
        SynEditControlTokenColorizerHelper m_SynEditControlTokenColorizerHelper;
        SmartInsertLineBreakCommand m_pSmartLineBreakCommand;
        ValidateInfoTipCommand m_pValidateInfoTipCommand;
        InsertLineBreakCommand m_pDefaultLineBreakCommand;
        /// <summary>
        /// Token produced by the last completion, or null. DocumentTextChanged clears it on any
        /// edit. When auto-complete is requested again with this very token just before the caret,
        /// PostfixAutocomplete inserts a suffix instead of showing the member list.
        /// </summary>
        Token m_lastCompletedToken;
        /// <summary>
        /// Both values are set by setProfilerMarginFormat: the column count, and each column's
        /// right edge in pixels from the margin's left. A count of zero makes
        /// syntaxEditor_UserMarginPaint return without drawing.
        /// </summary>
        int m_nProfilerColumns;
        int[] m_arrayProfilerColumnOffset;
        /// <summary>
        /// Read only by syntaxEditor_KeyTyping, where it decides whether Enter uses the smart
        /// line-break command. The editor's own SmartIndent event is neutralised separately.
        /// </summary>
        bool m_bSmartIndent;

        /// <summary>
        /// Paired with UnregisterHandlers, which removes these same delegate instances; Initialize
        /// calls this once after the document is set up.
        /// </summary>
        private void RegisterHandlers() {
            settingsChangedHandler = new System.EventHandler(this.SynEditManager_SettingsChanged);
            externalParserChangedHandler = new EventHandler(this.SynEditManager_ExternalParserChanged);
            VerifyVisibilityHandler = new EventHandler(this.SynEditManager_VerifyVisibility);

            // The singleton is shared by every control instance, so a single SettingsChanged event
            // reaches all open editors.
            SynEditControlManagerImpl singleton = SynEditControlManagerImpl.Singleton();

            singleton.SettingsChanged += settingsChangedHandler;
            singleton.ExternalParserChanged += externalParserChangedHandler;
            singleton.VerifyVisibilityEvent += VerifyVisibilityHandler;
        }

        /// <summary>
        /// Runs from Uninitialize. It detaches from the singleton's events in the reverse order of
        /// RegisterHandlers, drops the callback, clears the document Tag and finally disposes the
        /// editor, so the editor cannot be used afterwards.
        /// </summary>
        private void UnregisterHandlers() {
            SynEditControlManagerImpl singleton = SynEditControlManagerImpl.Singleton();

            singleton.VerifyVisibilityEvent -= VerifyVisibilityHandler;
            singleton.ExternalParserChanged -= externalParserChangedHandler;
            singleton.SettingsChanged -= settingsChangedHandler;
            VerifyVisibilityHandler = null;
            externalParserChangedHandler = null;
            settingsChangedHandler = null;
            // With the callback gone, the handlers that check m_callBack (text change, focus, font
            // change) stop calling into the host.
            m_callBack = null;
            syntaxEditor.Document.Tag = null;
            syntaxEditor.Dispose();
        }
        /// <summary>
        /// Lazily filled member tables for the host's accessors.
        /// SynEditManager_ExternalParserChanged resets the cache to null. Without a callback
        /// UpdateAccessorTree leaves it null, and null is returned.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public MemberTable[] AccessorNodes {
            get {
                if(m_cached_accessorNodes == null) {
                    UpdateAccessorTree();
                }
                return m_cached_accessorNodes;
            }
        }

        ISynEditControlCallback m_callBack;
        MemberTable[] m_cached_accessorNodes;
        UInt64 m_cached_ExternalMemberID;

        /// <summary>
        /// Zero doubles as the "not loaded" marker. If the host's external member ID really is
        /// zero, each read asks the host again through UpdateAccessorTree.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public UInt64 ExternalMemberID {
            get {
                if(m_cached_ExternalMemberID == 0) {
                    UpdateAccessorTree();
                }
                return m_cached_ExternalMemberID;
            }
        }
        /// <summary>
        /// Zero-based character offset of the caret in the document text.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int CaretOffset {
            get {
                return syntaxEditor.Caret.Offset;
            }
        }

        /// <summary>
        /// Replaces the designer-created document with a new one. Any language or settings already
        /// applied to the old document do not carry over, so settings are reapplied only on Load or
        /// when the singleton raises SettingsChanged. It always returns true.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool Initialize(ISynEditControlCallback callBack) {
            m_callBack = callBack;
            syntaxEditor.Document = new ActiproSoftware.SyntaxEditor.Document();
            m_SynEditControlTokenColorizerHelper = new SynEditControlTokenColorizerHelper(this);
            // UnregisterHandlers clears this Tag again before the editor is disposed.
            syntaxEditor.Document.Tag = m_SynEditControlTokenColorizerHelper;

            RegisterHandlers();

            return true;
        }
        /// <summary>
        /// After this call the editor has been disposed, and the control should not be used again.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void Uninitialize() {
            UnregisterHandlers();
        }

        /// <summary>
        /// Asks the host for the external member ID and the IDs of the accessor members, then
        /// resolves each ID to a MemberTable through the singleton. The array keeps the host's
        /// order: IDs {7, 9} give [table for 7, table for 9]. Without a callback, both caches are
        /// reset to their "not loaded" values.
        /// </summary>
        protected void UpdateAccessorTree() {
            if(m_callBack != null) {
                UInt64 externalMemberID;
                UInt64[] AccessorMemberIDs;

                m_callBack.GetAccessorTree(out externalMemberID, out AccessorMemberIDs);
                m_cached_ExternalMemberID = externalMemberID;
                // The array is sized from the host's ID list, so an empty list yields an empty,
                // non-null array. That marks the cache as loaded and stops further refetches.
                m_cached_accessorNodes = new MemberTable[AccessorMemberIDs.Length];

                for(int i = 0; i < AccessorMemberIDs.Length; i++) {
                    m_cached_accessorNodes[i] = SynEditControlManagerImpl.Singleton().GetMemberTable(AccessorMemberIDs[i]);
                }
            } else {
                m_cached_ExternalMemberID = 0;
                m_cached_accessorNodes = null;
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // base.Dispose also disposes child controls such as syntaxEditor, as Control.Dispose
            // does in Windows Forms.
            if( disposing && ( components != null )) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();

            syntaxEditor = new TmpActiproSyntaxEditor();

            this.SuspendLayout();

            syntaxEditor.UnicodeEnabled = true;
            syntaxEditor.AllowDrop = true;
            syntaxEditor.Border = new ActiproSoftware.Drawing.SimpleBorder(ActiproSoftware.Drawing.SimpleBorderStyle.Solid, System.Drawing.SystemColors.ControlDark);
            syntaxEditor.BracketHighlightBackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(128)));
            syntaxEditor.BracketHighlightBorderColor = System.Drawing.Color.Transparent;
            syntaxEditor.BracketHighlightForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
            syntaxEditor.BracketHighlightingVisible = true;
            syntaxEditor.CurrentLineHighlightBorderColor = System.Drawing.Color.DarkGray;
            syntaxEditor.DefaultContextMenuEnabled = false;
            syntaxEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            syntaxEditor.Document = document1;
            syntaxEditor.Font = new System.Drawing.Font("Courier New", 9F);
            syntaxEditor.HideSelection = true;
            syntaxEditor.IndentationGuidesVisible = false;
            syntaxEditor.IndentType = ActiproSoftware.SyntaxEditor.IndentType.None;
            syntaxEditor.IndicatorMarginBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.SystemColors.Info);
            syntaxEditor.IndicatorMarginVisible = false;
            syntaxEditor.Location = new System.Drawing.Point(0, 0);
            syntaxEditor.Name = "syntaxEditor";
            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Both;
            syntaxEditor.SelectionMarginWidth = 0;
            syntaxEditor.Size = new System.Drawing.Size(302, 302);
            syntaxEditor.TabIndex = 0;
            syntaxEditor.TextAreaDisabledBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.Color.WhiteSmoke);
            syntaxEditor.UseDisabledRenderingForReadOnlyMode = true;
            syntaxEditor.UserMarginBackgroundFill = new ActiproSoftware.Drawing.SolidColorBackgroundFill(System.Drawing.SystemColors.Info);

            syntaxEditor.IntelliPromptMemberListClosing += new System.ComponentModel.CancelEventHandler(this.syntaxEditor_IntelliPromptMemberListClosing);
            syntaxEditor.IntelliPromptMemberListClosed += new System.ComponentModel.CancelEventHandler(this.syntaxEditor_IntelliPromptMemberListClosed);
            syntaxEditor.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.syntaxEditor_PreviewKeyDown);
            syntaxEditor.GotFocus += new System.EventHandler(this.syntaxEditor_GotFocus);
            syntaxEditor.DocumentTextChanged += new ActiproSoftware.SyntaxEditor.DocumentModificationEventHandler(this.syntaxEditor_DocumentTextChanged);
            syntaxEditor.KeyTyping += new ActiproSoftware.SyntaxEditor.KeyTypingEventHandler(this.syntaxEditor_KeyTyping);
            syntaxEditor.TokenMouseHover += new ActiproSoftware.SyntaxEditor.TokenMouseEventHandler(this.syntaxEditor_TokenMouseHover);
            syntaxEditor.LostFocus += new System.EventHandler(this.syntaxEditor_LostFocus);
            syntaxEditor.UserMarginPaint += new ActiproSoftware.SyntaxEditor.UserMarginPaintEventHandler(this.syntaxEditor_UserMarginPaint);
            syntaxEditor.DocumentSyntaxLanguageLoaded += new ActiproSoftware.SyntaxEditor.SyntaxLanguageEventHandler(this.syntaxEditor_DocumentSyntaxLanguageLoaded);
            syntaxEditor.SmartIndent += new ActiproSoftware.SyntaxEditor.SmartIndentEventHandler(this.syntaxEditor_SmartIndent);
            syntaxEditor.IntelliPromptMemberListItemDescriptionRequested += new System.EventHandler(this.syntaxEditor_IntelliPromptMemberListItemDescriptionRequested);
            syntaxEditor.ContextMenuRequested += new ActiproSoftware.SyntaxEditor.ContextMenuRequestEventHandler(this.syntaxEditor_ContextMenuRequested);
            syntaxEditor.UserMarginMouseHover += new ActiproSoftware.SyntaxEditor.UserMarginMouseEventHandler(this.syntaxEditor_UserMarginMouseHover);
            syntaxEditor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.syntaxEditor_KeyDown);
            syntaxEditor.DocumentSyntaxLanguageLoading += new ActiproSoftware.SyntaxEditor.SyntaxLanguageEventHandler(this.syntaxEditor_DocumentSyntaxLanguageLoading);
            syntaxEditor.FontChanged += new System.EventHandler(this.syntaxEditor_FontChanged);
            syntaxEditor.TokenMouseDown += new ActiproSoftware.SyntaxEditor.TokenMouseEventHandler(this.syntaxEditor_TokenMouseDown);
            syntaxEditor.Trigger += new ActiproSoftware.SyntaxEditor.TriggerEventHandler(this.syntaxEditor_Trigger);
            syntaxEditor.IntelliPromptMemberListSelectedItemChanged += new System.EventHandler(this.syntaxEditor_IntelliPromptMemberListSelectedItemChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.syntaxEditor);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SynEditControl";
            this.Size = new System.Drawing.Size(302, 302);
            this.VisibleChanged += new System.EventHandler(this.SynEditControl_VisibleChanged);
            this.Load += new System.EventHandler(this.SynEditControl_Load);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Designer container, disposed in Dispose when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created in InitializeComponent and docked to fill the control. Nearly every public
        /// member forwards to it.
        /// </summary>
        private TmpActiproSyntaxEditor syntaxEditor;
        /// <summary>
        /// Applies the shared settings when the control first loads, after InitializeComponent's
        /// hard-coded defaults, so the singleton's values override them.
        /// </summary>
        private void SynEditControl_Load(object sender, System.EventArgs e) {
            updateSettings(true);
        }

        /// <summary>
        /// Shows one of three host menus, chosen by where the click fell: the indicator margin, the
        /// profiler (user) margin, or the text. The text position is computed from the client point
        /// first, because PositionFromLocation works in editor coordinates; only afterwards is the
        /// point converted to screen coordinates for the host.
        /// </summary>
        private void syntaxEditor_ContextMenuRequested(object sender, ContextMenuRequestEventArgs e) {
            System.Drawing.Point menuLocation = e.MenuLocation;
            Position textLocation = syntaxEditor.SelectedView.PositionFromLocation(menuLocation, LocationToOffsetAlgorithm.Default);
            menuLocation = syntaxEditor.PointToScreen(menuLocation);

            if(syntaxEditor.IndicatorMarginVisible) {
                // The indicator margin begins at x = 0, so any X below its width falls inside it;
                // with a width of 20, a click at X = 5 opens the indicator menu.
                if(e.MenuLocation.X < syntaxEditor.IndicatorMarginWidth) {
                    m_callBack.showIndicatorMarginContextMenu(menuLocation.X, menuLocation.Y, textLocation.Line);
                    return;
                }
            }
            if(syntaxEditor.UserMarginVisible) {
                // The user margin stands right of the indicator and line-number margins.
                int userMarginLeft = (syntaxEditor.IndicatorMarginVisible ? syntaxEditor.IndicatorMarginWidth : 0) + (syntaxEditor.LineNumberMarginVisible ? syntaxEditor.LineNumberMarginWidth : 0);
                // Example: with an indicator width of 20 and a line-number width of 40,
                // userMarginLeft is 60. For a user margin width of 50, X from 60 to 109 opens the
                // profiler menu.
                if(e.MenuLocation.X >= userMarginLeft && e.MenuLocation.X < userMarginLeft + syntaxEditor.UserMarginWidth) {
                    m_callBack.showProfilerMarginContextMenu(menuLocation.X, menuLocation.Y, textLocation.Line);
                    return;
                }
            }
            // Anything outside both margins gets the general menu at the screen point.
            m_callBack.showContextMenu(menuLocation.X, menuLocation.Y);
        }

        private void syntaxEditor_DocumentSyntaxLanguageLoaded(object sender, SyntaxLanguageEventArgs e) {
        }

        /// <summary>
        /// Runs while a language is being loaded into the document. If the singleton holds a
        /// semantic parser for the current language number, it replaces the language's own parser;
        /// ReparseText later checks for this parser's type.
        /// </summary>
        private void syntaxEditor_DocumentSyntaxLanguageLoading(object sender, SyntaxLanguageEventArgs e) {
            SemanticParser parser = SynEditControlManagerImpl.Singleton().retrieve_SemanticParser(m_lLanguage);

            if(parser != null) {
                e.Language.SemanticParser = parser;
            }
        }

        /// <summary>
        /// Any edit forgets the remembered completion token, so the next auto-complete shows a list
        /// rather than a postfix. The host receives the new line count and character count, for
        /// example 3 and 42.
        /// </summary>
        private void syntaxEditor_DocumentTextChanged(object sender, DocumentModificationEventArgs e) {
            m_lastCompletedToken = null;
            if(m_callBack != null) {
                m_callBack.NotifyIsChanged(syntaxEditor.Document.Lines.Count, syntaxEditor.Document.Length);
            }
        }


        private void syntaxEditor_IntelliPromptMemberListClosing(object sender, CancelEventArgs e) {
            if(!e.Cancel) {
                Member member = (Member)syntaxEditor.IntelliPrompt.MemberList.SelectedItem.Tag;
            }
        }

        private void syntaxEditor_IntelliPromptMemberListSelectedItemChanged(object sender, EventArgs e) {
        }
        /// <summary>
        /// Selects the tables and scopes fillAutoCompleteList uses. User lists the accessor tables,
        /// System adds the singleton's system table, and Property and Unit select those completion
        /// scopes.
        /// </summary>
        enum CompletionContext {
            User,
            System,
            Property,
            Unit,
        }

        /// <summary>
        /// Rewrites the command that the editor is about to run for a keystroke. With smart indent
        /// on and the document writable, Enter's default line-break command is swapped for the
        /// smart one. The exact type comparison means a subclass of the default command is left in
        /// place.
        /// </summary>
        private void syntaxEditor_KeyTyping(object sender, KeyTypingEventArgs e) {
            if(m_bSmartIndent && !syntaxEditor.Document.ReadOnly && e.KeyData == Keys.Return) {
                if(e.Command != null) {
                    if(e.Command.GetType() == m_pDefaultLineBreakCommand.GetType()) {
                        e.Command = m_pSmartLineBreakCommand;
                    }
                }
            }
            // While a parameter info tip is open, each keystroke's command is wrapped in a macro
            // that runs ValidateInfoTipCommand afterwards, so the tip is checked against the text
            // as it stands after the key.
            if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                if(e.Command != null) {
                    MacroCommand tmpCmd = new MacroCommand();
                    tmpCmd.Add(e.Command);
                    tmpCmd.Add(m_pValidateInfoTipCommand);
                    e.Command = tmpCmd;
                }
                else {
                    // Keys that carry no command of their own still trigger the tip check.
                    e.Command = m_pValidateInfoTipCommand;
                }
            }
        }

        /// <summary>
        /// Turns off the editor's built-in smart indentation. Any indentation on Enter comes only
        /// from SmartInsertLineBreakCommand through syntaxEditor_KeyTyping.
        /// </summary>
        private void syntaxEditor_SmartIndent(object sender, ActiproSoftware.SyntaxEditor.SmartIndentEventArgs e) {
            e.IndentAmount = 0;
            e.PerformIndent = false;
        }


        /// <summary>
        /// Ctrl plus a left click on a string literal is consumed whether or not it opens anything.
        /// ModifierKeys must equal Control exactly, so Ctrl+Shift+click is not handled here.
        /// </summary>
        private void syntaxEditor_TokenMouseDown(object sender, ActiproSoftware.SyntaxEditor.TokenMouseEventArgs e) {
            if(e.Button == System.Windows.Forms.MouseButtons.Left && Control.ModifierKeys == System.Windows.Forms.Keys.Control) {
                if(e.Token.ID == (int)TokenKeys.StringLiteral) {
                    e.Cancel = true;
                    string linkText = syntaxEditor.Document.GetTokenText(e.Token);
                    Uri linkUri;
                    // Only absolute http or https URIs are opened; other schemes and relative text
                    // are ignored.
                    if(Uri.TryCreate(linkText, UriKind.Absolute, out linkUri) &&
                        (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps)) {
                        // Process.Start with a URL string hands it to the shell, which opens it
                        // with the system's default handler on .NET Framework.
                        Process.Start(linkUri.AbsoluteUri);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses tooltip text for the token under the mouse; every branch that supplies text also
        /// sets Cancel to true. In single-line mode nothing is supplied. String literals get their
        /// own text plus a link hint. Tokens carrying a Member try, in order: the host text when a
        /// selection exists, the host text alone when the indicator margin is visible, the member's
        /// own tooltip, then the host text. Comments use only the host text.
        /// </summary>
        private void syntaxEditor_TokenMouseHover(object sender, ActiproSoftware.SyntaxEditor.TokenMouseEventArgs e) {
            if(!m_bMultiLineFeatures) {
                e.Cancel = false;
                return;
            }

            // Tokens inside collapsed outline nodes and whitespace tokens fall through without any
            // tooltip being set.
            if (!e.IsCollapsedNode && !e.Token.IsWhitespace) {
                if(e.Token.ID == (int)TokenKeys.StringLiteral) {
                    e.ToolTipText = syntaxEditor.Document.GetTokenText(e.Token) + "<br/><b>CTRL + click to follow link</b>";
                    e.Cancel = true;
                    return;
                }
                if(e.Token.SemanticParseData != null) {
                    Member member = (Member)e.Token.SemanticParseData;
                    string infoText = "";

                    // With a non-empty selection the host is asked first, even if the hovered
                    // token lies outside the selection; in that case the host receives the token's
                    // line instead of the selected text.
                    if(syntaxEditor.SelectedView.Selection.Length > 0 && getDraranixTooltipText(e.Token, out infoText)) {
                        e.ToolTipText = infoText;
                        e.Cancel = true;
                        return;
                    }

                    // While the indicator margin is shown, the member's own tooltip is never used;
                    // only host text can appear, or nothing at all.
                    if(IndicatorMarginVisible) {
                        if(getDraranixTooltipText(e.Token, out infoText)) {
                            e.ToolTipText = infoText;
                            e.Cancel = true;
                            return;
                        }
                        e.Cancel = false;
                        return;
                    }

                    // Outside those cases the member's tooltip is preferred, and the host is asked
                    // only when the member offers none.
                    if(member.GetToolTip(out infoText)) {
                        e.ToolTipText = infoText;
                        e.Cancel = true;
                        return;
                    }

                    if(getDraranixTooltipText(e.Token, out infoText)) {
                        e.ToolTipText = infoText;
                        e.Cancel = true;
                        return;
                    }
                    e.Cancel = false;
                    return;
                }
                else if(e.Token.ID == (int)TokenKeys.Comment) {
                    string infoText = "";
                    if(getDraranixTooltipText(e.Token, out infoText)) {
                        e.ToolTipText = infoText;
                        e.Cancel = true;
                        return;
                    }
                    else {
                        e.Cancel = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the arguments for the host's getTooltipText. If the token starts inside the
        /// selection (both ends inclusive), the selected text is sent with start and length -1.
        /// Otherwise the token's line text is sent with the start relative to the line. Example: a
        /// line from offset 100 to 130 with a token at 112 sends start 12 and a length value of 30.
        /// </summary>
        private bool getDraranixTooltipText(Token token, out string toolTipText) {
            int selBegin = -1, selEnd = -1;
            int tokenLine;

            // StartOffset is greater than EndOffset after a backward selection, so the two are put
            // in ascending order before the range test.
            if(syntaxEditor.SelectedView.Selection.StartOffset > syntaxEditor.SelectedView.Selection.EndOffset) {
                selBegin = syntaxEditor.SelectedView.Selection.EndOffset;
                selEnd = syntaxEditor.SelectedView.Selection.StartOffset;
            }
            else {
                selBegin = syntaxEditor.SelectedView.Selection.StartOffset;
                selEnd = syntaxEditor.SelectedView.Selection.EndOffset;
            }
            tokenLine = syntaxEditor.Document.Lines.IndexOf(token.StartOffset);
            int docLineBegin = syntaxEditor.Document.Lines[tokenLine].StartOffset;
            int docLineEnd = syntaxEditor.Document.Lines[tokenLine].EndOffset;
            int tokenStart = token.StartOffset;
            int tokenLength = docLineEnd;
            string tokenSource;

            // An empty selection still matches when the token starts exactly at the caret, because
            // both bounds are inclusive.
            if(selBegin <= token.StartOffset && token.StartOffset <= selEnd) {
                tokenSource = syntaxEditor.SelectedView.SelectedText;
                tokenStart = -1;
                tokenLength = -1;
            }
            else {
                tokenSource = syntaxEditor.Document.Lines[tokenLine].Text;
                tokenStart -= docLineBegin;
                tokenLength -= docLineBegin;
            }
            return m_callBack.getTooltipText(tokenSource, tokenStart, tokenLength, out toolTipText);
        }

        /// <summary>
        /// Maps the hovered display line to its document line, which differs from the display line
        /// index when word wrap splits lines. It then asks the host for that line's profiler
        /// tooltip.
        /// </summary>
        private void syntaxEditor_UserMarginMouseHover(object sender, UserMarginMouseEventArgs e) {
            int displayLineStartOffset = e.View.DisplayLines[e.DisplayLineIndex].StartOffset;
            int lineIndex = e.View.SyntaxEditor.Document.Lines.IndexOf(displayLineStartOffset);
            string infoText = "";

            if(m_callBack.getProfilerMarginTooltipText(lineIndex, out infoText)) {
                e.ToolTipText = infoText;
                e.Cancel = true;
                return;
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Draws the profiler columns for one display line. Only the first display line of a
        /// document line gets the host's data, right-aligned at each column's offset. Every display
        /// line gets the vertical separators, and the document's last line also gets a closing
        /// rule. Example: data "12|3.5" with offsets {30, 61} ends "12" at x+30 and "3.5" at x+61.
        /// </summary>
        private void syntaxEditor_UserMarginPaint(object sender, UserMarginPaintEventArgs e) {
            if(m_nProfilerColumns == 0) {
                return;
            }

            int columnNr = 0;
            string ColumnData = "";

            if(e.IsFirstDisplayLineForDocumentLine) {
                if(m_callBack.getProfilerMarginData(e.DocumentLineIndex, out ColumnData)) {
                    char[] chSeparator = { '|', ':', '\t' };

                    // The data is split on '|', ':' or tab, the same separators as
                    // setProfilerMarginFormat. The host must not return more fields than the
                    // format had columns, because each field indexes m_arrayProfilerColumnOffset.
                    System.Collections.IEnumerator strArrayIterator = ColumnData.Split(chSeparator).GetEnumerator();
                    columnNr = 0;
                    
                    StringFormat strFormat = new StringFormat();
                    strFormat.Alignment = StringAlignment.Far;

                    while(strArrayIterator.MoveNext()) {
                        // Brushes cycle by column index: with 3 brushes, column index 3 reuses
                        // brush 0.
                        int brushColor = columnNr % SynEditControlManagerImpl.Singleton().ProfilerBrush.Length;
                        SolidBrush brush = SynEditControlManagerImpl.Singleton().ProfilerBrush[brushColor];
                        string value = (string)strArrayIterator.Current;

                        // StringAlignment.Far with a point makes the text end at that x, so values
                        // line up against each column's right edge.
                        e.Graphics.DrawString(value, e.Font, brush, e.DisplayLineBounds.Left + m_arrayProfilerColumnOffset[columnNr], e.DisplayLineBounds.Top, strFormat);
                        columnNr ++;
                    }
                    strFormat.Dispose();
                }
            }
            // A new pen in the margin's fore colour is created for each paint and disposed at the
            // end.
            Pen pen = new Pen(e.ForeColor);
            columnNr = 0;
            for(; columnNr < m_nProfilerColumns; columnNr++) {
                e.Graphics.DrawLine(pen, e.DisplayLineBounds.Left + m_arrayProfilerColumnOffset[columnNr], e.DisplayLineBounds.Top, e.DisplayLineBounds.Left + m_arrayProfilerColumnOffset[columnNr], e.DisplayLineBounds.Bottom);
            }

            // Bottom is one past the last pixel row of the line's bounds, so Bottom - 1 keeps the
            // rule inside the last line.
            if(e.IsLastDisplayLineForDocumentLine && e.DocumentLineIndex == syntaxEditor.Document.Lines.Count - 1) {
                e.Graphics.DrawLine(pen, e.DisplayLineBounds.Left, e.DisplayLineBounds.Bottom - 1, e.DisplayLineBounds.Right, e.DisplayLineBounds.Bottom - 1);
            }
            pen.Dispose();
        }

        /// <summary>
        /// Leaves keys to the editor while an info tip or the member list is open. While a snippet
        /// is being edited, it only handles Escape, which cancels the snippet. Otherwise some keys
        /// go to the host's OnKeyDown, whose return value becomes Handled: Ctrl+Enter when
        /// WantSpecial is set, Up on the first line or Down on the last line when WantSpecial is
        /// set, and Tab when the editor does not accept tabs.
        /// </summary>
        private void syntaxEditor_KeyDown(object sender, KeyEventArgs e) {
            if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                return;
            }
            else if(syntaxEditor.IntelliPrompt.MemberList.Visible) {
                return;
            }
            else if(syntaxEditor.IntelliPrompt.CodeSnippets.IsActive) {
                if(e.KeyCode == Keys.Escape) {
                    syntaxEditor.IntelliPrompt.CodeSnippets.Cancel();
                }
                return;
            }
            // KeyCode is the key without its modifiers (Mono's KeyValue keeps them).
            switch (e.KeyCode) {
                case Keys.Return:
                    if(m_bWantSpecial && e.Control) {
                        // Plain Enter is left to the editor; only Ctrl+Enter with WantSpecial set
                        // reaches the host.
                        e.Handled = m_callBack.OnKeyDown(e.Alt, e.Control, e.Shift, (int)e.KeyCode);
                    }
                    break;
                case Keys.Tab:
                    if(!syntaxEditor.AcceptsTab) {
                        e.Handled = m_callBack.OnKeyDown(e.Alt, e.Control, e.Shift, (int)e.KeyCode);
                    }
                    else if(SynEditControlManagerImpl.Singleton().Settings.TabActivatesSnippets) {
                        e.Handled = syntaxEditor_InsertSnippet(false);
                    }
                    break;
                case Keys.Up:
                    if(syntaxEditor.Caret.Position.Line == 0 && m_bWantSpecial) {
                        e.Handled = m_callBack.OnKeyDown(e.Alt, e.Control, e.Shift, (int)e.KeyCode);
                    }
                    break;
                case Keys.Down:
                    // Count - 1 is the last line; a one-line document sends both Up and Down to
                    // the host.
                    if(syntaxEditor.Caret.Position.Line == syntaxEditor.Document.Lines.Count - 1 && m_bWantSpecial) {
                        e.Handled = m_callBack.OnKeyDown(e.Alt, e.Control, e.Shift, (int)e.KeyCode);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports the singleton's shared font height rather than this editor's font, the same
        /// value updateSettings applies as the minimum line height.
        /// </summary>
        private void syntaxEditor_FontChanged(object sender, System.EventArgs e) {
            if(m_callBack != null) {
                m_callBack.fontChanged(SynEditControlManagerImpl.Singleton().fontHeight);
            }
        }

        /// <summary>
        /// An exception from the host is shown in a message box instead of propagating into the
        /// editor's focus event.
        /// </summary>
        private void syntaxEditor_GotFocus(object sender, System.EventArgs e) {
            if(m_callBack != null) {
                try {
                    m_callBack.GotFocus();
                }
                catch(Exception exc) {
                    System.Windows.Forms.MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// An open parameter info tip is hidden first, so it does not stay on screen after focus
        /// has moved away.
        /// </summary>
        private void syntaxEditor_LostFocus(object sender, System.EventArgs e) {
            if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                syntaxEditor.IntelliPrompt.InfoTip.Hide();
            }

            if(m_callBack != null) {
                try {
                    m_callBack.LostFocus();
                }
                catch(Exception exc) {
                    System.Windows.Forms.MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Reapplies all shared settings to this instance whenever the singleton raises
        /// SettingsChanged.
        /// </summary>
        private void SynEditManager_SettingsChanged(object sender, System.EventArgs e) {
            updateSettings(false);
        }

        /// <summary>
        /// A different external parser can change member IDs, so both accessor caches are reset to
        /// "not loaded" before the text is reparsed. The next read of AccessorNodes or
        /// ExternalMemberID fetches them again from the host.
        /// </summary>
        private void SynEditManager_ExternalParserChanged(object sender, System.EventArgs e) {
            m_cached_accessorNodes = null;
            m_cached_ExternalMemberID = 0;
            ReparseText();
        }

        private void SynEditManager_VerifyVisibility(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// Fills the member list from a table chosen by context. Without a prefix, the accessor
        /// tables are merged through the singleton, with the system table added for System context,
        /// and listed in Unit or Private scope. With a prefix, Property and Unit contexts use their
        /// own scopes. Otherwise the prefix is listed in Private scope when it is one of this
        /// control's accessor tables, and in Public scope when it is not.
        /// </summary>
        private void fillAutoCompleteList(IMemberTable prefix, CompletionContext cc, IntelliPromptMemberList list) {
            if(prefix == null) {
                MemberTable[] accessors;

                accessors = null;
                if(cc == CompletionContext.System) {
                    // The system table goes after the accessor tables, so two accessors give the
                    // merged array [accessor 0, accessor 1, system table].
                    accessors = new MemberTable[AccessorNodes.Length + 1];
                    int i;
                    for(i = 0; i < AccessorNodes.Length; i++) {
                        accessors[i] = AccessorNodes[i];
                    }
                    accessors[AccessorNodes.Length] = SynEditControlManagerImpl.Singleton().GetSystemTable();
                }
                else {
                    accessors = AccessorNodes;
                }

                MultiMemberTable memberTable = SynEditControlManagerImpl.Singleton().GetMemberTable(accessors);
                if(cc == CompletionContext.Unit) {
                    memberTable.appendAutoCompleteList(CompletionScope.Unit, list);
                }
                else {
                    memberTable.appendAutoCompleteList(CompletionScope.Private, list);
                }
            }
            else {
                if(cc == CompletionContext.Property) {
                    prefix.appendAutoCompleteList(CompletionScope.Property, list);
                }
                else if(cc == CompletionContext.Unit) {
                    prefix.appendAutoCompleteList(CompletionScope.Unit, list);
                }
                else {
                    // The match uses reference equality, so the prefix must be the same table
                    // object the singleton returned for an accessor ID. The loop does not stop at
                    // a hit, but only found versus not found matters.
                    int foundIndex = -1;
                    for(int i = 0; i < AccessorNodes.Length; i++) {
                        if(AccessorNodes[i] == prefix) {
                            foundIndex = i;
                        }
                    }
                    if(foundIndex == -1) {
                        prefix.appendAutoCompleteList(CompletionScope.Public, list);
                    }
                    else {
                        prefix.appendAutoCompleteList(CompletionScope.Private, list);
                    }
                }
            }
        }
        #region AutoComplete Functionality
        /// <summary>
        /// Shows or completes the member list for the range from replaceStartOffset up to
        /// replaceEndOffset. The list is cleared, refilled and tagged each time with whether the
        /// chosen item should be remembered for postfix completion. A non-empty range is completed
        /// in place through CompleteWord; an empty range opens the list at that offset.
        /// </summary>
        private void syntaxEditor_AutoComplete(IMemberTable tokenInfo, CompletionContext cc, int replaceStartOffset, int replaceEndOffset, bool bSetLastCompletedToken) {
            IntelliPromptMemberList list = syntaxEditor.IntelliPrompt.MemberList;

            list.Clear();
            list.ImageList = SynEditControlManagerImpl.Singleton().IdentifierTypesImgList;
            fillAutoCompleteList(tokenInfo, cc, list);

            IntelliPromptMemberListData MemberListData = new IntelliPromptMemberListData();
            MemberListData.SetLastCompletedToken = bSetLastCompletedToken;
            // syntaxEditor_IntelliPromptMemberListClosed reads this Tag to decide whether to
            // remember the inserted token.
            syntaxEditor.IntelliPrompt.MemberList.Tag = MemberListData;

            if(list.Count > 0) {
                // Example: for StartOffset 10 and EndOffset 12, DetermineReplace gives 10 and 13,
                // so replaced_len is 3.
                int replaced_len = replaceEndOffset - replaceStartOffset;

                if(replaced_len > 0) {
                    // When CompleteWord finishes the word directly, no list close follows, so the
                    // token before the caret's token is remembered here, if requested, for a later
                    // postfix completion.
                    if(list.CompleteWord(replaceStartOffset, replaced_len)) {
                        if(bSetLastCompletedToken) {
                            int beginTokenLocation = syntaxEditor.Document.Tokens.IndexOf(syntaxEditor.Caret.Offset);
                            TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(beginTokenLocation);
                            m_lastCompletedToken = tokenStream.PeekReverse();
                        }
                        else {
                            m_lastCompletedToken = null;
                        }
                    }
                }
                else {
                    // An empty range (replaced_len 0) opens the list at the caret with nothing to
                    // overwrite yet.
                    list.Show(replaceStartOffset, replaced_len);
                }
            }
        }
        /// <summary>
        /// Token kinds that DetermineTokenToComplete and DetermineTokenToCompleteAtDefault accept
        /// as the word to replace, and that the Keyword branch of DetermineTokenToCompleteContext
        /// accepts as a context. A null token returns false.
        /// </summary>
        private bool IsWordToken(Token token) {
            bool bRetVal = false;

            if(null == token) {
                return false;
            }
            switch ((TokenKeys)token.ID) {
                case TokenKeys.AssignmentOperator:
                case TokenKeys.BracketBegin:
                case TokenKeys.BracketEnd:
                case TokenKeys.ClosureOperator:
                case TokenKeys.Descriptor:
                case TokenKeys.FunctionReference:
                case TokenKeys.Label:
                case TokenKeys.Prefix:
                case TokenKeys.Reference:
                case TokenKeys.RelationalOperator:
                case TokenKeys.SetHandle:
                case TokenKeys.UnivHandle:
                    bRetVal = true;
                    break;
                default:
                    bRetVal = false;
                    break;
            }
            return bRetVal;
        }

        /// <summary>
        /// Number-literal kinds, the counterpart of IsWordToken for completion inside literal-like
        /// lexical states. A null token returns false.
        /// </summary>
        private bool IsLiteralWordToken(Token token) {
            bool bRetVal = false;

            if(null == token) {
                return false;
            }
            switch ((TokenKeys)token.ID) {
                case TokenKeys.IntegerLiteral:
                case TokenKeys.RealLiteral:
                    bRetVal = true;
                    break;
                default:
                    bRetVal = false;
                    break;
            }
            return bRetVal;
        }

        /// <summary>
        /// Reads backwards from the current token until it reaches a token of lower nesting depth,
        /// then steps one more token back. It returns true only when that lower-depth token was
        /// found after position 0. Example: at index 3 of depths 0, 1, 2, 2, it stops on index 1
        /// and moves to index 0. If the lower-depth token is the very first token, the result is
        /// false.
        /// </summary>
        private bool SkipScopeReverse(TokenStream tokenStream) {
            if(tokenStream.IsPastEnd) {
                return false;
            }

            Token searchToken = tokenStream.Peek();
            int nestingLevel = searchToken.NestingDepth;

            if(tokenStream.Position > 0) {
                do {
                    searchToken = tokenStream.ReadReverse();
                }
                while ((tokenStream.Position > 0) && (searchToken.NestingDepth >= nestingLevel));
            }
            if(tokenStream.Position > 0 && searchToken.NestingDepth < nestingLevel) {
                tokenStream.ReadReverse();
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Example with StartOffset 10 and EndOffset 14: a caret at 11 through 14 counts as inside,
        /// while a caret at 10 does not. With bWhitespace set, the token must also be whitespace.
        /// </summary>
        private bool CaretInsideToken(Token tokenAtHand, bool bWhitespace) {
            if((tokenAtHand.StartOffset < syntaxEditor.Caret.Offset)
                && (syntaxEditor.Caret.Offset <= tokenAtHand.EndOffset)
                && (!bWhitespace || tokenAtHand.IsWhitespace)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Past the end of the stream there is no current token, so the caret counts as outside.
        /// </summary>
        private bool CaretInsideCurrentToken(TokenStream tokenStream, bool bWhitespace) {
            if(tokenStream.IsPastEnd) {
                return false;
            }
            else {
                return CaretInsideToken(tokenStream.Peek(), bWhitespace);
            }
        }
        //returns true is the current Token denotes a white space
        private bool IsWhiteSpaceToken(Token token) {
            // Used by SkipWhitespaceReverse.
            return token.IsWhitespace;
        }
        //Skips all whitespace.
        //Postcondition: current Token does not denote whitespace
        private void SkipWhitespaceReverse(TokenStream tokenStream) {
            // At position 0 the method returns without looking, so a whitespace first token stays
            // current.
            Token token = null;

            if(tokenStream.Position == 0) {
                return;
            }
            token = tokenStream.Peek();
            while(((tokenStream.Position > 0)) && ((IsWhiteSpaceToken(token)))) {
                tokenStream.ReadReverse();
                token = tokenStream.Peek();
            }
        }

        //Determines replace offsets (a.o.) for token to be replaced by the suffix to be completed
        private void DetermineReplace(TokenStream tokenStream, Token token, ref int replaceStartOffset, ref int replaceEndOffset) {
            // Example: StartOffset 10 and EndOffset 12 give the range 10 to 13, which
            // syntaxEditor_AutoComplete turns into a length of 3.
            replaceStartOffset = token.StartOffset;
            replaceEndOffset = token.EndOffset + 1;
        }

        //returns true if supplied token denotes an SML path separator
        private bool IsPathSeparator(Token token) {
            // Infix and Keyword tokens count as separators; every other token kind does not.
            switch((TokenKeys)token.ID) {
                case TokenKeys.Infix:
                case TokenKeys.Keyword:
                    return true;
                default:
                    break;
            }
            return false;
        }


        //Determines the token that is to be completed in the specified tokenStream,
        //starting with the token before the token the specified tokenStream points to
        //Parameters:
        //  tokenStream TokenStream that positions at the token for which its preceding token is to be handled
        //  replaceStartOffset and replaceEndOffset offsets of start and end of preceding token to be replaced,
        //  returned when method returns true;
        //Returns:
        //  true if a token to complete is found, postcondition:
        //      previous token is non-KeywordToken
        //  false if no token to complete is found, postcondition:
        //      current position of tokenStream is not changed
        private bool DetermineTokenToCompleteAtDefault(TokenStream tokenStream, ref int replaceStartOffset, ref int replaceEndOffset) {
            // Looks one token back from the current one. A word token is consumed and becomes the
            // range to replace. Any other token consumes nothing, and the method still succeeds
            // with the caret-only range unless it is at the start of the stream or the previous
            // token opens an argument list.
            Token token = null;

            token = tokenStream.PeekReverse();
            if(IsWordToken(token)) {
                tokenStream.ReadReverse();
                DetermineReplace(tokenStream, token, ref replaceStartOffset, ref replaceEndOffset);
                return true;
            }
            else { //end of document when (PeekReverse() == null) or no word token
                if(token == null || token.ID == (int)TokenKeys.ArgumentListBegin) {
                    return false;
                }
                return true;
            }
        }
        //Determines the token that is to be completed in the specified tokenStream, starting with
        // the token the specified tokenStream points to
        //Parameters:
        //  tokenStream TokenStream that positions at the token for which its preceding token is to be handled
        //  replaceStartOffset and replaceEndOffset offsets of start and end of preceding token to be replaced,
        //      returned when method returns true;
        //Returns:
        //  true if a token to complete is found, postcondition:
        //      previous token is non-KeywordToken
        //  false if no token to complete is found, postcondition:
        //      current position of tokenStream is not changed

        private bool DetermineTokenToComplete(TokenStream tokenStream, ref int replaceStartOffset, ref int replaceEndOffset) {
            // Tries the current token first and falls back to the previous one through
            // DetermineTokenToCompleteAtDefault. An empty document succeeds with the caret range
            // unchanged, while a current ArgumentListBegin token stops completion.
            Token token = null;

            if (tokenStream.IsPastEnd) { //past end of program, no token found
                if (tokenStream.Position == 0) { //empty program
                    return true; //complete set of root expressions
                }
                return DetermineTokenToCompleteAtDefault(tokenStream, ref replaceStartOffset, ref replaceEndOffset);
            }
            token = tokenStream.Peek();
            if (IsWordToken(token)) {
                DetermineReplace(tokenStream, token, ref replaceStartOffset, ref replaceEndOffset);
                return true;
            }
            else { //no explicit token found, completion part empty string
                if(token.ID == (int)TokenKeys.ArgumentListBegin) {
                    return (false);
                }
                //token found for which not explicit context is determined, go on
                return DetermineTokenToCompleteAtDefault(tokenStream, ref replaceStartOffset, ref replaceEndOffset);
            }
        }
        //Determines the context for the token to complete, which is to be found at the tokenstream directly preceding the token at hand.
        // e.g. if the syntaxEditor.Caret is positioned at the end of file "a.b.", "b" denotes the token to complete, "a" denotes
        // the context of "b". All before "a" is done by method "DetermineTokenToComplete()".
        //Parameters:
        //  tokenStream TokenStream that positions at the token which to begin with. tokenStream is completely
        //      initialized to point at the token with the specified precedingTokenOffset
        //  contextInfo the member table of the context for the token to complete, set by this method
        //Returns:
        //  true if a token to complete is found
        //  false if no token to complete is found
        private bool DetermineTokenToCompleteContext(TokenStream tokenStream, ref IMemberTable contextInfo) {
            // Reads one token back from the word to complete and picks the member table that
            // supplies candidates. AssignmentOperator, BraceBegin, BracketBegin, CommaToken,
            // ConflictOperator and Delimiter leave contextInfo null, which means root expressions.
            // Keyword and Infix tokens look further back for a member. ArgumentListBegin aborts
            // completion.
            Token token = null;

            if (tokenStream.Position > 0) { //not empty expression
                token = tokenStream.ReadReverse();
                TokenKeys key = (TokenKeys)token.ID;
                switch(key) {
                    case TokenKeys.AssignmentOperator:
                    case TokenKeys.BraceBegin:
                    case TokenKeys.BracketBegin:
                    case TokenKeys.CommaToken:
                    case TokenKeys.ConflictOperator:
                    case TokenKeys.Delimiter:
                        break;
                    case TokenKeys.Keyword:
                        // After a Keyword token, the token before it decides. A resolved word
                        // gives its member's table. Whitespace, ParenBegin, an unresolved word, or
                        // nothing at all gives the user table. Any other token aborts.
                        if(tokenStream.Position > 0) {
                            token = tokenStream.ReadReverse();
                            if(!IsWordToken(token)) {
                                if(token.IsWhitespace) {
                                    contextInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                                }
                                else if((TokenKeys)token.ID == TokenKeys.ParenBegin) {
                                    contextInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                                }
                                else {
                                    return false;
                                }
                            }
                            else if(token.SemanticParseData != null) {
                                Member member = (Member)token.SemanticParseData;
                                contextInfo = member.m_MemberTable;
                            }
                            else { //token found for which not explicit context is determined
                                contextInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                            }
                        }
                        else {
                            contextInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                        }
                        break;
                    case TokenKeys.Infix:
                        //skip whitespace reverse
                        //if currentToken = ")" then skip in reverse to starting parens "("
                        //check currentToken whether it denotes an identifier, otherwise no metadata context for preceding identifer can be found
                        //we're done
                        if(token.SemanticParseData != null) {
                            // An infix token can carry parse data itself; in that case its
                            // member's table is the context, and no further tokens are read.
                            Member member = (Member)token.SemanticParseData;
                            contextInfo = member.m_MemberTable;
                            break;
                        }
                        else if(tokenStream.Position > 0) {
                            // The stream steps onto the token before the infix and past any
                            // whitespace, so spaces between the operand and the infix do not
                            // matter.
                            token = tokenStream.ReadReverse();
                            SkipWhitespaceReverse(tokenStream);
                            token = tokenStream.Peek();
                            if((TokenKeys)token.ID == TokenKeys.ParenEnd) {
                                // A ParenEnd operand means a parenthesised group. SkipScopeReverse
                                // moves to the token before its opening bracket, and that token's
                                // member table becomes the context. Completion is abandoned if
                                // that token has no parse data.
                                if(SkipScopeReverse(tokenStream)) {
                                    if(tokenStream.Position > 0) {
                                        token = tokenStream.Peek();
                                        if(token.SemanticParseData != null) {
                                            Member member = (Member)token.SemanticParseData;
                                            contextInfo = member.m_MemberTable;
                                            break;
                                        }
                                    }
                                }
                                return false;
                            }
                            // A Prefix token directly before the operand is stepped over. The
                            // token that is then current must carry parse data, or completion is
                            // abandoned.
                            if((TokenKeys)token.ID == TokenKeys.Prefix) {
                                token = tokenStream.ReadReverse();
                            }
                            if(token.SemanticParseData != null) {
                                Member member = (Member)token.SemanticParseData;
                                contextInfo = member.m_MemberTable;
                                break;
                            }
                        }
                        return false;
                    case TokenKeys.ArgumentListBegin:
                        return false;
                    default:
                        //no explicit token found, null context for the token to complete
                        break;
                }
            }
            // Reached for separators, resolved contexts and the empty expression; contextInfo is
            // either a table or null for the root.
            return true;
        }

        /// <summary>
        /// When the list closes with an item chosen, the token at caret - 1 is remembered if the
        /// Tag asked for it; that is the last character of the inserted text. A cancelled close
        /// leaves the remembered token unchanged.
        /// </summary>
        private void syntaxEditor_IntelliPromptMemberListClosed(object sender, CancelEventArgs e) {
            if(!e.Cancel) {
                IntelliPromptMemberListData data = (IntelliPromptMemberListData)syntaxEditor.IntelliPrompt.MemberList.Tag;
                if(data != null && data.SetLastCompletedToken) {
                    int beginTokenLocation = syntaxEditor.Document.Tokens.IndexOf(syntaxEditor.Caret.Offset - 1);
                    TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(beginTokenLocation);
                    m_lastCompletedToken = tokenStream.Peek();
                }
                else {
                    m_lastCompletedToken = null;
                }
            }
        }
        /// <summary>
        /// Entry point for completion at the caret. An open list is completed instead. A repeat
        /// request right after a remembered token turns into postfix insertion. The current token's
        /// lexical state can then choose a table, scope or literal mode. Finally the word and its
        /// context are found by walking back through the tokens.
        /// </summary>
        private void syntaxEditor_AutoComplete(bool bIncludeAll) {
            if(syntaxEditor.IntelliPrompt.MemberList.Visible == true) {
                syntaxEditor.IntelliPrompt.MemberList.Complete();
                return;
            }

            CompletionContext cc = CompletionContext.User;
            if(bIncludeAll == true) {
                // System context makes fillAutoCompleteList add the singleton's system table to
                // the accessor tables.
                cc = CompletionContext.System;
            }

            int beginTokenLocation = syntaxEditor.Document.Tokens.IndexOf(syntaxEditor.Caret.Offset);
            TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(beginTokenLocation);

            // List matching is case-insensitive for both the popup and CompleteWord.
            syntaxEditor.IntelliPrompt.MemberList.CaseSensitiveMatch = false;

            // The replace range starts empty at the caret. DetermineTokenToComplete widens it to a
            // word token when there is one; otherwise the list opens at the caret.
            int replaceStartOffset = syntaxEditor.Caret.Offset;
            int replaceEndOffset = syntaxEditor.Caret.Offset;
            IMemberTable tokenInfo = null;
            // Forwarded as the "remember completed token" flag. Only the universal handle and
            // definition states clear it.
            bool bFastText = true;

            if(tokenStream.Position > 0) { //not empty expression
                Token token = tokenStream.PeekReverse();

                // Reference equality on Token: the token before the caret must be the very object
                // that was remembered, and DocumentTextChanged clears that object on any edit.
                if(m_lastCompletedToken == token) {
                    PostfixAutocomplete(tokenStream);
                    return;
                }
                token = tokenStream.Peek();
                // The switch reads the token's lexical state, not its own ID, so every token
                // inside a string or code block is classified by that enclosing state.
                switch((TokenKeys)token.LexicalState.ID) {
                    case TokenKeys.UnivHandle:
                    case TokenKeys.UnivDefinition:
                        tokenInfo = SynEditControlManagerImpl.Singleton().GetOptionTable();
                        cc = CompletionContext.System;
                        bFastText = false;
                        break;
                    case TokenKeys.StringLiteral:
                    case TokenKeys.SystemStringLiteral:
                    case TokenKeys.CodeBlock:
                        syntaxEditor_AutoCompleteLiteral(cc);
                        return;
                    case TokenKeys.MathInstruction:
                        if(tokenStream.Position > 0) {
                            token = tokenStream.PeekReverse();
                            // A math instruction directly after a Delimiter falls through to
                            // normal completion; any other predecessor uses literal completion.
                            if(token.ID != (int)TokenKeys.Delimiter) {
                                syntaxEditor_AutoCompleteLiteral(cc);
                                return;
                            }
                        }
                        break;
                    case TokenKeys.Remainder:
                        cc = CompletionContext.Unit;
                        break;
                    case TokenKeys.Property:
                        cc = CompletionContext.Property;
                        break;
                }
            }

            // A caret inside a whitespace token completes at the caret with an empty range,
            // without searching back for a word or a context.
            if(CaretInsideCurrentToken(tokenStream, true)) {
                syntaxEditor_AutoComplete(tokenInfo, cc, replaceStartOffset, replaceEndOffset, bFastText);
            }
            else if((DetermineTokenToComplete(tokenStream, ref replaceStartOffset, ref replaceEndOffset)) &&
                (DetermineTokenToCompleteContext(tokenStream, ref tokenInfo))) {
                // Both the word and its context must be found; otherwise no list is shown.
                syntaxEditor_AutoComplete(tokenInfo, cc, replaceStartOffset, replaceEndOffset, bFastText);
            }
        }

        

        /// <summary>
        /// Asks the singleton for the text that follows the remembered member, given that member's
        /// external ID and this control's ExternalMemberID, and inserts it at the caret. The
        /// remembered token is then cleared, so a third request shows the list again.
        /// </summary>
        private void PostfixAutocomplete(TokenStream tokenStream) {
            if(m_lastCompletedToken != null) {
                string postfixText = "";
                // Tokens without parse data give a null member, and nothing is inserted.
                Member member = (Member)m_lastCompletedToken.SemanticParseData;

                if(member != null) {
                    if(SynEditControlManagerImpl.Singleton().GetAutoCompleteEx(member.m_ExternalMemberID, ExternalMemberID, out postfixText)) {
                        syntaxEditor.SelectedView.InsertText(postfixText);
                    }
                }
                m_lastCompletedToken = null;
            }
        }


        /// <summary>
        /// Literal counterpart of DetermineTokenToComplete, built on IsLiteralWordToken. The
        /// current number literal, or failing that the previous one, becomes the replace range. At
        /// the document start without a literal it fails; otherwise it succeeds unless the previous
        /// token is ArgumentListBegin.
        /// </summary>
        private bool DetermineLiteralTokenToComplete(TokenStream tokenStream, ref int replaceStartOffset, ref int replaceEndOffset) {
            Token token = null;

            if(!tokenStream.IsPastEnd) {
                token = tokenStream.Peek();
            }
            if(IsLiteralWordToken(token)) {
                DetermineReplace(tokenStream, token, ref replaceStartOffset, ref replaceEndOffset);
                return true;
            }
            // Position 0 has no previous token, so PeekReverse below is never reached there.
            if(tokenStream.Position == 0) { //beginning of document
                return false;//no word token to complete
            }
            token = tokenStream.PeekReverse();
            if(IsLiteralWordToken(token)) {
                tokenStream.ReadReverse();
                DetermineReplace(tokenStream, token, ref replaceStartOffset, ref replaceEndOffset);
            }
            else { //no word token, check if it is a proper context:
                switch((TokenKeys)token.ID) {
                    case TokenKeys.ArgumentListBegin:
                        return false;
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the token before the literal. Openers and separators succeed with no context. A
        /// Prefix succeeds only when a number literal precedes it, or when it is the first token.
        /// Every other kind, including handles and argument lists, rejects completion.
        /// </summary>
        private bool DetermineLiteralTokenToCompleteContext(TokenStream tokenStream, ref Token tokenContext) {
           
            if(tokenStream.Position > 0) { //not empty expression
                tokenContext = tokenStream.ReadReverse();
                switch((TokenKeys)tokenContext.ID) {
                    case TokenKeys.AssignmentOperator:
                    case TokenKeys.BraceBegin:
                    case TokenKeys.BracketBegin:
                    case TokenKeys.CommaToken:
                    case TokenKeys.Delimiter:
                    case TokenKeys.ParenBegin:
                        tokenContext = null;//this token has no context, but it is a valid token to continue
                        break;
                    case TokenKeys.Prefix:
                        //check if this prefix is a valid identifier, otherwise no completion for prefixes
                        if(tokenStream.Position > 0) {
                            tokenContext = tokenStream.ReadReverse();
                            if(IsLiteralWordToken(tokenContext)) {
                                break;
                            }
                        }
                        else {
                            tokenContext = null;//this token has no context, but it is a valid token to continue
                            break;
                        }
                        return false;
                    case TokenKeys.ArgumentListBegin:
                    case TokenKeys.SetHandle:
                    case TokenKeys.UnivHandle:
                    default:
                        //no valid context for the token to complete
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Completion inside literal-like lexical states always lists from the user table; the
        /// token walk only decides whether to complete and which range to replace. A caret inside
        /// whitespace remembers the completed token, but the walked path does not.
        /// </summary>
        private void syntaxEditor_AutoCompleteLiteral(CompletionContext cc) {
            int tokenNr = syntaxEditor.Document.Tokens.IndexOf(syntaxEditor.Caret.Offset);
            TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(tokenNr);
            Token tokenContext = null;
            int replaceStartOffset = syntaxEditor.Caret.Offset;
            int replaceEndOffset = syntaxEditor.Caret.Offset;

            if(CaretInsideCurrentToken(tokenStream, true)) {
                IMemberTable tokenInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                syntaxEditor_AutoComplete(tokenInfo, cc, replaceStartOffset, replaceEndOffset, true);
            }
            else if((DetermineLiteralTokenToComplete(tokenStream, ref replaceStartOffset, ref replaceEndOffset)) &&
                (DetermineLiteralTokenToCompleteContext(tokenStream, ref tokenContext))) {
                IMemberTable tokenInfo = null;

                //tokenContext is now the token that precedes the token to complete
                if(tokenContext == null) { //the token that precedes the token to complete, has no preceding context
                    tokenInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                }
                else {
                    tokenInfo = SynEditControlManagerImpl.Singleton().GetUserTable();
                }
                syntaxEditor_AutoComplete(tokenInfo, cc, replaceStartOffset, replaceEndOffset, false);
            }
        }
        #endregion

        /// <summary>
        /// Looks at the token before the stream position, which for an opening-bracket trigger is
        /// the token before the bracket just typed, and returns its member's tooltip. With no such
        /// token, no member, or no tooltip, it returns false with empty text.
        /// </summary>
        private bool GetArgumentTokenInfoText(TokenStream tokenStream, bool IncludeComment, out string infoText) {
            if(tokenStream.Position > 0) {
                Token currentToken = tokenStream.PeekReverse();

                if(currentToken.SemanticParseData != null) {
                    Member member = (Member)currentToken.SemanticParseData;

                    infoText = "";
                    if(member.GetToolTip(out infoText)) {
                        return true;
                    }
                }
            }
            infoText = "";
            return false;
        }

        /// <summary>
        /// Reacts to the language's named triggers. The stream starts at the token holding the
        /// character just typed, at caret - 1. Dot and colon triggers start completion with system
        /// members included. Opening brackets push a parameter info tip onto a chain kept in the
        /// tip's Tag, closing brackets at the right depth pop it, and a semicolon trigger hides the
        /// tip.
        /// </summary>
        private void syntaxEditor_Trigger(object sender, ActiproSoftware.SyntaxEditor.TriggerEventArgs e) {
            int offsetWithinToken = syntaxEditor.Caret.Offset;
            int nrStartTokenLocation = syntaxEditor.Document.Tokens.IndexOf(offsetWithinToken - 1);
            TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(nrStartTokenLocation);

            if(string.Compare(e.Trigger.Key, "AutoCompleteTriggerDot") == 0) {
                // Nothing is completed for a dot typed as the very first token.
                if(tokenStream.Position > 0) { //not empty expression
                    syntaxEditor_AutoComplete(true);
                }
            }
            else if(string.Compare(e.Trigger.Key, "AutoCompleteTriggerColon") == 0) {
                // Completion starts only when the typed colon was lexed as a Keyword token.
                Token token = tokenStream.Peek();
                if((TokenKeys)token.ID == TokenKeys.Keyword) {
                    syntaxEditor_AutoComplete(true);
                }
            }
            else if(string.Compare(e.Trigger.Key, "BracketArgumentListOpenTrigger") == 0 ||
                string.Compare(e.Trigger.Key, "ParenArgumentListOpenTrigger") == 0) {
                string infoText;
                if(GetArgumentTokenInfoText(tokenStream, true, out infoText)) {
                    // A visible tip is hidden but kept as Prev of the new context, so nested
                    // argument lists stack up and the outer tip reappears when the inner list
                    // closes.
                    InfoTipContext oldContext = null;
                    if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                        oldContext = (InfoTipContext)syntaxEditor.IntelliPrompt.InfoTip.Tag;
                        // The Tag is set to 0 before hiding, so it no longer refers to the old
                        // context while the tip is hidden.
                        syntaxEditor.IntelliPrompt.InfoTip.Tag = 0;
                        syntaxEditor.IntelliPrompt.InfoTip.Hide();
                    }
                    // Starts again at the bracket token just typed, which becomes the new
                    // context's start token.
                    tokenStream = syntaxEditor.Document.GetTokenStream(nrStartTokenLocation);
                    InfoTipContext newContext = new InfoTipContext(tokenStream.Peek(), infoText);
                    // Searches forward for the first BracketEndToken exactly one nesting level
                    // deeper than the opening token. If Find fails, the loop ends and whatever
                    // token the stream then points at is stored.
                    tokenStream.Position = nrStartTokenLocation;
                    while(tokenStream.Find("BracketEndToken", true) && tokenStream.Peek().NestingDepth != newContext.startToken.NestingDepth + 1);
                    newContext.firstMatchingToken = tokenStream.Peek();
                    tokenStream.Position = nrStartTokenLocation;
                    // The first semicolon after the bracket is recorded as well; without one, the
                    // field keeps its initial value.
                    if(tokenStream.Find("SemiColonToken", true)) {
                        newContext.firstSemiColonToken = tokenStream.Peek();
                    }
                    // The caret offset is stored and converted to a line position, to be used for
                    // placing the tip.
                    newContext.currentDisplayPosition.offset = syntaxEditor.Caret.Offset;
                    newContext.currentDisplayPosition.Offset2Line(syntaxEditor.Document);
                    newContext.Prev = oldContext;
                    syntaxEditor.IntelliPrompt.InfoTip.Tag = newContext;
                    newContext.Show(syntaxEditor.IntelliPrompt.InfoTip, true);
                }
            }
            else if(string.Compare(e.Trigger.Key, "BracketArgumentListCloseTrigger") == 0 ||
                string.Compare(e.Trigger.Key, "ParenArgumentListCloseTrigger") == 0) {
                if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                    InfoTipContext context = (InfoTipContext)syntaxEditor.IntelliPrompt.InfoTip.Tag;
                    // Only a closing bracket one level deeper than the start token closes the tip;
                    // a start depth of 1 needs depth 2. Brackets closed at other depths leave the
                    // tip alone.
                    if(tokenStream.Peek().NestingDepth == (context.startToken.NestingDepth + 1)) {
                        syntaxEditor.IntelliPrompt.InfoTip.Tag = 0;
                        syntaxEditor.IntelliPrompt.InfoTip.Hide();
                        InfoTipContext oldContext = context;
                        context = oldContext.Prev;
                        // Unlinking Prev detaches the popped context from the rest of the chain.
                        oldContext.Prev = null;
                        if(context != null) {
                            syntaxEditor.IntelliPrompt.InfoTip.Tag = context;
                            context.Show(syntaxEditor.IntelliPrompt.InfoTip, true);
                        }
                    }
                }
            }
            else if(string.Compare(e.Trigger.Key, "SemiColonArgumentListCloseAllTrigger") == 0) {
                // A semicolon discards the whole chain at once: the Tag is set to null and the tip
                // is hidden.
                if(syntaxEditor.IntelliPrompt.InfoTip.Visible) {
                    InfoTipContext context = (InfoTipContext)syntaxEditor.IntelliPrompt.InfoTip.Tag;

                    syntaxEditor.IntelliPrompt.InfoTip.Tag = null;
                    syntaxEditor.IntelliPrompt.InfoTip.Hide();
                }
            }
        }

        /// <summary>
        /// Treats the word that ends at the selection end as a snippet shortcut and activates a
        /// matching snippet over it, returning true only in that case. Example: "for" before an end
        /// offset of 13 gives wordBegin 10 and abbrevLength 3. When nothing matches, or at the
        /// document start, the insert-snippet popup is shown if allowed, yet false is still
        /// returned.
        /// </summary>
        private bool syntaxEditor_InsertSnippet(bool bSelectSnippetAllowed) {
            if(syntaxEditor.SelectedView.Selection.EndOffset > 0) { //do not look at beginning of document
                // The word range is taken at the character before the selection end, because the
                // end offset itself lies just after the word.
                int wordBegin = syntaxEditor.Document.GetWordRange(syntaxEditor.SelectedView.Selection.EndOffset - 1).Min;
                int abbrevLength = syntaxEditor.SelectedView.Selection.EndOffset - wordBegin;

                if(abbrevLength < 0) { //shortcut should be long enough
                    return false;
                }
                string currentText = syntaxEditor.Document.GetSubstring(wordBegin, abbrevLength);

                CodeSnippetFolder folder = SynEditControlManagerImpl.Singleton().CodeSnippetFolder;

                // Without a snippet folder from the singleton, there is nothing to match or show.
                if(folder == null) {
                    return false;
                }
                CodeSnippet snippet = (CodeSnippet)folder.FindCodeSnippetWithShortcut(currentText, false);
                if(snippet != null) {
                    syntaxEditor.IntelliPrompt.CodeSnippets.Activate(snippet, wordBegin, abbrevLength);
                    return true;
                }
                else if(bSelectSnippetAllowed) {
                    // The popup opens at the caret and offers snippets of any type from the shared
                    // folder.
                    syntaxEditor.IntelliPrompt.CodeSnippets.ShowInsertSnippetPopup(syntaxEditor.Caret.Offset, "Insert Snippet:", folder, CodeSnippetTypes.AnyType);
                }
            }
            else if(bSelectSnippetAllowed) { //document start, no snippet abbreviation
                CodeSnippetFolder folder = SynEditControlManagerImpl.Singleton().CodeSnippetFolder;
                if(folder == null) {
                    return false;
                }
                syntaxEditor.IntelliPrompt.CodeSnippets.ShowInsertSnippetPopup(syntaxEditor.Caret.Offset, "Insert Snippet:", folder, CodeSnippetTypes.AnyType);
            }
            return false;
        }
        ///
        /// <summary>
        /// Updates the editor parser, color and other
        /// settings. This method is triggered each time
        /// the settings have been changed. This method
        /// can also be triggered when the control is beeing
        /// initialized.
        /// </summary>
        ///
        /// <param name="bInitialUpdate">If equal to true,
        /// then only initialization settings are updated.
        /// Else, the current document might need to be
        /// recolored.</param>
        ///

        private void updateMultiLineSettings(bool bInitialUpdate) {
            // Multi-line mode takes word wrap, line numbers, auto indent, current-line
            // highlighting and indentation guides from the shared settings, and turns on both
            // scrollbars and Tab. Single-line mode forces all of these off and removes the
            // scrollbars.
            MiscSettings mSettings = SynEditControlManagerImpl.Singleton().Settings;

            if(m_bMultiLineFeatures) {
                WordWrap = mSettings.WordWrap;
                LineNumberMargin = mSettings.LineNumberMargin;
                // Auto indent only feeds SmartIndent, which decides whether syntaxEditor_KeyTyping
                // swaps in the smart Enter command.
                SmartIndent = mSettings.AutoIndent;
                syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Both;
                // AcceptsTab also decides, in syntaxEditor_KeyDown, whether Tab goes to the host
                // or to snippet expansion.
                syntaxEditor.AcceptsTab = true;
                syntaxEditor.CurrentLineHighlightingVisible = mSettings.LineIndicator;
                syntaxEditor.IndentationGuidesVisible = mSettings.IndentationGuides;
            }
            else {
                WordWrap = false;
                LineNumberMargin = false;
                SmartIndent = false;
                syntaxEditor.AcceptsTab = false;
                syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.None;
                syntaxEditor.CurrentLineHighlightingVisible = false;
                syntaxEditor.IndentationGuidesVisible = false;
            }
        }

        /// <summary>
        /// Copies the shared settings onto this editor: colours, tab width and conversion, bracket
        /// matching, then the mode-dependent settings, the syntax language for m_lLanguage, and the
        /// shared font for the text and both margins. Last, it tells the host the line height.
        /// </summary>
        private void updateSettings(bool bInitialUpdate) {
            MiscSettings mSettings = SynEditControlManagerImpl.Singleton().Settings;

            syntaxEditor.BackColor = mSettings.Background;
            syntaxEditor.BracketHighlightBackColor = mSettings.BracketHighlightBackground;
            syntaxEditor.BracketHighlightBorderColor = mSettings.BracketHighlightBorder;
            syntaxEditor.BracketHighlightForeColor = mSettings.BracketHighlightForeground;
            syntaxEditor.CurrentLineHighlightBackColor = mSettings.CurrentLineBackground;
            syntaxEditor.CurrentLineHighlightBorderColor = mSettings.CurrentLineBorder;
            syntaxEditor.Document.SpacesInTab = mSettings.TabWidth;
            syntaxEditor.ConvertTabsToSpaces = mSettings.ConvertTabToSpaces;
            syntaxEditor.BracketHighlightingVisible = mSettings.BracketMatching;
            updateMultiLineSettings(bInitialUpdate);

            //Update the syntax highlighting now:
            syntaxEditor.Document.Language = SynEditControlManagerImpl.Singleton().retrieve_Language(m_lLanguage);

            //Update the font settings now:
            syntaxEditor.Font = SynEditControlManagerImpl.Singleton().Font;
            syntaxEditor.UserMarginFont = syntaxEditor.Font;
            syntaxEditor.LineNumberMarginFont = syntaxEditor.Font;
            // The minimum line height and the value sent to the host both come from the
            // singleton's fontHeight, so the two match.
            syntaxEditor.MinimumDisplayLineHeight = SynEditControlManagerImpl.Singleton().fontHeight;

            if(m_callBack != null) {
                m_callBack.fontChanged(SynEditControlManagerImpl.Singleton().fontHeight);
            }
        }
        /// <summary>
        /// Shows or hides the line-number margin. ContextMenuRequested and InvalidateProfilerMargin
        /// take its width into account.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool LineNumberMargin {
            get {
                return syntaxEditor.LineNumberMarginVisible;
            }
            set {
                syntaxEditor.LineNumberMarginVisible = value;
            }
        }
        /// <summary>
        /// Only stores the flag read by syntaxEditor_KeyTyping; updateMultiLineSettings overwrites
        /// it from the settings.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool SmartIndent {
            get {
                return m_bSmartIndent;
            }
            set {
                m_bSmartIndent = value;
            }
        }
        /// <summary>
        /// Reads true only when both word wrapping and the wrap glyph are on, the pair that the
        /// setter always changes together.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool WordWrap {
            get {
                return syntaxEditor.WordWrapGlyphVisible && syntaxEditor.WordWrap == ActiproSoftware.SyntaxEditor.WordWrapType.Word;
            }
            set {
                if(value) {
                    syntaxEditor.WordWrap = ActiproSoftware.SyntaxEditor.WordWrapType.Word;
                    syntaxEditor.WordWrapGlyphVisible = true;
                }
                else {
                    syntaxEditor.WordWrap = ActiproSoftware.SyntaxEditor.WordWrapType.None;
                    syntaxEditor.WordWrapGlyphVisible = false;
                }
            }
        }

        /// <summary>
        /// Language number that the singleton maps to a syntax language and a semantic parser.
        /// ExecuteAutoComplete compares it with LANGUAGE_UNKNOWN.
        /// </summary>
        private int m_lLanguage;
        /// <summary>
        /// Setting this property reloads the document's language from the singleton at once;
        /// updateSettings reapplies the same number on every settings change.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int Language {
            get {
                return m_lLanguage;
            }
            set {
                m_lLanguage = value;
                syntaxEditor.Document.Language = SynEditControlManagerImpl.Singleton().retrieve_Language(m_lLanguage);
            }
        }

        /// <summary>
        /// Besides selecting the editor features, this flag enables token tooltips in
        /// syntaxEditor_TokenMouseHover.
        /// </summary>
        private bool m_bMultiLineFeatures;
        /// <summary>
        /// Setting this property reapplies the mode-dependent settings at once, without waiting for
        /// a settings change.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool MultiLineFeatures {
            get {
                return m_bMultiLineFeatures;
            }
            set {
                m_bMultiLineFeatures = value;
                updateMultiLineSettings(false);
            }
        }

        /// <summary>
        /// Inverse of the document's Multiline flag. It is separate from MultiLineFeatures, which
        /// only switches editor features.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool IsSingleLine {
            get {
                return !syntaxEditor.Document.Multiline;
            }
            set {
                syntaxEditor.Document.Multiline = !value;
            }
        }
        /// <summary>
        /// A read-only document also stops the smart Enter swap in syntaxEditor_KeyTyping.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool ReadOnly {
            get {
                return syntaxEditor.Document.ReadOnly;
            }
            set {
                syntaxEditor.Document.ReadOnly = value;
            }
        }
        /// <summary>
        /// Maps the editor's single ScrollBarType onto a horizontal on/off flag while keeping the
        /// vertical part and any forced state. Setting true on Vertical gives Both, and on
        /// ForcedVertical gives ForcedBoth. Setting false on ForcedBoth gives ForcedVertical, and
        /// on Horizontal gives None.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool HorizontalScrollbar {
            get {
                // Vertical and ForcedVertical are not listed here and reach the final return
                // false.
                switch ( syntaxEditor.ScrollBarType ) {
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal:
                        return true;
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        return false;
                }
                return false;
            }
            set {
                if ( value ) {
                    switch (syntaxEditor.ScrollBarType) {
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal:
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Both;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        default:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal;
                            break;
                    }
                }
                else {
                    switch ( syntaxEditor.ScrollBarType ) {
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.None;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror image of HorizontalScrollbar. Setting true on Horizontal gives Both, and on
        /// ForcedHorizontal gives ForcedBoth. Setting false on Both gives Horizontal, and on
        /// Vertical gives None.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool VerticalScrollbar {
            get {
                switch ( syntaxEditor.ScrollBarType ) {
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical:
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical:
                        return true;
                    case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        return false;
                }
                return false;
            }
            set {
                if ( value ) {
                    switch (syntaxEditor.ScrollBarType) {
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical:
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Both;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        default:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical;
                            break;
                    }
                }
                else {
                    switch ( syntaxEditor.ScrollBarType ) {
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Both:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedBoth:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedVertical:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Vertical:
                            syntaxEditor.ScrollBarType = ActiproSoftware.SyntaxEditor.ScrollBarType.None;
                            break;
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.ForcedHorizontal:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.Horizontal:
                        case ActiproSoftware.SyntaxEditor.ScrollBarType.None:
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Sticky means the selection stays highlighted while the editor does not have focus, which
        /// is the inverse of HideSelection.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool StickySelection {
            get {
                return !syntaxEditor.HideSelection;
            }
            set {
                syntaxEditor.HideSelection = !value;
            }
        }
        /// <summary>
        /// Each assignment calls SuspendPainting or ResumePainting once; the getter reports the
        /// editor's own state.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool SuspendPainting {
            get {
                return syntaxEditor.PaintingSuspended;
            }
            set {
                if(value) {
                    syntaxEditor.SuspendPainting();
                }
                else {
                    syntaxEditor.ResumePainting();
                }
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool IndicatorMarginVisible {
            get {
                return syntaxEditor.IndicatorMarginVisible;
            }
            set {
                syntaxEditor.IndicatorMarginVisible = value;
            }
        }
        /// <summary>
        /// The profiler margin is the editor's user margin, painted by syntaxEditor_UserMarginPaint
        /// and hit-tested in syntaxEditor_ContextMenuRequested.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool ProfilerMarginVisible {
            get {
                return syntaxEditor.UserMarginVisible;
            }
            set {
                syntaxEditor.UserMarginVisible = value;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool AcceptTab {
            get {
                return syntaxEditor.AcceptsTab;
            }
            set {
                syntaxEditor.AcceptsTab = value;
            }
        }

        /// <summary>
        /// When set, syntaxEditor_KeyDown passes Ctrl+Enter, Up on the first line and Down on the
        /// last line to the host.
        /// </summary>
        private bool m_bWantSpecial;
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool WantSpecial {
            get {
                return m_bWantSpecial;
            }
            set {
                m_bWantSpecial = value;
            }
        }
        /// <summary>
        /// Ties the selection margin to automatic outlining. Setting true gives a width of 17 with
        /// automatic outlining, and false gives width 0 with outlining off. The getter needs both
        /// conditions, so width 16 with automatic outlining reads false.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool SelectionMargin {
            get {
                return ((syntaxEditor.Document.Outlining.Mode == ActiproSoftware.SyntaxEditor.OutliningMode.Automatic) && (syntaxEditor.SelectionMarginWidth == 17));
            }
            set {
                if(value) {
                    syntaxEditor.SelectionMarginWidth = 17;
                    syntaxEditor.Document.Outlining.Mode = ActiproSoftware.SyntaxEditor.OutliningMode.Automatic;
                }
                else {
                    syntaxEditor.SelectionMarginWidth = 0;
                    syntaxEditor.Document.Outlining.Mode = ActiproSoftware.SyntaxEditor.OutliningMode.None;
                }
            }
        }
        /// <summary>
        /// Width of the user margin; setProfilerMarginFormat returns the value a host can assign
        /// here.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int ProfilerMarginWidth {
            get {
                return syntaxEditor.UserMarginWidth;
            }
            set {
                syntaxEditor.UserMarginWidth = value;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int SpacesInTab {
            get {
                return syntaxEditor.Document.SpacesInTab;
            }
            set {
                syntaxEditor.Document.SpacesInTab = value;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string Contents {
            get {
                return syntaxEditor.Document.Text;
            }
            set {
                syntaxEditor.Document.Text = value;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public string SelectedText {
            get {
                return syntaxEditor.SelectedView.SelectedText;
            }
            set {
                syntaxEditor.SelectedView.SelectedText = value;
            }
        }
        /// <summary>
        /// Counts document lines; word wrap does not change this count, unlike DisplayLineCount.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int LineCount {
            get {
                return syntaxEditor.Document.Lines.Count;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int CharacterCount {
            get {
                return syntaxEditor.Document.Length;
            }
        }
        /// <summary>
        /// lineNumber is zero-based and is not checked here, unlike in getLineContent.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int get_LineLength(int lineNumber) {
            return syntaxEditor.Document.Lines[lineNumber].Length;
        }
        /// <summary>
        /// Counts display lines, which can exceed document lines when word wrap splits lines.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int DisplayLineCount {
            get {
                return syntaxEditor.SelectedView.DisplayLines.Count;
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ReplaceSelection(string newText) {
            syntaxEditor.SelectedView.SelectedText = newText;
        }
        /// <summary>
        /// The start is where the selection began, which lies after its end for a backward
        /// selection.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getSelectionStartPosition(out int lineNr, out int columnNr) {
            lineNr = syntaxEditor.SelectedView.Selection.StartPosition.Line;
            columnNr = syntaxEditor.SelectedView.Selection.StartPosition.Character;
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getSelectionEndPosition(out int lineNr, out int columnNr) {
            lineNr = syntaxEditor.SelectedView.Selection.EndPosition.Line;
            columnNr = syntaxEditor.SelectedView.Selection.EndPosition.Character;
        }

        /// <summary>
        /// Converts a column number into a character offset within its line by subtracting the
        /// line's start offset. Example: on a line that starts at offset 40, column 5 maps to
        /// offset 45, giving 5.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getColumnOffset(int lineNr, int columnNr, out int columnOffset) {
            columnOffset = syntaxEditor.Document.PositionToOffset(new Position(lineNr, columnNr));
            columnOffset -= syntaxEditor.Document.PositionToOffset(new Position(lineNr, 0));
        }


        /// <summary>
        /// Inverse of getColumnOffset: adds the offset to the line start and converts the result
        /// back. An offset past the line end lands on a later line, and only that position's
        /// character index is returned.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getColumnPosition(int lineNr, int columnOffset, out int columnNr) {
            Position position;

            int absOffset = syntaxEditor.Document.PositionToOffset(new Position(lineNr, 0));
            absOffset += columnOffset;
            position = syntaxEditor.Document.OffsetToPosition(absOffset);
            columnNr = position.Character;
        }

        /// <summary>
        /// Both positions are converted to document offsets and passed on; begin may lie after end,
        /// which produces a backward selection.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void SelectRange(int beginLine, int beginColumn, int endLine, int endColumn, bool bScroll) {
            Position begin = new Position(beginLine, beginColumn);
            Position end = new Position(endLine, endColumn);

            int startOffset = syntaxEditor.Document.PositionToOffset(begin);
            int endOffset = syntaxEditor.Document.PositionToOffset(end);

            SelectRangeByOffsets(startOffset, endOffset, bScroll);
        }

        /// <summary>
        /// Start is set before end. When bScroll is set, EnsureExpandedAndVisibleAtCaret expands
        /// folded text around the caret and scrolls to it.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void SelectRangeByOffsets(int beginOffset, int endOffset, bool bScroll) {
            syntaxEditor.SelectedView.Selection.StartOffset = beginOffset;
            syntaxEditor.SelectedView.Selection.EndOffset = endOffset;

            if(bScroll) {
                EnsureExpandedAndVisibleAtCaret();
            }
        }
        /// <summary>
        /// Expands every collapsed outlining node that contains the caret, walking from the
        /// innermost node up to the root, then scrolls the caret into view. If no node contains the
        /// caret, the offset one before it is tried, so a caret just past a folded block's end
        /// still opens the block.
        /// </summary>
        private void EnsureExpandedAndVisibleAtCaret() {
            OutliningNode searchNode;

            searchNode = syntaxEditor.Document.Outlining.RootNode.FindNodeRecursive(syntaxEditor.Caret.Offset);
            if (searchNode == null && syntaxEditor.Caret.Offset > 0) {
                searchNode = syntaxEditor.Document.Outlining.RootNode.FindNodeRecursive(syntaxEditor.Caret.Offset - 1);
            }

            while (searchNode != null && searchNode != syntaxEditor.Document.Outlining.RootNode) {
                if (!searchNode.Expanded) {
                    searchNode.ToggleExpansion();
                }
                searchNode = searchNode.ParentNode;
            }
            syntaxEditor.SelectedView.ScrollToCaret();
        }

        //findFlags is bitwise or-ing of the following flags:
        //      FIND_FORWARD: Search view the caret in forward direction for the given text
        //      FIND_BACKWARD: Search view the caret in backward direction for the given text
        //      FIND_IGNORECASE: Ignore character casing, use case sensitive search otherwise
        //      FIND_WORDSONLY: Only select text segments that match complete whole words
        //      FIND_SELECTION_ONLY: Search only view within the current selection

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool FindAndSelect(string text, int findFlags) {
            // Runs one find from the caret with the options decoded from findFlags, selects the
            // hit and returns whether a match was taken. When neither FIND_FORWARD nor
            // FIND_BACKWARD is set, SearchUp keeps the default of FindReplaceOptions.
            bool bRetVal = false;

            FindReplaceOptions frOptions = new FindReplaceOptions();
            FindReplaceResultSet findReplaceResults = new FindReplaceResultSet();

            // Incremental search is switched off before the find runs, so the keys typed after it
            // edit the text.
            syntaxEditor.SelectedView.FindReplace.IncrementalSearch.Active = false;

            frOptions.ChangeSelection = true;
            frOptions.FindText = text;
            if((findFlags & FIND_IGNORECASE) == FIND_IGNORECASE) {
                frOptions.MatchCase = false;
            }
            else {
                frOptions.MatchCase = true;
            }
            if((findFlags & FIND_WORDSONLY) == FIND_WORDSONLY) {
                frOptions.MatchWholeWord = true;
            }
            else {
                frOptions.MatchWholeWord = false;
            }
            if((findFlags & FIND_SELECTION_ONLY) == FIND_SELECTION_ONLY) {
                frOptions.SearchInSelection = true;
            }
            else {
                frOptions.SearchInSelection = false;
            }

            // Collapsed text is searched as well; once a match is selected,
            // EnsureExpandedAndVisibleAtCaret opens the nodes around it.
            frOptions.SearchHiddenText = true;
            frOptions.SearchType = FindReplaceSearchType.Normal;

            if((findFlags & FIND_FORWARD) == FIND_FORWARD) {
                frOptions.SearchUp = false;
            }
            else if((findFlags & FIND_BACKWARD) == FIND_BACKWARD) {
                frOptions.SearchUp = true;
            }

            // The editor is told not to move the selection itself; the code below sets the
            // selection from the result and then expands any folded text around it.
            frOptions.ChangeSelection = false;

            bool bEmptySelection = false;
            // An empty selection at the very end of the text is the only case in which a result
            // reached past the document end is still accepted.
            if(syntaxEditor.SelectedView.Selection.StartOffset == syntaxEditor.SelectedView.Selection.EndOffset
                && syntaxEditor.SelectedView.Selection.EndOffset == syntaxEditor.Document.Text.Length) {
                bEmptySelection = true;
            }

            findReplaceResults = syntaxEditor.SelectedView.FindReplace.Find(frOptions);

            // Any result count other than 1 leaves bRetVal false and the selection unchanged.
            if (findReplaceResults.Count == 1) {

                if (!bEmptySelection && findReplaceResults.PastEndOfDocument) {
                    bRetVal = false;
                }
                else {
                    bRetVal = true;
                    FindReplaceResult replaceResult = findReplaceResults[0];

                    syntaxEditor.SelectedView.Selection.StartOffset = replaceResult.Offset;
                    syntaxEditor.SelectedView.Selection.EndOffset = syntaxEditor.SelectedView.Selection.StartOffset + replaceResult.Length;

                    EnsureExpandedAndVisibleAtCaret();
                }
            }
            return bRetVal;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ReplaceLocation(int beginLine, int beginColumn, int endLine, int endColumn, string text) {
            int CurrentSelStart;
            int CurrentSelEnd;

            CurrentSelStart = syntaxEditor.SelectedView.Selection.StartOffset;
            CurrentSelEnd = syntaxEditor.SelectedView.Selection.EndOffset;

            SelectRange(beginLine, beginColumn, endLine, endColumn, false);
            SelectedText = text;

            syntaxEditor.SelectedView.Selection.StartOffset = CurrentSelStart;
            syntaxEditor.SelectedView.Selection.EndOffset = CurrentSelEnd;
        }
        /// <summary>
        /// Reads up to four bytes and returns true when they match none of the byte order marks
        /// listed below, so true only means "no recognised BOM". Bytes not read stay zero, so an
        /// empty file counts as ASCII.
        /// </summary>
        private bool IsASCIIFormat(string fileName) {
            byte[] bom = new byte[4];
            bool bIsAscii = false;

            // FileShare.Read lets other readers keep the file open. If another process holds the
            // file open for writing, opening fails with an IOException that the callers report as
            // EDIT_ERROR_SHARING.
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            file.Read(bom, 0, 4);

            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf || // UTF-8
                bom[0] == 0xff && bom[1] == 0xfe ||                   // UTF-16, little endian
                bom[0] == 0xfe && bom[1] == 0xff ||                   // UTF-16, big endian
                bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xfe && bom[3] == 0xff)  // UTF-32, big endian
            {
                bIsAscii = false;
            }
            else {
                bIsAscii = true;
            }

            file.Close();
            return (bIsAscii);
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int InsertFile(string fileName) {
            // Loads the file into a scratch document and inserts its text at the caret only after
            // a successful load, so a failed load leaves the editor unchanged. Files without a
            // recognised BOM are decoded in the ANSI code page with exception fallbacks; a byte
            // that cannot be decoded ends up as EDIT_ERROR_GENERAL.
            Document document = new Document();

            try {
                if(IsASCIIFormat(fileName)) {
                    // With exception fallbacks, decoding throws on unmappable bytes instead of
                    // substituting replacement characters.
                    Encoding ascii = Encoding.GetEncoding(Encoding.Default.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    document.LoadFile(fileName, ascii);
                }
                else {
                    document.LoadFile(fileName);
                }
            }
            catch(System.IO.FileNotFoundException) {
                // This handler comes before the IOException handler because FileNotFoundException
                // derives from IOException; C# rejects the reverse order.
                return EDIT_ERROR_NOFILE;
            }
            catch(System.IO.IOException exc) {
                if(Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                // Other I/O failures, such as DirectoryNotFoundException, are reported as
                // EDIT_ERROR_IO.
                return EDIT_ERROR_IO;
            }
            catch(System.OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch(Exception) {
                return EDIT_ERROR_GENERAL;
            }
            syntaxEditor.SelectedView.InsertText(document.Text);
            return EDIT_OK;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int InsertEncodedFile(string fileName, int codePage) {
            // Like InsertFile, but the caller chooses the code page. Code page 0 keeps
            // Encoding.Default with its default replacement fallback, so only a nonzero code page
            // can produce EDIT_ERROR_ENCODING. An unknown code page number makes GetEncoding
            // throw, which is reported as EDIT_ERROR_GENERAL.
            Document document = new Document();
            try {
                Encoding encoding = Encoding.Default; // default to ANSI for backwards-compatibility
                if(codePage != 0) {
                    encoding = Encoding.GetEncoding(codePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                }
                document.LoadFile(fileName, encoding);
            }
            catch(System.IO.FileNotFoundException) {
                return EDIT_ERROR_NOFILE;
            }
            catch(System.IO.IOException exc) {
                if(Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                return EDIT_ERROR_IO;
            }
            catch(System.OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch(DecoderFallbackException) {
                return EDIT_ERROR_ENCODING;
            }
            catch(Exception) {
                return EDIT_ERROR_GENERAL;
            }
            syntaxEditor.SelectedView.InsertText(document.Text);
            return EDIT_OK;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int SaveEncodedFile(string fileName, int codePage, out string errorMessage) {
            // The quoted file name is written to errorMessage up front. The exception text is
            // appended for I/O, encoding and general failures, so for a missing file, a sharing
            // violation or low memory the message holds only the prefix.
            errorMessage = "File \"" + fileName + "\": ";
            try {
                Encoding encoding = Encoding.Default; // default to ANSI for backwards-compatibility
                if(codePage != 0) {
                    encoding = Encoding.GetEncoding(codePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                }
                // LineEndStyle.System makes the saved file use the platform's line ending,
                // whatever the editor text contains.
                syntaxEditor.Document.SaveFile(fileName, encoding, LineEndStyle.System);
            }
            catch(System.IO.FileNotFoundException) {
                return EDIT_ERROR_NOFILE;
            }
            catch(System.IO.IOException exc) {
                if(Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                errorMessage += exc.Message;
                return EDIT_ERROR_IO;
            }
            catch(OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch(DecoderFallbackException exc) {
                errorMessage += exc.Message;
                return EDIT_ERROR_ENCODING;
            }
            catch(EncoderFallbackException exc) {
                // An encoder fallback exception means some character in the text cannot be
                // represented in the chosen code page.
                errorMessage += exc.Message;
                return EDIT_ERROR_ENCODING;
            }
            catch(Exception exc) {
                errorMessage += exc.Message;
                return EDIT_ERROR_GENERAL;
            }
            return EDIT_OK;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int SaveFile(string fileName, bool forceASCII) {
            try {
                Encoding encoding = Encoding.Default; // default to ANSI for backwards-compatibility
                if(forceASCII) {
                    if(!encoding.IsSingleByte) {
                        encoding = Encoding.GetEncoding(1252, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    }
                    else {
                        encoding = Encoding.GetEncoding(Encoding.Default.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    }
                }
                else {
                    encoding = Encoding.GetEncoding(Encoding.Unicode.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                }

                syntaxEditor.Document.SaveFile(fileName, encoding, LineEndStyle.System);
            }
            catch(System.IO.FileNotFoundException) {
                return EDIT_ERROR_NOFILE;
            }
            catch(System.IO.IOException exc) {
                if(Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                return EDIT_ERROR_IO;
            }
            catch(System.OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch(Exception) {
                return EDIT_ERROR_GENERAL;
            }
            return EDIT_OK;
        }

        /// <summary>
        /// Replaces the whole document with the file decoded in the given code page, where 0 means
        /// ANSI. Errors are mapped and messages built the same way as in SaveEncodedFile.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int LoadEncodedFile(string fileName, int codePage, out string errorMessage) {
            errorMessage = "File \"" + fileName + "\": ";
            try {
                Encoding encoding = Encoding.Default; // default to ANSI for backwards-compatibility
                if(codePage != 0) {
                    encoding = Encoding.GetEncoding(codePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                }
                syntaxEditor.Document.LoadFile(fileName, encoding);
            }
            catch(System.IO.FileNotFoundException) {
                return EDIT_ERROR_NOFILE;
            }
            catch(IOException exc) {
                if(Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                errorMessage += exc.Message;
                return EDIT_ERROR_IO;
            }
            catch(OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch(DecoderFallbackException exc) {
                errorMessage += exc.Message;
                return EDIT_ERROR_ENCODING;
            }
            catch(EncoderFallbackException exc) {
                errorMessage += exc.Message;
                return EDIT_ERROR_ENCODING;
            }
            catch(Exception exc) {
                errorMessage += exc.Message;
                return EDIT_ERROR_GENERAL;
            }
            return EDIT_OK;
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public int LoadFile(string fileName, out bool isASCII) {
            isASCII = false;
            try {
                isASCII = IsASCIIFormat(fileName);

                if (isASCII) {
                    Encoding ascii = Encoding.GetEncoding(Encoding.Default.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback());
                    syntaxEditor.Document.LoadFile(fileName, ascii);
                }
                else {
                    syntaxEditor.Document.LoadFile(fileName);
                }
            }
            catch (System.IO.FileNotFoundException) {
                return EDIT_ERROR_NOFILE;
            }
            catch (IOException exc) {
                if (Marshal.GetHRForException(exc) == HResultSharingViolation) {
                    // sharing violation
                    return EDIT_ERROR_SHARING;
                }
                return EDIT_ERROR_IO;
            }
            catch (OutOfMemoryException) {
                return EDIT_ERROR_NOMEM;
            }
            catch (Exception) {
                return EDIT_ERROR_GENERAL;
            }
            return EDIT_OK;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void UndoLastAction() {
            syntaxEditor.Document.UndoRedo.Undo();
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ClearUndoStack() {
            syntaxEditor.Document.UndoRedo.Clear();
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void PostionFromLocation(int clientX, int clientY, out int lineNr, out int columnNr) {
            System.Drawing.Point controlPoint;
            Position textPosition;

            controlPoint = new System.Drawing.Point(clientX, clientY);
            textPosition = syntaxEditor.SelectedView.PositionFromLocation(controlPoint, LocationToOffsetAlgorithm.Default);

            lineNr = textPosition.Line;
            columnNr = textPosition.Character;
        }
        /// <summary>
        /// Clears the text first and the undo history second, so the clearing itself cannot be
        /// undone.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void Empty() {
            syntaxEditor.Document.Text = "";
            syntaxEditor.Document.UndoRedo.Clear();
        }
        /// <summary>
        /// Returns true whether or not anything was selected to cut.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CutToClipboard() {
            syntaxEditor.SelectedView.CutToClipboard();
            return true;
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool CopyToClipboard() {
            syntaxEditor.SelectedView.CopyToClipboard();
            return true;
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool PasteFromClipboard() {
            syntaxEditor.SelectedView.PasteFromClipboard();
            return true;
        }
        /// <summary>
        /// Each end's column offset is measured from the start of that end's own line by
        /// getColumnOffset.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getCurrentSelection(out int beginLineNr, out int beginColumnNr, out int beginColumnOffset, out int endLineNr, out int endColumnNr, out int endColumnOffset) {
            getSelectionStartPosition(out beginLineNr, out beginColumnNr);
            getColumnOffset(beginLineNr, beginColumnNr, out beginColumnOffset);

            getSelectionEndPosition(out endLineNr, out endColumnNr);
            getColumnOffset(endLineNr, endColumnNr, out endColumnOffset);
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ReplaceAll(string sfind, string srepl, int findMode) {
        }

        /// <summary>
        /// Line numbers outside 0 to Count - 1 give an empty string and false instead of an
        /// exception.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public bool getLineContent(int lineNr, out string lineContent) {
            if(0 <= lineNr && lineNr < syntaxEditor.Document.Lines.Count) {
                lineContent = syntaxEditor.Document.Lines[lineNr].Text;
                return true;
            }
            lineContent = "";
            return false;
        }

        /// <summary>
        /// Uses the bounds of the character at the caret in editor client coordinates, converted to
        /// screen coordinates on request.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getCaretDisplayRectangle(out int left, out int top, out int right, out int bottom, bool screenCoordinates) {

            System.Drawing.Rectangle bounds = syntaxEditor.SelectedView.GetCharacterBounds(syntaxEditor.Caret.Offset);

            if(screenCoordinates) {
                bounds = syntaxEditor.RectangleToScreen(bounds);
            }
            left = bounds.Left;
            top = bounds.Top;
            right = bounds.Right;
            bottom = bounds.Bottom;
        }

        /// <summary>
        /// Returns the top-left corner of the character at the selection's start offset, which is
        /// the anchor of a backward selection.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void getSelectionStartLocation(out int x, out int y, bool screenCoordinates) {

            System.Drawing.Rectangle bounds = syntaxEditor.SelectedView.GetCharacterBounds(syntaxEditor.SelectedView.Selection.StartOffset);

            System.Drawing.Point selStart = new Point(bounds.Left, bounds.Top);

            if(screenCoordinates) {
                selStart = syntaxEditor.PointToScreen(selStart);
            }
            x = selStart.X;
            y = selStart.Y;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void clearIndicators() {
            syntaxEditor.Document.Indicators.Clear();
        }

        //returns true if one indicator could be removed from the specified line
        private bool removeIndicatorAtLine(int lineIndex, string name) {
            // Removes at most one indicator: the first on the line whose name matches exactly
            // under the default case-sensitive, culture-aware string.Compare.
            DocumentLine docLine = syntaxEditor.Document.Lines[lineIndex];

            for (int indicatorIndex = 0; indicatorIndex < docLine.Indicators.Count; indicatorIndex++) {
                Indicator indicator = docLine.Indicators[indicatorIndex];

                if (string.Compare(indicator.Name, name) == 0) {
                    syntaxEditor.Document.Indicators.Remove(indicator);
                    return true;
                }
            }
            return false;
        }

        // look up all occurrences of indicator with specified name, and remove the indicator from the associated line
        private void removeIndicatorAtAllLines(string name) {
            // Loops until FindNextLineIndicator returns -1, removing one matching indicator from
            // each line it returns; every search starts from the line returned before.
            int lineIndex = 0;

            for (; lineIndex != -1; ) {
                lineIndex = syntaxEditor.Document.FindNextLineIndicator(lineIndex, name);
                if (lineIndex != -1) {
                    removeIndicatorAtLine(lineIndex, name);
                }
            }
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void clearIndicatorType(int indicatorType) {
            // Removal is by name, so these names must be the ones addIndicator gives. Unknown
            // types are ignored.
            switch ((IndicatorType)indicatorType) {
                case IndicatorType.INDICATOR_BOOKMARK:
                    removeIndicatorAtAllLines("Bookmark");
                    break;
                case IndicatorType.INDICATOR_BREAKPOINT:
                    removeIndicatorAtAllLines("Breakpoint");
                    break;
                case IndicatorType.INDICATOR_CALLSTACK:
                    removeIndicatorAtAllLines("Callstack");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Bookmarks are drawn in fixed colours. Breakpoints and call-stack markers take their
        /// image from the singleton's image list, at the index given by indicatorSubType. Unknown
        /// types are ignored, and lineNr is zero-based.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void addIndicator(int indicatorType, int lineNr, int indicatorSubType) {
            ImageList imgList = null;
            switch ((IndicatorType)indicatorType) {
                case IndicatorType.INDICATOR_BOOKMARK:
                    syntaxEditor.Document.Indicators.Add(new BookmarkIndicator("Bookmark", indicatorType, Color.Blue, Color.Transparent), lineNr);
                    break;
                case IndicatorType.INDICATOR_BREAKPOINT:
                    imgList = SynEditControlManagerImpl.Singleton().BreakpointImgList;
                    syntaxEditor.Document.Indicators.Add(new ImageListLineIndicator("Breakpoint", indicatorType, imgList, indicatorSubType), lineNr);
                    break;
                case IndicatorType.INDICATOR_CALLSTACK:
                    imgList = SynEditControlManagerImpl.Singleton().CallstackImgList;
                    syntaxEditor.Document.Indicators.Add(new ImageListLineIndicator("Callstack", indicatorType, imgList, indicatorSubType), lineNr);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Changes a breakpoint or call-stack image by removing the indicator and adding it again.
        /// Nothing is added when no indicator of that name was on the line, and bookmarks are not
        /// handled.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void updateIndicator(int indicatorType, int lineNr, int newSubType) {
            switch ((IndicatorType)indicatorType) {
                case IndicatorType.INDICATOR_BREAKPOINT:
                    if (removeIndicatorAtLine(lineNr, "Breakpoint")) {
                        addIndicator(indicatorType, lineNr, newSubType);
                    }
                    break;
                case IndicatorType.INDICATOR_CALLSTACK:
                    if (removeIndicatorAtLine(lineNr, "Callstack")) {
                        addIndicator(indicatorType, lineNr, newSubType);
                    }
                    break;
                default:
                    break;
            }
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void removeIndicator(int indicatorType, int lineNr) {
            switch ((IndicatorType)indicatorType) {
                case IndicatorType.INDICATOR_BOOKMARK:
                    removeIndicatorAtLine(lineNr, "Bookmark");
                    break;
                case IndicatorType.INDICATOR_BREAKPOINT:
                    removeIndicatorAtLine(lineNr, "Breakpoint");
                    break;
                case IndicatorType.INDICATOR_CALLSTACK:
                    removeIndicatorAtLine(lineNr, "Callstack");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Derives the column layout from a sample format split on '|', ':' or tab. Each column's
        /// right edge is the running sum of measured widths plus one pixel per earlier column, and
        /// the total becomes the returned width. Widths 30.4 and 20.2 give offsets 30 and 51 and a
        /// width of 52.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void setProfilerMarginFormat(string format, out int width) {
            char[] chArray = { '|', ':', '\t' };

            string[] profilerFormat;
            // Measuring uses the view's Graphics and the user margin font, which
            // syntaxEditor_UserMarginPaint also receives when drawing.
            Graphics grfx = syntaxEditor.SelectedView.CreateGraphics();

            profilerFormat = format.Split(chArray);
            m_nProfilerColumns = profilerFormat.Length;

            m_arrayProfilerColumnOffset = new int[m_nProfilerColumns];

            double length = 0;
            double sum = 0;

            for(int i = 0; i < m_nProfilerColumns; i ++) {
                length = grfx.MeasureString(profilerFormat[i], syntaxEditor.UserMarginFont).Width;
                sum += length;
                m_arrayProfilerColumnOffset[i] = (int)(sum);
                sum ++;
            }
            grfx.Dispose();

            width = (int)(sum);
        }

        /// <summary>
        /// Repaints only the profiler margin strip. The strip starts at the view's left edge and is
        /// shifted right by the line-number margin's width when that margin is visible.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InvalidateProfilerMargin() {
            if(syntaxEditor.UserMarginVisible) {
                Rectangle margin = syntaxEditor.SelectedView.Bounds;
                margin.Width = syntaxEditor.UserMarginWidth;

                if(syntaxEditor.LineNumberMarginVisible) {
                    margin.X += syntaxEditor.LineNumberMarginWidth;
                }
                syntaxEditor.SelectedView.Invalidate(margin);
            }
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void SelectAll() {
            syntaxEditor.SelectedView.Selection.SelectAll();
        }

        /// <summary>
        /// lineNr is zero-based and is not checked; the selection runs from the line's StartOffset
        /// to its EndOffset.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void SelectLine(int lineNr) {
            syntaxEditor.SelectedView.Selection.StartOffset = syntaxEditor.Document.Lines[lineNr].StartOffset;
            syntaxEditor.SelectedView.Selection.EndOffset = syntaxEditor.Document.Lines[lineNr].EndOffset;
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ReplaceLine(int lineNr, string newText) {
            syntaxEditor.Document.Lines[lineNr].Text = newText;
        }

        /// <summary>
        /// Reports how many display lines exist and whether the horizontal scrollbar is showing.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void GetDisplayLineInfo(ref int nDisplayLines, ref bool HorizontalScrollbarVisible) {
            HorizontalScrollbarVisible = syntaxEditor.SelectedView.HorizontalScrollbarVisible;
            nDisplayLines = syntaxEditor.SelectedView.DisplayLines.Count;
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void MoveCaretToEnd() {
            syntaxEditor.SelectedView.Selection.MoveToDocumentEnd();
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void MoveCaretToBegin() {
            syntaxEditor.SelectedView.Selection.MoveToDocumentStart();
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ReparseText() {
            BRAVOZAParser parser = null;

            try {
                // Only the BRAVOZA parser supports a manual reparse. For any other parser, the
                // call does nothing.
                if(syntaxEditor.Document.Language.SemanticParser != null &&
                    syntaxEditor.Document.Language.SemanticParser.GetType().Equals(typeof(BRAVOZAParser))) {
                    parser = (BRAVOZAParser)syntaxEditor.Document.Language.SemanticParser;
                }
            }
            catch(System.InvalidCastException) { }
            // ManualReparse gets the colorizer helper created in Initialize, and Refresh then
            // repaints the editor with the new parse results.
            if(parser != null) {
                parser.ManualReparse(syntaxEditor.Document, m_SynEditControlTokenColorizerHelper);
                syntaxEditor.Refresh();
            }
        }
        /// <summary>
        /// Both comment commands use "!" as the line-comment marker.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void UncommentSelection() {
            syntaxEditor.SelectedView.UncommentLines("!");
        }
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void CommentSelection() {
            syntaxEditor.SelectedView.CommentLines("!");
        }
        /// <summary>
        /// Does nothing while the language is LANGUAGE_UNKNOWN. bPredeclaredVisible true switches
        /// to System context, which adds the system table to the candidates.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ExecuteAutoComplete(bool bPredeclaredVisible) {
            if(m_lLanguage != (int)Languages.LANGUAGE_UNKNOWN) {
                syntaxEditor_AutoComplete(bPredeclaredVisible);
            }
        }
        /// <summary>
        /// When selection is allowed and no shortcut matches, the insert-snippet popup is shown;
        /// the result of syntaxEditor_InsertSnippet is not passed back.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void InsertSnippet(bool bSelectSnippetAllowed) {
            syntaxEditor_InsertSnippet(bSelectSnippetAllowed);
        }
        /// <summary>
        /// Keeps the editor's visibility equal to this control's visibility.
        /// </summary>
        private void SynEditControl_VisibleChanged(object sender, System.EventArgs e) {
            if(syntaxEditor != null) {
                syntaxEditor.Visible = this.Visible;
            }
        }

        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ClearScreenBuffer() {
            if(syntaxEditor != null) {
                syntaxEditor.ResetDoubleBufferCanvas(true);
            }
        }

        private void syntaxEditor_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
        }

        /// <summary>
        /// Fills the selected item's description on demand from its Member's tooltip; each list
        /// item's Tag is expected to hold a Member.
        /// </summary>
        private void syntaxEditor_IntelliPromptMemberListItemDescriptionRequested(object sender, EventArgs e) {
            IntelliPromptMemberListItem item = syntaxEditor.IntelliPrompt.MemberList.SelectedItem;
            Member member = (Member)item.Tag;
            string toolTipText;

            if(member.GetToolTip(out toolTipText)) {
                item.Description = toolTipText;
            }
        }

        /// <summary>
        /// Finds the innermost outlining node that contains the caret. It prefers a child of that
        /// node which starts on the caret's line, then one which ends on it, and otherwise returns
        /// the node itself, or the root when no node contains the caret.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public OutliningNode findNodeAtCaret() {
            OutliningNode node = null;

            node = syntaxEditor.Document.Outlining.RootNode.FindNodeRecursive(syntaxEditor.Caret.Offset);
            //possibly, the user is typing a semi-colon at the end of an expression
            if(node != null && node.Count > 0) {
                for(int i = 0; i < node.Count; i++) {
                    //search first line with the current offset. This avoids that the caret is located at the end of the line, but more logical(?).
                    Position p = syntaxEditor.Document.OffsetToPosition(node[i].StartOffset);
                    if(p.Line == syntaxEditor.Caret.Position.Line) {
                        return node[i];
                    }
                }
            }
            if(node != null && node.Count > 0) {
                for(int i = 0; i < node.Count; i++) {
                    //search first line with the current offset. This avoids that the caret is located at the end of the line, but more logical(?).
                    Position p = syntaxEditor.Document.OffsetToPosition(node[i].EndOffset);
                    if(p.Line == syntaxEditor.Caret.Position.Line) {
                        return node[i];
                    }
                }
            }
            if (node == null) {
                return syntaxEditor.Document.Outlining.RootNode;
            }
            else {
                return node;
            }
        }
        /// <summary>
        /// Recursive mode expands all descendants of the node at the caret; otherwise only that
        /// node is toggled, and only if it is collapsed.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void ExpandOutlining(bool bRecursive) {
            OutliningNode node = findNodeAtCaret();

            if(bRecursive) {
                node.ExpandDescendants();
            }
            else {
                if(node.Expanded == false) {
                    node.ToggleExpansion();
                }
            }
        }
        /// <summary>
        /// Recursive mode collapses all descendants of the node at the caret; otherwise only that
        /// node is toggled, and only if it is expanded.
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(true)]
        public void CollapseOutlining(bool bRecursive) {
            OutliningNode node = findNodeAtCaret();

            if(bRecursive) {
                node.CollapseDescendants();
            }
            else {
                if(node.Expanded == true) {
                    node.ToggleExpansion();
                }
            }
        }
    }
}
