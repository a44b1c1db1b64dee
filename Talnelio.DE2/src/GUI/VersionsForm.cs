using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// Shows the versions of an item, one row per version, in a VersionsGrid.
	/// </summary>
	public class VersionsForm : Form
	{
		private readonly VersionsGrid _grid;

		public VersionsForm(InfoItem item)
		{
			InfoStoreVisualManager manager = item.InfoStore.InfoProject.VisualContainer.GetVisualManager(item.InfoStore);
			_grid = new VersionsGrid(manager, item) { Dock = DockStyle.Fill };

			Text = "Versions of " + item.DisplayName;
			ClientSize = new Size(600, 300);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			Controls.Add(_grid);
		}
	}
}
