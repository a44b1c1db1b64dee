using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003.Wizards
{
	/// <summary>
	/// Tells the user which columns of the target content type are created under other names
	/// (old name, new name); OK goes on with the renames, Cancel stays on the mapping step.
	/// </summary>
	public class ContentTypeRenamedColumnInfo : Form
	{
		public ContentTypeRenamedColumnInfo(IDictionary<string, string> renamedColumns)
		{
			Text = "Renamed Columns";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 300);

			var label = new Label
			{
				Text = "These columns already exist in the target with another type and are created under new names:",
				Location = new Point(12, 9),
				Size = new Size(436, 32)
			};
			var list = new ListView
			{
				View = View.Details,
				FullRowSelect = true,
				Location = new Point(12, 44),
				Size = new Size(436, 212)
			};
			list.Columns.Add("Column", 210);
			list.Columns.Add("Created as", 210);
			foreach (KeyValuePair<string, string> pair in renamedColumns)
			{
				list.Items.Add(new ListViewItem(new[] { pair.Key, pair.Value }));
			}
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(292, 266), Size = new Size(75, 23) };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, 266), Size = new Size(75, 23) };
			Controls.AddRange(new Control[] { label, list, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
