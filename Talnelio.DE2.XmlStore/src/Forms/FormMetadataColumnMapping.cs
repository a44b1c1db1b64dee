using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore.Forms
{
    /// <summary>
    /// Maps the columns of a metadata transformation file: a column whose header starts with "$"
    /// is a condition on a source property, picked from the loaded export's properties; any other
    /// column may get a default value.
    /// </summary>
    public class FormMetadataColumnMapping : Form
    {
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        public FormMetadataColumnMapping(IEnumerable<string> columnNames, Dictionary<string, InfoItemProperty> nameToProperty, string filename)
        {
            Text = Branding.ProductName + " - " + filename;
            Width = 600;
            Height = 400;
            _grid.Columns.Add("Column", "Column");
            _grid.Columns.Add("Value", "Source property / default value");
            _grid.Columns[0].ReadOnly = true;

            var sourceProperties = (nameToProperty?.Keys ?? Enumerable.Empty<string>()).OrderBy(x => x).ToArray();
            foreach (var column in columnNames)
            {
                int row = _grid.Rows.Add(column, null);
                if (column.StartsWith("$"))
                {
                    var cell = new DataGridViewComboBoxCell();
                    cell.Items.AddRange(sourceProperties);
                    _grid.Rows[row].Cells[1] = cell;
                }
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            ok.Click += Ok_Click;
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            CancelButton = cancel;
            Controls.Add(_grid);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Condition column ("$...") to the source property it reads.
        /// </summary>
        public Dictionary<string, string> SourceConditionMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Other columns to the default value they take.
        /// </summary>
        public Dictionary<string, string> DefaultValueMap { get; } = new Dictionary<string, string>();

        private void Ok_Click(object sender, EventArgs e)
        {
            _grid.EndEdit();
            SourceConditionMap.Clear();
            DefaultValueMap.Clear();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                var column = (string)row.Cells[0].Value;
                var value = row.Cells[1].Value as string;
                if (!column.StartsWith("$"))
                {
                    if (!string.IsNullOrEmpty(value))
                        DefaultValueMap[column] = value;
                    continue;
                }
                // Every condition column needs its source property.
                if (string.IsNullOrEmpty(value))
                {
                    MessageBox.Show(this, "Select the source property of column " + column + ".", Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                SourceConditionMap[column] = value;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
