/*
 * Exposes list, item, attachment and check-in/check-out operations of a remote deployment service
 * over SharePoint webs, reached by URL. Each public operation opens its own SPWeb through
 * SharePointUtils, works on it, and disposes it in a finally block, so no web is shared between
 * calls. Failures are logged and rethrown as FaultException<ExceptionDetail> carrying the original
 * message. The two list-creating operations run their core on a ThreadHelper and wait for it. They
 * validate the license action before creating anything and execute it only once the list exists.
 * XML results are built in memory with XmlTextWriter.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;
using System.Security.Principal;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using System.Threading;

using Microsoft.SharePoint.Taxonomy;

using Microsoft.SharePoint.Security;

using Talnelio.Common.SPS2007LicenseService;

using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService :
        IRemoteDeployer,
        IRedirectorServiceProxy,
        IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// Finds the numeric item ID of the file at itemUrl and returns it as a string. It returns
        /// false, with strItemId left empty, when the web, the file or a list item cannot be found.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GetItemId(string siteUrl, string itemUrl, out string strItemId)
        {
            SPWeb web = null;
            try
            {
              
                web = SharePointUtils.OpenWeb(siteUrl);

                // Set before any check so that every false return hands back an empty string
                // rather than an unassigned value.
                strItemId = string.Empty;

                if (web != null)
                {
                    SPFile file = web.GetFile(itemUrl);
                    if (file != null)
                    {
                        // A file can exist without a list item of its own. In that case the URL is
                        // looked up again as a list item before giving up.
                        if (file.Item != null)
                        {
                            
                            strItemId = file.Item.ID.ToString();
                            return true;
                        }
                        else
                        {
                            SPListItem myItem = web.GetListItem(itemUrl);
                            if (myItem != null)
                            {                                
                                strItemId = myItem.ID.ToString();
                                return true;
                            }                            
                            else
                                return false;
                        }
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Asked for item: {0} failed", new object[] { itemUrl, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddList(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            try
            {
                // The core runs on a ThreadHelper and this call blocks until it ends. The request
                // thread is not released early, and the result is read only after WaitForThread
                // and ThrowException.
                ThreadHelper thread = new ThreadHelper(new LicenseActionByNameHandler(AddListCore), actionDetails, siteUrl,
                                                        listUrl, listDescription, listTemplateId, enableQuickLaunch);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                // The core returns the list's SchemaXml. The 'as' cast yields null rather than
                // throwing if Output holds anything but a string.
                return thread.Output as string;
            }
            catch (Exception ex)
            {
                // Anything reaching here is wrapped once more, including a FaultException the core
                // already built.
                LogHelper.WriteInfoLog("Asked for list:{0} on site: {1} failed", new object[] { listUrl, siteUrl, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }


        /// <summary>
        /// Creates a list from a template type and tunes its quick-launch setting. It returns the
        /// new list's schema XML. The license action is validated before the web is opened, so a
        /// validation failure stops the method before any list is added. The action is executed
        /// only after the list exists.
        /// </summary>
        private static string AddListCore(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            SPWeb web = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(43154), new object[] { listUrl, siteUrl });

                ValidateLicenseAction(actionDetails);

                web = SharePointUtils.OpenWeb(siteUrl);

                // Tokens in the description are replaced against the target web before the list is
                // created, so the stored description holds the resolved text.
                listDescription = SharePointUtils.ReplaceWebTokens(listDescription, web);
                var guid = web.Lists.Add(listUrl, listDescription, (SPListTemplateType)listTemplateId);
                // The list is later fetched by its GUID string in the format the resolver
                // supplies, upper-cased, instead of by the caller's URL.
                var internalListName = guid.ToString(StringResolver.GetString(5347)).ToUpper();

                LogHelper.WriteInfoLog(StringResolver.GetString(43260), new object[0]);

                try
                {
                    // An optional pause after creation, read from the ListCreationDelayInMs app
                    // setting. A missing, empty, zero or negative value means no pause. So does an
                    // unparsable one: "abc" becomes -1. A value of "500" sleeps for 500 ms.
                    string delayInMs = System.Configuration.ConfigurationSettings.AppSettings["ListCreationDelayInMs"];
                    if (!string.IsNullOrEmpty(delayInMs))
                    {
                        int delay;
                        if (!int.TryParse(delayInMs, out delay))
                        {
                            delay = -1;
                        }
                        if (delay > 0)
                        {
                            Thread.Sleep(delay);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Exception while trying to sleep after creating a list using the ListCreationDelayInMs app setting. {0}", new object[] { ex });
                }

                SPList list = GetWebList(web, internalListName, true, false);
                // A failure to set quick launch is logged and ignored. The list stays created and
                // the license action still executes.
                try
                {
                    list.OnQuickLaunch = enableQuickLaunch;
                    list.Update();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Disabling quick launch for list has failed. error: {0}", new object[] { ex });
                }
                ExecuteLicenseAction(actionDetails);

                return list.SchemaXml;

            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Asked for list:{0} on site: {1} failed", new object[] { listUrl, siteUrl, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Dictionary<string, string> GetListContentTypesReferences(string siteUrl, string listName)
        {
            // Builds a map from each content type ID, as a string, to its name for the resolved
            // list.
            LogHelper.WriteInfoLog("Getting content types references for list: '{0}'", new object[] { listName });
            SPWeb web = null;

            try
            {

                web = SharePointUtils.OpenWeb(siteUrl);
                // A null web is turned into an explicit error, because the list lookup that
                // follows would otherwise fail without naming the site.
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format("Failed to open web '{0}'", siteUrl));
                }
                var contentTypes = ResolveWebList(web, listName, true, false).ContentTypes;
                // Sized to the collection's count so the dictionary does not grow while it is
                // filled.
                var dictionary = new Dictionary<string, string>(contentTypes.Count);

                foreach (SPContentType type in contentTypes)
                {
                    dictionary.Add(type.Id.ToString(), type.Name);
                }


                LogHelper.WriteInfoLog("Finished getting content types references for list: '{0}'", new object[] { listName });
                return dictionary;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed get content types references for list '{1}' on web: '{0}'.", new object[] { siteUrl, listName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddListFromFeature(LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            try
            {
                ThreadHelper thread = new ThreadHelper(new LicenseActionByIdHandler(AddListFromFeatureCore), actionDetails,
                     siteUrl, strListName, featureId, templateId, enableQuickLaunch);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                return thread.Output as string;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Asked for list:{1} on site: {0} failed", new object[] { siteUrl, strListName, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }


        /// <summary>
        /// Feature-based counterpart of AddListCore. It adds the list from the given feature and
        /// template ID with an empty description, then sets quick launch and returns the schema
        /// XML. It has no catch of its own. If the quick-launch update fails here, the exception
        /// goes to AddListFromFeature and ExecuteLicenseAction is skipped, unlike the template-type
        /// path.
        /// </summary>
        private static string AddListFromFeatureCore(LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch)
        {
            SPWeb web = null;
            try
            {
                ValidateLicenseAction(actionDetails);

                web = SharePointUtils.OpenWeb(siteUrl);

                Guid guid = web.Lists.Add(strListName, String.Empty, null, featureId.ToString(), templateId, null);
                string strNameInList = guid.ToString(StringResolver.GetString(5347)).ToUpper();

                SPList list = GetWebList(web, strNameInList, true, false);
                list.OnQuickLaunch = enableQuickLaunch;
                list.Update();


                ExecuteLicenseAction(actionDetails);

                return list.SchemaXml;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Uploads the bytes as an attachment named fileName to the item with the given ID and
        /// returns what AddNow returns. A non-numeric listItemId makes Convert.ToInt32 throw. A
        /// null one converts to 0.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddAttachment(string siteUrl, string listName, string listItemId, string fileName, byte[] attachment)
        {
            SPWeb web = null;

            SPList list = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                list = ResolveWebList(web, listName, true, false);
                SPListItem listItem = list.GetItemById(Convert.ToInt32(listItemId));

                return listItem.Attachments.AddNow(fileName, attachment);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Add attachment to list: {1} on site: {0} failed", new object[] { siteUrl, listName, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Checks out the file only when it is not checked out at all. It returns true after
        /// checking out and false if anyone already holds it. A missing file raises
        /// FileNotFoundException, which is wrapped like any other failure.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckOutFile(string siteUrl, string pageUrl, string checkoutToLocal, string lastmodified)
        {
            SPWeb web = null;
            try
            {
                SPFile spFile = null;
                bool doLocalCheckOut = false;
                // checkOutToLocal records whether the text parsed, and doLocalCheckOut holds the
                // parsed value. Both must be true for a local check-out. "True" gives a local
                // check-out, while "yes", null or "False" do not.
                bool checkOutToLocal = false;

                web = SharePointUtils.OpenWeb(siteUrl);

                spFile = web.GetFile(pageUrl);


                if (spFile != null)
                {
                    //parse checkoutToLocal
                    if (!string.IsNullOrEmpty(checkoutToLocal))
                        checkOutToLocal = Boolean.TryParse(checkoutToLocal, out doLocalCheckOut);
                    //check if file already checkedout 
                    if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                    {
                        spFile.CheckOut(checkOutToLocal & doLocalCheckOut, lastmodified);
                        return true;
                    }
                    return false;
                }
                throw new FileNotFoundException(String.Format("{0} not found", pageUrl));
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("CheckOut '{0}' failed!", new object[] { pageUrl, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Checks the file in only when it holds a long-term check-out, online or offline. It
        /// returns true only if the file afterwards holds neither kind. Every other case returns
        /// false. That includes no check-out, a short-term one, a missing file, or a page URL the
        /// current context URL does not accept.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckInFile(string siteUrl, string pageUrl, string comment, string checkinType)
        {
            try
            {
                SPCheckinType type;
                try
                {
                    // Enum.Parse is case-sensitive, so "MajorCheckIn" parses but "majorcheckin" or
                    // null falls back to MinorCheckIn after logging. A numeric string parses to
                    // the matching underlying value.
                    type = (SPCheckinType)Enum.Parse(typeof(SPCheckinType), checkinType);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Can't parse '{0}'.", new object[] { checkinType, ex });
                    type = SPCheckinType.MinorCheckIn;
                }

                if (SPSite.ValidateDomainCompatibility(SPAlternateUrl.ContextUri.AbsoluteUri, pageUrl))
                {
                    // The web is opened from the page URL itself, so siteUrl plays no part in
                    // check-in. The finally clause disposes it and the site it was opened from.
                    SPWeb web = SharePointUtils.OpenWeb(new Uri(pageUrl).ToString());
                    try
                    {
                        SPListItem item = web.GetListItem(pageUrl);
                        SPFile spFile;
                        if (item == null)
                        {
                            spFile = web.GetFile(pageUrl);
                        }
                        else
                        {
                            // An item still lacking required fields is refused with a SOAP-style
                            // error before any check-in is attempted.
                            if (item.MissingRequiredFields)
                                throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.CheckInWithMissingFields);

                            spFile = item.File;
                        }

                        if (spFile == null)
                            return false;

                        // Status is read again after CheckIn because the call does not report
                        // success. A file still checked out in either form means the check-in did
                        // not take effect.
                        if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                        {
                            spFile.CheckIn(comment, type);

                            if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                                return false;

                            if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                                return true;

                            return false;
                        }

                        // Only an offline long-term check-out reaches the second check-in. Any
                        // other status returns false without changing the file.
                        if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                            return false;

                        spFile.CheckIn(comment, type);

                        if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                            return false;

                        if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                            return true;

                        return false;
                    }
                    finally
                    {
                        SharePointUtils.DisposeWeb(web);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Check in '{0}' failed!", new object[] { pageUrl, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Opens the web by URL when no web ID is given, or by site URL plus the web's GUID
        /// otherwise. It then delegates the query to QueryListItems with the unused options passed
        /// as null. A malformed strWebId makes the Guid constructor throw, which ends up as a
        /// fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListItems(string siteUrl, string strListName, string strViewName, string strQuery, string strViewFields, string strRowLimit, string strQueryOptions, string strWebId)
        {

            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(strWebId))
                {
                    web = SharePointUtils.OpenWeb(siteUrl);
                }
                else
                {
                    web = SharePointUtils.OpenWebById(siteUrl, new Guid(strWebId));
                }

                return QueryListItems(siteUrl, null, strListName, strViewName, strQuery, strViewFields, strRowLimit, null, strQueryOptions, null, web);

            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetListItems: failed getting '{0}' list items.", new object[] { strListName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web is disposed only after QueryListItems has returned its string, so the
                // result must be fully built before then.
                SharePointUtils.DisposeWeb(web);
            }


        }

        /// <summary>
        /// Lists the versions of one item as XML. Each version whose value for strFieldName is not
        /// null becomes a Version element. That element carries the value in an attribute named
        /// after the field and an ISO 8601 Created attribute. With no such version the result is an
        /// empty VersionCollection element, and no XML declaration is written.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetVersionCollection(string siteUrl, string strListId, string strListItemId, string strFieldName)
        {
            SPListItem item;
            StringBuilder sb;
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                item = ResolveWebList(web, strListId, true, false).GetItemById(Convert.ToInt32(strListItemId));
                sb = new StringBuilder();
                using (StringWriter stringWriter = new StringWriter(sb))
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
                    {
                        xmlTextWriter.WriteStartElement("VersionCollection");
                        foreach (SPListItemVersion version in item.Versions)
                        {
                            if (version[strFieldName] != null)
                            {
                                xmlTextWriter.WriteStartElement("Version");
                                xmlTextWriter.WriteAttributeString(strFieldName, version[strFieldName].ToString());
                                xmlTextWriter.WriteAttributeString("Created", SPUtility.CreateISO8601DateTimeFromSystemDateTime(version.Created));
                                xmlTextWriter.WriteEndElement();
                            }
                        }
                        xmlTextWriter.WriteEndElement();
                        // Closing flushes the writer into the StringBuilder. Reading sb before
                        // this could miss buffered output.
                        xmlTextWriter.Close();
                        return sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetVersionCollection: failed on site '{0}' for listId '{1}'.", new object[] { siteUrl, strListId, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Returns an Attachments element with one Attachment child per file. Each child holds the
        /// collection's URL prefix followed by the attachment's name. An item with no attachments
        /// yields an empty element.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetAttachmentCollection(string siteUrl, string listName, string listItemId)
        {
            SPWeb web = null;
            StringBuilder sb;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                sb = new StringBuilder();

                using (StringWriter stringWriter = new StringWriter(sb))
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
                    {
                        SPListItem item = ResolveWebList(web, listName, true, false).GetItemById(Convert.ToInt32(listItemId));
                        // The count is taken once, and the loop indexes the same collection by
                        // position up to that count.
                        int attachmentCount = item.Attachments.Count;

                        xmlTextWriter.WriteStartElement("Attachments");

                        SPAttachmentCollection sPAttachmentCollection = item.Attachments;
                        for (int i = 0; i < attachmentCount; i++)
                        {
                            xmlTextWriter.WriteElementString("Attachment", (sPAttachmentCollection.UrlPrefix + sPAttachmentCollection[i]));
                        }
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.Close();

                        return sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetAttachmentCollection: failed getting attachments from list '{1}' on site '{0}'.", new object[] { siteUrl, listName, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Removes the list, sending it to the recycle bin when the web application has the bin
        /// enabled and deleting it outright otherwise. Either way nothing is returned, and failures
        /// surface as faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteList(string siteUrl, string strListName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                SPList list = ResolveWebList(web, strListName, false, false);

                // not delete list - send it to recycle bin
                if (web.Site.WebApplication.RecycleBinEnabled)
                    list.Recycle();
                else
                    list.Delete();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("DeleteList '{1}' on site '{0}' failed!", new object[] { siteUrl, strListName, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }



        #endregion
    }
}
