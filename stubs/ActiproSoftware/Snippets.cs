// Stands in for the SyntaxEditor library's code snippets: a folder tree of snippet files (the XML
// of Visual Studio's code snippets: a title and shortcut in the header, literals with their
// defaults and the code, whose $name$ marks a field and $end$ where the caret ends), the session
// that fills the fields of an inserted snippet, and the pick list of a folder's snippets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor
{
	public enum CodeSnippetTypes
	{
		AnyType
	}

	public class CodeSnippet
	{
		internal string Title, Shortcut, Code;
		internal Dictionary<string, string> Defaults = new Dictionary<string, string>();
	}

	/// <summary>Reads the *.snippet files of its folder and the folders below; a missing folder has none.</summary>
	public class CodeSnippetFolder
	{
		internal List<CodeSnippet> Snippets = new List<CodeSnippet>();

		public CodeSnippetFolder(string name, string path)
		{
			if (!Directory.Exists(path))
				return;
			foreach (string file in Directory.GetFiles(path, "*.snippet", SearchOption.AllDirectories).OrderBy(file => file))
			{
				XmlDocument xml = new XmlDocument();
				xml.Load(file);
				foreach (XmlElement element in xml.GetElementsByTagName("CodeSnippet").OfType<XmlElement>())
				{
					CodeSnippet snippet = new CodeSnippet();
					snippet.Title = Text(element, "Title");
					snippet.Shortcut = Text(element, "Shortcut");
					snippet.Code = Text(element, "Code");
					foreach (XmlElement literal in element.GetElementsByTagName("Literal").OfType<XmlElement>())
						snippet.Defaults[Text(literal, "ID")] = Text(literal, "Default");
					Snippets.Add(snippet);
				}
			}
		}

		static string Text(XmlElement parent, string name)
		{
			XmlNode node = parent.GetElementsByTagName(name).OfType<XmlElement>().FirstOrDefault();
			return node != null ? node.InnerText : "";
		}

		public CodeSnippet FindCodeSnippetWithShortcut(string shortcut, bool caseSensitive)
		{
			return Snippets.Find(snippet => snippet.Shortcut.Length > 0
				&& string.Equals(snippet.Shortcut, shortcut, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// An activated snippet replaces a range by its code with the fields filled with their
	/// defaults and selects the first field; Tab (Shift+Tab) selects the next (previous) field,
	/// Return ends the session at $end$, Escape (Cancel) ends it where the caret is. The fields
	/// follow the edits, and are framed while the session runs.
	/// </summary>
	public class IntelliPromptCodeSnippets
	{
		class Field
		{
			public int Start, Length;
		}

		SyntaxEditor m_editor;
		Document m_document;
		List<Field> m_fields;
		Field m_end;
		int m_current;
		ListPopup m_picker = new ListPopup();
		List<CodeSnippet> m_choices;
		int m_pickOffset;

		internal IntelliPromptCodeSnippets(SyntaxEditor editor)
		{
			m_editor = editor;
			m_picker.ItemClicked += (index, pick) =>
			{
				m_picker.SelectedIndex = index;
				if (pick)
					Pick();
			};
		}

		public bool IsActive { get { return m_fields != null; } }

		public void Activate(CodeSnippet snippet, int offset, int length)
		{
			Cancel();
			List<Field> fields = new List<Field>();
			Field end = null;
			StringBuilder text = new StringBuilder();
			string[] parts = snippet.Code.Split('$');
			for (int i = 0; i < parts.Length; i++)
			{
				if (i % 2 == 0 || i == parts.Length - 1)
				{
					text.Append(i % 2 == 0 ? parts[i] : "$" + parts[i]);
					continue;
				}
				string name = parts[i], value;
				if (name.Length == 0)
					text.Append('$');
				else if (name == "end")
					end = new Field { Start = offset + text.Length };
				else if (name != "selected")
				{
					value = snippet.Defaults.TryGetValue(name, out value) ? value : name;
					fields.Add(new Field { Start = offset + text.Length, Length = value.Length });
					text.Append(value);
				}
			}
			m_editor.SelectedView.Replace(offset, offset + length, text.ToString());
			if (fields.Count == 0)
			{
				int caret = end != null ? end.Start : offset + text.Length;
				m_editor.SelectedView.Selection.Select(caret, caret);
				return;
			}
			m_fields = fields;
			m_end = end;
			m_document = m_editor.Document;
			m_document.TextChanged += Document_TextChanged;
			m_editor.Paint += Editor_Paint;
			SelectField(0);
		}

		public void Cancel()
		{
			if (m_fields == null)
				return;
			m_fields = null;
			m_document.TextChanged -= Document_TextChanged;
			m_editor.Paint -= Editor_Paint;
			m_editor.Invalidate();
		}

		void SelectField(int index)
		{
			m_current = (index + m_fields.Count) % m_fields.Count;
			Field field = m_fields[m_current];
			m_editor.SelectedView.Selection.Select(field.Start, field.Start + field.Length);
			m_editor.SelectedView.ScrollToCaret();
		}

		// A change before a field moves it, one inside it (or at its ends) resizes it; a change
		// across a field's edge ends the session.
		void Document_TextChanged(object sender, DocumentModificationEventArgs e)
		{
			int removedEnd = e.Offset + e.RemovedLength, delta = e.InsertedLength - e.RemovedLength;
			foreach (Field field in m_end != null ? m_fields.Concat(new[] { m_end }) : m_fields)
			{
				if (e.Offset < field.Start && removedEnd <= field.Start)
					field.Start += delta;
				else if (e.Offset >= field.Start && removedEnd <= field.Start + field.Length)
					field.Length += delta;
				else if (e.Offset < field.Start + field.Length)
				{
					Cancel();
					return;
				}
			}
		}

		void Editor_Paint(object sender, PaintEventArgs e)
		{
			for (int i = 0; i < m_fields.Count; i++)
			{
				Rectangle start = m_editor.SelectedView.GetCharacterBounds(m_fields[i].Start);
				Rectangle end = m_editor.SelectedView.GetCharacterBounds(m_fields[i].Start + m_fields[i].Length);
				e.Graphics.DrawRectangle(i == m_current ? Pens.Blue : Pens.Gray, start.Left, start.Top, Math.Max(2, end.Left - start.Left), start.Height - 1);
			}
		}

		/// <summary>Lists the folder's snippets by title below the offset; the chosen one is activated there.</summary>
		public void ShowInsertSnippetPopup(int offset, string title, CodeSnippetFolder folder, CodeSnippetTypes types)
		{
			m_choices = folder.Snippets;
			if (m_choices.Count == 0)
				return;
			m_pickOffset = offset;
			m_picker.SetItems(m_choices.ConvertAll(snippet => new KeyValuePair<string, int>(snippet.Title, -1)));
			Rectangle bounds = m_editor.SelectedView.GetCharacterBounds(offset);
			m_picker.ShowAt(m_editor, new Point(bounds.Left, bounds.Bottom), bounds.Height);
		}

		void Pick()
		{
			m_picker.Visible = false;
			Activate(m_choices[m_picker.SelectedIndex], m_pickOffset, 0);
		}

		internal bool HandleKey(Keys keyData)
		{
			if (m_picker.Visible)
			{
				if (keyData == Keys.Up || keyData == Keys.Down)
					m_picker.SelectedIndex += keyData == Keys.Up ? -1 : 1;
				else if (keyData == Keys.Return || keyData == Keys.Tab)
					Pick();
				else
				{
					m_picker.Visible = false;
					return keyData == Keys.Escape;
				}
				return true;
			}
			if (!IsActive)
				return false;
			switch (keyData)
			{
				case Keys.Tab:
				case Keys.Shift | Keys.Tab:
					SelectField(m_current + (keyData == Keys.Tab ? 1 : -1));
					return true;
				case Keys.Return:
					Field end = m_end;
					Cancel();
					if (end != null)
						m_editor.SelectedView.Selection.Select(end.Start, end.Start);
					return true;
				case Keys.Escape:
					Cancel();
					return true;
			}
			return false;
		}

		/// <summary>The editor lost the focus or was clicked: the pick list closes.</summary>
		internal void ClosePicker()
		{
			m_picker.Visible = false;
		}
	}
}
