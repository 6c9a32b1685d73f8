using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ProgrammingSupport;
using Xunit;

namespace Tests.ProgrammingSupport
{
    /// <summary>The host's side of an editor with margins: records the menus and profiler calls, gives profiler data.</summary>
    public class MarginCallback : Callback, ISynEditControlCallback
    {
        /// <summary>
        /// Profiler text keyed by display line; for a line not in it, getProfilerMarginData returns
        /// false with data null, so that line paints only the column lines.
        /// </summary>
        public Dictionary<int, string> Profile = new Dictionary<int, string>();

        /// <summary>
        /// These members hide the base Callback's members, and the class re-implements
        /// ISynEditControlCallback, so the control reaches these versions through the interface.
        /// </summary>
        public new void showIndicatorMarginContextMenu(int x, int y, int line) { Calls.Add("indicator menu " + line); }
        public new void showProfilerMarginContextMenu(int x, int y, int line) { Calls.Add("profiler menu " + line); }
        /// <summary>
        /// The request is recorded before the lookup, so every painted line shows up in Calls even
        /// when it has no data.
        /// </summary>
        public new bool getProfilerMarginData(int line, out string data) { Calls.Add("data " + line); return Profile.TryGetValue(line, out data); }
        /// <summary>
        /// Always returns a tip, so hovering any line leaves a "tooltip N" record.
        /// </summary>
        public new bool getProfilerMarginTooltipText(int line, out string tip) { Calls.Add("tooltip " + line); tip = "line " + line; return true; }
    }

    /// <summary>
    /// xUnit runs tests in one collection one at a time, which matters because these tests change
    /// the manager singleton's image lists and settings.
    /// </summary>
    [Collection("Editor")]
    public class MarginTests
    {
        static void Mouse(SynEditControl control, string method, MouseButtons button, int x, int line)
        {
            Editor.Raise(control, method, new MouseEventArgs(button, 1, x, line * Editor.Inner(control).MinimumDisplayLineHeight + 3, 0));
        }

        /// <summary>The editor as it paints itself.</summary>
        static Bitmap Paint(SynEditControl control)
        {
            SyntaxEditor editor = Editor.Inner(control);
            Bitmap bitmap = new Bitmap(editor.Width, editor.Height);
            // Raising OnPaint directly draws at once into the bitmap's graphics over the whole
            // client area, with no window shown.
            using (Graphics g = Graphics.FromImage(bitmap))
                Editor.Raise(control, "OnPaint", new PaintEventArgs(g, editor.ClientRectangle));
            return bitmap;
        }

        /// <summary>Whether the colour, or one near it, is painted on the display line within the first pixels of the editor.</summary>
        static bool Painted(Bitmap bitmap, SynEditControl control, int line, int width, Color color)
        {
            int height = Editor.Inner(control).MinimumDisplayLineHeight;
            // Scans columns 0 to width - 1 over every pixel row of the one display line.
            for (int x = 0; x < width; x++)
            {
                for (int y = line * height; y < (line + 1) * height; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    // Summed RGB distance under 120 counts as a match, so blended pixels still
                    // qualify; for example, (200, 20, 20) against pure red gives 55 + 20 + 20 =
                    // 95, a match.
                    if (Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) < 120)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A 14 by 14 solid glyph put in place of a stock image, so that its colour can be picked
        /// out in the painted margin.
        /// </summary>
        static Bitmap Filled(Color color)
        {
            Bitmap bitmap = new Bitmap(14, 14);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        [Fact]
        public void IndicatorsInTheMargin()
        {
            MarginCallback callback = new MarginCallback();
            SynEditControl control = Editor.Create("a;\nb;\nc;\nd;\n", callback);
            Document document = Editor.Inner(control).Document;
            control.IndicatorMarginVisible = true;
            // The disabled breakpoint and the return glyphs get colours of their own.
            SynEditControlManagerImpl.Singleton().BreakpointImgList.Images[1] = Filled(Color.Red);
            SynEditControlManagerImpl.Singleton().CallstackImgList.Images[1] = Filled(Color.Lime);

            control.addIndicator(0, 1, 0);
            control.addIndicator(1, 2, 0);
            control.addIndicator(1, 3, 2);
            control.addIndicator(2, 3, 1);
            Bitmap painted = Paint(control);
            Assert.True(Painted(painted, control, 1, 18, Color.Blue));
            Assert.False(Painted(painted, control, 2, 18, Color.Red));
            Assert.True(Painted(painted, control, 3, 18, Color.Lime));

            control.updateIndicator(1, 2, 1);
            Assert.True(Painted(Paint(control), control, 2, 18, Color.Red));
            control.removeIndicator(2, 3);
            Assert.False(Painted(Paint(control), control, 3, 18, Color.Lime));
            Assert.Equal(1, document.Lines[3].Indicators.Count);
            control.clearIndicatorType(1);
            Assert.Equal(-1, document.FindNextLineIndicator(0, "Breakpoint"));
            Assert.Equal(1, document.FindNextLineIndicator(0, "Bookmark"));

            // x = 5 falls in the indicator margin, so a right click there goes to the indicator
            // menu callback with the clicked display line.
            Mouse(control, "OnMouseDown", MouseButtons.Right, 5, 2);
            Assert.Contains("indicator menu 2", callback.Calls);
            control.clearIndicators();
            Assert.False(Painted(Paint(control), control, 1, 18, Color.Blue));
            Editor.Close(control);
        }

        [Fact]
        public void ProfilerMargin()
        {
            MarginCallback callback = new MarginCallback();
            callback.Profile[1] = "12|3.5";
            SynEditControl control = Editor.Create("a;\nb;\nc;\n", callback);
            control.ProfilerMarginVisible = true;
            int width;
            // The width comes back through the out parameter, and the margin only takes it when
            // the test assigns ProfilerMarginWidth.
            control.setProfilerMarginFormat("9999|9.9", out width);
            Assert.True(width > 10);
            control.ProfilerMarginWidth = width;

            Bitmap painted = Paint(control);
            Assert.Equal(new[] { "data 0", "data 1", "data 2", "data 3" }, callback.Calls.Where(call => call.StartsWith("data")));
            // The first column is blue, the second red; a line without data only has the column lines.
            Assert.True(Painted(painted, control, 1, width, Color.Blue));
            Assert.True(Painted(painted, control, 1, width, Color.Red));
            Assert.False(Painted(painted, control, 2, width, Color.Blue));

            // Pending paints are flushed before Calls is cleared, so the check below only sees
            // requests caused by the invalidation, which the second DoEvents lets run.
            Application.DoEvents();
            callback.Calls.Clear();
            control.InvalidateProfilerMargin();
            Application.DoEvents();
            Assert.Contains("data 1", callback.Calls);

            Editor.Hover(control, 5, 2 * Editor.Inner(control).MinimumDisplayLineHeight + 3);
            Assert.Contains("tooltip 2", callback.Calls);
            Mouse(control, "OnMouseDown", MouseButtons.Right, 5, 1);
            Assert.Contains("profiler menu 1", callback.Calls);
            // Right of the indicator margin, the profiler margin still gives its own menu; the text gives the other.
            control.IndicatorMarginVisible = true;
            // With the indicator margin now shown, the test takes it to be 18 pixels wide, so this
            // x lands 2 pixels inside the profiler margin's right edge.
            Mouse(control, "OnMouseDown", MouseButtons.Right, 18 + width - 2, 2);
            Assert.Contains("profiler menu 2", callback.Calls);
            // 40 pixels past the margin is in the text, which raises the base Callback's general
            // context menu record.
            Mouse(control, "OnMouseDown", MouseButtons.Right, 18 + width + 40, 2);
            Assert.Contains(callback.Calls, call => call.StartsWith("showContextMenu"));
            Editor.Close(control);
        }

        /// <summary>
        /// Ten text lines: a two-line comment, a for loop holding an if, and a braced block,
        /// followed by the empty line after the final newline.
        /// </summary>
        const string Blocks =
            "/* note\n   more */\n" +
            "for (i) do\n" +
            "\tif x > 1 then\n\t\tx := 1;\n\tendif;\n" +
            "endfor;\n" +
            "{ ! checks\n\tdisplay x;\n}\n";

        [Fact]
        public void Outlining()
        {
            SynEditControl control = Editor.Create(Blocks);
            OutliningNode root = Editor.Inner(control).Document.Outlining.RootNode;
            // Outlining nodes exist only while the selection margin is shown.
            Assert.Equal(0, root.Count);
            control.SelectionMargin = true;
            root = Editor.Inner(control).Document.Outlining.RootNode;
            Assert.Equal(3, root.Count);
            Assert.Equal(1, root[1].Count);
            // Eleven display lines: the ten text lines plus the empty last one.
            Assert.Equal(11, control.DisplayLineCount);

            // The node whose line the caret is on.
            control.SelectRange(3, 2, 3, 2, false);
            Assert.Same(root[1][0], control.findNodeAtCaret());
            control.CollapseOutlining(false);
            Assert.False(root[1][0].Expanded);
            // Collapsing the if hides its body line and its endif line, so 11 drops to 9.
            Assert.Equal(9, control.DisplayLineCount);
            // Outside any node, all of them.
            control.MoveCaretToEnd();
            control.CollapseOutlining(true);
            // Each of the three top-level nodes shows as one line, plus the empty last line: 4.
            Assert.Equal(4, control.DisplayLineCount);
            // Collapsed nodes stay collapsed through an edit before them; Down skips what they hide.
            control.ReplaceLocation(0, 0, 0, 0, "x;\n");
            root = Editor.Inner(control).Document.Outlining.RootNode;
            Assert.False(root[0].Expanded);
            // The inserted line adds one display line, 4 to 5, and the nodes stay collapsed.
            Assert.Equal(5, control.DisplayLineCount);
            control.SelectRange(1, 0, 1, 0, false);
            Editor.Press(control, Keys.Down);
            int line, column;
            control.getSelectionEndPosition(out line, out column);
            Assert.Equal(3, line);

            // A click on the selection margin's box opens the node of its line.
            Mouse(control, "OnMouseDown", MouseButtons.Left, 8, 2);
            Assert.True(root[1].Expanded);
            Assert.False(root[1][0].Expanded);
            // Finding or selecting text inside a collapsed node opens it.
            control.MoveCaretToBegin();
            // The search runs from the start, and its match lies inside the still-collapsed if.
            Assert.True(control.FindAndSelect("x := 1", 0x1));
            Assert.True(root[1][0].Expanded);
            // Selects the seven characters of "display" inside the collapsed braced block.
            control.SelectRangeByOffsets(control.Contents.IndexOf("display"), control.Contents.IndexOf("display") + 7, true);
            Assert.True(root[2].Expanded);
            control.MoveCaretToEnd();
            control.ExpandOutlining(true);
            // Twelve lines, one more than at the start, because of the inserted "x;" line.
            Assert.Equal(12, control.DisplayLineCount);

            // With auto-collapse on, a new text comes with its { } blocks collapsed.
            SynEditControlManagerImpl.Singleton().Settings.AutoCollapseBlocks = true;
            control.Contents = Blocks;
            // Turned off straight after the load, so the setting does not carry into later steps
            // and tests.
            SynEditControlManagerImpl.Singleton().Settings.AutoCollapseBlocks = false;
            root = Editor.Inner(control).Document.Outlining.RootNode;
            // Only the braced block is collapsed; the comment and the for keep showing.
            Assert.Equal(new[] { true, true, false }, new[] { root[0].Expanded, root[1].Expanded, root[2].Expanded });
            control.SelectionMargin = false;
            // Turning the margin off drops every node.
            Assert.Equal(0, Editor.Inner(control).Document.Outlining.RootNode.Count);
            Editor.Close(control);
        }

        [Fact]
        public void CollapsedTexts()
        {
            SynEditControl control = Editor.Create("");
            control.SelectionMargin = true;
            control.Contents = Blocks +
                "while i < 3 do\n i := i + 1;\nendwhile;\n" +
                "repeat\n break;\nendrepeat;\n" +
                "switch i do\n 1: x;\nendswitch;\n" +
                "{\n x;\n}\n" +
                "if " + new string('a', 80) + " then\n x;\nendif;\n";
            OutliningNode root = Editor.Inner(control).Document.Outlining.RootNode;
            string[] texts = Enumerable.Range(0, root.Count).Select(i => root[i].CollapsedText).ToArray();
            // Headers run up to the keyword that opens the body; the comment shows its delimiters;
            // the "{ !" block shows the text after "!"; repeat and switch end in "..."; a bare
            // brace block reads "block..."; and the long if header is cut to "if " plus 70
            // characters, then "...".
            Assert.Equal(new[] { "/*...*/", "for (i) ", " checks", "while i < 3 ", "repeat...", "switch...", "block...",
                "if " + new string('a', 70) + "..." }, texts);
            Assert.Equal("if x > 1 ", root[1][0].CollapsedText);
            // A block without its "do" that ends the text.
            control.Contents = "while x < 3 endwhile";
            // With no "do", only "while " is kept from a block that runs to the end of the text.
            Assert.Equal("while ", Editor.Inner(control).Document.Outlining.RootNode[0].CollapsedText);
            Editor.Close(control);
        }

        static string SettingsFolder
        {
            get { return Path.Combine(Editor.Folder, "settings"); }
        }

        [Fact]
        public void Settings()
        {
            SynEditControlManagerImpl manager = SynEditControlManagerImpl.Singleton();
            // Removes files left by an earlier run, so the stored file checked later must come
            // from this test.
            if (Directory.Exists(SettingsFolder))
                Directory.Delete(SettingsFolder, true);
            SynEditControl control = Editor.Create("display Total;\n");
            int fontHeight = Editor.Manager.fontHeight;
            LanguageHighlightingCategoryCollection defaults = manager.LanguageHCC;
            LanguageHighlightingCategory category = defaults[0].Clone();
            while (category.Count > 0)
                category.Remove(category[0]);
            // Emptying the cloned category of its entries does not change its preview text.
            Assert.Equal("Syntax Style", category.previewText);

            // The dialog: a bigger font, a tab width, the unknown identifiers bold; OK applies and stores.
            EventHandler idle = null;
            // ConfigureSettings shows the dialog modally and returns only when the dialog closes,
            // so the dialog is driven from an Idle handler; the handler unhooks itself on the
            // first call that finds the form, so it acts only once.
            idle = (sender, e) =>
            {
                SynEditSettingsForm form = Application.OpenForms.OfType<SynEditSettingsForm>().FirstOrDefault();
                // Idle can fire before the form is open, so the handler waits for a later call.
                if (form == null)
                    return;
                Application.Idle -= idle;
                Find<NumericUpDown>(form).Value = 14;
                ((MiscSettings)Find<PropertyGrid>(form).SelectedObject).TabWidth = 3;
                TreeView styles = Find<TreeView>(form);
                // Style nodes sit one level below the top nodes; this picks the one labelled
                // Unknown Identifier.
                styles.SelectedNode = styles.Nodes.Cast<TreeNode>().SelectMany(node => node.Nodes.Cast<TreeNode>()).First(node => node.Text == "Unknown Identifier");
                Find<CheckBox>(form, "Bold").Checked = true;
                ((Button)form.AcceptButton).PerformClick();
            };
            Application.Idle += idle;
            Editor.Manager.ConfigureSettings();
            // OK has applied the new font size, tab width and bold style to the open control.
            Assert.True(Editor.Manager.fontHeight > fontHeight);
            Assert.Equal(3, control.SpacesInTab);
            Assert.True(Editor.Inner(control).Document.Language.HighlightingStyles["BRAVOZA_IDTYPE_UNKNOWN"].Bold);
            Assert.True(Editor.Inner(control).Font.Size > 13);
            // OK also stored the settings in a file named with the version in the settings folder.
            Assert.True(File.Exists(Path.Combine(SettingsFolder, "SyntaxEditor-1.0.0.0.cfg")));

            // Back to the defaults, then the stored settings again.
            manager.LanguageHCC = defaults;
            manager.Settings = new MiscSettings();
            // Assigning the defaults takes effect at once, so the font height and the bold style
            // revert before the load.
            Assert.Equal(fontHeight, Editor.Manager.fontHeight);
            Assert.False(Editor.Inner(control).Document.Language.HighlightingStyles["BRAVOZA_IDTYPE_UNKNOWN"].Bold);
            Assert.True(Editor.Manager.LoadSettings());
            Assert.True(Editor.Manager.fontHeight > fontHeight);
            Assert.Equal(3, control.SpacesInTab);
            Assert.True(Editor.Inner(control).Document.Language.HighlightingStyles["BRAVOZA_IDTYPE_UNKNOWN"].Bold);

            manager.LanguageHCC = defaults;
            manager.Settings = new MiscSettings();
            // Stores the defaults, so the file no longer carries the changed font and bold style.
            Assert.True(Editor.Manager.StoreSettings());

            // A file holding a type the settings don't use is not read.
            string file = Path.Combine(SettingsFolder, "SyntaxEditor-1.0.0.0.cfg");
            // Replaces the settings file with a stream holding a Foreign object.
            using (FileStream stream = File.Create(file))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new Foreign());
            Assert.False(Editor.Manager.LoadSettings());
            // Built stays false, so the load refused the stream before constructing Foreign;
            // deserializing it would have run the OnDeserialized callback.
            Assert.False(Foreign.Built);
            // Leaves a readable settings file behind for later runs.
            Assert.True(Editor.Manager.StoreSettings());
            Editor.Close(control);
        }

        /// <summary>A type the settings don't hold: records that a load built one.</summary>
        [Serializable]
        public class Foreign
        {
            /// <summary>
            /// Set only by the OnDeserialized callback, which runs when a formatter builds an
            /// instance from a stream.
            /// </summary>
            public static bool Built;

            [System.Runtime.Serialization.OnDeserialized]
            void Deserialized(System.Runtime.Serialization.StreamingContext context) { Built = true; }
        }

        /// <summary>
        /// Depth-first search for the first control of type T whose Text matches text when text is
        /// given; a T child with other text is passed over without searching inside it.
        /// </summary>
        static T Find<T>(Control parent, string text = null) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child, text);
                if (found != null && (text == null || found.Text == text))
                    return found;
            }
            return null;
        }

        [Fact]
        public void NewestSettingsFileByVersion()
        {
            string root = Path.Combine(Editor.Folder, "versions");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            SynEditControlManagerImpl manager = new SynEditControlManagerImpl();
            // Indexed by the folder kind passed to SetFolder, 2 to 4, so slots 0 and 1 are never
            // used.
            string[] folders = { null, null, Path.Combine(root, "all"), Path.Combine(root, "user"), Path.Combine(root, "old") };
            for (int type = 2; type <= 4; type++)
            {
                Directory.CreateDirectory(folders[type]);
                manager.SetFolder(folders[type], type);
            }
            Func<int, string, string> write = (type, name) =>
            {
                string path = Path.Combine(folders[type], name);
                File.WriteAllText(path, "");
                return path;
            };
            string found;

            // Nothing yet; then the unversioned file, in the old folder before the all-users one.
            Assert.False(manager.FindConfigFile(out found));
            // The same name goes into the old folder and the all-users folder, and the old
            // folder's copy is expected.
            string plain = write(4, "SyntaxEditor.cfg");
            write(2, "SyntaxEditor.cfg");
            Assert.True(manager.FindConfigFile(out found));
            Assert.Equal(plain, found.Replace('\\', '/'));

            // The newest version not above this assembly's, the current user's before the old folder's.
            string old = write(4, "SyntaxEditor-0.5.0.0.cfg");
            Assert.True(manager.FindConfigFile(out found));
            // A versioned file is preferred over the unversioned ones.
            Assert.Equal(old, found);
            write(3, "SyntaxEditor-0.8.0.0.cfg");
            string user = write(3, "SyntaxEditor-0.9.0.0.cfg");
            write(3, "SyntaxEditor-1.2.0.0.cfg");
            Assert.True(manager.FindConfigFile(out found));
            Assert.Equal(user, found);

            // All users' file wins only when it is newer; on a tie the current user's does.
            string all = write(2, "SyntaxEditor-1.0.0.0.cfg");
            Assert.True(manager.FindConfigFile(out found));
            Assert.Equal(all, found);
            user = write(3, "SyntaxEditor-1.0.0.0.cfg");
            Assert.True(manager.FindConfigFile(out found));
            Assert.Equal(user, found);
        }
    }
}
