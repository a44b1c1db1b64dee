/*
 * Wizard step that collects an Azure storage account name and key for the Migration API and checks
 * them before saving. Loading copies the values stored on the ConnectionWizard into the panel.
 * VerifyConnection validates the panel's values, builds a connection string and tests it. On
 * success it writes the credentials into the reader's network configuration and back onto the
 * wizard, so a later Loading restores them.
 */
using System;
using Talnelio.Common.Windows.Wizard;
using Talnelio.SPOMigrationPackage;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardStepAzure :WizardStep
    {
        private readonly SPSReader _reader;
        private readonly ConnectionWizardPanelAzure _panel;

        public ConnectionWizardStepAzure(WizardManager manager, SPSReader reader)
            : base(manager)
        {
            _panel = new ConnectionWizardPanelAzure(reader, manager);
            Panel = _panel; 
            Type = PageType.Standard;
            Title = "Azure Storage Account";
            base.Description = "Connection parameters used for Migration API";
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
            _reader = reader;
        }

        /// <summary>
        /// Back and Next are always allowed here and Done never is, so this step cannot finish the
        /// wizard.
        /// </summary>
        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        protected override void Loading()
        {
            // When the manager is not a ConnectionWizard, the panel keeps whatever values it
            // already has.
            ConnectionWizard wizard = _manager as ConnectionWizard;
            if (wizard != null)
            {
                _panel.AccountName = wizard.AzureAccountName;
                _panel.AccountKey = wizard.AzureAccountKey;
                _panel.AzurePackageEncryption = wizard.AzurePackageEncryption;
            }
        }

        /// <summary>
        /// Returns false with a message at the first failing stage: empty fields, connection-string
        /// creation, then the connection test. Any exception becomes the message. Nothing is stored
        /// unless all three stages pass.
        /// </summary>
        public bool VerifyConnection(out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(_panel.AccountName) || string.IsNullOrWhiteSpace(_panel.AccountKey))
            {
                errorMessage = "The parameters cannot be empty.";
                return false;
            }

            string connectionString;
            try
            {
                connectionString = Utils.GetConnectionString(_panel.AccountName, _panel.AccountKey);
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
                return false;
            }
            try
            {
                if (!Utils.TestAzureConnection(connectionString, out errorMessage))
                {
                    return false;
                }
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
                return false;
            }

            // The cast assumes the reader's info store is an SPS2003InfoStore; with any other type
            // it throws InvalidCastException.
            var sps2003NetworkConfigurationWrapper = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
            if (sps2003NetworkConfigurationWrapper != null)
            {
                // The account entered on the panel replaces the stored target credentials and is
                // flagged as not SPO-provided, with encryption taken from the panel checkbox.
                sps2003NetworkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsMigrationAPI = true;
                sps2003NetworkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountName = _panel.AccountName;
                sps2003NetworkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountKey = _panel.AccountKey;
                sps2003NetworkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.UseEncryption = _panel.AzurePackageEncryption;
                sps2003NetworkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsSPOProvidedAzure = false;
                ((SPS2003InfoStore)_reader.InfoStore).SetNetworkConfiguration(sps2003NetworkConfigurationWrapper);
            }
            // Copies the verified values back onto the wizard, so they reappear the next time this
            // step loads.
            ConnectionWizard wizard = _manager as ConnectionWizard;
            if (wizard != null)
            {
                wizard.AzureAccountName = _panel.AccountName;
                wizard.AzureAccountKey = _panel.AccountKey;
                wizard.AzurePackageEncryption = _panel.AzurePackageEncryption;
            }
            return true;
        }
    }
}
