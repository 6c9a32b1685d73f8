/*
 * Exercises SynEditControl's host-facing calls directly, checking results through Contents, the
 * selection, the caret offset, files on disk and the inner editor. Covered are file loading,
 * inserting and saving with their encodings and result codes, text edits with undo and the
 * clipboard, and conversion between lines, columns and offsets. Find, comment toggling and editor
 * options are covered too. Each test creates its own control with Editor.Create and closes it at
 * the end. Files go under Editor.Folder in the temporary directory, which TempFile creates before
 * writing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ProgrammingSupport;
using Xunit;

namespace Tests.ProgrammingSupport
{
    [Collection("Editor")]
    public class JobTests
    {
        static string TempFile(string name, byte[] bytes)
        {
            Directory.CreateDirectory(Editor.Folder);
            string path = Path.Combine(Editor.Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void StartShowsTheFile()
        {
            Callback callback = new Callback();
            SynEditControl control = Editor.Create("", callback);
            bool isASCII;
            // A successful load returns 0 and reports whether the file was plain ASCII.
            Assert.Equal(0, control.LoadFile(TempFile("start.mod", Encoding.ASCII.GetBytes("display Demand;\nx := 1;\n")), out isASCII));
            Assert.True(isASCII);
            Assert.Equal("display Demand;\nx := 1;\n", control.Contents);
            // The trailing '\n' leaves an empty third line.
            Assert.Equal(3, control.LineCount);
            Assert.Contains("fontChanged " + Editor.Manager.fontHeight, callback.Calls);
            // The text is 16 characters on the first line plus 8 on the second, so the host is
            // told 3 lines and 24 characters.
            Assert.Contains("NotifyIsChanged 3 24", callback.Calls);
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Demand"));
            // The two images come from the 32 by 16 icon bitmap set at startup.
            Assert.Equal(2, SynEditControlManagerImpl.Singleton().IdentifierTypesImgList.Images.Count);
            Editor.Close(control);
        }

        [Fact]
        public void ColouringFollowsTheHostTables()
        {
            SynEditControl control = Editor.Create("display Demand, Total;\n");
            Assert.Equal("BRAVOZA_IDTYPE_KEYWORD", Editor.Style(control, "display"));
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Demand"));
            Assert.Equal("BRAVOZA_IDTYPE_UNKNOWN", Editor.Style(control, "Total"));

            // Total is given style 13, the same as Secret; ReparseAll recolours editors that are
            // already open.
            Editor.Tables.Members[1].Add(Tuple.Create("Total", 13, 0, 0UL));
            Editor.Manager.ReparseAll();
            Assert.Equal("BRAVOZA_IDTYPE_VARIABLE", Editor.Style(control, "Total"));
            Editor.Close(control);
        }

        [Fact]
        public void TextCalls()
        {
            SynEditControl control = Editor.Create("first line\nsecond\n");
            Assert.Equal(3, control.LineCount);
            Assert.Equal(10, control.get_LineLength(0));
            control.SelectRange(0, 0, 0, 5, false);
            Assert.Equal("first", control.SelectedText);
            control.ReplaceSelection("1st");
            control.ReplaceLocation(1, 0, 1, 6, "2nd");
            control.ReplaceLine(2, "third");
            string line;
            Assert.True(control.getLineContent(1, out line));
            Assert.Equal("2nd", line);
            // A line past the end returns false.
            Assert.False(control.getLineContent(5, out line));
            Assert.Equal("1st line\n2nd\nthird", control.Contents);
            Assert.Equal(18, control.CharacterCount);

            // Undo takes back only the last action, the ReplaceLine; after ClearUndoStack, Undo
            // changes nothing.
            control.UndoLastAction();
            Assert.Equal("1st line\n2nd\n", control.Contents);
            control.ClearUndoStack();
            control.UndoLastAction();
            Assert.Equal("1st line\n2nd\n", control.Contents);

            control.SelectRange(0, 0, 0, 3, false);
            control.CutToClipboard();
            Assert.Equal(" line\n2nd\n", control.Contents);
            control.MoveCaretToEnd();
            control.PasteFromClipboard();
            control.SelectRange(1, 0, 1, 3, false);
            control.CopyToClipboard();
            control.MoveCaretToBegin();
            control.PasteFromClipboard();
            Assert.Equal("2nd line\n2nd\n1st", control.Contents);

            control.Empty();
            // Undo after Empty does not bring the text back.
            control.UndoLastAction();
            Assert.Equal("", control.Contents);
            Editor.Close(control);
        }

        [Fact]
        public void SelectionAndPositions()
        {
            SynEditControl control = Editor.Create("\tab := 1;\nsecond line\n");
            control.SpacesInTab = 4;
            int column, line, offset;
            // With four spaces per tab, display column 4 on "\tab := 1;" is offset 1, just after
            // the tab, and offset 2 is column 5.
            control.getColumnOffset(0, 4, out offset);
            Assert.Equal(1, offset);
            control.getColumnPosition(0, 2, out column);
            Assert.Equal(5, column);

            control.SelectRange(1, 0, 1, 6, false);
            Assert.Equal("second", control.SelectedText);
            int beginLine, beginColumn, beginOffset, endLine, endColumn, endOffset;
            control.SelectRange(0, 4, 0, 6, false);
            control.getCurrentSelection(out beginLine, out beginColumn, out beginOffset, out endLine, out endColumn, out endOffset);
            // Columns 4 to 6 cover offsets 1 to 3, the text "ab".
            Assert.Equal(new[] { 0, 4, 1, 0, 6, 3 }, new[] { beginLine, beginColumn, beginOffset, endLine, endColumn, endOffset });
            control.getSelectionEndPosition(out line, out column);
            Assert.Equal(6, column);

            control.SelectRangeByOffsets(10, 16, true);
            Assert.Equal("second", control.SelectedText);
            Assert.Equal(16, control.CaretOffset);
            control.SelectLine(1);
            Assert.Equal("second line", control.SelectedText);
            control.SelectAll();
            Assert.Equal(control.Contents, control.SelectedText);
            control.MoveCaretToEnd();
            Assert.Equal(control.CharacterCount, control.CaretOffset);
            control.MoveCaretToBegin();
            Assert.Equal(0, control.CaretOffset);

            // The caret's rectangle points back at the caret's place.
            control.SelectRange(1, 3, 1, 3, false);
            int left, top, right, bottom;
            control.getCaretDisplayRectangle(out left, out top, out right, out bottom, false);
            control.PostionFromLocation(left + 1, top + 1, out line, out column);
            Assert.Equal(new[] { 1, 3 }, new[] { line, column });
            int screenLeft, screenTop;
            control.getCaretDisplayRectangle(out screenLeft, out screenTop, out right, out bottom, true);
            Assert.Equal(Editor.Inner(control).PointToScreen(new System.Drawing.Point(left, top)), new System.Drawing.Point(screenLeft, screenTop));
            Editor.Close(control);
        }

        [Fact]
        public void FindAndSelect()
        {
            SynEditControl control = Editor.Create("Alpha beta alphabet\nbeta ALPHA\n");
            // The first call selects "Alpha" at 0 (caret 5), and the next selects the "alpha" of
            // "alphabet" at 11 (caret 16).
            Assert.True(control.FindAndSelect("alpha", 0x11));
            Assert.Equal(0, control.CaretOffset - 5);
            Assert.False(Editor.Inner(control).SelectedView.FindReplace.IncrementalSearch.Active);
            Assert.True(control.FindAndSelect("alpha", 0x11));
            Assert.Equal("alpha", control.SelectedText);
            Assert.Equal(16, control.CaretOffset);
            Assert.True(control.FindAndSelect("alpha", 0x31));
            Assert.Equal("ALPHA", control.SelectedText);
            // Past the last match the search would go round: not found, the selection stays.
            Assert.False(control.FindAndSelect("alpha", 0x31));
            Assert.Equal("ALPHA", control.SelectedText);

            control.MoveCaretToBegin();
            // From the start, flag 0x1 with "ALPHA" passes the two earlier spellings and lands on
            // the word at 25, caret 30.
            Assert.True(control.FindAndSelect("ALPHA", 0x1));
            Assert.Equal(30, control.CaretOffset);

            control.MoveCaretToEnd();
            Assert.True(control.FindAndSelect("beta", 0x2));
            Assert.Equal(20, control.CaretOffset - 4);

            control.SelectLine(0);
            Assert.True(control.FindAndSelect("BETA", 0x51));
            Assert.Equal(6, control.CaretOffset - 4);
            Assert.False(control.FindAndSelect("gamma", 0x1));
            Editor.Close(control);
        }

        [Fact]
        public void Files()
        {
            SynEditControl control = Editor.Create("");
            Directory.CreateDirectory(Editor.Folder);
            string missing = Path.Combine(Editor.Folder, "missing.mod"), message;
            bool isASCII;
            // A file that doesn't exist gives 3 from all four load and insert calls.
            Assert.Equal(3, control.LoadFile(missing, out isASCII));
            Assert.Equal(3, control.LoadEncodedFile(missing, 1252, out message));
            Assert.Equal(3, control.InsertFile(missing));
            Assert.Equal(3, control.InsertEncodedFile(missing, 0));

            // The UTF-16 preamble is 2 bytes and the 8 characters take 16, so the array grows to
            // 18 and the text is written after the preamble.
            byte[] unicode = Encoding.Unicode.GetPreamble();
            Array.Resize(ref unicode, 2 + Encoding.Unicode.GetByteCount("x := 1;\n"));
            Encoding.Unicode.GetBytes("x := 1;\n", 0, 8, unicode, 2);
            Assert.Equal(0, control.LoadFile(TempFile("unicode.mod", unicode), out isASCII));
            Assert.False(isASCII);
            Assert.Equal("x := 1;\n", control.Contents);

            string latin = TempFile("latin.mod", new byte[] { (byte)'c', 0xE9, (byte)'\n' });
            // In code page 1252 the byte 0xE9 decodes to é.
            Assert.Equal(0, control.LoadEncodedFile(latin, 1252, out message));
            Assert.Equal("c\u00e9\n", control.Contents);
            control.MoveCaretToBegin();
            // Each insert goes at the caret and leaves the caret after it: "cé\n" goes in at 0,
            // then "y;" at 3, giving "cé\ny;cé\n".
            Assert.Equal(0, control.InsertEncodedFile(latin, 1252));
            Assert.Equal(0, control.InsertFile(TempFile("ascii.mod", Encoding.ASCII.GetBytes("y;"))));
            Assert.Equal("c\u00e9\ny;c\u00e9\n", control.Contents);

            string saved = Path.Combine(Editor.Folder, "saved.mod");
            Assert.Equal(0, control.SaveFile(saved, true));
            // true writes one byte per character with no preamble, so the file starts 'c', 0xE9;
            // false writes the UTF-16 preamble.
            Assert.Equal(new byte[] { (byte)'c', 0xE9 }, SubArray(File.ReadAllBytes(saved), 2));
            Assert.Equal(0, control.SaveFile(saved, false));
            Assert.Equal(Encoding.Unicode.GetPreamble(), SubArray(File.ReadAllBytes(saved), 2));
            Assert.Equal(0, control.SaveEncodedFile(saved, 65001, out message));
            // Code page 65001 is UTF-8; each '\n' is written as Environment.NewLine.
            Assert.Equal("c\u00e9\ny;c\u00e9\n".Replace("\n", Environment.NewLine), File.ReadAllText(saved));
            // A text US-ASCII can't hold is not saved, and the file keeps what it had.
            Assert.Equal(6, control.SaveEncodedFile(saved, 20127, out message));
            Assert.Equal("c\u00e9\ny;c\u00e9\n".Replace("\n", Environment.NewLine), File.ReadAllText(saved));
            // A folder path under a file that doesn't exist gives 4.
            Assert.Equal(4, control.SaveEncodedFile(Path.Combine(missing, "x.mod"), 0, out message));
            Editor.Close(control);
        }

        static byte[] SubArray(byte[] bytes, int length)
        {
            // Resizing a local reference to the array gives the first length bytes; the caller's
            // array is not resized.
            Array.Resize(ref bytes, length);
            return bytes;
        }

        [Fact]
        public void CommentAndUncommentSelection()
        {
            SynEditControl control = Editor.Create("a := 1;\n  b := 2;\nc := 3;\n");
            control.SelectRange(0, 2, 1, 4, false);
            control.CommentSelection();
            Assert.Equal("!a := 1;\n!  b := 2;\nc := 3;\n", control.Contents);
            // The commented line is one token painted in the comment style.
            Assert.Equal("CommentStyle", Editor.Style(control, "a := 1;"));
            control.UncommentSelection();
            Assert.Equal("a := 1;\n  b := 2;\nc := 3;\n", control.Contents);
            // Nothing left to uncomment: no change to undo, so Undo takes back the uncomment.
            control.UncommentSelection();
            control.UndoLastAction();
            Assert.Equal("!a := 1;\n!  b := 2;\nc := 3;\n", control.Contents);
            Editor.Close(control);
        }

        [Fact]
        public void Options()
        {
            Callback callback = new Callback();
            SynEditControl control = Editor.Create("ab\n", callback);
            SyntaxEditor inner = Editor.Inner(control);
            control.LineNumberMargin = true;
            Assert.True(inner.LineNumberMarginVisible);
            control.StickySelection = true;
            Assert.False(inner.HideSelection);
            control.HorizontalScrollbar = false;
            Assert.Equal(ScrollBarType.Vertical, inner.ScrollBarType);
            Assert.False(control.HorizontalScrollbar);
            control.VerticalScrollbar = false;
            Assert.False(control.VerticalScrollbar);

            // With the caret at offset 1, typing x and Return gives "ax\nb\n".
            control.SelectRangeByOffsets(1, 1, false);
            Editor.Press(control, Keys.X, 'x');
            Editor.Press(control, Keys.Return);
            Assert.Equal("ax\nb\n", control.Contents);
            control.ReadOnly = true;
            // ReadOnly drops the typed y, and IsSingleLine drops the Return.
            Editor.Press(control, Keys.Y, 'y');
            Assert.Equal("ax\nb\n", control.Contents);
            control.ReadOnly = false;
            control.IsSingleLine = true;
            Editor.Press(control, Keys.Return);
            Assert.Equal("ax\nb\n", control.Contents);
            control.IsSingleLine = false;

            control.AcceptTab = true;
            Editor.Press(control, Keys.Tab);
            control.SpacesInTab = 2;
            int column, line;
            control.getSelectionEndPosition(out line, out column);
            Assert.Equal(new[] { 1, 2 }, new[] { line, column });
            control.AcceptTab = false;
            // With AcceptTab off, Tab goes to the host as key 9 and adds nothing, so only the
            // first tab is in the text.
            Editor.Press(control, Keys.Tab);
            Assert.Equal("ax\n\tb\n", control.Contents);
            Assert.Contains("OnKeyDown " + (int)Keys.Tab, callback.Calls);
            // A key the host handles in KeyDown goes no further.
            control.WantSpecial = true;
            callback.HandleKeys = true;
            Editor.Press(control, Keys.Control | Keys.Return);
            // The host gets Return without its modifier, returns true, and the editor adds no line
            // break.
            Assert.Contains("OnKeyDown " + (int)Keys.Return, callback.Calls);
            Assert.Equal("ax\n\tb\n", control.Contents);

            // A line wider than the editor shows the horizontal bar with the option on, not with it off.
            control.Contents = new string('x', 200);
            int displayLines = 0;
            bool horizontal = true;
            control.GetDisplayLineInfo(ref displayLines, ref horizontal);
            Assert.False(horizontal);
            control.HorizontalScrollbar = true;
            control.GetDisplayLineInfo(ref displayLines, ref horizontal);
            Assert.True(horizontal);
            Editor.Close(control);
        }
    }
}
