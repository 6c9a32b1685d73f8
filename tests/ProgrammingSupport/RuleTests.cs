/*
 * Checks how the editor styles identifiers by the statement they appear in, how the token search
 * helpers move a token stream, and how member tables answer name lookups. Each test reads the
 * names and kinds from the fixture tables the Editor helper provides, so the expected styles
 * depend on those tables.
 */
using ActiproSoftware.SyntaxEditor;
using ProgrammingSupport;
using Xunit;

namespace Tests.ProgrammingSupport
{
    [Collection("Editor")]
    public class RuleTests
    {
        [Fact]
        public void StatementsColourTheirIdentifiers()
        {
            // Set before the control is created so the first parse uses it; with this value the
            // quoted 'fast' below gets NumberStyle.
            Editor.Tables.LiteralStyle = 3;
            SynEditControl control = Editor.Create(
                "property Plant.Location;\n" +
                "option solver_time_limit = 60;\n" +
                "Recompute[Scale: 2, Mode: 'fast'];\n" +
                "x := ::Demand + Plant.Size + Secret + 3 #t;\n" +
                "y := Unkn");
            // A dotted name is styled per part: a set before the dot and a property after it.
            Assert.Equal("BRAVOZA_IDTYPE_SET", Editor.Style(control, "Plant"));
            Assert.Equal("BRAVOZA_IDTYPE_PROPERTY", Editor.Style(control, "Location"));
            Assert.Equal("BRAVOZA_IDTYPE_OPTION", Editor.Style(control, "solver_time_limit"));
            Assert.Equal("BRAVOZA_IDTYPE_PROCEDURE", Editor.Style(control, "Recompute"));
            Assert.Equal("BRAVOZA_IDTYPE_ARGUMENT", Editor.Style(control, "Scale"));
            Assert.Equal("BRAVOZA_IDTYPE_ARGUMENT", Editor.Style(control, "Mode"));
            Assert.Equal("NumberStyle", Editor.Style(control, "fast"));
            // The leading :: does not stop Demand from being found.
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Demand"));
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", Editor.Style(control, "Size"));
            // Secret is styled even though, as MemberTableLookups shows, the user table finds it
            // only when private names are searched.
            Assert.Equal("BRAVOZA_IDTYPE_VARIABLE", Editor.Style(control, "Secret"));
            // The name after # is looked up as a unit.
            Assert.Equal("BRAVOZA_IDTYPE_UNIT", Editor.Style(control, "t"));
            Assert.Equal("BRAVOZA_IDTYPE_UNKNOWN", Editor.Style(control, "Unkn"));

            // A name being typed at the caret is not yet unknown.
            control.MoveCaretToEnd();
            control.ReparseText();
            Assert.Equal("BRAVOZA_IDTYPE_FOLLOWING", Editor.Style(control, "Unkn"));
            // The caret inside the label leaves it to the lexer.
            control.SelectRange(2, 28, 2, 28, false);
            control.ReparseText();
            Assert.Equal("LabelStyle", Editor.Style(control, "fast"));
            Editor.Close(control);
        }

        [Fact]
        public void TokenStreamSearcherFindsTokenIds()
        {
            SynEditControl control = Editor.Create("a; b := 1; c");
            Document document = Editor.Inner(control).Document;
            TokenStream stream = document.GetTokenStream(0);
            // The search stops on the matching token: the first ";" is token 1.
            Assert.True(TokenStreamSearcher.FindForward(stream, BravozaTokenIds.SemiColonToken));
            Assert.Equal(1, stream.Position);
            // Started on a ";", it moves on to the next one, at offset 9 before " c".
            Assert.True(TokenStreamSearcher.FindForward(stream, BravozaTokenIds.SemiColonToken));
            Assert.Equal("; c", document.Text.Substring(stream.Peek().StartOffset));
            // Running off the end tests the empty end token.
            Assert.False(TokenStreamSearcher.FindForward(stream, BravozaTokenIds.SemiColonToken));
            Assert.True(stream.IsPastEnd);
            // Once past the end, it keeps returning false.
            Assert.False(TokenStreamSearcher.FindForward(stream, BravozaTokenIds.SemiColonToken));

            // Searching backward from past the end finds the last ";", at offset 9.
            Assert.True(TokenStreamSearcher.FindBackward(stream, BravozaTokenIds.SemiColonToken));
            Assert.Equal(9, stream.Peek().StartOffset);
            // A token that is absent leaves the stream rewound to position 0.
            Assert.False(TokenStreamSearcher.FindBackward(stream, BravozaTokenIds.CommaToken));
            Assert.Equal(0, stream.Position);
            // At position 0 the only earlier tokens are gone, so the ";" at position 1 is not
            // found.
            Assert.False(TokenStreamSearcher.FindBackward(stream, BravozaTokenIds.SemiColonToken));

            // The reference before a tuple that opens the text is empty.
            control.Contents = "a.b[c] := 1";
            string reference = "";
            // Offset 6 is just after "]"; the finder steps back over the [c] tuple and collects
            // the dotted name before it.
            new PreviousReferenceFinder().PrevReference(document.GetTokenStream(6), ref reference);
            Assert.Equal("a.b", reference);
            control.Contents = "[c] := 1";
            reference = "";
            // Nothing stands before "[c]", so the reference stays empty.
            new PreviousReferenceFinder().PrevReference(document.GetTokenStream(3), ref reference);
            Assert.Equal("", reference);
            Editor.Close(control);
        }

        [Fact]
        public void MemberTableLookups()
        {
            Assert.True(Editor.Manager.fontHeight > 0);
            MemberTable user = SynEditControlManagerImpl.Singleton().GetUserTable();
            Member member = null;
            // Capital DEMAND still finds the parameter.
            Assert.True(user.lookupToken("DEMAND", false, ref member));
            Assert.Equal("BRAVOZA_IDTYPE_PARAMETER", member.m_HighlightStyle.Key);
            // The second argument allows private names; Secret is found only with it true.
            Assert.False(user.lookupToken("Secret", false, ref member));
            Assert.True(user.lookupToken("Secret", true, ref member));

            // A hidden member is found but not listed.
            Assert.True(user.lookupToken("Hidden", false, ref member));
            Assert.Null(member.m_MemberListItem);
            SynEditControl control = Editor.Create("");
            IntelliPromptMemberList list = Editor.Inner(control).IntelliPrompt.MemberList;
            list.Clear();
            user.appendAutoCompleteList(CompletionScope.Public, list);
            // Two of the fixture's members are not listed, Hidden among them.
            Assert.Equal(Editor.Tables.Members[1].Count - 2, list.Count);
            Editor.Close(control);

            // Arguments count in host order and are seen only where private names are.
            Assert.True(user.lookupToken("Recompute", false, ref member));
            // The procedure's member table resolves Mode, its second argument, as number 1.
            Assert.True(member.m_MemberTable.lookupArgument("Mode", ref member));
            Assert.Equal(1, member.m_ArgNo);
            MemberTable arguments = SynEditControlManagerImpl.Singleton().GetMemberTable(4UL);
            Assert.False(arguments.lookupToken("Scale", false, ref member));
            // Fetched directly, the argument table treats arguments as private names, and Scale
            // comes back as argument 0.
            Assert.True(arguments.lookupToken("Scale", true, ref member));
            Assert.Equal(0, member.m_ArgNo);

            MemberTable plant = SynEditControlManagerImpl.Singleton().GetMemberTable(5UL);
            Assert.True(plant.lookupProperty("Location", ref member));
            // A property is found only through lookupProperty, not as a token even with private
            // names; the unit lookup below behaves the same way.
            Assert.False(plant.lookupToken("Location", true, ref member));
            MemberTable system = SynEditControlManagerImpl.Singleton().GetSystemTable();
            Assert.True(system.lookupUnit("t", ref member));
            Assert.False(system.lookupToken("t", true, ref member));

            // Several tables: the first that knows a name answers.
            MultiMemberTable both = SynEditControlManagerImpl.Singleton().GetMemberTable(new IMemberTable[] { plant, user });
            Assert.True(both.lookupToken("Size", false, ref member));
            Assert.True(both.lookupToken("Cities", false, ref member));
            // The user table answers for Cities and returns its set style.
            Assert.Equal("BRAVOZA_IDTYPE_SET", member.m_HighlightStyle.Key);
            // Neither combined table holds the argument Scale.
            Assert.False(both.lookupToken("Scale", true, ref member));
        }
    }
}
