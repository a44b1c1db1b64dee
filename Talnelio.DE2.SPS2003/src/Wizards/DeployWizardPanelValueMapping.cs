using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Wizards
{
	/// <summary>
	/// The value mapping step's panel: one row per source value with the target value chosen for
	/// it, the targets for the default and the empty source value, and whether unmapped sources
	/// are added as target values and unused target values removed. Mapping files hold one
	/// "source TAB target" line per mapped value, the default and empty rows under
	/// PropertyValueMapping's DefaultSource and EmptySource markers.
	/// </summary>
	public class DeployWizardPanelValueMapping : WizardPanel
	{
		private const string EmptyTargetText = "(Empty)";
		private const string OriginalTargetText = "(Original value)";

		private readonly InfoItemProperty _property;
		private readonly List<string> _sourceValues;
		private readonly List<string> _targetValues;
		private readonly IDictionary<string, string> _initialMapping;
		private readonly DataGridView _grid;
		private readonly DataGridViewComboBoxColumn _targetColumn;
		private readonly ComboBox _comboDefault;
		private readonly ComboBox _comboEmpty;
		private readonly CheckBox _checkAddUnmapped;
		private readonly CheckBox _checkRemoveDefaults;

		public DeployWizardPanelValueMapping(InfoItemProperty property, List<string> sourceValues, List<string> targetValues,
			string defaultTargetValue, string emptyTargetValue, IDictionary<string, string> initialMapping)
		{
			_property = property;
			_sourceValues = sourceValues ?? new List<string>();
			_targetValues = targetValues ?? new List<string>();
			_initialMapping = initialMapping ?? new Dictionary<string, string>();

			Size = new Size(560, 330);

			_grid = new DataGridView
			{
				Location = new Point(8, 8),
				Size = new Size(544, 214),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				EditMode = DataGridViewEditMode.EditOnEnter
			};
			var sourceColumn = new DataGridViewTextBoxColumn { HeaderText = "Source value", ReadOnly = true };
			_targetColumn = new DataGridViewComboBoxColumn { HeaderText = "Target value", FlatStyle = FlatStyle.Flat };
			_targetColumn.Items.Add("");
			foreach (string target in TargetChoices())
				_targetColumn.Items.Add(target);
			_grid.Columns.Add(sourceColumn);
			_grid.Columns.Add(_targetColumn);

			var labelDefault = new Label { Text = "Default value:", Location = new Point(8, 233), Size = new Size(100, 16), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			_comboDefault = new ComboBox { Location = new Point(112, 230), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			var labelEmpty = new Label { Text = "Empty value:", Location = new Point(8, 260), Size = new Size(100, 16), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			_comboEmpty = new ComboBox { Location = new Point(112, 257), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			foreach (ComboBox combo in new[] { _comboDefault, _comboEmpty })
			{
				combo.Items.Add("");
				foreach (string target in TargetChoices())
					combo.Items.Add(target);
			}
			_checkAddUnmapped = new CheckBox { Text = "Add unmapped source values as target values", Location = new Point(8, 284), Size = new Size(360, 18), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			_checkRemoveDefaults = new CheckBox { Text = "Remove target values no source is mapped to", Location = new Point(8, 306), Size = new Size(360, 18), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };

			Controls.AddRange(new Control[] { _grid, labelDefault, _comboDefault, labelEmpty, _comboEmpty, _checkAddUnmapped, _checkRemoveDefaults });

			foreach (string source in _sourceValues)
			{
				string target = null;
				if (initialMapping != null)
					initialMapping.TryGetValue(source, out target);
				_grid.Rows.Add(source, ToDisplay(target));
			}
			SelectTarget(_comboDefault, defaultTargetValue);
			SelectTarget(_comboEmpty, emptyTargetValue);
		}

		public override void Start()
		{
		}

		public override bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Mapped source values and their targets: the initial mapping's values the panel shows no
		/// row of, then the mapped rows; unmapped rows are left out.
		/// </summary>
		public IDictionary<string, string> Mapping
		{
			get
			{
				_grid.EndEdit();
				var mapping = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> pair in _initialMapping)
				{
					if (!_sourceValues.Contains(pair.Key))
						mapping[pair.Key] = pair.Value;
				}
				foreach (DataGridViewRow row in _grid.Rows)
				{
					string target = FromDisplay(row.Cells[1].Value as string);
					if (target != null)
						mapping[(string)row.Cells[0].Value] = target;
				}
				return mapping;
			}
		}

		public string DefaultTargetValue
		{
			get { return FromDisplay(_comboDefault.SelectedItem as string); }
		}

		public string EmptyTargetValue
		{
			get { return FromDisplay(_comboEmpty.SelectedItem as string); }
		}

		public bool AddUnmappedSourcesAsTargetValues
		{
			get { return _checkAddUnmapped.Checked; }
		}

		public bool RemoveDefaultTargetValues
		{
			get { return _checkRemoveDefaults.Checked; }
		}

		/// <summary>
		/// Source values with no target chosen.
		/// </summary>
		public List<string> UnmappedValues
		{
			get
			{
				IDictionary<string, string> mapping = Mapping;
				var unmapped = new List<string>();
				foreach (string source in _sourceValues)
				{
					if (!mapping.ContainsKey(source))
						unmapped.Add(source);
				}
				return unmapped;
			}
		}

		public void SaveMapping(string filename)
		{
			var text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in Mapping)
				text.Append(pair.Key).Append('\t').Append(pair.Value).AppendLine();
			if (DefaultTargetValue != null)
				text.Append(PropertyValueMapping.DefaultSource).Append('\t').Append(DefaultTargetValue).AppendLine();
			if (EmptyTargetValue != null)
				text.Append(PropertyValueMapping.EmptySource).Append('\t').Append(EmptyTargetValue).AppendLine();
			File.WriteAllText(filename, text.ToString(), Encoding.UTF8);
		}

		/// <summary>
		/// Reads a mapping file from the given line on: each line's target is set on the row of
		/// its source value (or on the default or empty value); sources the panel does not show
		/// are skipped.
		/// </summary>
		public void ValueMappingImportFile(int firstLine, string filename)
		{
			string[] lines = File.ReadAllLines(filename, Encoding.UTF8);
			for (int i = Math.Max(firstLine, 0); i < lines.Length; i++)
			{
				int tab = lines[i].IndexOf('\t');
				if (tab < 0)
					continue;
				string source = lines[i].Substring(0, tab);
				string target = lines[i].Substring(tab + 1);
				if (source == PropertyValueMapping.DefaultSource)
				{
					SelectTarget(_comboDefault, target);
					continue;
				}
				if (source == PropertyValueMapping.EmptySource)
				{
					SelectTarget(_comboEmpty, target);
					continue;
				}
				foreach (DataGridViewRow row in _grid.Rows)
				{
					if ((string)row.Cells[0].Value == source)
					{
						string display = ToDisplay(target);
						if (!_targetColumn.Items.Contains(display))
							_targetColumn.Items.Add(display);
						row.Cells[1].Value = display;
					}
				}
			}
		}

		private IEnumerable<string> TargetChoices()
		{
			yield return EmptyTargetText;
			yield return OriginalTargetText;
			foreach (string target in _targetValues)
				yield return target;
		}

		private void SelectTarget(ComboBox combo, string target)
		{
			string display = ToDisplay(target);
			if (!combo.Items.Contains(display))
				combo.Items.Add(display);
			combo.SelectedItem = display;
		}

		private static string ToDisplay(string target)
		{
			if (target == null)
				return "";
			if (target == PropertyValueMapping.MappedToEmpty)
				return EmptyTargetText;
			if (target == PropertyValueMapping.MappedToOriginal)
				return OriginalTargetText;
			return target;
		}

		private static string FromDisplay(string display)
		{
			if (string.IsNullOrEmpty(display))
				return null;
			if (display == EmptyTargetText)
				return PropertyValueMapping.MappedToEmpty;
			if (display == OriginalTargetText)
				return PropertyValueMapping.MappedToOriginal;
			return display;
		}
	}
}
