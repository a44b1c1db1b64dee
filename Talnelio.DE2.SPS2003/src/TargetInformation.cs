/*
 * Fixed-size dialog that lists text lines beside an item count. Callers append lines with
 * DisplayListData or DisplayErrorMessage, which also turns on multi-column layout. The Close
 * button and the FormClosed handler both close and dispose the form.
 */
using System;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
    public partial class TargetInformation : Form
    {
        public TargetInformation()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
            this.Dispose();
        }

        public void DisplayListData(string items)
        {
            targetInfoListBox.Items.Add(items);
        }

        /// <summary>
        /// The number shown is whatever the caller passes; it does not follow the list's entries.
        /// </summary>
        public void DisplayCount(int count)
        {
            numberOfItems.Text = count.ToString();
        }

        private void TargetInformation_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Close();
            this.Dispose();
        }

        public void DisplayErrorMessage(string message)
        {
            targetInfoListBox.MultiColumn = true;
            targetInfoListBox.Items.Add(message);
        }
    }
}
