using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.SPS2007LicenseService
{
    /// <summary>
    /// Asks the user for the sum of two random numbers before the licence is saved to a file and
    /// locked, so that it is not done by a stray click. IsValid tells whether the answer was right.
    /// </summary>
    public class DummyQuestionForm : Form
    {
        private readonly int m_first;
        private readonly int m_second;
        private readonly TextBox m_answerTextBox;

        public DummyQuestionForm()
        {
            var random = new Random();
            m_first = random.Next(1, 50);
            m_second = random.Next(1, 50);

            Text = "Confirm";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 110);

            var questionLabel = new Label
            {
                AutoSize = true,
                Location = new Point(12, 15),
                Text = string.Format("Saving locks the license. What is {0} + {1}?", m_first, m_second)
            };
            m_answerTextBox = new TextBox { Location = new Point(12, 40), Width = 276 };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 75) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 75) };

            Controls.Add(questionLabel);
            Controls.Add(m_answerTextBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public bool IsValid
        {
            get
            {
                int answer;
                return int.TryParse(m_answerTextBox.Text.Trim(), out answer) && answer == m_first + m_second;
            }
        }
    }
}
