/*
 * Uploads one document to a SharePoint list and, for modern pages, recreates the source page's
 * comments through the SharePoint REST API. UploadDocument first makes sure the source is a local
 * file: an http or https source is downloaded to a temp file. If the destination has a
 * PublishingPageLayout property, it rewrites the page-layout markup in that file's text into a
 * second temp file. It then streams the result to UploadDocumentVersion and copies the returned
 * metadata back onto the destination item. After that it posts each top-level comment, and every
 * reply under it, via CreateComment, which resolves author names through a static site-user cache
 * that GetUserNameFormLoginName fills on first use. The three Reset…RoleInheritance methods
 * separately restore permission inheritance on a list, a web or a list item through the client
 * object model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

using Microsoft.SharePoint.Client;

using Talnelio.DE2.BusinessLogic;

using Microsoft.SharePoint.Client.Taxonomy;

using Newtonsoft.Json.Linq;

using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.SP2013Online.Utils;
using File = System.IO.File;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using RestSharp;
using LongPathFile = Talnelio.Common.LongPath.LongPathFile;
using ExecutionReportEntryType = Talnelio.Common.ExecutionReport.ExecutionReportEntryType;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region CORE FUNCTION

        /// <summary>
        /// Returns the same object as destItem, updated with the server's version, id, url and
        /// property values. A zero-byte source is not uploaded and destItem comes back untouched.
        /// Every other failure is logged and rethrown as a TalnelioException carrying serialized
        /// error data.
        /// </summary>
        protected new ListItem UploadDocument(ListItem sourceItem, ListItem destItem, bool overwrite, int maximumUploadTime, bool isverDoc)
        {
            Log.WriteStatLine("[PerfLog]: UploadDocument Start");
            Log.WriteLine(LogLevel.Trace, "SPremoteHandler-SafeLog", "Uploading Document");
            Log.WriteLine(LogLevel.Trace, "SPRemoteHandler", "Uploading Document: {0}", destItem.Url);
            // Incremented only after the upload and comment steps have finished; the catch block
            // serializes its value into the error data.
            int uploadedversio = 0;
            ListItem returnValue;
            // Stays empty unless the source is downloaded, which is what tells the finally block
            // whether there is a temp file to delete.
            string tempFileName = string.Empty;
            try
            {
                if (sourceItem == null)
                {
                    LogWriteLine(LogLevel.Error, "UploadDocument(): Source item was null");
                    throw new SPS2003HandlerException("Source item was null");
                }
                SPSRemoteUtils.RecalculateModerationStatus(destItem);

                Uri uri;
                try
                {
                    // A relative or malformed source URL makes the constructor throw; it is logged
                    // here and rethrown to the outer catch, which wraps it.
                    uri = new Uri(sourceItem.Url);
                }
                catch (Exception e)
                {
                    Log.WriteLine("SPRemoteHandler", "Invalid Source Url: '{0}'\r\n" +
                                                             "URL probably doesn't exist or it's a relative path\r\n" +
                                                             "Check the existence of the file.", sourceItem.Url ?? "<NULL>", e);
                    throw;
                }

                // Holds the local path that is finally opened for upload; it starts as the source
                // URL and is replaced by a temp path when the file is downloaded or its layout is
                // rewritten.
                string sourceItemNewUrl = sourceItem.Url;
                // Only http and https sources are downloaded; any other scheme is read straight
                // from sourceItem.Url as a file path.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    try
                    {
                        tempFileName = SPSRemoteUtils.GetTempFileName();
                        DownloadFileUsingWebClient(sourceItem.Url, sourceItem.Credential, tempFileName, true, true);
                        sourceItemNewUrl = tempFileName;
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("SPRemoteHandler", "FAILED to download Source Item '{0}'", sourceItem.Url, e);
                        // A thread abort is rethrown unchanged so the stop is not turned into an
                        // ordinary user error; any other download failure becomes a user exception
                        // carrying the original message.
                        if (e is System.Threading.ThreadAbortException || e.InnerException is System.Threading.ThreadAbortException)
                        {
                            LogERError("Upload operation stopped.");
                            throw;
                        }
                        throw new SPS2003HandlerUserException("FAILED to download Source Item '{0}'\r\n - {1}",
                                                              sourceItem.Url, e.Message);
                    }
                }

                Property modernlayoutproperty = destItem.GetProperty("PublishingPageLayout");
                Property modernpagecontentproperty = destItem.GetProperty("PublishingPageContent");

                // The file text is read and rewritten only when the destination carries a
                // PublishingPageLayout property and the file contains the opening layout tag;
                // otherwise the file is uploaded as is.
                if (modernlayoutproperty != null)
                {
                    // Value that replaces the existing layout: the item root URL plus a fixed
                    // master-page path and title.
                    string layoutContent = Options.ItemRootUrl + "/_catalogs/masterpage/EnterpriseWiki.aspx, Basic Page";
                    var sourceItemPath = File.ReadAllText(sourceItemNewUrl);
                    string replacepath = SPSRemoteUtils.GetTempFileName();
                    string StartModernPageLayout = "<mso:PublishingPageLayout msdt:dt=\"string\">";
                    if (sourceItemPath.Contains(StartModernPageLayout))
                    {
                        // startindex lands just after the opening tag and endindex on the closing
                        // tag. For example, with the opening tag (43 characters) at index 0
                        // followed by "abc" and the closing tag, startindex is 43, endindex is 46
                        // and the substring is "abc".
                        int startindex = sourceItemPath.IndexOf(StartModernPageLayout) + StartModernPageLayout.Length, endindex = sourceItemPath.IndexOf("</mso:PublishingPageLayout>");
                        string oldlayoutcontent = sourceItemPath.Substring(startindex, endindex - startindex);

                        // string.Replace swaps every occurrence of the old layout text in the
                        // whole file, not only the one inside the tag.
                        sourceItemPath = sourceItemPath.Replace(oldlayoutcontent, layoutContent);


                        StartModernPageLayout = "<mso:PublishingPageContent msdt:dt=\"string\">";
                        string Pagecontent;
                        string testcontent;
                        string newPagecontent;
                        // Confluence sources only (case-insensitive). When the file has no
                        // PublishingPageContent element, one is built from the property value and
                        // inserted.
                        if (String.Compare(destItem.SourceXml.SourceInfoStoreType, "Confluence", true) == 0)
                        {
                            if (!sourceItemPath.Contains(StartModernPageLayout) && !string.IsNullOrEmpty(modernpagecontentproperty.DirectValue.ToString()))
                            {
                                testcontent = modernpagecontentproperty.DirectValue.ToString();
                                Uri folderUrl = new Uri(destItem.FolderUrl);
                                string siteUrl = folderUrl.AbsolutePath.Replace("/" + destItem.FolderRelativeToSite, String.Empty);
                                if (testcontent.Contains("{#SITE:URL}"))
                                {
                                    testcontent = testcontent.Replace("{#SITE:URL}", siteUrl);
                                }
                                if (testcontent.Contains("{#LIST:URL}"))
                                {
                                    testcontent = testcontent.Replace("{#LIST:URL}", folderUrl.AbsolutePath);
                                }
                                // HTML-encoded because the value is embedded as element text
                                // inside the markup; euro characters are then replaced by their
                                // encoded forms.
                                testcontent = WebUtility.HtmlEncode(testcontent);
                                testcontent = Utils.ReplaceEuroCharactersWithHtmlEncodedCharacters(testcontent);
                                newPagecontent = "<mso:PublishingPageContent msdt:dt=\"string\">" + testcontent + "</mso:PublishingPageContent>";

                                StartModernPageLayout = "<mso:PublishingPageLayout msdt:dt=\"string\">";
                                startindex = sourceItemPath.IndexOf(StartModernPageLayout) + StartModernPageLayout.Length;
                                // Here endindex includes the closing tag's length, so the new
                                // content element is inserted directly after
                                // </mso:PublishingPageLayout>.
                                endindex = sourceItemPath.IndexOf("</mso:PublishingPageLayout>", startindex) + "</mso:PublishingPageLayout>".Length;

                                sourceItemPath = sourceItemPath.Insert(endindex, newPagecontent);
                            }
                        }


                        StartModernPageLayout = "<mso:PublishingPageLayout msdt:dt=\"string\">";
                        // Indices are recomputed because the earlier Replace and Insert may have
                        // shifted the text.
                        startindex = sourceItemPath.IndexOf(StartModernPageLayout) + StartModernPageLayout.Length;
                        endindex = sourceItemPath.IndexOf("</mso:PublishingPageLayout>", startindex);
                        Pagecontent = sourceItemPath.Substring(startindex, endindex - startindex);
                        testcontent = Pagecontent;
                        // Zero-width spaces are stripped only from the layout value, and the file
                        // is rebuilt as prefix + cleaned value + suffix.
                        char zeroWidthSpace = '\u200B';
                        newPagecontent = testcontent.Replace(zeroWidthSpace.ToString(), "");


                        sourceItemPath = sourceItemPath.Substring(0, startindex) + newPagecontent + sourceItemPath.Substring(endindex);

                        if (Options.OptionUseLinkResolverService)
                        {
                            // The link resolver works on Pagecontent, the value captured before
                            // zero-width spaces were removed, and its output replaces occurrences
                            // of that value in the file text.
                            newPagecontent = DERemoteUtilityInternal.ResolvePublishingPageUrlContent(Pagecontent, destItem.SourceXml.SourceInfoStoreType);
                            sourceItemPath = sourceItemPath.Replace(Pagecontent, newPagecontent);
                        }

                        // The rewritten text goes to a new temp file, which becomes the upload
                        // source.
                        File.WriteAllText(replacepath, sourceItemPath);
                        sourceItemNewUrl = replacepath;

                    }
                }


                var request = new UploadDocumentRequest
                {
                    MaximumUploadTime = maximumUploadTime
                };

                AddListItemResponse response;
                // The stream is opened with read sharing and disposed when the using block ends,
                // after the upload call has returned.
                using (
                    Stream sourceStream = LongPathFile.Open(sourceItemNewUrl,
                                                            FileMode.Open,
                                                            FileAccess.Read,
                                                            FileShare.Read))
                {
                    request.BinaryStream = sourceStream;
                    request.BinaryStreamLength = request.BinaryStream.Length;
                    request.LicenseActionDetails = LicenseActionDetails;

                    // Zero-length files are only reported. The early return still runs the finally
                    // cleanup, but skips the "Finished Uploading" entries at the end of the
                    // method.
                    if (request.BinaryStreamLength <= 0)
                    {
                        Log.WriteLine("SPRemoteHandler", "Skipped uploading ZeroByte Document from '{0}' to '{1}'.", sourceItem.Url, destItem.Url);
                        // Report this action by putting an entry in the report.
                        if (ExecutionReport != null)
                        {
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                     "Skipped uploading ZeroByte Document from '{0}' to '{1}'.",
                                                     sourceItem.Url, destItem.Url);
                        }
                        return destItem;
                    }
                    // Action size is the byte count. It is zeroed for existing items unless they
                    // are uploaded as a new version. For example, a 5000-byte file gives 5000 for
                    // a new item and 0 for an existing item under any other handling mode.
                    request.LicenseActionDetails.actionSize = GetCostFromSize(request.BinaryStream.Length);
                    if (destItem.IsExisting && Options.OptionHandleExistingItem != HandleExistingItem.UploadAsNewVersion)
                    {
                        request.LicenseActionDetails.actionSize = 0;
                    }
                    request.WebUrl = destItem.List.ParentSite.Url;
                    request.Overwrite = overwrite;
                    request.ListId = destItem.List.Guid;

                    // The source title is passed along only for SPS2003 sources, and only when the
                    // source's properties include a Title.
                    if (destItem.SourceXml.SourceInfoStoreType.Equals("SPS2003"))
                    {
                        if ((sourceItem.Properties != null) && sourceItem.Properties.Contains(sourceItem.Properties.GetPropertyByName("Title")))
                        {
                            request.SourceItemTitle =
                                sourceItem.Properties.GetPropertyValueByName("Title").ToString();
                        }
                    }

                    int itemId;
                    // A destination id that is not numeric is sent as -1.
                    if (!Int32.TryParse(destItem.Id, out itemId))
                        itemId = -1;

                    request.Metadata = new ItemMetadata
                    {
                        ItemUrl = destItem.Url,
                        ItemId = itemId,
                        CheckInComment = destItem.VersionComments,
                        Properties =
                            SPSUtils.BuildPropertiesDictionary(destItem, isverDoc),
                        VersionNumber = destItem.Version,
                        IsWelcomePage = destItem.IsWelcomePage
                    };
                    // The response supplies the new item metadata and the ReCommitProperties flag
                    // used below.
                    response = UploadDocumentVersion(destItem.List, request);

                    sourceStream.Close();


                }
                ListItem returnItem = destItem;

                // Pages that are not the last version never recommit properties; every other item
                // takes the server's decision.
                if ((destItem.IsPage) && (!destItem.IsLastVersion))
                {
                    returnItem.ReCommitProperties = false;
                }
                else
                {
                    returnItem.ReCommitProperties = response.ReCommitProperties;
                }

                ItemMetadata newItemMetadata = response.NewItemMetadata;
                // Each property is matched by its original name for this list. Check-in comment
                // fields take the returned comment; other fields change only when the returned
                // dictionary contains their name, otherwise they keep their current value.
                foreach (Property property in destItem.Properties)
                {
                    string origname = property.GetOrigName(destItem.List.Guid);
                    if (origname.Contains("_CheckinComment"))
                    {
                        property.Value = newItemMetadata.CheckInComment;
                        continue;
                    }
                    object value;
                    if (newItemMetadata.Properties.TryGetValue(origname, out value))
                    {
                        property.Value = value;
                    }
                }
                returnItem.Version = newItemMetadata.VersionNumber;
                returnItem.Id = newItemMetadata.ItemId.ToString();
                returnItem.Url = newItemMetadata.ItemUrl;

                // Comments are created only for modern pages that have at least one comment, and
                // not when a version document is being uploaded.
                if (destItem._ismodernpage && destItem._pagecomment.Count() > 0 && !isverDoc)
                {
                    try
                    {
                        Log.WriteLine(LogLevel.Warning, "SPRemoteContentManager.Helper", "Creating ModernPage Comments");
                        List<InfoItem> pageComments = destItem._pagecomment;
                        // Top-level comments have ParentCommentId 0. Convert.ToInt32 turns a null
                        // value into 0, so a comment without a parent id also counts as top level.
                        List<InfoItem> mainComments = pageComments.Where(p => Convert.ToInt32(p.Properties.GetPropertyValueByName("ParentCommentId")) == 0).ToList();
                        // Everything that is not top level is treated as a reply at some depth.
                        IEnumerable<InfoItem> replyComments = pageComments.Except(mainComments);
                        string parentUrl = destItem._parentUrl;
                        // One authenticated context and one form digest are obtained up front and
                        // reused for every comment request on this page.
                        ClientContext clientContext = Admin.GetAuthenticatedClientContext(parentUrl);
                        string digest = clientContext.GetFormDigestDirect().DigestValue;
                        foreach (InfoItem mainComment in mainComments)
                        {
                            // With parent id 0, CreateComment posts to the item's Comments
                            // collection rather than to a replies collection.
                            int parentCommentId = 0;
                            object commentId = mainComment.Properties.GetPropertyValueByName("CommentId");
                            List<InfoItem> directReplies = replyComments.Where(p => Convert.ToInt32(p.Properties.GetPropertyValueByName("ParentCommentId")) == Convert.ToInt32(commentId)).ToList();
                            // Direct replies match the source CommentId;
                            // GetAllCommentReplyByMainComment then adds the deeper levels below
                            // them.
                            List<InfoItem> allReplies = GetAllCommentReplyByMainComment(directReplies, replyComments.ToList());
                            string result = CreateComment(clientContext, parentUrl, digest, mainComment, returnItem.Id, parentCommentId);
                            // A null result means CreateComment caught an exception; the comment
                            // is skipped and its replies are not posted.
                            if (result != null)
                            {
                                JObject resultJson = JObject.Parse(result);
                                // The REST response reports failure through an "odata.error"
                                // object rather than by throwing.
                                JToken error = resultJson["odata.error"];
                                if (error != null)
                                {
                                    string errorCode = error["code"]?.ToString();
                                    string errorMessage = "Failed to create comment on page with errorcode '" + errorCode + "'.";
                                    if (errorCode.Equals("TextTooLong", StringComparison.OrdinalIgnoreCase))
                                    {
                                        errorMessage += "\n Only 2000 character is supported.";
                                    }
                                    // The exception is built only to carry the message into the
                                    // log; it is not thrown, so the loop moves on to the next
                                    // top-level comment.
                                    Exception commentException = new Exception(errorMessage);
                                    Log.WriteLine(LogLevel.Warning, "SPRemoteContentManager.Helper", "Unable to create comment.", commentException);
                                }
                                else if (allReplies.Count() > 0)
                                {
                                    try
                                    {
                                        // The new comment's server id becomes the parent for every
                                        // reply. Replies at all depths are therefore posted
                                        // directly under the new top-level comment, one level
                                        // deep. If reading the id throws, the catch continues with
                                        // the next main comment and the replies are not posted.
                                        int.TryParse(resultJson["id"].ToString(), out parentCommentId);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    foreach (InfoItem reply in allReplies)
                                    {
                                        CreateComment(clientContext, parentUrl, digest, reply, returnItem.Id, parentCommentId);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception commentsException)
                    {
                        // A failure anywhere in the comment phase is logged as a warning only; the
                        // upload itself still counts as successful.
                        Log.WriteLine(LogLevel.Warning, "SPRemoteContentManager.Helper", "Failed to set ModernPage comment", commentsException);
                    }
                }

                uploadedversio += 1;
                // Success or failure is judged solely by whether the returned item id is "0".
                Log.WriteLine("SPRemoteHandler", "{2} to Upload Document from '{0}' to '{1}'.", sourceItem.Url, destItem.Url, returnItem.Id != "0" ? "Succeeded" : "Failed");
                if (ExecutionReport != null)
                {
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "{2} to Upload Document from '{0}' to '{1}'.", sourceItem.Url, destItem.Url, returnItem.Id != "0" ? "Succeeded" : "Failed");
                }
                Log.WriteLine("SPremoteHandler-SafeLog", "{0} to Upload Document.", returnItem.Id != "0" ? "Succeeded" : "Failed");
                returnValue = returnItem;
            }
            catch (Exception ex)
            {
                // The caught exception is wrapped. A TalnelioException keeps its own ErrorInfo;
                // any other exception gets a fresh ErrorInfo with a fixed code. Both carry the
                // serialized version count as XML data.
                SPS2003UploadDocumentErrorData errorInfoData = new SPS2003UploadDocumentErrorData()
                {
                    DocumentVersions = uploadedversio
                };
                ErrorInfo errInfo = new ErrorInfo() { ErrorCode = 131072 };
                if (ex is TalnelioException)
                {
                    errInfo = ((TalnelioException)ex).ErrorInfo;
                }
                errInfo.ErrorXmlData = errorInfoData.Serialize();
                Log.WriteLine("SPremoteHandler-SafeLog", "Failed to Upload Document");
                Log.WriteLine("SPRemoteHandler", "Failed to Upload Document", ex);
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex, errInfo, "Failed to Upload Document '{0}' to '{1}'!", sourceItem == null ? "UNKNOWN sourceItem" : sourceItem.Url, destItem.Url, ex);
            }
            finally
            {
                // Deletes only the downloaded temp file, including after the early zero-byte
                // return or a thrown error. A failed delete is logged at debug level and does not
                // affect the result.
                if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch (Exception exception)
                    {
                        LogWriteLine(LogLevel.Debug, "Failed to delete temp file '{0}'", tempFileName, exception);
                    }
                }
            }
            Log.WriteLine(LogLevel.Trace, "SPremoteHandler-SafeLog", "Finished Uploading Document");
            Log.WriteLine(LogLevel.Trace, "SPRemoteHandler", "Finished Uploading Document: {0}", destItem.Url);
            if (ExecutionReport != null)
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Finished Uploading Document: {0}", destItem.Url);
            }
            Log.WriteStatLine("[PerfLog]: UploadDocument End");
            return returnValue;
        }

        /// <summary>
        /// Gathers the reply tree below the given replies, depth first. For example, reply A
        /// (CommentId 2) with child B (ParentCommentId 2), and B with child C (ParentCommentId 5 =
        /// B's id): passing [A] returns [A, B, C]. Each call returns its input first, then appends,
        /// per input reply, the recursive results for that reply's children found in commentreply.
        /// </summary>
        private List<InfoItem> GetAllCommentReplyByMainComment(List<InfoItem> replycomment, List<InfoItem> commentreply)
        {
            List<InfoItem> parentcomment = new List<InfoItem>();
            parentcomment.AddRange(replycomment);
            if (replycomment != null)
            {
                try
                {
                    foreach (var id in replycomment.Select(p => p.Properties.GetPropertyValueByName("CommentId")))
                    {
                        var subcomments = commentreply.Where(p => Convert.ToInt32(p.Properties.GetPropertyValueByName("ParentCommentId")) == Convert.ToInt32(id)).ToList();
                        if (subcomments.Count > 0)
                        {
                            parentcomment.AddRange(GetAllCommentReplyByMainComment(subcomments, commentreply));
                        }
                    }
                }
                catch (Exception exp)
                {
                    Log.WriteLine(LogLevel.Error, "SPremoteHandler-SafeLog", "Fail to get sub comments");
                }
            }
            return parentcomment;
        }

        /// <summary>
        /// Cost equals the file size in bytes, unchanged.
        /// </summary>
        private static long GetCostFromSize(long fileSize)
        {
            return fileSize;
        }

        /// <summary>
        /// Maps a login name to a display name. On first use, loads every user of the context's
        /// site into the static _siteUsers dictionary keyed by login name. That dictionary is
        /// shared by all calls and instances and is not refreshed here, so later calls for other
        /// sites reuse the first site's users.
        /// </summary>
        private static string GetUserNameFormLoginName(ClientContext clientContext, string loginname)
        {
            string sfirstname = string.Empty;
            try
            {
                if (_siteUsers == null)
                {
                    var users = clientContext.Web.SiteUsers;
                    clientContext.Load(users);
                    clientContext.ExecuteQuery();
                    _siteUsers = new Dictionary<string, string>();
                    foreach (var user in users)
                    {
                        var userCurrent = (Principal)user;
                        var userId = userCurrent.LoginName;
                        var firstName = userCurrent.Title;
                        // Users without a Title are stored under their login name with its first
                        // 18 characters removed.
                        if (string.IsNullOrEmpty(firstName))
                        {
                            firstName = userId.Remove(0, 18);
                        }

                        _siteUsers.Add(userId, firstName);
                    }
                }
                // A login name that is not cached throws KeyNotFoundException. The catch then
                // returns the login name with its first 18 characters removed; a login shorter
                // than that makes Remove throw to the caller.
                sfirstname = _siteUsers[loginname];
            }
            catch (Exception)
            {
                sfirstname = loginname.Remove(0, 18);
            }

            return sfirstname;
        }

        /// <summary>
        /// Posts one comment or reply to a page in the site's SitePages list. Returns the raw
        /// response body, an empty string when the site has no SitePages list, or null when any
        /// step throws.
        /// </summary>
        private static string CreateComment(ClientContext clientContext, string baseUrl, string digest, InfoItem comment, string itemId, int ParentCommentId)
        {

            try
            {
                var testusers = clientContext.Web.SiteUsers;
                var listt = clientContext.Web.Lists;
                clientContext.Load(listt);
                clientContext.Load(testusers);
                clientContext.ExecuteQuery();



                // The comments endpoint is addressed through the SitePages list id, so itemId must
                // identify an item in that list.
                var pageslist = listt.FirstOrDefault(x => x.EntityTypeName == "SitePages");
                if (pageslist == null)
                {
                    return string.Empty;
                }
                var pageslistId = pageslist.Id;
                var restClient = new RestClient($"{baseUrl }/_api/");

                string requestUrl = string.Empty;
                // Parent id 0 targets the item's Comments collection; any other value targets that
                // comment's replies. For example, parent 12 on item 7 gives
                // web/lists('{guid}')/items(7)/Comments(12)/replies; the tripled braces in the
                // format string put literal braces around the GUID.
                if (ParentCommentId == 0)
                {
                    requestUrl = string.Format("web/lists('{{{0}}}')/items({1})/Comments", pageslistId, itemId);
                }
                else
                {
                    requestUrl = string.Format("web/lists('{{{0}}}')/items({1})/Comments({2})/replies", pageslistId, itemId, ParentCommentId);
                }
                var restRequest = new RestRequest(requestUrl, Method.POST);
                restRequest.AddHeader("Accept", "application/json");
                restRequest.AddHeader("Content-Type", "application/json;odata=verbose");
                // The form digest obtained by the caller is sent with each POST.
                restRequest.AddHeader("X-RequestDigest", digest);

                // Authenticates with a bearer token when Azure authentication is enabled,
                // otherwise with the admin's cookie container for the site.
                if (Options.OptionUseAzureAuthentication)
                {
                    restClient.AddDefaultHeader("Authorization", $"Bearer {Admin.getAccessToken(baseUrl)}");
                }
                else
                {
                    restClient.CookieContainer = Admin.GetAuthenticationCookieContainder(baseUrl);

                }
                // The comment text may be stored under either "Body" or "body".
                var message = comment.Properties.GetPropertyValueByName("Body");

                if (message == null)
                    message = comment.Properties.GetPropertyValueByName("body");
                // A missing Author makes ToString throw, which the outer catch turns into a null
                // result. If the name lookup fails, the raw login name is kept.
                var usersorgname = comment.Properties.GetPropertyValueByName("Author").ToString();
                try
                {
                    usersorgname = GetUserNameFormLoginName(clientContext, usersorgname);
                    usersorgname = usersorgname.Replace(@"\", "/");
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, "SPRemoteContentManager.Helper", "Failed to resolved user using loginName '{0}'", usersorgname, ex);
                }
                var createddate = comment.Properties.GetPropertyValueByName("Created");
                // The stored creation time is treated as UTC and converted to the site's local
                // time.
                createddate = O365DateTimeUtil.ConvertFromUTCToLocal(clientContext, (DateTime)createddate);

                // Since the comment is posted under the calling account, a gray footer with the
                // original creation date and author (both HTML-encoded) is appended to the text.
                var finalMessage = "<div style=\"font-size:11px; color: gray;\">" + "Created Date: " + WebUtility.HtmlEncode(Convert.ToString(createddate)) + "<br>" + "Created By: " + WebUtility.HtmlEncode(usersorgname) + "</div>";
                message = (message + finalMessage);
                // Single quotes become the HTML entity &#x27; before the text is placed in the
                // JSON body.
                message = message.ToString().Replace("'", "&#x27;");
                // The verbose OData body must carry the comment entity type in __metadata
                // alongside the text.
                string commentBody = new JObject
                {
                    ["__metadata"] = new JObject { ["type"] = "Microsoft.SharePoint.Comments.comment" },
                    ["text"] = message.ToString()
                }.ToString(Newtonsoft.Json.Formatting.None);
                if (ParentCommentId == 0)
                {
                    restRequest.AddParameter("application/json;odata=verbose", commentBody, ParameterType.RequestBody);
                }
                else
                {
                    restRequest.AddParameter("application/json;odata=verbose", commentBody, ParameterType.RequestBody);
                }
                // RestSharp's Execute returns HTTP error responses as content rather than
                // throwing, so error bodies reach the caller's odata.error check.
                return restClient.Execute(restRequest).Content;
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, "SPRemoteContentManager.Helper", "Failed to set ModernPage comment for item{0}", itemId);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Makes the list inherit permissions from its parent web again. It either returns true or
        /// logs the failure and rethrows; it never returns false.
        /// </summary>
        public bool ResetListRoleInheritance(string siteUrl, Guid listId)
        {
            try
            {
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                clientContext.Web.Lists.GetById(listId).ResetRoleInheritance();
                clientContext.ExecuteQueryWithIncrementalRetry();

                return true;
            }
            catch (Exception exception)
            {
                LogWriteLine("Failed to reset Role Inheritance for in List '{0}' in Site '{1}'", listId, siteUrl, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Same contract as the list variant, applied to the web at siteUrl.
        /// </summary>
        public bool ResetSiteRoleInheritance(string siteUrl)
        {
            try
            {
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                clientContext.Web.ResetRoleInheritance();
                clientContext.ExecuteQueryWithIncrementalRetry();

                return true;
            }
            catch (Exception exception)
            {
                LogWriteLine("Failed to reset Role Inheritance for Site '{0}'", siteUrl, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Loads the item first so that a missing item fails before inheritance is reset; the reset
        /// then runs as a second round trip. Returns true, or logs and rethrows.
        /// </summary>
        public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, Int32 itemId)
        {
            try
            {
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                var item = clientContext.Web.Lists.GetById(listId).GetItemById(itemId);
                clientContext.Load(item);
                clientContext.ExecuteQueryWithIncrementalRetry();
                if (item == null)
                    throw new NullReferenceException(string.Format("Item '{0}' in List '{1}' in Web '{2}'", itemId, listId, siteUrl));
                item.ResetRoleInheritance();
                clientContext.ExecuteQueryWithIncrementalRetry();

                return true;
            }
            catch (Exception exception)
            {
                LogWriteLine("Failed to reset Role Inheritance for Item '{0}' in List '{1}' in Site '{2}'", itemId, listId, siteUrl, exception);
                throw exception;
            }
        }
    }
}
