using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// Asks, for each folder level, the name and type of the metadata property that takes the
	/// folder names of that level.
	/// </summary>
	public class AssignFoldersMetadataForm : Form
	{
		/// <summary>
		/// The property chosen for one level.
		/// </summary>
		public class FolderProperty
		{
			public string Name { get; set; }
			public PropertyType Type { get; set; }
		}

		private readonly List<TextBox> _names = new List<TextBox>();
		private readonly List<ComboBox> _types = new List<ComboBox>();
		private readonly ICollection<string> _existingNames;

		public AssignFoldersMetadataForm(int levels, ICollection<string> existingPropertyNames)
		{
			_existingNames = existingPropertyNames;
			Text = "Assign Folder Metadata";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;

			int y = 12;
			for (int i = 0; i < levels; i++)
			{
				var label = new Label { Text = "Level " + (i + 1) + ":", AutoSize = true, Location = new Point(12, y + 3) };
				var name = new TextBox { Text = "Folder Level " + (i + 1), Location = new Point(80, y), Width = 180 };
				var type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(270, y), Width = 120 };
				type.Items.Add(PropertyType.Choice);
				type.Items.Add(PropertyType.ShortText);
				type.SelectedIndex = 0;
				Controls.AddRange(new Control[] { label, name, type });
				_names.Add(name);
				_types.Add(type);
				y += 28;
			}

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(234, y + 8) };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(315, y + 8) };
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(402, y + 42);
			FormClosing += OnFormClosing;
		}

		/// <summary>
		/// Shows the form; returns one property per level, or null when cancelled.
		/// </summary>
		public List<FolderProperty> DisplayForm()
		{
			if (ShowDialog() != DialogResult.OK)
				return null;

			var result = new List<FolderProperty>();
			for (int i = 0; i < _names.Count; i++)
				result.Add(new FolderProperty { Name = _names[i].Text.Trim(), Type = (PropertyType)_types[i].SelectedItem });
			return result;
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;

			// Each name must be given, be new to the property sets, and be used once.
			var seen = new HashSet<string>();
			foreach (TextBox name in _names)
			{
				string text = name.Text.Trim();
				if (text.Length == 0 || _existingNames.Contains(text) || !seen.Add(text))
				{
					MessageBox.Show(this, "Each level needs a new, unique property name.", Text);
					name.Focus();
					e.Cancel = true;
					return;
				}
			}
		}
	}
}
