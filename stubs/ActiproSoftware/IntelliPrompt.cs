// Stands in for the SyntaxEditor library's IntelliPrompt popups (member list, info tip, code
// snippets). For now these only hold what they are given and show nothing: the popups come with
// the auto-complete work.
using System.Collections.Generic;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public class IntelliPrompt
	{
		IntelliPromptMemberList m_memberList = new IntelliPromptMemberList();
		IntelliPromptInfoTip m_infoTip = new IntelliPromptInfoTip();
		IntelliPromptCodeSnippets m_codeSnippets = new IntelliPromptCodeSnippets();

		public IntelliPromptMemberList MemberList { get { return m_memberList; } }
		public IntelliPromptInfoTip InfoTip { get { return m_infoTip; } }
		public IntelliPromptCodeSnippets CodeSnippets { get { return m_codeSnippets; } }
	}

	public class IntelliPromptMemberListItem
	{
		public string Text { get; set; }
		public object Tag { get; set; }
		public int ImageIndex { get; set; }
		public string AutoCompletePreText { get; set; }
		public string AutoCompletePostText { get; set; }
		public string Description { get; set; }
	}

	public class IntelliPromptMemberList
	{
		List<IntelliPromptMemberListItem> m_items = new List<IntelliPromptMemberListItem>();

		public bool CaseSensitiveMatch { get; set; }
		public ImageList ImageList { get; set; }
		public object Tag { get; set; }
		public bool Visible { get; private set; }
		public IntelliPromptMemberListItem SelectedItem { get; private set; }
		public int Count { get { return m_items.Count; } }

		public void Clear()
		{
			m_items.Clear();
		}

		public void AddRange(IntelliPromptMemberListItem[] items)
		{
			m_items.AddRange(items);
		}

		public void Remove(IntelliPromptMemberListItem item)
		{
			m_items.Remove(item);
		}

		public bool CompleteWord(int offset, int length)
		{
			return false;
		}

		public void Show(int offset, int length)
		{
		}

		public void Complete()
		{
		}
	}

	public class InfoTipTextCollection
	{
		List<string> m_texts = new List<string>();

		public void Add(string text)
		{
			m_texts.Add(text);
		}

		public void Clear()
		{
			m_texts.Clear();
		}
	}

	public class IntelliPromptInfoTip
	{
		InfoTipTextCollection m_info = new InfoTipTextCollection();

		public InfoTipTextCollection Info { get { return m_info; } }
		public object Tag { get; set; }
		public bool Visible { get; private set; }

		public void Show(int offset)
		{
			Visible = true;
		}

		public void Hide()
		{
			Visible = false;
		}
	}

	public enum CodeSnippetTypes
	{
		AnyType
	}

	public class CodeSnippet
	{
	}

	public class CodeSnippetFolder
	{
		public CodeSnippetFolder(string name, string path)
		{
		}

		public CodeSnippet FindCodeSnippetWithShortcut(string shortcut, bool caseSensitive)
		{
			return null;
		}
	}

	public class IntelliPromptCodeSnippets
	{
		public bool IsActive { get { return false; } }

		public void Activate(CodeSnippet snippet, int offset, int length)
		{
		}

		public void Cancel()
		{
		}

		public void ShowInsertSnippetPopup(int offset, string title, CodeSnippetFolder folder, CodeSnippetTypes types)
		{
		}
	}
}
