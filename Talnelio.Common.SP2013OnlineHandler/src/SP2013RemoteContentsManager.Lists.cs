/*
 * Builds add requests for list items and performs list and view changes on a remote SharePoint
 * site through the client object model. A batch of list items becomes one request that carries
 * every version's metadata and the attachments that were accepted, and the attachment bytes and
 * property costs are added to the license action size. Lists are created directly, from a feature
 * template, or from a custom list template; direct creation checks the license first and reports
 * usage afterward. Property and view updates run on a ThreadHelper thread, which is started,
 * waited on, and made to rethrow any captured exception before its boolean output is read.
 * Replacing views first deletes the existing user views, then adds each handler view and restores
 * the quick launch setting.
 */
namespace Talnelio.Common.SP2013OnlineHandler
{
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler;
    using Talnelio.Common.SPS2007LicenseService;
    using Talnelio.Common.Threading;
    using Talnelio.SP2013Online.Utils;
    using Microsoft.SharePoint.Client;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using CalneNia;
    using ExecutionReportEntryType = Talnelio.Common.ExecutionReport.ExecutionReportEntryType;

    /// <summary>
    /// The SharePoint 2013 Online implementation of the ISPRemoteContentsManager interface.
    /// </summary>
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region ListItems Threading

        /// <summary>
        /// Creates the add list items request object, used to add items to a list.
        /// </summary>
        /// <param name="destItems">The list items to be added.</param>
        /// <returns>The final request object.</returns>
        private AddListItemsRequest CreateListItemRequest(IList<SPS2003Handler.ListItem> destItems)
        {
            AddListItemsRequest request = new AddListItemsRequest();
            // The first item sets the request-wide fields (site, parent folder, object type, list
            // id and name), so every item in destItems is sent as part of the same list and
            // folder; an empty destItems fails at this index.
            SPS2003Handler.ListItem firstItem = destItems[0];
            request.SiteUrl = firstItem.List.ParentSite.Url;
            request.ParentFolderUrl = firstItem.FolderUrl;
            // Folders are sent as folder objects and everything else as files; a discussion item
            // can change this below.
            if (firstItem is SPS2003Handler.Folder)
            {
                request.ObjectType = TSPFileSystemObjectType.Folder;
            }
            else
            {
                request.ObjectType = TSPFileSystemObjectType.File;
            }

            if (firstItem is MOSSDiscussionItem)
            {
                MOSSDiscussionItem item = firstItem as MOSSDiscussionItem;
                // A discussion item with no parent is sent as a folder, while a reply keeps the
                // file type and carries its parent's id instead.
                if (item.ParentItem == null)
                {
                    request.ObjectType = TSPFileSystemObjectType.Folder;
                }
                else
                {
                    int parentId;
                    // A parent id that does not parse as an integer is sent as -1; for example
                    // "12" gives 12, while "abc" gives -1.
                    request.ParentId = !int.TryParse(item.ParentItem.Id, out parentId) ? -1 : parentId;
                }
            }
            
            request.ListId = firstItem.List.Guid;
            request.ItemName = firstItem.Name;
            // Each entry in destItems becomes one version in VersionsMetadata in the same order,
            // so the capacity is set to the item count.
            request.VersionsMetadata = new List<ItemMetadata>(destItems.Count);
            request.AttachmentCollection = new List<ItemAttachment>();
            // When aborting on problematic attachments is turned off, the request is told to
            // ignore them.
            request.IgnoreProblematicAttachments = !Options.OptionAbortProblematicItemsAttachments;
            request.LicenseActionDetails = this.LicenseActionDetails;
            foreach (SPS2003Handler.ListItem destItem in destItems)
            {
                int itemId;
                // A non-numeric id becomes -1, and a positive ExistingItemID then replaces it; for
                // example, Id "new" with ExistingItemID 57 gives 57, while Id "8" stays 8 whatever
                // ExistingItemID holds.
                if (!int.TryParse(destItem.Id, out itemId))
                {
                    itemId = -1;
                }

                if ((destItem.ExistingItemID > 0) && (itemId == -1))
                {
                    itemId = destItem.ExistingItemID;
                }
                
                ItemMetadata objectToSerialize = new ItemMetadata {
                    ItemUrl = destItem.Url,
                    ItemId = itemId,
                    CheckInComment = destItem.VersionComments,
                    Properties = SPSUtils.BuildPropertiesDictionary(destItem)
                };
                request.VersionsMetadata.Add(objectToSerialize);
                // Each version adds the cost computed from its property dictionary to actionSize.
                request.LicenseActionDetails.actionSize += GetCostFromProperties(objectToSerialize.Properties);
                // Attachments are collected only when the destination list allows them and the
                // item has at least one.
                if (destItem.List.EnableAttachments && (destItem.Attachments != null) && (destItem.Attachments.Count > 0))
                {
                    foreach (FileDetails attachment in destItem.Attachments)
                    {
                        try
                        {
                            // The attachment bytes are fetched with the source item's credential,
                            // so a download failure surfaces inside this try.
                            ItemAttachment itemAttachment = new ItemAttachment {
                                Name = attachment.Title,
                                BinaryData = GetAttachmentBinaryData(destItem, attachment.Href
                                , destItem.SourceItem.Credential)
                            };

                            // With the abort option on, an empty attachment throws, and so does a
                            // name longer than 128 characters on an on-premise-as-online target;
                            // the general catch below rethrows these SPS2003HandlerExceptions
                            // unchanged.
                            if (
                                Options.OptionAbortProblematicItemsAttachments
                                && itemAttachment.BinaryData.Length == 0
                                )
                            {
                                throw new SPS2003HandlerException("Attached File size is Zero Byte");
                            }


                            if (Options.OptionAbortProblematicItemsAttachments
                                && base.IsOnPremiseAsOnline
                                && (itemAttachment.Name.Length > 128))
                            {
                                throw new SPS2003HandlerException("The attachment file name exceeds SharePoint maximum limitation");
                            }
                            
                            // With the abort option off, the same two conditions only produce a
                            // warning and leave the attachment out; only an attachment that passes
                            // both checks is added and counted.
                            if (itemAttachment.BinaryData.Length == 0)
                            {
                                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Ignoring upload of attachment '{0}' to item '{1}', the attachment file is empty", new object[] { itemAttachment.Name, destItem.Url });
                                Log.WriteLine(LogLevel.Warning, "Ignoring upload of attachment '{0}' to item '{1}'. The attachment file is empty.", itemAttachment.Name, destItem.Url);
                            }
                            else if (base.IsOnPremiseAsOnline && (itemAttachment.Name.Length > 128))
                            {
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Ignoring upload of attachment '{0}' to item '{1}', the attachment file name exceeds SharePoint maximum limitation", new object[] { itemAttachment.Name, destItem.Url });
                                Log.WriteLine(LogLevel.Warning, "Ignoring upload of attachment '{0}' to item '{1}'. the attachment file name exceeds SharePoint maximum limitation", itemAttachment.Name, destItem.Url);
                            }
                            else 
                            {
                                request.AttachmentCollection.Add(itemAttachment);
                                // An attachment's license cost is its length in bytes; for
                                // example, a 2048-byte file adds 2048 to actionSize.
                                request.LicenseActionDetails.actionSize += itemAttachment.BinaryData.Length;
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            // A missing attachment file aborts the whole item when the option is
                            // on; otherwise it is recorded as a warning and skipped.
                            if (Options.OptionAbortProblematicItemsAttachments)
                            {
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Attachment File does not exist '{0}' of List Item '{1}'", new Object[] { attachment.Href, destItem.Url });
                                throw new SPS2003HandlerException(ex, "Attachment File of List Item '{0}' does not exist, '{1}' ", new Object[] { destItem.Url, attachment.Href });
                            }
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Ignoring upload of attachment '{0}' to item '{1}', the attachment file does not exist", new object[] { attachment.Title, destItem.Url });
                        }
                        catch (System.Exception ex)
                        {
                            // Exceptions thrown on purpose above pass through unchanged, so the
                            // abort checks are not reported as download failures.
                            if (ex is SPS2003HandlerException)
                            {
                                throw;
                            }

                            if (!Options.OptionAbortProblematicItemsAttachments)
                            {
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Ignoring upload of attachment '{0}' to item '{1}', Failed to download attachment '{2}'", new object[] { attachment.Title, destItem.Url, attachment.Href });
                                // continue moves on to the next attachment and leaves this one out
                                // of the request.
                                continue;
                            }
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download attachment '{0}' of List Item '{1}'", new Object[] { attachment.Href, destItem.Url, ex });
                            throw new SPS2003HandlerException(ex, "Failed to download attachment '{0}' of List Item '{1}'", new Object[] { attachment.Href, destItem.Url });
                            
                        }
                    }
                }
            }
            return request;
        }
        #endregion ListItems Threading

        #region List and List View methods
        #region  List Helpers
        /// <summary>
        /// Creates a list from a template id within a feature and returns the root element of the
        /// new list's schema XML; unlike ConcreteAddList, it makes no license check and sets no
        /// description.
        /// </summary>
        private static XmlNode ConcreteAddListFromFeatrure(string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            ClientContext adminContext = Admin.GetAuthenticatedClientContext(siteUrl);

        
            Web rWeb = adminContext.Web;
            ListCreationInformation listCreationInformation = new ListCreationInformation();
            listCreationInformation.Title = strListName;
            listCreationInformation.TemplateType = templateId;
            listCreationInformation.TemplateFeatureId = featureId;
            if (enableQuickLaunch)
            {
                listCreationInformation.QuickLaunchOption = QuickLaunchOptions.On;
            }
            else
            {
                listCreationInformation.QuickLaunchOption = QuickLaunchOptions.Off;
            }
            List newList = rWeb.Lists.Add(listCreationInformation);
            // Id and SchemaXml are requested explicitly, so the same round trip that creates the
            // list also fills them in.
            adminContext.Load(newList, list => list.Id, list => list.SchemaXml);
            adminContext.ExecuteQueryWithIncrementalRetry();
            XmlDocument xdConfig = new XmlDocument();
            // The schema text is parsed into a new document, and only its root element is
            // returned.
            xdConfig.LoadXml(newList.SchemaXml);
            return xdConfig.DocumentElement;
        }
#endregion
        private XmlNode ConcreteAddList(
            LicenseActionDetails actionDetails
            , string siteUrl
            , string listUrl
            , string listDescription
            , int listTemplateId
            , bool enableQuickLaunch)
        {
            // Creates a list with the given template, then reports license usage, tries to turn
            // off property promotion, and reads the new list back before returning its schema root
            // element.
            Log.WriteLine("SPRemoteHandler", "Trying to add list '{0}' to web '{1}'", listUrl, siteUrl);

            // The license check runs before anything is created, so a refused action leaves the
            // site unchanged and surfaces as an TalnelioException.
            CheckIfActionCanBePerformed(actionDetails);

            ClientContext adminContext = Admin.GetAuthenticatedClientContext(siteUrl);
            Web rWeb = adminContext.Web;
            ListCreationInformation listCreationInformation = new ListCreationInformation();
            // The list title is taken from listUrl; the description and template type come
            // straight from the arguments.
            listCreationInformation.Title = listUrl;
            listCreationInformation.Description = listDescription;
            listCreationInformation.TemplateType = listTemplateId;
            if (enableQuickLaunch)
            {
                listCreationInformation.QuickLaunchOption = QuickLaunchOptions.On;
            }
            else
            {
                listCreationInformation.QuickLaunchOption = QuickLaunchOptions.Off;
            }

            List newList = rWeb.Lists.Add(listCreationInformation);
            // Id and SchemaXml are loaded in the creating round trip, because both are needed
            // below for ReadList and the returned schema.
            adminContext.Load(newList, list => list.Id, list => list.SchemaXml);
            adminContext.ExecuteQueryWithIncrementalRetry();


            // License usage is reported only after the list exists; UpdateLicenseActionWasComplete
            // does nothing when actionSize is zero.
            UpdateLicenseActionWasComplete(actionDetails);
            try
            {
                // A failure to change property promotion is only logged, so the list is still read
                // back and its schema returned.
                Log.WriteLine("SPRemoteHandler", "Trying to disable property promotion in the list");
                ClientContextHandler.PromotionDemotion(adminContext, newList, true);
            }
            catch (Exception e)
            {
                Log.WriteLine("SPRemoteHandler", "Failed property promotion/demotion for list", e);
            }

            // The new list is read through SharePointApiHandler by its id before the schema is
            // returned.
            this.SharePointApiHandler.ReadList(siteUrl, newList.Id.ToString());    
            
            
            UpdateLicenseActionWasComplete(actionDetails);

            XmlDocument xdConfig = new XmlDocument();
            xdConfig.LoadXml(newList.SchemaXml);
            return xdConfig.DocumentElement;
        }

        /// <summary>
        /// Removes the value from web lists property bag.
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        /// <param name="listId">The list id.</param>
        public void RemoveValueFromWebListsPropertyBag(string webUrl, Guid listId)
        {
            try
            {
                // The web's property bag entry under this fixed key is read as a collection keyed
                // by list id; removing a list either writes the smaller collection back or, when
                // nothing is left, deletes the entry.
                SourceXmlGeneratorCollection propertyValue = DERemoteUtilityInternal.GetWebPropertyBagInfo<SourceXmlGeneratorCollection>(webUrl, "{DFC8691F-2432-4741-B780-3CAE3235A612}");

                Log.WriteLine("SPRemoteHandler", "Removing Property bag entry for list '{0}' from web '{1}'", listId, webUrl);

                // A missing entry, or one with no record of this list, is only logged, and nothing
                // is changed.
                if (propertyValue != null)
                {
                    if (propertyValue.ContainsKey(listId))
                    {
                        Log.WriteLine("SPRemoteHandler", "Web '{0}' contains info about list '{1}' - removing", webUrl, listId);
                        propertyValue.Remove(listId);

                        // When the last list is removed, the entry is deleted instead of being
                        // stored empty.
                        if (propertyValue.Count == 0)
                        {
                            DERemoteUtilityInternal.RemoveWebPropertyBagInfo(webUrl, "{DFC8691F-2432-4741-B780-3CAE3235A612}");
                        }
                        else
                        {
                            // The remaining entries are serialized with WCFUtils and written back
                            // under the same key.
                            String strValueToSetInPropertybag = WCFUtils.Serialize(propertyValue);

                            DERemoteUtilityInternal.SetWebPropertyBagInfo(webUrl, "{DFC8691F-2432-4741-B780-3CAE3235A612}", strValueToSetInPropertybag);
                        }
                    }
                    else
                    {
                        Log.WriteLine("SPRemoteHandler", "Web '{0}' does not have property '{1}'", webUrl, listId);
                    }
                }
                else
                {
                    Log.WriteLine("SPRemoteHandler", "Web '{0}' does not have property 'Constants.TalnelioPropertyBagPropertyKey'", webUrl);
                }
            }
            catch (Exception ex)
            {
                // A failure in reading, changing or writing the property bag is logged with the
                // list and web before an exception is thrown.
                Log.WriteLine("SPRemoteHandler", "Failed removing Property Bag entry for list '{0}' from web '{1}'.", listId, webUrl, ex);
                throw new Exception();
            }
        }

        private string GetListUrl(SPList listToCreate, string rootFolder)
        {
            // Only the scheme, host and port of the parent site's URL are kept, and rootFolder
            // becomes the whole path, so any path in the site URL is dropped and rootFolder must
            // be server-relative.
            System.Uri uri = new System.Uri(listToCreate.ParentSite.Url);
            return new System.UriBuilder(uri.Scheme, uri.Host, uri.Port, rootFolder).Uri.ToString();
        }

        /// <summary>
        /// Updates the list properties.
        /// </summary>
        /// <returns></returns>
        public bool UpdateListProperties(string xml, string listVersion)
        {
            try
            {
                // The work runs on a ThreadHelper thread, and this method blocks until that thread
                // ends; ThrowException rethrows anything the thread captured, and the result is
                // true only when the output is a boolean true.
                ThreadHelper delegateContainer = new ThreadHelper(new UpdateListPropertiesDelegate(this.ConcreteUpdateListProperties), new object[] { xml, listVersion });
                delegateContainer.Start();
                delegateContainer.WaitForThread();
                delegateContainer.ThrowException();
                return ((delegateContainer.Output is bool) && ((bool)delegateContainer.Output));
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to UpdateListProperties", ex);
                // Every failure, including one rethrown from the worker thread, is logged and
                // wrapped in SPRemoteHandlerException with the original message.
                throw new SPRemoteHandlerException(ex, ex.Message);
            }
        }

        private bool ConcreteUpdateListProperties(string xml, string listVersion)
        {
            // xml is a serialized list description that carries the site URL, the list guid and
            // name/value property pairs.
            var list = Utils.DeserializeFromXml<XSD.List>(xml);

            // Remove the cached entry for the list
            var cache = Microsoft.Practices.EnterpriseLibrary.Caching.CacheFactory.GetCacheManager();
            // The cached entry for this list guid is removed before the update, so later cache
            // reads do not return the old properties.
            if (cache.Contains(list.ListGuid))
            {
                cache.Remove(list.ListGuid);
            }

            XmlDocument xmlObject = new XmlDocument();
            
            // Each property becomes an attribute on a single List element, and a repeated name
            // overwrites the earlier value; for example, Title=A and Description=B give List
            // Title="A" Description="B".
            XmlElement element = xmlObject.CreateElement("List");
            foreach (var property in list.Property)
            {
                element.SetAttribute(property.Name, property.Value);
            }

            // Only the property element and listVersion are passed to UpdateList; the other three
            // arguments are null.
            this.SharePointApiHandler.UpdateList(list.SiteUrl, list.ListGuid, element, null, null, null, listVersion);

            // The method returns true whenever UpdateList does not throw.
            return true;
        }

        private static Guid ConcreteCreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {

                // Creates the list through O365WebUtils; any failure is logged and turned into
                // Guid.Empty, so an empty guid signals that creation failed.
                return Talnelio.SP2013Online.Utils.O365WebUtils.CreateListFromListTemplate(siteUrl, title, templateName).ListGuid;
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to create list from custom list template using Sandboxed solution'{0}'", templateName, ex);
            }
            return Guid.Empty;
        }

        private Guid CreateListFromListTemplate(string siteUrl, string title, string templateName)
        {
            try
            {
                SPSContentsManagerBase.LogWriteLine("Trying to CreateListFromListTemplate using CSOM");
                var adminContext = Admin.GetAuthenticatedClientContext(siteUrl);

                var web = adminContext.Web;

                Microsoft.SharePoint.Client.Site site = adminContext.Site;
                // The custom list templates for this web are loaded together with the site in one
                // round trip, and the loaded collection is handed to ClientContextHandler along
                // with the title and template name.
                Microsoft.SharePoint.Client.ListTemplateCollection templateCollection = site.GetCustomListTemplates(web);
                adminContext.Load(site);
                adminContext.Load(templateCollection);
                adminContext.ExecuteQueryWithIncrementalRetry();
                
                Guid ListGuid = ClientContextHandler.CreateListFromListTemplate(title, templateName, adminContext, web, templateCollection);

                // An empty guid means no list was created; it is logged and returned rather than
                // thrown.
                if (ListGuid == Guid.Empty)
                {
                    SPSContentsManagerBase.LogWriteLine("List Template is null, cannot create list using custom template");
                }

                return ListGuid;
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to CreateListFromListTemplate using Client Side Object Model", ex);
                // Failures are rethrown as a WCF FaultException that carries an ExceptionDetail
                // built from the original exception, whereas the static O365WebUtils variant
                // swallows them.
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
        }
                
        private static void UpdateLicenseActionWasComplete(LicenseActionDetails licenseActionDetails)
        {
            // An action with actionSize 0 is never sent to the license service, so calling this
            // for a costless action has no effect.
            if (licenseActionDetails.actionSize == 0)
            {
                return;
            }
            ServiceClientManager.LicenseServiceClient.PerformAction(licenseActionDetails);
        }

        private static void CheckIfActionCanBePerformed(LicenseActionDetails licenseActionDetails)
        {
            try
            {
                // A refusal from the license service becomes InvalidOperationException; that
                // refusal and any service error are both rethrown as a new exception that keeps
                // the message and inner exception.
                if (!ServiceClientManager.LicenseServiceClient.CanPerformAction(licenseActionDetails))
                {
                    throw new InvalidOperationException("Action can not be performed");
                }
            }
            catch (Exception ex)
            {
                throw new TalnelioException(ex.Message, ex);
            }
        }
        #endregion List and List View methods
        #region View and Fields
        /// <summary>
        /// Adding properties to default view
        /// </summary>
        /// <param name="siteUrl">site url</param>
        /// <param name="listId">list id</param>
        /// <param name="propsOrigName">properties to add to default view</param>
        /// <param name="spHandlerViewCollection">views</param>
        /// <returns>add properties to default view result.</returns>
        public bool AddPropertiesToDefaultView(string siteUrl, Guid listId,
                                    List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection)
        {
            try
            {
                // The target list's views are loaded to find its default view; the method returns
                // false without changes when either the target list or spHandlerViewCollection has
                // no default view.
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                Microsoft.SharePoint.Client.List list = clientContext.Web.Lists.GetById(listId);
                clientContext.Load(list, l => l.Views);
                clientContext.ExecuteQueryWithIncrementalRetry();

                View defaultView = list.Views.FirstOrDefault(view => view.DefaultView);
                if (defaultView == null)
                {
                    Log.WriteLine("SPRemoteHandler", "Default view is not set on list '{0}'", listId);
                    return false;
                }

                SPHandlerView defView = spHandlerViewCollection.FirstOrDefault(view => view.DefaultView);
                if (defView == null)
                {
                    Log.WriteLine("SPRemoteHandler", "Could not find a default view for list '{0}'. Exiting.", listId);
                    return false;
                }

                // Names already in the handler's default view are skipped and new ones are
                // appended, so [Title, Owner] plus [Owner, Due] gives [Title, Owner, Due]; this
                // also changes the view inside the passed-in collection.
                defView.ViewFields.AddRange(propsOrigName.Where(p => !defView.ViewFields.Contains(p)));

                var defaultFieldCollection = defaultView.ViewFields;
                // The target view's fields are cleared and rebuilt in the handler view's order, so
                // a field that exists only on the target's default view is dropped.
                defaultFieldCollection.RemoveAll();
                foreach (var viewField in defView.ViewFields)
                {
                    defaultFieldCollection.Add(viewField);
                }
                defaultView.Update();
                // The field changes and the view update are sent in one round trip.
                clientContext.ExecuteQueryWithIncrementalRetry();

                Log.WriteLine("SPRemoteHandler", "Add properties to default view service.");

                Log.WriteLine("SPRemoteHandler", "Add properties in site {0}, list {1}. {2} properties were sent to add to default view",
                    siteUrl, listId, propsOrigName.Count);
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to add properties to default view in service.", ex);
                // Errors are logged and rethrown as SPRemoteHandlerException; true is returned
                // only after the update has been sent.
                throw new SPRemoteHandlerException(ex, ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Updates the list views.
        /// </summary>
        /// <param name="spHandlerViewCollection">The view collection.</param>
        /// <param name="siteUrl">Web URL.</param>
        /// <param name="listId">ListGuid, the view should be stored in.</param>
        /// <param name="listHandleViews">Option for handle views of target list</param>
        /// <returns></returns>
        public bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
        {
            // DoNotMigrate returns success before any thread or connection is started.
            if (listHandleViews == ListHandleViews.DoNotMigrate)
            {
                return true;
            }

            try
            {
                // As in UpdateListProperties, the work runs on a ThreadHelper thread, and an
                // exception captured there is rethrown here and then wrapped below.
                ThreadHelper delegateContainer = new ThreadHelper(new UpdateListViewsDelegate(ConcreteUpdateListViews), new object[] { siteUrl, listId, spHandlerViewCollection, listHandleViews });
                delegateContainer.Start();
                delegateContainer.WaitForThread();
                delegateContainer.ThrowException();
                return ((delegateContainer.Output is bool) && ((bool)delegateContainer.Output));
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to update list views in service.", ex);
                throw new SPRemoteHandlerException(ex, ex.Message);
            }
        }

        private static bool ConcreteUpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
        {
            if (listHandleViews == ListHandleViews.DoNotMigrate)
            {
                return true;
            }

            SPSContentsManagerBase.LogWriteLine("Update list views in service.");

            SPSContentsManagerBase.LogWriteLine("Updating list {0} in site {1}, {2} views were sent and handle option is {3}",
                    listId, siteUrl, spHandlerViewCollection.Count, listHandleViews.ToString());

            ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
            Microsoft.SharePoint.Client.List list = clientContext.Web.Lists.GetById(listId);
            // Views, quick launch state, base template, content types and fields are loaded in one
            // round trip; the quick launch state is saved so it can be written back after the
            // views change.
            clientContext.Load(list, list1 => list1.Views, list1 => list1.OnQuickLaunch,
                list1 => list1.BaseTemplate, list1 => list1.ContentTypes, list1 => list1.Fields);
            clientContext.ExecuteQueryWithIncrementalRetry();
            bool isInQuickLaunch = list.OnQuickLaunch;

            // Discussion boards and surveys keep their views, and the method reports success
            // without changing them.
            if (list.BaseTemplate == (int)SPListTemplateType.DiscussionBoard)
            {
                SPSContentsManagerBase.LogWriteLine("List to update is a discussion board - views will not be updated, returning now.");
                return true;
            }

            if (list.BaseTemplate == (int)SPListTemplateType.Survey)
            {
                SPSContentsManagerBase.LogWriteLine("List to update is a survey - views will not be updated, returning now.");
                return true;
            }

            if (listHandleViews == ListHandleViews.DoNotMigrate)
            {
                return true;
            }

            // ReplaceAllViews deletes the existing user views before the handler views are added;
            // other options skip the deletion and only add views.
            if (listHandleViews == ListHandleViews.ReplaceAllViews)
            {
                if (spHandlerViewCollection.Count > 0)
                {
                    var dummyView = spHandlerViewCollection[0].Source;
                }

                ClearViews(list);
            }

            // A view that fails to add is logged and skipped, so one bad view does not stop the
            // rest, and the method still returns true.
            foreach (SPHandlerView handlerView in spHandlerViewCollection)
            {
                try
                {
                    AddView(list, handlerView);
                }
                catch (Exception e)
                {
                    SPSContentsManagerBase.LogWriteLine(string.Format("Failed to add view {0} to list.", handlerView.Title), e);
                }
            }

            // The saved quick launch value is written back, and the list is updated in a final
            // round trip.
            list.OnQuickLaunch = isInQuickLaunch;
            list.Update();
            clientContext.Load(list);
            clientContext.ExecuteQueryWithIncrementalRetry();
            return true;
        }

        private static void ClearViews(Microsoft.SharePoint.Client.List list)
        {
            // Deletes every visible, editable view in one batch; hidden and read-only views are
            // kept, and on event lists the default view is kept as well.
            var clientContext = list.Context;
            var logContext = new System.Text.StringBuilder();
            try
            {
                logContext.AppendFormat("Clear views started\n");

                // The loaded views are copied into a list first, so the loop does not iterate the
                // same collection that the deletions act on.
                foreach (Microsoft.SharePoint.Client.View view in list.Views.ToList())
                {
                    if (!view.Hidden && !view.ReadOnlyView)
                    {
                        if (list.BaseTemplate == (int)SPListTemplateType.Events && view.DefaultView == true) continue;
                        logContext.AppendFormat("Clear views - trying to remove view {0} - it has a base id of {1}", view.Title, view.BaseViewId);
                        logContext.AppendFormat("Clear views - removing view {0}", view.Title);
                        view.DeleteObject();
                    }
                }

                // All queued deletions are sent in a single round trip after the loop, so any
                // failure is reported once for the whole batch.
                clientContext.ExecuteQueryWithIncrementalRetry();

                logContext.AppendFormat("Clear views finished");
            }
            catch (Exception e)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to clear list views in service.", e);
                throw new SPRemoteHandlerException(e, e.Message);
            }
            finally
            {
                // The collected log text is written in finally, so it appears whether or not the
                // deletions succeed.
                SPSContentsManagerBase.LogWriteLine(logContext.ToString());
            }
        }

        #endregion View and Fields

    }
}
