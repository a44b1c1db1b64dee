using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2
{
    public class ReplaceIllegalCharsForm : Form
    {
        // Utilizzato per le operazioni di Progettazione guidate
        private IContainer components;

        private DataGridView _illegalCarsDataGridView;
        private DataGridViewTextBoxColumn IllegalchariSharePoint;
        private DataGridViewTextBoxColumn ReplaceWith;
        private Button buttonOk;
        private Button buttonCancel;
        private Label label1;

        public ReplaceIllegalCharsForm()
        {
            this.InitializeComponent();
            
            //initialize the grid
            var mapping = Talnelio.Common.Options.OptionInvalidCharsMapping;
            foreach (var c in Talnelio.Common.InvalidCharsMap.InvalidChars)
            {
                _illegalCarsDataGridView.Rows.Add(new object[] { c.ToString(), mapping.GetMapping(c,true) });
            }
            _illegalCarsDataGridView.Rows.Add(new object[] { "Others", mapping.OthersMapping });
        }

        private void ReplaceIllegalCharsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != System.Windows.Forms.DialogResult.OK)
                return;
            
            //validate
            foreach (DataGridViewRow row in _illegalCarsDataGridView.Rows)
            {
                object value = row.Cells[0].Value;
                string name = value == null ? String.Empty : value.ToString();
                value = row.Cells[1].Value;
                string mapTo = value == null ? String.Empty : value.ToString();

                if (mapTo.Length > 0 && mapTo.Trim().Length == 0)
                {
                    MessageBoxes.MessageBoxManager.Instance.Show(this, "White space characters are not allowed for replacing illegal characters.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }

                if (name == "Others" && string.IsNullOrEmpty(mapTo))
                {
                    MessageBoxes.MessageBoxManager.Instance.Show(this, "'Others' value must be mapped", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }

                if (mapTo.IndexOfAny(Talnelio.Common.InvalidCharsMap.InvalidChars) >= 0)
                {
                    MessageBoxes.MessageBoxManager.Instance.Show(this, string.Format("Mapping of '{0}' contains invalid characters.", name.Replace("&", "&&")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
            }

            //save
            Talnelio.Common.InvalidCharsMap mapping = new Talnelio.Common.InvalidCharsMap();
            foreach (DataGridViewRow row in _illegalCarsDataGridView.Rows)
            {
                object value = row.Cells[0].Value;
                string name = value == null ? String.Empty : value.ToString();
                if (string.IsNullOrEmpty(name)) continue;
                
                value = row.Cells[1].Value;
                string mapTo = value == null ? String.Empty : value.ToString();
                if (string.IsNullOrEmpty(mapTo)) continue;
                
                if (name == "Others")
                {
                    mapping.OthersMapping = mapTo;
                }
                else
                {
                    mapping.SetMapping(name, mapTo);
                }
            }

            Talnelio.Common.Options.OptionInvalidCharsMapping = mapping;
        }

        private void _illegalCarsDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = _illegalCarsDataGridView.Rows[e.RowIndex];
            DataGridViewCell cell = row.Cells[e.ColumnIndex];
            string val = cell.Value == null ? String.Empty : cell.Value.ToString();

            if (row.Cells[0].Value == "Others" && string.IsNullOrEmpty(val))
            {
                cell.ErrorText = "'Others' value must be mapped";
                return;
            }

            if (val.IndexOfAny(Talnelio.Common.InvalidCharsMap.InvalidChars) >= 0)
            {
                cell.ErrorText = "Mapping cannot contain invalid characters";
                return;
            }

            cell.ErrorText = String.Empty;
        }

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Informazioni generate da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            _illegalCarsDataGridView = new DataGridView();
            buttonOk = new Button();
            buttonCancel = new Button();
            label1 = new Label();
            IllegalchariSharePoint = new DataGridViewTextBoxColumn();
            ReplaceWith = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(_illegalCarsDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _illegalCarsDataGridView
            // 
            _illegalCarsDataGridView.AllowUserToAddRows = false;
            _illegalCarsDataGridView.AllowUserToDeleteRows = false;
            _illegalCarsDataGridView.AllowUserToResizeColumns = false;
            _illegalCarsDataGridView.AllowUserToResizeRows = false;
            _illegalCarsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _illegalCarsDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            IllegalchariSharePoint,
            ReplaceWith});
            _illegalCarsDataGridView.Location = new System.Drawing.Point(12, 45);
            _illegalCarsDataGridView.MultiSelect = false;
            _illegalCarsDataGridView.Name = "_illegalCarsDataGridView";
            _illegalCarsDataGridView.RowHeadersVisible = false;
            _illegalCarsDataGridView.Size = new System.Drawing.Size(311, 277);
            _illegalCarsDataGridView.TabIndex = 0;
            _illegalCarsDataGridView.CellEndEdit += new DataGridViewCellEventHandler(_illegalCarsDataGridView_CellEndEdit);
            // 
            // buttonOk
            // 
            buttonOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(167, 338);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 1;
            buttonOk.Text = "&OK";
            buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(248, 338);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 19);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(102, 13);
            label1.TabIndex = 3;
            label1.Text = "Invalid chars table : ";
            // 
            // IllegalchariSharePoint
            // 
            IllegalchariSharePoint.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            IllegalchariSharePoint.FillWeight = 50F;
            IllegalchariSharePoint.HeaderText = "Invalid char in SharePoint";
            IllegalchariSharePoint.Name = "IllegalchariSharePoint";
            IllegalchariSharePoint.ReadOnly = true;
            IllegalchariSharePoint.Resizable = DataGridViewTriState.False;
            // 
            // ReplaceWith
            // 
            ReplaceWith.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle1.NullValue = "<Empty>";
            ReplaceWith.DefaultCellStyle = dataGridViewCellStyle1;
            ReplaceWith.FillWeight = 50F;
            ReplaceWith.HeaderText = "Replace with";
            ReplaceWith.Name = "ReplaceWith";
            ReplaceWith.Resizable = DataGridViewTriState.False;
            // 
            // ReplaceIllegalCharsForm
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(335, 373);
            Controls.Add(label1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(_illegalCarsDataGridView);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReplaceIllegalCharsForm";
            SizeGripStyle = SizeGripStyle.Show;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Replace Illegal Chars";
            FormClosing += new FormClosingEventHandler(ReplaceIllegalCharsForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(_illegalCarsDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
