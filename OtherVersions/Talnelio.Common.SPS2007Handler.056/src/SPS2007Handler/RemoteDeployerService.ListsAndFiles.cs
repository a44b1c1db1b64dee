/*
 * Exposes WCF operations, each marked to allow caller impersonation, that create, read, check out,
 * check in and delete SharePoint lists, list items, files, attachments and versions for a remote
 * client. Operations that open an SPWeb release it and its site through
 * SharePointHelper.DisposeWebAndSite in a finally block, on success, on a false result and on
 * failure alike. The public operations log errors and rethrow them as
 * FaultException<ExceptionDetail>, so the client receives the exception details. The two
 * list-creation operations run a static worker on a separate thread through ThreadHelper, block
 * until it finishes, and return the new list's schema XML. The read operations build their XML
 * with an XmlTextWriter over a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

using System.ServiceModel;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// Resolves a file URL to its list item ID as a string. It first asks the web for the
        /// SPFile and uses the file's Item; if that is null, it tries the URL directly as a list
        /// item. It returns false with an empty ID when the web, the file or the item is null.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetItemId(string siteUrl, string itemUrl, out string strItemId)
        {
            bool retVal;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // Set before the null checks so every false return still hands back an empty
                // string rather than an unassigned value.
                strItemId = string.Empty;
                if (web != null)
                {
                    SPFile file = web.GetFile(itemUrl);
                    if (file != null)
                    {
                        if (file.Item != null)
                        {
                            strItemId = file.Item.ID.ToString();
                            retVal = true;
                        }
                        else
                        {
                            // Fallback for a file that has no Item: the same URL is looked up as a
                            // list item in the web.
                            SPListItem listItem = web.GetListItem(itemUrl);
                            if (listItem != null)
                            {
                                strItemId = listItem.ID.ToString();
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetItemId({0})", itemUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            return retVal;
        }
        /// <summary>
        /// Keeps the call synchronous for the client. It starts AddListWorker on its own thread,
        /// waits for it, re-raises anything the worker threw, and only then reads Output, the
        /// worker's return value.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddList(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            try
            {
                // The object array is positional and must follow AddListWorker's parameter order
                // exactly: license details, site URL, list URL, description, template ID,
                // quick-launch flag.
                var tHelper = new Talnelio.Common.Threading.ThreadHelper(new AddListDelegate(AddListWorker), new object[] { actionDetails, siteUrl, listUrl, listDescription, listTemplateId, enableQuickLaunch });
                tHelper.Start();
                tHelper.WaitForThread();
                tHelper.ThrowException();
                return tHelper.Output as string;

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in AddList({0}, {1})", listUrl, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Creates the list with the given URL name, a token-replaced description and the template
        /// ID cast to SPListTemplateType. It can pause after creation, then reads the list back by
        /// its ID to set quick-launch visibility and returns its schema XML. BeginLicenseAction
        /// runs before the web is opened, and EndLicenseAction runs only after the list is created,
        /// so an exception in between skips EndLicenseAction.
        /// </summary>
        private static string AddListWorker(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            try
            {
                LogHelper.LogInfo("Entered in AddList with listname '{0}' and siteUrl '{1}'", listUrl, siteUrl);
                string listGuid = null;
                SPWeb web = null;
                Guid retVal;
                try
                {
                    BeginLicenseAction(actionDetails);
                    web = SharePointHelper.OpenWeb(siteUrl);
                    // Tokens in the description are resolved against the target web before the
                    // list is created, so the stored description already holds the final values.
                    listDescription = SharePointHelper.ReplaceWebTokens(listDescription, web);
                    retVal = web.Lists.Add(listUrl, listDescription, (SPListTemplateType)listTemplateId);
                    // The "B" format wraps the GUID in braces with hyphens, and ToUpper makes the
                    // hex digits upper case. This string is what GetListByName receives to find
                    // the new list.
                    listGuid = retVal.ToString("B").ToUpper();
                    LogHelper.LogInfo("entered in GetWeb");
                    try
                    {
                        // The optional pause after creation comes from the DelayAfterOnAddList app
                        // setting, in milliseconds. A missing or empty setting skips the pause, a
                        // non-numeric value becomes -1, and zero or negative values also skip it;
                        // for example "2000" sleeps two seconds. Any error here is only logged, so
                        // list creation still goes ahead.
                        string delayAfterSiteCreated = ConfigurationSettings.AppSettings["DelayAfterOnAddList"];
                        if (!string.IsNullOrEmpty(delayAfterSiteCreated))
                        {
                            int milliseconds;
                            if (!int.TryParse(delayAfterSiteCreated, out milliseconds))
                            {
                                milliseconds = -1;
                            }
                            {
                                if (milliseconds > 0)
                                {
                                    Thread.Sleep(milliseconds);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Exception in AddList: While trying to set delay thread {0}", ex);
                    }

                    SPList list = GetListByName(web, listGuid, true, false);
                    // Failures while setting quick-launch visibility are logged and swallowed. The
                    // list already exists, so its schema is still returned.
                    try
                    {
                        list.OnQuickLaunch = enableQuickLaunch;
                        list.Update();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Exception in AddList: {0}", ex);
                    }

                    // Reached only when creation and the read-back succeeded; the quick-launch
                    // update may have failed silently above.
                    EndLicenseAction(actionDetails);
                    return list.SchemaXml;
                }
                finally
                {
                    // Disposes the web whether the worker returns or throws, including when
                    // BeginLicenseAction fails before any web was opened.
                    SharePointHelper.DisposeWebAndSite(web);
                }
            }
            catch (Exception ex)
            {
                // Any error in the worker, from the license call, the list creation or the
                // read-back, is logged and wrapped as a fault here, before ThreadHelper sees it.
                LogHelper.LogInfo("Error in AddList({0}, {1})", listUrl, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }


        /// <summary>
        /// Returns the list's content types as a map from content type ID string to display name. A
        /// null web raises InvalidOperationException, which the catch turns into a fault like any
        /// other error.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Dictionary<string, string> GetListContentTypesReferences(string siteUrl, string listName)
        {
            LogHelper.LogInfo("Entered in GetListContentTypesReferences with listName '{0}'", listName);
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format("Site '{0}' not found", siteUrl));
                }

                var contentTypes = ResolveList(web, listName, true, false).ContentTypes;
                // Capacity is preset to the collection count, so filling the map causes no
                // resizing.
                var strings = new Dictionary<string, string>(contentTypes.Count);

                foreach (SPContentType ct in contentTypes)
                {
                    strings.Add(ct.Id.ToString(), ct.Name);
                }

                LogHelper.LogInfo("Exited from GetListContentTypesReferences with listName '{0}'", listName);
                return strings;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetListContentTypesReferences({0}, {1})", siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Same threaded pattern as AddList: it starts the worker, waits for it, re-raises its
        /// exception, then returns Output as the schema XML string.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddListFromFeature(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            try
            {
                var tHelper = new Talnelio.Common.Threading.ThreadHelper(new AddListFromFeatureDelegate(AddListFromFeatureWorker), new object[] { actionDetails, siteUrl, strListName, featureId, templateId, enableQuickLaunch });
                tHelper.Start();
                tHelper.WaitForThread();
                tHelper.ThrowException();
                return tHelper.Output as string;

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in AddListFromFeature({0}, {1})", siteUrl, strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Creates a list from a feature-supplied template. Lists.Add receives the name as the
        /// title, an empty description, no URL, the feature ID as a string, the template ID and no
        /// document template. Unlike AddListWorker, this worker has no catch, so a failed
        /// quick-launch update aborts the call, and errors leave the worker unwrapped for
        /// AddListFromFeature's catch to log and fault.
        /// </summary>
        private static string AddListFromFeatureWorker(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            SPWeb web = null;
            try
            {
                BeginLicenseAction(actionDetails);
                Guid retVal;
                string listGuid = null;
                web = SharePointHelper.OpenWeb(siteUrl);
                retVal = web.Lists.Add(strListName, string.Empty, (string)null, featureId.ToString(), templateId, (string)null);
                listGuid = retVal.ToString("B").ToUpper();
                var sList = GetListByName(web, listGuid, true, false);
                sList.OnQuickLaunch = enableQuickLaunch;
                sList.Update();
                EndLicenseAction(actionDetails);

                return sList.SchemaXml;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Attaches the bytes as a file to the list item whose numeric ID arrives as a string, and
        /// returns the value from AddNow. Convert.ToInt32 throws on a non-numeric ID and maps null
        /// to 0; an ID with no matching item fails in GetItemById. Both surface as faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddAttachment(string siteUrl, string listName, string listItemId, string fileName, byte[] attachment)
        {
            SPWeb web = null;

            try
            {

                web = SharePointHelper.OpenWeb(siteUrl);
                SPList list = ResolveList(web, listName, true, false);
                SPListItem item = list.GetItemById(Convert.ToInt32(listItemId));
                return item.Attachments.AddNow(fileName, attachment);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in AddAttachment({0}, {1})", siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Checks out the file only when it is not already checked out, returning true. It returns
        /// false, without changing anything, if the file is already checked out in any way. A null
        /// file is reported as FileNotFoundException, which becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckOutFile(string siteUrl, string pageUrl, string checkoutToLocal, string lastmodified)
        {
            SPFile file;
            var checkout = false;
            bool temp = false;

            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                file = web.GetFile(pageUrl);

                if (file == null)
                {
                    throw new System.IO.FileNotFoundException(string.Format("Page {0} not found", pageUrl));
                }

                // checkoutToLocal is parsed as a boolean only when it is present. Null, empty and
                // unparsable values leave both flags false.
                if (!String.IsNullOrEmpty(checkoutToLocal))
                {
                    temp = Boolean.TryParse(checkoutToLocal, out checkout);
                }

                if (file.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                {
                    // The local flag needs both a successful parse and a true value. For example
                    // "True" checks out locally, while "yes" fails the parse and gives a normal
                    // checkout. lastmodified is passed through unchanged.
                    file.CheckOut(temp && checkout, lastmodified);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in CheckOutFile({0})", pageUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Checks a file back in and reports whether it is no longer checked out. The page URL must
        /// pass the domain compatibility check against the current context URI; otherwise it
        /// returns false. The web is opened from the page URL itself, and siteUrl is used only in
        /// logging.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckInFile(string siteUrl, string pageUrl, string comment, string checkinType)
        {
            try
            {
                SPCheckinType type;
                try
                {
                    // Enum.Parse takes an SPCheckinType member name, case-sensitive, or a numeric
                    // string. Anything else, including null, is logged and falls back to
                    // MinorCheckIn.
                    type = (SPCheckinType)Enum.Parse(typeof(SPCheckinType), checkinType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Parse error: cannot parse '{0}' to SPCheckinType: {1}", checkinType, ex);
                    type = SPCheckinType.MinorCheckIn;
                }

                if (SPSite.ValidateDomainCompatibility(SPAlternateUrl.ContextUri.AbsoluteUri, pageUrl))
                {
                    var web = SharePointHelper.OpenWeb(new Uri(pageUrl).ToString());
                    try
                    {
                        SPListItem item = web.GetListItem(pageUrl);
                        SPFile file;
                        if (item != null)
                        {
                            // An item with unfilled required fields is refused with a COM
                            // exception built from SoapErrors, and the outer catch turns it into a
                            // fault.
                            if (item.MissingRequiredFields)
                            {
                                throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.CheckInWithMissingFields, Talnelio.Common.Collection.EmptyArray<object>.Instance);
                            }
                            file = item.File;
                        }
                        else
                        {
                            file = web.GetFile(pageUrl);
                        }
                        if (file == null)
                        {
                            return false;
                        }
                        // Only long-term and long-term offline checkouts are checked in. After
                        // CheckIn, the status is read again: true means the file is now neither
                        // LongTerm nor LongTermOffline. Still LongTerm or still offline gives
                        // false.
                        if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                        {
                            file.CheckIn(comment, type);
                            if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                            {
                                return false;
                            }
                            else if (file.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                            {
                                return true;
                            }
                            return false;
                        }
                        else if (file.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                        {
                            // Reached when the file is not checked out, or is checked out in any
                            // state other than the long-term ones; nothing is checked in.
                            return false;
                        }
                        // Only LongTermOffline reaches this point. It uses the same check-in and
                        // the same status test on the result as the long-term branch above.
                        file.CheckIn(comment, type);
                        if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                        {
                            return false;
                        }
                        else if (file.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                        {
                            return true;
                        }
                        return false;
                    }
                    finally
                    {
                        // Disposes the web opened from the page URL on every return path inside
                        // the domain check.
                        SharePointHelper.DisposeWebAndSite(web);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in CheckInFile({0})", pageUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Selects the web by ID when strWebId is given, otherwise by URL. A malformed ID makes new
        /// Guid throw FormatException, which becomes a fault. The query work itself is handed to
        /// QueryListItemsXml along with the opened web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListItems(string siteUrl, string strListName, string strViewName, string strQuery, string strViewFields, string strRowLimit, string strQueryOptions, string strWebId)
        {
            SPWeb web = null;

            try
            {
                if (String.IsNullOrEmpty(strWebId))
                {
                    web = SharePointHelper.OpenWeb(siteUrl);
                }
                else
                {
                    web = SharePointHelper.OpenWebById(siteUrl, new Guid(strWebId));
                }

                return QueryListItemsXml(siteUrl, null, strListName, strViewName, strQuery, strViewFields, strRowLimit, null, strQueryOptions, null, web);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetListItems({0})", strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Writes a Versions element with one Version child for each version of the item whose
        /// strFieldName value is not null. The field value goes in an attribute named after the
        /// field, and the version's creation time goes in Created in ISO 8601 form. Versions
        /// without a value are skipped, so an item with none gives an empty Versions element.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetVersionCollection(string siteUrl, string strListId, string strListItemId, string strFieldName)
        {
            SPListItem listItem = null;
            StringBuilder stringBuilder = new StringBuilder();
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // strListId is resolved the same way as list names elsewhere, and the item ID
                // string is converted with Convert.ToInt32, which throws on non-numeric input.
                listItem = ResolveList(web, strListId, true, false).GetItemById(Convert.ToInt32(strListItemId));

                using (StringWriter sw = new StringWriter(stringBuilder))
                {
                    using (XmlTextWriter w = new XmlTextWriter(sw))
                    {
                        w.WriteStartElement("Versions");
                        foreach (SPListItemVersion version in listItem.Versions)
                        {
                            if (version[strFieldName] != null)
                            {
                                w.WriteStartElement("Version");
                                {
                                    w.WriteAttributeString(strFieldName, version[strFieldName].ToString());
                                    w.WriteAttributeString("Created", SPUtility.CreateISO8601DateTimeFromSystemDateTime(version.Created));
                                }
                                w.WriteEndElement();
                            }
                        }
                        w.WriteEndElement();
                        // Close flushes the writer into the StringBuilder, so the string returned
                        // below holds the complete XML.
                        w.Close();
                    }
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetVersionCollection({0}, {1})", siteUrl, strListId, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// For LIST attachment transfer
        /// </summary>
        /// <returns>XML listing the attachment URLs of the list item</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAttachmentCollection(string siteUrl, string listName, string listItemId)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                StringBuilder stringBuilder = new StringBuilder();
                using (StringWriter sw = new StringWriter(stringBuilder))
                {
                    using (XmlTextWriter w = new XmlTextWriter(sw))
                    {
                        // The item is looked up inside the writer's scope. A bad list name or item
                        // ID therefore throws before any XML is written.
                        SPListItem item = ResolveList(web, listName, true, false).GetItemById(Convert.ToInt32(listItemId));
                        int total = item.Attachments.Count;
                        w.WriteStartElement("AttachmentCollection");

                        SPAttachmentCollection attachments = item.Attachments;
                        for (int i = 0; i < total; i++)
                        {
                            // UrlPrefix is the item's attachment folder URL and the indexer yields
                            // a file name, so each element holds a full attachment URL. An item
                            // without attachments gives an empty AttachmentCollection element.
                            w.WriteElementString("AttachmentItem", attachments.UrlPrefix + attachments[i]);
                        }
                        w.WriteEndElement();
                        w.Close();
                    }
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetAttachmentCollectionToString({0}, {1})", siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Sends the list to the recycle bin when the web application has the recycle bin enabled,
        /// where it can be restored; otherwise the list is deleted permanently.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteList(string siteUrl, string strListName)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                SPList list = ResolveList(web, strListName, false, false);

                if (web.Site.WebApplication.RecycleBinEnabled)
                {
                    list.Recycle();
                }
                else
                {
                    list.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in XML2.DeleteList({0}, {1}): ", siteUrl, strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Wraps each list's PropertiesXml in one Lists element. WriteRaw inserts each fragment
        /// as-is, without escaping, so the result is well-formed only as far as every fragment is.
        /// A web without lists gives an empty Lists element.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListCollection(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                StringBuilder stringBuilder = new StringBuilder();
                using (StringWriter sw = new StringWriter(stringBuilder))
                {
                    using (XmlTextWriter w = new XmlTextWriter(sw))
                    {
                        w.WriteStartElement("Lists");
                        foreach (SPList list in web.Lists)
                        {
                            w.WriteRaw(list.PropertiesXml);
                        }
                        w.WriteEndElement();
                        w.Close();
                    }
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error in GetListCollection({0})", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        #endregion
    }
}
