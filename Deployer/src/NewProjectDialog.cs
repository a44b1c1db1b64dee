using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
	/// <summary>
	/// Asks for a project's name and location and, for a new project, for its source and target
	/// store types (the licensed ones can be chosen). The project gets a folder of its name under the
	/// location, holding the project file &lt;name&gt;.tde.
	/// </summary>
	public class NewProjectDialog : Form
	{
		private const string ProjectFileExtension = ".tde";

		private readonly TextBox _nameBox = new TextBox { Width = 300 };
		private readonly TextBox _locationBox = new TextBox { Width = 300 };
		private readonly CheckedListBox _sourceList;
		private readonly CheckedListBox _targetList;
		private readonly List<Type> _sourceTypes = new List<Type>();
		private readonly List<Type> _targetTypes = new List<Type>();

		/// <summary>Save as: name and location only.</summary>
		public NewProjectDialog(bool saveAs)
			: this(null, null)
		{
			Text = saveAs ? "Save Project As" : "New Project";
		}

		/// <summary>Each dictionary maps a store type to whether it is licensed.</summary>
		public NewProjectDialog(ListDictionary sourceStoreTypes, ListDictionary targetStoreTypes)
		{
			Text = "New Project";
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Project name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			layout.Controls.Add(_nameBox, 1, 0);
			layout.Controls.Add(new Label { Text = "Location:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			layout.Controls.Add(_locationBox, 1, 1);
			var browseButton = new Button { Text = "Browse..." };
			browseButton.Click += OnBrowseClick;
			layout.Controls.Add(browseButton, 2, 1);
			_locationBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			int row = 2;
			if (sourceStoreTypes != null)
			{
				_sourceList = CreateStoreList(sourceStoreTypes, _sourceTypes);
				layout.Controls.Add(new Label { Text = "Source:", AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top }, 0, row);
				layout.Controls.Add(_sourceList, 1, row++);
			}
			if (targetStoreTypes != null)
			{
				_targetList = CreateStoreList(targetStoreTypes, _targetTypes);
				layout.Controls.Add(new Label { Text = "Target:", AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top }, 0, row);
				layout.Controls.Add(_targetList, 1, row++);
			}

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "OK" };
			okButton.Click += OnOkClick;
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			layout.Controls.Add(buttons, 1, row);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.Add(layout);
		}

		/// <summary>The project file's full path.</summary>
		public string ProjectFullName { get; private set; }

		/// <summary>The project's own folder.</summary>
		public string ProjectFullFolder { get; private set; }

		public Type[] ProjectSourceStoreTypes
		{
			get { return CheckedTypes(_sourceList, _sourceTypes); }
		}

		public Type[] ProjectTargetStoreTypes
		{
			get { return CheckedTypes(_targetList, _targetTypes); }
		}

		private CheckedListBox CreateStoreList(ListDictionary storeTypes, List<Type> types)
		{
			var list = new CheckedListBox { Width = 300, Height = 120, CheckOnClick = true };
			foreach (DictionaryEntry entry in storeTypes)
			{
				var type = (Type)entry.Key;
				types.Add(type);
				list.Items.Add(DisplayName(type));
			}
			// Store types without a licence are listed but cannot be checked.
			list.ItemCheck += (sender, e) =>
			{
				if (e.NewValue == CheckState.Checked && !(bool)storeTypes[types[e.Index]])
					e.NewValue = CheckState.Unchecked;
			};
			return list;
		}

		private static string DisplayName(Type storeType)
		{
			string name = storeType.Name;
			return name.EndsWith("InfoStore") ? name.Substring(0, name.Length - "InfoStore".Length) : name;
		}

		private static Type[] CheckedTypes(CheckedListBox list, List<Type> types)
		{
			var result = new List<Type>();
			if (list != null)
			{
				foreach (int index in list.CheckedIndices)
					result.Add(types[index]);
			}
			return result.ToArray();
		}

		private void OnBrowseClick(object sender, EventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.SelectedPath = _locationBox.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					_locationBox.Text = dialog.SelectedPath;
			}
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			string name = _nameBox.Text.Trim();
			if (name.EndsWith(ProjectFileExtension, StringComparison.OrdinalIgnoreCase))
				name = name.Substring(0, name.Length - ProjectFileExtension.Length);
			string location = _locationBox.Text.Trim();
			string message = null;
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				message = "Please enter a valid project name.";
			else if (location.Length == 0 || location.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				message = "Please enter a valid location.";
			else if (_sourceList != null && ProjectSourceStoreTypes.Length == 0)
				message = "Please choose a source.";
			else if (_targetList != null && ProjectTargetStoreTypes.Length == 0)
				message = "Please choose a target.";
			if (message != null)
			{
				MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			ProjectFullFolder = Path.Combine(location, name);
			ProjectFullName = Path.Combine(ProjectFullFolder, name + ProjectFileExtension);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
