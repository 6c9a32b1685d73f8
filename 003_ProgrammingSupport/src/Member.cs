using ActiproSoftware.SyntaxEditor;


namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for Member.
	/// </summary>
	public class Member
	{
		public     ulong                        m_ExternalMemberID;
		public     HighlightingStyle            m_HighlightStyle;       
		public     IntelliPromptMemberListItem  m_MemberListItem;   // member list item for this object
		public     MemberTable                  m_MemberTable;      // set if this member defines another member table (procedures)
		public     MemberTable                  m_UnitsTable;       // set if this member defines an associated unit table (sets)
		/// <summary>
		/// Zero-based position among the owning table's arguments, in host order; -1 for members
		/// that are not arguments.
		/// </summary>
		public     int                          m_ArgNo;      	   // argument number in case of procedure arguments

		public bool GetToolTip(out string toolTip)
		{
			// Answered by the manager singleton, so it must exist when this is called.
			return SynEditControlManagerImpl.Singleton().GetToolTip(this, out toolTip);
		}

		public bool GetAutoComplete(Member contextMember, out string autoComplete)
		{
			return SynEditControlManagerImpl.Singleton().GetAutoComplete(this, contextMember, out autoComplete);
		}


		public HighlightingStyle GetHighlightStyleLiteralElementOnArgument(int nArgNo, string strLiteral)
		{
			return SynEditControlManagerImpl.Singleton().GetHighlightStyleLiteralElementOnArgument(this,nArgNo, strLiteral);
		}

	}
}
