using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.Security;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Shows a site's permission levels and lets the user add one (copying the permissions of a
	/// chosen level), rename or redescribe one, or remove one that is not built in. The changes
	/// are handed back as added, removed and modified roles, with the edited copy of each
	/// modified role in Modifications.
	/// </summary>
	public class PermissionsLevelForm : Form
	{
		private readonly ListBox listBoxRoles = new ListBox();
		private readonly List<SecurityRole> _roles;

		public List<SecurityRole> AddedRoles { get; private set; }
		public List<SecurityRole> RemovedRoles { get; private set; }
		public List<SecurityRole> ModifiedRoles { get; private set; }
		public Dictionary<SecurityRole, SecurityRole> Modifications { get; private set; }

		public PermissionsLevelForm(SPS2003Site site)
		{
			AddedRoles = new List<SecurityRole>();
			RemovedRoles = new List<SecurityRole>();
			ModifiedRoles = new List<SecurityRole>();
			Modifications = new Dictionary<SecurityRole, SecurityRole>();
			_roles = site.InfoStore.InfoStoreSecurity.GetRoles(site).Cast<SecurityRole>().Where(role => !role.IsDeleted).ToList();

			Text = "Permission Levels - " + site.DisplayName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 300);

			listBoxRoles.Location = new Point(12, 12);
			listBoxRoles.Size = new Size(300, 276);
			listBoxRoles.Format += (sender, e) => e.Value = RoleCaption((SecurityRole)e.ListItem);
			Controls.Add(listBoxRoles);

			AddButton("Add...", 12, OnAdd);
			AddButton("Edit...", 42, OnEdit);
			AddButton("Remove", 72, OnRemove);
			Button ok = AddButton("OK", 228, (sender, e) => { DialogResult = DialogResult.OK; });
			Button cancel = AddButton("Cancel", 258, (sender, e) => { DialogResult = DialogResult.Cancel; });
			AcceptButton = ok;
			CancelButton = cancel;

			RefreshList();
		}

		private Button AddButton(string text, int top, EventHandler onClick)
		{
			var button = new Button { Text = text, Location = new Point(324, top), Width = 84 };
			button.Click += onClick;
			Controls.Add(button);
			return button;
		}

		private string RoleCaption(SecurityRole role)
		{
			SecurityRole edited;
			if (Modifications.TryGetValue(role, out edited))
				role = edited;
			return string.IsNullOrEmpty(role.Description) ? role.Name : role.Name + " - " + role.Description;
		}

		private void RefreshList()
		{
			listBoxRoles.Items.Clear();
			listBoxRoles.Items.AddRange(_roles.Cast<object>().ToArray());
		}

		private void OnAdd(object sender, EventArgs e)
		{
			var copyFrom = listBoxRoles.SelectedItem as SecurityRole;
			string name, description;
			if (!AskNameAndDescription("New Permission Level", string.Empty, string.Empty, out name, out description))
				return;
			var role = new SecurityRole(name, description, copyFrom != null ? copyFrom.Permissions.Cast<SecurityPermission>() : null);
			AddedRoles.Add(role);
			_roles.Add(role);
			RefreshList();
		}

		private void OnEdit(object sender, EventArgs e)
		{
			var role = listBoxRoles.SelectedItem as SecurityRole;
			if (role == null)
				return;

			SecurityRole edited;
			bool wasModified = Modifications.TryGetValue(role, out edited);
			SecurityRole current = wasModified ? edited : role;
			string name, description;
			if (!AskNameAndDescription("Edit Permission Level", current.Name, current.Description, out name, out description))
				return;

			if (AddedRoles.Contains(role))
			{
				role.Name = name;
				role.Description = description;
			}
			else
			{
				var modification = new SecurityRole(name, description, role.Permissions.Cast<SecurityPermission>()) { DisplayName = name };
				Modifications[role] = modification;
				if (!wasModified)
					ModifiedRoles.Add(role);
			}
			RefreshList();
		}

		private void OnRemove(object sender, EventArgs e)
		{
			var role = listBoxRoles.SelectedItem as SecurityRole;
			if (role == null)
				return;
			if (role.BuiltIn)
			{
				MessageBox.Show(this, "A built-in permission level cannot be removed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			_roles.Remove(role);
			if (AddedRoles.Remove(role))
			{
				RefreshList();
				return;
			}
			if (ModifiedRoles.Remove(role))
				Modifications.Remove(role);
			RemovedRoles.Add(role);
			RefreshList();
		}

		private bool AskNameAndDescription(string caption, string name, string description, out string newName, out string newDescription)
		{
			newName = newDescription = null;
			using (var dialog = new Form())
			{
				dialog.Text = caption;
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MaximizeBox = dialog.MinimizeBox = false;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ClientSize = new Size(360, 110);
				var textBoxName = new TextBox { Text = name, Location = new Point(100, 12), Width = 248 };
				var textBoxDescription = new TextBox { Text = description, Location = new Point(100, 42), Width = 248 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 76) };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 76) };
				dialog.Controls.AddRange(new Control[]
				{
					new Label { Text = "Name:", Location = new Point(12, 15), AutoSize = true }, textBoxName,
					new Label { Text = "Description:", Location = new Point(12, 45), AutoSize = true }, textBoxDescription,
					ok, cancel
				});
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;

				if (dialog.ShowDialog(this) != DialogResult.OK || textBoxName.Text.Trim().Length == 0)
					return false;
				if (_roles.Any(r => r.Name.Equals(textBoxName.Text.Trim(), StringComparison.OrdinalIgnoreCase) && r.Name != name))
				{
					MessageBox.Show(this, "A permission level with this name already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				newName = textBoxName.Text.Trim();
				newDescription = textBoxDescription.Text;
				return true;
			}
		}
	}
}
