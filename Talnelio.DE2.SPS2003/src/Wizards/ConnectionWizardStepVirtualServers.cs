/*
 * Lists the store's virtual servers, called web applications for non-SPS2003 stores, so the user
 * can choose which to load. Loading fills the panel from the network configuration. A user change
 * to the selection sets the wizard's ReloadRootSites flag, which makes the choose-roots step fetch
 * its sites again. Panel events keep Next enabled only while at least one server is selected. On
 * moving next, the selected servers become the reader's VirtualServers, which the choose-roots
 * step reads.
 */
using System;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardStepVirtualServers : WizardStep
    {
        private readonly SPSReader _reader;
        private readonly ConnectionWizardPanelVirtualServers _panel;
        /// <summary>
        /// True while Loading fills the panel, so selection events raised by code don't force a
        /// root-site reload.
        /// </summary>
        private bool _loading;

        public ConnectionWizardStepVirtualServers(WizardManager manager, SPSReader reader)
            : base(manager)
        {
            if (reader == null)
            {
                throw new NullReferenceException("reader");
            }

            _reader = reader;
            _panel = new ConnectionWizardPanelVirtualServers(reader, manager);
            _panel.SelectionChanged += OnSelectionChanged;
            _panel.UpdateVirtualServerStarted += new EventHandler(_panel_UpdateVirtualServerStarted);
            _panel.UpdateVirtualServerFinished +=new EventHandler(_panel_UpdateVirtualServerFinished);
            Panel = _panel;

            string virtualServerString = _reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003 ? "Virtual Servers" : "Web Applications";

            Title = virtualServerString;
            Description = string.Format("Please select {0} to load into the project", virtualServerString);
            Type = PageType.Standard;

            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
        }

        /// <summary>
        /// Re-enables Next after a panel update only when at least one server is selected.
        /// </summary>
        private void _panel_UpdateVirtualServerFinished(object sender, EventArgs e)
        {
            NextEnabled = _panel.SelectedVirtualServersCount > 0;
        }

        /// <summary>
        /// Next stays off while the panel is updating its servers.
        /// </summary>
        private void _panel_UpdateVirtualServerStarted(object sender, EventArgs e)
        {
            NextEnabled = false;
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                ((ConnectionWizard)_manager).ReloadRootSites = true;
            }
            // Buttons are reset only when Next's state actually differs from the selection, and
            // without raising button events.
            if (NextEnabled != _panel.SelectedVirtualServersCount > 0)
            {
                SetButtonValues(_panel.SelectedVirtualServersCount > 0, BackEnabled, CancelEnabled, DoneEnabled, RaiseButtonEvent.DoNotRaise);
            }
        }

        protected override void Loading()
        {
            NextEnabled = _panel.SelectedVirtualServersCount > 0;
            BackEnabled = false;

            // Without a network configuration the panel is left as it is, with Back disabled.
            if (((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration == null)
            {
                return;
            }

            _loading = true;
            SPS2003NetworkConfigurationWrapper nwc = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;


            // Clearing first means re-entering the step doesn't list the same server twice.
            _panel.ClearVirtualServers();


            // With no servers both buttons are disabled and the panel shows its no-servers state.
            if (nwc.VirtualServers == null || nwc.VirtualServers.Count == 0)
            {
                NextEnabled = false;
                BackEnabled = false;
                _panel.SetNoVirtualServers();
                _loading = false;
                return;
            }
         
            foreach (VirtualServer vs in nwc.VirtualServers)
            {
              
                    if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPO_Local || _reader.InfoStore.InfoStoreType == InfoStoreType.SPO_CSOM)
                    {
                        string[] arrVSName = vs.Name.TrimEnd('/').Split('/');
                        vs.Name = arrVSName[arrVSName.Length -1];
                    }

                    _panel.AddVirtualServer(vs);
                    if (_reader.InfoStore.IsSpoMigrationApiSupported && !(_reader.InfoStore.IsOnPremiseAsOnline)) 
                    {
                        _reader.VirtualServers = new VirtualServerCollection();
                        _reader.VirtualServers.Add(vs);
                    }

            }

            _panel.UpdateDisplay();
            // Computed after UpdateDisplay, so Next reflects the selection that the panel now
            // shows.
            NextEnabled = _panel.SelectedVirtualServersCount > 0;
            BackEnabled = true;
            _loading = false;
        }

        #region WizardStep Members

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            if (_panel.SelectedVirtualServers.Count > 0)
            {
                // Replaces any list set during Loading with the user's selection.
                _reader.VirtualServers = _panel.SelectedVirtualServers;
                return true;
            }

            MessageBoxManager.Instance.Show(_panel, "Connection.NoVirtualServer");
            return false;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        #endregion
    }
}
