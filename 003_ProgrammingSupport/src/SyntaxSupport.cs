/*
 * Wraps the ISyntaxSupport in m_SyntaxSupport, turning its 64-bit external IDs into cached
 * MemberTable and MultiMemberTable objects. It also forwards auto-complete, tooltip,
 * highlight-index and literal-check calls to that interface. The user, system and option root
 * tables are fetched lazily by enum ID and cached, with zero meaning not yet fetched. ResetTables,
 * also run by the constructor, drops every cache, so later lookups create new wrapper objects. The
 * virtual style getters return new styles with empty colors and no bold, italic or underline.
 */
using System;
using System.Collections.Generic;
namespace ProgrammingSupport
{
	public class SyntaxSupport
	{
		// -----------------------------------------------
		// List of userdefined identifiers for which entry already exists... To speed up access by name
		private Dictionary<ulong, MemberTable> m_mapExternalID2MemberTable;

		// -----------------------------------------------
		// List of list of membertables, to speed up access.
		private Dictionary<IMemberTable[], MultiMemberTable> m_mapAccessor2MemberList;

		// ---------------------
		// The syntax table
		protected ISyntaxSupport m_SyntaxSupport;

		/// <summary>
		/// Zero means the root table ID has not been fetched. If GetRootMemberTable returns zero,
		/// the fetch is repeated on the next call.
		/// </summary>
		private UInt64 m_UserExtTable;
		private UInt64 m_SystemExtTable;
		private UInt64 m_OptionExtTable;

        /// <summary>
        /// IDs passed to GetRootMemberTable to pick each root table.
        /// </summary>
        static int UserEnumID = 0;
        static int SystemEnumID = 2;
        static int OptionEnumID = 3;

		protected SyntaxSupport()
		{
			ResetTables();
		}

		// ---------------------------------------------
		// Create wrappers to interface with BRAVOZA
		// ---------------------------------------------

		public MemberTable GetUserTable()
		{
			if (m_UserExtTable == 0)
			{
				m_UserExtTable = m_SyntaxSupport.GetRootMemberTable(UserEnumID);			
			}
			// Until ResetTables runs, the same ID always yields the same MemberTable object.
			return GetMemberTable(m_UserExtTable);
		}

		public MemberTable GetSystemTable()
		{
			if (m_SystemExtTable == 0)
			{
				m_SystemExtTable = m_SyntaxSupport.GetRootMemberTable(SystemEnumID);
			}
			return GetMemberTable(m_SystemExtTable);
		}

		public MemberTable GetOptionTable()
		{
			if (m_OptionExtTable == 0)
			{
				m_OptionExtTable = m_SyntaxSupport.GetRootMemberTable(OptionEnumID);
			}
			return GetMemberTable(m_OptionExtTable);
		}

		public virtual ActiproSoftware.SyntaxEditor.HighlightingStyle GetHighlightStyle(int iStyle)
		{
			return new ActiproSoftware.SyntaxEditor.HighlightingStyle("aKey",
									"aName", System.Drawing.Color.Empty, System.Drawing.Color.Empty,
									false, false, false);
		}

		public virtual ActiproSoftware.SyntaxEditor.HighlightingStyle GetUnknownStyle()
		{
			return new ActiproSoftware.SyntaxEditor.HighlightingStyle("aKey",
				"aName", System.Drawing.Color.Empty, System.Drawing.Color.Empty,
				false, false, false);
		}
		public virtual ActiproSoftware.SyntaxEditor.HighlightingStyle GetPartialStyle()
		{
			return new ActiproSoftware.SyntaxEditor.HighlightingStyle("aKey",
				"aName", System.Drawing.Color.Empty, System.Drawing.Color.Empty,
				false, false, false);
		}

		public MemberTable GetMemberTable(UInt64 ExternalMemberTableID)
		{
			// A MemberTable is created on the first request for an ID and reused after that.
			if (!m_mapExternalID2MemberTable.ContainsKey(ExternalMemberTableID))
			{
				m_mapExternalID2MemberTable[ExternalMemberTableID] = new MemberTable(ExternalMemberTableID, m_SyntaxSupport);
			}
			return m_mapExternalID2MemberTable[ExternalMemberTableID];
		}
		public MultiMemberTable GetMemberTable(IMemberTable[] arrayAccessor)
		{
			// Arrays use reference equality as dictionary keys. Two different arrays with the same
			// tables therefore get separate MultiMemberTable objects, and only the same array
			// instance hits the cache.
			if (!m_mapAccessor2MemberList.ContainsKey(arrayAccessor))
			{
				m_mapAccessor2MemberList[arrayAccessor] = new MultiMemberTable(arrayAccessor);
			}
			return m_mapAccessor2MemberList[arrayAccessor];
		}

		public bool GetAutoComplete(Member theMember, Member contextMember, out string autoComplete)
		{
			// Only the external IDs of the two members are passed on, and a null member throws
			// NullReferenceException.
			return GetAutoCompleteEx(theMember.m_ExternalMemberID, contextMember.m_ExternalMemberID, out autoComplete);
		}

		public bool GetAutoCompleteEx(UInt64 externalMemberID, UInt64 contextExternalMemberID, out string bstrAutoComplete)
		{
			return m_SyntaxSupport.GetAutoComplete(externalMemberID, contextExternalMemberID, out bstrAutoComplete);
		}	

		public bool GetToolTip(Member theMember, out string toolTip)
		{
			return m_SyntaxSupport.GetToolTip(theMember.m_ExternalMemberID, out toolTip);
		}
		public ActiproSoftware.SyntaxEditor.HighlightingStyle GetHighlightStyleLiteralElementOnArgument(Member theMember, int nArgNo, string strLiteral)
		{
			// The style index from the external side is mapped through the virtual
			// GetHighlightStyle. The base version returns an empty style for any index.
			int i = m_SyntaxSupport.GetHighlightStyleLiteralElementOnArgument(theMember.m_ExternalMemberID, nArgNo, strLiteral);
			return GetHighlightStyle(i);
		}

		public LiteralElementCheckStyle GetLiteralCheckStyle()
		{
			// Maps 1 to DefinedSetsOnly and 2 to AllSets. Any other value, including 0, maps to
			// Disabled.
			switch (m_SyntaxSupport.GetLiteralCheckStyle())
			{
				case 1:
					return LiteralElementCheckStyle.DefinedSetsOnly;
				case 2:
					return LiteralElementCheckStyle.AllSets;
				default:
					return LiteralElementCheckStyle.Disabled;			
			}
		}
		public void SetLiteralCheckStyle(LiteralElementCheckStyle newStyle)
		{
			// Inverse of GetLiteralCheckStyle. A value outside the three cases sends nothing.
			switch (newStyle)
			{
				case LiteralElementCheckStyle.Disabled:
					m_SyntaxSupport.SetLiteralCheckStyle(0);
					break;
				case LiteralElementCheckStyle.DefinedSetsOnly:
					m_SyntaxSupport.SetLiteralCheckStyle(1);
					break;
				case LiteralElementCheckStyle.AllSets:
					m_SyntaxSupport.SetLiteralCheckStyle(2);
					break;
			}

		}
		public void ResetTables()
		{
			// New dictionaries replace the old ones, so MemberTable objects handed out earlier are
			// no longer returned for their IDs.
			m_mapExternalID2MemberTable = new Dictionary<UInt64, MemberTable>();
			m_mapAccessor2MemberList = new Dictionary<IMemberTable[], MultiMemberTable>();
			m_UserExtTable = 0;
			m_SystemExtTable = 0;
			m_OptionExtTable = 0;
		}
	}



}
