using System.Windows.Forms;

namespace ProgrammingSupport
{
	/// <summary>
	/// The settings dialog: ShowDialog lets the user change the styles and settings, and
	/// ApplySettings hands them to the manager. Until the dialog is built it has no fields and
	/// applies nothing.
	/// </summary>
	public class SynEditSettingsForm : Form
	{
		public void ApplySettings()
		{
		}
	}
}
