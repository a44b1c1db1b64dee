/*
 * Static helpers that run SharePoint client-object-model operations: existence checks for files,
 * lists and folders, folder and item creation, list creation from a custom template, file and
 * folder moves, document upload with metadata and check-in, and a tenant-wide scan of site
 * collections. The existence checks and the site scan build their own authenticated context from a
 * URL and execute at once, and the checks turn any exception into false. The other methods work on
 * a context or objects the caller passes in, and several of them only queue changes, so the caller
 * must execute the context before those changes take effect. Creation and upload turn an absolute
 * folder URL into a server-relative path by splitting it on the host authority.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using Talnelio.SP2013Online.Utils;
using Talnelio.Common.SPS2007Handler;
using ListTemplate = Microsoft.SharePoint.Client.ListTemplate;
using Item = Talnelio.Common.SPS2003Handler.Item;
using List = Microsoft.SharePoint.Client.List;
using File = Microsoft.SharePoint.Client.File;
using Folder = Microsoft.SharePoint.Client.Folder;
using MSOList = Microsoft.SharePoint.Client.List;
using ListItem = Microsoft.SharePoint.Client.ListItem;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public static class ClientContextHandler
    {
        /// <summary>
        /// Assigns enable straight to ParserDisabled, so passing true turns the list's document
        /// parser off. The change is sent by this method's own ExecuteQuery on ctx, which also
        /// sends anything already queued on that context.
        /// </summary>
        public static void PromotionDemotion(ClientRuntimeContext ctx, List list, bool enable)
        {
            list.ParserDisabled = enable;
            list.Update();
            ctx.ExecuteQuery();
        }

        /// <summary>
        /// Extension used by the creation paths here: overwrite selects UpdateOverwriteVersion,
        /// which updates without creating a new version, and otherwise a plain Update runs. Either
        /// call is only queued until the context executes.
        /// </summary>
        public static void UpdateItem(this ListItem listItem, bool overwrite = false)
        {
            if (overwrite)
                listItem.UpdateOverwriteVersion();
            else
                listItem.Update();
        }

        /// <summary>
        /// A file counts as existing when its list item resolves to an Id above zero. Any failure,
        /// including authentication or a URL the web cannot resolve, gives false instead of an
        /// exception, and every call builds a new authenticated context.
        /// </summary>
        public static bool IsFileExist(string siteUrl, string url)
        {
            try
            {
                ClientContext ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                File file = ctx.Web.GetFileByUrl(url);
                ctx.Load(file, f => f.ListItemAllFields);
                ctx.ExecuteQuery();
                return file.ListItemAllFields.Id > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the web holds a list at this URL (absolute or server relative).
        /// </summary>
        public static bool IsListExist(string siteUrl, string listUrl)
        {
            try
            {
                ClientContext ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                var list = ctx.Web.GetList(listUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(listUrl).AbsolutePath : listUrl);
                ctx.Load(list, l => l.Id);
                ctx.ExecuteQuery();
                // Only a non-empty Id counts as found, and errors raised by the query fall into
                // the catch and also give false.
                return list.Id != Guid.Empty;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// folderUrl must be absolute, because a relative string makes the Uri constructor throw
        /// and the method returns false. Only the path part is used, so the host in folderUrl is
        /// never compared with siteUrl.
        /// </summary>
        public static bool IsFolderExist(string siteUrl, string folderUrl)
        {
            try
            {

                ClientContext ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                var web = ctx.Web;
                var uri = new Uri(folderUrl);
                Folder folder = web.GetFolderByServerRelativeUrl(uri.AbsolutePath);
                ctx.Load(folder, f => f.Exists);
                ctx.ExecuteQuery();
                return folder.Exists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Queues creation of a folder, or of an item of another type, named itemName under
        /// parentFolderUrl, and returns the pending ListItem. Apart from the parent-folder lookup
        /// nothing is executed here, so the caller must execute clientContext before the item
        /// exists or its Id can be read.
        /// </summary>
        public static ListItem CreateListItem(List spList, ClientContext clientContext, string parentFolderUrl, string itemName, FileSystemObjectType objType)
        {

            if (objType == FileSystemObjectType.Folder)
            {
                var spHost = new Uri(parentFolderUrl).Authority;
                var urlParts = parentFolderUrl.Split(new[] { "/" + spHost + "/" }, StringSplitOptions.None);
                var folderUrl = "/" + urlParts[1];
                var parentFolder = clientContext.Web.GetFolderByServerRelativePath(ResourcePath.FromDecodedUrl(folderUrl));

                // Executing here makes a missing parent folder throw at this point, before the new
                // folder is added.
                clientContext.Load(parentFolder);
                clientContext.ExecuteQueryWithIncrementalRetry();



                Microsoft.SharePoint.Client.Folder folder = parentFolder.Folders.Add(itemName);

                clientContext.Load(folder.ListItemAllFields);
                // The new folder's list item is loaded, its FileLeafRef is set to the same name,
                // and the update is queued through the UpdateItem extension.
                folder.ListItemAllFields["FileLeafRef"] = itemName;
                folder.ListItemAllFields.UpdateItem();
                return folder.ListItemAllFields;

            }

            // For types other than Folder the item is created under a random GUID leaf name and
            // then renamed to itemName through FileLeafRef in the same pending batch.
            var itemCreateInfo = new ListItemCreationInformation
            {
                FolderUrl = parentFolderUrl,
                LeafName = Guid.NewGuid().ToString(),
                UnderlyingObjectType = objType
            };
            var listItem = spList.AddItem(itemCreateInfo);
            listItem["FileLeafRef"] = itemName;
            listItem.UpdateItem();
            return listItem;

        }

        /// <summary>
        /// Returns an unloaded File proxy for item.Url; no request goes out until a later load and
        /// execute.
        /// </summary>
        public static File GetSPItemFile(Item item, Web spWeb)
        {
            return spWeb.GetFileByUrl(item.Url);
        }

        /// <summary>
        /// customListTemplates must already be loaded, since it is enumerated here. Names match
        /// case-insensitively under the invariant culture and the first match wins. With no match
        /// no list is created and Guid.Empty is returned; with a match the list is created and its
        /// Id is fetched in one execute.
        /// </summary>
        public static Guid CreateListFromListTemplate(string title, string templateName, ClientContext clientContext, Web spWeb, ListTemplateCollection customListTemplates)
        {
            var listInfo = new ListCreationInformation();
            foreach (var listTemplate in customListTemplates)
            {
                if (String.Compare(listTemplate.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                {
                    listInfo.ListTemplate = listTemplate;
                    listInfo.Title = title;
                    break;
                }
            }
            if (listInfo.ListTemplate != null)
            {
                List newList = spWeb.Lists.Add(listInfo);
                clientContext.Load(newList, l => l.Id);
                clientContext.ExecuteQueryWithIncrementalRetry();
                return newList.Id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Only queues a move to newItemUrl, choosing the file or folder call from the request's
        /// type; for any other type nothing happens. The caller must execute clientContext for the
        /// move to run.
        /// </summary>
        public static void MoveFileOrFolderToDifferentUrl(ClientContext clientContext, RenameFileOrFolderRequest renameRequest, string newItemUrl, string newItemName, ListItem spItem)
        {
            if (renameRequest.TypeFileOrFolder == TSPFileSystemObjectType.File)
            {
                spItem.File.MoveToUsingPath(ResourcePath.FromDecodedUrl(newItemUrl), MoveOperations.None);               
            }
            else if (renameRequest.TypeFileOrFolder == TSPFileSystemObjectType.Folder)
            {
               
                spItem.Folder.MoveToUsingPath(ResourcePath.FromDecodedUrl(newItemUrl));
                
            }
        }

        /// <summary>
        /// Returns an unloaded file proxy, resolved by fileUrl on spWeb alone.
        /// </summary>
        public static File GetFile(string siteUrl, string fileUrl, Web spWeb)
        {
            return spWeb.GetFileByUrl(fileUrl);
        }

        /// <summary>
        /// Uploads a local file into destItem's folder, copies destItem's required, writable
        /// properties onto the new item, overwrites the current version and checks in with the
        /// request's comment. docId gets the item's Id and uploadedFileSize the uploaded length.
        /// Files up to 10 MB are sent in one request; larger ones go through StartUpload,
        /// ContinueUpload and FinishUpload in 10 MB blocks.
        /// </summary>
        public static ListItem UploadDocUsingClientContext(string sourceBinaryFilePath, ClientContext clientContext,
            MSOList spList, UploadDocumentRequest uploadMessage, string sourceEcmType, Talnelio.Common.SPS2003Handler.ListItem destItem,
            out int docId, out long uploadedFileSize, string fileName)
        {
            try
            {
                docId = 0;
                uploadedFileSize = 0;
                // 10485760 is 10 × 1024 × 1024 bytes. It is both the size limit for a single
                // request and the block size for chunked upload.
                int MAX_FILE_SIZE = 10485760; //10MB


                var spHost = new Uri(destItem.Url).Authority;
                // Uses the same host-split conversion as CreateListItem, but the authority comes
                // from destItem.Url and is applied to destItem.FolderUrl, so both URLs must share
                // a host.
                var urlParts = destItem.FolderUrl.Split(new[] { "/" + spHost + "/" }, StringSplitOptions.None);
                var folderUrl = "/" + urlParts[1];
                var spFolder =
                 clientContext.Web.GetFolderByServerRelativePath(ResourcePath.FromDecodedUrl(folderUrl));
                clientContext.Load(spFolder);
                clientContext.ExecuteQueryWithIncrementalRetry();

                File newFile = new File(clientContext, null);
                long fileSizeBytes = new FileInfo(sourceBinaryFilePath).Length;
                // A file of exactly 10485760 bytes still takes the single-request path.
                if (fileSizeBytes <= MAX_FILE_SIZE)
                {
                    // use regular upload

                    using (var fsName = new System.IO.FileStream(sourceBinaryFilePath, System.IO.FileMode.Open))
                    {
                        // The stream stays open inside the using because ContentStream is only
                        // read when the query executes at the end of this block. Overwrite
                        // replaces an existing file of the same name.
                        var newFileInfo = new FileCreationInformation
                        {
                            Overwrite = true,
                            ContentStream = fsName,
                            Url = fileName
                        };

                        newFile = spFolder.Files.Add(newFileInfo);

                        // Check-out, property writes, the overwrite update and the check-in are
                        // all queued and then sent in order by the single execute below.
                        newFile.CheckOut();

                        // Only properties marked Required and not ReadOnly are copied, and their
                        // values are assigned as destItem holds them.
                        foreach (var p in destItem.Properties.Where(x => x.Required && !x.ReadOnly))
                        {
                            newFile.ListItemAllFields[p.Name] = p.Value;
                        }

                        newFile.ListItemAllFields.UpdateOverwriteVersion();
                        newFile.CheckIn(uploadMessage.Metadata.CheckInComment, CheckinType.OverwriteCheckIn);
                        var item = newFile.ListItemAllFields;
                        newFile.Update();
                        clientContext.Load(item);
                        // Length is loaded explicitly so that uploadedFileSize reports the size
                        // the server stored.
                        clientContext.Load(newFile, s => s.Length);
                        clientContext.ExecuteQueryWithIncrementalRetry();

                        docId = item.Id;
                        uploadedFileSize = newFile.Length;
                        return item;
                    }
                }

                else
                {
                    // use large file upload
                    int blockSize = MAX_FILE_SIZE;
                    // A single upload id ties the Start, Continue and Finish calls together.
                    // offset carries the position the server reports after each call into the next
                    // call.
                    Guid uploadId = Guid.NewGuid();
                    using (BinaryReader br = new BinaryReader(
                    System.IO.File.Open(sourceBinaryFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        byte[] buffer = new byte[blockSize];
                        byte[] blockCF = null;

                        long offset = 0;
                        long bytesUploaded = 0;
                        int read;
                        bool first = true;
                        bool last = false;

                        while ((read = br.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            bytesUploaded += read;

                            // The last block is found when the running total reaches the measured
                            // length. Only that block is copied into an array of the right size,
                            // because the shared buffer still holds old bytes past read. A
                            // 26214400-byte file reads 10485760, 10485760 and 5242880 bytes: the
                            // first block starts the upload, the second continues it to offset
                            // 20971520, and the third finishes it with a 5242880-byte array.
                            if (bytesUploaded == fileSizeBytes)
                            {
                                last = true;
                                // Copy to a new buffer that has the correct size.
                                blockCF = new byte[read];
                                Array.Copy(buffer, 0, blockCF, 0, read);
                            }

                            // Every file on this path is larger than one block, so the first read
                            // cannot reach the measured length and this branch starts the session.
                            if ((first))
                            {
                                // An empty file is added first, and the first full buffer is sent
                                // with StartUpload in the same execute.
                                using (MemoryStream contentStream = new MemoryStream())
                                {
                                    var newFileInfo = new FileCreationInformation
                                    {
                                        Overwrite = true,
                                        ContentStream = contentStream,
                                        Url = fileName
                                    };

                                    newFile = spFolder.Files.Add(newFileInfo);

                                    using (MemoryStream ms = new MemoryStream(buffer))
                                    {
                                        ClientResult<long> bytesRead = newFile.StartUpload(uploadId, ms);
                                        clientContext.ExecuteQueryWithIncrementalRetry();
                                        offset = bytesRead.Value;
                                    }
                                    first = false;
                                }
                            }

                            else if (last)
                            {
                                // Is this the last block?
                                // Yes. Finish the upload.
                                using (MemoryStream ms = new MemoryStream(blockCF))
                                {
                                    // FinishUpload returns the completed file. It then goes
                                    // through the same check-out, property copy, overwrite update
                                    // and check-in as the small-file path, all sent in one
                                    // execute.
                                    newFile = newFile.FinishUpload(uploadId, offset, ms);
                                    newFile.CheckOut();
                                    foreach (var p in destItem.Properties.Where(x => x.Required && !x.ReadOnly))
                                    {
                                        newFile.ListItemAllFields[p.Name] = p.Value;
                                    }
                                    newFile.ListItemAllFields.UpdateOverwriteVersion();
                                    newFile.CheckIn(uploadMessage.Metadata.CheckInComment, CheckinType.OverwriteCheckIn);

                                    newFile.Update();

                                    var itemToUpdate = newFile.ListItemAllFields;
                                    clientContext.Load(itemToUpdate);
                                    clientContext.ExecuteQueryWithIncrementalRetry();
                                    docId = itemToUpdate.Id;
                                    // Here the reported size is the local byte count, not a length
                                    // loaded from the server.
                                    uploadedFileSize = bytesUploaded;
                                    return itemToUpdate;
                                }
                            }
                            else
                            {
                                // Middle blocks send the whole buffer and move offset to the
                                // position the server reports.
                                using (MemoryStream ms = new MemoryStream(buffer))
                                {
                                    // Not the first or the last block, call ContinueUpload.
                                    ClientResult<long> bytesRead = newFile.ContinueUpload(uploadId, offset, ms);
                                    clientContext.ExecuteQueryWithIncrementalRetry();
                                    offset = bytesRead.Value;
                                }
                            }
                        }
                    }
                    // Reached only if no read brought the total up to the measured length, so
                    // FinishUpload never ran; the source file is then deleted and null is
                    // returned. Both paths that succeed return earlier and leave the source file
                    // in place.
                    if (System.IO.File.Exists(sourceBinaryFilePath))
                        System.IO.File.Delete(sourceBinaryFilePath);
                    return null;
                }
            }

            catch (Exception)
            {
                // Rethrows the original exception unchanged; the out values were already set to
                // zero at the top of the try.
                throw;
            }

        }

        /// <summary>
        /// Queues the client-side ValidateUpdateListItem call with its two trailing flags fixed to
        /// false; the caller must execute the item's context for it to run.
        /// </summary>
        public static void ValidateUpdateListItem(ListItem item, List<ListItemFormUpdateValue> formValues,
            bool bNewDocumentUpdate, string checkInComment)
        {
            item.ValidateUpdateListItem(formValues, bNewDocumentUpdate, checkInComment, false, false);
        }

        /// <summary>
        /// Pages through the tenant's site collections through the admin context for
        /// virtualServerUrl. Each page starts at the previous NextStartIndex, and paging stops once
        /// that value is zero or below. The sites are then filtered after the context is disposed.
        /// </summary>
        public static List<object> GetAllSiteCollectionsProperties(string virtualServerUrl)
        {
            var coll = new List<SiteProperties>();
            var result = new List<object>();
            using (ClientContext ctx = Admin.GetAuthenticatedClientContext(virtualServerUrl))
            {
                int startIndex = 0;
                var tenant = new Tenant(ctx);
                do
                {
                    SPOSitePropertiesEnumerable spSites =
                        tenant.GetSitePropertiesFromSharePoint(startIndex.ToString(), false);
                    ctx.Load(spSites);
                    ctx.ExecuteQuery();
                    coll.AddRange(spSites);
                    startIndex = spSites.NextStartIndex;
                } while (startIndex > 0);
            }

            foreach (var siteElem in coll)
            {
                // A site is kept only if its Status is "Active", its Title is not empty, its
                // template is neither of the two excluded ones, and its first path segment is not
                // "portals/".
                if (siteElem.Status != "Active" || string.IsNullOrEmpty(siteElem.Title))
                    continue;
                if (siteElem.Template == "APPCATALOG#0")
                    continue;
                if (siteElem.Template == "POINTPUBLISHINGPERSONAL#0")
                    continue;
                var uri = new Uri(siteElem.Url);
                var resPortals = string.Empty;
                if (uri.Segments.Length >= 3)
                {
                    resPortals = uri.Segments[1];
                }
                if (resPortals == "portals/")
                    continue;
                result.Add(siteElem);
            }
            // The list holds the SiteProperties objects themselves, typed as object.
            return result;
        }
    }
}
