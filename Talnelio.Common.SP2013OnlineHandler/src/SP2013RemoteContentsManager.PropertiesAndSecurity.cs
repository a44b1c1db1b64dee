/*
 * Implements the property, deletion, permission and cross-site group operations of the SharePoint
 * Online contents manager. Column changes are sent as Fields/Method XML through UpdateList.
 * UpdatePropertySet creates only the columns a list lacks, and records the internal names it
 * created per list URL so GetUpdatedPropertyName can return them. Deletes use
 * SharePointApiHandler, or a CSOM ClientContext when an item has no id. UpdateACL serializes an
 * element's access control list to Permissions XML and applies it with a flag consumed from
 * _inheritanceBroken; group creation adds the group, fills it, reads it back and then updates its
 * owner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.Security;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.SP2013Online.Utils;
using Site = Talnelio.Common.SPS2003Handler.Site;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using Folder = Talnelio.Common.SPS2003Handler.Folder;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region ISPSContentsManager Members

        public override void LoadDefaultResources()
        {
            try
            {
                // Every language the farm reports contributes its LCID, so resources are fetched
                // for all of them from the first virtual server's URL in one call.
                var lcidS = GetLanguages().Select(l => l.LCID).ToList();
                //Load Content!
                SPSContentsManagerBase.Resources = GetStringResources(
                    NetworkConfig.VirtualServers[0].Url, lcidS);
            }
            catch (Exception e)
            {
                // A failure here is only logged, so the manager keeps working without string
                // resources instead of failing at startup.
                SPSContentsManagerBase.LogWriteLine("Failed getting string resources from MOSS.", e);
            }

            // Runs whether or not the resource load succeeded.
            InitAyalsStaticClasses();
        }

        /// <summary> Deletes a single property from a list </summary>
        /// <param name="list">List from which to delete a property</param>
        /// <param name="prop">Property to delete</param>
        public override bool DeleteProperty(SPList list, Property prop)
        {
            // Rejects lists with a bad item id before anything is logged or sent to the server.
            SPSContentsManager.CheckForBadItemId(list);

            try
            {
                Log.WriteLine(LogLevel.FLOW, "SPRemoteHandler",
                    "Deleting property '{0}' from List '{1}'", prop.Name, list.Url);

                if (ExecutionReport != null)
                {
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info,
                        "Deleting property '{0}' from List '{1}'", prop.Name, list.Url);
                }

                // Re-reads the list's fields without cache use and looks the property up by name.
                // If it is already absent, the delete counts as done, so a second delete of the
                // same column only warns and returns true.
                if (GetProperties(list, false).GetPropertyByName(prop.Name) == null)
                {
                    // "Property to delete not found"
                    LogERWarning("DeleteProperty() - Property to delete '{0}' was not found in list '{1}' ",
                        prop.Name, list.Url);
                    return true;
                }

                // Builds <Fields><Method ID="1"><Field Name="..."/></Method></Fields>, naming the
                // field by its original internal name for this particular list GUID.
                XmlDocument xmlFields = new XmlDocument();

                XmlElement Fields = xmlFields.CreateElement("Fields");

                XmlElement Method = xmlFields.CreateElement("Method");
                Method.SetAttribute("ID", "1");

                XmlElement Field = xmlFields.CreateElement("Field");
                Field.SetAttribute("Name", prop.GetOrigName(list.Guid));

                Method.AppendChild(Field);
                Fields.AppendChild(Method);

                string res = string.Empty;
                // A web service exception is logged but not rethrown, so res stays empty and the
                // check below reports it as an invalid response.
                try
                {
                    res = SharePointApiHandler.UpdateList(
                        list.ParentSite.Url, list.Guid.ToString(), null, null, null,
                        Fields, GetListVersion(list));
                }
                catch (Exception e)
                {
                    SPSContentsManagerBase.LogWriteLine(LogLevel.ERROR,
                                                        "Failed deleting property.", e);
                }

                if (String.IsNullOrEmpty(res))
                {
                    throw new SPS2003HandlerException("Invalid response from UpdateList() method");
                }

                // A non-empty response can still carry a per-method error; on failure both the
                // request and the response XML are logged before the server's own error text is
                // thrown as a user exception.
                if (!SPSRemoteUtils.CheckMethodResults(res))
                {
                    Log.WriteLine(LogLevel.ERROR, "SPRemoteHandler",
                        "UpdateList() WebService method Failed. Dumping Input and output.\r\n{0}\r\n{1}",
                        Fields.OuterXml, res);

                    throw new SPS2003HandlerUserException(SPSRemoteUtils.GetErrorMessageFromMethodResult(res));
                }
            }
            catch (Exception ex)
            {
                // Every failure above, including the user exceptions, leaves wrapped with the
                // property and list names, so callers see a single exception type.
                throw TalnelioException.CreateAndLog("SPRemoteHandler", ex,
                        "Error Deleting property '{0}' from List '{1}'!", prop.Name, list.Url);
            }
            return true;
        }

        /// <summary>
        /// Adds a property to a list as a new field (UpdateList's new fields): a managed metadata
        /// property as a taxonomy field, a choice or lookup with its values; the property takes the
        /// field's internal name as the list gives it.
        /// </summary>
        public override bool CreateProperty(SPList list, Property prop)
        {
            SPSContentsManager.CheckForBadItemId(list);
            LogER("Creating property '{0}' in List '{1}'", prop.Name, list.Url);
            // Managed metadata columns take the taxonomy path entirely and never reach the XML
            // built below.
            if (prop.IsManagedMetadata)
                return CreateTaxonomyField(list, prop);

            XmlDocument xmlFields = new XmlDocument();
            XmlElement Fields = xmlFields.CreateElement("Fields");
            XmlElement Method = (XmlElement)Fields.AppendChild(xmlFields.CreateElement("Method"));
            Method.SetAttribute("ID", "1");
            XmlElement Field = (XmlElement)Method.AppendChild(xmlFields.CreateElement("Field"));
            // Type is the enum's name as text; DisplayName falls back to Name when empty, so the
            // column never gets a blank title.
            Field.SetAttribute("Type", prop.Type.ToString());
            Field.SetAttribute("Name", prop.GetOrigName(list.Guid));
            Field.SetAttribute("DisplayName", string.IsNullOrEmpty(prop.DisplayName) ? prop.Name : prop.DisplayName);
            // Only lookups and choice columns need their values or lookup target written into the
            // Field element; the out flag is not used here.
            if (prop.IsLookup || prop.Type == PropertyType.Choice || prop.Type == PropertyType.MultiChoice)
                HandlePropertyValues(list, prop, true, xmlFields, Field, out bool propertyNeedUpdate);

            // An empty response means the server created nothing, and that is reported as a
            // user-facing failure.
            string res = UpdateList(list, Fields, true, GetListVersion(list));
            if (String.IsNullOrEmpty(res))
                throw new SPS2003HandlerUserException("Failed creating property '{0}' in List '{1}'", prop.Name, list.Url);
            XmlDocument created = new XmlDocument();
            created.LoadXml(res);
            // The response's root Name attribute is the internal name SharePoint actually
            // assigned, which can differ from the requested one. After this call prop.OrigName for
            // this list reflects the server's name.
            prop.SetName(SPSRemoteUtils.GetNodeAttr(created.DocumentElement, "Name"), list.Guid);
            // Adds the property to the in-memory list only when a property of that name is absent,
            // which avoids duplicates; a null Properties collection is left as it is.
            if (list.Properties != null && list.Properties.GetPropertyByName(prop.Name) == null)
                list.Properties.Add(prop);
            // The list as ReadList keeps it is read again, so the item updates write the new field.
            CacheFactory.GetCacheManager().Remove(list.Guid.ToString());
            return true;
        }

        /// <summary>The fields UpdatePropertySet last created on each list (by list url): internal name to the property's name.</summary>
        private readonly Dictionary<string, Dictionary<string, string>> _createdPropertyNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gives the list the column set: a property the list has no field of (by internal name) becomes a new
        /// field through CreateProperty; the fields it has are kept.
        /// </summary>
        public override bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty)
        {
            // Original internal names of the fields the list has now, read without cache use; the
            // match below is case-sensitive.
            var fieldNames = GetProperties(list, false).Select(p => p.OrigName).ToList();
            var created = new Dictionary<string, string>();
            // The ToList snapshot keeps the filter stable while CreateProperty changes
            // list.Properties. Example: with a new set of A (orig "Col1") and B (orig "Title") on
            // a list that has "Title", only A is created.
            foreach (Property prop in newPropSet.Where(p => !fieldNames.Contains(p.GetOrigName(list.Guid))).ToList())
            {
                CreateProperty(list, prop);
                // Read after CreateProperty, so the key is the server-assigned internal name, not
                // the requested one.
                created[prop.OrigName] = prop.Name;
            }
            // Replaces any earlier record for this URL (matched case-insensitively), even with an
            // empty map when nothing was created.
            _createdPropertyNames[list.Url] = created;
            return true;
        }

        /// <summary>The fields the last column set given to the list created: internal name to the property's name.</summary>
        public override Dictionary<string, string> GetUpdatedPropertyName(string listUrl)
        {
            Dictionary<string, string> names;
            // An unknown URL yields a fresh empty dictionary, so callers never get null. A known
            // URL returns the stored instance itself, so changes to it are seen by later calls.
            return _createdPropertyNames.TryGetValue(listUrl, out names) ? names : new Dictionary<string, string>();
        }

        #region Delete Implementation
        /// <summary>
        /// Deletes List
        /// </summary>
        /// <param name="list">List to delete</param>
        /// <returns>Success state</returns>
        public override bool DeleteList(SPList list)
        {
            // The property bag entry is removed only after the delete call returns; a delete that
            // throws leaves the bag untouched.
            SharePointApiHandler.DeleteList(list);
            RemoveValueFromWebListsPropertyBag(list.ParentSite.Url, list.Guid);
            return true;
        }
        public override bool DeleteDocument(Talnelio.Common.SPS2003Handler.Item item, string siteurl, string listguid)
        {
            // Uses the given site URL and list GUID instead of taking them from item.List.
            return DeleteListItemById(item, listguid, siteurl);
        }

        public override bool DeleteDocument(Talnelio.Common.SPS2003Handler.Item item)
        {

            // Folder status is taken once because folders are resolved by URL, not by file or
            // query, in the id-less path below.
            bool isFolder = item is Folder;

            // The full URL is built only for non-folder list items and is used only in log
            // messages.
            string legalUrl = item.Url;
            if (item is ListItem && !(item is Folder))
            {
                legalUrl = SPSRemoteUtils.BuildFullUrl((ListItem)item);
            }

            SPSContentsManagerBase.LogWriteLine("Deleting Document '{0}' (legal url is : '{1}')", item.Url, legalUrl);

            //If Id is empty we should use a different method supporting delete without Id
            if (string.IsNullOrEmpty(item.Id) || item.Id == "0")
            {
                // The CSOM path handles only list items; any other item without an id falls
                // through to the by-id path, which rejects it for having no parent list.
                if (item is ListItem)
                {
                    try
                    {
                        // One context serves the whole deletion; DeleteObject calls are queued and
                        // sent by the ExecuteQuery after the branches.
                        ClientContext ctx = Admin.GetAuthenticatedClientContext(item.List.ParentSite.Url);
                        Web web = ctx.Web;
                        if (!isFolder)
                        {
                            if (item.List.BaseType == SPBaseType.DocumentLibrary)
                            {
                                // The file must be loaded in its own round trip before
                                // DeleteObject is queued; the deletion itself is sent by the
                                // shared ExecuteQuery below.
                                Microsoft.SharePoint.Client.File file = ClientContextHandler.GetSPItemFile(item, web);
                                ctx.Load(file);
                                ctx.ExecuteQuery();
                                file.DeleteObject();
                            }
                            else
                            {
                                try
                                {
                                    // Non-library lists are found by title and searched by
                                    // UniqueId with RecursiveAll scope, so items inside subfolders
                                    // match too.
                                    var link = web.Lists.GetByTitle(item.List.Name);

                                    CamlQuery query = new CamlQuery();
                                    query.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name='UniqueId'/><Value Type='Lookup'>" + item.UniqueID + "</Value></Eq></Where></Query></View>";
                                    Microsoft.SharePoint.Client.ListItemCollection collection = link.GetItems(query);

                                    ctx.Load(collection);
                                    ctx.ExecuteQuery();

                                    // No match is an error, not a silent success. It is wrapped
                                    // here and then wrapped again by the outer catch.
                                    if (collection.Count == 0)
                                    {
                                        throw new TalnelioException("Deleting Document failed. Query by Unique id not found");
                                    }
                                    else
                                    {
                                        //Delete all items
                                        foreach (var ctxItem in collection.ToList())
                                        {
                                            // The loop runs over a ToList snapshot because
                                            // deleting changes the collection. Each deletion is
                                            // sent immediately by the ExecuteQuery that follows.
                                            ctxItem.DeleteObject();
                                            ctx.Load(link);
                                            ctx.ExecuteQuery();
                                        }
                                    }
                                }

                                catch (Exception taxEx)
                                {
                                    // Logs the UniqueID as well, since this branch is the one that
                                    // looks the item up by it.
                                    Log.WriteLine("SPRemoteHandler", "Deleting Document '{0}' (legal url is : '{1}' and UniqueID : '{2}') has failed",
                                      item.Url, legalUrl, item.UniqueID, taxEx);

                                    throw new TalnelioException("DeleteDocument failed!", taxEx);
                                }

                            }

                        }
                        else
                        {
                            string siteRelativePath = item.Url.TrimEnd('/');

                            var link = web.Lists.GetByTitle(item.List.Name);
                            ctx.Load(link);

                            ctx.ExecuteQuery();
                            string listWebUrl = web.Lists.GetByTitle(item.List.Name).ParentWebUrl;

                            string siteRelativeUrl = siteRelativePath.Substring(siteRelativePath.IndexOf(listWebUrl));

                            Microsoft.SharePoint.Client.Folder folder = web.GetFolderByServerRelativeUrl(siteRelativeUrl);
                            ctx.Load(folder);
                            ctx.ExecuteQuery();

                            // Queued only; the shared ExecuteQuery after the branches performs the
                            // deletion.
                            folder.DeleteObject();
                        }
                        //execute the actual deletion here
                        ctx.ExecuteQuery();

                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine("SPRemoteHandler", "Deleting Document '{0}' (legal url is : '{1}') has failed",
                            item.Url, legalUrl, ex);

                        throw new TalnelioException("DeleteDocument failed!", ex);
                    }
                    // Returned only after the CSOM path succeeds; items that have an id skip to
                    // the by-id deletion below.
                    return true;
                }
            }

            try
            {
                SPList parentList;
                // Only list items carry a parent list to delete from; anything else ends as a
                // wrapped "DeleteDocument failed!".
                if (item is ListItem)
                {
                    parentList = item.List;
                }
                else
                {
                    throw new SPS2003HandlerException("Can't get the parent List!");
                }
                return DeleteListItemById(parentList, item);
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "Deleting Document '{0}' (legal url is : '{1}') has failed",
                        item.Url, legalUrl, ex);

                throw new TalnelioException("DeleteDocument failed!", ex);
            }
        }

        public override bool DeleteSite(string url)
        {
            try
            {
                // Server-relative URLs of the web and its site collection are loaded in one
                // retried round trip.
                ClientContext ctx = Admin.GetAuthenticatedClientContext(url);
                Web rootWeb = ctx.Web;
                ctx.Load(rootWeb, website => website.ServerRelativeUrl, website => website.Url);

                Microsoft.SharePoint.Client.Site rootSite = ctx.Site;
                ctx.Load(rootSite, spSite => spSite.ServerRelativeUrl);

                //Read Query!
                ctx.ExecuteQueryWithIncrementalRetry();

                // Equal URLs (compared case-insensitively) mean the URL is the site collection
                // root, which is refused. Example: site "/sites/a" with web "/sites/a" is refused,
                // while web "/sites/a/sub" is deleted with all its subsites.
                if (string.Compare(rootSite.ServerRelativeUrl, rootWeb.ServerRelativeUrl, true, CultureInfo.InvariantCulture) == 0)
                {
                    throw new SPS2003HandlerException("Deleting the root web/site is not allowed in Office 365");
                }

                DERemoteUtilityInternal.DeleteSiteWithSubSites(ctx, rootWeb);
                // Clears the cached property bag only after the deletion succeeded.
                DERemoteUtilityInternal.ClearSitePropertyBagCache(url);
            }
            catch (Exception ex)
            {
                // The root refusal is recognised by its type and exact message, only to log it as
                // a site collection failure.
                if (ex is SPS2003HandlerException && string.Compare(ex.Message, "Deleting the root web/site is not allowed in Office 365") == 0)
                {
                    Log.WriteLine("SPRemoteHandler", "Failed to delete Site Collection '{0}'", url, ex);
                }
                else
                {
                    Log.WriteLine("SPRemoteHandler", "Failed to delete Site '{0}'", url, ex);
                }

                // Every failure is turned into a WCF FaultException<ExceptionDetail> carrying the
                // original message, so it crosses the service boundary with its detail.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

            return true;
        }
        #endregion

        public override Site CreateRootSite(Site site, SPWebTemplate webTemplate, Site portalSite, ErrorInfo priorError)
        {
            throw new NotImplementedException("CreateRootSite not implemented");

        }

        /// <summary>
        /// Updates ACL of a list
        /// </summary>
        /// <param name="listOrSite">List to update</param>
        public override void UpdateACL(ISPSecurityElement listOrSite)
        {

            // Set before the try so the outer catch can always name the element, as null and empty
            // when dispatch itself failed.
            string listOrSiteTypeStr = null;
            string name = String.Empty;

            try
            {
                string spSiteUrl;
                Site parentSite;

                // Dispatches on the element's type: list, web or list item. Each branch sets the
                // site URL that the CSOM context is opened against and the name used in messages.
                if (listOrSite is SPList)
                {
                    SPList list = (SPList)listOrSite;

                    parentSite = list.ParentSite;
                    name = list.Url;

                    listOrSiteTypeStr = "List";
                    // A list whose parent is an Area is rejected before the AreaListing check, so
                    // such lists report that message first.
                    if (list.ParentSite is Area)
                    {
                        throw new SPRemoteHandlerException("Permissions of an Area List cannot be changed");
                    }
                    if (list is AreaListing)
                    {
                        throw new SPRemoteHandlerException("Cannot change permissions of Area Listings virtual placeholder");
                    }

                    spSiteUrl = list.ParentSite.Url;
                }
                else if (listOrSite is Site)
                {
                    parentSite = ((Site)listOrSite);

                    spSiteUrl = parentSite.Url;

                    listOrSiteTypeStr = "Web";
                    if (parentSite is Area)
                    {
                        throw new NotSupportedException("Updating ACL of and Area is not supported through this method");
                    }

                    name = parentSite.Url;
                }
                else if (listOrSite is ListItem)
                {
                    parentSite = ((ListItem)listOrSite).List.ParentSite;
                    ListItem item = (ListItem)listOrSite;
                    spSiteUrl = parentSite.Url;

                    listOrSiteTypeStr = "Item";
                    name = item.Url;
                }
                else
                {
                    throw new SPRemoteHandlerException("Parameter type must be List or Site");
                }

                LogER("Updating ACL for {0} '{1}'", listOrSiteTypeStr, name);
                // Permissions XML goes into an in-memory builder with invariant culture; nothing
                // reaches the server until the whole list has been validated.
                StringBuilder strXml = new StringBuilder();
                XmlTextWriter wr = new XmlTextWriter(new StringWriter(strXml, CultureInfo.InvariantCulture));

                try
                {
                    wr.WriteStartElement("Permissions");

                    // Any entry whose entity or role has the wrong type aborts the whole update,
                    // because validation runs while the XML is built and before any remote call.
                    foreach (AccessControlListEntry acle in (AccessControlList)(listOrSite.Permissions))
                    {
                        if (!(acle.Entity is ISPSecurityEntity) || !(acle.Role is SPRoleDefinition))
                        {
                            throw new SPRemoteHandlerException("Got bad permission object types. Expected ISPSecurityEntity or SPRoleDefinition");
                        }

                        ISPSecurityEntity entity = acle.Entity as ISPSecurityEntity;
                        SPRoleDefinition role = acle.Role as SPRoleDefinition;

                        if (entity.SpsId == null)
                        {
                            LogERError("User/Group '{0}' does not exist in the site '{1}'", entity.Name, parentSite.Url);
                            SPSContentsManagerBase.LogWriteLine("Invalid SpsID for entity type '{0}'", entity.GetType().ToString());

                            throw new SPRemoteHandlerException("Invalid User/Group ID");
                        }

                        // Role ids 0 and -1 both mean the definition was never resolved on the
                        // target site.
                        if (role.SpsId == 0 || role.SpsId == -1)
                        {
                            LogERError("Role definition {0} does not exist in the site {1} (No SPSID).", role, parentSite.Url);
                            throw new SPRemoteHandlerException("Invalid Role Definition ID");
                        }

                        // Each entry becomes one element; for example entity SpsId "12" with role
                        // SpsId 3 gives <Permission memberid="12" roledefinitionid="3"/>.
                        wr.WriteStartElement("Permission");
                        wr.WriteAttributeString("memberid", entity.SpsId);

                        wr.WriteAttributeString("roledefinitionid", role.SpsId.ToString());

                        wr.WriteEndElement();
                    }

                    wr.WriteEndElement();

                    // Closed before strXml is read so that all written output is in the builder.
                    wr.Close();
                    if (listOrSite is SPList)
                    {
                      
                            // The inheritance key for a list is "siteUrl|listGuid|". Removing it
                            // both yields the flag passed to UpdatePermissions and consumes the
                            // key, so a later update of the same list no longer sees it.
                            using (var remoteCtx = Admin.GetAuthenticatedClientContext(spSiteUrl))
                            {
                                var list = remoteCtx.Web.Lists.GetById((listOrSite as SPList).Guid);
                                //group permissions for the list
                                UpdatePermissions(remoteCtx, list, PermissionsModel.FromXml(strXml.ToString()), _inheritanceBroken.Remove(spSiteUrl + "|" + ((SPList)listOrSite).Guid + "|"));
                               
                            }

                    }
                    else if (listOrSite is Site)
                    {
                        using (var remoteCtx = Admin.GetAuthenticatedClientContext(spSiteUrl))
                        {
                                // A web's key has empty list and item parts: "siteUrl||".
                                UpdatePermissions(remoteCtx, remoteCtx.Web, PermissionsModel.FromXml(strXml.ToString()), _inheritanceBroken.Remove(spSiteUrl + "||"));
                            
                        }

                    }
                    else
                    {
                        //list item.
                        //get the list item object reference.
                        var item = (ListItem)listOrSite;
                        int listitemid = 0;
                        // When the migration API option is on, the item id is looked up from the
                        // file URL and written back into item.Id. Otherwise item.Id must parse as
                        // an integer, and a non-numeric id throws into the catch below.
                        if (Options.OptionMigrationApi_IsUsing)
                        {
                            listitemid = GetFileItemId(item.List.ParentSite.Url, item.Url);
                            item.Id = listitemid.ToString();
                        }
                        else
                        {
                            listitemid = int.Parse(item.Id);
                        }

                        

                        var remoteCtx = Admin.GetAuthenticatedClientContext(spSiteUrl);

                        var remoteItem = remoteCtx.Web.Lists.GetById(item.List.Guid).GetItemById(listitemid);
                        UpdatePermissions(remoteCtx, remoteItem, PermissionsModel.FromXml(strXml.ToString()), _inheritanceBroken.Remove(spSiteUrl + "|" + item.List.Guid + "|" + listitemid));
                        


                    }
                }
                catch (Exception ex)
                {
                    // Logs and rethrows with the original stack; the outer catch then wraps it
                    // with the element's type and name.
                    SPSContentsManagerBase.LogWriteLine("Failed to update ACL.", ex);

                    throw;
                }
                finally
                {
                    wr.Close();
                }
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to Update ACL", ex);
                // Wraps every failure with the element type and name and records it in the
                // execution report.
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex,
                    "Failed to update ACL of {0} '{1}'",
                    listOrSiteTypeStr, name);
            }
        }

        public override SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup)
        {
            // Empty rather than null so the catch has a name to print even before validation
            // finishes.
            string groupName = "";

            try
            {
                if (site == null || csGroup == null)
                {
                    throw new SPRemoteHandlerException("Invalid site or group was specified");
                }

                // A non-null SpsId that is not a GUID is taken as a real SharePoint id, meaning
                // the group already exists and is returned unchanged. Example: "15" returns at
                // once, while a GUID or null goes on to create the group.
                if (csGroup.SpsId != null && !Utils.IsGuid(csGroup.SpsId))
                {
                    SPSContentsManagerBase.LogWriteLine("Cross-site Group already existed. Not Creating again. Name: '{0}'", csGroup.Name);
                    return csGroup;
                }

                if (csGroup.Owner == null)
                {
                    throw new SPRemoteHandlerException("Invalid Owner of SPGroup");
                }

                groupName = csGroup.Name;

                LogER("Creating group '{0}' in site '{1}'", csGroup.Name, site.Url);
                // The group is created, filled with users and then read back by name, because only
                // the read-back object carries the server's id and final name.
                AddGroup(site, csGroup);

                Log.WriteLine(LogLevel.ERROR, "SPRemoteHandler", "Adding users to Group '{0}'", csGroup.Name);
                UpdateCrossSiteGroup(site, csGroup, false);

                SPGroup newSPGroup = GetCrossSiteGroup(site, groupName);

                csGroup.SpsId = newSPGroup.SpsId;

                try
                {
                    // Owner data is pushed through a separate update. Owner type is "group" when
                    // the owner is an SPGroup and "user" otherwise. Both ids must parse as
                    // integers.
                    var target = new Common.SPS2007Handler.UpdateGroupDataRequest
                        (Int32.Parse(newSPGroup.SpsId), newSPGroup.Name, newSPGroup.Description);
                    target.SiteUrl = site.Url;
                    target.OwnerType = newSPGroup.Owner is SPGroup ? "group" : "user";
                    target.NewOwnerLoginName = newSPGroup.Owner.Name;
                    target.NewOwnerId = Int32.Parse(newSPGroup.Owner.SpsId);
                    this.UpdateGroupData(target);
                }
                catch (Exception exc)
                {
                    // A failure here is only logged, so the group still counts as created and is
                    // returned.
                    SPSContentsManagerBase.LogWriteLine("Failed to update group using CSOM", exc);
                }

                // in case name was changed due to illegal chars, the new name has been returned from the created group object.
                if (newSPGroup.Name != csGroup.Name)
                {
                    csGroup.Name = newSPGroup.Name;
                }

                return csGroup;
            }
            catch (Exception ex)
            {
                // Wraps every failure with the group name and site URL, printing "<null>" for a
                // missing site.
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex,
                   "Failed to create new group '{0}' in site '{1}'. {2}",
                    groupName ?? "<NULL>",
                    (site == null ? "<null>" : site.Url),
                    ex.Message,
                    ex);
            }
        }

        public override void RemoveCrossSiteGroup(Site site, string groupName, string groupUid)
        {
            try
            {
                // Checks that a site and a group name were given, then refuses portal Areas before
                // anything is sent to the server.
                if (site == null || String.IsNullOrEmpty(groupName))
                {
                    throw new SPS2003HandlerException("Invalid site or group was specified");
                }

                if (site is Area)
                {
                    throw new SPS2003HandlerUserException("Removing Cross Site Group in a Portal Area is not applicable.");
                }

                LogER("Removing group '{0}' from Site '{1}'", groupName, site.Url);

                try
                {
                    // The group is removed by name on the site URL; groupUid is not used in this
                    // call.
                    SharePointApiHandler.RemoveGroup(site.Url, groupName);
                }
                catch (Exception ex)
                {
                    // Logs the site and group and rethrows, so the outer catch wraps the failure
                    // once more with the same names.
                    SPSContentsManagerBase.LogWriteLine(LogLevel.ERROR,
                        "Failed to remove group for site: '{0}' group name: '{1}'", site.Url, groupName, ex);
                    throw;
                }

                SPSContentsManagerBase.LogWriteLine(LogLevel.ERROR,
                    "Group '{0}' was successfully removed from Site '{1}'", groupName, site.Url);
            }
            catch (Exception exc)
            {
                throw TalnelioException.CreateAndLog("SPRemoteHandler", exc,
                    "FAILED to remove Cross Site Group '{0}' from Site '{1}'",
                    groupName, site == null ? "<null>" : site.Url);
            }
        }

        #endregion
    }
}
