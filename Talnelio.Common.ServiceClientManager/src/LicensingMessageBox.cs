/*
 * A dialog that shows which licensing service address was used and a message. Below them it lists
 * either a few license fields or a red notice when no details were supplied.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.License;

namespace Talnelio.Common.ServiceClientManager
{
    public partial class LicensingMessageBox : Form
    {
        public LicensingMessageBox(LicensigServiceLicenseDetails licenseDetails, string port, string message)
        {
            InitializeComponent();
            licensePointed.Text = port;
            licenseMessageRichTextBox.Text = message;

            if (licenseDetails != null)
            {
                // Details view is needed for the second column of each row to appear; the headers
                // are hidden.
                listViewLicenseDetail.HeaderStyle = ColumnHeaderStyle.None;
                listViewLicenseDetail.View = View.Details;

                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "License generation date:", licenseDetails.GenerationDate.ToString() }));
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "License Issuer:", licenseDetails.LicenseIssuer }));
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "License Client ID:", licenseDetails.LicenseRequester }));
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "License Is Locked:", licenseDetails.LicenseIsLocked}));
                // An expiration equal to DateTime.MaxValue is shown as the never-expire text
                // instead of a date.
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "License Expiration:", Convert.ToDateTime(licenseDetails.ExpirationDate) < DateTime.MaxValue ? 
                    licenseDetails.ExpirationDate.ToString() : "Licence Never Expire"}));
 
            }
            else
            {
                // With no details, two single-column rows in red ask the user to check that the
                // licensing service is running.
                listViewLicenseDetail.HeaderStyle = ColumnHeaderStyle.None;
                listViewLicenseDetail.ForeColor = Color.Red;
                listViewLicenseDetail.View = View.Details;
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "Error Fetching License Details"}));
                listViewLicenseDetail.Items.Add(new ListViewItem(new string[] { "Please make sure Licensing Service is running."}));
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Closes the dialog, which ends ShowDialog for the caller.
            this.Close();
        }
    }
}
