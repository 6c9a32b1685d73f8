// Stands in for the SyntaxEditor library's IntelliPrompt: the member list that completes the word
// at the caret and the info tip shown at an offset (the code snippets are in Snippets.cs). The
// editor hands them the keys they take and tells them when the caret or the text moved.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public class IntelliPrompt
	{
		IntelliPromptMemberList m_memberList;
		IntelliPromptInfoTip m_infoTip;
		IntelliPromptCodeSnippets m_codeSnippets;

		internal IntelliPrompt(SyntaxEditor editor)
		{
			m_memberList = new IntelliPromptMemberList(editor);
			m_infoTip = new IntelliPromptInfoTip(editor);
			m_codeSnippets = new IntelliPromptCodeSnippets(editor);
		}

		public IntelliPromptMemberList MemberList { get { return m_memberList; } }
		public IntelliPromptInfoTip InfoTip { get { return m_infoTip; } }
		public IntelliPromptCodeSnippets CodeSnippets { get { return m_codeSnippets; } }

		/// <summary>The open member list, then the snippets, take their keys; Escape hides the info tip.</summary>
		internal bool HandleKey(Keys keyData)
		{
			if (m_memberList.HandleKey(keyData) || m_codeSnippets.HandleKey(keyData))
				return true;
			if (keyData == Keys.Escape && m_infoTip.Visible)
			{
				m_infoTip.Hide();
				return true;
			}
			return false;
		}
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

	/// <summary>
	/// Shown for a range of the text, the list selects the first item that starts with what is
	/// typed there; it follows the typing and closes when the caret leaves the word.
	/// </summary>
	public class IntelliPromptMemberList
	{
		SyntaxEditor m_editor;
		List<IntelliPromptMemberListItem> m_items = new List<IntelliPromptMemberListItem>();
		ListPopup m_popup = new ListPopup();
		TipPopup m_description = new TipPopup();
		int m_start;
		bool m_visible;

		internal IntelliPromptMemberList(SyntaxEditor editor)
		{
			m_editor = editor;
			m_popup.ItemClicked += (index, complete) =>
			{
				Select(index);
				if (complete)
					Complete();
			};
		}

		public bool CaseSensitiveMatch { get; set; }
		public ImageList ImageList { get; set; }
		public object Tag { get; set; }
		public bool Visible { get { return m_visible; } }
		public int Count { get { return m_items.Count; } }

		public IntelliPromptMemberListItem SelectedItem
		{
			get { return m_visible && m_items.Count > 0 ? m_items[m_popup.SelectedIndex] : null; }
		}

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

		bool StartsWith(IntelliPromptMemberListItem item, string text)
		{
			return (item.Text ?? "").StartsWith(text, CaseSensitiveMatch ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>One item starting with the text of the range replaces it; otherwise the list is shown.</summary>
		public bool CompleteWord(int offset, int length)
		{
			string text = m_editor.Document.GetSubstring(offset, length);
			List<IntelliPromptMemberListItem> matches = m_items.FindAll(item => StartsWith(item, text));
			if (matches.Count == 1)
			{
				Insert(matches[0], offset);
				return true;
			}
			Show(offset, length);
			return false;
		}

		/// <summary>Shows the items in alphabetical order below the start of the range.</summary>
		public void Show(int offset, int length)
		{
			m_items.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));
			List<KeyValuePair<string, int>> rows = m_items.ConvertAll(item => new KeyValuePair<string, int>(item.Text, item.ImageIndex));
			m_popup.SetItems(rows);
			m_popup.ImageList = ImageList;
			m_start = offset;
			m_visible = true;
			Rectangle bounds = m_editor.SelectedView.GetCharacterBounds(offset);
			m_popup.ShowAt(m_editor, new Point(bounds.Left, bounds.Bottom), bounds.Height);
			Follow();
		}

		/// <summary>Inserts the selected item.</summary>
		public void Complete()
		{
			IntelliPromptMemberListItem item = SelectedItem;
			if (item != null && !m_editor.RaiseMemberListClosing(false))
				Insert(item, m_start);
		}

		void Close()
		{
			m_editor.RaiseMemberListClosing(true);
			Hide();
			m_editor.RaiseMemberListClosed(true);
		}

		void Hide()
		{
			m_visible = false;
			m_popup.Visible = false;
			m_description.Visible = false;
		}

		// The item replaces the word from start on; the caret goes between its pre and post text.
		void Insert(IntelliPromptMemberListItem item, int start)
		{
			bool shown = m_visible;
			Hide();
			string text = m_editor.Document.Text;
			int end = Math.Max(start, m_editor.Caret.Offset);
			while (end < text.Length && Document.IsWordChar(text[end]))
				end++;
			string pre = item.AutoCompletePreText ?? item.Text ?? "";
			m_editor.SelectedView.Replace(start, end, pre + (item.AutoCompletePostText ?? ""));
			m_editor.SelectedView.Selection.Select(start + pre.Length, start + pre.Length);
			if (shown)
				m_editor.RaiseMemberListClosed(false);
		}

		void Select(int index)
		{
			m_popup.SelectedIndex = index;
			IntelliPromptMemberListItem item = SelectedItem;
			if (item != null)
				m_editor.RaiseMemberListItemEvents();
			if (item != null && !string.IsNullOrEmpty(item.Description))
			{
				m_description.Markup = item.Description;
				m_description.ShowAt(m_editor, m_editor.PointToClient(m_popup.Parent.PointToScreen(new Point(m_popup.Right + 2, m_popup.Top))));
			}
			else
				m_description.Visible = false;
		}

		/// <summary>After a key: closes when the caret left the word, else selects what matches the typed text.</summary>
		internal void Follow()
		{
			if (!m_visible)
				return;
			int caret = m_editor.Caret.Offset;
			string typed = caret >= m_start ? m_editor.Document.GetSubstring(m_start, caret - m_start) : null;
			if (typed == null || typed.Length > 0 && !Document.IsWordChar(typed[typed.Length - 1]))
			{
				Close();
				return;
			}
			int index = m_items.FindIndex(item => StartsWith(item, typed));
			if (index < 0)
				index = Math.Max(0, m_items.FindLastIndex(item => string.Compare(item.Text, typed, StringComparison.OrdinalIgnoreCase) < 0));
			Select(index);
		}

		internal bool HandleKey(Keys keyData)
		{
			if (!m_visible)
				return false;
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
					int step = keyData == Keys.Up ? -1 : keyData == Keys.Down ? 1 : keyData == Keys.PageUp ? -8 : 8;
					Select(Math.Max(0, Math.Min(m_popup.SelectedIndex + step, m_items.Count - 1)));
					return true;
				case Keys.Return:
				case Keys.Tab:
					Complete();
					return true;
				case Keys.Escape:
					Close();
					return true;
			}
			return false;
		}

		/// <summary>The editor lost the focus or was clicked.</summary>
		internal void Cancel()
		{
			if (m_visible)
				Close();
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

		internal string Markup { get { return string.Join("<br/>", m_texts); } }
	}

	/// <summary>Shows its texts, one under the other, below the character at an offset.</summary>
	public class IntelliPromptInfoTip
	{
		SyntaxEditor m_editor;
		InfoTipTextCollection m_info = new InfoTipTextCollection();
		TipPopup m_popup = new TipPopup();

		internal IntelliPromptInfoTip(SyntaxEditor editor)
		{
			m_editor = editor;
		}

		public InfoTipTextCollection Info { get { return m_info; } }
		public object Tag { get; set; }
		public bool Visible { get; private set; }

		public void Show(int offset)
		{
			Visible = true;
			m_popup.Markup = m_info.Markup;
			Rectangle bounds = m_editor.SelectedView.GetCharacterBounds(offset);
			m_popup.ShowAt(m_editor, new Point(bounds.Left, bounds.Bottom + 2), bounds.Height + 4);
		}

		public void Hide()
		{
			Visible = false;
			m_popup.Visible = false;
		}
	}
}
