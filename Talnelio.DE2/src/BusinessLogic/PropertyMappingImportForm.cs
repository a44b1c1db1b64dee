/*
 * Keeps the import dialog's three checkboxes in step with stored Options: the constructor loads
 * them, the report box saves on every change, and closing saves all three. Callers read the public
 * properties for the chosen settings.
 */
using Talnelio.Common;

using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
	#region Import
	public partial class PropertyMappingImportForm : MappingImportForm
	{
		public PropertyMappingImportForm()
		{
			InitializeComponent();
			// Setting Checked here raises CheckedChanged when the value differs, which writes the
			// same value straight back to Options.
			checkBox_ShowImportReport.Checked = Options.OptionShowPropertyMappingReport;

			checkBoxAutoAddMissing.Checked = Options.OptionPropertyMapping_AddMissing;
			checkBoxOverwriteExisting.Checked = Options.OptionPropertyMapping_Overwrite;
		}

		public bool AutoAddMissingProperties { get { return checkBoxAutoAddMissing.Checked; } }
		public bool ShowImportReport { get { return checkBox_ShowImportReport.Checked; } }

		private void checkBox_ShowImportReport_CheckedChanged(object sender, System.EventArgs e)
		{
			Options.OptionShowPropertyMappingReport = checkBox_ShowImportReport.Checked;
		}

		/// <summary>
		/// Runs on every close, whatever the dialog result, so choices persist.
		/// </summary>
		private void PropertyMappingImportForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			Options.OptionShowPropertyMappingReport = checkBox_ShowImportReport.Checked;

			Options.OptionPropertyMapping_AddMissing = checkBoxAutoAddMissing.Checked;
			Options.OptionPropertyMapping_Overwrite = checkBoxOverwriteExisting.Checked;
		}
	}
	#endregion //Import
}
