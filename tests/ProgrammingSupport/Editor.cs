/*
 * Provides the fixtures for the ProgrammingSupport editor tests. Tables answers the manager's
 * member-table queries from an in-memory dictionary. Callback records what each editor reports to
 * its host. Editor starts one SynEditControlManager and hosts each SynEditControl in a shown Form.
 * Tests reach the inner SyntaxEditor through Inner and drive it with Raise, Press and Hover, which
 * invoke its protected event methods by reflection rather than through window messages. Editor's
 * static fields create the manager on first use, and the Editor collection runs every test that
 * uses it one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ProgrammingSupport;
using Xunit;

namespace Tests.ProgrammingSupport
{
    // The manager is one per process, so all editor tests run one after another.
    [CollectionDefinition("Editor", DisableParallelization = true)]
    public class EditorCollection
    {
    }

    /// <summary>The host's member tables: table id, then name, style, flags and child table of each member.</summary>
    public class Tables : ISyntaxSupport
    {
        /// <summary>
        /// Tests add members to these lists and call ReparseAll, so the manager rereads them; the
        /// child table id (fourth item) is what a member's '.' or '[' opens, e.g. Plant to table 5
        /// and Recompute to table 4.
        /// </summary>
        public readonly Dictionary<ulong, List<Tuple<string, int, int, ulong>>> Members = new Dictionary<ulong, List<Tuple<string, int, int, ulong>>>
        {
            { 1, new List<Tuple<string, int, int, ulong>> { T("Demand", 12), T("Cities", 10), T("Secret", 13, 1), T("Hidden", 12, 8), T("Recompute", 15, 0, 4), T("Plant", 10, 0, 5) } },
            { 2, new List<Tuple<string, int, int, ulong>> { T("display", 21), T("sum", 22), T("t", 18, 4) } },
            { 3, new List<Tuple<string, int, int, ulong>> { T("solver_time_limit", 20) } },
            { 4, new List<Tuple<string, int, int, ulong>> { T("Scale", 17, 2), T("Mode", 17, 2) } },
            { 5, new List<Tuple<string, int, int, ulong>> { T("Size", 12), T("Location", 19, 3) } },
        };
        public int LiteralStyle = 4;

        static Tuple<string, int, int, ulong> T(string name, int style, int flag = 0, ulong table = 0)
        {
            return Tuple.Create(name, style, flag, table);
        }

        public void GetMembers(ulong externalTableID, out ulong[] ExtMember, out string[] Name, out int[] HighlightStyle, out int[] Icon, out int[] Flag, out ulong[] ExtMemberTable)
        {
            List<Tuple<string, int, int, ulong>> members;
            // An unknown table id yields empty arrays rather than an error.
            if (!Members.TryGetValue(externalTableID, out members))
                members = new List<Tuple<string, int, int, ulong>>();
            // Member ids are table id times 100 plus position: Demand is 100, Recompute (table 1,
            // index 4) is 104, and sum (table 2, index 1) is 201, the numbers the tip tests
            // expect.
            ExtMember = members.Select(m => externalTableID * 100 + (ulong)members.IndexOf(m)).ToArray();
            Name = members.Select(m => m.Item1).ToArray();
            HighlightStyle = members.Select(m => m.Item2).ToArray();
            Icon = members.Select(m => 0).ToArray();
            Flag = members.Select(m => m.Item3).ToArray();
            ExtMemberTable = members.Select(m => m.Item4).ToArray();
        }

        /// <summary>
        /// Enum 0 maps to table 1, enum 2 to table 2, and every other value to table 3.
        /// </summary>
        public ulong GetRootMemberTable(int enumID) { return enumID == 0 ? 1UL : enumID == 2 ? 2UL : 3UL; }
        public bool GetAutoComplete(ulong externalID, ulong contextExternalID, out string text) { text = ""; return false; }
        /// <summary>
        /// Always answers, so a hover over any member yields "tip" followed by its id.
        /// </summary>
        public bool GetToolTip(ulong externalID, out string toolTip) { toolTip = "tip " + externalID; return true; }
        /// <summary>
        /// Returns the public LiteralStyle field, which a test can change to recolour literals.
        /// </summary>
        public int GetHighlightStyleLiteralElementOnArgument(ulong externalID, int argument, string literal) { return LiteralStyle; }
        public int GetLiteralCheckStyle() { return 1; }
        public void SetLiteralCheckStyle(int style) { }
    }

    /// <summary>The host's side of one editor: records the notifications.</summary>
    public class Callback : ISynEditControlCallback
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Returned by GetAccessorTree as the tables a bare word is completed from; a test replaces
        /// it with { 4, 1 }.
        /// </summary>
        public ulong[] Accessors = { 1 };

        public void NotifyIsChanged(int lines, int characters) { Calls.Add("NotifyIsChanged " + lines + " " + characters); }
        public void GotFocus() { }
        public void LostFocus() { }
        public bool getTooltipText(string text, int start, int end, out string tip) { Calls.Add("getTooltipText " + text + " " + start + " " + end); tip = ""; return false; }
        public bool getProfilerMarginTooltipText(int line, out string tip) { tip = ""; return false; }
        public void showContextMenu(int x, int y) { Calls.Add("showContextMenu " + x + " " + y); }
        public void showIndicatorMarginContextMenu(int x, int y, int line) { }
        public void showProfilerMarginContextMenu(int x, int y, int line) { }
        public bool getProfilerMarginData(int line, out string data) { data = ""; return false; }
        /// <summary>
        /// Returning HandleKeys tells the editor whether the host took the key; when true the
        /// editor leaves the key alone.
        /// </summary>
        public bool OnKeyDown(bool alt, bool ctrl, bool shift, int key) { Calls.Add("OnKeyDown " + key); return HandleKeys; }
        public void fontChanged(int height) { Calls.Add("fontChanged " + height); }
        public bool GetAccessorTree(out ulong member, out ulong[] tree) { member = 7; tree = Accessors; return true; }
        public bool HandleKeys;
    }

    /// <summary>Starts the manager as the host does, once, and makes editors shown in a window.</summary>
    public static class Editor
    {
        public static readonly Tables Tables = new Tables();
        /// <summary>
        /// Static initializers run in textual order, so Tables is already set when Start passes it
        /// to Initialize.
        /// </summary>
        public static readonly SynEditControlManager Manager = Start();
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ProgrammingSupportTests");

        static SynEditControlManager Start()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            SynEditControlManager manager = new SynEditControlManager();
            manager.Initialize(Tables);
            manager.SetFolder(Path.Combine(Path.GetTempPath(), "ProgrammingSupportTests", "settings"), 3);
            // Both language definitions are read from files copied next to the test assembly.
            manager.SetBravozaLanguageDefinition(File.ReadAllText(Path.Combine(here, "BravozaLanguage.xml")));
            manager.SetCommentLanguageDefinition(File.ReadAllText(Path.Combine(here, "CommentLanguage.xml")));
            // The 32 by 16 bitmap holds two 16 by 16 icons, which is why the manager's identifier
            // image list has two images; the handle is passed before the bitmap is disposed.
            using (System.Drawing.Bitmap icons = new System.Drawing.Bitmap(32, 16))
                manager.SetTokenIconsBitmap(icons.GetHbitmap(), 16, 16);
            return manager;
        }

        public static SynEditControl Create(string text, Callback callback = null)
        {
            SynEditControl control = (SynEditControl)Manager.createSynEditControl();
            // Without a callback a fresh one is used, so tests that check calls must pass their
            // own.
            control.Initialize(callback ?? new Callback());
            control.Language = 1;
            control.MultiLineFeatures = true;
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(400, 300);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            // The text is set only after the form is shown and its pending messages processed.
            control.Contents = text;
            return control;
        }

        public static void Close(SynEditControl control)
        {
            // The form is looked up before Uninitialize and closed after it; closing the form
            // disposes the control it holds.
            Form form = control.FindForm();
            control.Uninitialize();
            form.Close();
        }

        public static SyntaxEditor Inner(SynEditControl control)
        {
            // The wrapped SyntaxEditor is the control's first child.
            return (SyntaxEditor)control.Controls[0];
        }

        /// <summary>The key of the style the first token with that text is painted in.</summary>
        public static string Style(SynEditControl control, string text, int occurrence = 0)
        {
            Document document = Inner(control).Document;
            // ElementAt throws when the text occurs fewer than occurrence + 1 times; a custom
            // highlighting style, when set, wins over the token's own.
            Token token = Enumerable.Range(0, document.Tokens.Count).Select(i => document.Tokens[i])
                .Where(t => document.GetTokenText(t) == text).ElementAt(occurrence);
            return (token.CustomHighlightingStyle ?? token.HighlightingStyle).Key;
        }

        /// <summary>Calls one of the inner editor's event methods (OnKeyDown, OnMouseDown, OnPaint, ...) as its window does.</summary>
        public static void Raise(SynEditControl control, string method, EventArgs e)
        {
            // Searching Control for non-public instance methods finds the protected OnKeyDown and
            // similar methods, which are then called on the inner editor without any window
            // message.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Inner(control), new object[] { e });
        }

        /// <summary>Presses a key as the keyboard does: KeyDown, then KeyPress for a character.</summary>
        public static void Press(SynEditControl control, Keys keys, char character = '\0')
        {
            KeyEventArgs down = new KeyEventArgs(keys);
            Raise(control, "OnKeyDown", down);
            // As in Windows Forms, a KeyDown handler that sets SuppressKeyPress stops the
            // character; '\0' means the key has no character.
            if (character != '\0' && !down.SuppressKeyPress)
                Raise(control, "OnKeyPress", new KeyPressEventArgs(character));
        }

        /// <summary>Moves the mouse over a point of the editor and waits for it to rest there.</summary>
        public static void Hover(SynEditControl control, int x, int y)
        {
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            Stopwatch watch = Stopwatch.StartNew();
            // Keeps processing messages for the system hover time plus 300 ms so the editor's
            // hover timer fires while the mouse rests.
            while (watch.ElapsedMilliseconds < SystemInformation.MouseHoverTime + 300)
                Application.DoEvents();
        }
    }
}
