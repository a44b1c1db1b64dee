/*
 * Builds export items for LiveLink objects that point at other content (URL links, generations,
 * aliases and mail items), and supplies naming helpers for documents and rendition folders. Each
 * Create…Item method first waits out a pending pause and returns null when its export option is
 * off. Links, generations and aliases then become a Document when the matching "as files" option
 * is on, named uniquely in the parent with a configured extension; otherwise, and always for mail,
 * they become a DataItem named by the object id. The item is then filled from the LLValue record
 * and from further server calls. Generations and aliases look up the object named by OriginalID to
 * build a URL to it, and the rendition folder tree is shared state built lazily under
 * _renditionRootFolderLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using Talnelio.Common.EcmExporter;
using com.opentext.api;
using Newtonsoft.Json;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmLiveLinkExporter
{
	public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, EcmExporter.Interfaces.ISecurityExporter
    {
		/// <summary>
		/// Mirrors the parent folder's path beneath a single rendition root and returns the deepest
		/// mirrored folder, creating any missing level. Only folders created by this call are
		/// appended to subItems, so the caller must export what it receives. Folders made by
		/// earlier calls are reused through GetSubfolderByName and are not added again.
		/// </summary>
		private Folder GetOrCreateRenditionFolder(Folder parent, List<Item> subItems)
		{
			// Double-checked lock: the unlocked test skips locking once the root exists, and the
			// second test inside the lock stops two threads from both creating it. The root has no
			// parent, and its href is the server followed by the rendition folder name.
			if (_renditionRootFolder == null)
			{
				lock (_renditionRootFolderLock)
				{
					if (_renditionRootFolder == null)
					{
						_renditionRootFolder = new Folder(null, _renditionFolderName, _server + "/" + _renditionFolderName, LiveLinkPropertySets.FolderPropertySet);
						_renditionRootFolder.Exported = true;
						_renditionRootFolder.AddPropertyValue(LiveLinkProperties.ItemTypeTextProperty, "RenditionFolder");
						subItems.Add(_renditionRootFolder);
					}
				}
			}

			Folder currentParent = _renditionRootFolder;
			Folder result = null;

			// Split keeps empty entries, so a path with a leading, trailing or doubled '/' yields
			// empty-named segments that are looked up or created like any other. Split always
			// returns at least one element, so result is non-null on return.
			var folderNames = parent.Path.Split('/');
			// The walk holds the same lock as root creation, so concurrent callers cannot both
			// miss a subfolder and create duplicates at the same level.
			lock (_renditionRootFolderLock)
			{
				for (int i = 0; i < folderNames.Length; i++)
				{
					result = currentParent.GetSubfolderByName(folderNames[i]);
					if (result == null)
					{
						result = new Folder(currentParent, folderNames[i], currentParent.Href + @"/" + folderNames[i], LiveLinkPropertySets.FolderPropertySet);
						result.Exported = true;
						result.AddPropertyValue(LiveLinkProperties.ItemTypeTextProperty, "RenditionFolder");
						subItems.Add(result);
					}
					// Each level becomes the parent for the next segment; for a path "A/B" the
					// method returns root/A/B, creating root/A first if it is missing.
					currentParent = result;
				}
			}

			return result;
		}

		/// <summary>
		/// Replaces only the leading and trailing characters found in WhitespaceChars with their
		/// XmlConvert.EncodeName form and leaves inner characters untouched. For example, if a
		/// space is among WhitespaceChars, "  a " becomes "_x0020__x0020_a_x0020_". An empty string
		/// passes through unchanged.
		/// </summary>
		static string GetEncodedItemName(string encodedName)
		{
			int strIndex = 0;
			while (strIndex < encodedName.Length && Array.IndexOf(WhitespaceChars, encodedName[strIndex]) >= 0)
			{
				var replacedSpace = System.Xml.XmlConvert.EncodeName(encodedName[strIndex].ToString());
				encodedName = encodedName.Substring(0, strIndex) + replacedSpace + encodedName.Substring(strIndex + 1);
				// Skipping past the whole inserted replacement keeps the scan from re-examining
				// the characters it just wrote, so it lands on the next original character.
				strIndex = strIndex + replacedSpace.Length;
			}

			strIndex = encodedName.Length - 1;
			while (strIndex >= 0 && Array.IndexOf(WhitespaceChars, encodedName[strIndex]) >= 0)
			{
				var replacedSpace = System.Xml.XmlConvert.EncodeName(encodedName[strIndex].ToString());
				var tmpStr = encodedName.Substring(strIndex + 1, encodedName.Length - strIndex - 1);
				encodedName = encodedName.Substring(0, strIndex) + replacedSpace + tmpStr;
				// Recomputes the index of the original character just before the inserted
				// replacement: the new length, minus the replacement and the untouched tail, minus
				// one. With "a " and a seven-character replacement the new length is 8, so the
				// index returns to 0, the 'a', and the loop stops.
				strIndex = encodedName.Length - replacedSpace.Length - tmpStr.Length - 1;
			}

			return encodedName;
		}

		/// <summary>
		/// Produces a document name for parent after encoding edge whitespace. A name that already
		/// ends with fileExtension, compared without regard to case, is tried as is, and its
		/// numbered pattern is built from the stem; otherwise the extension is appended to both.
		/// For "Report" and ".pdf" the candidate is "Report.pdf" and the pattern "Report {0}.pdf",
		/// whose placeholder GetUnusedName fills.
		/// </summary>
		private string GetUniqueDocumentName(Folder parent, string mainLLObjName, string fileExtension)
		{
			var newItemName = GetEncodedItemName(mainLLObjName);
			string result;
			if (!newItemName.EndsWith(fileExtension, StringComparison.InvariantCultureIgnoreCase))
			{
				result = parent.GetUnusedName(newItemName + fileExtension, newItemName + @" {0}" + fileExtension);
				// A rename goes to the execution report and the log only when the returned name
				// differs from the candidate by more than letter case. The message quotes the raw
				// LiveLink name, not the encoded one.
				if (String.Compare(result, newItemName + fileExtension, StringComparison.OrdinalIgnoreCase) != 0)
				{
					_executionReport.AddEntry(ExecutionReportEntryType.Warning, String.Format("Due to duplicate items having the same name in LiveLink the item '{0}' has been renamed to '{1}'", mainLLObjName, result));
					Log.WriteLine(LogLevel.Warning, LogName, "Due to duplicate items having the same name in LiveLink the item '{0}' has been renamed to '{1}'", mainLLObjName, result);
				}
			}
			else
			{
				var newName = newItemName.Substring(0, newItemName.Length - fileExtension.Length);
				result = parent.GetUnusedName(newItemName, newName + @" {0}" + fileExtension);
				if (String.Compare(result, newItemName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					_executionReport.AddEntry(ExecutionReportEntryType.Warning, String.Format("Due to duplicate items having the same name in LiveLink the item '{0}' has been renamed to '{1}'", mainLLObjName, result));
					Log.WriteLine(LogLevel.Warning, LogName, "Due to duplicate items having the same name in LiveLink the item '{0}' has been renamed to '{1}'", mainLLObjName, result);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the object's category names joined by ':', for example "Finance:Legal" for two
		/// categories, or an empty string when there are none. Any exception from the lookup,
		/// including one from a null result, is logged as a warning and also yields an empty
		/// string, so callers never see a failure here. mainLLObjName is used only in that log
		/// message.
		/// </summary>
		private string GetCategoriesName(int mainLLObjVolId, int mainLLObjId, string mainLLObjName, int llObjVersionNumber = 0)
		{
			try
			{
				var categories = GetObjectCategories(mainLLObjVolId, mainLLObjId, llObjVersionNumber);
				if (categories.Length == 0)
				{
					return string.Empty;
				}

				var sb = new StringBuilder();
				foreach (var client in categories)
				{
					sb.Append(client.Name);
					sb.Append(":");
				}

				// TrimEnd removes the separator appended after the last name.
				return sb.ToString().TrimEnd(new char[] { ':' });
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Warning, LogName, "Failed to get categories for item '{0}'", mainLLObjName, ex);
				return string.Empty;
			}
		}
        
        /// <summary>
        /// Builds the export item for a URL object, or returns null when URL export is off, which
        /// callers must allow for. With ExportLinksAndAliasesAsFiles it becomes a Document named
        /// after the object with the LinksAsFilesType extension, or after the object id when the
        /// name is empty. Otherwise it is a DataItem named by the id.
        /// </summary>
        private Item CreateLinkItem(Folder parent, LLValue llObj)
        {
            // Blocks here while the export is paused, so a pause takes effect before any server
            // call is made for this object.
            if (_psi.PausedSignaled)
                WaitOne();

            if (!_customOptions.ExportURLs)
            {
                return null;
            }

            var objId = llObj.toInteger("Id");
            var volId = llObj.toInteger("VolumeId");
            var objVer = llObj.toInteger("VersionNum");

            var name = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(llObj, "Name"));
            var title = name;
            LiveLinkType type = (LiveLinkType)llObj.toInteger("Subtype");

            Item item;
            if (_customOptions.ExportLinksAndAliasesAsFiles)
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Creating link item '{0}' as HTML", title);

                string format;
                if (String.IsNullOrEmpty(name))
                {
                    title = objId.ToString().Trim();
                    format = objId.ToString() + @" {0}." + _customOptions.LinksAsFilesType.ToString();
                    name = objId.ToString() + "." + _customOptions.LinksAsFilesType.ToString();
                }
                else
                {
                    format = name + @" {0}." + _customOptions.LinksAsFilesType.ToString();
                    name = name + "." + _customOptions.LinksAsFilesType.ToString();
                }

                // GetNameUnusedAtAll receives both the plain name and the numbered format, so the
                // document's file name cannot collide with one already in parent.
                item = new Document(parent, parent.GetNameUnusedAtAll(name, format), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedLinkPropertySet), string.Empty, objVer.ToString(), "", false, false);
                SetItemPropertyValue(item, LiveLinkProperties.DownloadUrlProperty, GetObjectDownloadUrl(objId, objVer));
                SetItemPropertyValue(item, LiveLinkProperties.VersionNumberProperty, objVer);
                SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, title);
                // The recorded file size is the ASCII byte length of the download URL string, not
                // a size fetched from the server.
                SetItemPropertyValue(item, LiveLinkProperties.FileSizeProperty, Encoding.ASCII.GetBytes(GetObjectDownloadUrl(objId, objVer)).Length);

            }
            else
            {
                item = new DataItem(parent, objId.ToString(), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedLinkPropertySet), string.Empty, string.Empty);
            }

            SetItemPropertyValue(item, LiveLinkProperties.AttachmentsProperty, false);
            // This runs after the branch, so in the file branch it sets the title property again,
            // now with name, which by this point carries the extension.
            SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, name);
            SetItemPropertyValue(item, LiveLinkProperties.ItemTypeProperty, (int)type);
            SetItemPropertyValue(item, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
            AssignItemPropertyValue(item, LiveLinkProperties.ModifiedProperty, llObj, "ModifyDate");
            AssignItemPropertyValue(item, LiveLinkProperties.CreatedProperty, llObj, "CreateDate");
            AssignItemPropertyValue(item, LiveLinkProperties.CreatedByProperty, llObj, "UserID");
            SetItemPropertyValue(item, LiveLinkProperties.IdProperty, objId);
            SetItemPropertyValue(item, LiveLinkProperties.VolIdProperty, volId);
            // item.Name is passed only for the warning logged if the category lookup fails.
            SetItemPropertyValue(item, LiveLinkProperties.CategoryProperty, GetCategoriesName(volId, objId, item.Name, objVer));
            SetItemPropertyValue(item, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volId, objId, objVer));

            // ExAtt1 holds the link target. A relative value is resolved against _basicUrl before
            // it is stored, while the raw value is kept separately as the original URL.
            var url = LLValueUtil.GetValue(llObj, "ExAtt1");
            Uri absoluteUrl;
            // When TryCreate fails no UrlProperty is set at all, but the original URL property
            // below is still written.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out absoluteUrl))
            {
                if (!absoluteUrl.IsAbsoluteUri)
                {
                    if (!Regex.IsMatch(url, @"(?<http>(http:[/][/]|www.)([a-z]|[A-Z]|[0-9]|[/.]|[~])*)"))
                    {
                        try
                        {
                            var urlBuilder = new UriBuilder(_basicUrl);
                            var index = url.IndexOf('?');
                            // A value that starts with '?' keeps the base path and replaces only
                            // the query; for "?a=1" the query becomes "a=1".
                            if (index == 0)
                            {
                                urlBuilder.Query = url.Substring(1);
                            }
                            else if (index >= 0)
                            {
                                // A rooted value with a query replaces both the base path and the
                                // query; for "/x/p.htm?a=1" the path becomes "/x/p.htm" and the
                                // query "a=1".
                                if (url.StartsWith("/"))
                                {
                                    urlBuilder.Path = url.Substring(0, index);
                                    urlBuilder.Query = url.Substring(index + 1);
                                }
                                else
                                {
                                    // A relative value with a query is resolved against the base
                                    // path's directory. For base path "/ll/llisapi.dll" and
                                    // "p.htm?a=1", the path becomes "/ll/p.htm" with query "a=1".
                                    if (!String.IsNullOrEmpty(urlBuilder.Path) && urlBuilder.Path.LastIndexOf('/') >= 0)
                                    {
                                        urlBuilder.Path = urlBuilder.Path.Substring(0, urlBuilder.Path.LastIndexOf('/') + 1);
                                    }

                                    urlBuilder.Path += url.Substring(0, index);
                                    urlBuilder.Query = url.Substring(index + 1);
                                }
                            }
                            else
                            {
                                // Without a query the whole value replaces the base path, whether
                                // or not it starts with '/'.
                                urlBuilder.Path = url;
                            }

                            absoluteUrl = urlBuilder.Uri;
                        }

                        catch (Exception)
                        {
                            // On failure absoluteUrl still holds the relative Uri from TryCreate,
                            // and that value is what gets stored.
                            Log.WriteLine(LogLevel.Warning, LogName, "Failed converting relative Url '{0}' to absolute url for item Id: {1} Name: {2}", url, objId, name);
                        }
                    }
                }

                // URL properties are stored as "url, title", with the title following the target
                // after a comma and a space.
                SetItemPropertyValue(item, LiveLinkProperties.UrlProperty, string.Format("{0}, {1}", absoluteUrl, title));
            }

            SetItemPropertyValue(item, LiveLinkProperties.OriginalUrlProperty, string.Format("{0}, {1}", url, title));
            AssignItemPropertyValue(item, LiveLinkProperties.DescriptionProperty, llObj, "Comment");
            AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");
            SetItemPropertyValue(item, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
            SetItemPropertyValue(item, LiveLinkProperties.FolderPathProperty, parent.Path);

            // Copies the remaining properties through the overload that looks up the object's
            // version rather than reusing objVer.
            SetItemPropertyValues(llObj, item);

            return item;
        }

		/// <summary>
		/// Builds the export item for a generation, or returns null when ExportGeneration is off.
		/// Its shape and name follow CreateLinkItem, using GenerationAsFilesType. When OriginalID
		/// parses as an integer, most properties come from the original object it names, and the
		/// URL points at that original.
		/// </summary>
		private Item CreateGenerationItem(Folder parent, LLValue llObj)
		{
            if (_psi.PausedSignaled)
                WaitOne();

            if (!_customOptions.ExportGeneration)
			{
				return null;
			}

			var objId = llObj.toInteger("Id");
			var volId = llObj.toInteger("VolumeId");
			var objVer = llObj.toInteger("VersionNum");

			var name = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(llObj, "Name"));
			var title = name;
			LiveLinkType type = (LiveLinkType)llObj.toInteger("Subtype");

			Item item;
			if (_customOptions.ExportGenerationAsFiles)
			{
				Log.WriteLine(LogLevel.Verbose, LogName, "Creating generation item '{0}' as HTML", title);

				string format;
				if (String.IsNullOrEmpty(name))
				{
					title = objId.ToString();
					format = objId.ToString() + @" {0}." + _customOptions.GenerationAsFilesType.ToString();
					name = objId.ToString() + "." + _customOptions.GenerationAsFilesType.ToString();
				}
				else
				{
					format = name + @" {0}." + _customOptions.GenerationAsFilesType.ToString();
					name = name + "." + _customOptions.GenerationAsFilesType.ToString();
				}

				item = new Document(parent, parent.GetNameUnusedAtAll(name, format), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedGenerationPropertySet), string.Empty, objVer.ToString(), "", false, false);
				SetItemPropertyValue(item, LiveLinkProperties.DownloadUrlProperty, GetObjectDownloadUrl(objId, objVer));
				SetItemPropertyValue(item, LiveLinkProperties.VersionNumberProperty, objVer);
				SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, title);
			}
			else
			{
				item = new DataItem(parent, objId.ToString(), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedGenerationPropertySet), string.Empty, string.Empty);
			}

			SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, name);
			int originalIdForProperties;
			// The original's properties are loaded with the generation's volume id and version
			// number, not the original's own.
			if (int.TryParse(llObj.toValue("OriginalID").ToString(), out originalIdForProperties))
				SetItemPropertyValues(originalIdForProperties, volId, objVer, item);
			SetItemPropertyValue(item, LiveLinkProperties.VersionNumberProperty, objVer);

			// The audit trail is fetched only when ExportAuditTrail is set; otherwise the property
			// is set to null.
			string auditTrail = _customOptions.ExportAuditTrail ? _llsessionImpers.GetObjectAuditTrail(volId, objId) : null;
			SetItemPropertyValue(item, LiveLinkProperties.AuditTrailProperty, auditTrail);
			SetItemPropertyValue(item, LiveLinkProperties.ItemTypeProperty, (int)type);
			SetItemPropertyValue(item, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
			AssignItemPropertyValue(item, LiveLinkProperties.ModifiedProperty, llObj, "ModifyDate");
			AssignItemPropertyValue(item, LiveLinkProperties.CreatedProperty, llObj, "CreateDate");
			AssignItemPropertyValue(item, LiveLinkProperties.CreatedByProperty, llObj, "UserId");
			AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");
			SetItemPropertyValue(item, LiveLinkProperties.IdProperty, objId);
			SetItemPropertyValue(item, LiveLinkProperties.VolIdProperty, volId);
			SetItemPropertyValue(item, LiveLinkProperties.FileSizeProperty, Encoding.ASCII.GetBytes(GetObjectDownloadUrl(objId, objVer)).Length);

			try
			{
				LLValue oOriginalIDValue = llObj.toValue("OriginalID");
				if (oOriginalIDValue.isDefined())
				{
					int originalID = oOriginalIDValue.toInteger();

					var originalobj = new LLValue();
					// Volume 0 is passed together with the original id, and a non-zero result
					// means the lookup failed.
					var objGetInfoResult = _llsessionImpers.GetObjectInfo(0, originalID, originalobj);
					if (objGetInfoResult == 0)
					{
						LiveLinkType originalType = (LiveLinkType)originalobj.toInteger("Subtype");
						string url;
                        // For these document subtypes the URL is a doc.fetch request for the
                        // original, with its URL-encoded name as the path segment and the
                        // generation's own version number as vernum. Other subtypes use
                        // GetObjectUrl of the original.
                        if (originalType == LiveLinkType.Document || originalType == LiveLinkType.TextDocument || originalType == LiveLinkType.XMLDTD)
                        {
                            string tmp = LLValueUtil.GetValue(originalobj, "Name");

							url = _basicUrl + @"/" + Utils.UrlEncode(tmp) + "?func=doc.fetch&nodeId=" + originalID + "&vernum=" + objVer;
                        }
                        else
                        {
                            url = GetObjectUrl(originalobj);
                        }

						SetItemPropertyValue(item, LiveLinkProperties.UrlProperty, string.Format("{0}, {1}", url, title));
					}
					else if(objGetInfoResult != 0 || !originalobj.isDefined())
					{
						// Reached only when GetObjectInfo returned non-zero. The failure is logged
						// and reported, and the item gets no UrlProperty.
						Log.WriteLine(LogLevel.Error, LogName, "Failed extracting original object Id: {0}", originalID);
						_executionReport.AddEntry(ExecutionReportEntryType.Error,"Failed extracting original item for '{0}' generation ",new object[]{name});
					}

					// The origin id is recorded whenever OriginalID is defined, even when the
					// original could not be read.
					SetItemPropertyValue(item, LiveLinkProperties.OriginDataID, originalID);
				}
				else
				{
					Log.WriteLine(LogLevel.Verbose, LogName, "Generation Id '{0}' is not point to any item.", objId);
				}
			}
            catch (StopExportException)
            {
                // A StopExportException raised while the export is paused for an error is
                // absorbed: after waiting in PauseWhileError, the whole item is rebuilt by calling
                // this method again. In any other case the exception propagates.
                if (this.IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                return CreateGenerationItem(parent, llObj);
            }
			catch (LLUnknownFieldException)
			{
				// An unknown field is treated as having no original, and other exceptions are only
				// logged. In both cases the item is completed and returned without a URL.
				Log.WriteLine(LogLevel.Verbose, LogName, "Alias Id '{0}' is not point to any item.", objId);
			}
			catch (Exception)
			{
				Log.WriteLine(LogLevel.Warning, LogName, "Failed to create Alias Item '{0}'", name);
			}

			AssignItemPropertyValue(item, LiveLinkProperties.DescriptionProperty, llObj, "Comment");
			AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");
			SetItemPropertyValue(item, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
			SetItemPropertyValue(item, LiveLinkProperties.FolderPathProperty, parent.Path);

            // The generation's own properties serve only when it names no original.
            if (!int.TryParse(llObj.toValue("OriginalID").ToString(), out originalIdForProperties))
                SetItemPropertyValues(llObj, item);

            return item;
		}

		/// <summary>
		/// Builds the export item for an alias, or returns null when ExportAliases is off. Naming
		/// follows CreateLinkItem with LinksAsFilesType, but in the file branch the unique file
		/// name also becomes the title. The URL points at the object named by OriginalID, and when
		/// that object cannot be read the URL property is stored with an empty target.
		/// </summary>
		private Item CreateAliasItem(Folder parent, LLValue llObj)
		{
            if (_psi.PausedSignaled)
                WaitOne();

            if (!_customOptions.ExportAliases)
			{
				return null;
			}

			var objId = llObj.toInteger("Id");
			var volId = llObj.toInteger("VolumeId");
			var objVer = llObj.toInteger("VersionNum");

			var name = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(llObj, "Name"));
			var title = name;
			LiveLinkType type = (LiveLinkType)llObj.toInteger("Subtype");

			Item item;
			if (_customOptions.ExportLinksAndAliasesAsFiles)
			{
				Log.WriteLine(LogLevel.Verbose, LogName, "Creating alias item '{0}' as HTML", title);

				string format;
				if (String.IsNullOrEmpty(name))
				{
					title = objId.ToString();
					format = objId.ToString() + @" {0}." + _customOptions.LinksAsFilesType.ToString();
					name = objId.ToString() + "." + _customOptions.LinksAsFilesType.ToString();
				}
				else
				{
					format = name + @" {0}." + _customOptions.LinksAsFilesType.ToString();
					name = name + "." + _customOptions.LinksAsFilesType.ToString();
				}

				// Unlike links and generations, the title here is the unique name itself, so it
				// reflects any numbering added to avoid a clash.
				title = parent.GetNameUnusedAtAll(name, format);
				item = new Document(parent, title, GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedAliasPropertySet), string.Empty, objVer.ToString(), "", false, false);
				SetItemPropertyValue(item, LiveLinkProperties.DownloadUrlProperty, GetObjectDownloadUrl(objId, objVer));
				SetItemPropertyValue(item, LiveLinkProperties.VersionNumberProperty, objVer);
				SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, title);
				SetItemPropertyValue(item, LiveLinkProperties.FileSizeProperty, Encoding.ASCII.GetBytes(GetObjectDownloadUrl(objId, objVer)).Length);
			}
			else
			{
				item = new DataItem(parent, objId.ToString(), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedAliasPropertySet), string.Empty, string.Empty);
				SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, name);
			}

			SetItemPropertyValue(item, LiveLinkProperties.AttachmentsProperty, false);
			SetItemPropertyValue(item, LiveLinkProperties.ItemTypeProperty, (int)type);
			SetItemPropertyValue(item, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
			AssignItemPropertyValue(item, LiveLinkProperties.ModifiedProperty, llObj, "ModifyDate");
			AssignItemPropertyValue(item, LiveLinkProperties.CreatedProperty, llObj, "CreateDate");
			AssignItemPropertyValue(item, LiveLinkProperties.CreatedByProperty, llObj, "UserId");
			AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");
			SetItemPropertyValue(item, LiveLinkProperties.IdProperty, objId);
			SetItemPropertyValue(item, LiveLinkProperties.VolIdProperty, volId);


			SetItemPropertyValue(item, LiveLinkProperties.CategoryProperty, GetCategoriesName(volId, objId, item.Name, objVer));
			SetItemPropertyValue(item, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volId, objId, objVer));

			try
			{
				LLValue oOriginalIDValue = llObj.toValue("OriginalID");
				if (oOriginalIDValue.isDefined())
				{
					int originalID = oOriginalIDValue.toInteger();

					var originalobj = new LLValue();
					var objGetInfoResult = _llsessionImpers.GetObjectInfo(0, originalID, originalobj);

                    if (objGetInfoResult == 0)
					{
						LiveLinkType originalType = (LiveLinkType)originalobj.toInteger("Subtype");
						string url;
                    
                        // For these document subtypes a doc.fetch URL is built from the original's
                        // name and its own VERSIONNUM; other subtypes use GetObjectUrl.
                        if (originalType == LiveLinkType.Document || originalType == LiveLinkType.TextDocument || originalType == LiveLinkType.XMLDTD)
                        {
                            string tmp = LLValueUtil.GetValue(originalobj, "Name");
                            int vernum = originalobj.toInteger("VERSIONNUM");
                            var extention = Pri.LongPath.Path.GetExtension(tmp);
                            // When the original's name has no extension, one is derived from the
                            // MIME type of a matching item in the original's parent folder, so the
                            // fetch URL ends in a typed file name.
                            if (String.IsNullOrEmpty(extention))
                            {
                                var originalParentId = 0;
                                // TryParse leaves originalParentId at 0 when PARENTID is missing
                                // or not numeric. The volume comes from the alias record's
                                // ORIGINALVOLID, not from the original.
                                Int32.TryParse(LLValueUtil.GetValue(originalobj, "PARENTID"), out originalParentId);
                                var originalVolId = llObj.toInteger("ORIGINALVOLID");
                                foreach (var linkedObj in new List<LLValue>(GetSubItems(originalParentId, originalVolId, parent.Name, "SubType = 144 OR SubType = 145 OR SubType = 335")))
                                {
                                    var curentName = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(linkedObj, "Name"));
                                    // Compares the original's raw name with each sibling's
                                    // truncated name. The first equal one supplies the MIME type
                                    // and ends the loop; if none matches, the name stays without
                                    // an extension.
                                    if (tmp == curentName)
                                    {
                                        string mimeType = LLValueUtil.GetValue(linkedObj, "MimeType");
                                        // The MIME-type map is loaded on first need and kept in
                                        // _mimeTypeToExtension for later aliases.
                                        if (_mimeTypeToExtension == null)
                                        {
                                            _mimeTypeToExtension = GetMimeTypeAndApplicationName();
                                        }

                                        List<string> tmpList;
                                        _mimeTypeToExtension.TryGetValue(mimeType, out tmpList);
                                        // The first mapped extension wins, and MIMEHelper is asked
                                        // only when there is no mapping. A result that is still
                                        // empty is logged, then appended anyway.
                                        if (tmpList == null || tmpList.Count == 0)
                                            extention = MIMEHelper.GetFileExtFromMimeType(mimeType);
                                        else
                                            extention = tmpList[0];

                                        if (String.IsNullOrEmpty(extention))Log.WriteLine(LogLevel.Warning, LogName, "Unable to find extension for Mime Type '{0}' of item '{1}'", mimeType, linkedObj);
                                        tmp += extention;
                                        break;
                                    }
                                }
                            }

                            // vernum comes from the original object, whereas generations use their
                            // own version number.
                            url = _basicUrl + @"/" + Utils.UrlEncode(tmp) + "?func=doc.fetch&nodeId=" + originalID + "&vernum=" + vernum;
						}
						else
						{
							url = GetObjectUrl(originalobj);
						}

                        SetItemPropertyValue(item, LiveLinkProperties.UrlProperty, string.Format("{0}, {1}", url, title));
					}
                    else if (objGetInfoResult != 0 || !originalobj.isDefined())
					{
						Log.WriteLine(LogLevel.Error, LogName, "Could not retrieve original object Id: {0}. {1}", originalID, "The URL pointed by this item may have been deleted or its unavailabe. The alias will be created but will not point any item.");
						// When the original cannot be read, the alias is still exported with an
						// empty target before the comma.
						SetItemPropertyValue(item, LiveLinkProperties.UrlProperty, string.Format("{0}, {1}", "", title));
					}

					SetItemPropertyValue(item, LiveLinkProperties.OriginDataID, originalID);
				}
				else
				{
					Log.WriteLine(LogLevel.Verbose, LogName, "Alias Id '{0}' is not point to any item.", objId);
				}
			}
            catch (StopExportException)
            {
                // After waiting in PauseWhileError the alias is not rebuilt. Execution continues
                // below, and the item is finished with whatever URL properties were already set;
                // otherwise the exception propagates.
                if (this.IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
            }
            catch (LLUnknownFieldException)
			{
				Log.WriteLine(LogLevel.Verbose, LogName, "Alias Id '{0}' is not point to any item.", objId);
			}
			catch (Exception)
			{
				Log.WriteLine(LogLevel.Warning, LogName, "Failed to create Alias Item '{0}'", name);
			}

			AssignItemPropertyValue(item, LiveLinkProperties.DescriptionProperty, llObj, "Comment");
			AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");
			SetItemPropertyValue(item, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
			SetItemPropertyValue(item, LiveLinkProperties.FolderPathProperty, parent.Path);

            // Unlike generations, aliases always take their remaining properties from their own
            // record.
            SetItemPropertyValues(llObj, item);

			return item;
		}

        /// <summary>
        /// Builds a DataItem for a mail-type object. It is gated by the same ExportURLs option as
        /// links and is never exported as a file. The name is used without truncation, the URL
        /// property takes ExAtt1 unresolved, and recipient and content come from ExtendedData only
        /// when that value is defined.
        /// </summary>
        private Item CreateMailItem(Folder parent, LLValue llObj)
        {
            if (_psi.PausedSignaled)
                WaitOne();

            if (!_customOptions.ExportURLs)
            {
                return null;
            }

            var objId = llObj.toInteger("Id");
            var volId = llObj.toInteger("VolumeId");
            var objVer = llObj.toInteger("VersionNum");

            var name = LLValueUtil.GetValue(llObj, "Name");
            LiveLinkType type = (LiveLinkType)llObj.toInteger("Subtype");

            Item item = new DataItem(parent, objId.ToString(), GetObjectUrl(llObj), GetItemPropertySet(volId, objId, objVer, LiveLinkPropertySets.CustomizedMailPropertySet), string.Empty, string.Empty);

            SetItemPropertyValue(item, LiveLinkProperties.AttachmentsProperty, false);
            SetItemPropertyValue(item, LiveLinkProperties.TitleProperty, name);
            SetItemPropertyValue(item, LiveLinkProperties.ItemTypeProperty, (int)type);
            SetItemPropertyValue(item, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
            AssignItemPropertyValue(item, LiveLinkProperties.ModifiedProperty, llObj, "ModifyDate");
            AssignItemPropertyValue(item, LiveLinkProperties.CreatedProperty, llObj, "CreateDate");
            // The creator is read from the "CreatedBy" field here, whereas the other builders in
            // this class read the user id field.
            AssignItemPropertyValue(item, LiveLinkProperties.CreatedByProperty, llObj, "CreatedBy");
            SetItemPropertyValue(item, LiveLinkProperties.IdProperty, objId);
            SetItemPropertyValue(item, LiveLinkProperties.VolIdProperty, volId);
            SetItemPropertyValue(item, LiveLinkProperties.UrlProperty, string.Format("{0}, {1}", LLValueUtil.GetValue(llObj, "ExAtt1"), name));
            SetItemPropertyValue(item, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
            SetItemPropertyValue(item, LiveLinkProperties.FolderPathProperty, parent.Path);
            AssignItemPropertyValue(item, LiveLinkProperties.DescriptionProperty, llObj, "Comment");
            AssignItemPropertyValue(item, LiveLinkProperties.OwnedByProperty, llObj, "UserId");

            LLValue extendedData = llObj.toValue("ExtendedData");
            if (extendedData.isDefined())
            {

                AssignItemPropertyValue(item, LiveLinkProperties.ToProperty, extendedData, "ToAddr");
                AssignItemPropertyValue(item, LiveLinkProperties.ContentProperty, extendedData, "Content");
            }

            SetItemPropertyValues(llObj, item);

            SetItemPropertyValue(item, LiveLinkProperties.CategoryProperty, GetCategoriesName(volId, objId, item.Name, objVer));
            SetItemPropertyValue(item, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volId, objId, objVer));

            return item;
        }

		/// <summary>
		/// Reads the id and volume from the record and asks GetObjectVersion for the version
		/// instead of using the record's VersionNum. It then delegates to the overload that fills
		/// the item; compoundEmailContainerId stays at its default of -1 unless a caller supplies
		/// one.
		/// </summary>
		private void SetItemPropertyValues(LLValue llItem, Item ecmItem, int compoundEmailContainerId = -1)
		{
			int objId = llItem.toInteger("ID");
			int volId = llItem.toInteger("VolumeID");
			int objVer = GetObjectVersion(objId, volId);
			SetItemPropertyValues(objId, volId, objVer, ecmItem, compoundEmailContainerId);
		}
	}
}
