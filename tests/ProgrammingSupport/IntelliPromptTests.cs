/*
 * Drives the editor's prompts by typing key by key: member lists, argument info tips, hover tips,
 * smart indent and code snippets, checked through the inner IntelliPrompt and the control's
 * Contents. Each test creates its control with Editor.Create and closes it with Editor.Close. A
 * test that changes the shared member tables or the manager's snippet folder puts them back at its
 * end. Tip numbers in the assertions are Tables member ids: tip 100 is Demand, tip 104 is
 * Recompute and tip 201 is sum.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ProgrammingSupport;
using Xunit;

namespace Tests.ProgrammingSupport
{
    [Collection("Editor")]
    public class IntelliPromptTests
    {
        /// <summary>Types the text as the keyboard does, a key for each character.</summary>
        static void Type(SynEditControl control, string text)
        {
            foreach (char c in text)
            {
                // Return and Tab are sent as KeyDown only, since Press adds KeyPress just for a
                // character.
                if (c == '\n' || c == '\t')
                    Editor.Press(control, c == '\n' ? Keys.Return : Keys.Tab);
                else
                    Editor.Press(control, char.IsLetterOrDigit(c) || c == ' ' ? (Keys)char.ToUpperInvariant(c) : Keys.None, c);
            }
        }

        static IntelliPrompt Prompt(SynEditControl control)
        {
            return Editor.Inner(control).IntelliPrompt;
        }

        static string Tip(SynEditControl control)
        {
            IntelliPromptInfoTip tip = Prompt(control).InfoTip;
            // The tip's Tag holds its InfoTipContext; a hidden tip gives null.
            return tip.Visible ? ((InfoTipContext)tip.Tag).tipText : null;
        }

        /// <summary>Lets the mouse rest on the character at an offset.</summary>
        static void Hover(SynEditControl control, int offset)
        {
            System.Drawing.Rectangle bounds = Editor.Inner(control).SelectedView.GetCharacterBounds(offset);
            // One pixel inside the character's top-left corner, so the hover falls on that
            // character.
            Editor.Hover(control, bounds.Left + 1, bounds.Top + 1);
        }

        [Fact]
        public void AutoCompleteListsAndInsertsMembers()
        {
            SynEditControl control = Editor.Create("");
            Type(control, "x := Plant.");
            IntelliPromptMemberList list = Prompt(control).MemberList;
            Assert.True(list.Visible);
            // Table 5 holds Size and Location, yet one entry is listed; Location is offered only
            // in a property statement.
            Assert.Equal(1, list.Count);
            Assert.Equal("Size", list.SelectedItem.Text);
            Editor.Press(control, Keys.Return);
            Assert.False(list.Visible);
            Assert.Equal("x := Plant.Size", control.Contents);
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Size"));

            // A word with one match is completed at once.
            Type(control, " + Dem");
            // With a single match the word is completed without showing the list; false leaves out
            // the system table.
            control.ExecuteAutoComplete(false);
            Assert.Equal("x := Plant.Size + Demand", control.Contents);
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Demand"));
            Editor.Close(control);
        }

        [Fact]
        public void ArgumentTipsOpenAndClose()
        {
            SynEditControl control = Editor.Create("");
            // Typing '[' after Recompute opens its tip; inside sum( the inner tip replaces it, ')'
            // brings the outer one back, and ']' closes it.
            Type(control, "Recompute[");
            Assert.Equal("tip 104", Tip(control));
            Type(control, "Scale, sum(c");
            Assert.Equal("tip 201", Tip(control));
            Type(control, ")");
            Assert.Equal("tip 104", Tip(control));
            Type(control, "]");
            Assert.Null(Tip(control));
            // A statement may span lines: after the Return the tip still opens, and ';' closes it.
            Type(control, ";\nRecompute[Mode, sum(");
            Assert.Equal("tip 201", Tip(control));
            Type(control, ";");
            Assert.Null(Tip(control));
            Editor.Close(control);
        }

        [Fact]
        public void HoverShowsTheTipsOfTheHost()
        {
            Callback callback = new Callback();
            SynEditControl control = Editor.Create("x := Demand; ! see https://example.org/a\n", callback);
            string shown = null;
            // Records the tooltip only when the handler sets Cancel, which marks a tip as shown;
            // otherwise shown becomes null.
            Editor.Inner(control).TokenMouseHover += (sender, e) => shown = e.Cancel ? e.ToolTipText : null;
            // Offset 6 lies in Demand (offsets 5 to 10), so the host's tip for member 100 appears.
            Hover(control, 6);
            Assert.Equal("tip 100", shown);
            // Offset 15 is inside the comment that starts with '!' at 13; the host is asked about
            // the whole 40-character line from 14 to 40.
            Hover(control, 15);
            Assert.Contains("getTooltipText x := Demand; ! see https://example.org/a 14 40", callback.Calls);
            // Offset 25 lies in the address starting at 19, so the editor's own link tip appears
            // instead.
            Hover(control, 25);
            Assert.Equal("https://example.org/a<br/><b>CTRL + click to follow link</b>", shown);
            // Over a selection the host answers for the selected text.
            control.SelectRangeByOffsets(5, 11, false);
            Hover(control, 6);
            // With offsets 5 to 11 selected, the host is asked about "Demand" with -1 for both
            // positions.
            Assert.Contains("getTooltipText Demand -1 -1", callback.Calls);
            Editor.Close(control);
        }

        [Fact]
        public void SmartIndentKeepsTheIndentation()
        {
            SynEditControl control = Editor.Create("\tif x then\n");
            control.SmartIndent = true;
            // Offset 10 is the end of the first line, just before its '\n'.
            control.SelectRangeByOffsets(10, 10, false);
            Type(control, "\ny");
            // With smart indent on, Return copies the previous line's tab; with it off the new
            // line starts at column 0.
            Assert.Equal("\tif x then\n\ty\n", control.Contents);
            control.SmartIndent = false;
            Type(control, "\n");
            Assert.Equal("\tif x then\n\ty\n\n", control.Contents);
            Editor.Close(control);
        }

        [Fact]
        public void SnippetsExpandTheirShortcut()
        {
            string folder = Path.Combine(Editor.Folder, "snippets", "loops");
            Directory.CreateDirectory(folder);
            // The snippet's shortcut is "for" and its two literals default to i and Cities; $end$
            // marks where the caret goes when the snippet ends.
            File.WriteAllText(Path.Combine(folder, "for.snippet"),
                "<CodeSnippets xmlns=\"http://schemas.microsoft.com/VisualStudio/2005/CodeSnippet\"><CodeSnippet Format=\"1.0.0\">" +
                "<Header><Title>for loop</Title><Shortcut>for</Shortcut></Header><Snippet><Declarations>" +
                "<Literal><ID>index</ID><Default>i</Default></Literal><Literal><ID>set</ID><Default>Cities</Default></Literal></Declarations>" +
                "<Code Language=\"BRAVOZA\"><![CDATA[for ($index$ in $set$) do\n\t$end$\nendfor;]]></Code></Snippet></CodeSnippet></CodeSnippets>");
            MiscSettings settings = SynEditControlManagerImpl.Singleton().Settings;
            settings.SnippetFolder = Path.GetDirectoryName(folder);
            // The settings are read, changed and assigned back so the manager takes the new
            // folder; the test resets it to null at its end.
            SynEditControlManagerImpl.Singleton().Settings = settings;
            SynEditControl control = Editor.Create("");
            IntelliPromptCodeSnippets snippets = Prompt(control).CodeSnippets;
            Type(control, "for");
            // false expands the shortcut just before the caret, here "for".
            control.InsertSnippet(false);
            Assert.Equal("for (i in Cities) do\n\t\nendfor;", control.Contents);
            // The first literal is selected after expansion; typing replaces it, and Tab moves to
            // the next literal.
            Assert.Equal("i", control.SelectedText);
            Type(control, "c\t");
            Assert.Equal("Cities", control.SelectedText);
            Type(control, "\n");
            Assert.False(snippets.IsActive);
            // Return ends the snippet with the caret at $end$: "for (c in Cities) do" is 20
            // characters, plus '\n' and '\t' gives 22.
            Assert.Equal(22, control.CaretOffset);

            // No shortcut before the caret: the pick list, Return takes its snippet.
            control.InsertSnippet(true);
            Editor.Press(control, Keys.Return);
            // The inserted snippet stays active until Escape.
            Assert.True(snippets.IsActive);
            Assert.Equal("for (c in Cities) do\n\tfor (i in Cities) do\n\t\nendfor;\nendfor;", control.Contents);
            Editor.Press(control, Keys.Escape);
            Assert.False(snippets.IsActive);
            settings.SnippetFolder = null;
            SynEditControlManagerImpl.Singleton().Settings = settings;
            Editor.Close(control);
        }

        [Fact]
        public void KeysAndMenuGoToTheHost()
        {
            Callback callback = new Callback();
            SynEditControl control = Editor.Create("ab\ncd\nef", callback);
            control.SelectRangeByOffsets(1, 1, false);
            // Without WantSpecial the arrow goes to the editor alone.
            Editor.Press(control, Keys.Up);
            control.WantSpecial = true;
            Editor.Press(control, Keys.Up);
            Editor.Press(control, Keys.Down);
            Editor.Press(control, Keys.Down);
            Editor.Press(control, Keys.Down);
            Assert.Equal(new[] { "OnKeyDown 38", "OnKeyDown 40" }, callback.Calls.FindAll(call => call.StartsWith("OnKeyDown")));
            // The host leaves Ctrl+Return to the editor.
            Editor.Press(control, Keys.Control | Keys.Return);
            Assert.Equal("ab\ncd\ne\nf", control.Contents);

            SyntaxEditor editor = Editor.Inner(control);
            Editor.Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 30, 5, 0));
            System.Drawing.Point screen = editor.PointToScreen(new System.Drawing.Point(30, 5));
            // The host receives the click point converted to screen coordinates.
            Assert.Contains("showContextMenu " + screen.X + " " + screen.Y, callback.Calls);
            // The Apps key opens the menu too, making two calls.
            Editor.Press(control, Keys.Apps);
            Assert.Equal(2, callback.Calls.FindAll(call => call.StartsWith("showContextMenu")).Count);
            Editor.Close(control);
        }

        /// <summary>Sets the text and asks for completion at its end: the text then, or the list's count and selected item.</summary>
        static string Completed(SynEditControl control, string text, bool includeSystem)
        {
            control.Contents = text;
            control.MoveCaretToEnd();
            control.ExecuteAutoComplete(includeSystem);
            IntelliPromptMemberList list = Prompt(control).MemberList;
            if (!list.Visible)
                return control.Contents;
            string listed = list.Count + " listed, " + list.SelectedItem.Text;
            Editor.Press(control, Keys.Escape);
            return listed;
        }

        [Fact]
        public void CompletionContextComesFromTheTokensBeforeTheCaret()
        {
            // Adds kg to table 4 and reparses; the end of the test removes it again at index 2,
            // after Scale and Mode.
            Editor.Tables.Members[4].Add(Tuple.Create("kg", 18, 4, 0UL));
            Editor.Manager.ReparseAll();
            // The accessor tables 4 and 1 make Scale (table 4) and Secret (table 1) reachable from
            // a bare word.
            SynEditControl control = Editor.Create("", new Callback { Accessors = new ulong[] { 4, 1 } });
            // A word alone: the accessor tables, private members and arguments too; the system table on request.
            Assert.Equal("x := Secret", Completed(control, "x := Sec", false));
            Assert.Equal("x := Scale", Completed(control, "x := Sc", false));
            Assert.NotEqual("x := display", Completed(control, "x := di", false));
            // display is in table 2, which only the includeSystem call offers.
            Assert.Equal("x := display", Completed(control, "x := di", true));
            // After a member and '.': its table's public members; in a property statement its properties.
            Assert.Equal("x := Plant.Size", Completed(control, "x := Plant.S", false));
            Assert.Equal("1 listed, Location", Completed(control, "property Plant.", false));
            // '::' starts from the root: the user's table.
            Assert.Equal("x := ::Demand", Completed(control, "x := ::Dem", false));
            // Options in an option statement, units after '#'.
            Assert.Equal("option solver_time_limit", Completed(control, "option solver", false));
            // After '#' the list opens even for a single unit and the text stays unchanged.
            Assert.Equal("1 listed, kg", Completed(control, "x := 3 #", false));
            // An argument list just opened is the argument tip's place.
            Assert.Equal("Recompute[", Completed(control, "Recompute[", false));
            Editor.Close(control);
            Editor.Tables.Members[4].RemoveAt(2);
            Editor.Manager.ReparseAll();
        }

        [Fact]
        public void InfoTipFollowsTheCaret()
        {
            SynEditControl control = Editor.Create("\nz := Demand + Demand + Demand;");
            control.SelectRangeByOffsets(0, 0, false);
            Type(control, "Recompute[Scale, sum(c, 1");
            Assert.Equal("tip 201", Tip(control));
            // Before the '(' the inner tip is dropped and the outer one shown again.
            for (int i = 0; i < 5; i++)
                Editor.Press(control, Keys.Left);
            Assert.Equal("tip 104", Tip(control));
            // One Right puts the caret just past '(', and the outer tip still shows.
            Editor.Press(control, Keys.Right);
            Assert.Equal("tip 104", Tip(control));
            // On another line before the ';' the tip moves to that line.
            Editor.Press(control, Keys.Down);
            Assert.Equal("tip 104", Tip(control));
            Assert.Equal(1, ((InfoTipContext)Prompt(control).InfoTip.Tag).currentDisplayPosition.line);
            // Past the ';' it closes.
            Editor.Press(control, Keys.End);
            // End puts the caret after the ';', which closes the tip.
            Assert.Null(Tip(control));
            Editor.Close(control);
        }
    }
}
