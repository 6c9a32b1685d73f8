using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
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
                if (c == '\n')
                    Editor.Press(control, Keys.Return);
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
            return tip.Visible ? ((InfoTipContext)tip.Tag).tipText : null;
        }

        /// <summary>Moves the mouse over a point of the editor and waits for it to rest there.</summary>
        static void Hover(SynEditControl control, int offset)
        {
            SyntaxEditor editor = Editor.Inner(control);
            System.Drawing.Rectangle bounds = editor.SelectedView.GetCharacterBounds(offset);
            MouseEventArgs move = new MouseEventArgs(MouseButtons.None, 0, bounds.Left + 1, bounds.Top + 1, 0);
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { move });
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < SystemInformation.MouseHoverTime + 300)
                Application.DoEvents();
        }

        [Fact]
        public void AutoCompleteListsAndInsertsMembers()
        {
            SynEditControl control = Editor.Create("");
            Type(control, "x := Plant.");
            IntelliPromptMemberList list = Prompt(control).MemberList;
            Assert.True(list.Visible);
            Assert.Equal(1, list.Count);
            Assert.Equal("Size", list.SelectedItem.Text);
            Editor.Press(control, Keys.Return);
            Assert.False(list.Visible);
            Assert.Equal("x := Plant.Size", control.Contents);
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Size"));

            // A word with one match is completed at once.
            Type(control, " + Dem");
            control.ExecuteAutoComplete(false);
            Assert.Equal("x := Plant.Size + Demand", control.Contents);
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Demand"));
            Editor.Close(control);
        }

        [Fact]
        public void ArgumentTipsOpenAndClose()
        {
            SynEditControl control = Editor.Create("");
            Type(control, "Recompute[");
            Assert.Equal("tip 104", Tip(control));
            Type(control, "Scale, sum(c");
            Assert.Equal("tip 201", Tip(control));
            Type(control, ")");
            Assert.Equal("tip 104", Tip(control));
            Type(control, "]");
            Assert.Null(Tip(control));
            Type(control, ";\nRecompute[Mode, sum(");
            Assert.Equal("tip 201", Tip(control));
            Type(control, ";");
            Assert.Null(Tip(control));
            Editor.Close(control);
        }
    }
}
