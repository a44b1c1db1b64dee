using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// The filter step's panel: conditions on the exporter's filter fields (a field, an operator, a value), met all
    /// together or any of them.
    /// </summary>
    public class WizardPanelFilter : WizardPanel
    {
        private readonly ComboBox _field = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 10, Top = 10, Width = 160 };
        private readonly ComboBox _condition = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 180, Top = 10, Width = 100 };
        private readonly TextBox _value = new TextBox { Left = 290, Top = 10, Width = 140 };
        private readonly ListBox _list = new ListBox { Left = 10, Top = 40, Width = 420, Height = 150 };
        private readonly CheckBox _oring = new CheckBox { Left = 10, Top = 200, Width = 300, Text = "Export the items that meet any of the filters" };
        private readonly List<PropertyValuePair> _filters = new List<PropertyValuePair>();

        public WizardPanelFilter(IEcmXmlStoreExporter exporter, WizardManager manager)
        {
            PropertySet fields = exporter.GetFilterFields();
            _field.Items.AddRange((fields == null ? new Property[0] : fields.Properties).Cast<object>().ToArray());
            _field.DisplayMember = "Title";
            _condition.Items.AddRange(Enum.GetValues(typeof(ConditionOperator)).Cast<object>().Distinct().ToArray());
            _oring.Enabled = exporter.SupportOrFilteringCondition;
            var add = new Button { Left = 440, Top = 9, Width = 70, Text = "Add" };
            add.Click += delegate
            {
                if (_field.SelectedItem == null || _condition.SelectedItem == null)
                    return;
                _filters.Add(new PropertyValuePair((Property)_field.SelectedItem, new FilterValue((ConditionOperator)_condition.SelectedItem, _value.Text)));
                ShowFilters();
            };
            var remove = new Button { Left = 440, Top = 40, Width = 70, Text = "Remove" };
            remove.Click += delegate
            {
                if (_list.SelectedIndex < 0)
                    return;
                _filters.RemoveAt(_list.SelectedIndex);
                ShowFilters();
            };
            Controls.AddRange(new Control[] { _field, _condition, _value, add, remove, _list, _oring });
        }

        private void ShowFilters()
        {
            _list.Items.Clear();
            foreach (var filter in _filters)
            {
                var value = (FilterValue)filter.Value;
                _list.Items.Add(filter.Property.Title + " " + value.Condition + " " + string.Join(", ", value.Values));
            }
        }

        public PropertyValuePair[] Filters
        {
            get { return _filters.ToArray(); }
            set
            {
                _filters.Clear();
                _filters.AddRange(value ?? new PropertyValuePair[0]);
                ShowFilters();
            }
        }

        public bool OringFilter
        {
            get { return _oring.Checked; }
            set { _oring.Checked = value; }
        }

        public override void Start()
        {
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}
