/*
 * Options panel that shows the FBA user name and password and copies them to and from the shared
 * Options store, passing the password through Utils.EncryptString on save and Utils.DecryptString
 * on read.
 */
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.OptionPanels
{
    public partial class MemberShipProvider : UserControl, IOptionPanel
    {
        public MemberShipProvider()
        {
            InitializeComponent();
            toolTip1.SetToolTip(grpBoxCredentials, "The user should have enough privilage in the web application to add other FBA users."
                                                    + "The user must have full control and full read in the User Policy of the Web Application");
            // Runs after InitializeComponent so the text boxes exist before stored values are
            // loaded into them.
            ReadSettings();
        }

        public void ReadSettings()
        {
            txtUserName.Text = Options.OptionFbaUserName;
            txtPassword.Text = Utils.DecryptString(Options.OptionFbaPassword);
        }

        public bool SaveSettings()
        {
            Options.OptionFbaUserName = txtUserName.Text;
            // ReadSettings reverses this with DecryptString, so the two calls must stay paired.
            Options.OptionFbaPassword = Utils.EncryptString (txtPassword.Text);

            return true;
        }

        /// <summary>
        /// Clears only the boxes; Options keeps its values until SaveSettings runs.
        /// </summary>
        public void ResetSettings()
        {
            txtUserName.Text = "";
            txtPassword.Text = "";
        }
        
    }
}
