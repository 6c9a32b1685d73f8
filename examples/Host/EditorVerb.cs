// Verb "editor": does what the host does with the code editor: hands the manager its member tables,
// a settings folder, both language definitions and the token icons, creates an editor, shows it
// with a file and runs a script of editor calls, printing each result and notification.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ProgrammingSupport;

namespace Host
{
    static class EditorVerb
    {
        /// <summary>
        /// args[1] is the file to edit and args[2] an optional script. The manager gets its tables,
        /// folder, languages and icons before any editor is created from it.
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe editor <file> [<script>]");
                return 2;
            }
            // The member tables, the language files, the icons and the snippets are all read from
            // the folder that holds this assembly.
            string here = Path.GetDirectoryName(typeof(EditorVerb).Assembly.Location);
            SynEditControlManager manager = new SynEditControlManager();
            manager.Initialize(new MemberTables(Path.Combine(here, "MemberTables.txt")));
            manager.SetFolder(Path.Combine(Path.GetTempPath(), "EditorExampleSettings"), 3);
            manager.SetBravozaLanguageDefinition(File.ReadAllText(Path.Combine(here, "BravozaLanguage.xml")));
            manager.SetCommentLanguageDefinition(File.ReadAllText(Path.Combine(here, "CommentLanguage.xml")));
            // GetHbitmap makes a GDI bitmap handle from the loaded file, and the using disposes
            // the managed Bitmap once the call returns.
            using (Bitmap icons = new Bitmap(Path.Combine(here, "TokenIcons.bmp")))
                manager.SetTokenIconsBitmap(icons.GetHbitmap(), 16, 16);

            ISynEditControl editor = manager.createSynEditControl();
            // The snippet folder, as a user sets it in the settings.
            MiscSettings settings = SynEditControlManagerImpl.Singleton().Settings;
            settings.SnippetFolder = Path.Combine(here, "Snippets");
            SynEditControlManagerImpl.Singleton().Settings = settings;
            // The callback object is passed before the language is chosen and the file loaded, so
            // notifications raised by those steps have somewhere to go.
            editor.Initialize(new Notifications());
            editor.Language = 1;
            editor.MultiLineFeatures = true;
            bool isASCII;
            Console.WriteLine("LoadFile -> " + editor.LoadFile(args[1], out isASCII) + " isASCII=" + isASCII);

            Form form = new Form();
            form.Text = Path.GetFileName(args[1]);
            form.ClientSize = new Size(640, 400);
            // The editor object is also the Windows Forms control that fills the form; the cast
            // throws if it isn't a Control.
            Control control = (Control)editor;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            if (args.Length > 2)
            {
                string[] script = File.ReadAllLines(args[2]);
                // The script runs once the form is first displayed, so every call reaches an
                // editor that is already on screen.
                form.Shown += (sender, e) =>
                {
                    foreach (string line in script)
                    {
                        // Blank lines are skipped, and so are "Show" lines and lines whose first
                        // character is '#'. An indented '#' line is tried as a call.
                        if (line.Trim().Length > 0 && !line.StartsWith("#") && line.Trim() != "Show")
                            Console.WriteLine(Call(editor, manager, line));
                    }
                    // A line "Show" keeps the window open once the script is done.
                    if (!script.Any(line => line.Trim() == "Show"))
                        form.Close();
                };
            }
            Application.Run(form);
            // The editor is uninitialized before the manager that created it.
            editor.Uninitialize();
            manager.Uninitialize();
            return 0;
        }

        // A line is a method or property of ISynEditControl, else of the manager, and its arguments,
        // strings in quotes; a property without an argument is read, with one it is set. Out
        // arguments are printed.
        static string Call(ISynEditControl editor, SynEditControlManager manager, string line)
        {
            List<string> words = new List<string>();
            // A word is either a quoted string with backslash escapes or a run of non-spaces. For
            // example, InsertText "a\nb" yields InsertText, then a, a newline, b after
            // Regex.Unescape; unquoted words are kept as written.
            foreach (Match match in Regex.Matches(line, "\"((?:[^\"\\\\]|\\\\.)*)\"|\\S+"))
                words.Add(match.Groups[1].Success ? Regex.Unescape(match.Groups[1].Value) : match.Value);
            Type called = typeof(ISynEditControl);
            object target = editor;
            // ISynEditControl is tried first, so a name found on both types always calls the
            // editor. A name found on neither goes to the manager and ends as "no such call".
            if (called.GetProperty(words[0]) == null && called.GetMethod(words[0]) == null)
            {
                called = typeof(SynEditControlManager);
                target = manager;
            }
            try
            {
                PropertyInfo property = called.GetProperty(words[0]);
                if (property != null)
                {
                    // One word reads the property. Otherwise only words[1] is used as the new
                    // value, and any further words are ignored.
                    if (words.Count == 1)
                        return words[0] + " = " + Show(property.GetValue(target, null));
                    // Parse converts only to bool and int; a property of any other non-string type
                    // fails in SetValue, and the catch below reports the message.
                    property.SetValue(target, Parse(words[1], property.PropertyType), null);
                    return words[0] + " := " + words[1];
                }
                MethodInfo method = called.GetMethod(words[0]);
                if (method == null)
                    return words[0] + ": no such call";
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                // word advances only for parameters that aren't out, so out slots stay null for
                // Invoke to fill. A ref parameter is parsed from the next word using its element
                // type. With too few words, the index error is caught and reported.
                for (int i = 0, word = 1; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    if (!parameters[i].IsOut)
                        values[i] = Parse(words[word++], type.IsByRef ? type.GetElementType() : type);
                }
                // Invoke writes the values of out and ref parameters back into values, which the
                // loop below prints.
                object result = method.Invoke(target, values);
                string text = words[0] + (method.ReturnType != typeof(void) ? " -> " + Show(result) : "");
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Out and ref parameters both follow the result, e.g. "LoadFile -> True
                    // isASCII=True".
                    if (parameters[i].ParameterType.IsByRef)
                        text += " " + parameters[i].Name + "=" + Show(values[i]);
                }
                return text;
            }
            catch (Exception e)
            {
                // Invoke wraps the called code's exception in a TargetInvocationException, so the
                // inner message is shown when there is one.
                return words[0] + ": " + (e.InnerException ?? e).Message;
            }
        }

        static object Parse(string word, Type type)
        {
            // bool.Parse accepts "true" or "False" in any case; any other word throws
            // FormatException, which Call reports.
            if (type == typeof(bool))
                return bool.Parse(word);
            if (type == typeof(int))
                return int.Parse(word, CultureInfo.InvariantCulture);
            return word;
        }

        static string Show(object value)
        {
            // A string is quoted with its newlines written as \n, so each result stays on one
            // output line; null prints as an empty string.
            return value is string ? "\"" + ((string)value).Replace("\n", "\\n") + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The host's member tables, read from a text file of the example.</summary>
        class MemberTables : ISyntaxSupport
        {
            class Entry
            {
                public ulong ID, Table;
                public string Name, ToolTip;
                public int Style, Icon, Flag;
            }

            /// <summary>
            /// m_tables maps a table id to its entries in file order, m_roots maps an enum id to
            /// its root table id, and m_members maps each member id to its entry.
            /// </summary>
            Dictionary<ulong, List<Entry>> m_tables = new Dictionary<ulong, List<Entry>>();
            Dictionary<int, ulong> m_roots = new Dictionary<int, ulong>();
            Dictionary<ulong, Entry> m_members = new Dictionary<ulong, Entry>();
            int m_literalCheckStyle;

            /// <summary>
            /// A line "table &lt;id&gt; &lt;enum&gt;" starts a table, and "-" in place of the enum
            /// means the table is no root. Every other line is "name|style|icon|flag|table|tooltip"
            /// and goes into the last table started, so a table line has to come first.
            /// </summary>
            public MemberTables(string path)
            {
                List<Entry> table = null;
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("#") || line.Trim().Length == 0)
                        continue;
                    string[] field = line.Split('|');
                    if (line.StartsWith("table "))
                    {
                        string[] word = line.Split(' ');
                        // A second table line with the same id replaces the earlier table in
                        // m_tables.
                        m_tables[ulong.Parse(word[1])] = table = new List<Entry>();
                        if (word[2] != "-")
                            m_roots[int.Parse(word[2])] = ulong.Parse(word[1]);
                        continue;
                    }
                    // Member ids count from 100 in file order across all tables, so the first
                    // member line gets 100 and the sixth gets 105.
                    Entry entry = new Entry
                    {
                        ID = (ulong)m_members.Count + 100, Name = field[0].Trim(), Style = int.Parse(field[1]), Icon = int.Parse(field[2]),
                        Flag = int.Parse(field[3]), Table = ulong.Parse(field[4]), ToolTip = field[5].Trim()
                    };
                    m_members[entry.ID] = entry;
                    table.Add(entry);
                }
            }

            public void GetMembers(ulong externalTableID, out ulong[] ExtMember, out string[] Name, out int[] HighlightStyle,
                out int[] Icon, out int[] Flag, out ulong[] ExtMemberTable)
            {
                List<Entry> table;
                // An unknown table id gives six empty arrays rather than an error.
                if (!m_tables.TryGetValue(externalTableID, out table))
                    table = new List<Entry>();
                // All six arrays are parallel: index i describes the same member in each of them.
                ExtMember = table.ConvertAll(entry => entry.ID).ToArray();
                Name = table.ConvertAll(entry => entry.Name).ToArray();
                HighlightStyle = table.ConvertAll(entry => entry.Style).ToArray();
                Icon = table.ConvertAll(entry => entry.Icon).ToArray();
                Flag = table.ConvertAll(entry => entry.Flag).ToArray();
                ExtMemberTable = table.ConvertAll(entry => entry.Table).ToArray();
            }

            public ulong GetRootMemberTable(int enumID)
            {
                ulong table;
                // An enum id with no root table gives 0.
                return m_roots.TryGetValue(enumID, out table) ? table : 0;
            }

            public bool GetAutoComplete(ulong externalID, ulong contextExternalID, out string bstrAutoComplete)
            {
                bstrAutoComplete = "";
                return false;
            }

            public bool GetToolTip(ulong externalID, out string toolTip)
            {
                Entry entry;
                // entry stays null when TryGetValue fails, so the result says whether the id was
                // known, and an unknown id gets an empty tooltip.
                toolTip = m_members.TryGetValue(externalID, out entry) ? entry.ToolTip : "";
                return entry != null;
            }

            public int GetHighlightStyleLiteralElementOnArgument(ulong externalID, int nArgumentNumber, string bstrLiteralString)
            {
                // Every literal element on every argument gets the same style, 4.
                return 4;
            }

            public int GetLiteralCheckStyle()
            {
                // The value starts at 0 and is returned just as the last SetLiteralCheckStyle call
                // set it.
                return m_literalCheckStyle;
            }

            public void SetLiteralCheckStyle(int nNewStyle)
            {
                m_literalCheckStyle = nNewStyle;
                Console.WriteLine("SetLiteralCheckStyle " + nNewStyle);
            }
        }

        /// <summary>The host's side of one editor: prints what the editor reports.</summary>
        class Notifications : ISynEditControlCallback
        {
            public void NotifyIsChanged(int nLines, int nCharacters) { Console.WriteLine("NotifyIsChanged " + nLines + " " + nCharacters); }
            public void GotFocus() { Console.WriteLine("GotFocus"); }
            public void LostFocus() { Console.WriteLine("LostFocus"); }
            public void showContextMenu(int x, int y) { Console.WriteLine("showContextMenu " + x + " " + y); }
            public void showIndicatorMarginContextMenu(int x, int y, int nLineNr) { Console.WriteLine("showIndicatorMarginContextMenu " + x + " " + y + " " + nLineNr); }
            public void showProfilerMarginContextMenu(int x, int y, int nLineNr) { Console.WriteLine("showProfilerMarginContextMenu " + x + " " + y + " " + nLineNr); }
            public void fontChanged(int nNewFontHeight) { Console.WriteLine("fontChanged " + nNewFontHeight); }

            public bool getTooltipText(string srcTextHover, int selStartOffset, int selEndOffset, out string destTooltipText)
            {
                Console.WriteLine("getTooltipText \"" + srcTextHover + "\" " + selStartOffset + " " + selEndOffset);
                destTooltipText = "";
                // Returning false with an empty text means this host offers no hover tooltip of
                // its own.
                return false;
            }

            // A made-up profile: hits and seconds of each line.
            public bool getProfilerMarginTooltipText(int nLineNr, out string userMarginTooltipText)
            {
                Console.WriteLine("getProfilerMarginTooltipText " + nLineNr);
                userMarginTooltipText = "line " + (nLineNr + 1) + ": " + (nLineNr * 7 % 23) + " hits";
                return true;
            }

            public bool getProfilerMarginData(int nLineNr, out string userMarginTooltipText)
            {
                userMarginTooltipText = (nLineNr * 7 % 23) + "|" + (nLineNr % 5) + ".0";
                return true;
            }

            public bool OnKeyDown(bool bAlt, bool bCtrl, bool bShift, int nKeyPressed)
            {
                Console.WriteLine("OnKeyDown alt=" + bAlt + " ctrl=" + bCtrl + " shift=" + bShift + " key=" + nKeyPressed);
                // Each key is printed, and false is returned for every key.
                return false;
            }

            // The edited text belongs to the procedure Recompute: its arguments, then the user's root table.
            public bool GetAccessorTree(out ulong externalMemberID, out ulong[] memberTableAccessorTree)
            {
                // 105 is the id the member tables give to the sixth member line of the file.
                externalMemberID = 105;
                memberTableAccessorTree = new ulong[] { 4, 1 };
                return true;
            }
        }
    }
}
