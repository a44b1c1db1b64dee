using System.Windows.Forms;

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Asks for the name and location of a new file-system root, with the same checks and date
	/// filters as the HyperWave root dialog; the HyperWave properties choices are not shown.
	/// </summary>
	public class NewFileSystemRootForm : NewHyperWaveRootForm
	{
		public NewFileSystemRootForm(FileSystemInfoStore infoStore)
			: base(infoStore)
		{
			Text = "Add File System Root";
			foreach (string name in new[] { "checkBoxHideInternalProperties", "checkBoxOverwriteFSProperties" })
				foreach (Control control in Controls.Find(name, true))
					control.Visible = false;
		}
	}
}
