/*
 * Builds a settings dialog over the manager's highlighting categories and the object returned by
 * its settings' clone. Each tree node carries a category or a style in its Tag. Selecting a node
 * loads that object's values into the controls while m_loading is set. Later control edits go back
 * into the selected object and refresh the preview. ApplySettings builds a new category collection
 * with the picked font, and hands it and the settings object to the manager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProgrammingSupport
{
	/// <summary>
	/// The settings dialog. It edits copies of the manager's highlighting categories and settings:
	/// the base font, the colours, bold, italic and underline of each style or of a whole
	/// category, with a preview, and the settings in a property grid. ApplySettings hands the
	/// copies to the manager, which updates the open editors.
	/// </summary>
	public class SynEditSettingsForm : Form
	{
		/// <summary>
		/// The tree nodes tag the objects of this collection, and style_Changed writes into those
		/// same objects, so edits reach them before ApplySettings runs.
		/// </summary>
		LanguageHighlightingCategoryCollection m_hcc;
		MiscSettings m_settings;
		/// <summary>
		/// The Tag of the selected node, which is either a LanguageHighlightingCategory or a
		/// LanguageHighlightingStyle; it stays null until a node is selected, and style_Changed
		/// ignores edits until then.
		/// </summary>
		object m_current;
		/// <summary>
		/// Set while styles_AfterSelect fills the controls, whose change events would otherwise
		/// write the half-loaded values back into the selection.
		/// </summary>
		bool m_loading;

		ComboBox m_fontFamily = new ComboBox();
		NumericUpDown m_fontSize = new NumericUpDown();
		TreeView m_styles = new TreeView();
		ColorButton m_foreColor = new ColorButton();
		ColorButton m_backColor = new ColorButton();
		CheckBox m_bold = new CheckBox();
		CheckBox m_italic = new CheckBox();
		CheckBox m_underline = new CheckBox();
		Label m_preview = new Label();
		PropertyGrid m_grid = new PropertyGrid();

		public SynEditSettingsForm()
		{
			SynEditControlManagerImpl manager = SynEditControlManagerImpl.Singleton();
			m_hcc = manager.LanguageHCC;
			// The property grid edits the object clone returns; manager.Settings is assigned only
			// in ApplySettings.
			m_settings = manager.Settings.clone();

			Text = "Editor Settings";
			ClientSize = new Size(520, 420);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;

			TabControl tabs = new TabControl();
			tabs.SetBounds(8, 8, 504, 370);
			TabPage highlighting = new TabPage("Highlighting");
			TabPage settings = new TabPage("Settings");
			tabs.TabPages.Add(highlighting);
			tabs.TabPages.Add(settings);
			Controls.Add(tabs);

			// The base font.
			AddLabel(highlighting, "Font:", 8, 12);
			m_fontFamily.SetBounds(80, 8, 250, 21);
			m_fontFamily.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (FontFamily family in FontFamily.Families)
			{
				int index = m_fontFamily.Items.Add(new SyntaxEditorFontFamily(family));
				// Families are matched by name; if none matches, SelectedIndex stays -1 and
				// ApplySettings keeps the current base font family.
				if (family.Name == m_hcc.BaseFont.Font.FontFamily.Name)
					m_fontFamily.SelectedIndex = index;
			}
			highlighting.Controls.Add(m_fontFamily);
			AddLabel(highlighting, "Size:", 340, 12);
			m_fontSize.SetBounds(390, 8, 60, 21);
			m_fontSize.Minimum = 6;
			m_fontSize.Maximum = 32;
			m_fontSize.DecimalPlaces = 1;
			// The base font size must lie between Minimum and Maximum, 6 to 32, since setting
			// Value outside that range throws.
			m_fontSize.Value = (decimal)m_hcc.BaseFont.Font.Size;
			highlighting.Controls.Add(m_fontSize);

			// The categories with their styles.
			m_styles.SetBounds(8, 40, 230, 290);
			m_styles.HideSelection = false;
			for (int i = 0; i < m_hcc.Count; ++i)
			{
				TreeNode categoryNode = m_styles.Nodes.Add(m_hcc[i].Name);
				categoryNode.Tag = m_hcc[i];
				for (int j = 0; j < m_hcc[i].Count; ++j)
				{
					// Style nodes are children of their category node, which style_Changed relies
					// on to find a style's category through Parent.Tag.
					categoryNode.Nodes.Add(m_hcc[i][j].ToString()).Tag = m_hcc[i][j];
				}
			}
			m_styles.ExpandAll();
			m_styles.AfterSelect += new TreeViewEventHandler(styles_AfterSelect);
			highlighting.Controls.Add(m_styles);

			// The selected style or category.
			AddLabel(highlighting, "Foreground:", 250, 44);
			m_foreColor.SetBounds(330, 40, 160, 21);
			m_foreColor.ColorChanged += new EventHandler(style_Changed);
			highlighting.Controls.Add(m_foreColor);
			AddLabel(highlighting, "Background:", 250, 74);
			m_backColor.SetBounds(330, 70, 160, 21);
			m_backColor.ColorChanged += new EventHandler(style_Changed);
			highlighting.Controls.Add(m_backColor);
			AddCheckBox(highlighting, m_bold, "Bold", 104);
			AddCheckBox(highlighting, m_italic, "Italic", 128);
			AddCheckBox(highlighting, m_underline, "Underline", 152);
			m_preview.SetBounds(250, 190, 240, 60);
			m_preview.BorderStyle = BorderStyle.FixedSingle;
			m_preview.TextAlign = ContentAlignment.MiddleCenter;
			highlighting.Controls.Add(m_preview);

			// The settings, by the categories and descriptions MiscSettings gives them.
			m_grid.Dock = DockStyle.Fill;
			m_grid.SelectedObject = m_settings;
			settings.Controls.Add(m_grid);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(352, 388, 75, 23);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(437, 388, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;

			if (m_styles.Nodes.Count > 0)
			{
				// Setting SelectedNode raises AfterSelect, so the last category is loaded into the
				// controls and the preview before the dialog shows.
				m_styles.SelectedNode = m_styles.Nodes[m_styles.Nodes.Count - 1];
			}
		}

		static void AddLabel(Control parent, string text, int x, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Location = new Point(x, y);
			parent.Controls.Add(label);
		}

		void AddCheckBox(Control parent, CheckBox checkBox, string text, int y)
		{
			checkBox.Text = text;
			checkBox.SetBounds(330, y, 160, 20);
			// Mono raises only CheckedChanged when Checked is set, only CheckStateChanged for the undecided state.
			checkBox.CheckedChanged += new EventHandler(style_Changed);
			// On a runtime that raises both events, style_Changed runs twice with the same values.
			checkBox.CheckStateChanged += new EventHandler(style_Changed);
			parent.Controls.Add(checkBox);
		}

		/// <summary>
		/// Shows the selected style, or the category: its values where all its styles agree,
		/// else no colour and an undecided check.
		/// </summary>
		void styles_AfterSelect(object sender, TreeViewEventArgs e)
		{
			m_current = e.Node.Tag;
			m_loading = true;
			LanguageHighlightingCategory category = m_current as LanguageHighlightingCategory;
			bool isCategory = category != null;
			// Only a category can show the undecided state; a style's check boxes stay two-state,
			// so its bool values map straight from Checked.
			m_bold.ThreeState = m_italic.ThreeState = m_underline.ThreeState = isCategory;
			if (isCategory)
			{
				m_foreColor.Color = category.foreColor;
				m_backColor.Color = category.backColor;
				m_bold.CheckState = category.bold;
				m_italic.CheckState = category.italic;
				m_underline.CheckState = category.underline;
			}
			else
			{
				LanguageHighlightingStyle style = (LanguageHighlightingStyle)m_current;
				m_foreColor.Color = style.foreColor;
				m_backColor.Color = style.backColor;
				m_bold.Checked = style.bold;
				m_italic.Checked = style.italic;
				m_underline.Checked = style.underline;
			}
			m_foreColor.Reset(false);
			m_backColor.Reset(true);
			m_loading = false;
			UpdatePreview();
		}

		/// <summary>
		/// Puts an edit into the selected style, or into every style of the selected category; an
		/// edited style then updates its category.
		/// </summary>
		void style_Changed(object sender, EventArgs e)
		{
			if (m_loading || m_current == null)
			{
				return;
			}
			LanguageHighlightingCategory category = m_current as LanguageHighlightingCategory;
			if (category != null)
			{
				category.foreColor = m_foreColor.Color;
				category.backColor = m_backColor.Color;
				category.bold = m_bold.CheckState;
				category.italic = m_italic.CheckState;
				category.underline = m_underline.CheckState;
			}
			else
			{
				LanguageHighlightingStyle style = (LanguageHighlightingStyle)m_current;
				style.foreColor = m_foreColor.Color;
				style.backColor = m_backColor.Color;
				style.bold = m_bold.Checked;
				style.italic = m_italic.Checked;
				style.underline = m_underline.Checked;
				// The selection is a style here, so its node's parent is the category node.
				category = (LanguageHighlightingCategory)m_styles.SelectedNode.Parent.Tag;
				category[category.IndexOf(style)] = style;
			}
			UpdatePreview();
		}

		void UpdatePreview()
		{
			LanguageHighlightingCategory category = m_current as LanguageHighlightingCategory;
			LanguageHighlightingStyle style = m_current as LanguageHighlightingStyle;
			FontStyle fontStyle = FontStyle.Regular;
			// An undecided check counts as off: a category whose styles are partly bold previews
			// in regular weight.
			if (m_bold.CheckState == CheckState.Checked)
			{
				fontStyle |= FontStyle.Bold;
			}
			if (m_italic.CheckState == CheckState.Checked)
			{
				fontStyle |= FontStyle.Italic;
			}
			if (m_underline.CheckState == CheckState.Checked)
			{
				fontStyle |= FontStyle.Underline;
			}
			// A category with styles shows its preview text; an empty category shows its name;
			// with nothing selected the text is empty.
			m_preview.Text = category != null ? (category.Count > 0 ? category.previewText : category.Name) : style != null ? style.previewText : "";
			// An empty foreground falls back to the system control text colour.
			m_preview.ForeColor = m_foreColor.Color.IsEmpty ? SystemColors.ControlText : m_foreColor.Color;
			// An empty or transparent background previews on the Background of the edited
			// settings, so a background changed in the grid shows at the next preview update.
			m_preview.BackColor = m_backColor.Color.IsEmpty || m_backColor.Color == Color.Transparent ? m_settings.Background : m_backColor.Color;
			// The preview uses the base font of m_hcc, not the family and size picked in the combo
			// box and spin box.
			m_preview.Font = new Font(m_hcc.BaseFont.Font, fontStyle);
		}

		/// <summary>
		/// Hands the edited categories, under the chosen base font, and the edited settings to the
		/// manager, which tells the open editors.
		/// </summary>
		public void ApplySettings()
		{
			SynEditControlManagerImpl manager = SynEditControlManagerImpl.Singleton();
			// With no family selected, the current base font family is kept.
			FontFamily family = m_fontFamily.SelectedItem != null ? ((SyntaxEditorFontFamily)m_fontFamily.SelectedItem).m_fontFamily : m_hcc.BaseFont.Font.FontFamily;
			// The size comes from the spin box as a float, e.g. 10.5 gives a 10.5 point font.
			LanguageHighlightingCategoryCollection hcc = new LanguageHighlightingCategoryCollection(new DefaultFont(new Font(family, (float)m_fontSize.Value)));
			for (int i = 0; i < m_hcc.Count; ++i)
			{
				// The edited categories are added in their original order under the new base font.
				hcc.Add(m_hcc[i]);
			}
			manager.LanguageHCC = hcc;
			manager.Settings = m_settings;
		}
	}
}
