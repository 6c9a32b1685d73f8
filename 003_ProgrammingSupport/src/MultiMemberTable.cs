using ActiproSoftware.SyntaxEditor;


namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for MemberTable.
	/// </summary>
	public class MultiMemberTable: IMemberTable
	{
		private           IMemberTable[]   m_arrayMemberTable;

		public MultiMemberTable(IMemberTable[] arrayMemberTable)
		{
			m_arrayMemberTable = arrayMemberTable;
		}

		/// <summary>
		/// Tables are searched in array order and the first match wins, so earlier tables shadow
		/// later ones.
		/// </summary>
		public bool lookupToken(string strToken, bool bPrivateAllowed, ref Member member)
		{
			// we do a LIFO search on the table array:
			foreach (IMemberTable memberTable in m_arrayMemberTable)
			{
				if (memberTable.lookupToken(strToken,bPrivateAllowed, ref member))
					return true;
			}
			return false;
		}

		public bool lookupArgument(string strToken, ref Member member)
		{
			// we do a LIFO search on the table array:
			foreach (IMemberTable memberTable in m_arrayMemberTable)
			{
				if (memberTable.lookupArgument(strToken, ref member))
					return true;
			}
			return false;
		}

		public bool lookupProperty(string strToken, ref Member member)
		{
			// we do a LIFO search on the table array:
			foreach (IMemberTable memberTable in m_arrayMemberTable)
			{
				if (memberTable.lookupProperty(strToken, ref member))
					return true;
			}
			return false;
		}

		public bool lookupUnit(string strToken, ref Member member)
		{
			// we do a LIFO search on the table array:
			foreach (IMemberTable memberTable in m_arrayMemberTable)
			{
				if (memberTable.lookupUnit(strToken, ref member))
					return true;
			}
			return false;
		}

		public void appendAutoCompleteList(CompletionScope cs, 
										   IntelliPromptMemberList list)
		{
			// The list is built from the last table to the first; an empty array throws here.
			m_arrayMemberTable[ m_arrayMemberTable.Length-1 ].appendAutoCompleteList(cs, list);

			// iterate over the tables collecting the elements
			for (int i = m_arrayMemberTable.Length-2; i >= 0; i--)
			{
				// Before table i adds its items, entries that share a name with any later table are
				// removed, so the earlier table's item is kept.
				for (int j = i+1; j < m_arrayMemberTable.Length; j++)
					m_arrayMemberTable[i].removeAlreadyOccuringDuplicates(cs, m_arrayMemberTable[j],list);
				m_arrayMemberTable[i].appendAutoCompleteList(cs, list);
			}
		}

		public void removeAlreadyOccuringDuplicates(  CompletionScope cs,
													  IMemberTable    srcTable,
											  		  IntelliPromptMemberList list)
		{
			// Each inner table removes entries from the list whose names also exist in srcTable.
			foreach (IMemberTable memberTable in m_arrayMemberTable)
			{
				memberTable.removeAlreadyOccuringDuplicates(cs, srcTable, list);
			}
		}

	}
}
