/*
 * Exposes SharePoint list, file and item operations as WCF service operations. They look up item
 * IDs, create and delete lists, add and list attachments, check files out and in, and return list
 * items, versions and list collections as XML. Most operations open an SPWeb through
 * SharePointHelper, work on it, and call DisposeWebAndSite in a finally block, so the release runs
 * whether the call succeeds or throws. Every public operation logs a failure through LogHelper and
 * rethrows it as FaultException<ExceptionDetail> with the original message. The two list-creating
 * operations hand their work to a ThreadHelper worker, wait for it, and return its string output;
 * each worker validates the license action before creating the list and performs it only once the
 * list exists.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Threading;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, Talnelio.Common.IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members
        /// <summary>
        /// Lets the operation run under the caller's identity when the binding is set to
        /// impersonate, without requiring it. Returns true and the item's numeric ID as a string,
        /// for example ID 42 gives "42". Returns false with an empty string when the web cannot be
        /// opened, the file is null, or no list item is found.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool GetItemId(string siteUrl, string itemUrl, out string strItemId)
        {
            bool returnValue = false;
            SPWeb curWeb = null;
            try
            {
                // The out parameter is set only after OpenWeb returns, so if OpenWeb throws, the
                // catch below rethrows and the caller never reads it.
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                strItemId = string.Empty;
                if (null != curWeb)
                {
                    SPFile file = curWeb.GetFile(itemUrl);
                    {
                        if (null != file)
                        {
                            // A file that has no Item of its own falls through to GetListItem on
                            // the same URL. This gives an item-backed URL a second chance before
                            // the method reports failure.
                            if (null != file.Item)
                            {
                                returnValue = true;
                                int iId = file.Item.ID;
                                strItemId = iId.ToString();
                            }
                            else
                            {
                                SPListItem item = curWeb.GetListItem(itemUrl);
                                if (item != null)
                                {
                                    int iId = item.ID;
                                    strItemId = iId.ToString();
                                    returnValue = true;
                                }
                                else returnValue = false;
                            }
                        }
                        else
                            returnValue = false;
                    }
                }
                else
                    returnValue = false;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetItemId failed. ItemUrl : {0}. Exception details: {1}",
                                new object[] { itemUrl,
                                ex });
                // Wrapping in FaultException<ExceptionDetail> lets a WCF client receive the
                // original exception's details and message as a typed fault instead of a generic
                // server error.
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on every path, including when OpenWeb threw and curWeb is still null.
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
            return returnValue;
        }

        /// <summary>
        /// Creates a list from a template ID and returns the new list's SchemaXml. The creation
        /// runs on a separate worker thread, and this call blocks until that worker finishes.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string AddList(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
        {
            try
            {
                // The argument array must match the parameter order of AddListOnThread exactly:
                // license details, site URL, list URL, description, template ID, quick-launch
                // flag.
                ThreadHelper threadHelper = new ThreadHelper(new LicenseStringHandler(AddListOnThread),
                    new object[] { actionDetails, siteUrl, listUrl, listDescription, listTemplateId, enableQuickLaunch });
                threadHelper.Start();
                threadHelper.WaitForThread();
                // Called only after WaitForThread, so whatever the worker recorded is examined
                // once it has fully finished.
                threadHelper.ThrowException();

                // The cast uses "as", so an output that is not a string comes back as null instead
                // of throwing.
                return threadHelper.Output as string;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("AddList failed.  ListUrl: '{0}'. Site : '{1}'. Exception Details: {2}",
                                new object[] { listUrl,
                                siteUrl,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }


        }

        /// <summary>
        /// Worker for AddList. It validates the license, opens the web, expands web placeholders in
        /// the description, creates the list, optionally pauses, sets quick launch, and only then
        /// performs the license action. An exception before that last step skips the license action
        /// entirely.
        /// </summary>
        private static string AddListOnThread(LicenseActionDetails licenseuDetails, string siteUrl, string listUrl, string listDescription,
            int listTemplateId, bool enableQuickLaunch)
        {
            SPWeb curWeb = null;
            try
            {
                LogHelper.LogMessage("Creating list with parameters: listUrl '{0}' siteUrl '{1}'.",
                                      new object[] { listUrl,
                                      siteUrl });
                // Validation comes first so that a rejected license action stops the call before
                // any list is created.
                ValidateLicenseAction(licenseuDetails);
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                // The description may carry placeholders that are resolved against the target web
                // before the list is added.
                listDescription = SharePointHelper.ReplaceWebPlaceholders(listDescription, curWeb);
                Guid addedListId=curWeb.Lists.Add(listUrl, listDescription, (SPListTemplateType)listTemplateId);
                // Formats the new list ID in braced, upper-case form ("B" format), which is the
                // form passed to FindList to fetch the created list.
                string strListId = addedListId.ToString("B").ToUpper();

                LogHelper.LogMessage("List is created. Removing remnants of auto default view.", new object[0]);
                try
                {
                    // Optional pause, read from the MigrationDataSeed app setting as milliseconds.
                    // "500" sleeps half a second, while "0", a negative number or a non-numeric
                    // value such as "abc" (parsed to -1) skips the pause. Any failure here is
                    // logged and ignored.
                    string seedS = ConfigurationSettings.AppSettings[@"MigrationDataSeed"];
                    if (!String.IsNullOrEmpty(seedS))
                    {
                        int seedI;
                        if (!Int32.TryParse(seedS, out seedI))
                            seedI = -1;
                        if (seedI > 0)
                            Thread.Sleep(seedI);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Failed to apply migration data seed (Will keep going). Exception Details {0}", new object[] { ex });
                }

                // The list is fetched again by its new ID so that the quick-launch change and the
                // returned schema come from the list object.
                SPList addedList = FindList(curWeb, strListId, true, false);

                try
                {
                    
                    // A failure to set quick launch is logged but does not undo the list or stop
                    // the license action. The list is still returned with whatever quick-launch
                    // state it has.
                    addedList.OnQuickLaunch = enableQuickLaunch;
                    addedList.Update();
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Failed to change quick launch state (Will keep going). Exception Details {0}", new object[] { ex });
                }

                // The license action is performed only after the list exists, so a creation
                // failure above never consumes it.
                PerformLicenseAction(licenseuDetails);
                string returnValue = addedList.SchemaXml;
                return returnValue;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("AddList failed.  ListUrl: '{0}'. Site : '{1}'. Exception Details: {2}",
                                new object[] { listUrl,
                                siteUrl,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Returns a map from each content type ID string on the named list to that content type's
        /// name. A list with no content types yields an empty dictionary.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Dictionary<string, string> GetListContentTypesReferences(string siteUrl, string listName)
        {
            LogHelper.LogMessage("Getting content types usage data from list : '{0}'.",
                                  new object[] { listName });
            SPWeb destWeb = null;
            try
            {
                destWeb = SharePointHelper.OpenWeb(siteUrl);
                if (destWeb == null)
                    throw new InvalidOperationException(String.Format("Cannot get web '{0}'", siteUrl));
                // The web is checked for null here, so an unopenable site becomes an
                // InvalidOperationException naming the URL instead of a null reference inside
                // ResolveList.
                SPList list = ResolveList(destWeb, listName, true, false);

                SPContentTypeCollection contentTypes = list.ContentTypes;
                // Sized to the collection count. Dictionary.Add throws on a repeated key, so a
                // duplicated ID string would fault the whole call instead of overwriting an entry.
                Dictionary<string, string> returnValue = new Dictionary<string, string>(contentTypes.Count);

                foreach (SPContentType contentType in contentTypes)
                    returnValue.Add(contentType.Id.ToString(), contentType.Name);

                LogHelper.LogMessage("Finished getting content types usage data from list : '{0}'.",
                                      new object[] { listName });
                return returnValue;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Getting content types usage data failed. (Site : '{0}', List : '{1}') Exception details: {2}",
                new object[] { siteUrl,
                listName,
                ex });
                 
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);


            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(destWeb);
            }
        }


        /// <summary>
        /// Creates a list from a feature ID and template ID and returns its SchemaXml. It uses the
        /// same worker-thread pattern as AddList but takes LicenseGuidHandler as the delegate.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string AddListFromFeature(LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId
                                         , int templateId, bool enableQuickLaunch)
        {
            try
            {
                // Argument order must match AddListFromFeatureOnThread: license details, site URL,
                // list name, feature ID, template ID, quick-launch flag.
                ThreadHelper threadHelper = new ThreadHelper(new LicenseGuidHandler(AddListFromFeatureOnThread),
                    new object[] { actionDetails, siteUrl, strListName, featureId, templateId, enableQuickLaunch });
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();

                return threadHelper.Output as string;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("AddListFromFeature failed.  ListUrl: '{0}'. Site : '{1}'. Exception Details: {2}",
                                new object[] { siteUrl,
                                strListName,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Worker for AddListFromFeature. It has no catch block of its own, so an exception leaves
        /// through the finally block and reaches the calling thread as raised. Unlike
        /// AddListOnThread, a failure to set quick launch here is not caught and stops the license
        /// action.
        /// </summary>
        private static string AddListFromFeatureOnThread(LicenseActionDetails licenseuDetails, string siteUrl, string strListName, Guid featureId
                                         , int templateId, bool enableQuickLaunch)
        {
            SPWeb curWeb = null;
            try
            {
                ValidateLicenseAction(licenseuDetails);
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                // The list is created with an empty description and null for the other optional
                // arguments. The feature ID is passed in its default string form.
                Guid addedListId = curWeb.Lists.Add(strListName, string.Empty, null, featureId.ToString(), templateId, null);

                string strListId = addedListId.ToString("B").ToUpper();
                SPList addedList = FindList(curWeb, strListId, true, false);
                addedList.OnQuickLaunch = enableQuickLaunch;
                addedList.Update();

                PerformLicenseAction(licenseuDetails);
                string returnValue = addedList.SchemaXml;
                return returnValue;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Adds a file as an attachment to one list item and returns the string that AddNow gives
        /// back.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string AddAttachment(string siteUrl, string listName, string listItemId, string fileName, byte[] attachment)
        {
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                SPList list = ResolveList(curWeb, listName, true, false);
                // Convert.ToInt32 throws FormatException on non-numeric text and turns a null ID
                // into 0. Either way the result reaches the catch block, or a lookup of item 0,
                // and is reported as a fault.
                SPListItem li = list.GetItemById(Convert.ToInt32(listItemId));
                return li.Attachments.AddNow(fileName, attachment);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Adding Attachment failed. Site url:'{0}', List name:'{1}'.ExceptionDetails : {2}.",
                                new object[] { siteUrl,
                                listName,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
            
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Returns true only if the file was not checked out and this call checked it out. An
        /// already checked-out file returns false without being touched, and a missing file faults
        /// with FileNotFoundException.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool CheckOutFile(string siteUrl, string pageUrl, string checkoutToLocal, string lastmodified)
        {
            bool checkedOut = false;
            bool bCheckOutToLocal = false;
            SPFile file = null;
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);

                file = curWeb.GetFile(pageUrl);

                if(null != file)
                {
                    // checkedOut is reused here to record whether checkoutToLocal parsed. For
                    // example, "True" parses with bCheckOutToLocal true, "false" parses with it
                    // false, and "yes" or empty text leaves both false.
                    if(!string.IsNullOrEmpty(checkoutToLocal))
                    {
                        checkedOut = Boolean.TryParse(checkoutToLocal, out bCheckOutToLocal);
                    }

                    if (file.CheckOutStatus == SPFile.SPCheckOutStatus.None )
                    {
                        // Check out when bCheckOutToLocal is true and checkedOut is true
                        file.CheckOut(checkedOut && bCheckOutToLocal,lastmodified);    
                        // From here on, checkedOut means the checkout happened, replacing its
                        // earlier meaning of "parse succeeded".
                        checkedOut = true;
                    }
                    else
                        checkedOut = false;
                }
                else
                    throw new FileNotFoundException(string.Format("File not found'{0}'",pageUrl));
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("CheckOutFile failed.  ItemUrl: '{0}'.  ExceptionDetails : {1}",
                                new object[] { pageUrl,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
            return checkedOut;
        }

        /// <summary>
        /// Checks in a file that is under a long-term checkout, online or offline, and returns
        /// whether its checkout status changed away from those two states. Any other status, or a
        /// page outside the current request's domain, returns false without a check-in.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Boolean CheckInFile(string siteUrl, string pageUrl, string comment, string checkinType)
        {
            Boolean checkedIn = false;
            SPWeb curWeb = null;

            try
            {

                #region CheckinType

                SPCheckinType sPCheckinType;
                try
                {
                    // Enum.Parse is case-sensitive here. "MajorCheckIn" works, but "majorcheckin",
                    // an unknown name or null throws, and the catch falls back to MinorCheckIn
                    // instead of failing the call.
                    sPCheckinType = (SPCheckinType)Enum.Parse(typeof(SPCheckinType), checkinType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("CheckInFile failed Convert checkintype.  checkinType: '{0}'.Use DEFAULT CheckInType.  ExceptionDetails : {1}",
                                   new object[] { checkinType,
                                   ex });
                    sPCheckinType = SPCheckinType.MinorCheckIn;
                }

                #endregion


                // Compares the current request's URI with pageUrl. Only a page that passes this
                // check is opened and checked in.
                if (SPSite.ValidateDomainCompatibility(SPAlternateUrl.ContextUri.AbsoluteUri, pageUrl))
                {


                    // The web is opened from the page URL itself, not from siteUrl, which this
                    // method never uses.
                    curWeb = SharePointHelper.OpenWeb((new System.Uri(pageUrl).ToString()));
                    {

                        // An item with missing required fields is rejected with a COM exception
                        // before check-in is tried. When no item is found, the file is looked up
                        // directly by URL.
                        SPListItem item = curWeb.GetListItem((pageUrl));

                        SPFile spFile;

                        if (item == null)
                            spFile = curWeb.GetFile((pageUrl));
                        else if (item.MissingRequiredFields)
                            throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.CheckInWithMissingFields);
                        else

                            spFile = item.File;



                        if (spFile != null)
                        {
                            // Status is read again after CheckIn. Success means it is no longer
                            // LongTerm or LongTermOffline, for example LongTerm before and None
                            // after gives true.
                            if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                            {
                                spFile.CheckIn(comment, sPCheckinType);
                                if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                                {
                                    checkedIn = false;
                                }
                                else if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTermOffline)
                                {
                                    checkedIn = false;
                                }
                                else
                                {
                                    checkedIn = true;
                                }
                            }
                            else if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTermOffline)
                            {
                                // The offline branch uses the same before-and-after rule as the
                                // online branch. It succeeds only when the status after CheckIn is
                                // neither LongTerm nor LongTermOffline.
                                spFile.CheckIn(comment, sPCheckinType);
                                if (spFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
                                {
                                    checkedIn = false;
                                }
                                else if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
                                {
                                    checkedIn = true;
                                }
                                else
                                {
                                    checkedIn = false;
                                }
                            }

                        }


                    }
                }
                else
                {
                    // Not same url ,No need to checkin.
                    checkedIn = false;
                }

            }
            catch (Exception ex)
            {
               
                 
                LogHelper.LogMessage("CheckInFile failed.  ItemUrl: '{0}'.  ExceptionDetails : {1}",
                                new object[] { pageUrl,
                                ex });

                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
            return checkedIn;
        }

        /// <summary>
        /// Returns list items as an XML string built by QueryListItemsXml from the given view,
        /// query, view fields, row limit and query options.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetListItems(string siteUrl, string strListName, string strViewName,
                    string strQuery, string strViewFields, string strRowLimit
                    , string strQueryOptions, string strWebId)
        {
            SPWeb curWeb = null;
            try
            {

                // A non-empty strWebId opens that specific web under the site. new Guid throws
                // FormatException on malformed text, which is reported as a fault.
                if (!string.IsNullOrEmpty(strWebId))
                    curWeb = SharePointHelper.OpenWebById(siteUrl,new Guid(strWebId));
                else
                    curWeb = SharePointHelper.OpenWeb(siteUrl);

                // Nulls are passed for the unused query parameters, and the already opened web is
                // passed in so the query runs against it.
                string strRowCollection = QueryListItemsXml(siteUrl,null, strListName, strViewName, strQuery,
                                 strViewFields, strRowLimit, null, strQueryOptions, null,curWeb);
                
                return strRowCollection;
            }
            catch (Exception ex)
            {
               
                LogHelper.LogMessage("GetListItems failed. ListName : '{0}'. Exception details {1}",
                                new object[] { strListName,
                                ex });

                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
               
                SharePointHelper.DisposeWebAndSite(curWeb);
            }

        }

        /// <summary>
        /// Returns one field's value across every version of a list item, as XML such as
        /// &lt;VersionCollection&gt;&lt;Version Title="v1"
        /// Modified="..."/&gt;&lt;/VersionCollection&gt;, where the attribute name is the field
        /// name. Versions in which the field is null are left out. With no matching versions the
        /// output is an empty VersionCollection element.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetVersionCollection(string siteUrl, string strListId, string strListItemId, string strFieldName)
        {
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                // strListId is passed to ResolveList unchanged, and a non-numeric item ID throws
                // in Convert.ToInt32 before any XML is written.
                SPListItem oListItem = ResolveList(curWeb, strListId, true, false).GetItemById(Convert.ToInt32(strListItemId));

                StringBuilder sb = new StringBuilder();
                StringWriter oStringWriter = new StringWriter(sb);
                XmlTextWriter attrWriter = new XmlTextWriter(oStringWriter);
                attrWriter.WriteStartElement("VersionCollection");
                foreach (SPListItemVersion version in oListItem.Versions)
                {
                    if (version[strFieldName] != null)
                    {
                        attrWriter.WriteStartElement("Version");
                        attrWriter.WriteAttributeString(strFieldName, version[strFieldName].ToString());
                        // Modified holds the version's Created time in ISO 8601 form from
                        // SPUtility.
                        attrWriter.WriteAttributeString("Modified", SPUtility.CreateISO8601DateTimeFromSystemDateTime(version.Created));
                        attrWriter.WriteEndElement();
                    }
                }
                attrWriter.WriteEndElement();
                attrWriter.Close();

                // Close flushes the writer into sb, which is why the string is read only after
                // Close.
                return sb.ToString();
            }
            catch (Exception ex)
            {

                LogHelper.LogMessage("GetVersionCollection failed. SiteUrl : '{0}'. ListId : '{1}'.Exception details {2}",
                                new object[] { siteUrl,
                                strListId,
                                ex });

                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {

                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Returns an item's attachments as
        /// &lt;Attachments&gt;&lt;Url&gt;...&lt;/Url&gt;&lt;/Attachments&gt;. Each URL is the
        /// collection's UrlPrefix joined to the attachment's file name, and an item with none
        /// yields an empty Attachments element.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetAttachmentCollection(string siteUrl, string listName, string listItemId)
        {
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                SPList list = ResolveList(curWeb, listName, true, false);
                string returnValue;
                StringBuilder sb = new StringBuilder();
                StringWriter oStringWriter = new StringWriter(sb);
                XmlTextWriter attrWriter = new XmlTextWriter(oStringWriter);
                SPListItem li = list.GetItemById(Convert.ToInt32(listItemId));
                // The count is read once before the loop, and each attachment is then read by
                // index from the same collection.
                int attachmentsCount = li.Attachments.Count;
                attrWriter.WriteStartElement("Attachments");


                SPAttachmentCollection atts = li.Attachments;
                for (int i = 0; i < attachmentsCount; i++)
                {
                    attrWriter.WriteElementString("Url", atts.UrlPrefix + atts[i]);
                }

                attrWriter.WriteEndElement();
                attrWriter.Close();
                returnValue = sb.ToString();

                return returnValue;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetAttachmentCollection failed. SiteUrl : '{0}'. ListId : '{1}'. ExceptionDetails : {2}",
                                new object[] { siteUrl,
                                listName,
                                ex });

                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Removes a list: it goes to the recycle bin when the web application has the recycle bin
        /// enabled, and is deleted outright otherwise. This method passes false as the first
        /// ResolveList flag, where the other callers pass true.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void DeleteList(string siteUrl, string strListName)
        {
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                SPList list = ResolveList(curWeb, strListName, false, false);

                if (curWeb.Site.WebApplication.RecycleBinEnabled)
                    list.Recycle();
                else
                    list.Delete();

            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("DeleteList failed. siteUrl : '{0}'. List : '{1}'. Exception details {2} ",
                                new object[] { siteUrl,
                                strListName,
                                ex });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {

                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        /// <summary>
        /// Returns a Lists element wrapping the PropertiesXml of every list in the web, in the
        /// order the web's Lists collection enumerates them.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetListCollection(string siteUrl)
        {
            SPWeb curWeb = null;
            try
            {
                curWeb = SharePointHelper.OpenWeb(siteUrl);
                StringBuilder sb = new StringBuilder();

                StringWriter oStringWriter = new StringWriter(sb);
                XmlTextWriter attrWriter = new XmlTextWriter(oStringWriter);
                attrWriter.WriteStartElement("Lists");

                foreach (SPList list in curWeb.Lists)
                {
                    // WriteRaw inserts each fragment without escaping, so the result is
                    // well-formed only when every PropertiesXml fragment is.
                    attrWriter.WriteRaw(list.PropertiesXml);                
                }

                attrWriter.WriteEndElement();
                attrWriter.Close();

                return sb.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("GetListCollection failed.SiteUrl : '{0}'. Exception Details: {1}",
                                new object[] { siteUrl,
                                ex });

                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
            finally
            {

                SharePointHelper.DisposeWebAndSite(curWeb);
            }
        }

        #endregion

    }
}
