using System;
using System.Windows.Forms;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that picks a number between a minimum and a maximum. SelectedValue is an int, or a
    /// decimal when the dialog was opened with allowDecimals.
    /// </summary>
    public class NumericValueSelector : SelectorDialog
    {
        private readonly bool _allowDecimals;

        public NumericValueSelector(decimal value, bool allowDecimals, decimal minimum, decimal maximum)
        {
            InitializeComponent();
            _allowDecimals = allowDecimals;
            numericUpDownValue.DecimalPlaces = allowDecimals ? 2 : 0;
            numericUpDownValue.Minimum = minimum;
            numericUpDownValue.Maximum = maximum;
            // A value outside the range (such as a default of -1) opens at the nearest bound.
            numericUpDownValue.Value = Math.Max(minimum, Math.Min(maximum, value));
        }

        public object SelectedValue
        {
            get
            {
                if (_allowDecimals)
                    return numericUpDownValue.Value;
                return (int)numericUpDownValue.Value;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelValue = CreateLabel("labelValue", "Value:", 12, 15, 0);
            this.numericUpDownValue = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValue)).BeginInit();
            this.SuspendLayout();
            // 
            // numericUpDownValue
            // 
            this.numericUpDownValue.Location = new System.Drawing.Point(65, 12);
            this.numericUpDownValue.Name = "numericUpDownValue";
            this.numericUpDownValue.Size = new System.Drawing.Size(207, 20);
            this.numericUpDownValue.TabIndex = 1;
            // 
            // NumericValueSelector
            // 
            this.Controls.Add(this.numericUpDownValue);
            this.Controls.Add(this.labelValue);
            this.InitializeDialog("NumericValueSelector", "Value Editor", 284, 81, 2, true);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label labelValue;
        private NumericUpDown numericUpDownValue;
    }
}
