using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Imports directory users into the store from a CSV file (one user name in the first column
	/// of each row, no header, as ImportADUsersCommand reads it) and exports the store's directory
	/// users to a file of the same form.
	/// </summary>
	public class ImportExportUsersFrom : Form
	{
		private readonly InfoStore _infoStore;

		public ImportExportUsersFrom(InfoStore infoStore)
		{
			_infoStore = infoStore;

			Text = "Import/Export Active Directory Users";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 110);

			Controls.Add(new Label { Text = "Users are read from and written to CSV files with one user name per row.", Location = new Point(12, 12), Size = new Size(336, 32) });
			var import = new Button { Text = "Import...", Location = new Point(12, 70), Width = 100 };
			import.Click += OnImport;
			var export = new Button { Text = "Export...", Location = new Point(118, 70), Width = 100 };
			export.Click += OnExport;
			var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(273, 70) };
			Controls.AddRange(new Control[] { import, export, close });
			CancelButton = close;
		}

		private void OnImport(object sender, EventArgs e)
		{
			using (var dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				var command = new ImportADUsersCommand(_infoStore, dialog.FileName);
				if (command.Execute())
					MessageBox.Show(this, string.Format("{0} user(s) imported, {1} already existed.", command.ImporetedUsers, command.ExistingUsers),
						Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void OnExport(object sender, EventArgs e)
		{
			using (var dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", FileName = "Users.csv" })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				var users = _infoStore.InfoStoreSecurity.Entities.OfType<ADUser>().Select(user => user.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
				var csv = new StringBuilder();
				foreach (string name in users)
					csv.AppendLine("\"" + name.Replace("\"", "\"\"") + "\"");
				File.WriteAllText(dialog.FileName, csv.ToString(), Encoding.UTF8);
				MessageBox.Show(this, string.Format("{0} user(s) exported.", users.Count), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
	}
}
