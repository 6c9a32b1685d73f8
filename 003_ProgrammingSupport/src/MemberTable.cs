/*
 * Fetches one external member table from the syntax support callback on first use and builds
 * case-insensitive name lookups and member-list arrays from it. Every public method runs
 * Initialize first if it has not run yet, so the external data is fetched once per instance.
 * Members are split by scope into public, private, argument, property and unit groups, and the
 * private completion list joins private members and arguments. removeAlreadyOccuringDuplicates
 * lets a caller that merges several tables drop list items for names this table also defines.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.SyntaxEditor;

namespace ProgrammingSupport
{
	/// <summary>
	/// Summary description for MemberTable.
	/// </summary>
	public class MemberTable :IMemberTable
	{
		/// <summary>
		/// Identifies this table to the syntax support callback and is passed to GetMembers.
		/// </summary>
		private				ulong							m_ExternalMemberTableID;
		private				bool							m_bInitialized;
		private				ISyntaxSupport					m_SyntaxSupport;
		/// <summary>
		/// Stays "&lt;unknown&gt;" until a member of some table that references this one is
		/// initialized and writes its name here.
		/// </summary>
		public				string							m_strName;
		/// <summary>
		/// These four arrays stay null until Initialize runs. After that they hold only the list
		/// items of members that are not hidden.
		/// </summary>
		private				IntelliPromptMemberListItem[]	m_PrivateMembers;
		private				IntelliPromptMemberListItem[]	m_PublicMembers;
		private				IntelliPromptMemberListItem[]	m_PropertyMembers;
		private				IntelliPromptMemberListItem[]	m_UnitMembers;
		private				Dictionary<string, Member>      m_Private_Name2Member;
		private				Dictionary<string, Member>      m_Public_Name2Member;
		private				Dictionary<string, Member>      m_Argument_Name2Member;
		private				Dictionary<string, Member>      m_Property_Name2Member;
		private				Dictionary<string, Member>      m_Unit_Name2Member;

		public MemberTable(ulong externalMemberTableID, ISyntaxSupport	syntaxSupport)
		{
			m_ExternalMemberTableID = externalMemberTableID;
			m_SyntaxSupport = syntaxSupport;
			m_strName = "<unknown>";
			m_bInitialized = false;
			m_PrivateMembers = null;
			m_PublicMembers = null;
			m_PropertyMembers = null;
			m_UnitMembers = null;

			// Current-culture case-insensitive keys mean "Foo" and "foo" find the same member, and
			// they count as one key when adding.
			m_Private_Name2Member = new Dictionary<string, Member>(StringComparer.CurrentCultureIgnoreCase);
			m_Public_Name2Member = new Dictionary<string, Member>(StringComparer.CurrentCultureIgnoreCase);
			m_Argument_Name2Member = new Dictionary<string, Member>(StringComparer.CurrentCultureIgnoreCase);
			m_Property_Name2Member = new Dictionary<string, Member>(StringComparer.CurrentCultureIgnoreCase);
			m_Unit_Name2Member = new Dictionary<string, Member>(StringComparer.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Public members are checked first, so a public name wins over a private member or
		/// argument of the same name. Private members and arguments are searched only when
		/// bPrivateAllowed is true, and member is left unchanged when nothing matches.
		/// </summary>
		public bool lookupToken(string strToken, bool bPrivateAllowed, ref Member member)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			if( m_Public_Name2Member.ContainsKey( strToken ) )
			{
				member = m_Public_Name2Member[strToken];
				return true;
			}
			if (bPrivateAllowed )
			{
				if( m_Private_Name2Member.ContainsKey( strToken ) )
				{
					member = m_Private_Name2Member[strToken];
					return true;
				}

				if( m_Argument_Name2Member.ContainsKey( strToken ) )
				{
					member = m_Argument_Name2Member[strToken];
					return true;
				}
			}
			return false;
		}

		public bool lookupArgument(string strToken, ref Member member)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			if( m_Argument_Name2Member.ContainsKey( strToken ) )
			{
				member = m_Argument_Name2Member[strToken];
				return true;
			}
			return false;
		}

		public bool lookupProperty(string strToken, ref Member member)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			if( m_Property_Name2Member.ContainsKey( strToken ) )
			{
				member = m_Property_Name2Member[strToken];
				return true;
			}
			return false;
		}

		public bool lookupUnit(string strToken, ref Member member)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			if( m_Unit_Name2Member.ContainsKey( strToken ) )
			{
				member = m_Unit_Name2Member[strToken];
				return true;
			}
			return false;
		}

		public void appendAutoCompleteList(CompletionScope cs, 
										   IntelliPromptMemberList list)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			// Private scope adds private members and arguments, then public ones. Scopes not
			// listed add nothing.
			switch ( cs )
			{
				case CompletionScope.Property:
						list.AddRange(m_PropertyMembers);
						break;
				case CompletionScope.Unit:
						list.AddRange(m_UnitMembers);
						break;
				case CompletionScope.Private:
						list.AddRange(m_PrivateMembers);
						list.AddRange(m_PublicMembers);
						break;
				case CompletionScope.Public:
						list.AddRange(m_PublicMembers);
						break;
				default:
						break;
			}
		}

		/// <summary>
		/// For each name this table holds in the chosen scope, looks the name up in srcTable and
		/// removes srcTable's item for it from list. A later append from this table then does not
		/// add a second entry for that name. The lookup may itself run srcTable's Initialize.
		/// </summary>
		public void removeAlreadyOccuringDuplicates(  CompletionScope cs,
													  IMemberTable    srcTable,
											  		  IntelliPromptMemberList list)
		{
			if ( ! m_bInitialized )
			{
				Initialize();
			}

			switch ( cs )
			{
				case CompletionScope.Property:
					foreach (var entry in m_Property_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupProperty(entry.Key, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}
					break;
				case CompletionScope.Unit:
					foreach (var entry in m_Unit_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupUnit(entry.Key, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}

					break;
				// Arguments, public names and private names are each looked up in srcTable with
				// private access allowed, so a match in any of srcTable's public, private or
				// argument groups is removed.
				case CompletionScope.Private:
					foreach (var entry in m_Argument_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupToken(entry.Key, true, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}

					foreach (var entry in m_Public_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupToken(entry.Key, true, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}

					foreach (var entry in m_Private_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupToken(entry.Key, true, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}
					break;
				case CompletionScope.Public:
					foreach (var entry in m_Public_Name2Member)
					{
						Member member = null;
						if (srcTable.lookupToken(entry.Key, true, ref member))
						{
							list.Remove(member.m_MemberListItem);
						}
					}
					break;
				default:
					break;
			}

		}


		/// <summary>
		/// Fetches parallel arrays in which index i of each array describes the same member. It
		/// builds one Member per name, files it by scope, then builds the member-list arrays.
		/// </summary>
		protected void Initialize()
		{
			ulong[]		arrayExternalMemberID;
			int			nArgCount=0;
			string[]	arrayExternalName;
			int[]	    arrayExternalImageID;
			int[]		arrayExternalHighlightID;
			int[]		arrayExternalScope;
			ulong[]	    arrayExternalMemberTableID;

			m_SyntaxSupport.GetMembers(
								m_ExternalMemberTableID, 
								out arrayExternalMemberID, 
								out arrayExternalName, 
								out arrayExternalImageID,
								out arrayExternalHighlightID,
								out arrayExternalScope,
								out arrayExternalMemberTableID);
			Member				member;
			for (int i = 0; i < arrayExternalName.Length; i++)
			{
				member = new Member();

				member.m_ExternalMemberID = arrayExternalMemberID[i];
				member.m_HighlightStyle   = SynEditControlManagerImpl.Singleton().GetHighlightStyle(arrayExternalImageID[i]);
				// Looks up the table this member refers to and writes this member's name into it;
				// this is how tables get their m_strName.
				member.m_MemberTable      = SynEditControlManagerImpl.Singleton().GetMemberTable(arrayExternalMemberTableID[i]);
				member.m_MemberTable.m_strName = arrayExternalName[i];
				// -1 marks a member that is not an argument; only the Argument case below replaces
				// it.
				member.m_ArgNo			  = -1;
				
				// A scope value at or above the hide flag is treated as hidden. The flag is
				// subtracted so the switch below sees the plain scope.
				int nHideFlags = (int)ProgrammingSupport.SynGlobalAccess.ExternalMemberScopeFlags.HideList;
				if (arrayExternalScope[i] >= nHideFlags)
				{
					arrayExternalScope[i] -= nHideFlags;
					// Hidden members can still be found by name lookups but get no item in any
					// completion list.
					member.m_MemberListItem   = null; // will cause the entry to be hidden from display
				}
				else
				{
					member.m_MemberListItem   = new IntelliPromptMemberListItem();
					member.m_MemberListItem.Text = arrayExternalName[i];
					// Tag points back to the Member, so a chosen list item leads to its member
					// data.
					member.m_MemberListItem.Tag  = member;
				    member.m_MemberListItem.ImageIndex =	 arrayExternalHighlightID[i];
					member.m_MemberListItem.AutoCompletePreText  = arrayExternalName[i];
					member.m_MemberListItem.AutoCompletePostText = "";
					member.m_MemberListItem.Description = "";
				}

				// A scope that matches no case leaves the member out of every dictionary, so it
				// cannot be looked up. Add throws ArgumentException when a name appears twice in
				// one group (ignoring case), which ends Initialize before m_bInitialized is set.
				switch (arrayExternalScope[i])
				{
				  case (int)SynGlobalAccess.ExternalMemberScopeFlags.Public:
					  m_Public_Name2Member.Add(arrayExternalName[i], member);
					  break;
				  case (int)SynGlobalAccess.ExternalMemberScopeFlags.Private:
					  m_Private_Name2Member.Add(arrayExternalName[i], member);
					  break;
				  case (int)SynGlobalAccess.ExternalMemberScopeFlags.Argument:
					  // Arguments are numbered 0, 1, 2 and so on in the order GetMembers returns
					  // them, counting only argument-scope entries.
					  member.m_ArgNo = nArgCount++;
					  m_Argument_Name2Member.Add(arrayExternalName[i], member);
					  break;
				  case (int)SynGlobalAccess.ExternalMemberScopeFlags.Property:
					  m_Property_Name2Member.Add(arrayExternalName[i], member);
					  break;
				  case (int)SynGlobalAccess.ExternalMemberScopeFlags.Unit:
					  m_Unit_Name2Member.Add(arrayExternalName[i], member);
					  break;
				}
			}

			// and initializing the total lists:
			IntelliPromptMemberListItem[]		arrayList = null;
			// Sized for every private member and argument; hidden ones leave unused slots that the
			// trim below drops. For example, 3 private members and 2 arguments with one hidden
			// give nTotCount 5 and nCount 4, so 4 items are copied into a new array.
			int nTotCount = m_Private_Name2Member.Count+m_Argument_Name2Member.Count;
			arrayList = new IntelliPromptMemberListItem[nTotCount];
			int nCount = 0;
			foreach (var	entry in m_Private_Name2Member)
			{
				if (entry.Value.m_MemberListItem != null)
				{
					arrayList[nCount++] = entry.Value.m_MemberListItem;
				}
			}
			foreach (var entry in m_Argument_Name2Member)
			{
				if( entry.Value.m_MemberListItem != null)
				{
					arrayList[nCount++] = entry.Value.m_MemberListItem;
				}
			}
			// When nothing was hidden, the full array is used as is, without a copy.
			if (nCount != nTotCount)
			{
				m_PrivateMembers = new IntelliPromptMemberListItem[nCount];
				for (int i=0; i<nCount; i++)
				{
					m_PrivateMembers[i] = arrayList[i];
				}
			}
			else
			{
				m_PrivateMembers = arrayList;
			}

			// Public, property and unit lists follow the same fill-then-trim steps, each built
			// from a single group.
			arrayList = new IntelliPromptMemberListItem[m_Public_Name2Member.Count];
			nCount = 0;
			foreach (var entry in m_Public_Name2Member)
			{
				if( entry.Value.m_MemberListItem != null)
				{
					arrayList[nCount++] = entry.Value.m_MemberListItem;
				}
			}
			if (nCount != m_Public_Name2Member.Count)
			{
				m_PublicMembers = new IntelliPromptMemberListItem[nCount];
				for (int i=0; i<nCount; i++)
				{
					m_PublicMembers[i] = arrayList[i];
				}
			}
			else
			{
				m_PublicMembers = arrayList;
			}

			arrayList = new IntelliPromptMemberListItem[m_Property_Name2Member.Count];
			nCount = 0;
			foreach (var entry in m_Property_Name2Member)
			{
				if (entry.Value.m_MemberListItem != null)
				{
					arrayList[nCount++] = entry.Value.m_MemberListItem;
				}
			}
			if (nCount != m_Property_Name2Member.Count)
			{
				m_PropertyMembers = new IntelliPromptMemberListItem[nCount];
				for (int i=0; i<nCount; i++)
				{
					m_PropertyMembers[i] = arrayList[i];
				}
			}
			else
			{
				m_PropertyMembers = arrayList;
			}

			arrayList = new IntelliPromptMemberListItem[m_Unit_Name2Member.Count];
			nCount = 0;
			foreach (var entry in m_Unit_Name2Member)
			{
				if (entry.Value.m_MemberListItem != null)
				{
					arrayList[nCount++] = entry.Value.m_MemberListItem;
				}
			}
			if (nCount != m_Unit_Name2Member.Count)
			{
				m_UnitMembers = new IntelliPromptMemberListItem[nCount];
				for (int i=0; i<nCount; i++)
				{
					m_UnitMembers[i] = arrayList[i];
				}
			}
			else
			{
				m_UnitMembers = arrayList;
			}

			// Set only after every list is built, so a throw above leaves it false and the next
			// call runs Initialize again.
			m_bInitialized = true;
		}
	}
}
