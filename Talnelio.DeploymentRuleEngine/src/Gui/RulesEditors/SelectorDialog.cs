using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// The frame the rule editors' selector dialogs (EnumSelector, NumericValueSelector,
    /// FileSelector, MultiValuesSelector, ExistingMultiValuesAndCusomAdderSelector,
    /// ListTemplateMapEditor) share: a fixed dialog centred on its parent with OK and Cancel at the
    /// bottom right. Closing with OK goes through IsComplete, which keeps the dialog open when it
    /// returns false.
    /// </summary>
    public class SelectorDialog : Form
    {
        protected Button buttonOK;
        protected Button buttonCancel;

        /// <summary>
        /// Called by the dialog's InitializeComponent after its own controls are added, before
        /// ResumeLayout. OK and Cancel take the tab indexes after the dialog's controls; with
        /// acceptOnEnter the Enter key presses OK.
        /// </summary>
        protected void InitializeDialog(string name, string text, int width, int height, int okTabIndex, bool acceptOnEnter)
        {
            this.buttonOK = CreateButton("buttonOK", "OK", width - 168, height - 35, okTabIndex, null);
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonCancel = CreateButton("buttonCancel", "Cancel", width - 87, height - 35, okTabIndex + 1, null);
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            if (acceptOnEnter)
            {
                this.AcceptButton = this.buttonOK;
            }
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(width, height);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = name;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = text;
            this.FormClosing += this.SelectorDialog_FormClosing;
        }

        protected static Button CreateButton(string name, string text, int x, int y, int tabIndex, EventHandler click)
        {
            Button button = new Button();
            button.Location = new Point(x, y);
            button.Name = name;
            button.Size = new Size(75, 23);
            button.TabIndex = tabIndex;
            button.Text = text;
            button.UseVisualStyleBackColor = true;
            if (click != null)
            {
                button.Click += click;
            }
            return button;
        }

        protected static Label CreateLabel(string name, string text, int x, int y, int tabIndex)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(x, y);
            label.Name = name;
            label.TabIndex = tabIndex;
            label.Text = text;
            return label;
        }

        /// <summary>
        /// Whether the dialog may close with OK; a dialog that says no shows its own message first.
        /// </summary>
        protected virtual bool IsComplete()
        {
            return true;
        }

        /// <summary>
        /// For IsComplete of the list dialogs: false, after the "at least one entry" message, when
        /// count is 0.
        /// </summary>
        protected bool HasEntries(int count)
        {
            if (count > 0)
            {
                return true;
            }
            MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
            return false;
        }

        private void SelectorDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && !IsComplete())
            {
                e.Cancel = true;
            }
        }
    }
}
