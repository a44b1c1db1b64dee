/*
 * Supports the SharePoint source handler when items are deployed into lists. It picks a site's
 * default document library, carries content types, their order and RSS settings from a source list
 * onto a target list, and downloads a single item. Content types are resolved per deployed file in
 * AddContentTypeToList, which reads the property-value mapping of the file's first deploy target
 * to rename types. It then hands the chosen set to AddContentTypesToListCommand, run as a child of
 * the current thread command. Two public static fields hold state shared by every handler
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.XmlStore;
using Talnelio.Common.ServiceClientManager;
using Microsoft.Win32;
using Talnelio.Common.Net3;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.License;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        #region private fields
        /// <summary>
        /// Returns the first visible document library whose template is DocumentLibrary. Without
        /// one, it falls back to the first visible document library whose template is not one of
        /// the catalog and system templates excluded below. Returns null when neither exists. Only
        /// lists already enumerated as children of the site are examined.
        /// </summary>
        private static SPS2003Folder GetSiteDocLib(SPS2003Site site)
        {
            if (site == null) throw new ArgumentNullException("site");
            SPS2003BaseList firstList = null;
            SPS2003BaseList otherList = null;
            foreach (InfoItem item in site)
            {
                if (!(item is SPS2003BaseList)) continue;
                SPS2003BaseList list = (SPS2003BaseList)item;
                if (list.IsHidden || list.BaseType != (int)SPBaseType.DocumentLibrary) continue;
                switch (list.ServerTemplate)
                {
                    case (int)SPListTemplateType.DataConnectionLibrary:
                    case (int)SPListTemplateType.DataSources:
                    case (int)SPListTemplateType.HomePageLibrary:
                    case (int)SPListTemplateType.ListTemplateCatalog:
                    case (int)SPListTemplateType.MasterPageCatalog:
                    case (int)SPListTemplateType.WebPartCatalog:
                    case (int)SPListTemplateType.WebTemplateCatalog:
                        // These are templates of lists we don't want to return as doc-lib.
                        break;
                    case (int)SPListTemplateType.DocumentLibrary:
                        firstList = list;
                        // A true DocumentLibrary template wins at once, even when a fallback was
                        // recorded earlier in the enumeration.
                        goto end;
                    default:
                        // Only the first fallback is kept, so enumeration order decides which list
                        // is used when no DocumentLibrary template exists.
                        if (otherList == null && list.BaseType == (int)SPBaseType.DocumentLibrary) // this is a "normal" list, save it as a backup
                            otherList = list;
                        break;
                }
            }
        end:
            if (firstList == null) firstList = otherList;
            if (firstList != null)
            {
                // if the list is hidden under a meeting site (a workspace)
                if (firstList.Parent is SPS2003Site && ((SPS2003Site)firstList.Parent).IsMeetingSite &&
                    !firstList.IsCatalog && firstList.SupportFolders)
                {
                    // For a meeting workspace library that is not a catalog and supports folders,
                    // the child named "1" is returned when it is a folder; otherwise the list root
                    // is used.
                    SPS2003Folder folder201 = firstList["1"] as SPS2003Folder;
                    if (folder201 != null)
                        return folder201;
                }
                return firstList;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Makes sure the target list carries the content types a deployed file needs, with one
        /// case per source kind. An SPS2003File goes through name mapping when the target has no
        /// deploy source; otherwise the source list's whole set is copied onto an empty target. An
        /// XmlFile or XmlItem adds the single type its first deploy target names. The target's
        /// parent is cast to SPS2003Wss without a check.
        /// </summary>
        void AddContentTypeToList(SPS2003BaseList targetList, InfoItem sourceFile)
        {
            var targetWeb = (SPS2003Wss)targetList.Parent;

            if (targetWeb.ContentTypes != null && targetWeb.ContentTypes.Count > 0 && targetList.ContentTypesId != null && targetList.ContentTypesId.Count > 0)
            {
                var count = targetList.ContentTypes.Count;

                // When the list has content type ids but an empty ContentTypes collection, the
                // collection is rebuilt from the web's definitions in the order of the ids. An id
                // with no match on the web is dropped.
                if (count.Equals(0))
                {
                    var a = new List<SPS2007ContentType>();
                    
                    foreach (string currentContentTypeId in targetList.ContentTypesId)
                    {
                        foreach (SPS2007ContentType contentType in targetWeb.ContentTypes)
                        {
                            if (contentType.Id.Equals(currentContentTypeId))
                            {
                                a.Add(contentType);
                            }
                        }
                    }

                    targetList.ContentTypes = a;
                }
            }


            if (targetList.DeploySource == null && sourceFile is SPS2003File)
            {
                SPS2003BaseList baseList = ((SPS2003File)sourceFile).GetParentList();
                if (baseList.ContentTypes == null || baseList.ContentTypes.Count <= 0) return;

                List<SPS2007ContentType> contentTypes = new List<SPS2007ContentType>(0);

                // sourceContentType starts as the file's ContentType value and is replaced by the
                // deploy target's value when that one is non-empty. Both stay empty when absent.
                string sourceContentType = string.Empty, targetContentType = string.Empty;
                var mappedContentTypes = new Dictionary<string, List<string>>();
                if (sourceFile.Properties["ContentType"] != null)
                {
                    sourceContentType = sourceFile.Properties["ContentType"].ToString();
                }

                // mappedCTs keeps only renamed entries, while currentMapping keeps every entry.
                // Example: mapping {Doc→Report, Memo→Memo} gives mappedCTs {Doc→Report} and
                // currentMapping {Doc→Report, Memo→Memo}.
                Dictionary<string, string> mappedCTs = new Dictionary<string, string>();
                Dictionary<string, string> currentMapping = new Dictionary<string, string>();
                string ctinitialName, ctfinalName;
                try
                {
                    if (sourceFile.DeployTargets != null && ((List<InfoItem>)sourceFile.DeployTargets)[0].Properties["ContentType"] != null)
                    {
                        targetContentType = ((List<InfoItem>)sourceFile.DeployTargets)[0].Properties["ContentType"].ToString();
                    }

                    InfoItemProperty prop = targetList.ChildrenPropertySet["ContentType"];
                    // The mapping comes from the info store of the first deploy target only.
                    foreach (DictionaryEntry map in ((List<InfoItem>)sourceFile.DeployTargets)[0].InfoStore.GetPropertyValueMapping(prop))
                    {

                        ctinitialName = map.Key.ToString();
                        ctfinalName = map.Value.ToString();
                        if (!ctinitialName.Equals(ctfinalName))
                        {
                            mappedCTs[ctinitialName] = ctfinalName;
                        }
                        currentMapping[ctinitialName] = ctfinalName;
                    }

                    if (!targetContentType.Equals(string.Empty))
                    {
                        sourceContentType = targetContentType;
                    }
                }
                catch
                {
                    // Any failure, such as DeployTargets being null, clears only the target name.
                    // Map entries already added stay, and sourceContentType keeps the file's own
                    // value unless the swap at the end was reached.
                    targetContentType = string.Empty;
                }

                foreach (var sourceContentType_ in baseList.ContentTypes) // foreach of the available ContentType in the list
                {
                    // Only source types named as a key in the mapping are considered; any other
                    // type is never added.
                    if (sourceContentType_ != null && (currentMapping.Any(s => s.Key == sourceContentType_.Name) || mappedCTs.Any(s => s.Key == sourceContentType_.Name)))
                    {
                        string ctName = sourceContentType_.Name;
                        // A renamed type is handled under its new name, and its field names are
                        // recorded under that name for the command. Example: with Doc→Report, the
                        // fields of Doc are listed under "Report".
                        if (mappedCTs.ContainsKey(sourceContentType_.Name))
                        {
                            ctName = mappedCTs[ctName];
                            foreach (SPS2003InfoItemProperty f in sourceContentType_.Fields)
                            {
                                if (!mappedContentTypes.ContainsKey(ctName))
                                {
                                    mappedContentTypes.Add(ctName, new List<string>());
                                }
                                mappedContentTypes[ctName].Add(f.Name);
                            }
                        }
                        

                        if (targetList.ContentTypes.Exists(c =>
                        {
                            return String.Compare(c.Name, ctName) == 0;
                        })) // if we found one with the same name in the target list 
                        {
                            SPS2007ContentType toBeAdded = targetList.ContentTypes.Find(f => f.Name.Equals(ctName));
                            // A type already on the target is only re-added when it is the target
                            // of a rename and the file's own content type is renamed too. A file
                            // without a ContentType value does not re-add it.
                            if (!contentTypes.Contains(toBeAdded) && mappedCTs.ContainsValue(ctName) && sourceFile.Properties["ContentType"] != null && mappedCTs.ContainsKey(sourceFile.Properties["ContentType"].ToString()))
                            {
                                contentTypes.Add(toBeAdded);
                            }
                        }
                        else if (sourceContentType_.Name.Equals(sourceContentType)) // if this ContentType is the file's ContentType and has to be added
                        {
                            if (!contentTypes.Contains(sourceContentType_))
                            {
                                contentTypes.Add(sourceContentType_);
                            }
                        }
                        else // if one of the target site's ContentTypes is a child of any of this list's ContentTypes
                        {
                            var ct2 = GetContentTypesFromParentForList(targetList, ctName);
                            if (ct2 != null && !contentTypes.Contains(ct2))
                            {
                                contentTypes.Add(ct2);
                            }
                        }
                    }
                }
                if (contentTypes.Count > 0)
                {
                    // The full currentMapping, not only the renames, is passed, and the command
                    // runs synchronously.
                    Command cmd1 = new AddContentTypesToListCommand(targetList, false, contentTypes, currentMapping, mappedContentTypes, sourceFile.InfoStore.InfoStoreType.ToString());
                    cmd1.Parent = CommandManager.ThreadCommand;
                    cmd1.Execute();
                }
            }
            else if (sourceFile is SPS2003File)
            {
                SPS2003BaseList baseList = ((SPS2003File)sourceFile).GetParentList();
                if (baseList.ContentTypes == null || baseList.ContentTypes.Count <= 0) return;

                // Assigned only when the target supports content types and has none yet; a target
                // with any keeps its own set and order.
                if (targetList.SupportContentType && targetList.ContentTypes.Count <= 0)
                {
                    targetList.ContentTypes = baseList.ContentTypes;
                    targetList.ContentTypeOrder = baseList.ContentTypeOrder;
                }
            }
            else if (sourceFile is XmlFile || sourceFile is XmlItem)
            {
                // Only the first deploy target's ContentType value counts; nothing happens when it
                // is missing.
                if (sourceFile.DeployTargets != null && ((List<InfoItem>)sourceFile.DeployTargets).Count > 0 && ((List<InfoItem>)sourceFile.DeployTargets)[0].Properties["ContentType"] != null)
                {
                    List<SPS2007ContentType> contentTypes = new List<SPS2007ContentType>(0);
                    Dictionary<string, string> mappedCTs = new Dictionary<string, string>();
                    string targetMappingCT = ((List<InfoItem>)sourceFile.DeployTargets)[0].Properties["ContentType"].ToString();
                    
                    List<SPS2007ContentType> availableCTs = targetList.ContentTypes.Where(n => n.Name == targetMappingCT).ToList();
                    Dictionary<string, List<string>> mappedContentTypes = new Dictionary<string, List<string>>();
                    // Work is done only when the target list has no type with that name.
                    if (availableCTs.Count == 0)
                    {
                        InfoItemProperty prop = targetList.ChildrenPropertySet["ContentType"];
                        foreach (DictionaryEntry map in ((List<InfoItem>)sourceFile.DeployTargets)[0].InfoStore.GetPropertyValueMapping(prop))
                        {
                            string ctinitialName = map.Key.ToString();
                            string ctfinalName = map.Value.ToString();
					        if (!ctinitialName.Equals(ctfinalName))
						    {
							    mappedCTs[ctinitialName] = ctfinalName;
						    }
                        }

                        SPS2007ContentType ct = GetContentTypesFromParentForList(targetList, targetMappingCT);
                        if (ct != null && !contentTypes.Contains(ct))
                        {
                            foreach (SPS2003InfoItemProperty f in ct.Fields)
                            {
                                if (!mappedContentTypes.ContainsKey(ct.Name))
                                {
                                    mappedContentTypes.Add(ct.Name, new List<string>());
                                }
                                mappedContentTypes[ct.Name].Add(f.Name);
                            }
                            contentTypes.Add(ct);
                            // Unlike the SPS2003File path, only renamed entries are passed as the
                            // mapping, and the command runs only when the parent lookup found the
                            // type.
                            Command cmd2 = new AddContentTypesToListCommand(targetList, false, contentTypes, mappedCTs, mappedContentTypes, sourceFile.InfoStore.InfoStoreType.ToString());
                            cmd2.Parent = CommandManager.ThreadCommand;
                            cmd2.Execute();
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Appends a clone of each non-null source content type, then each order entry not already
        /// present. Content types are appended without a duplicate check, unlike order entries. A
        /// null target does nothing, and a null source collection skips only its own step. The
        /// target's ContentTypes and ContentTypeOrder must already exist.
        /// </summary>
        private void CopyContentTypesToList(IEnumerable<SPS2007ContentType> sourceContentTypes, IEnumerable<string> sourceContentTypeOrder, SPS2003BaseList targetList)
        {

            if (targetList == null) return;

            if (sourceContentTypes != null)
            {
                foreach (SPS2007ContentType contentType in sourceContentTypes)
                {
                    if (contentType != null)
                        targetList.ContentTypes.Add(contentType.Clone());
                }
            }

            if (sourceContentTypeOrder != null)
            {
                foreach (string contentType in sourceContentTypeOrder)
                {
                    if (!targetList.ContentTypeOrder.Contains(contentType))
                        targetList.ContentTypeOrder.Add(contentType);
                }
            }
        }

        /// <summary>
        /// A null source leaves the target's current RSS settings, and a null target does nothing.
        /// </summary>
        private void CopyRssSettingsToList(Talnelio.Common.SPS2007Handler.RssSettings.SPRssSettings sourceRssSettings, SPS2003BaseList targetList)
        {
            if (targetList == null) return;

            if (sourceRssSettings != null)
            {
                targetList.RssSettings = sourceRssSettings;
            }
        }

       
        /// <summary>
        /// Returns a copy taken under a lock on the list, so later additions do not change what the
        /// caller holds. Returns null when no list exists.
        /// </summary>
        public List<string> FailedFiles
        {
            get
            {
                if (_failedFiles == null) return null;
                lock (_failedFiles)
                {
                    return new List<string>(_failedFiles);
                }
            }
           
        }
        
        public DeploymentReport DeployReport
        {
            get { return _deployReport; }
        }

        /// <summary>
        /// Null when the base handler's store is not an SPS2003InfoStore.
        /// </summary>
        public SPS2003InfoStore InfoStore
        {
            get { return base.InfoStore as SPS2003InfoStore; }
        }

        #region IInfoStoreSourceHandlerDownloader Members

        /// <summary>
        /// Downloads one item through DownloadSPS2003FileCommand and returns its files manager. An
        /// exception from the command is logged, not rethrown. A plain Exception with the command's
        /// error message is then thrown whenever the command did not succeed or reported any error
        /// text.
        /// </summary>
        public LiteExportItemInfo DownloadItem(InfoItem item)
        {
            if (item == null) throw new ArgumentNullException("Item");

            if (item.InfoStore == null) throw new ArgumentNullException("Item.InfoStore");

      
            DownloadSPS2003FileCommand cmd = new DownloadSPS2003FileCommand(item);
            try
            {
                cmd.Execute();
            }
            catch (Exception e)
            {
                Log.WriteLine(typeof(SPS2003SourceHandler).FullName, "Failed downloading item: Error: {0}", cmd.ErrorMessage, e);
            }
            if (!cmd.Succeeded || !string.IsNullOrEmpty(cmd.ErrorMessage)) throw new Exception(cmd.ErrorMessage);
            return cmd.FilesManager;
        }

        #endregion
        public static Dictionary<string, MigrationDataHelper> _lrsDataHelperForCompositeAndNonCompositeCollection = new Dictionary<string, MigrationDataHelper>();
        /// <summary>
        /// Static and shared by every handler instance; the DeployAllNonComposites constructor sets
        /// it only while it is still empty.
        /// </summary>
        public static string _deploymentItemFetchingKey = "";
    }
}
