/*
 * Exposes SharePoint list and file operations as WCF service calls. These cover resolving an item
 * ID from a URL, creating lists, reading content types, attachments, field versions and the list
 * collection, checking files out and in, and deleting lists. Most operations open an SPWeb from
 * the given URL through SharePointUtils, do their work, and release the web and site in a finally
 * block. Exceptions are logged and rethrown as FaultException<ExceptionDetail> so the client gets
 * the detail and message. The two list-creation calls run a static worker through ThreadHelper,
 * wait for it, and return the new list's schema XML.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Threading;
using Talnelio.Common.SPS2007LicenseService;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{

    #region class RemoteDeployerService
    public partial class RemoteDeployerService :
        IRemoteDeployer
        , IRedirectorServiceProxy
        , IDisposable
    {
        /// <summary>
        /// From feature redirector
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetItemId(String siteUrl, String itemUrl, out String strItemId)
        {
            // Declared outside the try so the finally block can reach whatever web was opened,
            // even when a later step throws.
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                // Assigned before any return so the out parameter is set on every normal exit; it
                // stays empty whenever the method returns false.
                strItemId = String.Empty;

                // An unresolved web gives false with an empty ID rather than an exception.
                if (null != spWeb)
                {
                    SPFile spFile = spWeb.GetFile(itemUrl);

                    if (null != spFile)
                    {
                        // check if it's a list item
                        Boolean bIsListItem = (null != spFile.Item);

                        // get list item ID
                        SPListItem spListItem;
                        int lID;
                        // The item linked to the file is tried first; for example, a file whose
                        // Item has ID 7 returns true with "7" and skips the GetListItem lookup.
                        if (bIsListItem)
                        {
                            lID = spFile.Item.ID;
                            strItemId = lID.ToString();

                            return true;
                        }

                        // check if it's a library document
                        spListItem = spWeb.GetListItem(itemUrl);

                        // Fallback: the same URL is resolved as a list item directly; if that also
                        // yields nothing the method returns false.
                        if (null != spListItem)
                        {
                            lID = spListItem.ID;
                            strItemId = lID.ToString();

                            return true;
                        }

                        // it's a not a list item nor a library document
                        return false;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(57576), itemUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success, on a false result and on a fault alike, so the web opened above
                // is released on every path.
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddList(LicenseActionDetails actionDetails, String siteUrl, String listUrl, String listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            try
            {
                // The object array is passed positionally, so its order must match
                // CreateListAndGetSchema's parameters: details, site URL, list URL, description,
                // template ID, quick-launch flag.
                var th = new ThreadHelper(
                              new AddListDelegate(CreateListAndGetSchema)
                            , new object[] { actionDetails, siteUrl, listUrl, listDescription, listTemplateId, enableQuickLaunch }
                      );
                // Output is only read after the worker has been waited on and ThrowException has
                // been called.
                th.Start();
                th.WaitForThread();
                th.ThrowException();

                // The cast with "as" yields null rather than throwing if the worker's output is
                // not a string.
                return th.Output as String;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(57544), listUrl, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Worker for AddList: creates the list, optionally pauses for a configured delay, re-reads
        /// the list by ID, sets quick launch, and returns its SchemaXml. ov runs first and ou runs
        /// only after every earlier step has succeeded.
        /// </summary>
        private static string CreateListAndGetSchema(LicenseActionDetails licenseActionDetails, String tsiteUrl, String tlistUrl, String tlistDescription, int tlistTemplateId, bool tenableQuickLaunch)
        {
            String res = null;
            Guid newID = Guid.Empty;

            SPWeb spWeb = null;

            try
            {
                LogHelper.LogInfo(StringTable.zm(57375), tlistUrl, tsiteUrl);

                // Called before the web is opened, so an exception here stops the list from being
                // created at all.
                ov(licenseActionDetails);

                spWeb = SharePointUtils.OpenWebByUrl(tsiteUrl);

                // Tokens in the description are resolved against the target web before the list is
                // created with it.
                tlistDescription = SharePointUtils.ReplaceWebTokens(tlistDescription, spWeb);

                // create the list
                newID = spWeb.Lists.Add(tlistUrl, tlistDescription, (SPListTemplateType)tlistTemplateId);
                // The new list's GUID is formatted with a fixed format string and upper-cased;
                // this string is the key passed to GetListLogged below.
                String listId = newID.ToString(StringTable.zm(19506)).ToUpper();

                LogHelper.LogInfo(StringTable.zm(57465));

                try
                {
                    // Optional app setting giving a pause in milliseconds before the list is read
                    // back. For example, "2000" sleeps two seconds, while "abc" fails to parse,
                    // becomes -1 and causes no sleep, as do "0" and negative values.
                    string spcreateDelayString = ConfigurationSettings.AppSettings[StringTable.zm(57409)];
                    if (!string.IsNullOrEmpty(spcreateDelayString))
                    {
                        int res2;
                        if (!int.TryParse(spcreateDelayString, out res2))
                        {
                            res2 = (-1);
                        }

                        if (res2 > 0) { Thread.Sleep(res2); }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the delay setting is only logged, so list creation
                    // continues without the pause.
                    LogHelper.LogInfo(StringTable.zm(59327), ex);
                }

                // The list is fetched again by its ID string rather than from the Add call, after
                // any configured delay.
                SPList resList = GetListLogged(spWeb, listId, true, false);

                try
                {
                    // A failure setting quick launch is logged but not fatal here, so the schema
                    // is still returned and ou still runs.
                    resList.OnQuickLaunch = tenableQuickLaunch;
                    resList.Update();
                }
                catch (Exception ex) { LogHelper.LogInfo(StringTable.zm(59266), ex); }

                // Reached only when creation and the read-back succeeded; any exception above
                // skips it.
                ou(licenseActionDetails);

                // return the list as full schema xml
                res = resList.SchemaXml;

                // The schema is read after Update, so it reflects the quick-launch setting when
                // that update succeeded.
                return res;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(57544), tlistUrl, tsiteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Dictionary<String, String> GetListContentTypesReferences(String siteUrl, String listName)
        {
            // Returns a map from each content type ID string to its display name for the resolved
            // list.
            LogHelper.LogInfo(StringTable.zm(59186), listName);
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                // A web that cannot be opened is turned into an InvalidOperationException, which
                // the catch below reports as a fault.
                if (null == spWeb)
                {
                    throw new InvalidOperationException(String.Format(StringTable.zm(59141), siteUrl));
                }

                SPContentTypeCollection spCTypes = ResolveList(spWeb, listName, true, false).ContentTypes;
                // Capacity is preset to the collection's count; Dictionary.Add throws on a
                // repeated key, which would surface as a fault.
                var res = new Dictionary<String, String>(spCTypes.Count);

                foreach (SPContentType spCType in spCTypes)
                {
                    res.Add(spCType.Id.ToString(), spCType.Name);
                }

                LogHelper.LogInfo(StringTable.zm(59261), listName);
                return res;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(59204), siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddListFromFeature(LicenseActionDetails actionDetails, String siteUrl, String strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            try
            {
                // Arguments are positional and must match CreateListFromFeature's order: details,
                // site URL, list name, feature ID, template ID, quick-launch flag.
                var th = new ThreadHelper(
                              new AddListFromFeatureDelegate(CreateListFromFeature)
                            , new object[] { actionDetails, siteUrl, strListName, featureId, templateId, enableQuickLaunch }
                      );
                th.Start();
                th.WaitForThread();
                th.ThrowException();

                // Null if the worker's output is not a string.
                return th.Output as String;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(59013), siteUrl, strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Worker for AddListFromFeature: creates a list from a feature's template and returns its
        /// SchemaXml. It has no catch of its own and no configured delay, and its quick-launch
        /// update is not guarded. A failure there therefore aborts the call and skips ou, unlike
        /// CreateListAndGetSchema.
        /// </summary>
        private static string CreateListFromFeature(LicenseActionDetails licenseActionDetails, String tsiteUrl, String tstrListName, Guid tfeatureId, int ttemplateId, bool tenableQuickLaunch)
        {
            String res = null;
            Guid newID;

            SPWeb spWeb = null;

            try
            {
                ov(licenseActionDetails);

                spWeb = SharePointUtils.OpenWebByUrl(tsiteUrl);

                // create the list
                newID = spWeb.Lists.Add(tstrListName, String.Empty, null, tfeatureId.ToString(), ttemplateId, null);
                // Same ID formatting as in CreateListAndGetSchema, so GetListLogged receives the
                // key in the same shape.
                String listId = newID.ToString(StringTable.zm(19506)).ToUpper();

                SPList spList = GetListLogged(spWeb, listId, true, false);

                spList.OnQuickLaunch = tenableQuickLaunch;
                spList.Update();

                ou(licenseActionDetails);

                // return the list as full schema xml
                res = spList.SchemaXml;

                return res;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String AddAttachment(String siteUrl, String listName, String listItemId, String fileName, byte[] attachment)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                // The item ID arrives as a string and goes through Convert.ToInt32: a non-numeric
                // value throws FormatException and null becomes 0; both failures become faults.
                // The method returns whatever AddNow returns.
                return ResolveList(spWeb, listName, true, false).GetItemById(Convert.ToInt32(listItemId)).Attachments.AddNow(fileName, attachment);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(59097), siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckOutFile(String siteUrl, String pageUrl, String checkoutToLocal, String lastmodified)
        {
            SPFile file = null;
            // checkoutLocal holds the parsed value; lockCheckoutLocal records whether parsing
            // succeeded, and both must be true for a local checkout.
            Boolean checkoutLocal = false, lockCheckoutLocal;
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                file = spWeb.GetFile(pageUrl);

                if (null == file)
                {
                    // A missing file is raised as FileNotFoundException and returned to the client
                    // as a fault.
                    throw new FileNotFoundException(String.Format(StringTable.zm(58900), pageUrl));
                }

                lockCheckoutLocal = false;

                if (!String.IsNullOrEmpty(checkoutToLocal))
                {
                    // Only strings Boolean.TryParse accepts count, such as "true" or "False";
                    // "yes" fails to parse and leads to a server checkout.
                    lockCheckoutLocal = Boolean.TryParse(checkoutToLocal, out checkoutLocal);
                }
                // Returns true only when this call performed the checkout; a file already checked
                // out returns false and is left unchanged.
                if (SPFile.SPCheckOutStatus.None == file.CheckOutStatus)
                {
                    file.CheckOut(lockCheckoutLocal && checkoutLocal, lastmodified);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58891), pageUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckInFile(String siteUrl, String pageUrl, String comment, String checkinType)
        {
            try
            {
                SPCheckinType parsedcheckinType;
                try
                {
                    // Enum.Parse here is case-sensitive and also accepts numeric strings. A null
                    // or unknown name is logged and falls back to MinorCheckIn instead of failing
                    // the call.
                    parsedcheckinType = (SPCheckinType)Enum.Parse(typeof(SPCheckinType), checkinType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(58987), checkinType, ex);
                    parsedcheckinType = SPCheckinType.MinorCheckIn;
                }

                // The page URL must be domain-compatible with the current request's URL; otherwise
                // false is returned without opening any web.
                if (SPSite.ValidateDomainCompatibility(SPAlternateUrl.ContextUri.AbsoluteUri, pageUrl))
                {
                    SPWeb spWeb = null;

                    try
                    {
                        // The web is opened from the page URL itself, not from siteUrl.
                        spWeb = SharePointUtils.OpenWebByUrl((new Uri(pageUrl)).ToString());
                        SPListItem listItem = spWeb.GetListItem(pageUrl);

                        SPFile file;

                        // With no list item the file is taken directly from the web. With an item,
                        // check-in is refused through a COM-style SOAP error when required fields
                        // are missing, and the catch turns that into a fault.
                        if (null == listItem)
                        {
                            file = spWeb.GetFile(pageUrl);
                        }
                        else
                        {
                            if (!listItem.MissingRequiredFields)
                            {
                                file = listItem.File;
                            }
                            else
                            {
                                throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.CheckInWithMissingFields, Talnelio.Common.Collection.EmptyArray<object>.Instance);
                            }
                        }

                        if (null == file) return false;

                        // Only long-term checkouts, online or offline, are checked in; any other
                        // status returns false. After CheckIn the status is read again, and the
                        // result is true only if it is neither LongTerm nor LongTermOffline.
                        if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                        {
                            file.CheckIn(comment, parsedcheckinType);

                            if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                            {
                                return false;
                            }
                            else
                            {
                                return file.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline;
                            }
                        }
                        else
                        {
                            if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTermOffline)
                            {
                                file.CheckIn(comment, parsedcheckinType);

                                if (file.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                                {
                                    return false;
                                }
                                else
                                {
                                    return file.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    finally
                    {
                        SharePointUtils.DisposeWebAndSite(spWeb);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58794), pageUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetListItems(String siteUrl, String strListName, String strViewName, String strQuery, String strViewFields, String strRowLimit, String strQueryOptions, String strWebId)
        {
            SPWeb spWeb = null;

            try
            {
                // A web ID, when given, selects the web by GUID within the site; a malformed GUID
                // string throws FormatException, which becomes a fault.
                if (String.IsNullOrEmpty(strWebId))
                {
                    spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                }
                else
                {
                    spWeb = SharePointUtils.OpenWebById(siteUrl, new Guid(strWebId));
                }

                // Parameters not exposed by this operation are passed as null, and the already
                // opened web is handed over so the query runs against it.
                return QueryListItemsXml(siteUrl, null, strListName, strViewName, strQuery, strViewFields, strRowLimit, null, strQueryOptions, null, spWeb);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58763), strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetVersionCollection(String siteUrl, String strListId, String strListItemId, String strFieldName)
        {
            SPListItem spListItem = null;
            StringBuilder strResult;
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                strResult = new StringBuilder();
                // The item ID string goes through Convert.ToInt32, so non-numeric input fails
                // before any XML is written.
                spListItem = ResolveList(spWeb, strListId, true, false).GetItemById(Convert.ToInt32(strListItemId));

                // The StringWriter writes into strResult, so the text remains in the builder after
                // the writers are closed and is returned from it.
                using (StringWriter strWriter = new StringWriter(strResult))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(strWriter))
                    {
                        xmlWriter.WriteStartElement(StringTable.zm(58838));

                        foreach (SPListItemVersion itmVer in spListItem.Versions)
                        {
                            // Versions where the field is null are skipped. Each remaining version
                            // becomes one child element carrying the field value under an
                            // attribute named after the field, plus its creation time in ISO 8601
                            // form.
                            if (null != itmVer[strFieldName])
                            {
                                xmlWriter.WriteStartElement(StringTable.zm(58845));
                                xmlWriter.WriteAttributeString(strFieldName, itmVer[strFieldName].ToString());
                                xmlWriter.WriteAttributeString(StringTable.zm(21062), SPUtility.CreateISO8601DateTimeFromSystemDateTime(itmVer.Created));
                                xmlWriter.WriteEndElement();
                            }
                        }

                        xmlWriter.WriteEndElement();

                        // Closing the writer flushes pending output into the builder before it is
                        // read.
                        xmlWriter.Close();
                    }
                }

                return strResult.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58821), siteUrl, strListId, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetAttachmentCollection(String siteUrl, String listName, String listItemId)
        {
            SPWeb spWeb = null;
            var res = new StringBuilder();

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                using (StringWriter strWriter = new StringWriter(res))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(strWriter))
                    {
                        SPListItem spListItem = ResolveList(spWeb, listName, true, false).GetItemById(Convert.ToInt32(listItemId));

                        // The count is read once before the loop. An item with no attachments
                        // yields only the empty root element.
                        var cnt = spListItem.Attachments.Count;
                        xmlWriter.WriteStartElement(StringTable.zm(58648));

                        SPAttachmentCollection spAttachments = spListItem.Attachments;
                        for (var i = 0; i < cnt; ++i)
                        {
                            // Each entry is the collection's UrlPrefix concatenated with the
                            // attachment name at that index.
                            xmlWriter.WriteElementString(StringTable.zm(58636), spAttachments.UrlPrefix + spAttachments[i]);
                        }

                        xmlWriter.WriteEndElement();

                        xmlWriter.Close();
                    }
                }

                return res.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58737), siteUrl, listName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteList(String siteUrl, String strListName)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                // After the list is resolved, the web application's recycle-bin setting decides
                // the outcome: recycled when the bin is enabled, otherwise deleted permanently.
                // Success returns nothing and errors arrive as faults.
                SPList spList = ResolveList(spWeb, strListName, false, false);

                // check if we have recycle bin enabled 
                if (spWeb.Site.WebApplication.RecycleBinEnabled)
                {
                    spList.Recycle();
                }
                else
                {
                    spList.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58545), siteUrl, strListName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetListCollection(String siteUrl)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                var strResult = new StringBuilder();

                using (StringWriter strWriter = new StringWriter(strResult))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(strWriter))
                    {
                        // Each list's PropertiesXml is written raw inside the root element, so it
                        // is neither escaped nor checked by the writer. A web with no lists gives
                        // an empty root.
                        xmlWriter.WriteStartElement(StringTable.zm(58511));

                        foreach (SPList spList in spWeb.Lists)
                        {
                            xmlWriter.WriteRaw(spList.PropertiesXml);
                        }

                        xmlWriter.WriteEndElement();

                        // Close flushes the writer so the full document is in strResult before it
                        // is returned.
                        xmlWriter.Close();
                    }
                }

                return strResult.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(58505), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }
    }
    #endregion
}
