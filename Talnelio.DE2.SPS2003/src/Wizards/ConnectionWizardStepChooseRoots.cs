/*
 * Lets the user pick site collections to load, fetching root sites on a background thread. Loading
 * runs on entering the step. For SharePoint Online CSOM stores not flagged as
 * on-premise-as-online, it first rebuilds the reader's virtual server list from the network
 * configuration, shortening each name to its last URL segment. It then checks the list, totals the
 * expected site count, subscribes to the reader's SiteRead event and queues
 * LoadVirtualServersRootSites. That worker refetches root sites only while the wizard's
 * ReloadRootSites flag is set, and gives the panel a map of each server to its sites. When the
 * user moves forward, the panel's choices are copied onto the ConnectionWizard and the manager
 * network configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.Specialized;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Wizard step backed by ConnectionWizardPanelChooseRoots; Next, Back and Cancel stay disabled
    /// while the worker thread is reading.
    /// </summary>
    public class ConnectionWizardStepChooseRoots : WizardStep
    {
        private readonly SPSReader _reader;
        private readonly SPS2003InfoStoreVisualManager _visualManager;
        private readonly ConnectionWizardPanelChooseRoots _panel;
        private VirtualServerCollection _virtualServers;
        /// <summary>
        /// Sum of SiteCount over all virtual servers, used as the "of N" part of the progress text.
        /// </summary>
        private int _totalSiteCount;
        /// <summary>
        /// Advanced by OnReader_SiteRead and reset to zero before each reload.
        /// </summary>
        private int _currentSiteCount;
        /// <summary>
        /// Carries a failure from the worker's try block to the message box shown after it; cleared
        /// again once shown.
        /// </summary>
        private Exception _readSitesException;
        /// <summary>
        /// Maps each VirtualServer to a Site[] of its selectable root sites; rebuilt on every
        /// reload.
        /// </summary>
        private IDictionary _virtualServersToRootSites;

        public ConnectionWizardStepChooseRoots(WizardManager manager, SPSReader reader,
            SPS2003InfoStoreVisualManager visualManager): base(manager)
        {
            if(reader == null)
            {
                throw new NullReferenceException("reader");
            }

            // The panel receives the same reader and visual manager, so it reads from the same
            // store as this step.
            _panel = new ConnectionWizardPanelChooseRoots(reader, visualManager);

            Panel = _panel;
            Title = "SharePoint Structure";
            Description = "Please select site collections and items to load into the project";
            Type = PageType.Standard;

            // Argument order is Next, Back, Cancel, Done: only Done starts disabled.
            SetButtonValues(true, true, true, false);

            _reader = reader;
            _visualManager = visualManager;
        }

        protected override void Loading()
        {
            //for configurations where Web Application Url is same as that of Virtual Server / Web Application  Name
            if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPO_CSOM && !_reader.InfoStore.IsOnPremiseAsOnline)
            {
                SPS2003NetworkConfigurationWrapper nwc = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
                if (nwc.VirtualServers != null && nwc.VirtualServers.Count > 0)
                {
                    // The collection is built once and holds every virtual server of the
                    // configuration.
                    _reader.VirtualServers = new VirtualServerCollection();
                    foreach (VirtualServer vs in nwc.VirtualServers)
                    {
                        string[] arrVSName = vs.Name.TrimEnd('/').Split('/');
                        vs.Name = arrVSName[arrVSName.Length - 1];
                        _reader.VirtualServers.Add(vs);
                    }
                }

            }

            // For other store types the list must already be set, as the virtual servers step does
            // in its AllowMovingNext.
            if(_reader.VirtualServers == null)
            {
                throw new InvalidOperationException("VirtualServers is null");
            }

            if(_reader.VirtualServers.Count == 0)
            {
                throw new InvalidOperationException("No virtual servers");
            }

            _virtualServers = _reader.VirtualServers;
            _currentSiteCount = 0;
            // Must come after _virtualServers is assigned, since GetSiteCount sums over that
            // field.
            _totalSiteCount = GetSiteCount();

            if(_visualManager == null)
            {
                throw new InvalidOperationException("_visualManager is null");
            }

            // Subscribing before the worker is queued means progress events from the first site on
            // are counted.
            _reader.SiteRead += OnReader_SiteRead;

            // Both buttons stay off until the worker finishes and re-enables them, or until the
            // error path turns Back back on.
            NextEnabled = false;
            BackEnabled = false;

            _panel.ThreadRunning = true;

            // The worker runs on a thread-pool thread, so the panel and button updates it makes
            // come from that thread.
            ThreadPool.QueueUserWorkItem(LoadVirtualServersRootSites);
        }

        #region WizardStep Members

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            // Importing users from XML needs a non-blank file path; otherwise a message is shown
            // and the step is kept.
            if(_panel.ImportUsersAndGroups && string.IsNullOrEmpty(_panel.UsersAndGroupsXmlFilePath.Trim()))
            {
                MessageBoxManager.Instance.Show(_panel, "Connection.BlankUserXmlPath");
                return false;
            }
            else if(_panel.SelectedRootSites.Count > 0)
            {
                // Wizard settings are copied before the network configuration, so they are kept
                // even if the block below throws.
                SetInformation();
                try
                {
                    // Any exception from this block is caught and dropped, and moving next is
                    // still allowed.
                    SPS2003NetworkConfiguration snc = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();
                    // DomainsToRead is replaced only by a non-empty panel list; otherwise the
                    // configuration keeps its current value.
                    if (_panel.DomainNameList != null && _panel.DomainNameList.Count > 0)
                        snc.DomainsToRead = _panel.DomainNameList;
                    snc.MembershipProvidersToRead = _panel.MembershipProvidersToRead;
                    snc.GetRootSitesTimeout = Options.OptionTimeOut;
                    snc.ReadADUsersAndGroups = _panel.ReadADUsersAndGroups;
                    snc.DoNotReadDisabledUsers = _panel.DoNotReadDisabledUsers;
                    snc.ImportUsersFromXml = _panel.ImportUsersAndGroups;
                    snc.DoNotReadUsersAndGroups = _panel.DoNotReadUsersAndGroups;
                    snc.UsersXmlFilePath = _panel.UsersAndGroupsXmlFilePath;
                    snc.CacheExpiryTime = _panel.CacheExpiryTime;
                }
                catch
                {

                }
                return true;
            }
            else if(_panel.SelectedWebApplicationCount > 0)
            {
                MessageBoxManager.Instance.Show(_panel, "Connection.BlankWebApp");
                return false;
            }
            MessageBoxManager.Instance.Show(_panel, "Connection.NoSite");
            return false;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Copies every read option from the panel onto the ConnectionWizard. The list filter text
        /// is passed on only when ReadLists is neither None nor OnlyListTemplates; in those two
        /// cases it is set to an empty string.
        /// </summary>
        private void SetInformation()
        {
            if(_panel.ReadLists == ReadLists.None
                || _panel.ReadLists == ReadLists.OnlyListTemplates)
            {
                ((ConnectionWizard)_manager).ListFilterText = string.Empty;
            }
            else
            {
                ((ConnectionWizard)_manager).ListFilterText = _panel.ListFilterText;
            }

            ((ConnectionWizard)_manager).ReadAllDocumentVersions = _panel.ReadAllDocumentVersions;
            ((ConnectionWizard)_manager).ReadHierarchyOnly = _panel.ReadHierarchyOnly;

            ((ConnectionWizard)_manager).ReadAllFolders = _panel.ReadAllFolders;
            ((ConnectionWizard)_manager).ReadImmediateChildFolders = _panel.ReadImmediateChildFolder;
            ((ConnectionWizard)_manager).ReadNoFolders = _panel.ReadNoFolders;

            ((ConnectionWizard)_manager).ReadSubSites = _panel.ReadSubSites;
            ((ConnectionWizard)_manager).ReadImmediateSubSites = _panel.ReadImmediateSubsite;
            ((ConnectionWizard)_manager).ReadAllSubSite = _panel.ReadAllSubsite;
            
            ((ConnectionWizard)_manager).ListTemplateIds = _panel.ListTemplateIds;
            ((ConnectionWizard)_manager).SelectedRootSites = _panel.SelectedRootSites;
            
            ((ConnectionWizard)_manager).ReadLists = _panel.ReadLists;
            ((ConnectionWizard)_manager).ReadWebParts = _panel.ReadWebParts;
            ((ConnectionWizard)_manager).ReadNavigation = _panel.ReadNavigation;

            ((ConnectionWizard)_manager).ReadADUsersAndGroup = _panel.ReadADUsersAndGroups;
            ((ConnectionWizard)_manager).DoNotReadDisabledUsers = _panel.DoNotReadDisabledUsers;
            ((ConnectionWizard)_manager).ImportADUsersAndGroups = _panel.ImportUsersAndGroups;
            ((ConnectionWizard)_manager).DoNotReadUsersAndGroups = _panel.DoNotReadUsersAndGroups;
            ((ConnectionWizard)_manager).UsersAndGroupsXMLFileLocation = _panel.UsersAndGroupsXmlFilePath;
            ((ConnectionWizard)_manager).CacheExpiryTime = _panel.CacheExpiryTime;
        }

        #endregion

        private int GetSiteCount()
        {
            // Example: two servers with SiteCount 3 and 5 give 8, so progress reads "Scanning site
            // 1 of 8" and so on.
            return _virtualServers.Sum(vs => vs.SiteCount);
        }

        /// <summary>
        /// WaitCallback target; its state argument is not used.
        /// </summary>
        private void LoadVirtualServersRootSites(object dummy)
        {
            _readSitesException = null;

            // When the flag is false, the panel keeps the root sites from an earlier run and only
            // the buttons are re-enabled at the end.
            if(((ConnectionWizard)_manager).ReloadRootSites == true)
            {
                // Clears the panel and restarts the progress count before a fresh read.
                _panel.SetRootSites(null);
                _currentSiteCount = 0;
                try
                {
                    _virtualServersToRootSites = new ListDictionary();

                    foreach(VirtualServer vs in _virtualServers)
                    {
                        // Stops once the manager is gone or the wizard is both canceled and
                        // closed. This return, and the matching ones below, skips the unsubscribe
                        // and button re-enabling at the end of the method.
                        if(_manager == null || (_manager.Canceled && _manager.FormClosed))
                        {
                            return;
                        }
                        SiteCollection rootSites = _reader.GetRootSitesOfVirtualServer(vs);
                        // Sized to the unfiltered count, which is the largest the filtered list
                        // can get.
                        SiteCollection siteCollectionFiltered = new SiteCollection(rootSites.Count);
                        // Unless the override option is set, site collections the reader reports
                        // as already connected are left out.
                        if (!Options.OptionOverrideReadSPSRestrictions)
                        {
                            foreach (Site rootSite in rootSites)
                            {
                                if (_manager == null || (_manager.Canceled && _manager.FormClosed))
                                {
                                    return;
                                }
                                if (!_reader.IsRootSiteAlreadyConnected(rootSite))
                                {
                                    // Add a Site Collection only if it is not already connected
                                    siteCollectionFiltered.Add(rootSite);
                                }
                            }
                        }
                        else
                        {
                            siteCollectionFiltered.AddRange(rootSites);
                        }
                        if (_manager == null || (_manager.Canceled && _manager.FormClosed))
                        {
                            return;
                        }
                        // ListDictionary throws on a duplicate key, and that exception goes to the
                        // catch below like any read failure.
                        _virtualServersToRootSites.Add(vs, siteCollectionFiltered.ToArray());
                    }
                }
                catch(Exception exc)
                {
                    Log.WriteLine(LogLevel.ErrorLevel1, "ConnectChooseRootSitesForm", "Error in LoadVirtualServersRootSites", exc);
                    // Kept so the message box can be shown after the loop, outside the try.
                    _readSitesException = exc;
                }
                // A closed form ends the worker without showing anything.
                if (_manager != null && _manager.FormClosed)
                {
                    return;
                }
                if(_readSitesException != null)
                {
                    // Shows the exception message, plus the inner exception's message when there
                    // is one, or an empty string otherwise.
                    MessageBoxManager.Instance.Show(
                        _panel,
                        "Connection.ErrorReadingSiteCollections",
                        _readSitesException.Message,
                        (_readSitesException.InnerException != null ? _readSitesException.InnerException.Message : "")
                    );
                    // Back is enabled so the user can leave; ReloadRootSites stays true, so coming
                    // back to the step reads again.
                    NextEnabled = false;
                    BackEnabled = true;
                    _panel.ThreadRunning = false;
                    _readSitesException = null;
                    return;
                }
                if (_manager != null && _manager.FormClosed)
                {
                    return;
                }
                // Clearing the flag after a successful read stops a return to this step from
                // fetching the same sites again.
                _panel.SetRootSites(_virtualServersToRootSites);
                ((ConnectionWizard)_manager).ReloadRootSites = false;
            }

            // Detaches the progress handler once reading is over.
            _reader.SiteRead -= OnReader_SiteRead;

            _panel.ThreadRunning = false;

            NextEnabled = true;
            CancelEnabled = true;
            BackEnabled = true;
        }

        private void OnReader_SiteRead(object sender, ManagerSiteEventArgs args)
        {
            // Events are counted only while the wizard is open and not canceled. Example: the
            // third event with a total of 8 shows "Scanning site 3 of 8".
            if (_manager !=null && !_manager.Canceled && !_manager.FormClosed)
            {
                _currentSiteCount++;
                _panel.ReadingText = string.Format("Scanning site {0} of {1}", _currentSiteCount, _totalSiteCount);
                
            }
        }
    }
}
