/*
 * Shows the Active Directory reading options and moves them between these controls and the shared
 * static Talnelio.Common.Options store. ReadSettings copies stored values into the controls,
 * SaveSettings copies them back, and ResetSettings puts default values in the controls. The
 * constructor builds the controls before ReadSettings runs, because ReadSettings writes into them.
 * On save, one checkbox chooses between the None and Service read modes and can also switch Azure
 * authentication on.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.OptionPanels
{
    public partial class ActiveDirectoryPanel : UserControl, IOptionPanel
    {
        public ActiveDirectoryPanel()
        {
            InitializeComponent();

            // The designer's toolTip1 gives no text to label1 or label3, so a separate ToolTip
            // supplies it here.
            var toolTip = new ToolTip();
            toolTip.SetToolTip(label1, "Wait for the Remote Service to complete Active Directory connectivity test");
            toolTip.SetToolTip(label3, "Wait for the Remote Service to complete caching Active Directory entities");

            ReadSettings();
        }
        
        public void ReadSettings()
        {
            // NumericUpDown.Value throws ArgumentOutOfRangeException when a value falls outside
            // the control's Minimum and Maximum. The timeout and thread controls keep the default
            // range of 0 to 100.
            numericUpDownReadingADBaseTimeOutInSeconds.Value = Talnelio.Common.Options.OptionReadingADBaseTimeOutInSeconds;
            numericUpDownCacheCompletionWaitTime.Value = Talnelio.Common.Options.OptionCacheCompletionWaitTime;
            numericUpDownADEntitiesChunkSize.Value = Talnelio.Common.Options.OptionADEntitiesChunkSize;
            numericUpDownMaximumADReadingThreads.Value = Talnelio.Common.Options.OptionMaximumADReadingThreads;
            numericUpDownADQueryPageSize.Value = Util.EnsureInRange(numericUpDownADQueryPageSize, Talnelio.Common.Options.OptionADQueryPageSize);
            txtDnsToNetBiosMapping.Text = Talnelio.Common.Options.OptionDNSToNetBiosMapping;
            checkBoxDisregardDisabledUsers.Checked = Talnelio.Common.Options.OptionDisregardDisabledUsers;
            // The checkbox is set from OptionReadFromAD and not from OptionReadADUsersAndGroup,
            // even though SaveSettings writes both.
            UpdateReadSettingsUI(Talnelio.Common.Options.OptionReadFromAD);
        }
        
        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionReadingADBaseTimeOutInSeconds = numericUpDownReadingADBaseTimeOutInSeconds.Value;
            Talnelio.Common.Options.OptionCacheCompletionWaitTime = numericUpDownCacheCompletionWaitTime.Value;
            Talnelio.Common.Options.OptionADEntitiesChunkSize = numericUpDownADEntitiesChunkSize.Value;
            Talnelio.Common.Options.OptionMaximumADReadingThreads = numericUpDownMaximumADReadingThreads.Value;
            Talnelio.Common.Options.OptionADQueryPageSize = numericUpDownADQueryPageSize.Value;
            Talnelio.Common.Options.OptionDNSToNetBiosMapping = txtDnsToNetBiosMapping.Text;
            Talnelio.Common.Options.OptionDisregardDisabledUsers = checkBoxDisregardDisabledUsers.Checked;

            // Resetting to None first means an unchecked box saves None, and only a checked box
            // upgrades it to Service.
            Talnelio.Common.Options.OptionReadFromAD = ReadADSecurityEnum.None;
            Talnelio.Common.Options.OptionReadADUsersAndGroup = cbReadSecurityFromAD.Checked;
            if (cbReadSecurityFromAD.Checked)
            {
                Talnelio.Common.Options.OptionReadFromAD = ReadADSecurityEnum.Service;
                // OptionReadFromAD was just set to Service, so this always turns Azure authentication
                // on. This panel never turns it off.
                Talnelio.Common.Options.OptionUseAzureAuthentication = Talnelio.Common.Options.OptionUseAzureAuthentication || Talnelio.Common.Options.OptionReadFromAD==ReadADSecurityEnum.Service;

            }
            // No input is validated, so a save is always reported as successful.
            return true;
        }
        
        public void ResetSettings()
        {
            checkBoxDisregardDisabledUsers.Checked = true;
            numericUpDownReadingADBaseTimeOutInSeconds.Value = 60;
            numericUpDownCacheCompletionWaitTime.Value = 10;
            // 5000 is exactly the chunk-size control's designer Maximum, and 1000 for page size
            // fits under its 3000 limit.
            numericUpDownADEntitiesChunkSize.Value = 5000;
            numericUpDownMaximumADReadingThreads.Value = 2;
            numericUpDownADQueryPageSize.Value = 1000;
            txtDnsToNetBiosMapping.Text = "";
            cbReadSecurityFromAD.Checked = true;
            // Unlike the control values, this is written straight to Options, so it takes effect
            // even if SaveSettings never runs.
            Talnelio.Common.Options.OptionUseAzureAuthentication = true;
        }

        /// <summary>
        /// Any enum value other than None or Service leaves the checkbox as it already is.
        /// </summary>
        private void UpdateReadSettingsUI(ReadADSecurityEnum value)
        {
            switch (value)
            {
                case ReadADSecurityEnum.None:
                    cbReadSecurityFromAD.Checked = false;
                    break;
                
                case ReadADSecurityEnum.Service:
                    cbReadSecurityFromAD.Checked = true;
                    break;
                
                default:
                    break;
            }
        }
    }
}
