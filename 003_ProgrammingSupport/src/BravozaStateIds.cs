namespace ProgrammingSupport
{
	/// <summary>
	/// Represents the unique ids of all known lexical states in an Bravoza language definition.
	/// </summary>
	public class BravozaStateIds
	{

		/// <summary>
		/// These values must match the lexical state ids in the language definition. IsInvalidState
		/// compares them with LexicalState.ID. The sequence has no 6.
		/// </summary>
		public const int DefaultState = 1;
		public const int UnitState = 2;
		public const int UnitExpressionState = 3;
		public const int LabelState = 4;
		public const int StringState = 5;
		public const int SingleLineCommentState = 7;
		public const int MultiLineCommentState = 8;
		public const int DataState = 9;
        public const int CodeBlockState = 10;
        public const int DataListState = 11;
        public const int BracketStartDefaultState = 12;
        public const int DataTableState = 13;
        public const int CompositeTableState = 14;  //on top of data table state
        
        public const int PropertyState = 15;

        public const int OptionState = 16;
        /// <summary>
        /// Entered on a comma preceded by zero or more spaces.
        /// </summary>
        public const int NextOptionState = 17;  //comma preceded with zero or more spaces
        /// <summary>
        /// Entered next to '=' with zero or more spaces.
        /// </summary>
        public const int OptionValueState = 18; //next to a '=' with zero or more spaces


	}
}
