/*
 * Static helpers over the SharePoint client object model that check whether files and folders
 * exist, create lists and list items, move and rename items, resolve files from absolute URLs and
 * upload a document and read back its size. Most methods take a caller's ClientContext; the two
 * existence checks build their own through Admin.GetAuthenticatedClientContext. Work is sent to
 * the server only on ExecuteQuery or ExecuteQueryWithIncrementalRetry, so methods that end with
 * Update (CreateListItem, MoveFileOrFolderToDifferentUrl, ValidateUpdateListItem) leave that
 * change queued for the caller to execute. Absolute URLs become server-relative paths by cutting
 * off the site URL prefix.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.DocumentSet;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.Globalization;
using Talnelio.Common.SPS2007Handler;
using Talnelio.O365.Utils;

namespace Talnelio.Common.SPRemoteHandler
{
    public static class ClientContextHandler
    {
        public static void PromotionDemotion(ClientRuntimeContext ctx, List list, bool enable)
        {
        }

        public static void UpdateItem(this ListItem listItem, bool overwrite = false)
        {
            listItem.Update();
        }

        /// <summary>
        /// The server-relative path is url with the siteUrl prefix cut off: a 20-character siteUrl
        /// and a 35-character url give Substring(20, 15), the last 15 characters. url must start
        /// with siteUrl; a shorter url makes Substring throw, and that exception, like a missing
        /// file or a failed login, ends in false.
        /// </summary>
        public static bool IsFileExist(string siteUrl, string url)
        {
            try
            {
                var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                var web = ctx.Web;

                var serverUrl = url.Substring(siteUrl.Length, (url.Length - siteUrl.Length));

                var file = web.GetFileByServerRelativeUrl(serverUrl);
                ctx.Load(file, f => f.ListItemAllFields);
                ctx.ExecuteQuery();

                // Only a file that comes back with a list item whose Id is positive counts as
                // existing.
                if (file.ListItemAllFields.Id > 0)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The folder path is the AbsolutePath of the full URL, the part after the host. A
        /// successful query means the folder exists; a malformed folderUrl, a missing folder or any
        /// other failure returns false.
        /// </summary>
        public static bool IsFolderExist(string siteUrl, string folderUrl)
        {
            try
            {
                var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                var web = ctx.Web;

                var originFolderUri = new Uri(folderUrl);

                var folder = web.GetFolderByServerRelativeUrl(originFolderUri.AbsolutePath);
                ctx.Load(folder);
                ctx.ExecuteQuery();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The item is added under a new GUID as its leaf name, and FileLeafRef is then set to
        /// itemName in the same queued update. Nothing reaches the server until the caller executes
        /// the context.
        /// </summary>
        public static Microsoft.SharePoint.Client.ListItem CreateListItem(List spList,
            ClientContext clientContext,
            string parentFolderUrl,
            String itemName,
            FileSystemObjectType objType)
        {
            ListItemCreationInformation listItemCreationInfo = new ListItemCreationInformation();
            listItemCreationInfo.FolderUrl = parentFolderUrl;
            listItemCreationInfo.LeafName = Guid.NewGuid().ToString();
            listItemCreationInfo.UnderlyingObjectType = objType;
            var item = spList.AddItem(listItemCreationInfo);
            item["FileLeafRef"] = itemName;
            item.UpdateItem();

            return item;
        }

        /// <summary>
        /// Cuts the parent site URL off item.Url, as in IsFileExist, and returns an unloaded File
        /// proxy without a server round trip.
        /// </summary>
        public static Microsoft.SharePoint.Client.File GetSPItemFile(Talnelio.Common.SPS2003Handler.Item item, Web spWeb)
        {
            string serverRelativeUrl = item.Url.Substring(item.List.ParentSite.Url.Length,
                item.Url.Length - item.List.ParentSite.Url.Length);
            return spWeb.GetFileByServerRelativeUrl(serverRelativeUrl);
        }

        /// <summary>
        /// Only the first template whose Name matches templateName, case-insensitively under the
        /// invariant culture, supplies the feature id, template type and title. customListTemplates
        /// must already be loaded, because enumerating an unloaded client collection throws. The
        /// list is created on the retrying query and its Id is returned.
        /// </summary>
        public static Guid CreateListFromListTemplate(
           String title, String templateName, Microsoft.SharePoint.Client.ClientContext clientContext, Microsoft.SharePoint.Client.Web spWeb,
           ListTemplateCollection customListTemplates)
        {
            Microsoft.SharePoint.Client.ListCreationInformation listCreationInfo = new Microsoft.SharePoint.Client.ListCreationInformation();
            foreach (ListTemplate template in customListTemplates)
            {
                if (String.Compare(template.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                {
                    listCreationInfo.TemplateFeatureId = template.FeatureId;
                    listCreationInfo.TemplateType = template.ListTemplateTypeKind;
                    listCreationInfo.Title = title;
                    break;
                }
            }

            Microsoft.SharePoint.Client.List spList = spWeb.Lists.Add(listCreationInfo);
            clientContext.Load(spList, l => l.Id);
            clientContext.ExecuteQueryWithIncrementalRetry();

            return spList.Id;
        }

        /// <summary>
        /// Files get a MoveTo with MoveOperations.None, so no overwrite flag is set; folders skip
        /// the move and are only renamed.
        /// </summary>
        public static void MoveFileOrFolderToDifferentUrl(ClientContext clientContext,
            RenameFileOrFolderRequest renameRequest, String newItemUrl, string newItemName, Microsoft.SharePoint.Client.ListItem spItem)
        {
            if (renameRequest.TypeFileOrFolder == TSPFileSystemObjectType.File)
            {
                spItem.File.MoveTo(newItemUrl, Microsoft.SharePoint.Client.MoveOperations.None);
            }

            // This query sends the queued MoveTo and the field load together in one round trip.
            clientContext.Load(spItem, item => item["DisplayName"], item => item["FileLeafRef"]);
            clientContext.ExecuteQueryWithIncrementalRetry();

            // Update Title & FileLeafRef
            spItem["FileLeafRef"] = newItemName;
            spItem["Title"] = newItemName;
            spItem.Update();
        }

        /// <summary>
        /// Same prefix cut as GetSPItemFile; fileUrl must start with siteUrl or Substring throws.
        /// </summary>
        public static Microsoft.SharePoint.Client.File GetFile(string siteUrl, string fileUrl, Web spWeb)
        {
            string serverRelativeUrl = fileUrl.Substring(siteUrl.Length,
        fileUrl.Length - siteUrl.Length);
            return spWeb.GetFileByServerRelativeUrl(serverRelativeUrl);
        }

        /// <summary>
        /// The file goes up through UploadDocumentFPSE, which returns the file's URL and the
        /// document id. The list's properties plus vti_filesize are then filled from that URL, and
        /// the size is parsed into uploadedFileSize.
        /// </summary>
        public static Microsoft.SharePoint.Client.ListItem UploadDocUsingClientContext(String sourceBinaryFilePath,
            ClientContext clientContext,
            MSOList spList,
            UploadDocumentRequest uploadMessage,
            String sourceEcmType,
            ListItem destItem,
            out int docId,
            out long uploadedFileSize,
            string filename)
        {
            uploadedFileSize = 0;

            string fileVermeerUrl = Talnelio.Common.RemoteUtils.SPSRemoteUtils.UploadDocumentFPSE(sourceBinaryFilePath,
                destItem,
                false,
                uploadMessage.MaximumUploadTime,
                sourceEcmType,
                out docId);

            // Each list property is cloned into a new collection, then the two vti_ entries are
            // appended so the extraction step has slots for them.
            PropertyCollection propertyCollection = new PropertyCollection(spList.Properties.Count + 1);
            for (int i = 0; i < spList.Properties.Count; i++)
            {
                Property property = spList.Properties[i].Clone() as Property;
                propertyCollection.Add(property);
            }

            propertyCollection.Add(new Property(
              "vti_sourcecontrolversion", "vti_sourcecontrolversion", PropertyType.Text, null));
            propertyCollection.Add(new Property(
                "vti_filesize", "vti_filesize", PropertyType.Text, null));

            // A numeric locale such as "1033" becomes 1033; a non-numeric one leaves localeInt at
            // 0.
            int localeInt = 0;
            int.TryParse(spList.RegionalSettings.Locale, out localeInt);

            if (Talnelio.Common.RemoteUtils.SPSRemoteUtils.ExtractPropertiesFromVermeerRPC(fileVermeerUrl, ref propertyCollection, localeInt,
                     spList.RegionalSettings.TimeZoneId))
            {
                Property vtiFileSizeProperty = propertyCollection.GetPropertyByName("vti_filesize", true);
                // uploadedFileSize stays 0 if extraction fails, the property is absent or its
                // value does not parse as a long.
                if (vtiFileSizeProperty != null)
                    long.TryParse(vtiFileSizeProperty.Value.ToString(), out uploadedFileSize);
            }

            return null;
        }

        /// <summary>
        /// Thin wrapper; the client call is queued and runs on the caller's next ExecuteQuery.
        /// </summary>
        public static void ValidateUpdateListItem(ListItem item, List<ListItemFormUpdateValue> formValues, bool bNewDocumentUpdate, string checkInComment)
        {
            item.ValidateUpdateListItem(formValues, bNewDocumentUpdate, checkInComment);
        }
    }
}
