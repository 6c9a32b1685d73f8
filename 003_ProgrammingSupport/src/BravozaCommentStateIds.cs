namespace ProgrammingSupport
{
	/// <summary>
	/// Class for identifying all special lexical states
	/// (Actually identifies all lexical states not in a well cited standard state).
	/// </summary>
	public class BravozaCommentStateIds
	{
		/// VB_State
		public const int DefaultState = 8;


	}
}
