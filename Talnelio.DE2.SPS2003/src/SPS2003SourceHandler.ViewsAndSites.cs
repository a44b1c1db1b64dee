/*
 * Builds SharePoint list views from source views and creates target sites and areas during a
 * deployment, reporting each outcome. A source folder's views are either cloned from its parent
 * list or converted from eRoom XML views. Their field names are then rewritten through the deploy
 * options' property mapping and pruned against the target columns. The site and area creators can
 * reuse an existing container when options allow, or run a create command parented to the current
 * thread command. After creation they add navigation, welcome page web parts and lookup columns,
 * and each step records its result through AddDeployReportEntry, which also appends the target
 * store's item and structure checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.XmlStore;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.SPS2003.Commands;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Handler is responsible to execute commands for deploying a source tree on the
    /// target system
    /// </summary>
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        /// <summary>
        /// Welcome-page stores clone every view of the folder's parent list, and eRoom stores
        /// convert each XML view. Any other store type yields an empty collection, so callers get
        /// nothing to deploy rather than null.
        /// </summary>
        private static SPHandlerViewCollection ConvertSourceViewsToSpViews(InfoItem sourceItem)
        {
            SPHandlerViewCollection spHandlerViews = new SPHandlerViewCollection();
            // The two checks are independent, so a store matching both would contribute views from
            // both branches.
            if (InfoStoreUtility.GetInfoStoreGenericType(sourceItem.InfoStore) == InfoStoreGenericType.WelcomPageIStore)
            {
                // Clones are added so later renaming and field removal do not change the source
                // list's own view objects.
                foreach (SPHandlerView sphView in (sourceItem as SPS2003Folder).GetParentList().Views)
                {
                    spHandlerViews.Add((SPHandlerView)sphView.Clone());
                }
            }
            if (sourceItem.InfoStore.InfoStoreType == InfoStoreType.eRoom)
            {
                foreach (Talnelio.DE2.XmlStore.XmlView view in ((XmlFolder)sourceItem).Views)
                {
                    spHandlerViews.Add(ConvertERoomViewToSPHandlerView(view));
                }
            }
            return spHandlerViews;
        }
        /// <summary>
        /// Produces a default, paged, 100-row shared view titled after the eRoom view. Grouping and
        /// sorting from the source become a CAML Query string, but only for properties that pass
        /// GetPropertyId.
        /// </summary>
        private static SPHandlerView ConvertERoomViewToSPHandlerView(Talnelio.DE2.XmlStore.XmlView sourceView)
        {
            SPHandlerView view = new SPHandlerView();
            // Field names are XML-encoded to match list field internal names, for example "Due
            // Date" becomes "Due_x0020_Date".
            view.ViewFields = new List<string>(sourceView.ViewProperties.Count);
            foreach (string sourceFieldName in sourceView.ViewProperties)
            {
                view.ViewFields.Add(XmlConvert.EncodeName(sourceFieldName));
            }
            view.Aggregations = string.Empty;
            view.AggregationsStatus = "OFF";
            view.DefaultView = true;
            view.DefaultViewForContentType = true;
            view.EditorModified = false;
            view.Formats = string.Empty;
            view.Hidden = false;
            view.MobileDefaultView = true;
            view.MobileView = true;
            view.OrderedView = true;
            view.PersonalView = false;
            view.ReadOnlyView = false;
            // The same value of 100 is also written as the GroupLimit in the GroupBy markup below.
            view.RowLimit = 100u;
            view.Scope = SPHandlerViewScope.Default;
            view.Source = SPViewSource.Sharepoint;
            view.Paged = true;
            view.Title = sourceView.Name;
            view.Url = "Summary";
            string sortOptions = string.Empty;
            string orderBy = string.Empty;

            // A single sort direction is applied to both group levels and to the order-by field.
            // When formatted, the bool prints as "True" or "False", for example Ascending="True".
            bool isAscending = ((sourceView as Talnelio.DE2.XmlStore.XmlView).SortOrder == SortOrder.Ascending);

            // The second grouping field is only considered inside this block, so it is dropped
            // whenever the first one is missing or rejected.
            if (!string.IsNullOrEmpty(sourceView.GroupByProperty) && GetPropertyId(sourceView.Id, sourceView.GroupByProperty) != -1)
            {
                StringBuilder sortOptionsBuilder = new StringBuilder();
                sortOptionsBuilder.Append(string.Format("<GroupBy Collapse=\"TRUE\" GroupLimit=\"100\"><FieldRef Name=\"{0}\" Ascending=\"{1}\" />", XmlConvert.EncodeName(sourceView.GroupByProperty), isAscending));
                if (!string.IsNullOrEmpty(sourceView.GroupByProperty2) && GetPropertyId(sourceView.Id, sourceView.GroupByProperty2) != -1)
                {
                    sortOptionsBuilder.Append(string.Format("<FieldRef Name=\"{0}\" Ascending=\"{1}\" />", XmlConvert.EncodeName(sourceView.GroupByProperty2), isAscending));
                }
                sortOptionsBuilder.Append("</GroupBy>");
                sortOptions = sortOptionsBuilder.ToString();
            }
            // OrderBy is built separately and placed after GroupBy inside the same Query element.
            if (!string.IsNullOrEmpty(sourceView.SortByProperty) && GetPropertyId(sourceView.Id, sourceView.SortByProperty) != -1)
            {
                orderBy = string.Format("<OrderBy> <FieldRef Name=\"{0}\" Ascending=\"{1}\" /></OrderBy>", XmlConvert.EncodeName(sourceView.SortByProperty), isAscending);
            }
            // With group "P1" and sort "P2", both ascending, the result is <Query><GroupBy
            // ...><FieldRef Name="P1" Ascending="True" /></GroupBy><OrderBy> <FieldRef Name="P2"
            // Ascending="True" /></OrderBy></Query>.
            if (!string.IsNullOrEmpty(sortOptions) || !string.IsNullOrEmpty(orderBy))
            {
                // A freshly constructed view is expected to have no query yet, so appending starts
                // from an empty string instead of null.
                if (string.IsNullOrEmpty(view.Query))
                {
                    view.Query = string.Empty;
                }
                view.Query += "<Query>";
                view.Query += sortOptions;
                view.Query += orderBy;
                view.Query += "</Query>";
            }

            return view;
        }
        /// <summary>
        /// Returns -1 only when the text after the prefix parses as -1. An unparsable remainder
        /// gives 0, and a property without the prefix gives 1, so in both of those cases the
        /// callers' -1 test lets the property through.
        /// </summary>
        private static int GetPropertyId(string sourceViewId, string propertyFullId)
        {
            // The prefix is everything before the first "_View" in the view id, for example "p12"
            // from "p12_View3".
            string viewIdPrefix = sourceViewId.Substring(0, sourceViewId.IndexOf("_View"));
            if (propertyFullId.Contains(viewIdPrefix))
            {
                // The remainder is taken at the prefix's length, which assumes the prefix sits at
                // the start: "p1245" with prefix "p12" parses "45" to 45.
                Int32.TryParse(propertyFullId.Substring(viewIdPrefix.Length), out int propertyId);
                return propertyId;
            }

            return 1;
        }
        /// <summary>
        /// Views are deployed only when either the newly created item or the target is a list, and
        /// never into a TzGateway target store. Otherwise the decision is left to the source store.
        /// </summary>
        private static bool CanDeployViewsFromSourceToTarget(InfoItem sourceItem, CompositeInfoItem target, CompositeInfoItem newItem)
        {
            if (!(newItem is SPS2003BaseList || target is SPS2003BaseList) ||
                target.InfoStore.InfoStoreType == InfoStoreType.TzGateway)
            {
                return false;
            }
            return sourceItem.InfoStore.CanDeployViewsFromSource(sourceItem);
        }
        /// <summary>
        /// Renames view fields from source to target names using the first mapping whose target and
        /// source property sets both match. It then strips fields the target list cannot show.
        /// Views are changed in place, and nothing happens when no matching mapping exists.
        /// </summary>
        private static void ReplaceFieldNamesWithNewFieldNames(IEnumerable<SPHandlerView> targetViews, DeployItemsOptions options,
            InfoItemPropertySet targetPropertySet, InfoItemPropertySet sourcePropertySet)
        {
            IEnumerable<PropertyMapping> mappings = options.Mappings;
            PropertyMapping pairs = null;
            // Only the first matching mapping is used; any later ones for the same pair of sets
            // are ignored.
            foreach (PropertyMapping mappingLoop in mappings)
            {
                if (mappingLoop.TargetSet == targetPropertySet && mappingLoop.SourceSet == sourcePropertySet)
                {
                    pairs = mappingLoop;
                    break;
                }
            }
            if (pairs == null)
            {
                return;
            }

            foreach (SPHandlerView view in targetViews)
            {
                if (view.ViewFields != null && view.ViewFields.Count > 0)
                {
                    //To support several migrated columns with same XmlConvert.EncodeName(column.Source.Name). we summarize count of fields.
                    Dictionary<string, int> fieldNames = new Dictionary<string, int>();
                    // Counts how many mapped source columns share each encoded name. Two source
                    // columns that both encode to "A_x0020_B" give a count of 2, which is passed
                    // to the view so it can separate their appearances.
                    foreach (PropertyPair column in pairs)
                    {
                        string encodedName = XmlConvert.EncodeName(column.Source.Name);
                        if (!fieldNames.ContainsKey(encodedName))
                        {
                            fieldNames[encodedName] = 0;
                        }

                        fieldNames[encodedName] += 1;
                    }
                    view.DuplicatePropertyAppearencesInView(fieldNames);
                    //In case of several properties with same name (usually after encoding), we do not want to mix them in the same view.
                    //so we add spaces and keep replacing until appearances are back in the same order
                    Dictionary<string, string> iterator = new Dictionary<string, string>();
                    // Each repeat of the same source name gets one more "#" on its encoded name.
                    // The first occurrence replaces "A", the second "A#" and the third "A##", so
                    // each mapped column targets its own duplicated appearance in order.
                    foreach (PropertyPair column in pairs)
                    {
                        // The suffix counter is keyed by the unencoded source name, while the
                        // counts above are keyed by the encoded name.
                        if (!iterator.ContainsKey(column.Source.Name))
                        {
                            iterator[column.Source.Name] = string.Empty;
                        }
                        string name = XmlConvert.EncodeName(column.Source.Name);
                        if (!string.IsNullOrEmpty(iterator[column.Source.Name]))
                        {
                            name += iterator[column.Source.Name];
                        }
                        string displayName = XmlConvert.EncodeName(column.Target.Name);
                        view.ReplaceField(name, displayName);
                        iterator[column.Source.Name] += "#";
                    }

                    // Removals are collected first and applied after the loop, because removing
                    // from ViewFields while enumerating it would invalidate the enumerator.
                    List<string> fieldsToRemove = new List<string>();
                    foreach (string viewField in view.ViewFields)
                    {
                        string field = XmlConvert.DecodeName(viewField);

                        // Field names are decoded back to their plain form before lookup, so a
                        // field is kept only if the target property set has a property with that
                        // decoded name.
                        if (targetPropertySet[field] == null)
                        {
                            fieldsToRemove.Add(viewField);
                            continue;
                        }
                        // Managed metadata columns are removed from the view even though they
                        // exist on the target.
                        if (targetPropertySet[field].IsManagedMetadataProperty)
                        {
                            fieldsToRemove.Add(viewField);
                        }
                    }

                    //SP2013 does not allow to create a view that contains both LinkTitle and Title (status code 500)
                    if (view.ViewFields.Contains("LinkTitle") && view.ViewFields.Contains("Title"))
                    {
                        fieldsToRemove.Add("Title");
                    }

                    // Removal goes through the view's own RemoveField rather than the list, after
                    // all checks are finished.
                    foreach (string field in fieldsToRemove)
                    {
                        view.RemoveField(field);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless security deployment is enabled and the target store has security
        /// definitions for the target. For TzGateway stores, security is applied to a site or to
        /// the nearest enclosing list instead of to the item itself.
        /// </summary>
        private void SetInfoItemSecurity(InfoItem target, InfoItemCollection sources, bool reportMode, Report report, bool isFirst)
        {
            if (!Options.OptionDeploySecurity)
            {
                return;
            }

            if (!_infoStore.InfoStoreSecurity.HasSecurityDefinitions(target))
            {
                return;
            }
            if (_infoStore.InfoStoreType == InfoStoreType.TzGateway)
            {
                // Sites take their security directly, and the method stops there.
                if (target is SPS2003Site)
                {
                    //Set to top site
                    _infoStore.InfoStoreSecurity.SetInfoItemSecurity(target, sources, reportMode, report, isFirst);
                    return;
                }

                SPS2003BaseList list = (target as SPS2003BaseList);
                // A non-list item walks up its parents to the closest list. If no list is found,
                // no security is set.
                if (list == null)
                {
                    CompositeInfoItem parent = target.Parent;
                    while (parent != null && !(parent is SPS2003BaseList))
                    {
                        if (parent is SPS2003Area)
                        {
                            // An area reached before any list stops the walk with an exception, so
                            // items placed directly under areas are rejected rather than silently
                            // skipped.
                            throw new DEUnexpectedException();
                        }
                        parent = parent.Parent;
                    }
                    list = (parent as SPS2003BaseList);
                }
                if (list == null)
                {
                    return;
                }
                //Set security on list
                _infoStore.InfoStoreSecurity.SetInfoItemSecurity(list, sources, reportMode, report, isFirst);
            }
            else
            {
                _infoStore.InfoStoreSecurity.SetInfoItemSecurity(target, sources, reportMode, report, isFirst);
            }
        }
        /// <summary>
        /// Failed deployments and entries without a new item are recorded unchanged. Successful
        /// ones are first checked by the store, which may raise the error level and add text.
        /// Composite items also get a warning entry for every other item that the structure check
        /// reports.
        /// </summary>
        private void AddDeployReportEntry(InfoItem newItem, InfoItem deployedItem, InfoItem target, bool success, DeploymentErrorLevel errorLevel, string message)
        {
            if (!success || newItem == null)
            {
                _deployReport.AddItem(deployedItem, newItem, target, success, errorLevel, message);
                return;
            }
            // CheckItem receives errorLevel by reference, so the level used below may already have
            // been changed by the store.
            string res = ((SPS2003InfoStore)_infoStore).CheckItem(newItem, ref errorLevel);
            // Blank or whitespace-only check text counts as no finding.
            if (res != null && res.Trim().Length > 0)
            {
                // Any finding forces at least a warning. For example, a LoggerInformation entry
                // with check text "x" is stored as ReportWarning with the message followed by a
                // line break and "x".
                if (errorLevel < DeploymentErrorLevel.ReportWarning)
                {
                    _deployReport.AddItem(deployedItem, newItem, target, success, DeploymentErrorLevel.ReportWarning, message + "\r\n" + res);
                }
                else
                {
                    _deployReport.AddItem(deployedItem, newItem, target, success, errorLevel, message + "\r\n" + res);
                }
            }
            else
            {
                _deployReport.AddItem(deployedItem, newItem, target, success, errorLevel, message);
            }
            // The structure check runs even when the item check found nothing.
            if (newItem is CompositeInfoItem)
            {
                IDictionary<InfoItem, string> details = _infoStore.CheckStructure(newItem);
                foreach (KeyValuePair<InfoItem, string> pair in details)
                {
                    InfoItem item = pair.Key;
                    // The new item itself is skipped here because it was already reported above.
                    // Other items are logged as successful warnings, with no deployed source and
                    // their own parent as the target.
                    if (item != newItem)
                    {
                        _deployReport.AddItem(null, item, (InfoItem)item.Parent, true, DeploymentErrorLevel.ReportWarning, pair.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Returns an area under targetArea to use as the container for the source composite, or
        /// null when the subtree must be skipped. It first tries to reuse an existing area, then
        /// applies the existing-item policy, and then creates the area.
        /// </summary>
        private SPS2003Area CreateNewArea(CompositeInfoItem composite, SPS2003Area targetArea, string areaName, DeployItemsOptions options, InfoItemPropertySet targetSet)
        {
            // The first child area whose display name equals areaName is reused, and the
            // comparison is case-sensitive.
            if (Options.OptionDeployUseExistingContainers)
            {
                foreach (InfoItem item in targetArea)
                {
                    if (item is SPS2003Area && item.DisplayName == areaName)
                    {
                        AddDeployReportEntry(item, composite, targetArea, true, DeploymentErrorLevel.LoggerInformation, "Used existing item");
                        return item as SPS2003Area;
                    }
                }
            }
            if (!HandleExistingItem(targetArea, ref areaName, true, options, composite))
            {
                AddDeployReportEntry(null, composite, targetArea, true, DeploymentErrorLevel.ReportWarning, "Item was skipped according to deploy options - another file with the same name already exist");
                //Returning null makes the calling object to skip the whole tree under this container
                return null;
            }

            // Title, template and language for the new area come from the per-composite deployment
            // options, not from areaName.
            CompositeDeploymentOptions o = options[composite];
            var createCommand = new CreateSPS2003AreaCommand(targetArea, o.Title, o.Template.Name, o.Language);
            // Parenting to the thread command attaches this creation to the command currently
            // running on this thread.
            createCommand.Parent = CommandManager.ThreadCommand;
            createCommand.Execute();

            if (!createCommand.Succeeded)
            {
                AddDeployReportEntry(null, composite, targetArea, false, DeploymentErrorLevel.Error, createCommand.FailureMessage);
                // This is a very bad situation since the client tries to recover and deploy the source leaf
                //which in turn might cause an unexpected DBNotFound exception, which in turn terminate deploy
                return null;
            }

            // The description is set after a successful create, since NewArea only exists after
            // Execute.
            createCommand.NewArea.Description = o.Description;

            // The document library created automatically with the area gets the target column set.
            // This command is run without a parent.
            new AssignColumnSetToListCommand(targetSet, (SPS2003BaseList)createCommand.AutoCreatedDoclib).Execute();

            AddDeployReportEntry(createCommand.NewArea, composite, targetArea, true, DeploymentErrorLevel.LoggerInformation, "Item was deployed successfully");
            return createCommand.NewArea;
        }

        /// <summary>
        /// Creates or reuses a site directly under the server for the source composite, returning
        /// null when it is skipped or creation fails. After creation it adds quick launch and top
        /// navigation for sites and welcome page web parts, and it registers lookup columns for
        /// site sources.
        /// </summary>
        private SPS2003RootWss CreateNewWssRoot(CompositeInfoItem composite, CompositeInfoItem server, string name, DeployItemsOptions options)
        {
            CompositeDeploymentOptions o = options[composite];
            if (Options.OptionDeployUseExistingContainers)
            {
                String url = o.NewUrl;
                int pos = url.LastIndexOf('/') + 1;
                string webUrl = SPSUtils.GetValidSPSSiteName(url.Substring(pos), composite.InfoStore.ServerVersionNumber);
                string fullUrl = o.NewUrl.Substring(0, pos) + webUrl;
                SPS2003RootWss existingWss = server[fullUrl] as SPS2003RootWss;
                // An existing site is reused only if it has the same template, unless the run is a
                // delta migration, in which case the template is not checked.
                if (existingWss != null && (o.Template.TemplateId == existingWss.TemplateId || Options.OptionDeployAsDeltaMigration))
                {
                    // An existing site that failed to load is neither reused nor recreated. It is
                    // reported as skipped, and null makes the caller skip its subtree.
                    if (existingWss.IsBroken)
                    {
                        Log.WriteLine(LogName, "Existing item is not loaded, Skipping deploy '{0}'", existingWss.Name);
                        AddDeployReportEntry(null, composite, server, true, DeploymentErrorLevel.ReportWarning, "Item was skipped according to deploy options - Existing item is not loaded");
                        return null;
                    }
                    AddDeployReportEntry(null, composite, server, true, DeploymentErrorLevel.LoggerInformation, "Used existing item");
                    return existingWss;
                }
            }

            // This check only runs when no existing site was reused above.
            if (!HandleExistingItem(server, ref name, true, options, composite))
            {
                AddDeployReportEntry(null, composite, server, true, DeploymentErrorLevel.ReportWarning, "Item was skipped according to deploy options - another file with the same name already exist");
                //Returning null makes the calling object to skip the whole tree under this container
                return null;
            }

            InfoItemPropertySet siteColumns = null;
            List<SPS2007ContentType> contentTypes = null;
            // Site columns and content types are passed on only when the source is itself a site.
            // Other containers create the site without them.
            if (composite is SPS2003Wss)
            {
                siteColumns = ((SPS2003Wss)composite).SiteColumns;
                contentTypes = ((SPS2003Wss)composite).ContentTypes;
            }

            var createCommand = new CreateSPS2003WssCommand(
                server,
                o.NewUrl,
                o.Title,
                o.Description,
                o.Language,
                o.Template,
                o.Owner,
                null,
                o.UseUniquePermissions,
                o.AutoCreatedListTemplateToCreatedPropertySet,
                siteColumns,
                contentTypes,
                options.DeploySecurity
            );

            createCommand.SourceItem = composite;
            createCommand.Parent = CommandManager.ThreadCommand;
            createCommand.Execute();

            if (!createCommand.Succeeded)
            {
                AddDeployReportEntry(null, composite, server, false, DeploymentErrorLevel.Error, createCommand.FailureMessage);
                return null;
            }

            // Recording the source on the new site is done right after creation, before the
            // navigation and web part commands that use the new site.
            createCommand.NewWss.DeploySource = composite;
            if (composite is SPS2003Wss)
            {
                // Navigation is copied only when the target store type supports it and the
                // matching option is on. The two checks are independent.
                if (InfoStoreUtility.IsInfoStoreSupportsQuickLaunch(_infoStore.InfoStoreType) && Options.OptionUpdateSiteQuickLaunch)
                {
                    Command command = new AddQuickLaunchCommand((SPS2003Site)createCommand.NewWss, composite);
                    command.Parent = CommandManager.ThreadCommand;
                    command.Execute();
                }
                if (InfoStoreUtility.IsInfoStoreSupportsTopNavigation(_infoStore.InfoStoreType) && Options.OptionUpdateSiteTopNavigation)
                {
                    Command command = new AddTopNavigationBarCommand((SPS2003Site)createCommand.NewWss, composite);
                    command.Parent = CommandManager.ThreadCommand;
                    command.Execute();
                }
            }
            AddDeployReportEntry(createCommand.NewWss, composite, server, true, DeploymentErrorLevel.LoggerInformation, "Item was deployed successfully");
            // A case-insensitive title mismatch after creation is reported as truncation, in
            // addition to the success entry above.
            if (0 != string.Compare(createCommand.NewWss.Title, o.Title, true))
            {
                AddDeployReportEntry(createCommand.NewWss, composite, server, true, DeploymentErrorLevel.ReportWarning, "The length of Title is limited to 255 characters. Value was truncated to fit the length limitation");
            }

            if (composite is SPS2003Site)
            {
                // OfficeSPage and OfficeSPage4 stores never receive welcome page web parts. Other
                // stores get them only if the source site has at least one.
                if (_infoStore.InfoStoreType != InfoStoreType.OfficeSPage && _infoStore.InfoStoreType != InfoStoreType.OfficeSPage4)
                {
                    // Add WelcomePage
                    SPS2003Site sourceSite = (SPS2003Site)composite;
                    if (sourceSite.WelcomePageWebParts != null && sourceSite.WelcomePageWebParts.Count > 0)
                    {
                        Command command = new AddWelcomePageWebPartsCommand((CompositeInfoItem)createCommand.NewWss, composite);
                        command.Parent = CommandManager.ThreadCommand;
                        command.Execute();
                    }
                }
                // Lookup registration runs for every site source, whether or not web parts were
                // added.
                RegisterLookupCommand(createCommand.NewWss, composite, server);
            }
            return (SPS2003RootWss)createCommand.NewWss;
        }
        /// <summary>
        /// Creates or reuses a subsite under target, returning null when it is skipped or creation
        /// fails. Unlike the root-site path, it does not apply the existing-item policy, and it
        /// passes the navigation inheritance and placement options to the create command.
        /// </summary>
        private SPS2003Wss CreateNewWss(CompositeInfoItem composite, CompositeInfoItem target, DeployItemsOptions options)
        {
            CompositeDeploymentOptions o = options[composite];
            // Same URL normalisation and reuse rules as for root sites, looked up under target
            // instead of the server.
            if (Options.OptionDeployUseExistingContainers)
            {
                String url = o.NewUrl;
                int pos = url.LastIndexOf('/') + 1;
                string webUrl = SPSUtils.GetValidSPSSiteName(url.Substring(pos), composite.InfoStore.ServerVersionNumber);
                string fullUrl = o.NewUrl.Substring(0, pos) + webUrl;
                SPS2003Wss existingWss = target[fullUrl] as SPS2003Wss;
                if (existingWss != null && (o.Template.TemplateId == existingWss.TemplateId || Options.OptionDeployAsDeltaMigration))
                {
                    if (existingWss.IsBroken)
                    {
                        Log.WriteLine(LogName, "Existing item is not loaded, Skipping deploy '{0}'", existingWss.Name);
                        AddDeployReportEntry(null, composite, target, true, DeploymentErrorLevel.ReportWarning, "Item was skipped according to deploy options - Existing item is not loaded");
                        return null;
                    }
                    AddDeployReportEntry(null, composite, target, true, DeploymentErrorLevel.LoggerInformation, "Used existing item");
                    return existingWss;
                }
            }
            InfoItemPropertySet siteColumns = null;
            List<SPS2007ContentType> contentTypes = null;
            if (composite is SPS2003Wss)
            {
                siteColumns = ((SPS2003Wss)composite).SiteColumns;
                contentTypes = ((SPS2003Wss)composite).ContentTypes;
            }

            var createCommand = new CreateSPS2003WssCommand(
                target,
                o.NewUrl,
                o.Title,
                o.Description,
                o.Language,
                o.Template,
                o.Owner,
                null,
                o.UseUniquePermissions,
                o.InheritNavigation,
                o.OnQuickLaunch,
                o.OnTopNavigationBar,
                o.AutoCreatedListTemplateToCreatedPropertySet,
                siteColumns,
                contentTypes,
                options.DeploySecurity
                );

            createCommand.SourceItem = composite;
            createCommand.Parent = CommandManager.ThreadCommand;
            createCommand.Execute();

            if (!createCommand.Succeeded)
            {
                AddDeployReportEntry(null, composite, target, false, DeploymentErrorLevel.Error, createCommand.FailureMessage);
                return null;
            }

            createCommand.NewWss.DeploySource = composite;
            // Web parts are also controlled here by the DeployWebParts option, which the root-site
            // path does not check.
            if (composite is SPS2003Site && options.DeployWebParts)
            {
                if (_infoStore.InfoStoreType != InfoStoreType.OfficeSPage && _infoStore.InfoStoreType != InfoStoreType.OfficeSPage4)
                {
                    // Add WelcomePage
                    SPS2003Site sourceSite = (SPS2003Site)composite;
                    if (sourceSite.WelcomePageWebParts != null && sourceSite.WelcomePageWebParts.Count > 0)
                    {
                        Command command = new AddWelcomePageWebPartsCommand((CompositeInfoItem)createCommand.NewWss, composite);
                        command.Parent = CommandManager.ThreadCommand;
                        command.Execute();
                    }
                }
            }

            // Navigation and lookup registration run for site sources after the web parts,
            // matching the order the root-site path uses for navigation.
            if (composite is SPS2003Wss)
            {
                if (InfoStoreUtility.IsInfoStoreSupportsQuickLaunch(_infoStore.InfoStoreType) && Options.OptionUpdateSiteQuickLaunch)
                {
                    Command command = new AddQuickLaunchCommand((SPS2003Site)createCommand.NewWss, composite);
                    command.Parent = CommandManager.ThreadCommand;
                    command.Execute();
                }
                if (InfoStoreUtility.IsInfoStoreSupportsTopNavigation(_infoStore.InfoStoreType) && Options.OptionUpdateSiteTopNavigation)
                {
                    Command command = new AddTopNavigationBarCommand((SPS2003Site)createCommand.NewWss, composite);
                    command.Parent = CommandManager.ThreadCommand;
                    command.Execute();
                }
                RegisterLookupCommand(createCommand.NewWss, composite, target);
            }
            // A URL that differs after SharePoint naming rules were applied replaces the success
            // entry with a warning. The title check below can then add a second entry.
            if (0 != string.Compare(createCommand.NewWss.Url, o.NewUrl, true))
            {
                AddDeployReportEntry(createCommand.NewWss, composite, target, true, DeploymentErrorLevel.ReportWarning, "Item was deployed with a different URL due to SharePoint naming restrictions");
            }
            else
            {
                AddDeployReportEntry(createCommand.NewWss, composite, target, true, DeploymentErrorLevel.LoggerInformation, "Item was deployed successfully");
            }
            if (0 != string.Compare(createCommand.NewWss.Title, o.Title, true))
            {
                AddDeployReportEntry(createCommand.NewWss, composite, target, true, DeploymentErrorLevel.ReportWarning, "The length of Title is limited to 255 characters. Value was truncated to fit the length limitation");
            }
            return createCommand.NewWss;
        }
        /// <summary>
        /// Creates lookup columns for a newly created site. Site-level lookup columns are handled
        /// first when content types are supported, then list lookup columns for each list among the
        /// source composite's children. Failures are logged and reported as information, so
        /// deployment continues.
        /// </summary>
        private void RegisterLookupCommand(SPS2003Wss newWss, CompositeInfoItem composite, CompositeInfoItem target)
        {
            if (_infoStore.SupportsContentTypes)
            {
                try
                {
                    //update missing lookup site columns. 
                    Command command = new UpdateLookupSiteColumnsCommand((SPS2003Site)newWss, composite);
                    command.Parent = CommandManager.ThreadCommand;
                    command.Execute();

                }
                catch (Exception ex)
                {
                    // The entry is marked successful at information level, so a lookup failure
                    // does not fail the site in the report.
                    AddDeployReportEntry(newWss, composite, target, true, DeploymentErrorLevel.LoggerInformation, "Unable to register update lookup site columns command.");
                    Log.WriteLine(LogLevel.Error, LogName, "Unable to register update lookup site columns command.", ex);
                }
            }
            // Children of the source composite are scanned, and each one has its own try block so
            // one failing list does not stop the rest.
            foreach (InfoItem item in composite)
            {
                try
                {
                    // Files and children that failed to load are never checked for lookup columns.
                    if (item is SPS2003File || item.IsBroken)
                    {
                        continue;
                    }
                    if (item is SPS2003BaseList)
                    {
                        List<InfoItemProperty> multiValueLookupProps = new List<InfoItemProperty>();
                        foreach (InfoItemProperty prop in item.PropertySet)
                        {
                            // Only lookup properties that are not internal lookups are collected.
                            // Lists without any such property get no command.
                            if (prop.IsLookupProperty && !prop.IsInternalLookupProperty)
                            {
                                multiValueLookupProps.Add(prop);
                            }
                        }
                        if (multiValueLookupProps.Count > 0)
                        {
                            // The command receives the source list and its collected properties
                            // together in one call.
                            Command command = new CreateLookupPropertyCommand((SPS2003BaseList)item, multiValueLookupProps);
                            command.Parent = CommandManager.ThreadCommand;
                            command.Execute();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log line includes the failing child's name, while the report entry is
                    // attached to the new site.
                    AddDeployReportEntry(newWss, composite, target, true, DeploymentErrorLevel.LoggerInformation, "Unable to register create lookup property command.");
                    Log.WriteLine(LogLevel.Error, LogName, "Unable to register create lookup property command for item '{0}' .", item.Name, ex);
                }
            }
        }
    }
}
