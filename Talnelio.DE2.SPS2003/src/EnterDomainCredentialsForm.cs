/*
 * A modal dialog that collects a domain, a user name and a password for a domain account. The Test
 * button checks the entered values through the supplied SPSReader's CheckAdConnectivity and
 * reports the outcome in a message box. The OK button closes the dialog with DialogResult.OK. The
 * DomainName, UserName and Password properties are filled only by a successful ValidateInput, so
 * callers should read them only after the dialog returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2.BusinessLogic;
namespace Talnelio.DE2.SPS2003
{
	public partial class EnterDomainCredentialsForm : Form
	{
		private readonly string _domainName;
		private readonly SPSReader _reader;

		public EnterDomainCredentialsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A non-empty domainName is shown and locked, so the user only types the credentials. A
		/// null or empty domainName leaves the domain box editable and focused.
		/// </summary>
		public EnterDomainCredentialsForm(string domainName, SPSReader reader)
		{
			InitializeComponent();
			_domainName = domainName;
			_reader = reader;
			if (!string.IsNullOrEmpty(domainName))
			{
				textBoxDomainName.Text = domainName;
				textBoxDomainName.Enabled = false;
			}
			else
			{
				textBoxDomainName.Focus();
			}
		}

		/// <summary>
		/// If validation fails, the dialog stays open with the red status text shown.
		/// </summary>
		private void buttonOk_Click(object sender, EventArgs e)
		{
			if (ValidateInput())
			{
				DialogResult = DialogResult.OK;
				Close();

			}
		}

		/// <summary>
		/// Clears any "Required field(s) empty" message as soon as the user edits the field.
		/// </summary>
		private void textBoxUserName_TextChanged(object sender, EventArgs e)
		{
			labelStatus.Text = string.Empty;
		}

		private void textBoxPassword_TextChanged(object sender, EventArgs e)
		{
			labelStatus.Text = string.Empty;
		}

		private void textBoxConfPassword_TextChanged(object sender, EventArgs e)
		{
			labelStatus.Text = string.Empty;
		}

		/// <summary>
		/// ValidateInput runs first because it sets the stripped UserName property passed here.
		/// Exceptions from the check are caught and shown with their message, so the cursor reset
		/// after the try block is reached on every path.
		/// </summary>
		private void buttonTest_Click(object sender, EventArgs e)
		{
			if (ValidateInput())
			{
				labelStatus.Text = string.Empty;
				try
				{
					Cursor = Cursors.WaitCursor;
					if (_reader.CheckAdConnectivity(UserName, textBoxPassword.Text, textBoxDomainName.Text))
					{
						MessageBoxManager.Instance.Show(this, "Test successful", "Test Status", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						MessageBoxManager.Instance.Show(this, "Test failed", "Test Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				catch (Exception ex)
				{
					MessageBoxManager.Instance.Show(this, "Test failed. " + ex.Message, "Test Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Cursor = Cursors.Default;
			}
		}

		private bool ValidateInput()
		{
			if (string.IsNullOrEmpty(textBoxDomainName.Text) || 
				string.IsNullOrEmpty(textBoxUserName.Text) || 
				string.IsNullOrEmpty(textBoxPassword.Text))
			{
				labelStatus.ForeColor = Color.Red;
				labelStatus.Text = "Required field(s) empty";
				textBoxUserName.SelectAll();
				textBoxUserName.Focus();
				return false;
			}
			DomainName = textBoxDomainName.Text.ToUpper();
			UserName = textBoxUserName.Text;
			if (UserName.LastIndexOf('\\') > -1)
			{
				UserName = UserName.Substring(UserName.LastIndexOf('\\') + 1);
			}
			Password = textBoxPassword.Text;
			return true;
		}

		public string DomainName { get; private set; }

		public string UserName { get; private set; }

		public string Password { get; private set; }

		public bool RememberPassword { get; private set; }
	}
}
