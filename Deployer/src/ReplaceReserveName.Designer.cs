using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter.MessageBoxes;


namespace Talnelio.DE2
{
    public class ReplaceReserveName : Form
    {
        // Utilizzato per le operazioni di Progettazione guidate
        private IContainer components;

        private DataGridView _reserveNameDataGridView;
        private DataGridViewTextBoxColumn ReserveNames;
        private DataGridViewTextBoxColumn ReplaceWith;
        private Button buttonOk;
        private Button buttonCancel;
        private Label label1;

        public ReplaceReserveName()
        {
            this.InitializeComponent();
            
            //initialize the grid
            var mapping = Talnelio.Common.Options.OptionReserveNameMapping;
            foreach (var c in Talnelio.Common.InvalidCharsMap.ReserveName)
            {
                _reserveNameDataGridView.Rows.Add(new object[] { c.ToString(), mapping.GetMapping(c, true) });
            }
        }

        private void ReplaceReserveName_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                return;

            //validate
            foreach (DataGridViewRow row in _reserveNameDataGridView.Rows)
            {
                object value = row.Cells[0].Value;
                string name = value == null ? String.Empty : value.ToString();
                value = row.Cells[1].Value;
                string mapTo = value == null ? String.Empty : value.ToString();

                if (mapTo.Length > 0 && mapTo.Trim().Length == 0)
                {
                    ((Talnelio.Common.MessageBoxes.MessageBoxManager)Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance).Show(this, "White space characters are not allowed for replacing illegal characters.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
                
                if ((Talnelio.Common.InvalidCharsMap.ReserveName.Contains(mapTo.ToUpper())) || (mapTo.IndexOfAny(Talnelio.Common.InvalidCharsMap.InvalidChars) >= 0))
                {
                    ((Talnelio.Common.MessageBoxes.MessageBoxManager)Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance).Show(this, string.Format("Mapping of '{0}' contains invalid character '{1}'.", name.Replace("&", "&&"), mapTo.Replace("&","&&")), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
            }

            //save
            Talnelio.Common.InvalidCharsMap mapping = new Talnelio.Common.InvalidCharsMap();
            foreach (DataGridViewRow row in _reserveNameDataGridView.Rows)
            {
                object value = row.Cells[0].Value;
                string name = value == null ? String.Empty : value.ToString();
                if (string.IsNullOrEmpty(name)) continue;
                
                value = row.Cells[1].Value;
                string mapTo = value == null ? String.Empty : value.ToString();
                if (string.IsNullOrEmpty(mapTo)) continue;

                mapping.SetMapping(name, mapTo);
            }

            Talnelio.Common.Options.OptionReserveNameMapping = mapping;
        }

        private void _reserveNameDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCell cell = _reserveNameDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            string val = cell.Value == null ? String.Empty : cell.Value.ToString();

            if ((Talnelio.Common.InvalidCharsMap.ReserveName.Contains(val.ToUpper())) || (val.IndexOfAny(Talnelio.Common.InvalidCharsMap.InvalidChars) >= 0))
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
            _reserveNameDataGridView = new DataGridView();
            ReserveNames = new DataGridViewTextBoxColumn();
            ReplaceWith = new DataGridViewTextBoxColumn();
            label1 = new Label();
            buttonCancel = new Button();
            buttonOk = new Button();
            ((System.ComponentModel.ISupportInitialize)(_reserveNameDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _reserveNameDataGridView
            // 
            _reserveNameDataGridView.AllowUserToAddRows = false;
            _reserveNameDataGridView.AllowUserToDeleteRows = false;
            _reserveNameDataGridView.AllowUserToResizeColumns = false;
            _reserveNameDataGridView.AllowUserToResizeRows = false;
            _reserveNameDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _reserveNameDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            ReserveNames,
            ReplaceWith});
            _reserveNameDataGridView.Location = new System.Drawing.Point(12, 41);
            _reserveNameDataGridView.MultiSelect = false;
            _reserveNameDataGridView.Name = "_reserveNameDataGridView";
            _reserveNameDataGridView.RowHeadersVisible = false;
            _reserveNameDataGridView.Size = new System.Drawing.Size(311, 277);
            _reserveNameDataGridView.TabIndex = 4;
            _reserveNameDataGridView.CellEndEdit += new DataGridViewCellEventHandler(_reserveNameDataGridView_CellEndEdit);
            // 
            // ReserveNames
            // 
            ReserveNames.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            ReserveNames.FillWeight = 50F;
            ReserveNames.HeaderText = "Reserve Names";
            ReserveNames.Name = "ReserveNames";
            ReserveNames.ReadOnly = true;
            ReserveNames.Resizable = DataGridViewTriState.False;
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
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(121, 13);
            label1.TabIndex = 7;
            label1.Text = "Invalid Reserve Name : ";
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(248, 334);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            buttonOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(167, 334);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 5;
            buttonOk.Text = "&OK";
            buttonOk.UseVisualStyleBackColor = true;
            // 
            // ReplaceReserveName
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(335, 373);
            Controls.Add(_reserveNameDataGridView);
            Controls.Add(label1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "ReplaceReserveName";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Replace Reserve Name";
            FormClosing += new FormClosingEventHandler(ReplaceReserveName_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(_reserveNameDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
 

        #endregion
    }
}
