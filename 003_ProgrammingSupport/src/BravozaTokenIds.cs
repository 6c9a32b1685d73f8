/*
 * Integer IDs the lexer assigns to tokens. TokenColorizer compares Token.ID against them to decide
 * what each token starts, continues or ends. The values run from 1 to 61 with no gaps. Strings,
 * labels, units, identifiers, comments and data each come as start, default and end triples.
 */
namespace ProgrammingSupport
{
    /// <summary>
    /// Represents the unique ids of all known tokens in an Bravoza language definition.
    /// </summary>
    public class BravozaTokenIds
    {
        /// <summary>
        /// The colorizer treats this ID as ignorable and skips it in every lexical state, so it
        /// never reaches a matcher.
        /// </summary>
        public const int DefaultToken = 1;
        public const int NumberToken = 2;
        public const int OperatorToken = 3;
        public const int CommaToken = 4;
        public const int SemiColonToken = 5;
        /// <summary>
        /// This ID is not among the IDs IsKeywordToken excludes, so a reserved word reaches
        /// MatchKeyWord and gets its style from the system table.
        /// </summary>
        public const int ReservedWordToken = 6;
        public const int FunctionToken = 7;
        public const int DotToken = 8;
        public const int DoubleColonToken = 9;
        public const int ColonToken = 10;
        public const int ValueKeywordToken = 11;
        public const int IfStartToken = 12;
        public const int EndIfStartToken = 13;
        public const int ForStartToken = 14;
        public const int EndForStartToken = 15;
        public const int WhileStartToken = 16;
        public const int EndWhileStartToken = 17;
        public const int RepeatStartToken = 18;
        public const int EndRepeatStartToken = 19;
        public const int SwitchStartToken = 20;
        public const int EndSwitchStartToken = 21;
        /// <summary>
        /// Opens a tuple inside an expression, or an argument list when it follows a reference;
        /// BracketEndToken closes either one.
        /// </summary>
        public const int BracketStartToken = 22;  //[
        public const int BracketEndToken = 23; 
        public const int StringStartToken = 24;
        public const int StringDefaultToken = 25;
        public const int StringEndToken = 26;
        public const int LabelStartToken = 27;  // 'label' LabelDefaultToken LabelEndToken
        public const int LabelDefaultToken = 28;
        public const int LabelEndToken = 29;
        public const int UnitStartToken = 30;   // '#' user defined units UnitDefaultToke UnitEndToken
        public const int UnitDefaultToken = 31;
        public const int UnitExpressionStartToken = 32; //'#""'
        public const int UnitExpressionEndToken = 33;
        public const int UnitEndToken = 34;         //see above
        
        public const int IdentifierStartToken = 35;  //---> all identifiers etc IDs are passed to the diagnose function 
        public const int IdentifierToken = 36;
        public const int IdentifierEndToken = 37;

        public const int CommentStartToken = 38;
        public const int CommentDefaultToken = 39;
        public const int CommentURLToken = 40;
        public const int CommentEndToken = 41;
        public const int MultiLineCommentStartToken = 42;
        public const int MultiLineCommentDefaultToken = 43;
        public const int MultiLineCommentEndToken = 44;
        public const int DataStartToken = 45;
        public const int DataDefaultToken = 46;
        public const int DataEndToken = 47;
        public const int OpenParenthesisToken = 48;
        public const int CloseParenthesisToken = 49;
        public const int OpenSquareBraceToken = 50;
        public const int CloseSquareBraceToken = 51;
        public const int BlockStartToken = 52;
        public const int EndBlockStartToken = 53;
        public const int LabelToken = 54;
        public const int BlockEndToken = 55;
        public const int PropertyToken = 56;
        public const int OptionToken = 57;
        public const int LabelDoubleColonToken = 58;
        public const int CommentDoubleColonToken = 59;
        public const int CommentWordToken = 60;
        /// <summary>
        /// When this token is matched as an option name, its text is looked up wrapped in single
        /// quotes.
        /// </summary>
        public const int LabelWordToken = 61;  //looks like a label, but is an option name
	
    }
}
