using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Summary description for EnumAndCustomValueSelector.
    /// </summary>
    public class EnumAndCustomValueSelector : Form
    {
        /// <summary>
        /// Form that lets the user pick one of a fixed list of values, and optionally type a custom
        /// value instead.
        /// </summary>
        private readonly string _enumTitle;
        private readonly bool _enableCustomValue;
        private RadioButton _radioCustomValue;
        private System.ComponentModel.Container components = null;
        private Button buttonCancel;
        private Button buttonOK;
        private RadioButton _radioEnum;
        private ComboBox comboBox1;
        private GroupBox groupBox1;
        private TextBox _txtCustomValue;

        /// <summary>
        /// Create a type selector for an enum type
        /// </summary>
        /// <param name="enumType">Enum.GetType</param>
        /// <param name="enumTitle">this will be displayed to users</param>
        public EnumAndCustomValueSelector(Type enumType, string enumTitle) : this(enumType, enumTitle, string.Empty)
        {
        }
        /// <summary>
        /// Create a type selector for an enum type, with some item in the list selected
        /// </summary>
        /// <param name="enumType">Enum.GetType</param>
        /// <param name="enumTitle">this will be displayed to users</param>
        /// <param name="selectedValue">Enum.ToString() of the value to select</param>
        public EnumAndCustomValueSelector(Type enumType, string enumTitle, string selectedValue) : this(enumType, enumTitle, selectedValue, false)
        {
        }
        /// <summary>
        /// Create a type selector for an enum type, with some item in the list selected
        /// </summary>
        /// <param name="enumType">Enum.GetType</param>
        /// <param name="enumTitle">this will be displayed to users</param>
        /// <param name="selectedValue">Enum.ToString() of the value to select</param>
        /// <param name="enableCustomValue">hide the list of values and give a custom value</param>
        public EnumAndCustomValueSelector(Type enumType, string enumTitle, string selectedValue, bool enableCustomValue) : this(Enum.GetNames(enumType), enumTitle, selectedValue, enableCustomValue)
        {
        }
        /// <summary>
        /// Create a type selector for an enum type, with some item in the list selected
        /// </summary>
        /// <param name="values">all possible values</param>
        /// <param name="enumTitle">this will be displayed to users</param>
        /// <param name="selectedValue">Enum.ToString() of the value to select</param>
        public EnumAndCustomValueSelector(string[] values, string enumTitle, string selectedValue)
            : this(values, enumTitle, selectedValue, false)
        {
        }
        /// <summary>
        /// Create a type selector for an enum type, with some item in the list selected
        /// </summary>
        /// <param name="values">all possible values</param>
        /// <param name="enumTitle">this will be displayed to users</param>
        /// <param name="selectedValue">Enum.ToString() of the value to select</param>
        /// <param name="enableCustomValue">hide the list of values and give a custom value</param>
        public EnumAndCustomValueSelector(string[] values, string enumTitle, string selectedValue, bool enableCustomValue)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // This must be set before the custom value controls are added, because SelectedValue
            // reads it to pick which control to return.
            _enableCustomValue = enableCustomValue;

            Text = enumTitle + " Selector";
            comboBox1.Items.AddRange(values);
            groupBox1.Text = enumTitle + ":";
            // The radio buttons and text box exist only in custom-value mode; otherwise these
            // fields stay null, and the handlers below check for that.
            if (enableCustomValue)
            {
                AddCustomValueControls();
            }
            // comboBox1 is a DropDownList, so a selectedValue that is not one of the items leaves
            // the selection empty.
            comboBox1.SuspendLayout();
            comboBox1.Text = selectedValue;
            comboBox1.ResumeLayout();
            _enumTitle = enumTitle;
        }

        private void AddCustomValueControls()
        {
            var rEnum = new RadioButton();
            groupBox1.Controls.Add(rEnum);
            // The radio button is placed first so its AutoSize width is known, and the combo box
            // is then moved and shrunk to keep its right edge. For example, a 100 px radio gives a
            // combo width of 222 - 106 = 116.
            rEnum.Location = new Point(groupBox1.Left + 10, 19);
            rEnum.CheckedChanged += radioEnum_CheckedChanged;
            rEnum.Text = "Default Values:";
            rEnum.AutoSize = true;
            comboBox1.Left = rEnum.Right + 6;
            comboBox1.Width = 222 - (rEnum.Width + 6);

            var rCustomValue = new RadioButton();
            groupBox1.Controls.Add(rCustomValue);
            rCustomValue.Location = new Point(groupBox1.Left + 10, comboBox1.Bottom + 10);
            rCustomValue.CheckedChanged += radioCustomValue_CheckedChanged;
            rCustomValue.Text = "Custom Value:";
            rCustomValue.AutoSize = true;

            var tbCustomValue = new TextBox();
            groupBox1.Controls.Add(tbCustomValue);
            tbCustomValue.Location = new Point(comboBox1.Left, comboBox1.Bottom + 10);

            _radioEnum = rEnum;
            _radioCustomValue = rCustomValue;
            _txtCustomValue = tbCustomValue;

            // Setting Checked fires the handlers, which need the fields above to be assigned
            // already.
            rEnum.Checked = true;
            rCustomValue.Checked = false;
            tbCustomValue.Enabled = false;

            // The group box and the form grow to fit the extra row, which keeps the
            // bottom-anchored buttons below it.
            groupBox1.Height = tbCustomValue.Bottom + 10;
            Height = groupBox1.Bottom + 70;
        }

        void radioCustomValue_CheckedChanged(object sender, EventArgs e)
        {
            _txtCustomValue.Enabled = _radioCustomValue.Checked;
        }

        void radioEnum_CheckedChanged(object sender, EventArgs e)
        {
            comboBox1.Enabled = _radioEnum.Checked;
        }

        #region properties
        /// <summary>
        /// Get the string as selected
        /// </summary>
        public string SelectedValue
        {
            get
            {
                // Without custom mode the radio fields are null, so the combo text is returned
                // directly.
                if (!_enableCustomValue)
                    return comboBox1.Text;

                if (_radioCustomValue != null && _radioCustomValue.Checked)
                    return _txtCustomValue.Text;

                return comboBox1.Text;
            }
        }
        #endregion

        private void TypeSelector_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // A null _radioEnum means list-only mode, where an empty selection is always
                // rejected.
                if ((_radioEnum == null || _radioEnum.Checked) && string.IsNullOrEmpty(comboBox1.Text))
                {
                    MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustSelectA", new object[] { _enumTitle.ToLower() });
                    // Cancelling the close keeps the dialog open, so an OK result never comes back
                    // with an empty value.
                    e.Cancel = true;
                }
                else if (_radioCustomValue != null && _radioCustomValue.Checked && string.IsNullOrEmpty(_txtCustomValue.Text))
                {
                    MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterA", new object[] { _enumTitle.ToLower() });
                    e.Cancel = true;
                }
            }
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(213, 81);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(132, 81);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(49, 19);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(222, 21);
            this.comboBox1.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(277, 59);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Values:";
            // 
            // EnumAndCustomValueSelector
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(300, 116);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnumAndCustomValueSelector";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Type Selector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TypeSelector_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
