/*
 * Pushes changes from an in-memory model of sites, lists, folders, files, properties and security
 * entities to a SharePoint target through a single contents manager, then copies what the server
 * returns back into the model. Each commit, delete, rename and modify method takes one command and
 * converts model items to manager objects with SPS2003Converter. It calls _contentManager, writes
 * the server's ids, names, URLs, choices and extra data back onto the model, and adds a row to
 * InfoStore.CommitReport. Most failures are caught, recorded on the command and returned as false
 * rather than thrown. _contentManager must be built by Initialize or InitContentsManagerForCommit
 * before any commit method runs, and Dispose releases it. _sourceListGuidToDictionaryOfItemIDs is
 * filled by FinalizeAfterCommit and FillDictionaryOfListToItemIDs and read by
 * GetUpdatedLookupValue to turn source item ids inside lookup values into target ids.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Security;
using Talnelio.DE2.SPS2003.Utilities;
using Talnelio.DE2.SPS2003.WebPart;
using Talnelio.DE2.SPS2003.WebPart.Fixers;
using Talnelio.DE2.XmlStore;
using CalneNia;
using SecurityEntity = Talnelio.Common.Security.SecurityEntity;
using LookupToChoice = Talnelio.Common.SPS2003Handler.LookupToChoice;
using WebPartMappingEntry = Talnelio.Common.SPS2007Handler.WebPartMappingEntry;
using PropertyEntry = Talnelio.Common.SPS2007Handler.PropertyEntry;

#endregion

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    ///   SPSCommitter class.
    /// </summary>
    public abstract class SPSCommitter : BaseCommitter, IWebPartsService, IQuickLaunchService,
                                         ITopNavigationBarService
    {
        #region fields

        /// <summary>
        /// Set at the end of every Dispose call so the release work inside the guard runs only on
        /// the first call.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The only route to the target server used by every commit method; null until
        /// InitContentsManager runs, replaced by ResetContentManager and disposed and cleared by
        /// Dispose.
        /// </summary>
        protected ISPSContentsManager _contentManager;

        /// <summary>
        /// List of updated folder Id from Source List Items
        /// </summary>
        protected Dictionary<string, Dictionary<string,string>> _sourceListGuidToDictionaryOfItemIDs = new Dictionary<string, Dictionary<string,string>>();

        /// <summary>
        /// List of trusted domain users/groups that have been added to the SPWeb
        /// </summary>
        protected ADSecurityEntityCollectionSync _trustedDomainAdEntities = new ADSecurityEntityCollectionSync();

        /// <summary>
        /// The zone mapper provides an easy way to look at what zone in SP 2010 a zone in SP 2003/2007 maps to
        /// </summary>
        public IZoneMapper ZoneMapper;

        /// <summary>
        /// Webpart mapping xml reader
        /// </summary>
        private IWebPartMapper _webPartMapper;

        #endregion

        #region methods

        /// <summary>
        /// No contents manager is created here; Initialize builds it on first use.
        /// </summary>
        protected SPSCommitter(SPS2003InfoStore infoStore) : base(infoStore)
        {
        }

        #region Emergence In Site Specific

        /// <summary>
        /// The abstract members are the target-specific steps the shared methods below rely on; for
        /// example CommitRename hands areas to RenameSPS2003Area and CommitCreateList hands the
        /// actual creation to ConcreteCreateList.
        /// </summary>
        protected abstract bool CommitCreateArea(CreateSPS2003AreaCommand cmd);

        protected abstract bool RenameSPS2003Area(RenameSPS2003ItemCommand cmd);

        /// <summary>
        /// CommitCreateList ignores the returned list and keeps reading the SPList it passed in, so
        /// an implementation must write the server's names, choices and ids into that same object.
        /// </summary>
        protected abstract SPList ConcreteCreateList(SPList list, SPS2003ListTemplate listTemplate, CommitCommand cmd);

        protected abstract bool CommitDelete(DeleteItemCommand cmd);

        protected abstract bool CommitUpdatePermissionsLevel(UpdateSPS2007SecurityRolesCommand cmd);

        /// <summary>
        /// Called once by InitContentsManager with a configuration whose LookupToChoiceHandling is
        /// already set from the options; the result becomes _contentManager.
        /// </summary>
        protected abstract ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration);

        protected abstract override bool ConcreteCommitCommand(Command cmd);

        public abstract bool AddWebPartsToPage(AddWebPartsCommand cmd);

        public abstract bool AddWelcomePageWebPartsToPage(AddWelcomePageWebPartsCommand cmd);

        public abstract bool CommitUpdateQuickLaunch(AddQuickLaunchCommand addQuickLaunchCommand);

        public abstract bool CommitUpdateTopNavigationBar(AddTopNavigationBarCommand addTopNavigationBarCommand);

        protected abstract bool CommitAddContentTypesToList(AddContentTypesToListCommand cmd);
        #endregion

        /// <summary>
        /// Creates every property of the command on the target list one at a time and reconciles
        /// each name back into the model. Returns true when there is nothing to do, false as soon
        /// as the server refuses or throws on a property, and false without stopping the loop when
        /// only the name step fails. Properties created before an abort stay on the server, and the
        /// default-view hook is then skipped.
        /// </summary>
        protected bool CommitModifyPropertySet(ModifySPS2003PropertySetCommand cmd)
        {
            // An empty command has nothing to send, so neither the server nor the default-view
            // hook is touched.
            if (cmd.InfoItemProperties.Count == 0)
            {
                return true;
            }

            if (cmd.List == null)
            {
                // A null list is a caller error and is raised, not reported.
                throw new ArgumentException("SPS2003BaseList");
            }

            // A list missing from the model is logged as a warning and counted as success, so the
            // command is not treated as failed.
            if (!InfoStore.ItemExists(cmd.List))
            {
                Log.WriteLine("Commands", "Warning: SPSCommitter.CommitModifyPropertySet: was not committed since {0} does not exist",
                              cmd.List);
                return true;
            }

            Log.WriteLine("Commands", "SPSCommitter.CommitModifyPropertySet: {0}", cmd.List);

            bool succeeded = true;
            SPList managerList = SPS2003Converter.GetListManager(cmd.List);
            // Every converted property is collected here, including ones whose name step later
            // fails, because the whole collection goes to the default-view hook at the end.
            PropertyCollection managerProperties = new PropertyCollection(cmd.InfoItemProperties.Count);
            foreach (InfoItemProperty infoItemProperty in cmd.InfoItemProperties)
            {
                Property managerProperty = SPS2003Converter.CreatePropertyFromInfoItemProperty(infoItemProperty);
                managerProperties.Add(managerProperty);

                try
                {
                    // A false answer or an exception ends the whole command at once with a single
                    // failure row in the commit report.
                    if (!_contentManager.CreateProperty(managerList, managerProperty))
                    {
                        InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set",
                                                   false);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                    string list = cmd.List != null ? cmd.List.Url : "Unknown list";
                    string property = infoItemProperty != null ? infoItemProperty.Name : "Unknown property";
                    Log.WriteLine(LogLevel.Error, LogName, "Failed updating property {0} for list {1}", property, list, ex);
                    InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set",
                                                   false);
                    return false;
                }

                try
                {
                    // The server must have left a name on the property; an empty one goes to the
                    // catch below and marks the command as failed.
                    if (managerProperty.Name == "")
                    {
                        throw new DEUnexpectedException("Name");
                    }

                    // The server may give the field a different name from the model's. The model
                    // property then takes the server name, and any other model property already
                    // holding that name is first moved to the name plus the lowest free counter.
                    // Example: the server returns "Status" while the model holds "Status" and
                    // "Status1"; the loop tries "Status1" (taken), then "Status2" (free), renames
                    // the old "Status" to "Status2", then this property becomes "Status".
                    if (infoItemProperty.Name != managerProperty.Name)
                    {
                        if (cmd.List.ChildrenPropertySet[managerProperty.Name] != null)
                        {
                            string uniqueName = managerProperty.Name;
                            int i = 0;
                            while (cmd.List.ChildrenPropertySet[uniqueName] != null)
                            {
                                i++;
                                uniqueName = managerProperty.Name + i.ToString();
                            }
                            cmd.List.ChildrenPropertySet[managerProperty.Name].SetName(uniqueName);
                        }
                        infoItemProperty.SetName(managerProperty.Name);
                    }

                    // Copies the server-side extra data onto the model property; this caller
                    // passes true, while CommitCreateLookupProperty passes false.
                    SPSReader.SetPropertyExtraDataFromManagerProperty(infoItemProperty, managerProperty, true);
                }
                catch (Exception ex)
                {
                    string list = cmd.List != null ? cmd.List.Url : "Unknown list";
                    string property = infoItemProperty != null ? infoItemProperty.Name : "Unknown property";

                    string message =
                        string.Format("Failed updating property's name for property '{0}' in list '{1}'",
                                      property, list);

                    // A naming failure is logged to the execution report and the log and flips the
                    // result, but the loop goes on with the remaining properties.
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, message);
                    Log.WriteLine(LogLevel.Error, LogName, message, ex);

                    InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set",
                                                       false);
                    succeeded = false;
                }

                // Reached for every property that did not abort the method, whether or not the
                // name step above failed.
                InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "", true);
            }


            // Runs once after the loop with every property converted in it.
            AddPropertiesToDefaultView(managerList, managerProperties);


            return succeeded;
        }

        /// <summary>
        /// Hook called after properties change in CommitModifyPropertySet,
        /// CommitCreateLookupProperty, CommitCreateList, CommitListViews and ModifyListProperties;
        /// the base does nothing, so the default view is only touched by subclasses that override
        /// it.
        /// </summary>
        protected virtual void AddPropertiesToDefaultView(SPList listToCreate, PropertyCollection properties)
        {
            //do nothing
        }

        /// <summary>
        /// Same flow as CommitModifyPropertySet, but built for lookup columns: each property is
        /// first re-pointed at its target list, a column the server turned into a choice field
        /// becomes a choice property in the model, and at the end either the list's migrated views
        /// are renamed to the new field names or the default-view hook runs.
        /// </summary>
        protected bool CommitCreateLookupProperty(CreateLookupPropertyCommand cmd)
        {
            if (cmd.InfoItemProperties.Count == 0)
            {
                return true;
            }

            if (cmd.List == null)
            {
                throw new ArgumentException("SPS2003BaseList");
            }

            if (!InfoStore.ItemExists(cmd.List))
            {
                Log.WriteLine("Commands", "Warning: SPSCommitter.CommitCreateLookupProperty: was not committed since {0} does not exist",
                              cmd.List);
                return true;
            }

            Log.WriteLine("Commands", "SPSCommitter.CommitCreateLookupProperty: {0}", cmd.List);

            bool succeeded = true;
            SPList managerList = SPS2003Converter.GetListManager(cmd.List);
            PropertyCollection managerProperties = new PropertyCollection(cmd.InfoItemProperties.Count);
            // Keyed by the converted name taken before CreateProperty, while the stored object is
            // read after the server call, so a name the server changed shows up as key versus
            // value when the views are rewritten.
            Dictionary<string, Property> propertyDictionary = new Dictionary<string, Property>();
            foreach (InfoItemProperty infoItemProperty in cmd.InfoItemProperties)
            {
                // Re-points the lookup before conversion so the manager property is built against
                // the target list.
                LookupUtils.TryUpdateLookupProperty(cmd.List, infoItemProperty);
                Property managerProperty = SPS2003Converter.CreatePropertyFromInfoItemProperty(infoItemProperty);
                managerProperties.Add(managerProperty);
                propertyDictionary[managerProperty.Name] = managerProperty;
                try
                {
                    if (!_contentManager.CreateProperty(managerList, managerProperty))
                    {
                        InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set",
                                                   false);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                    string list = cmd.List != null ? cmd.List.Url : "Unknown list";
                    string property = infoItemProperty != null ? infoItemProperty.Name : "Unknown property";
                    Log.WriteLine(LogLevel.Error, LogName, "Failed updating property {0} for list {1}", property, list, ex);
                    InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set",
                                                   false);
                    return false;
                }

                try
                {
                    if (managerProperty.Name == "")
                    {
                        throw new DEUnexpectedException("Name");
                    }

                    if (infoItemProperty.Name != managerProperty.Name)
                    {
                        if (cmd.List.ChildrenPropertySet[managerProperty.Name] != null)
                        {
                            string uniqueName = managerProperty.Name;
                            int i = 0;
                            while (cmd.List.ChildrenPropertySet[uniqueName] != null)
                            {
                                i++;
                                uniqueName = managerProperty.Name + i.ToString();
                            }
                            cmd.List.ChildrenPropertySet[managerProperty.Name].SetName(uniqueName);
                        }
                        infoItemProperty.SetName(managerProperty.Name);
                    }


                    // When the server answered with a Choice or MultiChoice field, the model
                    // property is switched to a choice property and given the server's choices so
                    // the model matches what now exists on the target.
                    if (managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.Choice || managerProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.MultiChoice)
                    {
                        infoItemProperty.FallBackToChoiceProperty();
                        infoItemProperty.SetListValues(managerProperty.Choices);
                    }

                    SPSReader.SetPropertyExtraDataFromManagerProperty(infoItemProperty, managerProperty, false);
                }
                catch (Exception ex)
                {
                    string list = cmd.List != null ? cmd.List.Url : "Unknown list";
                    string property = infoItemProperty != null ? infoItemProperty.Name : "Unknown property";

                    string message =
                        string.Format("Failed updating property's name for property '{0}' in list '{1}'",
                                      property, list);

                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, message);
                    Log.WriteLine(LogLevel.Error, LogName, message, ex);

                    InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "Failed updating property set", false);
                    succeeded = false;
                }

                InfoStore.CommitReport.AddItem("Update property set", null, cmd.Item, "", true);
            }


            #region check if we added view fields
            // Looks through every command executed so far for an AddViewsToListCommand on this
            // very list object; the first match is enough.
            bool anyViews = false;
            foreach (Command command in InfoStore.ExecutedCommands)
            {
                if (command is AddViewsToListCommand && ((AddViewsToListCommand)command).List == cmd.List)
                {
                    anyViews = true;
                    break;
                }
            }
            #endregion
            // With views being migrated for the list, existing views get their field references
            // renamed through propertyDictionary; otherwise only the default-view hook runs.
            if (anyViews)
            {
                SPSContentsManager.UpdateListViewsWithNewPropertyNames(managerList, propertyDictionary);
            }
            else
            {
                AddPropertiesToDefaultView(managerList, managerProperties);
            }

            return succeeded;
        }

        /// <summary>
        /// Updates one existing property on the list that owns its property set. Returns true
        /// without any server call when that list cannot be found, is missing from the model or is
        /// broken. Returns false only when the server update refuses or an exception is caught.
        /// </summary>
        protected bool CommitModifyProperty(ModifySPS2003PropertyCommand cmd)
        {
            InfoItemProperty infoItemProperty = cmd.InfoItemProperty;

            Log.WriteLine("Commands", "SPSCommitter.CommitModifyProperty: {0}", infoItemProperty);

            // The log line above runs before this check, so a null property is logged and then
            // raised.
            if (infoItemProperty == null)
            {
                throw new ArgumentException("InfoItemProperty");
            }

            // When no list uses the property set, the method returns true and nothing is sent.
            var list = ((SPS2003InfoStore) InfoStore).GetListUsingPropertySet(cmd.InfoItemProperty.InfoItemPropertySet,false);
            bool succeeded = true;

            if (list != null)
            {
                var terms = new List<string>();
                //CommitMP - Add dummy values to field before any update happens
                bool isMMP = infoItemProperty.IsManagedMetadataProperty;

                // For managed-metadata properties the terms are ensured in the term store first;
                // the values it returns replace the field's list values below instead of a server
                // property update.
                if (isMMP)
                {
                    // Passes the property set name, the model's list values, the list title and
                    // the property name straight to the contents manager.
                    terms = UpdateTermStore(infoItemProperty.InfoItemPropertySet.Name, infoItemProperty.ListValues, list.Title, infoItemProperty.Name);
                }

                try
                {
                    // A list missing from the model gets a failure row in the report, yet the
                    // method still returns true.
                    if (!InfoStore.ItemExists(list))
                    {
                        Log.WriteLine("Commands", "SPSCommitter.CommitModifyProperty was not committed since {0} does not exist", 
                            new[]{list});
                        InfoStore.CommitReport.AddItem("Update property", null, list, "Failed updating property: list does not exist", false);
                        return succeeded;
                    }
                    else if (list.IsBroken)
                    {
                        // Broken lists are skipped silently and count as success.
                        return succeeded;
                    }

                    // The converted property is used only by the non-managed-metadata branch
                    // below.
                    Property managerProperty = SPS2003Converter.CreatePropertyFromInfoItemProperty(infoItemProperty);

                    //CommitMP - Update to add dummy values to field before any update happens
                    if (isMMP)
                    {
                        //Update terms in field
                        list.ChildrenPropertySet[infoItemProperty.Name].SetListValues(terms.ToArray());
                    }
                    else if (!_contentManager.UpdateProperty(SPS2003Converter.GetListManager(list), managerProperty))
                    {
                        // A false answer from the server is reported and recorded, but no
                        // exception is raised.
                        InfoStore.CommitReport.AddItem("Update property", null, list, "Failed updating property", false);
                        succeeded = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while updating is kept on the command, logged with the list
                    // URL and reported, and the method returns false.
                    cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                    string lst = list != null ? list.Url : "Unknown list";
                    string property = infoItemProperty.Name;
                    Log.WriteLine(LogLevel.Error, LogName, "Failed updating property '{0}' for list '{1}'", property, lst, ex);
                    InfoStore.CommitReport.AddItem("Update property", null, list, cmd.FailureMessage, false);
                    succeeded = false;
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Returns the site manager of the first home area found among the virtual server's
        /// children, or null when there is none; CommitCreateWss passes the result straight into
        /// both site creation calls.
        /// </summary>
        protected static Site GetManagerPortal(SPS2003VirtualServer virtualServer)
        {
            foreach (InfoItem infoItem in virtualServer)
            {
                if (infoItem is SPS2003HomeArea)
                {
                    return SPS2003Converter.GetSiteManager((SPS2003HomeArea) infoItem);
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a site on the target and then pulls its server state back into the model. The
        /// steps, in order: create a root site or subsite; copy ids, navigation, publishing and
        /// content types; remap associated group ids; match server lists to the model's
        /// auto-created lists; reconcile extra server lists; register the link mapping. Returns
        /// false only when creation throws or the site comes back with an empty Guid. Failures
        /// after that are logged and the method still returns true.
        /// </summary>
        protected bool CommitCreateWss(CreateSPS2003WssCommand cmd)
        {
            SPS2003Wss wss = cmd.NewWss;

            Log.WriteLine("Commands", "SPSCommitter.CommitCreateWss: {0}", wss);

            Site siteManager = SPS2003Converter.GetSiteManager(wss);

            #region create site

            //commit Site
            Site createSite;
            InfoItem old;
            // Maps each cross-site group's SpsId, captured before the root site is created, to its
            // group object, so that ids which change during creation can be detected and remapped
            // further down.
            Dictionary<String, SPGroup> crossSiteGroupsManager = new Dictionary<string, SPGroup>();
            Dictionary<SPGroup, String> crossSiteGroupsManagerByGroupUid = new Dictionary<SPGroup, String>();

            try
            {
                SPS2003VirtualServer vs = wss.GetVirtualServer();
                if (wss is ISPS2003RootSite)
                {
                    //rebuild dictionaries with the constants mapping of crosssite groups
                    #region prepare
                    foreach (SPGroup group in siteManager.CrossSiteGroups)
                    {
                        // Groups without an SpsId cannot be keyed and are left out of the
                        // remapping.
                        if (group.SpsId != null)
                        {
                            crossSiteGroupsManager[group.SpsId] = group;
                            crossSiteGroupsManagerByGroupUid[group] = group.SpsId;
                        }
                    }
                    #endregion
                    // Root sites are created from the converted template and the portal. Subsites
                    // are created from the language, template name and web template feature id.
                    createSite = _contentManager.CreateRootSite(siteManager,
                                                                SPS2003Converter.GetManagerTemplate(wss.Template),
                                                                GetManagerPortal(vs), cmd.ErrorInfo);
                }
                else
                {
                    createSite = _contentManager.CreateSubSite(siteManager, wss.Language.LanguageId,
                                                           wss.Template.Name, cmd.ErrorInfo, GetManagerPortal(vs), wss.Template.WebTemplateFeatureId);
                }
                // Reloads the created site from the server before its data is read.
                _contentManager.GetSite(createSite, false, false);
                // The original deploy source is kept in old for the link registration at the end,
                // and cleared on the model once the site exists.
                old = wss.DeploySource;
                wss.DeploySource = null;
            }
            catch (Exception ex)
            {
                // The project's own exception type carries structured error info, which is copied
                // onto the command as well as the message text.
                if (ex is TalnelioException)
                {
                    cmd.ErrorInfo = ((TalnelioException)ex).ErrorInfo;
                }
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = wss.Url;
                Log.WriteLine(LogLevel.Error, LogName, "Failed creating WSS '{0}'", site, ex);
                InfoStore.CommitReport.AddItem("Create site", null, wss, cmd.FailureMessage, false);
                return false;
            }
            #endregion

            SPSReader reader = null;

            #region load site data + load site lists to get some more data
            try
            {
                // A site that came back without a Guid cannot be addressed, so nothing further is
                // copied and the user is told to delete it by hand.
                if (createSite.Guid == Guid.Empty)
                {
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                             "Site '{0}' returned from SharePoint with no site ID any modification will be pending, delete the Site manually from SharePoint before retrying to commit", wss.Title);
                    cmd.FailureMessage = "The Site has been created with no site ID. Delete the Site manually from SharePoint before retrying to commit.";
                    return false;
                }
                // Root sites take their root id from the server and have the server's site users
                // added to the security store. Subsites copy the root id from their root site in
                // the model.
                if (wss is ISPS2003RootSite)
                {
                    #region RootSiteId
                    ((ISPS2003RootSite) wss).RootSiteId = createSite.RootSiteId;

                    //update site security data
                    InfoStore.InfoStoreSecurity.AddItemSecurityEntity(wss,createSite.SiteUsers);

                    #endregion
                }
                else
                {
                    wss.RootSiteId = wss.GetRootSite().RootSiteId;
                }

                // The web id arrives as a string and is parsed here; a value that is not a Guid
                // throws into the outer catch, which only logs, so the method still returns true.
                wss.Guid = createSite.Guid;
                wss.WebID = new Guid(createSite.Web.WebId);
                wss.WelcomePageUrl = createSite.Web.WelcomePageUrl;
                wss.TimeZone = createSite.TimeZone;

                wss.QuickLaunch = createSite.QuickLaunch;
                wss.TopNavigationBar = createSite.TopNavigationBar;
                wss.IncludePageNavigation = createSite.IncludePageNavigation;
                wss.IncludeSubSiteNavigation = createSite.IncludeSubSiteNavigation;
                wss.ExcludedUrlsWithGuid = createSite.ExcludedUrlsWithGuid;
                wss.ExcludedCurrentNavUrlsWithGuid = createSite.ExcludedCurrentNavUrlsWithGuid;
                wss.GlobalIncludeSubSites = createSite.GlobalIncludeSubSites;
                wss.GlobalIncludePages = createSite.GlobalIncludePages;
                wss.CurrentIncludeSubsites = createSite.CurrentIncludeSubsites;
                wss.CurrentIncludePages = createSite.CurrentIncludePages;

                // only valid for publishing sites
                wss.IsPublishingActivated = createSite.IsPublishingActivated;
                wss.IsPublishingInfrastructureActivated = createSite.IsPublishingInfrastructureActivated;

                wss.InheritCurrentNavigation = createSite.InheritCurrentNavigation;

                // Two blocks depend on content type support: the first turns the server's site
                // columns into model property sets, the second pushes content types and then reads
                // them back.
                if (InfoStore.SupportsContentTypes)
                {
                    //setting site columns of SPWeb to InfoItemProperty s
                    SPS2007Reader.ConvertSiteColumnsToInfoItemPropertySetAndSetColumns(wss, createSite);

                }
                if (InfoStore.SupportsContentTypes)
                {
                    #region Adding content types to SPWeb before retrieving data from SPWeb

                    // Content types are pushed when either the site or its template carries any;
                    // both branches convert from the site itself.
                    if (wss.ContentTypes != null && wss.ContentTypes.Count > 0)
                    {
                        ((ISPS2007ContentsManager)_contentManager).AddContentTypesToSite(createSite,
                            SPS2003Converter.ConvertSPSContentTypeToSiteManagerContentType(wss));
                    }
                    else if (wss.Template != null && wss.Template.ContentTypes != null && wss.Template.ContentTypes.Count > 0)
                    {
                        ((ISPS2007ContentsManager)_contentManager).AddContentTypesToSite(createSite,
                            SPS2003Converter.ConvertSPSContentTypeToSiteManagerContentType(wss));
                    }

                    #endregion
                    // When the server reports content types, the model's list is replaced by the
                    // converted server set.
                    if (createSite.ContentTypes != null && createSite.ContentTypes.Length > 0)
                    {
                        wss.ContentTypes = SPS2003Converter.ConvertSiteManagerContentTypeToSPSContentType(wss, createSite);
                    }
                }
                // A root site has its own database name; a subsite copies its parent's, which must
                // be an SPS2003Site.
                if (wss is ISPS2003RootSite)
                {
                    wss.SiteDbName = createSite.SiteDbName;
                }
                else
                {
                    wss.SiteDbName = ((SPS2003Site)wss.Parent).SiteDbName;
                }

                if (wss.Url != createSite.Url)
                {
                    string oldUrl = wss.Url;
                    wss.Url = createSite.Url;
                    wss.Name = createSite.Url;
                    wss.RootSiteId = createSite.RootSiteId;
                    UpdateSubItemsUrl(wss, oldUrl);
                }

                // Only for non-file-system targets with unique permissions. Each associated group
                // id is kept when it already is a Guid; otherwise it is taken from the matching
                // site metadata key when that key exists.
                if (InfoStore.InfoStoreType != InfoStoreType.SPS2003FileSystem && !wss.InheritSecurity)
                {
                    #region Finding out rooteweb group asosiations (LUID's)
                    String value;
                    if (wss.AssociateMemberGroup == null || !(Talnelio.Common.Utils.IsGuid(wss.AssociateMemberGroup)))
                    {
                        if (createSite.MetaData.TryGetValue("vti_associatemembergroup", out value))
                        {
                            wss.AssociateMemberGroup = value;
                        }
                    }

                    if (wss.AssociateOwnerGroup == null || !(Talnelio.Common.Utils.IsGuid(wss.AssociateOwnerGroup)))
                    {
                        if (createSite.MetaData.TryGetValue("vti_associateownergroup", out value))
                        {
                            wss.AssociateOwnerGroup = value;
                        }
                    }

                    if (wss.AssociateVisitorGroup == null || !(Talnelio.Common.Utils.IsGuid(wss.AssociateVisitorGroup)))
                    {
                        if (createSite.MetaData.TryGetValue("vti_associatevisitorgroup", out value))
                        {
                            wss.AssociateVisitorGroup = value;
                        }
                    }

                    // The created-groups value is only filled when the model has none.
                    if (wss.CreatedAssociateGroups == null)
                    {
                        if (createSite.MetaData.TryGetValue("vti_createdassociategroups", out value))
                        {
                            wss.CreatedAssociateGroups = value;
                        }
                    }

                    #endregion
                }

                #region checking stateful owneship
                // For a root site on a non-file-system target, walks the site tree breadth-first.
                // A site is marked when its member, owner or visitor group id is a key in
                // crossSiteGroupsManager whose group now carries a different SpsId. Example: a
                // group captured under "12" now has SpsId "57", so a site whose member group is
                // "12" is marked and later rewritten to "57".
                if (InfoStore.InfoStoreType != InfoStoreType.SPS2003FileSystem && wss is ISPS2003RootSite)
                {
                    List<SPS2003Wss> objectsToFix = new List<SPS2003Wss>();
                    Queue<InfoItem> siteQueue = new Queue<InfoItem>();
                    siteQueue.Enqueue(wss);
                    while (siteQueue.Count > 0)
                    {
                        // Children are queued before the site itself is inspected; items that are
                        // not composites come out as null and are skipped.
                        InfoItem parent = siteQueue.Dequeue() as CompositeInfoItem;
                        if (parent != null)
                        {

                            foreach (InfoItem child in (CompositeInfoItem)parent)
                            {
                                siteQueue.Enqueue(child);
                            }
                            if (parent is SPS2003Wss)
                            {
                                SPS2003Wss wssToInspect = parent as SPS2003Wss;
                                SPGroup finalGroup, finalGroup2, finalGroup3;
                                if (!string.IsNullOrEmpty(wssToInspect.AssociateMemberGroup) && crossSiteGroupsManager.TryGetValue(wssToInspect.AssociateMemberGroup, out finalGroup) && wssToInspect.AssociateMemberGroup != finalGroup.SpsId)
                                {
                                    objectsToFix.Add(wssToInspect);
                                    // The continue only skips the remaining checks, so each site
                                    // is added to objectsToFix at most once.
                                    continue;

                                }
                                else if (!string.IsNullOrEmpty(wssToInspect.AssociateOwnerGroup) && crossSiteGroupsManager.TryGetValue(wssToInspect.AssociateOwnerGroup, out finalGroup2) && wssToInspect.AssociateOwnerGroup != finalGroup2.SpsId)
                                {
                                    objectsToFix.Add(wssToInspect);
                                    continue;
                                }
                                else if (!string.IsNullOrEmpty(wssToInspect.AssociateVisitorGroup) && crossSiteGroupsManager.TryGetValue(wssToInspect.AssociateVisitorGroup, out finalGroup3) && wssToInspect.AssociateVisitorGroup != finalGroup3.SpsId)
                                {
                                    objectsToFix.Add(wssToInspect);

                                }


                            }
                        }
                    }
                    // Every marked site gets all three associations and its created-group ids
                    // remapped; ids not found in the dictionary stay as they are.
                    foreach (SPS2003Wss wssToFix in objectsToFix)
                    {
                        SPGroup finalGroup;
                        if (crossSiteGroupsManager.TryGetValue(wssToFix.AssociateMemberGroup, out finalGroup))
                        {
                            wssToFix.AssociateMemberGroup = finalGroup.SpsId;
                        }
                        if (crossSiteGroupsManager.TryGetValue(wssToFix.AssociateOwnerGroup, out finalGroup))
                        {
                            wssToFix.AssociateOwnerGroup = finalGroup.SpsId;
                        }
                        if (crossSiteGroupsManager.TryGetValue(wssToFix.AssociateVisitorGroup, out finalGroup))
                        {
                            wssToFix.AssociateVisitorGroup = finalGroup.SpsId;
                        }
                        foreach (string createdGroupSpsId in wssToFix.CreatedAssociateGroupsId)
                        {
                            if (crossSiteGroupsManager.TryGetValue(createdGroupSpsId, out finalGroup))
                            {
                                wssToFix.UpdateAssociateGroup(createdGroupSpsId, finalGroup.SpsId);
                            }
                        }
                    }
                }
                #endregion

                #region update ITEMS data
                // Reads every list the new site already has on the server, hidden ones included
                // when the option asks for it.
                SPListCollection spslistCollection = _contentManager.GetLists(SPS2003Converter.GetSiteManager(wss),Options.OptionReadHiddenList, string.Empty, false);
                Dictionary<string, SPList> managerListsByName = new Dictionary<string, SPList>(StringComparer.CurrentCultureIgnoreCase);
                Dictionary<string, SPList> managerListsByUrl = new Dictionary<string, SPList>(StringComparer.CurrentCultureIgnoreCase);
                if (spslistCollection != null)
                {
                    // Walks backwards so RemoveAt does not shift entries still to be visited.
                    // Names and URLs are compared case-insensitively, and the highest-index list
                    // wins. Example: lists at positions 0 and 3 both named "Tasks" keep the one at
                    // 3 and drop the one at 0.
                    for (int ind = spslistCollection.Count - 1; ind >= 0; ind--)
                    {
                        SPList managerList = spslistCollection[ind];
                        if (managerListsByName.ContainsKey(managerList.Name))
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "We got 2 lists with the same name: {0}", managerList.Name);
                            spslistCollection.RemoveAt(ind);
                        }
                        else if (managerListsByUrl.ContainsKey(managerList.Url))
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "We got 2 lists with the same url: {0}", managerList.Url);
                            spslistCollection.RemoveAt(ind);
                        }
                        else
                        {
                            managerListsByName.Add(managerList.Name, managerList);
                            managerListsByUrl.Add(managerList.Url, managerList);

                            //bug fix add sources for decoding itemstataus (update is done after)
                            InfoItem oldList = cmd.CreatedItem.InfoStore[managerList.Url];
                            if (oldList != null)
                            {
                                managerList.SourceXml = oldList.SourceXml;
                                _contentManager.WriteItemSourceToPropertyBag(managerList);  //writing oldsource after reload site data to newly created managerlist
                            }
                        }
                    }
                }
                #endregion

                #region update LIST data
                //update list data before updating its Views(when creating a new listusing activex we must create property first)
                HashSet<SPS2003BaseList> modifiedLists = new HashSet<SPS2003BaseList>();
                // Scans a copy of the executed commands; lists that had their properties modified
                // get true as the second UpdateListData argument.
                foreach (var command in new List<Command>(InfoStore.ExecutedCommands)) {
                    if (command is ModifyListPropertiesCommand) {
                        modifiedLists.Add(((ModifyListPropertiesCommand) command).List);
                    }
                }
                foreach (InfoItem item in wss)
                {
                    var targetList = item as SPS2003BaseList;
                    // Only lists the model marks as auto-created are matched to server lists, by
                    // URL first and then by name.
                    if (targetList != null && targetList.IsAutomaticallyCreated)
                    {
                        SPList managerList;
                        if (!managerListsByUrl.TryGetValue(targetList.Url, out managerList) && !managerListsByName.TryGetValue(targetList.Name, out managerList))
                        {

                            var sb = new StringBuilder();
                            string sToClean = item.Url;
                            for (int i = 0; i < sToClean.Length; i++)
                            {
                                if (sToClean[i] <= 127)
                                    sb.Append(sToClean[i]);
                            }
                            if (targetList.ServerTemplate == (int)SPListTemplateType.MicroFeedList)
                            {
                                continue;
                            }
                            else if (!managerListsByUrl.TryGetValue(sb.ToString(), out managerList))
                            {
                                Log.WriteLine("Commands", "Could not find auto-created List '{0}' in Site '{1}'",
                                              ((SPS2003BaseList)item).Title,
                              wss.Title);
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                         "Could not find auto-created List in Site '{0}'. Try reloading the Site before continuing",
                                                         wss.Title);
                                continue;
                            }

                        }

                        // With a match, list data is copied from the server, the list is
                        // registered, its deploy source is cleared, it is marked modified and its
                        // children are rebased.
                        targetList.UpdateListData(managerList, modifiedLists.Contains(targetList));
                        // Registration reads the list's deploy source, so it must run before the
                        // next line clears it.
                        RegisterAutoCreatedListToRedirectorService(cmd.CreatedItem.InfoStore[managerList.Url]);
                        targetList.DeploySource = null;
                        targetList.RaiseModified();
                        UpdateSubItemsUrl(targetList, "");

                        //reassign IDs for auto-created folders.
                        if (wss.IsMeetingSite && targetList.SupportFolders)
                        {
                            var foldersAndFiles = _contentManager.GetItemsAndProperties(managerList, null);
                            foreach (var fileOrFolder in foldersAndFiles)
                            {
                                var oldItem = targetList[fileOrFolder.Name];
                                if (oldItem != null)
                                {
                                    if (oldItem is SPS2003Folder)
                                    {
                                        (oldItem as SPS2003Folder).SpsId = fileOrFolder.Id;
                                    }
                                    else if (oldItem is SPS2003File)
                                    {
                                        (oldItem as SPS2003File).SpsId = fileOrFolder.Id;
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region more deleted autocreated objects processing

                // deletedListsMapping holds this site's auto-created lists already deleted in the
                // model. createdListsMapping holds lists created by commands, and is filled only
                // when OptionRetrieveExistingListOnCreate is set.
                Dictionary<String, SPS2003BaseList> deletedListsMapping = new Dictionary<string, SPS2003BaseList>();
                Dictionary<String, SPS2003BaseList> createdListsMapping = new Dictionary<string, SPS2003BaseList>();

                foreach (Command command in InfoStore.ExecutedCommands)
                {
                    if (command is DeleteItemCommand && ((DeleteItemCommand) command).Item is SPS2003BaseList)
                    {
                        SPS2003BaseList list = ((DeleteItemCommand)command).Item as SPS2003BaseList;
                        if (list.Parent == wss && list.IsAutomaticallyCreated)
                        {
                            deletedListsMapping.Add(list.Url, list);
                        }
                    }
                    else if (Options.OptionRetrieveExistingListOnCreate)
                    {
                        SPS2003BaseList list = null;
                        if (command is CreateSPS2003ListCommand)
                        {
                            list = ((CreateSPS2003ListCommand)command).NewList;
                            createdListsMapping.Add(list.Url, list);
                        }
                        else if (command is CreateSPS2003DocumentLibraryCommand)
                        {
                            list = ((CreateSPS2003DocumentLibraryCommand)command).NewDocumentLibrary;
                            createdListsMapping.Add(list.Url, list);
                        }
                        else if (command is CreateSPS2003ImageLibraryCommand)
                        {
                            list = ((CreateSPS2003ImageLibraryCommand)command).NewImageLibrary;
                            createdListsMapping.Add(list.Url, list);
                        }
                    }
                }

                // A second pass over the remaining server lists, skipping the home page library;
                // each list has its own try, so one failure only logs.
                foreach (SPList managerList in spslistCollection)
                {
                    if (managerList.ServerTemplate == (int)SPListTemplateType.HomePageLibrary)
                        continue;
                    try
                    {
                        SPS2003BaseList spList;
                        // A list the model already deleted only gets the server Guid, so its
                        // delete command can address it; nothing else is done for it.
                        if (deletedListsMapping.TryGetValue(managerList.Url, out spList))
                        {
                            spList.Guid = managerList.Guid;
                            continue;
                        }

                        var oldList = wss[managerList.Url] as SPS2003BaseList;
                        bool checkForDelete = true;
                        // A model list that is not yet in SPS is skipped when the option is set
                        // and a create command for its URL exists. Otherwise it is treated as
                        // absent and not read, so nothing further happens for it.
                        if (oldList != null && oldList.IsInSps != true)
                        {
                            if (Options.OptionRetrieveExistingListOnCreate)
                            {
                                if (createdListsMapping.ContainsKey(managerList.Url))
                                {
                                    continue;
                                }
                            }
                            oldList = null;
                            checkForDelete = false;
                        }
                        // A server list unknown to the model is read into the site with a reader
                        // created on first need, reused for later lists and disposed in the
                        // finally below.
                        if (oldList == null && checkForDelete)
                        {
                            #region getting new list data from after site creation
                            try
                            {
                                if (reader == null)
                                {
                                    reader = InfoStore.CreateReader() as SPSReader;
                                }
                                reader.GetSiteList(managerList, wss);
                                oldList = wss[managerList.Url] as SPS2003BaseList;
                                reader.GetSubItems(oldList, oldList, null);

                            }
                            catch
                            {
                                Log.WriteLine("Commands",
                                              "SPSCommitter.CommitCreateWss: '{0}' failed reading automatically created list: '{1}'.",
                                              wss, managerList.Url);
                            }
                            #endregion
                        }
                        else if (oldList != null && !oldList.IsAutomaticallyCreated && managerList.AllowDeletion)
                        {
                            _contentManager.DeleteList(managerList);
                            oldList = null;
                        }

                        // An auto-created list matched here is marked as not auto-created and has
                        // its lookup field attributes refreshed from the server list.
                        if (oldList != null && oldList.IsAutomaticallyCreated)
                        {
                            oldList.IsAutomaticallyCreated = false;

                            //CommitLU - fix lookup attributes
                            LookupUtils.RefreshLookupFieldsExtraAttributes(oldList, managerList);
                        }
                        if (oldList != null)
                        {
                            #region sp2010 - "bugfix" old behaviour to copy views over
                            // Views are copied to the server only for the Delete and
                            // RemoveAddedRemovedExisting view options.
                            if (oldList.HandleViewsOption == ListHandleViews.Delete || oldList.HandleViewsOption == ListHandleViews.RemoveAddedRemovedExisting)
                            {
                                managerList.Views = oldList.Views;
                                managerList.HandleViews = oldList.HandleViewsOption;
                                _contentManager.AddViewsToList(managerList);
                            }
                            #endregion
                        }
                    }
                    catch
                    {
                        Log.WriteLine("Commands",
                                      "SPSCommitter.CommitCreateWss: {0} failed deleting automatically created list: {1}",
                                      wss,managerList.Url);
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure after creation is only logged; the method still registers the site
                // and returns true with whatever was copied.
                Log.WriteLine(LogLevel.Error, LogName, "Failed updating details for SPS2003Wss '{0}'", wss.Url, ex);
            }
            finally
            {
                // A failure while disposing the reader is logged and not raised.
                if (reader != null)
                {
                    try
                    {
                        reader.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Failed disposing the reader.", ex);
                    }
                }
            }
            #endregion
            #region Register
            // Registers the mapping from the deploy source captured before it was cleared; the
            // success row carries the registration result.
            bool succeedRegister = RegisterToLinkResolverService(old, wss);
            InfoStore.CommitReport.AddItem("Create site", old, wss, "", true, succeedRegister); 
            #endregion
            return true;
        }

        /// <summary>
        /// Registers an auto-created list only when both the item and its deploy source are lists;
        /// null or other items are ignored.
        /// </summary>
        private void RegisterAutoCreatedListToRedirectorService(InfoItem listItem)
        {
            if (listItem != null && listItem is SPS2003BaseList && listItem.DeploySource is SPS2003BaseList)
            {
                //Register to LinkResolverService 
                InfoItem source = listItem.DeploySource;
                SPS2003BaseList list = (SPS2003BaseList)listItem;
                bool succeedRegister = RegisterToLinkResolverService(source, list);
                InfoStore.CommitReport.AddItem("Auto-Created Lists of Site", source, list, "", true, succeedRegister); 
            }
            
        }

        /// <summary>
        /// Creates a list, document library or image library. It records each property's original
        /// name, lets ConcreteCreateList build the list, and then copies back the names, choices,
        /// extra data, new field ids and content types the server settled on. Returns false when
        /// the command type is unknown, when creation throws, or when copying back throws;
        /// otherwise it registers the list and returns true.
        /// </summary>
        protected bool CommitCreateList(CommitCommand cmd)
        {
            SPS2003BaseList list = null;
            SPS2003ListTemplate listTemplate;
            try
            {
                // The new list and template are taken from the concrete command type; any other
                // type throws into the catch, which reports with a null list.
                if (cmd is CreateSPS2003DocumentLibraryCommand)
                {
                    list = ((CreateSPS2003DocumentLibraryCommand)cmd).NewDocumentLibrary;
                    listTemplate = ((CreateSPS2003DocumentLibraryCommand)cmd).ListTemplate;
                }
                else if (cmd is CreateSPS2003ImageLibraryCommand)
                {
                    list = ((CreateSPS2003ImageLibraryCommand)cmd).NewImageLibrary;
                    listTemplate = ((CreateSPS2003ImageLibraryCommand)cmd).ListTemplate;
                }
                else if (cmd is CreateSPS2003ListCommand)
                {
                    list = ((CreateSPS2003ListCommand)cmd).NewList;
                    listTemplate = ((CreateSPS2003ListCommand)cmd).ListTemplate;
                }
                else
                {
                    throw new DEUnexpectedException("Command");
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string command = cmd.GetType().Name;
                string message = string.Format("Failed migrating '{0}'", command);
                Log.WriteLine(LogLevel.Error, LogName, message, ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, message);
                InfoStore.CommitReport.AddItem("Create list", null, list, cmd.FailureMessage, false);
                return false;
            }

            #region PreCommit creating new manager list

            InfoItem oldItem;
            SPList managerList = null;
            try
            {
                // The list's source XML and related property mapping travel on the manager list to
                // the creation call.
                managerList = SPS2003Converter.GetListManager(list);
                managerList.SourceXml = list.SourceXml;
                managerList.RelatedPropertyMapping = list.RelatedPropertyMapping;
                string handleViewOption;
                // The view option comes from the global option, but a generic list whose content
                // type order contains "Event" is forced to DoNotMigrate.
                HandleViews config = Options.OptionHandleViews;
                handleViewOption = config.ToString();
                //Checking if list is calendar list only
                if (managerList.ServerTemplate == (int)SPListTemplateType.GenericList) //custom list
                {
                    if (managerList.ContentTypeOrder.Contains("Event"))
                    {
                        handleViewOption = "DoNotMigrate";
                    }
                }
                // Parses by name, so an option name with no ListHandleViews member throws into the
                // outer catch.
                managerList.HandleViews =
                    (ListHandleViews)Enum.Parse(typeof(ListHandleViews), handleViewOption);

                // Maps each manager property object to its name before creation, so that after
                // ConcreteCreateList the original name can still find the model property. Example:
                // model "Priority" created as "Priority0" gives ht[p] = "Priority" while p.Name is
                // "Priority0", and the model property is renamed.
                Hashtable ht = new Hashtable();
                foreach (Property managerProperty in managerList.Properties)
                {
                    ht.Add(managerProperty, managerProperty.Name);
                }

                Log.WriteLine("Commands", "SPSCommitter.CommitCreateList: {0}", list);

                try
                {
                    // A creation failure is reported and returns false before the model is
                    // touched.
                    ConcreteCreateList(managerList, listTemplate, cmd);
                }
                catch (Exception ex)
                {
                    cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                    Log.WriteLine(LogLevel.Error, LogName, "Failed creating list '{0}'", list.Url, ex);
                    InfoStore.CommitReport.AddItem("Create list", null, list, cmd.FailureMessage, false);
                    return false;
                }

                // Names of properties the last creation newly added to the list; when there are
                // any, all list properties go to the default-view hook.
                string[] newlyCreatedListProperties = (_contentManager as SPSContentsManager).GetAllNewlyAddedListProperties();

                if (newlyCreatedListProperties.Length > 0)
                {
                    AddPropertiesToDefaultView(managerList, managerList.Properties);
                }

                foreach (Property managerProperty in managerList.Properties)
                {
                    string property = (string) ht[managerProperty];
                    InfoItemProperty infoItemProperty = list.ChildrenPropertySet[property];

                    if (property != managerProperty.Name)
                    {
                        try
                        {
                            infoItemProperty.SetName(managerProperty.Name);
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    // A lookup property the server did not keep as a lookup takes the server's
                    // choices. One kept as a lookup takes them only while its first value still
                    // holds the ";*" form that GetUpdatedLookupValue later turns into ";#".
                    if (infoItemProperty.IsLookupProperty)
                    {
                        if (!managerProperty.IsLookup)
                        {
                            infoItemProperty.SetListValues(managerProperty.Choices);
                        }
                        else if (managerProperty.IsLookup && infoItemProperty.ListValues != null && infoItemProperty.ListValues.Count > 0)
                        {
                            if (infoItemProperty.ListValues[0].IndexOf(";*") != -1)
                            {
                                infoItemProperty.SetListValues(managerProperty.Choices);
                            }
                        }
                    }
                    else if (managerProperty.Choices != null)
                    {
                        if (infoItemProperty.ListValues == null || infoItemProperty.ListValues.Count == 0 ||
                            !Talnelio.Common.Utils.IsValueEqual(managerProperty.Choices, infoItemProperty.ListValues.ToArray()))
                        {
                            infoItemProperty.SetListValues(managerProperty.Choices);
                        }
                    }
                    #region Save extra data for property
                    // Server extra attributes, extra data pairs and the original field name are
                    // stored as extra data on the model property under fixed keys.
                    infoItemProperty.SetExtraData("PropertyExtraAttributesEntry", managerProperty.ExtraAttributes);

                    foreach (KeyValuePair<string, string> data in managerProperty.ExtraData)
                    {
                        infoItemProperty.SetExtraData(data.Key, data.Value);
                    }

                    infoItemProperty.SetExtraData("PropertyOrigNameEntry", managerProperty.OrigName);
                    #endregion

                    #region CommitMP - Write ids of field into infoitem for MMP
                    // Only properties newly added by this creation get the server field id written
                    // into SPID.
                    if (newlyCreatedListProperties.Contains(managerProperty.Name))
                    {
                        if (((SPS2003InfoItemProperty)infoItemProperty).SPID != managerProperty.FieldId.ToString())
                        {
                            ((SPS2003InfoItemProperty)infoItemProperty).SPID = managerProperty.FieldId.ToString();
                        }
                    }
                    #endregion
                }

                // Refreshes the model list from the server list, with the same false flag used for
                // unmodified lists in CommitCreateWss.
                list.UpdateListData(managerList,false);


                #region content types creation

                // Server content types and their order replace the model's when the server reports
                // any.
                if (managerList.ContentTypes != null && managerList.ContentTypes.Count > 0)
                {
                    List<SPS2007ContentType> spsContentTypes = SPS2003Converter.ConvertListManagerContentTypeToSPSContentType(list, managerList);
                    list.ContentTypes = spsContentTypes;
                    list.ContentTypeOrder = managerList.ContentTypeOrder;
                }
                #endregion

                #region Handling choice values of ContentType Property

                // The ContentType property's choices are reset to the server's; a failure here is
                // only logged.
                try
                {
                    InfoItemProperty prop = list.ChildrenPropertySet.GetPropertyByName("ContentType");
                    if (list.ContentTypes != null && prop != null &&
                        managerList.Properties.GetPropertyByName("ContentType").Choices != null)
                    {
                        prop.ListValues = new List<string>();
                        prop.SetListValues(
                            managerList.Properties.GetPropertyByName("ContentType").Choices);
                    }

                }
                catch (Exception e)
                {
                    string message = string.Format("Failed updating choices property of newItem '{0}'",
                                                     list.Url);

                    Log.WriteLine(LogLevel.Error, LogName, message, e);
                }
                #endregion

                // The deploy source is kept for registration and then cleared on the model.
                oldItem = list.DeploySource;
                list.DeploySource = null;

                list.RaiseModified();

            }
            catch (Exception ex)
            {
                // Even after a failure the model list is refreshed from the server list, so it
                // reflects whatever was created.
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);

                if (ex is TalnelioException)
                {
                    cmd.ErrorInfo = ((TalnelioException)ex).ErrorInfo;
                }

                string message = string.Format("Failed updating details of list '{0}'", list.Url);

                Log.WriteLine(LogLevel.Error, LogName, message, ex);

                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, message);

                list.UpdateListData(managerList, false);

                InfoStore.CommitReport.AddItem("Create list", null, list, cmd.FailureMessage, false);

                return false;
            }
            #endregion

            // Children are rebased onto the list's URL, passing an empty old URL.
            UpdateSubItemsUrl(list, "");
            //reassign IDs for auto-created folders.
            if (list.GetParentSite().IsMeetingSite && list.SupportFolders)
            {
                // On meeting sites, server folders and files pass their ids to model children with
                // the same name.
                var foldersAndFiles = _contentManager.GetItemsAndProperties(managerList, null);
                foreach (var itemInServer in foldersAndFiles)
                {
                    var itemLocal = list[itemInServer.Name];
                    if (itemLocal != null)
                    {
                        if (itemLocal is SPS2003Folder)
                        {
                            (itemLocal as SPS2003Folder).SpsId = itemInServer.Id;
                        }
                        else if (itemLocal is SPS2003File)
                        {
                            (itemLocal as SPS2003File).SpsId = itemInServer.Id;
                        }
                    }
                }
            }

            #region Register
            // Registers the mapping from the captured deploy source; the success row carries the
            // registration result.
            bool succeedRegister = RegisterToLinkResolverService(oldItem, list);
            InfoStore.CommitReport.AddItem("Create list", oldItem, list, "", true, succeedRegister); 
            #endregion
            return true;
        }



        /// <summary>
        /// Adds the command list's views on the server and refreshes the model's views from it.
        /// DoNotMigrate returns true with no server call. A failure of the default-view hook is
        /// only logged. The mapping is registered only when the command knows its source list.
        /// </summary>
        protected bool CommitListViews(AddViewsToListCommand cmd)
        {
            Log.WriteLine("Commands", "SPSCommitter.CommitListView: {0}", cmd.List);

            SPS2003BaseList list = cmd.List;

            if (cmd.HandleViewsOption == ListHandleViews.DoNotMigrate)
            {
                return true;
            }

            SPList managerList;
            try
            {
                managerList = SPS2003Converter.GetListManager(cmd.List);

                _contentManager.AddViewsToList(managerList);

                cmd.List.UpdateListViews(managerList);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                Log.WriteLine(LogLevel.Error, LogName, "Failed adding views to list '{0}'", list, ex);
                InfoStore.CommitReport.AddItem("Adding views to list", list.DeploySource, 
                    list, cmd.FailureMessage, false);
                return false;
            }

            try
            {
                AddPropertiesToDefaultView(managerList, managerList.Properties);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed adding properties to default view of the list '{0}'.", list, ex);
            }

            var item = cmd.SourceList;
            if (item != null)
            {
                 //Register to LinkResolverService 
                bool succeedRegister = RegisterToLinkResolverService(item, cmd.List);
                InfoStore.CommitReport.AddItem("Add list Views", item, cmd.List, "", true, succeedRegister);  
            }

            return true;
        }

        protected bool CommitCreateFolder(CreateSPS2003FolderCommand cmd)
        {
            Log.WriteLine("Commands", "SPSCommitter.CommitCreateFolder: {0}", cmd.NewFolder);

            SPS2003Folder folder = cmd.NewFolder;

            // The URL and name lengths are checked before any server call; a failure is reported
            // against the deploy source and returns false.
            string longItemName = GetItemLongUrlNameError(cmd.CreatedItem);
            if (!String.IsNullOrEmpty(longItemName))
            {
                cmd.FailureMessage = String.Format("Folder {0} exceeds SharePoint limitation - For Item: {1}", longItemName, cmd.NewFolder.Url);

                InfoStore.CommitReport.AddItem("Creating folder", folder.DeploySource, folder, cmd.FailureMessage, false);

                Log.WriteLine(LogLevel.Warning, LogName, String.Format("Folder {0} exceeds SharePoint limitation - For Item: {1}", longItemName, cmd.NewFolder.Url), new Exception(String.Format("Folder {0} exceeds SharePoint limitation", longItemName)));
                return false;
            }

            Talnelio.Common.SPS2003Handler.Folder managerFolder;
            try
            {
                // Only the folder's non-empty values are sent, built by
                // CreateDefaultFolderPropertyMappings.
                PropertyCollection properties = CreateDefaultFolderPropertyMappings(cmd);  //added spwrapper code with clone

                Talnelio.Common.SPS2003Handler.Folder folderManager = SPS2003Converter.GetFolderManager(folder);
                // Maps the folder manager's default property objects to their names before they
                // are replaced; returned properties not found here fall back to their own name
                // below.
                Dictionary<Property, string> managerProperties = new Dictionary<Property, string>(folderManager.Properties.Count);
                foreach (Property managerProperty in folderManager.Properties)
                {
                    managerProperties.Add(managerProperty, managerProperty.Name);
                }
                folderManager.Properties = properties;                               
                managerFolder = _contentManager.CreateFolder(folderManager);
                // A null result is raised so the catch reports it as a failure.
                if (managerFolder == null)
                    throw new ApplicationException("Error creating Folder");

                // The success row is written before the properties are copied back; an exception
                // during the copy still reaches the catch and adds a failure row as well.
                folder.SpsId = managerFolder.Id;

                //Register to LinkResolverService 
                bool succeedRegister = RegisterToLinkResolverService(folder.DeploySource, folder);
                InfoStore.CommitReport.AddItem("Creating folder", folder.DeploySource, folder, "", true, succeedRegister);    
                
                folder.DeploySource = null;

                #region updating SP DATA from finely created SP folder to SPStz data

                foreach (Property managerProperty in managerFolder.Properties)
                {
                    string propertyName;
                    if (!managerProperties.TryGetValue(managerProperty, out propertyName))
                    {
                        propertyName = managerProperty.Name;
                    }
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        InfoItemProperty infoItemProperty = folder.ChildrenPropertySet[propertyName];
                        if (propertyName != managerProperty.Name)
                        {
                            infoItemProperty.SetName(managerProperty.Name);
                        }

                        if (infoItemProperty != null)
                        {
                            object infoItemPropertyValue = folder.Properties[infoItemProperty];
                            bool areEqual = false;
                            // A null model value matches a null or empty-string server value.
                            // Otherwise the server value's Equals decides, and a null server value
                            // never matches. Examples: model null, server "" leaves the model
                            // alone; model "A", server null sets the model to null.
                            if (infoItemPropertyValue == null &&
                                (managerProperty.DirectValue == null || (managerProperty.DirectValue is String && (string)managerProperty.DirectValue == String.Empty)))
                            {
                                areEqual = true;
                            }
                            else if (managerProperty.DirectValue != null)
                            {
                                areEqual = managerProperty.DirectValue.Equals(infoItemPropertyValue);
                            }
                            if (!areEqual)
                            {
                                folder.SetPropertyValue(infoItemProperty, managerProperty.DirectValue);
                            }

                            #region Save extra data for property
                            // The same three extra-data entries as in CommitCreateList are stored
                            // on each matched folder property.
                            infoItemProperty.SetExtraData("PropertyExtraAttributesEntry", managerProperty.ExtraAttributes);

                            foreach (KeyValuePair<string, string> data in managerProperty.ExtraData)
                            {
                                infoItemProperty.SetExtraData(data.Key, data.Value);
                            }

                            infoItemProperty.SetExtraData("PropertyOrigNameEntry", managerProperty.OrigName);
                            #endregion

                        }
                    }
                }

                folder.RaiseModified();
                #endregion
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = folder != null ? folder.Url : "Unknown folder";
                Log.WriteLine(LogLevel.Error, LogName, "Failed creating folder '{0}'", site, ex);
                InfoStore.CommitReport.AddItem("Creating folder", folder.DeploySource, folder, cmd.FailureMessage, false);
                return false;
            }

            folder.SpsId = managerFolder.Id;
            folder.Initializing = true;
            folder.Initializing = false;

            return true;
        }

        /// <summary>
        /// Builds the property collection sent when creating a folder. It skips the name, URL,
        /// version and open-command properties, values that are null or print as empty, and
        /// properties the converter cannot map. A DateTime value equal to the project's "today"
        /// indication, on a property with a default value, is sent as the current UTC time; every
        /// other value is sent as is.
        /// </summary>
        private static PropertyCollection CreateDefaultFolderPropertyMappings(CreateSPS2003FolderCommand cmd)
        {
            PropertyCollection managerProperties = new PropertyCollection();

            foreach (KeyValuePair<InfoItemProperty, object> pair in cmd.NewFolder.Properties)
            {
                InfoItemProperty sourceInfoItemProperty = pair.Key;

                object value = pair.Value;
                if (sourceInfoItemProperty.Name == InfoItemProperty.NamePropertyName ||
                    sourceInfoItemProperty.Name == InfoItemProperty.UrlPropertyName ||
                    sourceInfoItemProperty.Name == InfoItemProperty.VersionPropertyName || 
                    sourceInfoItemProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName ||
                    value == null || String.IsNullOrEmpty(value.ToString()))
                {
                    continue;
                }

                Property managerProperty = SPS2003Converter.CreatePropertyFromInfoItemProperty(sourceInfoItemProperty);
                if (managerProperty == null)
                {
                    continue;
                }

                if (sourceInfoItemProperty.PropertyType == Talnelio.DE2.BusinessLogic.PropertyType.DateTime && managerProperty.DefaultValue != null &&
                    (DateTime) value == Talnelio.Common.Utils.DateTimeTodayValueIndication)
                {
                    managerProperty.DirectValue = DateTime.UtcNow;
                }
                else
                {
                    managerProperty.DirectValue = value;
                }

                managerProperties.Add(managerProperty);
            }

            return managerProperties;
        }

        protected static InfoItemProperty GetInfoItemPropertyByIdOrName(InfoItemPropertySet propertySet,
                                                                       string nameOrId)
        {
            // Resolution by id or name is whatever the property set's indexer does.
            return propertySet[nameOrId];
        }


        /// <summary>
        /// Uploads one file, optionally as part of a batch of sibling uploads, and always logs the
        /// elapsed time. Returns true when the batch already committed this file or when the single
        /// upload finishes successfully, and false when validation or the upload fails.
        /// </summary>
        protected bool CommitUploadFile(CreateSPS2003FileCommand cmd)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // The batch path applies only to SharePoint Online targets with the authentication
                // option set and not treated as on-premise. The command must not yet have a batch
                // status, and the item must be a non-data item with no attachments and exactly one
                // version.
                if(Options.OptionUseAzureAuthentication && InfoStore.InfoStoreType == InfoStoreType.SPS2013Online && !Options.OptionIsTargetOnPremiseAsOnline && cmd.BatchCommitSucceedStatus == null && cmd.CommitInfoItem.IsDataItem == false && cmd.CommitInfoItem.Attachments.Count() <= 0 && cmd.CommitInfoItem.CountVersions == 1)
                {
                    //Lets gather all items from current uploaded executed command to list and do a batch upload with the upload API
                    var executedCommands = InfoStore.ExecutedCommands.Where(d => d.GetType() == typeof(CreateSPS2003FileCommand) && cmd.CommitInfoItem.Parent == (d as CreateSPS2003FileCommand).CommitInfoItem.Parent && (d as CreateSPS2003FileCommand).CommitInfoItem.IsDataItem == false && (d as CreateSPS2003FileCommand).CommitInfoItem.Attachments.Count() == 0 && (d as CreateSPS2003FileCommand).CommitInfoItem.CountVersions == 1).Select(d => d as CreateSPS2003FileCommand).ToList();

                    // The batch runs only when at least one sibling passes ValidateUploadFile; the
                    // ones that fail get their failure rows written there.
                    var matchingFilesToBatchPrecommit = executedCommands.Where(d => ValidateUploadFile(d) == true).ToList();

                    if (matchingFilesToBatchPrecommit.Count > 0)
                    {
                        // The batch runs synchronously. On success each validated command with a
                        // true status is finalized, and this call returns true only when its own
                        // file succeeded. Otherwise it falls through to the single upload below.
                        UploadFileBatchCommand uploadFileBatchCmd = new UploadFileBatchCommand(executedCommands, _contentManager, this._infoStore)
                        {
                            Parent = CommandManager.ThreadCommand
                        };
                        //exeucte the batch command
                        if (uploadFileBatchCmd.Execute())
                        {
                            //finalize after commit of each item.
                            foreach (CreateSPS2003FileCommand CurrentCmd in matchingFilesToBatchPrecommit)
                            {
                                if (CurrentCmd.BatchCommitSucceedStatus == true)
                                {
                                    FinalizeAfterCommit(CurrentCmd, uploadFileBatchCmd);
                                }
                            }

                            if (cmd.BatchCommitSucceedStatus == true)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            base.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to perform batch operation. Retrying with individual item wise commit process.");
                            Log.WriteLine("Commands", "Batch Commit: SPSCommitter.CommitUploadFile: {0}", cmd.NewFile);
                        }
                    }
                }
                Log.WriteLine("Commands", "SPSCommitter.CommitUploadFile: {0}", cmd.NewFile);

                // A failed validation has already written its reason and report row.
                if (!ValidateUploadFile(cmd))
                    return false;
                UploadSPS2003FileCommand uploadCommand = new UploadSPS2003FileCommand(cmd, _contentManager, this._infoStore)
                    {
                        Parent = CommandManager.ThreadCommand
                    };
                    // Runs synchronously when the source is an exported item whose root is not
                    // fully downloaded and whose exporter cannot download asynchronously;
                    // otherwise it runs asynchronously. Either way FinalizeAfterCommit waits for
                    // it to finish.
                    if (cmd.SourceFile is IInfoItemExported && cmd.SourceFile.RootItem is IInfoItemExportingDetails && !((IInfoItemExportingDetails)cmd.SourceFile.RootItem).FullDownload && !((XmlInfoStore)cmd.SourceFile.InfoStore).ExporterSupportsAsyncDownload)
                    {
                        uploadCommand.Execute();
                    }
                    else
                    {
                        uploadCommand.ExecuteAsync();
                    }
                    return FinalizeAfterCommit(cmd,uploadCommand);
            }
            finally
            {
                // Runs on every exit, including the early returns.
                sw.Stop();
                Log.WriteLine("Commands", "Commit Upload File took '{0}'", sw.Elapsed);
            }
        }

        /// <summary>
        /// Waits for an upload command, then registers every version of the uploaded file and
        /// records its target id for later lookup translation. Returns false only when the upload
        /// did not succeed.
        /// </summary>
        private bool FinalizeAfterCommit(CreateSPS2003FileCommand cmd, Command uploadCmd)
        {
            DateTime st = DateTime.Now;
            bool exceededMaximumUploadTime = false, stopSignaled = false;
            Command parent = CommandManager.ThreadCommand;

            int maxUploadTime = Options.OptionMaximumUploadTime;
            var stopEventRaised = false;
            // Polls every 100 ms until the command finishes; the timeout and stop flags are
            // recomputed on each pass, so they describe the last pass. The wait does not end on
            // timeout.
            while (!uploadCmd.Finished)
            {
                var diff = DateTime.Now - st;
                exceededMaximumUploadTime = diff.TotalSeconds > maxUploadTime;
                // A stop request is seen only when the parent command shows a progress indicator.
                stopSignaled = parent.RequiresProgressStatusIndicator && parent.CurrentSubIndicator.StopSignaled;
                if (!stopEventRaised)
                {
                    if (stopSignaled || exceededMaximumUploadTime)
                    {
                        stopEventRaised = true;
                    }
                }
                Thread.Sleep(100);
            }

            // A timeout message takes precedence over a cancel message. Example: with a limit of
            // 600 s and a finish after 650 s, the timeout message is set even if the upload then
            // succeeds; only Succeeded decides the result.
            if (exceededMaximumUploadTime)
            {
                cmd.FailureMessage = "Upload file time exceeded for file: " + cmd.SourceFileUrl;
            }
            else if (stopSignaled)
            {
                cmd.FailureMessage = "Upload file canceled by user for file: " + cmd.SourceFileUrl;
            }

            if (!uploadCmd.Succeeded)
            {
                string msg;
                if (exceededMaximumUploadTime)
                {
                    msg = "Upload file time exceeded for file";
                }
                else if (stopSignaled)
                {
                    msg = "Upload file canceled by user for file";
                }
                else
                {
                    msg = cmd.FailureMessage;
                }
                Log.WriteLine("Commands", "{0}", msg);
                InfoStore.CommitReport.AddItem("Uploading file", cmd.SourceFile, cmd.NewFile, msg, false);
                return false;
            }

            // The newest version is registered first, and the walk follows PrevVersion; three
            // versions give three rows, v3, v2 then v1.
            SPS2003File createdFile = (SPS2003File)cmd.NewFile.LastVersion;

            if (Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigrationUpdateProperties ||
                Options.OptionHandleExistingItem == HandleExistingItem.Overwrite)
            {
                try
                {
                    var file = createdFile;
                    string propertyName = Options.OptionTargetFieldToCheckForDuplicates;
                    if (!Talnelio.Common.SPS2003Handler.Constants.propertyNameMapping.TryGetValue(Options.OptionTargetFieldToCheckForDuplicates, out propertyName))
                    {
                        propertyName = Options.OptionTargetFieldToCheckForDuplicates;
                    }
                    var value = file.Properties[propertyName];
                    var modifiedDate = file.Properties["Created"];
                }
                catch (Exception)
                {
                }
            }

            while (createdFile != null)
            {
                InfoItem source = createdFile.DeploySource;
                createdFile.DeploySource = null;

                //Register to LinkResolverService 
                bool succeedRegister = RegisterToLinkResolverService(source, createdFile);
                InfoStore.CommitReport.AddItem("Uploading file", source, createdFile, "", true, succeedRegister);     
                
                createdFile = (SPS2003File)createdFile.PrevVersion;
            }

            //needed in case of retry file !!!
            SPS2003File file1 = cmd.NewFile.OldestVersion as SPS2003File;
            // For a list already present in the lookup map, keyed by its Guid in braced form, the
            // oldest version's source id is mapped to its new target id. Example: source "14"
            // uploaded as "203" stores map["{guid}"]["14"] = "203".
            if (file1 != null)
            {
                string tempListGUID = file1.GetParentList().Guid.ToString("b");
                if(_sourceListGuidToDictionaryOfItemIDs.ContainsKey(tempListGUID))
                {
                    string tempItemId = null;

                    if(file1.SourceXml is SPS2003FileSourceXmlGenerator)
                    {
                        tempItemId = ((SPS2003FileSourceXmlGenerator)file1.SourceXml).SpsId;
                    }

                    if(!string.IsNullOrEmpty(tempItemId) && file1.SpsId != null)
                    {                  
                        _sourceListGuidToDictionaryOfItemIDs[tempListGUID][tempItemId] = file1.SpsId;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the checks the batch path would otherwise skip, and the first failing check wins.
        /// The extension is lower-cased, taken without its dot and looked up in the root virtual
        /// server's blocked list, so "Report.EXE" is checked as "exe". The deploy source size is
        /// compared with MaxFileSize. Last come the URL and name lengths. Each failure writes a
        /// message, a report row and a warning.
        /// </summary>
        private bool ValidateUploadFile(CreateSPS2003FileCommand cmd)
        {
            //batch-commit method skips core-checks on each item, Performs some basic checks in this pre-commit validation
            var reportItem = "Uploading file";
            var cmdCommitInfoItem = cmd.CommitInfoItem;
            if (cmd != null)
            {
                var extension = System.IO.Path.GetExtension(cmdCommitInfoItem.Name);
                if (!string.IsNullOrEmpty(extension)
                    && Array.IndexOf(((SPS2003VirtualServer)cmdCommitInfoItem.RootItem).BlockedExtensions, extension.Substring(1).ToLower()) > -1)
                {
                    cmd.FailureMessage = $"File extension is blocked - For Item: {cmd.NewFile.DisplayName}";
                    InfoStore.CommitReport.AddItem(reportItem, cmd.SourceFile, cmd.NewFile, cmd.FailureMessage, false);
                    Log.WriteLine(LogLevel.Warning, LogName, cmd.FailureMessage, new Exception("File extension is blocked"));
                    return false;
                }
                if (cmdCommitInfoItem.DeploySource.Size > ((SPS2003VirtualServer)cmdCommitInfoItem.RootItem).MaxFileSize)
                {
                    cmd.FailureMessage = $"File exceeds maximum file size allowed - For Item: {cmd.NewFile.DisplayName}";
                    InfoStore.CommitReport.AddItem(reportItem, cmd.SourceFile, cmd.NewFile, cmd.FailureMessage, false);
                    Log.WriteLine(LogLevel.Warning, LogName, cmd.FailureMessage, new Exception("File exceeds maximum file size allowed"));
                    return false;
                }
                var longItemName = GetItemLongUrlNameError(cmdCommitInfoItem);
                if (!string.IsNullOrEmpty(longItemName))
                {
                    cmd.FailureMessage = $"File {longItemName} exceeds SharePoint limitation - For Item: {cmd.NewFile.Url}";
                    InfoStore.CommitReport.AddItem(reportItem, cmd.SourceFile, cmd.NewFile, cmd.FailureMessage, false);
                    Log.WriteLine(LogLevel.Warning, LogName, cmd.FailureMessage, new Exception($"File {longItemName} exceeds SharePoint limitation"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method returns the name of the issue with the URL of the item
        /// (name, url or both)
        /// </summary>
        /// <param name="item">The item to check</param>
        /// <returns>If there is a long url problem return string
        /// with the proper error</returns>
        private string GetItemLongUrlNameError(Talnelio.DE2.BusinessLogic.InfoItem item)
        {
            // On SharePoint Online, files and folders inside document libraries use the other
            // maximum URL length.
            bool IsSPStoSPONEWorkSpace = false;

            if (base.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online
                || base.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online)
            {
                if (item is SPS2003File)
                {
                    IsSPStoSPONEWorkSpace = ((item as SPS2003File).GetParentList() is SPS2003DocumentLibrary);
                }

                else if (item is SPS2003Folder)
                {
                    IsSPStoSPONEWorkSpace = ((item as SPS2003Folder).GetParentList() is SPS2003DocumentLibrary);
                }
            }

            string returnValue = string.Empty;

            int allowedLength = base.InfoStore.GetMaxAllowedUrlLength(IsSPStoSPONEWorkSpace);

            // The result is "", "url", "name" or "url/name"; a name over 255 characters and a URL
            // over the limit together give "url/name".
            if (Talnelio.Common.Utils.CheckLongUrl(item.Url, allowedLength))
                returnValue = "url";

            // check length of name
            if (Talnelio.Common.Utils.CheckLongName(item.Name, 255))
            {
                if (String.IsNullOrEmpty(returnValue))
                {
                    returnValue = "name";
                }
                else
                {
                    returnValue = returnValue + "/name";
                }
            }

            return returnValue;
        }

        
        /// <summary>
        /// For each final value, picks the best match among the list values, each split as
        /// "label|id". A list value scores 4 when the final id maps through
        /// SourceToTargetTermMapping to its id, 3 when the strings are equal, 2 for equal ids and 1
        /// for equal labels. A higher score found later replaces a lower one, and a final value
        /// with no match is kept unchanged.
        /// </summary>
        public string[] UpdateOriginalChoiceValue(List<string> listValues, IEnumerable<string> finalValues)
        {
            var updatedValues = new List<string>();
            foreach (var finalValue in finalValues)
            {
                //Exact match = 4
                //Equal = 3
                //term id = 2
                //term = 1
                string finalValueTermID = String.Empty;
                string finalValueTerm = String.Empty;
                if (finalValue.Contains("|"))
                {
                    string[] splits = finalValue.Split('|');
                    finalValueTerm = splits.ElementAtOrDefault(0);
                    finalValueTermID = splits.ElementAtOrDefault(1);
                }
                int matchStart = 0;
                string matchedVal = finalValue;
                foreach (var listValue in listValues)
                {
                    string listValueTermID = String.Empty;
                    string listValueTerm = String.Empty;

                    if (listValue.Contains('|'))
                    {
                        string[] splits = listValue.Split('|');
                        listValueTerm = splits.ElementAtOrDefault(0);
                        listValueTermID = splits.ElementAtOrDefault(1);
                    }

                    // Example: final "Red|a1" against ["Red|b2", "Crimson|c3"] with a1 mapped to
                    // c3 scores "Red|b2" at 1 and "Crimson|c3" at 4, so "Crimson|c3" is kept.
                    if (matchStart < 4 && SPSUtils.SourceToTargetTermMapping.ContainsKey(finalValueTermID) && 
                        SPSUtils.SourceToTargetTermMapping[finalValueTermID].Equals(listValueTermID))
                    {
                        matchStart = 4;
                        matchedVal = listValue;
                    }

                    else if(matchStart<3 && String.Equals(finalValue,listValue))
                    {
                        matchStart = 3;
                        matchedVal = listValue;
                    }

                    else if (matchStart < 2 && String.Equals(finalValueTermID, listValueTermID))
                    {
                        matchStart = 2;
                        matchedVal = listValue;
                    }

                    else if (matchStart < 1 && String.Equals(finalValueTerm, listValueTerm))
                    {
                        matchStart = 1;
                        matchedVal = listValue;
                    }
                }

                updatedValues.Add(matchedVal);
            }

            return updatedValues.ToArray();
        }

        /// <summary>
        /// Makes sure that the terms are there in the Term store, if not adds them.
        /// </summary>
        /// <param name="listUrl">The list to get the web ID from.</param>
        /// <param name="terms">Terms list.</param>
        /// <param name="listName">The list title.</param>
        /// <param name="propName">The property name.</param>
        /// <returns>Default values for field adding.</returns>
        private List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            // The returned values are what CommitModifyProperty writes into the field as its list
            // values.
            return _contentManager.UpdateTermStore(listUrl, terms, listName, propName);
        }

        /// <summary>
        /// Rewrites a lookup value from its source item id to the target id, filling the lookup map
        /// for the looked-at list on first need. Example: "14;*Alpha" with 14 mapped to 203 becomes
        /// "203;#Alpha". With no mapping for 14 the value comes back as "14;*Alpha". A value in
        /// ";#" form with no ";*" is returned as is, and so is any value when the list never enters
        /// the map.
        /// </summary>
        public string GetUpdatedLookupValue(string currentVal, InfoItemProperty prop, Guid listLookingAtGuid, SPS2003File fileBefore)
        {
            string finalLookupValue = currentVal;
            string listLookingAt = listLookingAtGuid.ToString("b");
            string currentAccumulatingLookupID = string.Empty;

            int firstIndexOfDoubleSemiColon = finalLookupValue.IndexOf(";*");
            if (firstIndexOfDoubleSemiColon > 0)
            {
                currentAccumulatingLookupID = finalLookupValue.Substring(0, firstIndexOfDoubleSemiColon);
            }
            else
            {
                firstIndexOfDoubleSemiColon = finalLookupValue.IndexOf(";#");
                if (firstIndexOfDoubleSemiColon > 0)
                {
                    return currentVal; //Multiple values not fixed
                }
            }
            Dictionary<string, string> listToItemIDs;
            // The map is filled when the list is unknown or lacks this id. The web comes from the
            // property's web id when that is a Guid, otherwise it is the file's parent site; the
            // list is then found by its Guid.
            if (!this._sourceListGuidToDictionaryOfItemIDs.TryGetValue(listLookingAt, out listToItemIDs) || !listToItemIDs.ContainsKey(currentAccumulatingLookupID))
            {
                string webid = ((SPS2003InfoItemProperty)prop).GetIdOfWebLookingAt();
                SPS2003RootWss rootWss = (SPS2003RootWss)fileBefore.GetParentList().GetParentSite().GetRootSite();
                SPS2003Site webLookingAt = fileBefore.GetParentList().GetParentSite();
                if (!String.IsNullOrEmpty(webid))
                {
                    if (!Talnelio.Common.Utils.IsGuid(webid))
                    {
                        Log.WriteLine(LogLevel.Debug, this, "In CommitUploadFile while fixing lookup values web id '{0}' is not a guid", webid);
                    }
                    else
                    {
                        webLookingAt = LookupUtils.GetMatchingWebLookingAt(rootWss, new Guid(webid), listLookingAt) ?? webLookingAt;
                    }
                }

                if (webLookingAt != null)
                {
                    var finalList = LookupUtils.GetMatchingListLookingAt(webLookingAt, listLookingAt);
                    if (LookupUtils.GetMatchingListLookingAt(webLookingAt, listLookingAt) != null)
                    {
                        FillDictionaryOfListToItemIDs(listLookingAt, finalList);
                    }
                }
            }

            if (_sourceListGuidToDictionaryOfItemIDs.TryGetValue(listLookingAt, out listToItemIDs))
            {
                // Only the text after the id is kept and the target id is put in front; every "*"
                // is then turned into "#".
                finalLookupValue = finalLookupValue.Substring(currentAccumulatingLookupID.Length);
                string targetID;
                if (listToItemIDs.TryGetValue(currentAccumulatingLookupID, out targetID) && !string.IsNullOrEmpty(targetID))
                {
                    finalLookupValue = (targetID + finalLookupValue).Replace("*", "#");
                }
                else
                {
                    finalLookupValue = currentVal.Replace(";#", ";*");
                }
            }

            return finalLookupValue;
        }

        /// <summary>
        /// Fills the map for one looked-at list from its non-deleted descendants that carry source
        /// XML. Each file or folder maps its source id to its target SpsId. The source id comes
        /// from the deploy source's XML, or else from the item's own generator. Items with no
        /// target id are skipped, and existing entries are never overwritten.
        /// </summary>
        private void FillDictionaryOfListToItemIDs(string listLookingAt, SPS2003BaseList list)
        {
            if (!_sourceListGuidToDictionaryOfItemIDs.ContainsKey(listLookingAt))
            {
                _sourceListGuidToDictionaryOfItemIDs[listLookingAt] = new Dictionary<string, string>();
            }
            foreach (InfoItem item in list.AllDescendants)
            {
                if (item.IsDeleted)
                {
                    continue;
                }

                string sourceItemId = string.Empty;
                string targetItemId = string.Empty ;
                if(item.SourceXml != null)
                {
                    var sourceItemInfo = item.DeploySource;

                    if(item is SPS2003File)
                    {
                        if(sourceItemInfo != null && sourceItemInfo is SPS2003File)
                        {
                            sourceItemId = ((SPS2003FileSourceXmlGenerator)sourceItemInfo.SourceXml).SpsId;
                        }
                        else if (item.SourceXml is SPS2003FileSourceXmlGenerator)
                        {
                            sourceItemId = ((SPS2003FileSourceXmlGenerator)item.SourceXml).SpsId;
                        }
                        else if (item.SourceXml is XmlItemSourceXmlGenerator)
                        {
                            sourceItemId = ((XmlItemSourceXmlGenerator)item.SourceXml).Uid;
                        }
                        else if (item.SourceXml is XmlFileSourceXmlGenerator)
                        {
                            sourceItemId = ((XmlFileSourceXmlGenerator)item.SourceXml).Uid;
                        }

                        targetItemId = ((SPS2003File)item).SpsId;
                    }
                    else if (item is SPS2003Folder)
                    {
                        if (sourceItemInfo != null && sourceItemInfo is SPS2003Folder)
                        {
                            sourceItemId = ((SPS2003FolderSourceXmlGenerator)sourceItemInfo.SourceXml).SpsId;
                        }
                        else if (item.SourceXml is SPS2003FolderSourceXmlGenerator)
                        {
                            sourceItemId = ((SPS2003FolderSourceXmlGenerator)item.SourceXml).SpsId;
                        }

                        targetItemId = ((SPS2003Folder)item).SpsId;
                    }

                    if (String.IsNullOrEmpty(targetItemId) || (sourceItemId != null && _sourceListGuidToDictionaryOfItemIDs[listLookingAt].ContainsKey(sourceItemId)))
                    {
                        continue;
                    }
                }

                if (!String.IsNullOrEmpty(sourceItemId))
                {
                    _sourceListGuidToDictionaryOfItemIDs[listLookingAt][sourceItemId] = targetItemId;
                }
            }
        }

        protected void UpdateSubItemsUrl(CompositeInfoItem composite, string compositeOldUrl)
        {
            bool isImporting = InfoStore.IsCommitting;

            foreach (InfoItem item in composite)
            {
                if (item is SPS2003Area) continue;

                string s;
                if (item is SPS2003Site)
                {
                    s = item.Url.Substring(item.Url.LastIndexOf(InfoStore.UrlSeparator) + 1);
                }
                else if (item is SPS2003BaseList)
                {
                    s = item.Url.Remove(0, compositeOldUrl.Length + 1);
                }
                else
                {
                    s = item.Name;
                }
                string srcUrl = item.Url;
                if (item is SPS2003AreaListing)
                {
                    item.Url = Talnelio.Common.SPS2003Handler.AreaListing.BuildAreaListingUrl(composite.Url);
                }
                else
                {
                    foreach (InfoItem itemVersion in item.Versions)
                    {
                        itemVersion.Url = composite.Url + InfoStore.UrlSeparator + s;
                    }
                }

                if (item is CompositeInfoItem)
                {
                    UpdateSubItemsUrl((CompositeInfoItem) item, srcUrl);
                }
            }
        }

        /// <summary>
        /// Walks up the parents to the first list; meeting an area first throws, since items
        /// directly under areas have no list.
        /// </summary>
        protected static SPS2003BaseList GetParentList(InfoItem item)
        {
            CompositeInfoItem parent = item.Parent;
            while (!(parent is SPS2003BaseList))
            {
                if (parent is SPS2003Area)
                {
                    throw new DEUnexpectedException();
                }
                parent = parent.Parent;
            }
            return (SPS2003BaseList)parent;
        }

        protected InfoItemPropertySet GetDocLibPropertySet(SPS2003DocumentLibrary docLib)
        {
            // Picks the store's default property set for the document-library base type combined
            // with this library's server template.
            return InfoStore.GetDefaultPropertySet(
                SPS2003InfoStore.CreatePropertySetCompositeType((int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary,
                                                                docLib.ServerTemplate));
        }

        /// <summary>
        /// Deletes a site on the server; on success it unregisters the link, removes the site from
        /// the store and writes a success row. A false answer writes a failure row and returns
        /// false, and an exception is recorded on the command.
        /// </summary>
        protected bool DeleteSPS2003Wss(DeleteItemCommand cmd, SPS2003Wss wss)
        {
            Log.WriteLine("Commands", "SPSCommitter.DeleteSPS2003Wss: {0}", wss);
            try
            {
                bool deleteResult = _contentManager.DeleteSite(wss.Url);

                if (deleteResult)
                {
                    //UnRegister from LinkResolverService 
                    UnRegisterFromLinkResolverService(wss);

                    SPS2003InfoStore.RemoveDeletedItemAfterCommit(wss);

                    InfoStore.CommitReport.AddItem("Delete site", null, wss, "", true);      
                    
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Delete site", null, wss, "Failed deleting site", false);
                }

                return deleteResult;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = wss != null ? wss.Url : "Unknown WSS";
                Log.WriteLine(LogLevel.Error, LogName, "Failed deleting WSS {0}", site, ex);
                InfoStore.CommitReport.AddItem("Delete site", null, wss, cmd.FailureMessage, false);
                return false;
            }
        }

        /// <summary>
        /// Same flow as DeleteSPS2003Wss for lists; the log format depends on the list kind and
        /// stays empty for any other kind.
        /// </summary>
        protected bool DeleteSPS2003List(DeleteItemCommand cmd, SPS2003BaseList list)
        {
            string message = "";
            if (list is SPS2003DocumentLibrary)
            {
                message = "SPSCommitter.DeleteSPS2003DocumentLibrary: {0}";
            }
            else if (list is SPS2003ImageLibrary)
            {
                message = "SPSCommitter.DeleteSPS2003ImageLibrary: {0}";
            }
            else if (list is SPS2003List)
            {
                message = "SPSCommitter.DeleteSPS2003List: {0}";
            }

            Log.WriteLine("Commands", message, list);
            try
            {
                bool deleteResult = _contentManager.DeleteList(SPS2003Converter.GetListManager(list));

                if (deleteResult)
                {
                    //UnRegister from LinkResolverService 
                    UnRegisterFromLinkResolverService(list);

                    SPS2003InfoStore.RemoveDeletedItemAfterCommit(list);

                    InfoStore.CommitReport.AddItem("Delete list", null, list, "", true);   
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Delete list", null, list,
                                                   "Failed deleting list", false);
                }

                return deleteResult;
            }

            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string lst = list != null ? list.Url : "Unknown list";
                Log.WriteLine(LogLevel.Error, LogName, "Failed deleting list {0}", lst, ex);
                InfoStore.CommitReport.AddItem("Delete list", null, list, cmd.FailureMessage, false);
                return false;
            }
        }

        /// <summary>
        /// Same delete flow for folders; the result of the server call is returned as is.
        /// </summary>
        protected bool DeleteSPS2003Folder(DeleteItemCommand cmd, SPS2003Folder folder)
        {
            Log.WriteLine("Commands", "SPSCommitter.DeleteSPS2003Folder: {0}", folder);

            CompositeInfoItem parent = folder.Parent;
            while (!(parent is SPS2003Site))
            {
                parent = parent.Parent;
            }

            bool res;
            try
            {
                var folderManager = (Talnelio.Common.SPS2003Handler.Item) SPS2003Converter.GetFolderManager(folder);
                res = _contentManager.DeleteFolder(folderManager);

                if (res)
                {
                    //UnRegister from LinkResolverService 
                    UnRegisterFromLinkResolverService(folder);

                    SPS2003InfoStore.RemoveDeletedItemAfterCommit(folder);

                    InfoStore.CommitReport.AddItem("Delete folder", null, folder, "", true);   
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Delete folder", null, folder, "Failed deleting folder", false);
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = folder.Url;
                Log.WriteLine(LogLevel.Error, LogName, "Failed deleting folder {0}", site, ex);
                InfoStore.CommitReport.AddItem("Delete folder", null, folder, cmd.FailureMessage, false);
                return false;
            }

            return res;
        }

        /// <summary>
        /// Same delete flow for files, using the file manager and DeleteDocument.
        /// </summary>
        protected bool DeleteSPS2003File(DeleteItemCommand cmd, SPS2003File file)
        {
            Log.WriteLine("Commands", "SPSCommitter.DeleteSPS2003File: {0}", file);

            CompositeInfoItem parent = file.Parent;
            while (!(parent is SPS2003Site))
            {
                parent = parent.Parent;
            }

            bool res;
            try
            {
                Item fileManager = SPS2003Converter.GetFileManager(file);
                res = _contentManager.DeleteDocument(fileManager);

                if (res)
                {
                    //UnRegister from LinkResolverService 
                    UnRegisterFromLinkResolverService(file);

                    SPS2003InfoStore.RemoveDeletedItemAfterCommit(file);

                    InfoStore.CommitReport.AddItem("Delete file", null, file, "", true);    
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Delete file", null, file, "Failed deleting file", false);
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = file.Url;
                Log.WriteLine(LogLevel.Error, LogName, "Failed deleting file {0}", site, ex);
                InfoStore.CommitReport.AddItem("Delete file", null, file, cmd.FailureMessage, false);
                return false;
            }

            return res;
        }

        /// <summary>
        /// Routes a rename by item kind; files that are not documents go to ModifyFileProperties
        /// instead. Exceptions are logged and return false without a report row.
        /// </summary>
        protected bool CommitRename(InfoItemCommand cmd)
        {
            try
            {
                InfoItem item = cmd.Item;

                if (item is SPS2003Area)
                {
                    return RenameSPS2003Area((RenameSPS2003ItemCommand) cmd);
                }
                else if (item is SPS2003Wss)
                {
                    return RenameSPS2003Wss((RenameSPS2003ItemCommand) cmd);
                }
                else if (item is SPS2003BaseList)
                {
                    return RenameSPS2003List((RenameSPS2003ItemCommand) cmd);
                }
                else if (item is SPS2003Folder)
                {
                    return RenameSPS2003Folder((RenameSPS2003ItemCommand) cmd);
                }
                else if (item is SPS2003File)
                {
                    return ((SPS2003File) item).IsDocument
                               ? RenameSPS2003File((RenameSPS2003ItemCommand) cmd)
                               : ModifyFileProperties((CommitItemCommand) cmd);
                }
                else
                {
                    throw new DEUnexpectedException("item");
                }
            }
            catch (Exception ex)
            {
                string command = cmd != null ? cmd.GetType().Name : "Unknown operation";
                string item = cmd != null && cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed migrating {0} for {1}", command, item, ex);
                return false;
            }
        }


        protected bool RenameSPS2003Wss(RenameSPS2003ItemCommand cmd)
        {
            SPS2003Wss wss = (SPS2003Wss) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003Wss: {0}, New Name: {1}", wss, cmd.NewName);

            var enumerable = ((SPS2003InfoStore) InfoStore).LanguageCollection;
            // The first language in the store is the fallback, replaced by 1033 when the store has
            // it; it is used only when the site has no language. Example: [1031, 1033] gives 1033,
            // [1031, 1036] gives 1031. An empty collection throws here, before the try, and
            // CommitRename's catch turns that into false.
            int lcid = enumerable.First().LanguageId;

            foreach (SPS2003Language lang in enumerable)
            {
                if (lang.LanguageId == 1033)
                {
                    lcid = lang.LanguageId;
                }
            }

            try
            {
                _contentManager.SetSiteTitleAndDesc(wss.Url,
                                                wss.Language != null ? wss.Language.LanguageId : lcid, cmd.NewName, wss.Description, wss.InheritNavigation);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming Site {0}", site, ex);
                InfoStore.CommitReport.AddItem("Rename site", null, wss, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem("Rename site", null, wss, "", true);    
            return true;
        }

        /// <summary>
        /// Renames a document library through manager objects built under the old name; unlike
        /// RenameSPS2003List it writes no report row.
        /// </summary>
        protected bool RenameSPS2003DocumentLibrary(RenameSPS2003ItemCommand cmd)
        {
            SPS2003DocumentLibrary docLib = (SPS2003DocumentLibrary) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003DocumentLibrary: {0}, New Name: {1}", docLib,
                          cmd.NewName);

            Site siteManager = new Site((Guid) ((SPS2003Site) docLib.Parent).Guid, docLib.Parent.Name, docLib.Parent.Url);
            DocumentLibrary docLibManager = new DocumentLibrary(cmd.OldName,
                                                                siteManager.Url + InfoStore.UrlSeparator + cmd.OldName,
                                                                siteManager, docLib.Guid);

            try
            {
                return _contentManager.RenameList(SPS2003Converter.GetSiteManager((SPS2003Site) docLib.Parent), docLibManager, cmd.NewName);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming Document Library {0}", site, ex);
                return false;
            }
        }

        /// <summary>
        /// Renames a list on the server, reporting the outcome; on an exception only the
        /// exception's message is kept on the command.
        /// </summary>
        protected bool RenameSPS2003List(RenameSPS2003ItemCommand cmd)
        {
            SPS2003BaseList list = (SPS2003BaseList) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003List: {0}, New Name: {1}", list, cmd.NewName);

            Site siteManager = SPS2003Converter.GetSiteManager(list.GetParentSite());
            SPList listManager = SPS2003Converter.GetListManager(list);

            try
            {
                bool result = _contentManager.RenameList(siteManager, listManager, cmd.NewName);

                if (result)
                {
                    InfoStore.CommitReport.AddItem("Rename list", null, list, "", true);      
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Rename list", null, list, "Failed renaming list", false);
                }
                return result;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = ex.Message;
                string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming List {0}", item, ex);
                InfoStore.CommitReport.AddItem("Rename list", null, list, cmd.FailureMessage, false);
                return false;
            }
        }

        protected bool RenameSPS2003Folder(RenameSPS2003ItemCommand cmd)
        {
            // Folder names are limited to 255 characters on SharePoint Online and 128 elsewhere,
            // checked before any server call. Example: a 200-character name fails on a non-Online
            // target.
            int maxMetaDataLength = ((CommitCommand)cmd).CommitInfoItem.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online ? 255 : 128;

            if (Talnelio.Common.Utils.CheckLongName(cmd.NewName, maxMetaDataLength))
            {
                cmd.FailureMessage = String.Format("Folder name cannot exceed {0} characters. Please rename item and retry.", maxMetaDataLength);
                InfoStore.CommitReport.AddItem("Rename folder", null, cmd.Item, String.Format("Failed renaming folder: name cannot exceed {0} characters.", maxMetaDataLength), false);
                return false;
            }

            SPS2003Folder folder = (SPS2003Folder) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003Folder: {0}, New Name: {1}", folder, cmd.NewName);

            try
            {
                Talnelio.Common.SPS2003Handler.Folder folderManager = SPS2003Converter.GetFolderManager(folder);
                // The manager is pointed at the old name and URL so the server can find the folder
                // before renaming it.
                folderManager.Name = cmd.OldName;
                folderManager.Url = folder.Parent.Url + InfoStore.UrlSeparator + cmd.OldName;
                bool result = _contentManager.RenameFolder(folderManager, cmd.NewName);

                if (result)
                {
                    InfoStore.CommitReport.AddItem("Rename folder", null, folder, "", true);    
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Rename folder", null, folder, "Failed renaming folder", false);
                }

                return result;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming Folder {0}", item, ex);
                InfoStore.CommitReport.AddItem("Rename folder", null, folder, cmd.FailureMessage, false);
                return false;
            }
        }

        protected bool RenameSPS2003File(RenameSPS2003ItemCommand cmd)
        {
            // Same length limits as for folders, taken from this committer's store rather than the
            // item's store.
            int maxMetaDataLength = base.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online ? 255 : 128;

            if (Talnelio.Common.Utils.CheckLongName(cmd.NewName, maxMetaDataLength))
            {

                cmd.FailureMessage = String.Format("Filename cannot exceed {0} characters. Please rename item and retry.", maxMetaDataLength);
                InfoStore.CommitReport.AddItem("Rename file", null, cmd.Item, String.Format("Failed renaming file: name cannot exceed {0} characters", maxMetaDataLength), false);
                return false;
            }

            SPS2003File file = (SPS2003File) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.RenameSPS2003File: {0}, New Name: {1}", file, cmd.NewName);

            try
            {
                ListItem fileManager = SPS2003Converter.GetFileManager(file);
                // As for folders, the manager addresses the file by its old name and URL.
                fileManager.Name = cmd.OldName;
                fileManager.Url = file.Parent.Url + InfoStore.UrlSeparator + cmd.OldName;
                bool result = _contentManager.RenameFile(fileManager, cmd.NewName);

                if (result)
                {
                    InfoStore.CommitReport.AddItem("Rename file", null, file, "", true);   
                }
                else
                {
                    InfoStore.CommitReport.AddItem("Rename file", null, file, "Failed renaming file", false);
                }

                return result;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming File {0}", item, ex);
                InfoStore.CommitReport.AddItem("Rename file", null, file, cmd.FailureMessage, false);
                return false;
            }
        }

        /// <summary>
        /// Deletes one property from its list on the server. A list missing from the model gets a
        /// failure row and still returns true.
        /// </summary>
        protected bool CommitRemoveProperty(RemovePropertyCommand cmd)
        {
            bool succeeded = true;

            try
            {
                if (!InfoStore.ItemExists(cmd.List))
                {
                    Log.WriteLine("Commands", "SPSCommitter.CommitRemoveProperty was not committed since {0} does not exist", cmd.List);
                    InfoStore.CommitReport.AddItem("Delete property", null, cmd.List, "Failed deleting property: list does not exist", false);
                    return true;
                }
                _contentManager.DeleteProperty(SPS2003Converter.GetListManager(cmd.List),
                                               SPS2003Converter.CreatePropertyFromInfoItemProperty(cmd.Property));
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                succeeded = false;
                InfoStore.CommitReport.AddItem("Delete property", null, cmd.List, cmd.FailureMessage, false);
            }

            InfoStore.CommitReport.AddItem("Delete property", null, cmd.List, "", true);     

            return succeeded;
        }

        /// <summary>
        /// Pushes a site's title and description; areas go through UpdateAreaProperties, and other
        /// sites use the store language chosen as in RenameSPS2003Wss. No report rows are written.
        /// </summary>
        protected bool ModifySiteProperties(ModifySitePropertiesCommand cmd)
        {
            SPS2003Site site = (SPS2003Site) cmd.Item;

            Log.WriteLine("Commands", "SPSCommitter.ModifySiteProperties: {0}", site);

            var enumerable = ((SPS2003InfoStore) InfoStore).LanguageCollection;
            int lcid = enumerable.First().LanguageId;

            foreach (SPS2003Language lang in enumerable)
            {
                if (lang.LanguageId == 1033)
                {
                    lcid = lang.LanguageId;
                }
            }

            try
            {
                if (site is SPS2003Area)
                {
                    Area ndsArea = SPS2003Converter.GetSiteManager(site) as Area;
                    ((SPS2003ContentsManager) _contentManager).UpdateAreaProperties(ndsArea, site.Title, site.Description);
                }
                else
                {
                    _contentManager.SetSiteTitleAndDesc(cmd.Item.Url,
                                                    lcid, site.Title, site.Description,
                                                    site.InheritNavigation);
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Error, LogName, "Failed renaming {0}", item, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used for a NEW list
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected bool ModifyListProperties(AssignNewPropertySetCommand cmd)
        {
            // Sends the whole new property set to the list in one call, then on success adds
            // content types and RSS settings and copies server names and extra data back. A
            // missing list returns true; a failed update keeps the exception message on the
            // command and returns false.
            Log.WriteLine("Commands", "SPSCommitter.ModifyListProperties: {0}", cmd.List);

            if (!InfoStore.ItemExists(cmd.List))
            {
                Log.WriteLine("Commands", "SPSCommitter.ModifyListProperties was not committed since {0} does not exist", cmd.List);
                return true;
            }

            Hashtable managerToModelProperty = new Hashtable();
            Hashtable modelToManagerProperty = new Hashtable();
            SPList managerList = SPS2003Converter.GetListManager(cmd.List);
            PropertyCollection managerProperties = new PropertyCollection();
            // The four built-in properties are never sent; lookup properties are re-pointed at the
            // target list before conversion.
            foreach (InfoItemProperty infoItemProperty in cmd.NewPropertySet)
            {
                if (infoItemProperty.Name == InfoItemProperty.NamePropertyName ||
                    infoItemProperty.Name == InfoItemProperty.VersionPropertyName ||
                    infoItemProperty.Name == InfoItemProperty.UrlPropertyName ||
                    infoItemProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    continue;
                }

                if (infoItemProperty.IsLookupProperty)
                {
                    LookupUtils.TryUpdateLookupProperty(cmd.List, infoItemProperty);
                }
                Property managerProperty = SPS2003Converter.CreatePropertyFromInfoItemProperty(infoItemProperty);
                managerProperties.Add(managerProperty);
                managerToModelProperty.Add(managerProperty, infoItemProperty);
                modelToManagerProperty.Add(infoItemProperty, managerProperty);
            }
            PropertyCollection properties = managerProperties;
            bool updated = false;
            Dictionary<string, string> nameDictionary = new Dictionary<string, string>();
            try
            {
                #region Updating New Property Set
                // An exception leaves updated false, so all reconciliation below is skipped, but
                // the default-view hook still runs.
                updated = _contentManager.UpdatePropertySet(managerList, properties, false);
                nameDictionary = _contentManager.GetUpdatedPropertyName(managerList.Url);
                #endregion
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
            }

            if (updated)
            {
                if (InfoStore.SupportsContentTypes)
                {
                    #region Adding Content Type to List
                    // The name map read from the server is used when content types are created in
                    // the list.
                    _contentManager.CreateContentTypeInList(managerList, false, nameDictionary);
                    _contentManager.CreateRssSettingsInList(managerList);
                    #endregion

                }
                // Collects the distinct lists using the new property set, folders contributing
                // their parent list.
                IEnumerable<CompositeInfoItem> usingCompositeItems = cmd.List.InfoStore.GetCompositesUsingChildrenPropertySet(cmd.NewPropertySet);
                List<SPS2003BaseList> objs = new List<SPS2003BaseList>();
                foreach (CompositeInfoItem item in usingCompositeItems)
                {
                    if(item is SPS2003BaseList && !objs.Contains(item as SPS2003BaseList))
                    {
                        objs.Add(item as SPS2003BaseList);
                    }
                    else if(item is SPS2003Folder)
                    {
                        SPS2003BaseList parent = (item as SPS2003Folder).GetParentList();
                        if(parent != null && !objs.Contains(parent))
                        {
                            objs.Add(parent);
                        }
                    }
                }

                //List should have meta data updated before modifying items in list.
                //Single-line of text type field from WSS 2.0 site is migrated as "Auto-increment" field type.
                //Updating items take place before other properties being updated. fields like "Number" type fails due to
                //this order.
                if (objs.Count <= 1)
                {
                    foreach (DictionaryEntry entry in managerToModelProperty)
                    {
                        InfoItemProperty property = (InfoItemProperty) entry.Value;
                        Property p = (Property) entry.Key;

                        if (!p.IsLookup && property.IsLookupProperty)
                        {
                            property.SetListValues(p.Choices);
                        }

                        // A property is rewritten when its name differs or its stored extra
                        // attributes are missing or differ from the server's.
                        if (p.Name != property.Name ||
                            property.GetExtraData("PropertyExtraAttributesEntry") == null ||
                            p.ExtraAttributes != property.GetExtraData("PropertyExtraAttributesEntry"))
                        {
                            property.SetName(p.Name);
                            property.SetExtraData("PropertyOrigNameEntry", p.OrigName);
                            property.SetExtraData("PropertyExtraAttributesEntry", p.ExtraAttributes);
                            foreach (KeyValuePair<string, string> data in p.ExtraData)
                            {
                                property.SetExtraData(data.Key, data.Value);
                            }
                        }
                    }
                }
            }
            
            AddPropertiesToDefaultView(managerList, properties);

            return updated;
        }

        /// <summary>
        /// Pushes a file's properties, then copies back id, name, comments, URL and changed
        /// property values. Returns true when the file is missing from the model or the server
        /// returned an item.
        /// </summary>
        protected bool ModifyFileProperties(CommitItemCommand cmd)
        {
            SPS2003File file = (SPS2003File) cmd.Item;
            Log.WriteLine("Commands", "SPSCommitter.ModifyFileProperties: {0}", file);

            if (!InfoStore.ItemExists(file))
            {
                Log.WriteLine("Commands", "SPSCommitter.ModifyFileProperties was not committed since {0} does not exist", file);
                return true;
            }

            try
            {
                ListItem fileManager = SPS2003Converter.GetFileManager(file);
                // The retry flag is passed down so the server side can tell a retry from a first
                // attempt.
                fileManager.ReCommitProperties = cmd.IsRetryCommand;
                fileManager.Updateoverwrite = file.UpdateOverWrite;
                fileManager.IsRetryCommitItem = cmd.IsRetryCommand; //Now i can read if it's a retry commit

                Item m = _contentManager.SetItemProperty(fileManager);

                file.GetParentList().ParserDisabled = m.List.ParserDisabled;
                
                fileManager.Updateoverwrite = false;
                // When the server asks for a retry on a first attempt, a new properties command
                // with IsRetryCommand set runs once synchronously; its own flag keeps it from
                // asking again.
                if (cmd.IsRetryCommand == false && m.IsRetryCommitItem == true)
                {
                    Command retry;
                    //Retry the command for item
                    retry = new UpdateSPS2003FilePropertiesCommand(file);
                    retry.IsRetryCommand = true;
                    retry.Execute();
                }
                if (m != null)
                {
                    Convert.ToInt32(m.Id);
                    file.SpsId = m.Id;
                    file.Name = m.Name;
                    file.VersionComments = m.VersionComments;

                    if (file.PropertySet["ID"] != null)
                    {
                        file.SetPropertyValue(file.PropertySet["ID"], m.Id);
                    }

                    if (file.Url != m.Url)
                    {
                        file.Url = m.Url;
                    }
                    if (!file.IsLastVersion)
                    {
                        object version = file.Properties["_UIVersion"];
                        if (version != null)
                        {
                            string wsUrl = file.GetParentList().GetParentSite().Url;

                            //to support spaces
                            wsUrl = wsUrl.Replace(" ", "%20");
                            string versionUrl = string.Empty;
                            if (file.IsPage)
                            {
                                versionUrl = file.Url + "?pageversion=" + (version != null ? version.ToString() : null);
                            }
                            else
                            {
                                versionUrl = file.Url.Replace(wsUrl, wsUrl + "/_vti_history/" + (version != null ? version.ToString() : null));
                            }
                            file.Url = versionUrl;
                        }
                    }
                    // FileLeafRef and properties unknown to the model are skipped, and values are
                    // compared as in CommitCreateFolder. A failure on one property is logged at
                    // info level and the loop continues.
                    foreach (Property property in m.Properties)
                    {
                        try
                        {
                            if (property.Name == "FileLeafRef")
                            {
                                continue;
                            }

                            InfoItemProperty key = file.PropertySet[property.Name];
                            if (key == null)
                            {
                                continue;
                            }

                            object modelValue = file.Properties[key];
                            bool sameValue = false;
                            if (modelValue == null &&
                                ((property.DirectValue == null) ||
                                 ((property.DirectValue is string) && ((string) property.DirectValue == ""))))
                            {
                                sameValue = true;
                            }
                            else if (property.DirectValue != null)
                            {
                                sameValue = property.DirectValue.Equals(modelValue);
                            }
                            if (!sameValue)
                            {
                                file.SetPropertyValue(key, property.DirectValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Error updating file properties", ex);
                        }
                    }

                    file.RaiseModified();

                    InfoStore.CommitReport.AddItem("Updating item properties", null, file, "", true);        
                }
                return m != null;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                Log.WriteLine(LogLevel.Error, LogName, "Failed modifying file {0} properties", file.Url, ex);
                return false;
            }
        }

        /// <summary>
        /// Pushes a list's properties; a missing list returns true and an exception returns false
        /// with its messages kept.
        /// </summary>
        protected bool ModifyListProperties(ModifyListPropertiesCommand cmd)
        {
            Log.WriteLine("Commands", "SPSCommitter.ModifyListProperties: {0}", cmd.List);

            if (!InfoStore.ItemExists(cmd.List))
            {
                Log.WriteLine("Commands", "SPSCommitter.ModifyListProperties was not committed since {0} does not exist", cmd.List);
                return true;
            }

            try
            {
                return _contentManager.SetListProperties(SPS2003Converter.GetListManager(cmd.List));
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                return false;
            }
        }


        /// <summary>
        /// Pushes a folder's properties and copies back name, version, comments, ID, URL and
        /// changed values. Returns true when the folder is missing from the model or the server
        /// returned a folder.
        /// </summary>
        protected bool ModifyFolderProperties(ModifyFolderPropertiesCommand cmd)
        {
            Log.WriteLine("Commands", "SPSCommitter.ModifyFolderProperties: {0}", cmd.Folder);

            if (!InfoStore.ItemExists(cmd.Folder))
            {
                Log.WriteLine("Commands", "SPSCommitter.ModifyFolderProperties was not committed since {0} does not exist", cmd.Folder);
                return true;
            }

            try
            {
                SPS2003Folder folder = cmd.Folder;
                Talnelio.Common.SPS2003Handler.Folder folderManager =
                    _contentManager.SetFolderProperties(SPS2003Converter.GetFolderManager(cmd.Folder)) as
                    Talnelio.Common.SPS2003Handler.Folder;
                if (folderManager != null)
                {
                    folder.Name = folderManager.Name;
                    folder.Version = folderManager.Version;
                    folder.VersionComments = folderManager.VersionComments;

                    if (folder.PropertySet["ID"] != null)
                    {
                        folder.SetPropertyValue(folder.PropertySet["ID"], folderManager.Id, true);
                    }

                    if (String.Compare(folder.Url, folderManager.Url, false) != 0)
                    {
                        folder.Url = folderManager.Url;
                    }

                    foreach (Property property in folderManager.Properties)
                    {
                        try
                        {
                            if (property.Name == "FileLeafRef")
                            {
                                continue;
                            }

                            InfoItemProperty key = folder.PropertySet[property.Name];
                            if (key == null)
                            {
                                continue;
                            }

                            object modelValue = folder.Properties[key];
                            bool sameValue = false;
                            if (modelValue == null &&
                                ((property.DirectValue == null) ||
                                 ((property.DirectValue is string) && ((string) property.DirectValue == ""))))
                            {
                                sameValue = true;
                            }
                            else if (property.DirectValue != null)
                            {
                                sameValue = property.DirectValue.Equals(modelValue);
                            }
                            // For LinkTitle a differing server value is overwritten with the
                            // model's, so the model keeps its own title. Example: model "Q1",
                            // server "Q1 " leaves "Q1".
                            if (property.Name == "LinkTitle" && sameValue == false)
                            {
                                property.DirectValue = modelValue;
                            }

                            if (!sameValue)
                            {
                                folder.SetPropertyValue(key, property.DirectValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Error updating folder properties", ex);
                        }
                    }

                    folder.RaiseModified();
                }
                return folderManager != null;
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                return false;
            }
        }


        /// <summary>
        /// Routes a security command by type; removals split into groups and users. Any other type,
        /// or an exception from the handler, is logged and returns false.
        /// </summary>
        protected bool CommitItemSecurityEntityCmd(CommitItemSecurityEntityCommand cmd)
        {
            try
            {
                if (cmd is CreateItemGroupCommand)
                {
                    return CommitCreateItemGroup((CreateItemGroupCommand) cmd);
                }
                else if (cmd is ModifyItemGroupCommand)
                {
                    return CommitModifyItemGroup((ModifyItemGroupCommand)cmd);
                }
                else if (cmd is RemoveItemSecurityEntityCommand)
                {
                    if (cmd.SecurityEntity is Group)
                    {
                        return CommitRemoveItemGroup((RemoveItemSecurityEntityCommand) cmd);
                    }
                    else
                    {
                        return CommitRemoveItemUser((RemoveItemSecurityEntityCommand) cmd);
                    }
                }
                else if (cmd is AddUserToRootSiteCommand)
                {
                    return CommitAddUser((AddUserToRootSiteCommand) cmd);
                }
                else if (cmd is CreateGroupInRootSiteCommand)
                {
                    return CommitCreateGroup((CreateGroupInRootSiteCommand) cmd);
                }
                else
                {
                    throw new DEUnexpectedException("CommitItemGroupCommand");
                }
            }
            catch (Exception ex)
            {
                string command = cmd != null ? cmd.GetType().Name : "Unknown security operation";
                Log.WriteLine(LogLevel.Error, LogName, "Failed migrating {0}", command, ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a site group (SPRole) or cross-site group (SPGroup) on a site; any item other
        /// than a site throws into the catch. An SPGroup whose SpsId is set and not a Guid is
        /// treated as already on the target. It gets a success row and returns true without a
        /// server call, and report failures there are swallowed. Example: SpsId "7" is skipped,
        /// while null or a Guid is created.
        /// </summary>
        protected bool CommitCreateItemGroup(CreateItemGroupCommand cmd)
        {

            try
            {
                InfoItem item = cmd.Item;
                Group group = (Group) cmd.SecurityEntity;

                if (item is SPS2003Site)
                {
                    Site siteManager = SPS2003Converter.GetSiteManager((SPS2003Site) item);
                    if (group is SPRole)
                    {
                        _contentManager.CreateSiteGroup(siteManager, (SPRole) group);
                    }
                    else if (group is SPGroup)
                    {
                        if (((SPGroup) group).SpsId != null && !Talnelio.Common.Utils.IsGuid(((SPGroup) group).SpsId))
                        {
                            try
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Group {0} is already exist in site {1}", cmd.SecurityEntity.DisplayName, siteManager.Url);
                                InfoStore.CommitReport.AddItem(String.Format("Create {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, "", true);
                            }
                            catch
                            {

                            }

                            return true;
                        }
                        _contentManager.CreateCrossSiteGroup(siteManager, (SPGroup) group);
                    }
                    else
                    {
                        throw new DEUnexpectedException("group");
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string group = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown group";
                Log.WriteLine(LogLevel.Error, LogName, "Failed creating group {0} in site {1}", group, site, ex);
                InfoStore.CommitReport.AddItem(String.Format("Create {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem(String.Format("Create {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, "", true);
            return true;
        }

        /// <summary>
        /// Updates a site group or cross-site group on a site; other items are reported as
        /// failures.
        /// </summary>
        protected bool CommitModifyItemGroup(ModifyItemGroupCommand cmd)
        {

            try
            {
                InfoItem item = cmd.Item;
                Group group = (Group) cmd.SecurityEntity;

                if (item is SPS2003Site)
                {
                    Site siteManager = SPS2003Converter.GetSiteManager((SPS2003Site) item);
                    if (group is SPRole)
                    {
                        _contentManager.UpdateSiteGroup(siteManager, (SPRole) group);
                    }
                    else if (group is SPGroup)
                    {
                        _contentManager.UpdateCrossSiteGroup(siteManager, (SPGroup) group);
                    }
                    else
                    {
                        throw new DEUnexpectedException("group");
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string group = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown group";
                Log.WriteLine(LogLevel.Error, LogName, "Failed updating group {0} in site {1}", group, site, ex);
                InfoStore.CommitReport.AddItem(String.Format("Update {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem(String.Format("Update {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "" , cmd.SecurityEntity.DisplayName), null, cmd.Item, "", true);     
            return true;
        }

        /// <summary>
        /// Removes a site group by name, or a cross-site group by name and Uid, from a site. The
        /// group's Uid is then cleared and it is removed from the model's security store. A Group
        /// of any other kind is only removed from the model.
        /// </summary>
        protected bool CommitRemoveItemGroup(RemoveItemSecurityEntityCommand cmd)
        {

            try
            {
                InfoItem item = cmd.Item;
                Group group = (Group) cmd.SecurityEntity;

                if (item is SPS2003Site)
                {
                    Site siteManager = SPS2003Converter.GetSiteManager((SPS2003Site) item);

                    if (group is SPRole)
                    {
                        _contentManager.RemoveSiteGroup(siteManager, group.Name);
                    }
                    else if (group is SPGroup)
                    {
                        _contentManager.RemoveCrossSiteGroup(siteManager, group.Name, group.Uid);
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }

                group.Uid = null;
                item.InfoStore.InfoStoreSecurity.RemoveItemSecurityEntity(item, group, true);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string group = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown group";
                Log.WriteLine(LogLevel.Error, LogName, "Failed removing group {0} in site {1}", group, site, ex);
                InfoStore.CommitReport.AddItem(String.Format("Delete {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem(String.Format("Delete {0}group {1}", cmd.SecurityEntity is SPGroup ? "Cross site " : "", cmd.SecurityEntity.DisplayName), null, cmd.Item, "", true);      
            return true;
        }

        /// <summary>
        /// Makes no server call: the user's Uid is cleared and the user is removed from the site's
        /// security in the model; non-site items are reported as failures.
        /// </summary>
        protected bool CommitRemoveItemUser(RemoveItemSecurityEntityCommand cmd)
        {

            try
            {
                InfoItem item = cmd.Item;
                User user = (User) cmd.SecurityEntity;

                if (!(item is SPS2003Site))
                {
                   throw new NotSupportedException();
                }

                user.Uid = null;
                item.InfoStore.InfoStoreSecurity.RemoveItemSecurityEntity(item, user, true);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string user = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown user";
                Log.WriteLine(LogLevel.Error, LogName, "Failed removing user {0} from site {1}", user, site, ex);
                InfoStore.CommitReport.AddItem(String.Format("Delete user {0}", cmd.SecurityEntity.DisplayName), null, cmd.Item, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem(String.Format("Delete user {0}", cmd.SecurityEntity.DisplayName), null, cmd.Item, "", true);      
            return true;
        }

        protected bool CommitAddUser(AddUserToRootSiteCommand cmd)
        {

            try
            {
                SPUser user = (SPUser) cmd.SecurityEntity;
                // A user that already has an SpsId is on the target, so it returns true without a
                // report row.
                if (user.SpsId != null) return true;

                ExecutionReport.ERDebug("Adding user '{0}' to site: {1}", user?.DisplayName, cmd.Site?.Url);

                Site site = SPS2003Converter.GetSiteManager(cmd.Site);

                _contentManager.AddUserToSite(site, user);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string group = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown group";
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to add user {0} to {1}", group, site, ex);
                InfoStore.CommitReport.AddItem("Add user to root site", null, cmd.Site, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem("Add user to root site", null, cmd.Site, "", true);     
            return true;
        }

        /// <summary>
        /// Note: the SecurityEntity in the command may be a GroupCollection
        /// including a whole tree of nested groups.  This is a
        /// side-effect of the design of the Dependency Algorithm,
        /// which we may wish later to revise.
        /// </summary>
        /// <param name="cmd">The command object</param>
        /// <returns>success or failure</returns>
        protected bool CommitCreateGroup(CreateGroupInRootSiteCommand cmd)
        {
            try
            {
                // Root wss sites are the creation target; a home area root throws into the catch,
                // which reports the failure.
                Site createGroupAt = null;
                ISPS2003RootSite wssRoot = cmd.Site.GetRootSite();
                if (wssRoot is SPS2003RootWss)
                {
                    createGroupAt = SPS2003Converter.GetSiteManager((SPS2003Wss) (SPS2003RootWss) wssRoot);
                }
                else if (wssRoot is SPS2003HomeArea)
                {
                    throw new InvalidOperationException("Can't add an SPGroup to the home area!");
                }

                List<SPS2003Wss> originalSites = cmd.OriginalSites;

                // Stacks the owner chain: owner, owner's owner, and so on. The chain stops at a
                // non-group owner, a self-owned group, or a group already on the stack, which sets
                // groupLoop. The deepest owner is popped first, so it is created before the groups
                // it owns. Example: G owned by A, A by B, B by a user creates B, then A, then G.
                Stack<SPGroup> unCreatedOwnerGroups = new Stack<SPGroup>();

                bool groupLoop = false;
                if (((SPGroup) cmd.SecurityEntity).Owner is SPGroup)
                {
                    unCreatedOwnerGroups.Push((SPGroup) ((SPGroup) cmd.SecurityEntity).Owner);

                    while (unCreatedOwnerGroups.Peek().Owner is SPGroup &&
                           unCreatedOwnerGroups.Peek().Owner != unCreatedOwnerGroups.Peek())
                    {
                        if (unCreatedOwnerGroups.Contains(unCreatedOwnerGroups.Peek().Owner as SPGroup))
                        {
                            groupLoop = true;
                            break;
                        }
                        else
                        {
                            unCreatedOwnerGroups.Push((SPGroup) unCreatedOwnerGroups.Peek().Owner);
                        }
                    }
                }

                while (unCreatedOwnerGroups.Count > 0)
                {
                    bool createOwnerGroup = true;
                    SPGroup ownerGroup = unCreatedOwnerGroups.Pop();
                    // An owner whose SpsId is set and not a Guid is treated as existing on the
                    // target. Otherwise its SpsId is cleared before creation, and the old value is
                    // kept to restore on failure and to pass to the association hook.
                    if (ownerGroup.SpsId != null && !Talnelio.Common.Utils.IsGuid(ownerGroup.SpsId))
                    {
                        createOwnerGroup = false;
                    }
                    string ownerSpsId = ownerGroup.SpsId;
                    if (createOwnerGroup)
                    {
                        ownerGroup.SpsId = null;
                    }
                    try
                    {

                        SPGroup existGroup = null;
                        try
                        {
                            // A group already present on the target under the same name is not
                            // created and becomes the one associated; errors from this lookup are
                            // ignored.
                            existGroup = _contentManager.GetCrossSiteGroup(createGroupAt, ownerGroup.Name);
                            if (existGroup != null)
                            {
                                createOwnerGroup = false;
                            }
                        }
                        catch
                        {
                        }

                        if (createOwnerGroup)
                        {
                            // For a loop such as A owned by B and B owned by A, the first owner
                            // created is given the root site owner instead, and the flag is
                            // cleared.
                            if (groupLoop)
                            {
                                ownerGroup.Owner = (ISPSecurityEntity) ((SPS2003Site) wssRoot).Owner;
                                groupLoop = false;
                                Log.WriteLine(LogLevel.Warning, LogName, "Owner of group '{0}' loops. So, breaking the loop by setting owner of '{1}' as rootsite admin- '{2}'", cmd.SecurityEntity.Name, ownerGroup.Name, ownerGroup.Owner.Name);
                            }
                            _contentManager.CreateCrossSiteGroup(createGroupAt, ownerGroup);
                        }

                        if (existGroup == null)
                        {
                            UpdateSiteGroupAssociation(ownerGroup, originalSites, ownerSpsId);
                        }
                        else
                        {
                            UpdateSiteGroupAssociation(existGroup, originalSites, ownerSpsId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Restores the SpsId and rethrows, so the remaining owners and the
                        // command's own group are not processed and the command fails.
                        ownerGroup.SpsId = ownerSpsId;
                        Log.WriteLine(LogLevel.Error, LogName, "Failed creating owner group {0}", ownerGroup.Name, ex);
                        throw;
                    }
                }

                // The command's own group follows the same SpsId rule as its owners but skips the
                // by-name lookup.
                bool createGroup = true;
                string groupSpsId = ((SPGroup) cmd.SecurityEntity).SpsId;
                if (groupSpsId != null && !Talnelio.Common.Utils.IsGuid(groupSpsId))
                {
                    createGroup = false;
                }
                if (createGroup)
                {
                    ((SPGroup) cmd.SecurityEntity).SpsId = null;
                }
                try
                {
                    if (createGroup)
                    {
                        _contentManager.CreateCrossSiteGroup(createGroupAt, (SPGroup) cmd.SecurityEntity);
                    }

                    UpdateSiteGroupAssociation((SPGroup) cmd.SecurityEntity, originalSites, groupSpsId);
                }
                catch (Exception ex)
                {
                    ((SPGroup) cmd.SecurityEntity).SpsId = groupSpsId;
                    Log.WriteLine(LogLevel.Error, LogName, "Failed creating group {0}", cmd.SecurityEntity.Name, ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string site = cmd.Item != null ? cmd.Item.Url : "Unknown site";
                string group = cmd.SecurityEntity != null ? cmd.SecurityEntity.Name : "Unknown group";
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to create group {0} in {1}", group, site, ex);
                InfoStore.CommitReport.AddItem(String.Format("Create group '{0}' in root site", cmd.SecurityEntity.Name), null, cmd.Site, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem(String.Format("Create group '{0}' in root site", cmd.SecurityEntity.Name), null, cmd.Site, "", true);     
            return true;
        }

        /// <summary>
        /// Hook called after each group is created or found, with its SpsId from before creation;
        /// the base does nothing.
        /// </summary>
        protected virtual void UpdateSiteGroupAssociation(SPGroup owningGroup, List<SPS2003Wss> originalSites, string owningGroupOldSPSId)
        {
            
        }

        /// <summary>
        /// Turns security inheritance on for a site, list, folder or file; other item kinds are
        /// reported as failures.
        /// </summary>
        protected bool CommitCreateInheritance(CreateSecurityInheritanceCommand cmd)
        {
            try
            {
                ISPSecurityElement manager;
                if (cmd.Item is SPS2003Site)
                {
                    manager = SPS2003Converter.GetSiteManager((SPS2003Site) cmd.Item);
                }
                else if (cmd.Item is SPS2003BaseList)
                {
                    manager = SPS2003Converter.GetListManager((SPS2003BaseList) cmd.Item);
                }
                else if (cmd.Item is SPS2003Folder)
                {
                    manager = SPS2003Converter.GetFolderManager((SPS2003Folder) cmd.Item);
                }
                else if (cmd.Item is SPS2003File)
                {
                    manager = SPS2003Converter.GetFileManager((SPS2003File) cmd.Item);
                }
                else
                {
                    throw new DEUnexpectedException("type of item");
                }
                _contentManager.SetSecurityInheritance(manager, true);
            }
            catch (Exception ex)
            {
                cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(ex);
                string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to create inheritance for {0}", item, ex);
                InfoStore.CommitReport.AddItem("Inherit security", null, cmd.Item, cmd.FailureMessage, false);
                return false;
            }

            InfoStore.CommitReport.AddItem("Inherit security", null, cmd.Item, "", true);     

            return true;
        }

        /// <summary>
        /// Turns security inheritance off for a site, list, folder or file. After a failure it
        /// waits one second and tries once more, except for areas, whose failure goes straight to
        /// the report. Only the second failure is reported.
        /// </summary>
        protected bool CommitBreakInheritance(BreakSecurityInheritanceCommand cmd)
        {
            ISPSecurityElement manager = null;
            try
            {
                if (cmd.Item is SPS2003Site)
                {
                    manager = SPS2003Converter.GetSiteManager((SPS2003Site) cmd.Item);
                }
                else if (cmd.Item is SPS2003BaseList)
                {
                    manager = SPS2003Converter.GetListManager((SPS2003BaseList) cmd.Item);
                }
                else if (cmd.Item is SPS2003Folder)
                {
                    manager = SPS2003Converter.GetFolderManager((SPS2003Folder) cmd.Item);
                }
                else if (cmd.Item is SPS2003File)
                {
                    manager = SPS2003Converter.GetFileManager((SPS2003File) cmd.Item);
                }
                else
                {
                    throw new DEUnexpectedException("type of item");
                }
                _contentManager.SetSecurityInheritance(manager, false);
            }
            catch (Exception ex)
            {
                try
                {
                    if (manager is Area)
                    {
                        throw ex;
                    }
                    Thread.Sleep(1000);
                    _contentManager.SetSecurityInheritance(manager, false);
                }
                catch(Exception exSec)
                {
                    cmd.FailureMessage = Talnelio.Common.Utils.GetExceptionStackMessages(exSec);
                    string item = cmd.Item != null ? cmd.Item.Url : "Unknown item";
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed to break inheritance for {0}", item, exSec);
                    InfoStore.CommitReport.AddItem("Break inheritance", null, cmd.Item, cmd.FailureMessage, false);
                    return false;
                }
            }

            InfoStore.CommitReport.AddItem("Break inheritance", null, cmd.Item, "", true);     

            return true;
        }


        #region initialize methods
        /// <summary>
        /// Does nothing when no manager exists; otherwise drops the reference and builds a fresh
        /// one with the current configuration.
        /// </summary>
        protected void ResetContentManager()
        {
            if (_contentManager != null)
            {
                _contentManager = null;
                InitContentsManager();
            }
        }

        /// <summary>
        /// An existing manager only receives a refreshed network configuration. A new one is built
        /// with lookup-to-choice handling parsed by name from OptionAutoFixLookup. It is marked as
        /// the target side, its configuration is wrapped back into the store, and it shares the
        /// committer's execution report.
        /// </summary>
        protected void InitContentsManager()
        {
            if (_contentManager != null)
            {
                _contentManager.NetworkConfiguration = ((SPS2003InfoStore)base.InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();
                return;
            }

            SPS2003NetworkConfiguration networkConfiguration = ((SPS2003InfoStore)base.InfoStore).NetworkConfiguration.GetManagerNetworkConfiguration();

            networkConfiguration.LookupToChoiceHandling = (LookupToChoice)Enum.Parse(typeof(LookupToChoice), Options.OptionAutoFixLookup.ToString());

            _contentManager = CreateContentsManager(networkConfiguration);

            _contentManager.Location = Location.Target;

            //below used either in PreCommit or Commit.
            SPS2003NetworkConfigurationWrapper networkConfigurationWrapper = new SPS2003NetworkConfigurationWrapper(_contentManager.NetworkConfiguration);
            ((SPS2003InfoStore)base.InfoStore).SetNetworkConfiguration(networkConfigurationWrapper);

            _contentManager.ExecutionReport = base.ExecutionReport;

        }

        protected void InitContentsManagersDefaultResources()
        {
            try
            {
                _contentManager.LoadDefaultResources();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogName, "Failed retrieving resources.", ex );
            }
        }

        protected void InitContentsManagerForCommit()
        {
            // Default resources and blocked extensions are loaded only when the manager is created
            // by this call.
            bool init = (_contentManager == null);

            InitContentsManager();

            if (init)
            {
                InitContentsManagersDefaultResources();
                GetBlockedExtensions();
            }
        }

        /// <summary>
        /// Reads the blocked extensions, keyed by virtual server URL plus separator, onto every
        /// virtual server that is not broken. Servers without an entry keep their current list, and
        /// failures become warnings rather than exceptions.
        /// </summary>
        private void GetBlockedExtensions()
        {
            try
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Reading blocked extensions...");

                var blockedFileExtensions = _contentManager.GetBlockedFileExtensions();

                foreach (SPS2003VirtualServer virtualServer in InfoStore.Roots)
                {
                    if (virtualServer.IsBroken) continue;
                    try
                    {
                        if (blockedFileExtensions.ContainsKey(string.Concat(virtualServer.Url, InfoStore.UrlSeparator.ToString())))
                        {
                            virtualServer.BlockedExtensions = blockedFileExtensions[string.Concat(virtualServer.Url, InfoStore.UrlSeparator.ToString())];
                        }
                    }
                    catch (Exception ex)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                         "Failed retrieving blocked extensions for Virtual Server '{0}': {1}", virtualServer.Url, ex.Message);
                        Log.WriteLine("Commands", "Failed retrieving blocked extensions", ex); 
                    }
                 
                }
            }
            catch (Exception ex)
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                         "Failed retrieving blocked extensions: {0}", ex.Message);
                Log.WriteLine("Commands", "Failed retrieving blocked extensions", ex); 
            }
        }

        protected override void Initialize()
        {
            // Runs InitContentsManagerForCommit only on the first call.
            if (_initialized) return;

            InitContentsManagerForCommit();

            _initialized = true;
        }
        #endregion

        /// <summary>
        /// On the first call with disposing true, it disposes the contents manager and the AD
        /// entity collection, clears the execution report and drops the report and store references
        /// before calling the base. _disposed is set on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_contentManager != null)
                    {
                        _contentManager.Dispose();
                    }
                    _contentManager = null;

                    if (_trustedDomainAdEntities != null)
                    {
                        _trustedDomainAdEntities.Dispose();
                    }

                    if (_executionReport != null)
                    {
                        _executionReport.ClearReport();
                    }
                    _executionReport = null;

                    _infoStore = null;
                }
                base.Dispose(disposing);
            }
            _disposed = true;
        }

        /// <summary>
        /// Updates the WebPart zone details in the Webparts
        /// </summary>
        /// <param name="cmd">Source list or file of  the Webparts</param>
        public void GetTargetZonesFromMapping(AddWebPartsCommand cmd)
        {
            // Only the last version of a page with web parts is handled. The zone map is read from
            // WebPart\ZoneMapping.xml next to the executable on first use and kept in ZoneMapper
            // for later calls. Each part keeps its old zone in SourceZoneId and gets the target
            // zone chosen from the source and target file properties; a part without a mapping
            // keeps its zone.
            SPS2003File file = cmd.Item.LastVersion as SPS2003File;

            if (file == null || !file.IsPage || file.TzSPWebPartCollection.Count == 0)
                return;

            if (ZoneMapper == null)
            {
                var reader = new XmlZoneMapperReader(new XmlZoneMapperReaderSettings
                {
                    FileName = Path.Combine(Utils.GetExeFilePath(), @"WebPart\ZoneMapping.xml")
                });

                ZoneMapper = reader.Read();
            }

            foreach (TzSPWebPart webpart in file.TzSPWebPartCollection)
            {
                Log.WriteLine(LogLevel.Warning, this, "Updating zones details of WebPart '{0}'", webpart.Title);
                webpart.SourceZoneId = webpart.ZoneId;
                ZonePair pair = ZoneMapper.GetTargetZonePair(cmd.SourceFile.Properties, file.Properties, webpart.ZoneId);

                if (pair != null)
                {
                    webpart.ZoneId = pair.TargetZone;
                    webpart.IsSingleWebPartZone = pair.IsSingleWebPartZone;
                }
                else
                {
                    Log.WriteLine(LogLevel.Warning, this, "Zone mapping was not found for '{0}'", webpart.Title);
                }
            }
        }

        /// <summary>
        /// Attaches to each web part a cloned mapping entry, looked up by version prefix ("2007",
        /// "2010" or empty), type and assembly. Parts without an entry are skipped.
        /// </summary>
        private void PopulateWebPartMappingEntry(InfoItem sourceItem, InfoItem targetItem, InfoStoreType storeType, IEnumerable<TzSPWebPart> webParts)
        {
            string webPartMappingKeyPrefix = string.Empty;

            if (storeType == InfoStoreType.SPS2007FileSystem)
            {
                webPartMappingKeyPrefix = "2007";
            }
            else if (storeType == InfoStoreType.SPS2010FileSystem)
            {
                webPartMappingKeyPrefix = "2010";
            }

            foreach (TzSPWebPart webpart in webParts)
            {
                Log.WriteLine(LogLevel.Warning, this, "Updating mapping details of WebPart '{0}'", webpart.Title);
                webpart.Mapping = (WebPartMappingEntry)((WebPartMappingEntry)WebPartMapper.
                    GetWebPartPropertyMappingEntry(webPartMappingKeyPrefix, 
                    webpart.Type, 
                    webpart.Assembly))?.Clone();

                if (webpart.Mapping == null)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Mapping details was not found for WebPart '{0}'", webpart.Title);
                    continue;
                }

                // Each mapped property with a handling name resolves an IDeployerFixer of that
                // name from the container. Only PartiallyFix results with suggestions are merged
                // into the part's mapping, later keys overwriting earlier ones, and any fixer
                // failure is logged.
                foreach (PropertyEntry propertyEntry in webpart.Mapping.Properties)
                {
                    if (!string.IsNullOrEmpty(propertyEntry.Handling))
                    {
                        IDeployerFixer fixer = null;

                        try
                        {
                            fixer = Container.Current.Resolve<IDeployerFixer>(propertyEntry.Handling);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Warning,
                                          LogName, "Failed creating suggestion handler '{0}'",
                                                                 propertyEntry.Handling, ex);
                        }

                        if (fixer == null)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Suggestion handler '{0}' was not found.", propertyEntry.Handling);
                            continue;
                        }
                        try
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Generating Deployer suggestion for property '{0}' of WebPart '{1}' using '{2}'"
                                , propertyEntry.TargetProperty, webpart.Title, propertyEntry.Handling);
                            Dictionary <string, string> suggestions;
                            if (fixer.FixWebPart(propertyEntry, webpart, sourceItem, targetItem, out suggestions) !=
                                DeployerFixerResult.PartiallyFix)
                                continue;
                            if (suggestions == null)
                                continue;
                            foreach (KeyValuePair<string, string> suggestion in suggestions)
                            {
                                webpart.Mapping.Suggestions[suggestion.Key] = suggestion.Value;
                            }
                        }
                        catch (Exception)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Failed generating suggestion for property '{0} of WebPart '{1}' using '{2}'"
                                , propertyEntry.TargetProperty, webpart.Title, propertyEntry.Handling);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Applies the mappings to the last version of a page that has web parts; anything else is
        /// left alone.
        /// </summary>
        public void PopulateWebPartMappingEntry(AddWebPartsCommand cmd)
        {
            SPS2003File file = cmd.Item.LastVersion as SPS2003File;
            if (file == null || !file.IsPage || file.TzSPWebPartCollection.Count == 0)
                return;

            PopulateWebPartMappingEntry(cmd.SourceFile, file, file.InfoStore.InfoStoreType, file.TzSPWebPartCollection);
        }

        /// <summary>
        /// Applies the mappings to a site's welcome page web parts when there are any.
        /// </summary>
        public void PopulateWebPartMappingEntry(AddWelcomePageWebPartsCommand cmd)
        {
            SPS2003Site site = cmd.Item as SPS2003Site;
            if (site == null || site.WelcomePageWebParts == null || site.WelcomePageWebParts.Count == 0)
                return;

            PopulateWebPartMappingEntry(cmd.SourceSite, site, site.InfoStore.InfoStoreType, site.WelcomePageWebParts);
        }

        /// <summary>
        /// Updates the WebPart zone details in the Webparts
        /// </summary>
        /// <param name="cmd">Source site of the Webparts</param>
        public void GetTargetZonesFromMapping(AddWelcomePageWebPartsCommand cmd)
        {
            // Same zone handling as for pages, but the target zone is chosen from the source zone
            // id alone.
            SPS2003Site site = cmd.Item as SPS2003Site;

            if (site == null || site.WelcomePageWebParts == null || site.WelcomePageWebParts.Count == 0)
                return;

            if (ZoneMapper == null)
            {
                var reader = new XmlZoneMapperReader(new XmlZoneMapperReaderSettings
                {
                    FileName = Path.Combine(Utils.GetExeFilePath(), @"WebPart\ZoneMapping.xml")
                });

                ZoneMapper = reader.Read();
            }

            foreach (TzSPWebPart webpart in site.WelcomePageWebParts)
            {
                Log.WriteLine(LogLevel.Warning, this, "Updating zones details of WebPart '{0}'", webpart.Title);
                webpart.SourceZoneId = webpart.ZoneId;

                ZonePair pair = ZoneMapper.GetTargetZonePairForWelcomePage(webpart.ZoneId);

                if (pair != null)
                {
                    webpart.ZoneId = pair.TargetZone;
                    webpart.IsSingleWebPartZone = pair.IsSingleWebPartZone;
                }
                else
                {
                    Log.WriteLine(LogLevel.Warning, this, "Zone mapping was not found for '{0}'", webpart.Title);
                }
            }
        }

        /// <summary>
        /// Clears Exisitng WebPart Suggestion
        /// </summary>
        /// <param name="cmd">Source list or file of  the Webparts</param>
        public void ClearWebPartMappingEntry(AddWebPartsCommand cmd)
        {
            // Removes the mapping from each web part of the last version of a page.
            SPS2003File file = cmd.Item.LastVersion as SPS2003File;

            if (file == null || !file.IsPage || file.TzSPWebPartCollection.Count == 0)
                return;

            foreach (TzSPWebPart webpart in file.TzSPWebPartCollection)
            {
                webpart.Mapping = null;
            }
        }

        public IWebPartMapper WebPartMapper
        {
            get
            {
                // The mapper is read from WebPart\WebPartMapping.xml next to the executable on
                // first access and reused afterwards.
                if (_webPartMapper == null)
                {
                    var reader = new XmlWebPartMapperReader(new XmlWebPartMapperReaderSettings
                    {
                        FileName = Path.Combine(Utils.GetExeFilePath(), @"WebPart\WebPartMapping.xml")
                    });

                    _webPartMapper = reader.Read();
                }
                return _webPartMapper;
            }
        }

        #endregion
    }
}
