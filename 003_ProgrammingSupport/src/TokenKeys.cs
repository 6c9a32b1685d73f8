namespace ProgrammingSupport
{
    /// <summary>
    /// The token and lexical-state names the editor control tests, mapped onto the Bravoza ids
    /// (BravozaTokenIds, BravozaStateIds). Names compared with Token.ID carry token ids, names
    /// compared with LexicalState.ID carry state ids; names with no Bravoza counterpart get
    /// values from 100 up, which no token or state has. Names tested in one switch must differ.
    /// </summary>
    public enum TokenKeys
    {
        // compared with Token.ID
        Reference = BravozaTokenIds.IdentifierToken,
        FunctionReference = BravozaTokenIds.FunctionToken,
        Infix = BravozaTokenIds.DotToken,
        Keyword = BravozaTokenIds.DoubleColonToken,   // the path separator '::'
        CommaToken = BravozaTokenIds.CommaToken,
        Delimiter = BravozaTokenIds.SemiColonToken,
        ArgumentListBegin = BravozaTokenIds.BracketStartToken,
        ParenBegin = BravozaTokenIds.OpenParenthesisToken,
        ParenEnd = BravozaTokenIds.CloseParenthesisToken,
        BracketBegin = BravozaTokenIds.OpenSquareBraceToken,
        BracketEnd = BravozaTokenIds.CloseSquareBraceToken,
        BraceBegin = BravozaTokenIds.BlockStartToken,
        BraceEnd = BravozaTokenIds.EndBlockStartToken,
        Label = BravozaTokenIds.LabelToken,
        IntegerLiteral = BravozaTokenIds.NumberToken,
        Comment = BravozaTokenIds.CommentDefaultToken,
        StringLiteral = BravozaTokenIds.CommentURLToken,  // a whole URL, in a comment or a string
        RealLiteral = 100,
        AssignmentOperator = 101,
        RelationalOperator = 102,
        ClosureOperator = 103,
        ConflictOperator = 104,
        Prefix = 105,
        Descriptor = 106,
        SetHandle = 107,
        // compared with Token.ID and LexicalState.ID
        UnivHandle = BravozaStateIds.OptionState,
        // compared with LexicalState.ID
        UnivDefinition = BravozaStateIds.NextOptionState,
        SystemStringLiteral = BravozaStateIds.StringState,
        CodeBlock = BravozaStateIds.CodeBlockState,
        Remainder = BravozaStateIds.UnitState,
        Property = BravozaStateIds.PropertyState,
        MathInstruction = 108,
    }
}
