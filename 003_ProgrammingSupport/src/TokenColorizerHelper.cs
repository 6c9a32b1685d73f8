/*
 * Keeps a stack of info-tip contexts in step with the caret, and declares the COM interfaces and
 * shared enums through which a host drives the syntax editor. ValidateInfoTipCommand.Execute reads
 * the InfoTipContext chain stored in the info tip's Tag. It refreshes each context's closing
 * bracket and semicolon tokens with updateRange, and pops contexts whose range no longer holds the
 * caret, hiding the tip as it goes. The surviving context is put back in Tag and shown again; if
 * none was popped, it is re-shown only when the caret has moved to another line. The host supplies
 * ISyntaxSupport to ISynEditControlManager.Initialize and ISynEditControlCallback to
 * ISynEditControl.Initialize, and gets controls from createSynEditControl.
 */
using System;
using System.Runtime.InteropServices;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Commands;




namespace ProgrammingSupport {
    public class ValidateInfoTipCommand: EditCommand
    {
        public ValidateInfoTipCommand() { }
        /// <summary>
        /// Re-finds, from startToken forward, only the closing tokens the context already has; a
        /// null field stays null, so that end of the range keeps falling back to the document
        /// length in validRange. For the bracket it skips BracketEndTokens until one sits exactly
        /// one nesting level deeper than startToken, then takes the token at the stream's current
        /// position. It returns true in every case, so in Execute only validRange decides whether a
        /// context is popped.
        /// </summary>
        protected bool updateRange(InfoTipContext curCtx, EditCommandContext context)
        {
            if (curCtx.firstMatchingToken != null)
            {
                TokenStream l_TokenStream= context.Document.GetTokenStream(curCtx.startToken);       
                // The loop body is empty because Find does the advancing; the loop stops at the
                // first match with the required depth or when Find returns false.
                while( l_TokenStream.Find(@"BracketEndToken", true) && (l_TokenStream.Peek().NestingDepth != curCtx.startToken.NestingDepth + 1))
                    ;
                curCtx.firstMatchingToken = l_TokenStream.Peek();
            }
            if (curCtx.firstSemiColonToken != null)
            {
                TokenStream l_TokenStream= context.Document.GetTokenStream(curCtx.startToken);       
                // Only the first semicolon after startToken counts; if Find fails, the previous
                // token is kept.
                if (l_TokenStream.Find(@"SemiColonToken", true))
                {
                    curCtx.firstSemiColonToken = l_TokenStream.Peek();
                }    
            }

            return true;
        }

        /// <summary>
        /// The caret is valid strictly after startToken's end and up to and including the nearer of
        /// the two end offsets. Example: startToken ends at 10, the bracket at 25 and the semicolon
        /// at 30, giving a range end of min(25, 30) = 25. Caret offsets 11 to 25 pass, while 10 and
        /// 26 fail.
        /// </summary>
        protected bool validRange(int caretOffset, InfoTipContext curCtx, int docLength)
        {
	        // the caret should be after the function and before the closing braket 
            // AND before a possible semicolon

	        int tokenStartOffset= curCtx.startToken.EndOffset;
	        // A missing bracket or semicolon makes that bound the document length, so it never
	        // tightens the range.
	        int tokenEndOffset= (curCtx.firstMatchingToken != null) ? curCtx.firstMatchingToken.EndOffset : docLength;
	        tokenEndOffset= Math.Min(tokenEndOffset, (curCtx.firstSemiColonToken != null) ? curCtx.firstSemiColonToken.EndOffset : docLength);
	        return ((tokenStartOffset < caretOffset) && (caretOffset <= tokenEndOffset)); 
        }

        public override void Execute(EditCommandContext context)
        {
            // With the tip hidden there is no context chain to check, so the command does nothing.
            if (context.SyntaxEditor.IntelliPrompt.InfoTip.Visible) {
                InfoTipContext curCtx= context.SyntaxEditor.IntelliPrompt.InfoTip.Tag as InfoTipContext;       
                int caretOffset = context.SyntaxEditor.Caret.Offset;
                bool ctxPopped= false;

                // Walks from the innermost context outward, stopping at the first one whose range
                // still contains the caret; every context passed over is dropped.
                while (curCtx != null)
                {
                    if (!updateRange(curCtx, context) || validRange(caretOffset, curCtx, context.Document.Length))
                        break;
                    if (context.SyntaxEditor.IntelliPrompt.InfoTip.Visible)
                    {
                        // A boxed 0 fails the "as InfoTipContext" cast, so a nested Execute sees a
                        // null context and its loop does not run.
                        context.SyntaxEditor.IntelliPrompt.InfoTip.Tag= 0;  // to prevent recursive processing if Hide leads to another Execute
				        context.SyntaxEditor.IntelliPrompt.InfoTip.Hide();
                    }
                    InfoTipContext poppedCtx = curCtx;
                    curCtx= curCtx.Prev;
                    ctxPopped= true;
                    // Clearing Prev detaches the dropped context from the rest of the chain.
                    poppedCtx.Prev = null;
                }

                // A null curCtx here means every context was popped, so the tip stays hidden and
                // Tag stays 0.
                if (curCtx != null)
                {
                    if (ctxPopped)
                    {
                        // Tag was overwritten with 0 while popping, so the new top must be stored
                        // again for the next Execute to find the chain.
                        context.SyntaxEditor.IntelliPrompt.InfoTip.Tag= curCtx;
                        curCtx.Show(context.SyntaxEditor.IntelliPrompt.InfoTip, ctxPopped);   
                    }
                    else
                    {
                        // Nothing was popped, so the same tip is moved only when the caret has
                        // changed line; staying on one line leaves it where it is.
                        if (curCtx.currentDisplayPosition.line != context.SyntaxEditor.Caret.Position.Line)
                        {
                            if (context.SyntaxEditor.IntelliPrompt.InfoTip.Visible)
                            {
                                context.SyntaxEditor.IntelliPrompt.InfoTip.Hide();
                            }
                            curCtx.currentDisplayPosition.line= context.SyntaxEditor.Caret.Position.Line;
                            // Line2Offset recomputes the display position's offset in the document
                            // from the line just assigned, before Show uses it.
                            curCtx.currentDisplayPosition.Line2Offset(context.Document);
                            curCtx.Show(context.SyntaxEditor.IntelliPrompt.InfoTip, ctxPopped);   
                        }
                    }
                }
            }
        }
    }
}
namespace ProgrammingSupport
{
    #region interfaces
    /// <summary>
    /// An IUnknown-based interface with a fixed GUID, so its COM identity stays the same across
    /// builds.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9764cfba-943c-4e89-beb1-e4ad5f9bdd0f")]
    public interface ISyntaxSupport
    {
        /// <summary>
        /// Lists the members of the table identified by externalTableID through several out arrays
        /// rather than a single return value.
        /// </summary>
        void GetMembers(
            ulong externalTableID,
            out ulong[] ExtMember,
            out string[] Name,
            out int[] HighlightStyle,
            out int[] Icon,
            out int[] Flag,
            out ulong[] ExtMemberTable);

        ulong GetRootMemberTable(int enumID);
        bool GetAutoComplete(ulong externalID, ulong contextExternalID, out string bstrAutoComplete);
        bool GetToolTip(ulong externalID, out string toolTip);
        int GetHighlightStyleLiteralElementOnArgument(ulong externalID, int nArgumentNumber, string bstrLiteralString);
        int GetLiteralCheckStyle();
        void SetLiteralCheckStyle(int nNewStyle);
    }

    /// <summary>
    /// The callbacks a control calls on the host, registered through ISynEditControl.Initialize.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("c47fa0a7-4c62-4714-b09c-d4f52dc4edbf")]
    public interface ISynEditControlCallback
    {
        void NotifyIsChanged(int nLines, int nCharacters);
        void GotFocus();
        void LostFocus();
        bool getTooltipText(string srcTextHover, int selStartOffset, int selEndOffset, out string destTooltipText);
        bool getProfilerMarginTooltipText(int nLineNr, out string userMarginTooltipText);
        void showContextMenu(int x, int y);
        void showIndicatorMarginContextMenu(int x, int y, int nLineNr);
        void showProfilerMarginContextMenu(int x, int y, int nLineNr);
        bool getProfilerMarginData(int nLineNr, out string userMarginTooltipText);
        bool OnKeyDown(bool bAlt, bool bCtrl, bool bShift, int nKeyPressed);
        void fontChanged(int nNewFontHeight);
        bool GetAccessorTree(out ulong externalMemberID, out ulong[] memberTableAccessorTree);
    }

    /// <summary>
    /// Without an InterfaceType attribute, COM interop exposes this interface as dual, unlike the
    /// IUnknown-only interfaces beside it.
    /// </summary>
    [ComVisible(true)]
    public interface ISynEditControl
    {
        // properties
        //-----------
        bool LineNumberMargin { get; set; }
        bool SmartIndent { get; set; }
        bool WordWrap { get; set; }
        int Language { get; set; }
        bool MultiLineFeatures { get; set; }
        bool SelectionMargin { get; set; }
        bool IsSingleLine { get; set; }
        bool ReadOnly { get; set; }
        bool AcceptTab { get; set; }
        bool WantSpecial { get; set; }
        bool StickySelection { get; set; }
        bool IndicatorMarginVisible { get; set; }
        bool ProfilerMarginVisible { get; set; }
        int ProfilerMarginWidth { get; set; }
        bool HorizontalScrollbar { get; set; }
        bool VerticalScrollbar { get; set; }
        bool SuspendPainting { get; set; }
        string Contents { get; set; }
        string SelectedText { get; set; }
        int LineCount { get; }
        int CharacterCount { get; }
        /// <summary>
        /// A method rather than an indexed property, since C# interfaces cannot declare an indexer
        /// with a name.
        /// </summary>
        int get_LineLength(int lineNumber);

        // methods
        //--------
        bool Initialize(ISynEditControlCallback callBack);
        void Uninitialize();
        int DisplayLineCount { get; }

        void ReplaceSelection(string newText);

        void getSelectionStartPosition(out int nLine, out int nColumn);
        void getSelectionEndPosition(out int nLine, out int nColumn);

        void getColumnOffset(int nLine, int nColumn, out int nColumnOffset);
        void getColumnPosition(int nLine, int nColumnOffset, out int nColumn);

        void SelectRange(int beginLine, int beginColumn, int endLine, int endColumn, bool bScroll);
        void SelectRangeByOffsets(int beginOffset, int endoffset, bool bScroll);
        bool FindAndSelect(string text, int findFlags);

        void ReplaceLocation(int beginLine, int beginColumn, int endLine, int endColumn, string text);

        int InsertFile(string fileName);
        int SaveFile(string fileName, bool forceASCII);
        int LoadFile(string fileName, out bool isASCII);
        int InsertEncodedFile(string fileName, int codePage);
        int SaveEncodedFile(string fileName, int codePage, out string errorMessage);
        int LoadEncodedFile(string fileName, int codePage, out string errorMessage);

        void UndoLastAction();
        void ClearUndoStack();

        void PostionFromLocation(int clientX, int clientY, out int lineNr, out int columnNr);

        void Empty();

        bool CutToClipboard();
        bool CopyToClipboard();
        bool PasteFromClipboard();

        void getCurrentSelection(
            out int beginLineNr, out int beginColumnNr, out int beginColumnOffset,
            out int endLineNr, out int endColumnNr, out int endColumnOffset);

        void ReplaceAll(string sfind, string srepl, int findMode);

        bool getLineContent(int lineNr, out string lineContent);
        void getCaretDisplayRectangle(out int left, out int top, out int right, out int bottom, bool screenCoordinates);
        void getSelectionStartLocation(out int x, out int y, bool screenCoordinates);

        void clearIndicators();
        void clearIndicatorType(int indicatorType);
        void addIndicator(int indicatorType, int lineNr, int indicatorSubType);
        void updateIndicator(int indicatorType, int lineNr, int newSubType);
        void removeIndicator(int indicatorType, int lineNr);

        void setProfilerMarginFormat(string format, out int width);
        void InvalidateProfilerMargin();

        void SelectAll();
        void SelectLine(int lineNr);
        void ReplaceLine(int lineNr, string newText);
        void GetDisplayLineInfo(ref int nDisplayLines, ref bool HorizontalScrollbarVisible);

        void MoveCaretToEnd();
        void MoveCaretToBegin();
        void ReparseText();

        void UncommentSelection();
        void CommentSelection();
        void ExecuteAutoComplete(bool bPredeclaredVisible);
        void InsertSnippet(bool bSelectSnippetAllowed);
        void ClearScreenBuffer();

        void ExpandOutlining(bool bCompleteDocument);
        void CollapseOutlining(bool bCompleteDocument);
    }

    /// <summary>
    /// Entry point for the host: Initialize receives the ISyntaxSupport callback, and
    /// createSynEditControl returns new editor controls.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISynEditControlManager
    {
        // methods
        //--------
        bool Initialize(ISyntaxSupport managerCallback);
        void Uninitialize();

        void SetFolder(string folderName, int folderType);

        void SetTokenIconsBitmap(IntPtr bitmap, int width, int height);
        void SetBravozaLanguageDefinition(string bravozaLanguage);
        void SetCommentLanguageDefinition(string commentLanguage);

        int fontHeight
        {
            get;
        }

        ISynEditControl createSynEditControl();

        bool LoadSettings();
        bool StoreSettings();
        void ConfigureSettings();

        void VerifyVisibility();
        void ReparseAll();
    }

    #endregion

    /// <summary>
    /// The host's values for the scope ("Flag") of each member ISyntaxSupport.GetMembers returns.
    /// HideList, the highest, is added to a scope to keep the member out of completion lists.
    /// </summary>
    public class SynGlobalAccess
    {
        public enum ExternalMemberScopeFlags
        {
            Public = 0,
            Private = 1,
            Argument = 2,
            Property = 3,
            Unit = 4,
            HideList = 8
        }
    }

    /// <summary>
    /// The language index of an editor whose language the host has not set, LANG_NONE.
    /// </summary>
    public enum Languages
    {
        LANGUAGE_UNKNOWN = DefinedLanguage.Languages.LANG_NONE
    }

    /// <summary>
    /// Explicit values keep each member's number fixed if members are reordered or added.
    /// </summary>
    public enum LiteralElementCheckStyle
    {
        Disabled = 0,
        DefinedSetsOnly = 1,
        AllSets = 2
    }

    /// <summary>
    /// Internal, so these enums are not visible outside the assembly; elsewhere only their integer
    /// values can be used.
    /// </summary>
    internal enum BreakPointIndicatorState
    {
        BPIS_ENABLED = 0,
        BPIS_DISABLED = 1,
        BPIS_CONDITIONAL = 2,
    }
    
    internal enum CallstackIndicatorState
    {
        CIS_CURRENT = 0,
        CIS_RETURN = 1,
        CIS_ENDPROC = 2,
    }
    internal enum IndicatorType
    {
        INDICATOR_BOOKMARK = 0,
        INDICATOR_BREAKPOINT = 1,
        INDICATOR_CALLSTACK = 2
    }

    #region Classes shared by the other sources



    /// <summary>
    /// The colorizer state other sources read: the member tables along the current accessor path,
    /// the caret offset, and a switch for collapsing all block nodes.
    /// </summary>
    public interface TokenColorizerHelper
    {
        MemberTable[] AccessorNodes{get;}

        int CurrentCaretOffset { get;}

        bool AutoCollapseAllBlockNodes
        {
            get;
            set;
        }
    }

    #endregion



    /// <summary>
    /// Numbered without an Argument member, so Property is 2 here but 3 in
    /// SynGlobalAccess.ExternalMemberScopeFlags. Converting between the two needs a mapping, not a
    /// cast.
    /// </summary>
    public enum CompletionScope
    {
        Public = 0,
        Private = 1,
        Property = 2,
        Unit = 3,
    }


    /// <summary>
    /// Each lookup returns whether the token was found and, through the ref parameter, the matching
    /// Member.
    /// </summary>
    public interface IMemberTable
    {
        bool lookupToken(string strToken, bool bPrivateAllowed, ref Member member);
        bool lookupProperty(string strToken, ref Member member);
        bool lookupArgument(string strToken, ref Member member);
        bool lookupUnit(string strToken, ref Member member);

        void appendAutoCompleteList(CompletionScope cs, IntelliPromptMemberList list);
        /// <summary>
        /// Takes a second table as srcTable along with the list that appendAutoCompleteList fills,
        /// and the same CompletionScope.
        /// </summary>
        void removeAlreadyOccuringDuplicates(CompletionScope cs, IMemberTable srcTable, IntelliPromptMemberList list);
    }

}
