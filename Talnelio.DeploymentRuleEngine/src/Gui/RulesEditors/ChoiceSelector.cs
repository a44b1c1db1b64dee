/*
 * A modal dialog that shows a list of strings as radio buttons in a group box and reports which
 * one was picked. The constructor measures the widest choice first, then builds the designer
 * controls, then adds the radio buttons, because both the form width and the group box width
 * depend on that measurement. Callers read ChoiceSelectedNumber or ChoiceSelectedValue after the
 * dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public partial class ChoiceSelector : Form
    {
        /// <summary>
        /// Radio buttons in choice order, so a button's index equals the index of its string in the
        /// choices list.
        /// </summary>
        List<RadioButton> choiceRadioButtons = new List<RadioButton>();
        /// <summary>
        /// Extra pixels added to the base widths of the form and the group box.
        /// </summary>
        int _additionToWidth;
        public ChoiceSelector(IList<string> choices, int selectedIndex)
        {
            GetAdditionToWidth(choices);
            InitializeComponent();
            ClientSize = new System.Drawing.Size(284 + _additionToWidth, 264);
            InitializeChoices(choices, selectedIndex);
        }

        private void GetAdditionToWidth(IList<string> choices)
        {
            int maxLength = 0;
            // This runs before InitializeComponent, so text is measured with the font the form has
            // at that point.
            using (System.Drawing.Graphics graphic =
                    this.CreateGraphics())
            {
                for (int i = 0; i < choices.Count; i++)
                {
                    float temp = graphic.MeasureString(choices[i], this.Font).Width;
                    if (maxLength < temp)
                        maxLength = (int)Math.Ceiling(temp);
                }
            }
            // Only text wider than 180 pixels widens the form. A longest choice measuring 250.3
            // pixels rounds up to 251 and adds 71, giving a client width of 355 and a group box
            // width of 331.
            _additionToWidth = maxLength > 180 ? maxLength - 180 : 0;
        }
        private void InitializeChoices(IList<string> choices, int selectedIndex)
        {
            choiceRadioButtons.Clear();
            GroupBox gp = new GroupBox();

            int tabIndex = 1;
            gp.Location = new System.Drawing.Point(12, 12);
            gp.Name = "choicesGroupBox";
            // The starting height is 24 pixels per choice plus 30. Because AutoSize may enlarge
            // the box, the final client height is taken from its actual height plus 60, which
            // leaves room for the buttons.
            gp.Size = new System.Drawing.Size(260 + _additionToWidth, 24 * choices.Count + 30);
            gp.TabIndex = 0;
            gp.TabStop = false;
            gp.Text = "Choices:";
            gp.AutoSize = true;
            for (int i = 0; i < choices.Count; i++)
            {
                RadioButton rb = new RadioButton();
                rb.Text = choices[i];
                rb.AutoSize = true;
                rb.TabIndex = tabIndex++;
                // An out-of-range selectedIndex, such as -1, leaves every button unchecked.
                if (i == selectedIndex)
                    rb.Checked = true;
                choiceRadioButtons.Add(rb);
                // Buttons sit 24 pixels apart from y = 20, which matches the height allowance
                // above.
                rb.Location = new System.Drawing.Point(22, 20 + i * 24);
                gp.Controls.Add(rb);
            }
            // Tab order runs through the choices (1 to n), then Cancel, then OK.
            btnCancel.TabIndex = tabIndex++;
            btnOK.TabIndex = tabIndex++;
            this.Controls.Add(gp);
            ClientSize = new System.Drawing.Size(284 + _additionToWidth, gp.Height + 60);

        }
        public int ChoiceSelectedNumber
        {
            get
            {
                // Returns -1 when no button is checked, for example when the dialog opened with no
                // valid selection and the user pressed OK without clicking one.
                if (choiceRadioButtons.Count > 0)
                    for (int i = 0; i < choiceRadioButtons.Count; i++)
                    {
                        if (choiceRadioButtons[i].Checked)
                            return i;
                    }
                return -1;
            }
        }

        public string ChoiceSelectedValue
        {
            get
            {
                // Returns an empty string when no button is checked. Because all the buttons share
                // one group box, clicking one unchecks the others, so at most one can match.
                if (choiceRadioButtons.Count > 0)
                    foreach (RadioButton rb in choiceRadioButtons)
                    {
                        if (rb.Checked)
                            return rb.Text;
                    }
                return string.Empty;
            }
        }
    }
}
