namespace Talnelio.DE2.BusinessLogic
{
    partial class InfoStoreFilterForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listBoxProperties = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioDateOnly = new System.Windows.Forms.RadioButton();
            this.radioDateAndTime = new System.Windows.Forms.RadioButton();
            this.labelDateTimeFormat = new System.Windows.Forms.Label();
            this.buttonAddCondition = new System.Windows.Forms.Button();
            this.buttonClearCondition = new System.Windows.Forms.Button();
            this.labelPropertyDesc = new System.Windows.Forms.Label();
            this.textBoxValue5 = new System.Windows.Forms.TextBox();
            this.textBoxValue4 = new System.Windows.Forms.TextBox();
            this.textBoxValue3 = new System.Windows.Forms.TextBox();
            this.textBoxValue2 = new System.Windows.Forms.TextBox();
            this.comboBoxOperator = new System.Windows.Forms.ComboBox();
            this.textBoxValue1 = new System.Windows.Forms.TextBox();
            this.dateTimePicker5 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker4 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker3 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.checkBoxFilterItemsWithoutFilteredProp = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxFilter = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonClearAll = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.textBoxValue6 = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxProperties
            // 
            this.listBoxProperties.HorizontalScrollbar = true;
            this.listBoxProperties.Location = new System.Drawing.Point(8, 32);
            this.listBoxProperties.Name = "listBoxProperties";
            this.listBoxProperties.Size = new System.Drawing.Size(168, 173);
            this.listBoxProperties.Sorted = true;
            this.listBoxProperties.TabIndex = 1;
            this.listBoxProperties.SelectedIndexChanged += new System.EventHandler(this.listBoxProperties_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioDateOnly);
            this.groupBox1.Controls.Add(this.radioDateAndTime);
            this.groupBox1.Controls.Add(this.labelDateTimeFormat);
            this.groupBox1.Controls.Add(this.buttonAddCondition);
            this.groupBox1.Controls.Add(this.buttonClearCondition);
            this.groupBox1.Controls.Add(this.labelPropertyDesc);
            this.groupBox1.Controls.Add(this.textBoxValue5);
            this.groupBox1.Controls.Add(this.textBoxValue4);
            this.groupBox1.Controls.Add(this.textBoxValue3);
            this.groupBox1.Controls.Add(this.textBoxValue2);
            this.groupBox1.Controls.Add(this.comboBoxOperator);
            this.groupBox1.Controls.Add(this.textBoxValue1);
            this.groupBox1.Controls.Add(this.dateTimePicker5);
            this.groupBox1.Controls.Add(this.dateTimePicker4);
            this.groupBox1.Controls.Add(this.dateTimePicker3);
            this.groupBox1.Controls.Add(this.dateTimePicker2);
            this.groupBox1.Controls.Add(this.dateTimePicker1);
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Controls.Add(this.comboBox2);
            this.groupBox1.Controls.Add(this.comboBox3);
            this.groupBox1.Controls.Add(this.comboBox4);
            this.groupBox1.Controls.Add(this.comboBox5);
            this.groupBox1.Controls.Add(this.textBoxValue6);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(184, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(352, 192);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Condition:";
            // 
            // radioDateOnly
            // 
            this.radioDateOnly.Location = new System.Drawing.Point(16, 92);
            this.radioDateOnly.Name = "radioDateOnly";
            this.radioDateOnly.Size = new System.Drawing.Size(104, 24);
            this.radioDateOnly.TabIndex = 0;
            this.radioDateOnly.Text = "Date only";
            this.radioDateOnly.Visible = false;
            this.radioDateOnly.CheckedChanged += new System.EventHandler(this.radioDateTime_CheckedChanged);
            // 
            // radioDateAndTime
            // 
            this.radioDateAndTime.Checked = true;
            this.radioDateAndTime.Location = new System.Drawing.Point(16, 72);
            this.radioDateAndTime.Name = "radioDateAndTime";
            this.radioDateAndTime.Size = new System.Drawing.Size(104, 24);
            this.radioDateAndTime.TabIndex = 1;
            this.radioDateAndTime.TabStop = true;
            this.radioDateAndTime.Text = "Date and Time";
            this.radioDateAndTime.Visible = false;
            this.radioDateAndTime.CheckedChanged += new System.EventHandler(this.radioDateTime_CheckedChanged);
            // 
            // labelDateTimeFormat
            // 
            this.labelDateTimeFormat.Location = new System.Drawing.Point(16, 56);
            this.labelDateTimeFormat.Name = "labelDateTimeFormat";
            this.labelDateTimeFormat.Size = new System.Drawing.Size(146, 47);
            this.labelDateTimeFormat.TabIndex = 103;
            this.labelDateTimeFormat.Visible = false;
            // 
            // buttonAddCondition
            // 
            this.buttonAddCondition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAddCondition.Location = new System.Drawing.Point(168, 163);
            this.buttonAddCondition.Name = "buttonAddCondition";
            this.buttonAddCondition.Size = new System.Drawing.Size(88, 23);
            this.buttonAddCondition.TabIndex = 9;
            this.buttonAddCondition.Text = "&Add Condition";
            this.buttonAddCondition.Click += new System.EventHandler(this.buttonAddCondition_Click);
            // 
            // buttonClearCondition
            // 
            this.buttonClearCondition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClearCondition.Location = new System.Drawing.Point(258, 163);
            this.buttonClearCondition.Name = "buttonClearCondition";
            this.buttonClearCondition.Size = new System.Drawing.Size(88, 23);
            this.buttonClearCondition.TabIndex = 10;
            this.buttonClearCondition.Text = "&Clear Condition";
            this.toolTip.SetToolTip(this.buttonClearCondition, "Select the property from \'properties\' list to clear corresponding filter.");
            this.buttonClearCondition.Click += new System.EventHandler(this.buttonClearCondition_Click);
            // 
            // labelPropertyDesc
            // 
            this.labelPropertyDesc.AutoEllipsis = true;
            this.labelPropertyDesc.Location = new System.Drawing.Point(16, 16);
            this.labelPropertyDesc.Name = "labelPropertyDesc";
            this.labelPropertyDesc.Size = new System.Drawing.Size(330, 13);
            this.labelPropertyDesc.TabIndex = 102;
            this.labelPropertyDesc.Text = "property desc";
            // 
            // textBoxValue5
            // 
            this.textBoxValue5.Location = new System.Drawing.Point(168, 136);
            this.textBoxValue5.Name = "textBoxValue5";
            this.textBoxValue5.Size = new System.Drawing.Size(178, 20);
            this.textBoxValue5.TabIndex = 8;
            this.textBoxValue5.Visible = false;
            // 
            // textBoxValue4
            // 
            this.textBoxValue4.Location = new System.Drawing.Point(168, 110);
            this.textBoxValue4.Name = "textBoxValue4";
            this.textBoxValue4.Size = new System.Drawing.Size(178, 20);
            this.textBoxValue4.TabIndex = 7;
            this.textBoxValue4.Visible = false;
            // 
            // textBoxValue3
            // 
            this.textBoxValue3.Location = new System.Drawing.Point(168, 84);
            this.textBoxValue3.Name = "textBoxValue3";
            this.textBoxValue3.Size = new System.Drawing.Size(178, 20);
            this.textBoxValue3.TabIndex = 6;
            this.textBoxValue3.Visible = false;
            // 
            // textBoxValue2
            // 
            this.textBoxValue2.Location = new System.Drawing.Point(168, 58);
            this.textBoxValue2.Name = "textBoxValue2";
            this.textBoxValue2.Size = new System.Drawing.Size(178, 20);
            this.textBoxValue2.TabIndex = 5;
            this.textBoxValue2.Tag = "";
            this.textBoxValue2.Visible = false;
            // 
            // comboBoxOperator
            // 
            this.comboBoxOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOperator.Location = new System.Drawing.Point(16, 32);
            this.comboBoxOperator.Name = "comboBoxOperator";
            this.comboBoxOperator.Size = new System.Drawing.Size(146, 21);
            this.comboBoxOperator.TabIndex = 3;
            this.comboBoxOperator.Tag = "";
            this.comboBoxOperator.SelectedIndexChanged += new System.EventHandler(this.comboBoxOperator_SelectedIndexChanged);
            // 
            // textBoxValue1
            // 
            this.textBoxValue1.Location = new System.Drawing.Point(168, 32);
            this.textBoxValue1.Name = "textBoxValue1";
            this.textBoxValue1.Size = new System.Drawing.Size(178, 20);
            this.textBoxValue1.TabIndex = 4;
            this.textBoxValue1.Tag = "";
            // 
            // dateTimePicker5
            // 
            this.dateTimePicker5.CustomFormat = "d/MMM/yyyy h:mm:ss tt";
            this.dateTimePicker5.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker5.Location = new System.Drawing.Point(168, 136);
            this.dateTimePicker5.Name = "dateTimePicker5";
            this.dateTimePicker5.ShowCheckBox = true;
            this.dateTimePicker5.Size = new System.Drawing.Size(178, 20);
            this.dateTimePicker5.TabIndex = 107;
            // 
            // dateTimePicker4
            // 
            this.dateTimePicker4.CustomFormat = "d/MMM/yyyy h:mm:ss tt";
            this.dateTimePicker4.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker4.Location = new System.Drawing.Point(168, 110);
            this.dateTimePicker4.Name = "dateTimePicker4";
            this.dateTimePicker4.ShowCheckBox = true;
            this.dateTimePicker4.Size = new System.Drawing.Size(178, 20);
            this.dateTimePicker4.TabIndex = 106;
            // 
            // dateTimePicker3
            // 
            this.dateTimePicker3.CustomFormat = "d/MMM/yyyy h:mm:ss tt";
            this.dateTimePicker3.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker3.Location = new System.Drawing.Point(168, 84);
            this.dateTimePicker3.Name = "dateTimePicker3";
            this.dateTimePicker3.ShowCheckBox = true;
            this.dateTimePicker3.Size = new System.Drawing.Size(178, 20);
            this.dateTimePicker3.TabIndex = 105;
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.CustomFormat = "d/MMM/yyyy h:mm:ss tt";
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker2.Location = new System.Drawing.Point(168, 58);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.ShowCheckBox = true;
            this.dateTimePicker2.Size = new System.Drawing.Size(178, 20);
            this.dateTimePicker2.TabIndex = 104;
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "d/MMM/yyyy h:mm:ss tt";
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(168, 32);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.ShowCheckBox = true;
            this.dateTimePicker1.Size = new System.Drawing.Size(178, 20);
            this.dateTimePicker1.TabIndex = 15;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Location = new System.Drawing.Point(168, 32);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(178, 21);
            this.comboBox1.TabIndex = 4;
            this.comboBox1.Tag = "";
            this.comboBox1.Visible = false;
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Location = new System.Drawing.Point(168, 58);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(178, 21);
            this.comboBox2.TabIndex = 4;
            this.comboBox2.Tag = "";
            this.comboBox2.Visible = false;
            // 
            // comboBox3
            // 
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.Location = new System.Drawing.Point(168, 84);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(178, 21);
            this.comboBox3.TabIndex = 4;
            this.comboBox3.Tag = "";
            this.comboBox3.Visible = false;
            // 
            // comboBox4
            // 
            this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox4.Location = new System.Drawing.Point(168, 110);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new System.Drawing.Size(178, 21);
            this.comboBox4.TabIndex = 4;
            this.comboBox4.Tag = "";
            this.comboBox4.Visible = false;
            // 
            // comboBox5
            // 
            this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox5.Location = new System.Drawing.Point(168, 136);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(178, 21);
            this.comboBox5.TabIndex = 4;
            this.comboBox5.Tag = "";
            this.comboBox5.Visible = false;
            // 
            // checkBoxFilterItemsWithoutFilteredProp
            // 
            this.checkBoxFilterItemsWithoutFilteredProp.AutoSize = true;
            this.checkBoxFilterItemsWithoutFilteredProp.Location = new System.Drawing.Point(8, 216);
            this.checkBoxFilterItemsWithoutFilteredProp.Name = "checkBoxFilterItemsWithoutFilteredProp";
            this.checkBoxFilterItemsWithoutFilteredProp.Size = new System.Drawing.Size(349, 17);
            this.checkBoxFilterItemsWithoutFilteredProp.TabIndex = 108;
            this.checkBoxFilterItemsWithoutFilteredProp.Text = "Do not run the filter on items that don\'t have property in selected filter";
            this.checkBoxFilterItemsWithoutFilteredProp.UseVisualStyleBackColor = true;
            this.checkBoxFilterItemsWithoutFilteredProp.CheckedChanged += new System.EventHandler(this.checkBoxFilterItemsWithoutFilteredProp_CheckedChanged);
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "P&roperties:";
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Location = new System.Drawing.Point(8, 254);
            this.textBoxFilter.Multiline = true;
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.ReadOnly = true;
            this.textBoxFilter.Size = new System.Drawing.Size(528, 96);
            this.textBoxFilter.TabIndex = 11;
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(8, 236);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 16);
            this.label2.TabIndex = 10;
            this.label2.Text = "&Filter:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(448, 362);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 23);
            this.buttonCancel.TabIndex = 14;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(352, 362);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(88, 23);
            this.buttonOK.TabIndex = 13;
            this.buttonOK.Text = "OK";
            // 
            // buttonClearAll
            // 
            this.buttonClearAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClearAll.Location = new System.Drawing.Point(8, 362);
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.Size = new System.Drawing.Size(88, 23);
            this.buttonClearAll.TabIndex = 12;
            this.buttonClearAll.Text = "Clear &All";
            this.buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonExport.Location = new System.Drawing.Point(102, 362);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(88, 23);
            this.buttonExport.TabIndex = 13;
            this.buttonExport.Text = "E&xport";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonImport.Location = new System.Drawing.Point(196, 362);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(88, 23);
            this.buttonImport.TabIndex = 14;
            this.buttonImport.Text = "I&mport";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // textBoxValue6
            // 
            this.textBoxValue6.Location = new System.Drawing.Point(168, 32);
            this.textBoxValue6.Multiline = true;
            this.textBoxValue6.Name = "textBoxValue6";
            this.textBoxValue6.Size = new System.Drawing.Size(178, 124);
            this.textBoxValue6.TabIndex = 108;
            // 
            // InfoStoreFilterForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(546, 401);
            this.Controls.Add(this.checkBoxFilterItemsWithoutFilteredProp);
            this.Controls.Add(this.buttonClearAll);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxFilter);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.listBoxProperties);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoStoreFilterForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Filter";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.InfoStoreFilterForm_Closing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonAddCondition;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonClearAll;
        private System.Windows.Forms.Button buttonClearCondition;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.ComboBox comboBox4;
        private System.Windows.Forms.ComboBox comboBox5;
        private System.Windows.Forms.ComboBox comboBoxOperator;
        private System.Windows.Forms.CheckBox checkBoxFilterItemsWithoutFilteredProp;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.DateTimePicker dateTimePicker3;
        private System.Windows.Forms.DateTimePicker dateTimePicker4;
        private System.Windows.Forms.DateTimePicker dateTimePicker5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelDateTimeFormat;
        private System.Windows.Forms.Label labelPropertyDesc;
        private System.Windows.Forms.ListBox listBoxProperties;
        private System.Windows.Forms.TextBox textBoxFilter;
        private System.Windows.Forms.TextBox textBoxValue1;
        private System.Windows.Forms.TextBox textBoxValue2;
        private System.Windows.Forms.TextBox textBoxValue3;
        private System.Windows.Forms.TextBox textBoxValue4;
        private System.Windows.Forms.TextBox textBoxValue5;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.RadioButton radioDateOnly;
        private System.Windows.Forms.TextBox textBoxValue6;
        private System.Windows.Forms.RadioButton radioDateAndTime;
    }
}
