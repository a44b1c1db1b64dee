/*
 * Represents one file or list item in an SPS2003 store and builds new ones from three kinds of
 * deployment source: file system, XML and SharePoint. The static CreateFile dispatches on the
 * source store's generic type to a CreateFrom method. Each of those constructs the item, maps
 * property values through MappingFromSourceItem, and then adds attachments, recurrence data or
 * link targets, reporting problems through an out error message rather than exceptions. Most
 * instance members find their context by walking up Parent to the enclosing SPS2003BaseList
 * through GetParentList, so the item must sit below such a list. Name and URL setters pass values
 * through GetValidSPSFileName except while the store is loading, and UrlForOpenCommand assembles
 * display-form or version-history links from the parent list, SpsId and version properties.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;
using Talnelio.Common;
using Talnelio.Common.LongPath;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;
using CalneNia;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using XmlValidator = Talnelio.SPOMigration.Common.XmlValidator;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Adds SPS2003-specific behaviour to InfoItem; the web-part collection, SpsId, parent item and
	/// linked item are the state it keeps beyond the base class.
	/// </summary>
	public class SPS2003File : InfoItem, IHierarchalItem, ISharePointPage
	{
		#region ctors

        /// <summary>
        /// Copies URL, name, version, id and version comments from a handler list item; the
        /// property set comes from the folder's ChildrenPropertySet and there is no deploy source.
        /// </summary>
        public SPS2003File(SPS2003Folder folder, Talnelio.Common.SPS2003Handler.ListItem file, bool isTempFile)
            : this(folder, file.Url, file.Name, null, folder.ChildrenPropertySet, file.Version, file.Id, file.VersionComments, false, isTempFile)
		{
		}

        /// <summary>
        /// Delegates to the Item overload with the folder's ChildrenPropertySet, so the item is
        /// never marked temporary on this path.
        /// </summary>
        public SPS2003File(SPS2003Folder folder, Talnelio.Common.SPS2003Handler.ListItem file)
            : this(folder, file, folder.ChildrenPropertySet)
		{

		}

        /// <summary>
        /// Same copy as the list-item constructor but with a property set chosen by the caller; the
        /// item is neither deleted nor temporary.
        /// </summary>
        public SPS2003File(SPS2003Folder folder, Talnelio.Common.SPS2003Handler.Item file, InfoItemPropertySet propertySet)
            : this(folder, file.Url, file.Name, null, propertySet, file.Version, file.Id,
                    file.VersionComments, false, false)
		{
		}

        /// <summary>
        /// Used for items created from a deploy source: no SPS id, empty version comments, the
        /// folder's ChildrenPropertySet and a null version.
        /// </summary>
        public SPS2003File(SPS2003Folder folder, string url, string name, InfoItem deploySource)
            : this(folder, url, name, deploySource, folder.ChildrenPropertySet, null)
		{
		}

        public SPS2003File(SPS2003Folder folder, string url, string name,
          InfoItem deploySource, InfoItemPropertySet propertySet, string version)
            : this(folder, url, name, deploySource, propertySet, version, null, String.Empty, false, false)
        {
        }

        /// <summary>
        /// Every other constructor ends here; the base class receives the folder's InfoStore and
        /// the folder as parent, and only the SPS id is stored locally. A null spsId keeps IsInSps
        /// false until SpsId is assigned.
        /// </summary>
        public SPS2003File(SPS2003Folder folder, string url, string name,
        InfoItem deploySource, InfoItemPropertySet propertySet, string version, string spsId, string versionComments, bool isDeleted, bool isTempFile = false)
			: base(folder.InfoStore, folder, url, name, deploySource, propertySet, version, versionComments, isDeleted, isTempFile)
		{
			_spsId = spsId;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Narrows the base store to SPS2003InfoStore; the cast throws if the base holds another
		/// store type.
		/// </summary>
		public SPS2003InfoStore InfoStore
		{
			get { return (SPS2003InfoStore)base.InfoStore; }
		}

        /// <summary>
        /// Web parts for this page; they change only through AddWebPartsToFile, AddWebPartToFile
        /// and ReplaceWebPartsOfFile, and each of those raises a modification event afterwards.
        /// </summary>
        readonly TzSPWebPartCollection _webPartCollection = new TzSPWebPartCollection(0);

		#endregion

		#region Public Methods

		#region Create

        /// <summary>
        /// Uses the deploy source's own version and no deployment options; the error message
        /// produced by the mapping is discarded.
        /// </summary>
        public static SPS2003File CreateFile(SPS2003Folder folder, string url, string name, InfoItem deploySource)
		{
            string errorMsg;
            return CreateFile(folder, url, name, deploySource, out errorMsg, null, deploySource.Version);
		}

        public static SPS2003File CreateFile(SPS2003Folder folder, string url, string name, InfoItem deploySource, string version)
        {
            string errorMsg;
            return CreateFile(folder, url, name, deploySource, out errorMsg, null, version);
        }

        /// <summary>
        /// Dispatches on the source store's generic type. For any type other than FileSystem, Xml
        /// or SharePoint nothing is created: the method returns null and sets errorMessage to null,
        /// so callers must check both.
        /// </summary>
        public static SPS2003File CreateFile(SPS2003Folder folder, string url, string name, InfoItem deploySource, out string errorMessage, CompositeDeploymentOptions deploymentOption, string version)
		{
			switch (InfoStoreUtility.GetInfoStoreGenericType(deploySource.InfoStore))
			{
				case InfoStoreGenericType.FileSystem:
                    return CreateFromFileSystemFile(folder, url, name, deploySource, deploymentOption, version, out errorMessage);

                case InfoStoreGenericType.Xml:
                    return CreateFromXmlItem(folder, url, name, deploySource, deploymentOption, version, out errorMessage);

				case InfoStoreGenericType.SharePoint:
                    return CreateFromSPS2003File(folder, url, name, deploySource, deploymentOption, version, out errorMessage);

				default:
					errorMessage = null;
					return null;
			}
		}

        public static SPS2003File CreateFromFileSystemFile(SPS2003Folder folder, string url, string name,
            InfoItem deploySource, CompositeDeploymentOptions deploymentOption, string version, out string errorMessage)
        {
            var result = new SPS2003File(folder, url, name, deploySource, folder.ChildrenPropertySet, version);
            result.MappingFromSourceItem(deploySource, deploymentOption, out errorMessage);

            // A file-system source with a physical path becomes an attachment only when the target
            // list is not a document library. The attachment name is the source display name made
            // valid for SPS, with the blocked-extension alternative appended.
            var list = folder.GetParentList();
            if (deploySource is IPhysicalFile && !string.IsNullOrEmpty((deploySource as IPhysicalFile).PhysicalPath) && list.BaseType != (int)SPBaseType.DocumentLibrary) // Document Library
                result.AddAttachment(
                    new FileDetails(
                        SPS2003SourceHandler.AppendAlternativeExtensionToBlockedExtension(folder, folder.InfoStore.GetValidSPSFileName(deploySource.DisplayName, SPSUtils.IsSitePage(folder, typeof(SPS2003DocumentLibrary)))), (deploySource as IPhysicalFile).PhysicalPath));

            return result;
        }

		public static SPS2003File CreateFromSPS2003File(SPS2003Folder folder, string url, string name,
			InfoItem deploySource, CompositeDeploymentOptions deploymentOption, string version, out string errorMessage)
		{
            // Version comments come from the source; the mapping below then replaces the property
            // values with those mapped from the source.
            var result = new SPS2003File(folder, url, name, deploySource, folder.ChildrenPropertySet, version, null, deploySource.VersionComments, false);
			result.MappingFromSourceItem(deploySource, deploymentOption, out errorMessage);

            // Source attachments are copied as they are, without renaming, and the Attachments
            // property is set to true.
            FileDetails[] attachments = deploySource.Attachments;
            if (attachments != null && attachments.Length > 0)
            {
                Log.WriteLine(result, "Deploying {0} attachments from '{1}' to new item '{2}'",
                    attachments.Length, deploySource.Url, result.Url);

                result.AddAttachments(attachments);
                result.Properties["Attachments"] = true;
            }
             
            try
            {
                // EventType and RecurrenceData are copied directly after the general mapping
                // whenever both the source and target property sets define them, so the source
                // values replace whatever the mapping produced. Any exception here is logged and
                // creation continues.
                InfoItemProperty origEventType = deploySource.PropertySet["EventType"];
                InfoItemProperty origRecurrenceData = deploySource.PropertySet["RecurrenceData"];
                InfoItemProperty newEventType = result.PropertySet["EventType"];
                InfoItemProperty newRecurrenceData = result.PropertySet["RecurrenceData"];

                if (origEventType != null && newEventType != null)
                {
                    result.SetPropertyValue(newEventType, deploySource.Properties[origEventType]);
                }

                if (origRecurrenceData != null && newRecurrenceData != null)
                {
                    result.SetPropertyValue(newRecurrenceData, deploySource.Properties[origRecurrenceData]);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(result, "Failed updating item's recurrence properties", ex);
            }

            // Items under an area listing carry a "url" property that may point into the source
            // server. The code strips the source root prefix and, if the Uri check below throws,
            // resolves the value against the source root to find the source item and link this
            // item to that item's first deploy target.
            if (folder is SPS2003AreaListing) // need to update url
            {
                string relatedUrl = result.Properties["url"].ToString();
                bool isValidRelative = false;
                try
                {
                    string rootUrl = string.Concat(((SPS2003VirtualServer)deploySource.RootItem).Url.TrimEnd(deploySource.InfoStore.UrlSeparator), deploySource.InfoStore.UrlSeparator.ToString());
                    if (relatedUrl.StartsWith(rootUrl))
                        relatedUrl = relatedUrl.Substring(rootUrl.TrimEnd(deploySource.InfoStore.UrlSeparator).Length);
                    // If the Uri constructor accepts the remaining value, the flag is set and no
                    // lookup happens; if it throws, the exception is swallowed and the flag stays
                    // false.
                    new Uri(relatedUrl);
                    isValidRelative = true;
                }
                catch { }
                
                if (!isValidRelative)
                {
                    string testUrl = string.Concat(((SPS2003VirtualServer)deploySource.RootItem).Url.TrimEnd(result.InfoStore.UrlSeparator), result.InfoStore.UrlSeparator.ToString(), relatedUrl.TrimStart(result.InfoStore.UrlSeparator));
                    try
                    {
                        new Uri(testUrl);
                        // The decoded URL is the key used to look the item up in the source store.
                        // A missing item, no deploy targets or any exception leaves LinkToItem
                        // unset.
                        testUrl = Utils.UrlDecode(testUrl);
                        var existingItem = deploySource.InfoStore[testUrl];
                        if (existingItem != null)
                        {
                            // Only the first deploy target is linked.
                            InfoItem foundItem = existingItem.DeployTargets != null ? existingItem.DeployTargets[0] : null;
                            if (foundItem != null)
                            {
                                result.LinkToItem = foundItem;
                            }
                        }

                    }
                    catch { }
                }
            }

			return result;
		}

        /// <summary>
        /// Returns the default that a document-library location defines for this property, or an
        /// empty string. Hidden properties, and property types outside the listed ones, get no
        /// default.
        /// </summary>
        protected override string GetMetadataLocationDefaultValue(InfoItemProperty property)
        {
            if (property.IsHidden)
            {
                return string.Empty;
            }

            if (property.Type == PropertyType.Computed || property.Type == PropertyType.Text ||
                 property.Type == PropertyType.MultipleChoice || property.Type == PropertyType.Number ||
                 property.Type == PropertyType.Currency || property.Type == PropertyType.DateTime || property.Type == PropertyType.AdministrationOnly)
            {
                // Location defaults are looked up only when the enclosing list is a document
                // library; other lists fall through to an empty string.
                if (this.GetParentList().BaseType == (int)SPBaseType.DocumentLibrary) // Document Library
                {
                    // The lookup key starts as the property name. It switches to the property's
                    // "Name" extra data when either the by-name lookup or the indexer lookup in
                    // its property set carries a "Name" key.
                    string propertyName = property.Name;
                    var sourceProperty = property.InfoItemPropertySet.GetPropertyByName(propertyName);
                    var destProperty = property.InfoItemPropertySet[propertyName];
                    if (sourceProperty != null && sourceProperty.ExtraDataCloned != null && sourceProperty.ExtraDataCloned.ContainsKey("Name"))
                    {
                        propertyName = property.GetExtraData("Name");
                    }
                    else if (destProperty != null && destProperty.ExtraDataCloned != null && destProperty.ExtraDataCloned.ContainsKey("Name"))
                    {
                        propertyName = property.GetExtraData("Name");
                    }

                    // The direct parent decides the first level. A library answers from its own
                    // defaults only. A folder answers from its own defaults and otherwise climbs
                    // through GetMetadataLocationDefaultValueFromParent.
                    if (this.Parent is SPS2003DocumentLibrary || this.Parent is SPS2003Folder)
                    {
                        if (this.Parent is SPS2003DocumentLibrary)
                        {
                            if (((SPS2003DocumentLibrary)this.Parent).MetaDataDefaults != null)
                            {
                                // The first entry whose FieldName equals the key wins; later
                                // entries with the same name are ignored.
                                var metaFld = ((SPS2003DocumentLibrary)this.Parent).MetaDataDefaults.Where(n => n.FieldName == propertyName).ToList();
                                if (metaFld.Count > 0)
                                {
                                    // A DateTime default of "[today]", compared without case, is
                                    // returned as the string form of
                                    // Utils.DateTimeTodayValueIndication instead of the literal
                                    // text.
                                    if (property.Type == PropertyType.DateTime && string.Compare(metaFld[0].DefaultValue, "[today]", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        return Utils.DateTimeTodayValueIndication.ToString();
                                    }
                                    return metaFld[0].DefaultValue;
                                }
                            }
                        }
                        else
                        {
                            if (((SPS2003Folder)this.Parent).MetaDataDefaults != null)
                            {
                                var metaFld = ((SPS2003Folder)this.Parent).MetaDataDefaults.Where(n => n.FieldName == propertyName).ToList();
                                if (metaFld.Count > 0)
                                {
                                    if (property.Type == PropertyType.DateTime && string.Compare(metaFld[0].DefaultValue, "[today]", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        return Utils.DateTimeTodayValueIndication.ToString();
                                    }
                                    return metaFld[0].DefaultValue;
                                }
                                else
                                {
                                    // Example: a file sits in Docs/A/B, folder B has no entry for
                                    // the key, and folder A has "Sales"; this call starts at A and
                                    // returns "Sales".
                                    return GetMetadataLocationDefaultValueFromParent(this.Parent.Parent, propertyName, property);
                                }
                            }
                            else
                            {
                                return GetMetadataLocationDefaultValueFromParent(this.Parent.Parent, propertyName, property);
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Recursive climb for location defaults. Each folder answers from its own MetaDataDefaults
        /// or defers to its parent. A document library answers or returns empty. Any other ancestor
        /// type ends the climb with an empty string, so the walk stops at the first library or
        /// non-folder ancestor.
        /// </summary>
        private string GetMetadataLocationDefaultValueFromParent(CompositeInfoItem parentProperty, string propertyName, InfoItemProperty property)
        {
            string defValue = string.Empty;
            if (parentProperty is SPS2003DocumentLibrary || parentProperty is SPS2003Folder)
            {
                if (parentProperty is SPS2003DocumentLibrary)
                {
                    if (((SPS2003DocumentLibrary)parentProperty).MetaDataDefaults != null)
                    {
                        var metaFld = ((SPS2003DocumentLibrary)parentProperty).MetaDataDefaults.Where(n => n.FieldName == propertyName).ToList();
                        if (metaFld.Count > 0)
                        {
                            if (property.Type == PropertyType.DateTime && string.Compare(metaFld[0].DefaultValue, "[today]", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return Utils.DateTimeTodayValueIndication.ToString();
                            }
                            return metaFld[0].DefaultValue;
                        }
                    }
                }
                else
                {
                    if (((SPS2003Folder)parentProperty).MetaDataDefaults != null)
                    {
                        var metaFld = ((SPS2003Folder)parentProperty).MetaDataDefaults.Where(n => n.FieldName == propertyName).ToList();
                        if (metaFld.Count > 0)
                        {
                            if (property.Type == PropertyType.DateTime && string.Compare(metaFld[0].DefaultValue, "[today]", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return Utils.DateTimeTodayValueIndication.ToString();
                            }
                            return metaFld[0].DefaultValue;
                        }
                        else
                        {
                            return GetMetadataLocationDefaultValueFromParent(parentProperty.Parent, propertyName, property);
                        }
                    }
                    else
                    {
                        return GetMetadataLocationDefaultValueFromParent(parentProperty.Parent, propertyName, property);
                    }
                }
            }
            return defValue;
        }

        public static SPS2003File CreateFromXmlItem(SPS2003Folder folder, string url, string name,
          InfoItem deploySource, CompositeDeploymentOptions deploymentOption, string version, out string errorMessage)
        {
            // Same construction and mapping as the SharePoint path; the steps below adjust the
            // mapped values for an XML source.
            var result = new SPS2003File(folder, url, name, deploySource, folder.ChildrenPropertySet, version, null, deploySource.VersionComments, false);
            result.MappingFromSourceItem(deploySource, deploymentOption, out errorMessage);

            // For on-premise-as-online stores, discussion-board titles have blocked extensions
            // removed, using the root server's BlockedExtensions list with an empty replacement.
            if (folder.InfoStore.IsOnPremiseAsOnline)
            {
                if (folder.GetParentList() != null)
                {
                    if ((folder.GetParentList().BaseType == (int)SPBaseType.DiscussionBoard)
                        && (result.Properties["Title"] != null))
                    {
                        result.Properties["Title"] = Utils.ReplaceBlockedExtension(((SPS2003VirtualServer)folder.RootItem).BlockedExtensions, 
                                                                                                            result.Properties["Title"].ToString(), string.Empty);
                    }
                }
            }

            // Title rules run in order. A generic list takes the item name. Then a site page (a
            // .aspx name in a site-page library) takes the name without its extension, e.g.
            // "Home.aspx" becomes "Home".
            bool isSitePage = SPSUtils.IsSitePage(folder, typeof(SPS2003DocumentLibrary)) && result.IsPage;
            if(folder.GetParentList().BaseType == (int)SPBaseType.GenericList)
                result.Properties["Title"] = name;
            if (isSitePage)
                result.Properties["Title"] = Path.GetFileNameWithoutExtension(name);

            // InfoPath form handling receives both the new item and its source after the title
            // rules have been applied.
            InfoPathServices.HandleInfoPathFormMapping(result, deploySource);

			// Version comments are capped at 1023 characters: a 1500-character comment keeps its
			// first 1023, and a note is appended to errorMessage.
			if(result.VersionComments.Length > 1023)
			{
				result.VersionComments = result.VersionComments.Substring(0, 1023);
				errorMessage += "Version Comments are longer than 1023 characters and were truncated.\r\n";
			}

			// A physical source file that is a document becomes an attachment when the target is a
			// list item. Its name is validated, gets the blocked-extension alternative and is
			// truncated to 128 characters.
			if (deploySource is IPhysicalFile && !string.IsNullOrEmpty((deploySource as IPhysicalFile).PhysicalPath) &&
				!deploySource.IsDataItem && result.IsDataItem)
			{
                
                string attachmentName = FileUtil.TruncateFilename(
                    SPS2003SourceHandler.AppendAlternativeExtensionToBlockedExtension(folder, folder.InfoStore.GetValidSPSFileName(deploySource.DisplayName, SPSUtils.IsSitePage(folder, typeof(SPS2003DocumentLibrary)))),
                    128, false);

                result.AddAttachment(
                    new FileDetails(
                        attachmentName, (deploySource as IPhysicalFile).PhysicalPath));
			}

			// Only sources implementing IRecurrenceItem can be recurring; every other source is
			// treated as non-recurring.
			var isRecurring = deploySource is IRecurrenceItem && ((IRecurrenceItem)deploySource).IsRecurring;
            if(isRecurring)
            {
            	// The recurrence XML is wrapped in a root element with the schema namespace and
            	// validated against the XSD embedded in this assembly. Data that fails validation
            	// leaves fRecurrence and RecurrenceData unset.
            	var xmlValidator = new XmlValidator(Assembly.GetExecutingAssembly().
                                               			GetManifestResourceStream(
                                               				"Talnelio.DE2.SPS2003.SPS2003RecurrenceSchema.xsd"));
				var strRecurrenceData = "<root xmlns=\"http://tempuri.org/SPS2003RecurrenceSchema.xsd\">" +
				                        ((IRecurrenceItem)deploySource).RecurrenceData + "</root>";
				if(xmlValidator.ValidateXml(XmlReader.Create(new StringReader(strRecurrenceData))))
				{
					var newFRecurrence = result.PropertySet["fRecurrence"];
					var newRecurrenceData = result.PropertySet["RecurrenceData"];

					if (newFRecurrence != null)
                	{
                		result.SetPropertyValue(newFRecurrence, isRecurring);
            		}

					if (newRecurrenceData != null)
					{
						// The recurrence data passes through CheckAndFixEventOccurrences, which
						// can add notes about repeatInstances to errorMessage.
						var strData = CheckAndFixEventOccurrences(((IRecurrenceItem)deploySource).RecurrenceData, ref errorMessage);
						result.SetPropertyValue(newRecurrenceData, strData);
					}
				}
			}
			
			// EventType is set from isRecurring alone, 1 for recurring and 0 otherwise, even when
			// the recurrence data failed validation above.
			var newEventType = result.PropertySet["EventType"];
			if (newEventType != null)
			{
				if(!isRecurring)
				{
					result.SetPropertyValue(newEventType, 0);
				}
				else
				{
					result.SetPropertyValue(newEventType, 1);
				}
			}

			var srcAttachments = deploySource.Attachments;
            if (srcAttachments != null && srcAttachments.Length > 0)
            {
                Log.WriteLine(result, "Deploying {0} attachments from '{1}' to new item '{2}'",
                    srcAttachments.Length, deploySource.Url, result.Url);
            	
            	// Holds lower-cased names already used, so duplicate detection ignores case.
            	var fileNames = new List<string>(srcAttachments.Length);
            	
				// One counter serves every duplicate in the loop: if "a.txt" and "b.txt" each
				// appear twice, the second copies become "a(1).txt" and "b(2).txt".
				int retry = 1;            	
            	foreach (var fileDetailse in srcAttachments)
				{                	
					// Attachments whose file is missing are skipped without a message; zero-length
					// files are skipped with one.
					if(LongPathFile.Exists(fileDetailse.Href))
					{					
						bool hasContent;
						using (var attachmentStream = LongPathFile.Open(fileDetailse.Href, FileMode.Open, FileAccess.Read, FileShare.Read))
							hasContent = attachmentStream.Length > 0;
						if (hasContent)
						{
	            			//replace not valid characters with underscores and trim double underscores
	            			var newFileName = FileUtil.TruncateFilename( 
														folder.InfoStore.GetValidSPSFileName(fileDetailse.Title,false),
														128, false);
							newFileName = SPS2003SourceHandler.AppendAlternativeExtensionToBlockedExtension(folder, newFileName);
							if(fileNames.Contains(newFileName.ToLower()))
							{
								var baseName = Path.GetFileNameWithoutExtension(newFileName);
								var ext = Path.GetExtension(newFileName);
								var number = string.Format("({0})", retry++);
								// The numbered name must still fit 128 characters. For a
								// 128-character name and suffix "(1)", dif is 3, so three
								// characters are cut from the base name before the extension is
								// added back.
								var dif = newFileName.Length + number.Length - 128;
								if(dif>0)
									baseName = baseName.Remove(baseName.Length - dif);
	
								newFileName = string.Format("{0}{1}{2}", baseName, number, ext);
							}
	
							// A case-insensitive match with the original title keeps the original
							// FileDetails. Any other name creates new details with the same Href
							// and Id and is logged as a rename.
							if(string.Compare(newFileName, fileDetailse.Title, true)!=0)
							{
								Log.WriteLine(result, "Attachment '{0}' has some invalid characters or has length greater than 128 characters and was renamed to '{1}'",
									fileDetailse.Title, newFileName);
	
								result.AddAttachment(new FileDetails(newFileName, fileDetailse.Href, fileDetailse.Id));
							}
							else
							{
								result.AddAttachment(fileDetailse);
							}
						
							// Records the final name, including any "(n)" suffix, for later
							// duplicate checks.
							fileNames.Add(newFileName.ToLower());
						}
						else
						{
							// This is an assignment rather than an append, so the message replaces
							// any text already in errorMessage, and only the last zero-byte file
							// is named.
							errorMessage = "The attachment '" + fileDetailse.Title + "' is of 0kb file size, Has Been Skip";
						}
					}
				}
            }

            // The Attachments flag is filled only when the target has that column and the mapping
            // left it null. It is true whenever the source listed attachments, even if every one
            // was skipped.
            var hasAttachment = result.PropertySet["Attachments"];
			if(hasAttachment != null && result.Properties[hasAttachment] == null )
				result.SetPropertyValue(hasAttachment, !(srcAttachments == null || srcAttachments.Length==0));

			return result;
		}

        protected override void CalcUrlByName()
		{
            var parentList = GetParentList();

            if (_infoStore.IsLoading || parentList is SPS2003List || !IsDocument)
				return;

            _url = Parent.Url + _infoStore.UrlSeparator + _name;
		}

		#endregion

		#region mapping

		/// <summary>
		/// Resets this item's properties to their defaults and refills them from the source through
		/// a property mapping. Column-level errors are joined into errorMessage, one per line.
		/// </summary>
		private void MappingFromSourceItem(InfoItem deploySource, CompositeDeploymentOptions deploymentOption, out string errorMessage)
		{
			errorMessage = string.Empty;

			// Composite items from a store at the source location are rejected with
			// DEUnexpectedException before any property is touched.
			if ((deploySource is CompositeInfoItem) && (deploySource.InfoStore.Location == InfoStoreLocation.Source))
				throw new DEUnexpectedException("deploySource");

			Properties.Clear();
			InitializeDefaultValues();

			var source = deploySource;

			// A stored mapping between the two property sets is used when one exists; otherwise a
			// default mapping is created.
			PropertyMapping propMapping = InfoStore.GetPropertyMapper(deploySource.PropertySet, PropertySet);
			if (propMapping == null)
			{
				propMapping = InfoStore.CreateDefaultPropertyMapping(deploySource.PropertySet, PropertySet);
			}

            // Each renamed column adds an old-to-new pair only when both names resolve and the old
            // source column has no targets yet, so existing mappings are kept.
            if (deploymentOption != null && deploymentOption.RenamedColumns != null && deploymentOption.RenamedColumns.Count > 0)
            {
                foreach (var columnNames in deploymentOption.RenamedColumns)
                {
                    var ii = deploySource.PropertySet.GetPropertyByName(columnNames.OldName);
                    var ij = this.PropertySet.GetPropertyByName(columnNames.NewName);
                    if (ii != null && ij != null && propMapping.GetTargetsOf(ii) == null)
                    {
                        propMapping.Add(ii, ij);
                    }
                }
            }

			Dictionary<InfoItemProperty, string> columnsErrors;
			MapPropertyValues(propMapping, source.Properties, false, out columnsErrors);


			if (columnsErrors.Count > 0)
			{
				foreach(var errorMsg in columnsErrors)
				{
					errorMessage += errorMsg.Value + "\r\n";
				}
			}

			// Listeners are told once, after the whole mapping, that all properties changed.
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "All"));
		}

		/// <summary>
		/// FileSizeDisplay is shown through Utils.GetFileSizeString when its value parses as a
		/// long. A non-numeric value is returned as its raw text, and a null value as null. All
		/// other properties use the base formatting.
		/// </summary>
		public override string GetPropertyString(InfoItemProperty property)
		{
			if (property.Name == "FileSizeDisplay")
			{
				
				if (Properties[property] == null)
					return null;

				try
				{
					long fileSize;
					if (!long.TryParse(Properties[property].ToString(), out fileSize))
					{
						return Properties[property].ToString();
					}

					return Utils.GetFileSizeString(fileSize);
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
			else
			{
				return base.GetPropertyString(property);
			}
		}
		#endregion

		#endregion

		#region SPSProperties

        /// <summary>
        /// Walks Parent links until it reaches an SPS2003BaseList. The item must have such an
        /// ancestor, because the loop has no other exit.
        /// </summary>
        public SPS2003BaseList GetParentList()
        {
            CompositeInfoItem item = this.Parent;
            while (!(item is SPS2003BaseList))
            {
                item = item.Parent;
            }
            return ((SPS2003BaseList)item);
        }

        /// <summary>
        /// The parent list's own parent is cast to SPS2003Area, so this works only for lists placed
        /// directly under an area.
        /// </summary>
        public SPS2003Area GetParentArea()
        {
            var parentList = this.GetParentList();
            return ((SPS2003Area)parentList.Parent);
        }
		
		/// <summary>
		/// An empty string is refused with ArgumentException, while null is accepted. Each accepted
		/// assignment raises an "spsId" modification, even when the value is unchanged.
		/// </summary>
		public string SpsId
		{
			get { return _spsId; }
			set
			{
				if (value == string.Empty)
					throw new ArgumentException("value");

				_spsId = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "spsId"));
			}
		}

		public string ProgId { get; set; }

        public string PageZones { get; set; }

		#endregion

		#region InfoItem members

		/// <summary>
		/// Display-name rules apply in this order. Document-library items use the base name. Other
		/// SPS2003List items use a non-empty Title, then the Objective value in meeting-objective
		/// lists. Area-listing items use a non-empty Title. Everything else falls back to the base
		/// name.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				var baseList = GetParentList();

                if (baseList is SPS2003List && baseList.BaseType == (int)SPBaseType.DocumentLibrary) // Document library
					return base.DisplayName;

                if (baseList is SPS2003List && !string.IsNullOrEmpty(this.Title))
                    return this.Title;

                if (baseList is SPS2003List && baseList.ServerTemplate == (int)SPListTemplateType.MeetingObjective && Properties["Objective"] != null)
                    return Properties["Objective"].ToString();

                if (baseList is SPS2003AreaListing && !string.IsNullOrEmpty(this.Title))
                    return this.Title;

				return base.DisplayName;
			}
		}
        public string Title
        {
            get
            {
                if (base.PropertySet["Title"] != null) return (string)base.Properties["Title"]; //make it work for scanned documents, etc

				if (base.PropertySet["URL"] != null)
					// for Links list
				{
					string tempStr = (string) base.Properties["URL"];
					if (tempStr != null) {
						int tempIndex = tempStr.IndexOf(',');
						if (tempIndex < 0) //If comma is not present, display the whole text. A match cannot be found so return whole text
							return tempStr;

						string visibleTempStr = tempStr.Substring(0, tempIndex).Trim();
						string hiddenTempStr = tempStr.Substring(tempIndex+1).Trim();
						//If formating is of "URL, Description" where they are the same
						if (visibleTempStr == hiddenTempStr)
							return visibleTempStr; //Return the Visible (which could be the one and only property)
						else
							return tempStr; // return whole text because the parts are different
					}
				}

                return null;
            }
        }

        /// <summary>
        /// The source XML records the store type, the parent list's Guid and site URL, the SPS id
        /// and this URL. A missing list or site leaves Guid.Empty or an empty site URL.
        /// </summary>
        protected override CalneNia.SourceXmlGenerator GetSourceXml()
        {
        	var listGuid = Guid.Empty;
			var siteUrl = string.Empty;
			var parentList = GetParentList();
			if(parentList != null)
			{
				listGuid = parentList.Guid;
				var parentSite = parentList.GetParentSite();
				if (parentSite != null)
				{
					siteUrl = parentSite.Url;
				}
			}
            return new SPS2003FileSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), listGuid, siteUrl, SpsId, Url);
        }


		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="name">The value.</param>
		protected override void SetName(string name)
		{
			// While the store is loading, names are kept exactly as given. Afterwards, blog items
			// in a store that is not the target also keep their name, and every other name goes
			// through GetValidSPSFileName with the parent's site-page status.
			if (_infoStore.IsLoading)
			{
				base.SetName(name);
				return;
			}

            var isSitePage = SPSUtils.IsSitePage(Parent, typeof(SPS2003DocumentLibrary));
			var val = InfoStore.InfoStoreType == InfoStoreType.Blog && !_infoStore.IsTarget? name : InfoStore.GetValidSPSFileName(name, isSitePage);
            base.SetName(val);
		}

		/// <summary>
		/// Sets the URL.
		/// </summary>
		/// <param name="url">The value.</param>
		protected override void SetUrl(string url)
		{
			if (_infoStore.IsLoading)
			{
				base.SetUrl(url);
				return;
			}
			
			// Only the last segment of the URL is made valid; the rest stays as given. For a
			// display-form URL the split point is the '?' after "/DispForm.aspx", otherwise the
			// last '/'.
			var index = 0;
			if (url.Contains("/DispForm.aspx?"))
			{
				const string SEARCH_STRING1 = "/DispForm.aspx?";
				const int SEARCH_STRING1_LENGTH = 14;
				index = url.IndexOf(SEARCH_STRING1) + SEARCH_STRING1_LENGTH;
			}
			else
			{
				index = url.LastIndexOf('/');
			}
			// An index of 0 or -1 (no '/', or only a leading one) leaves the URL unchanged.
			if (index > 0)
			{
				var first = url.Substring(0, index + 1);
				var last = url.Substring(index + 1);
                var isSitePage = SPSUtils.IsSitePage(Parent, typeof(SPS2003DocumentLibrary));
                base.SetUrl(first + InfoStore.GetValidSPSFileName(last, isSitePage));
			}
			else
			{
				base.SetUrl(url);
			}
		}

		/// <summary>
		/// Size comes from FileSizeDisplay, falling back to "File Size" when the first is missing,
		/// empty or zero. Both must hold text that long.Parse accepts, or the getter throws.
		/// </summary>
		public override double Size
		{
			get
			{
				if(base.Properties["FileSizeDisplay"] == null && base.Properties["File Size"] == null )
					return 0;
				
				double size = 0;
				if(base.Properties["FileSizeDisplay"] != null )
					size = string.IsNullOrEmpty(base.Properties["FileSizeDisplay"].ToString()) ? 0 : long.Parse(base.Properties["FileSizeDisplay"].ToString()); 

				if(size.Equals(0) && base.Properties["File Size"]!=null)
					size = string.IsNullOrEmpty(base.Properties["File Size"].ToString()) ? 0 : long.Parse(base.Properties["File Size"].ToString());

				return size;
			}
		}

		/// <summary>
		/// True only when Attachments holds text that bool.Parse reads as true; any other non-null
		/// text makes the getter throw.
		/// </summary>
		public bool HasAttachment
		{
			get
			{
				return base.Properties["Attachments"]!=null && bool.Parse(base.Properties["Attachments"].ToString());
			}
		}

		public bool IsPage
		{
			get { return Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// IsDocument and IsDataItem are exact opposites, both decided by whether the enclosing
		/// list is a document library.
		/// </summary>
		public bool IsDocument
		{
            get { return this.GetParentList().BaseType == (int)SPBaseType.DocumentLibrary; } // Document Library
		}

		public override bool IsDataItem
		{
            get { return !(this.GetParentList().BaseType == (int)SPBaseType.DocumentLibrary); } // Document Library
		}

		/// <summary>
		/// A version whose second part is "0", or that has no second part, counts as major: "3.0"
		/// and "3" are major, "3.2" is not, and a null or empty version is not.
		/// </summary>
		public bool IsMajorVersion
		{
			get
            {
                bool retVal = false;
                if (!string.IsNullOrEmpty(base.Version))
                {
                    if (base.Version.Split(StringSplits.Period).Length >= 2)
                    {
                        if (!string.IsNullOrEmpty(base.Version.Split(StringSplits.Period)[1]) && base.Version.Split(StringSplits.Period)[1] == "0")
                            retVal = true;
                    }
                    else retVal = true;
                }
                return retVal;
			}
		}
		
		/// <summary>
		/// True once a non-empty SharePoint id has been set.
		/// </summary>
		public bool IsInSps
		{
			get
			{
				return !string.IsNullOrEmpty(_spsId);
			}
		}


	    /// <summary>
	    /// Builds the link opened for this item. Items not yet in the store open their deploy
	    /// source. Otherwise the URL depends on the parent list's template, on the
	    /// RegisterDocumentOpenLinkOnLRS setting, and on whether this is the latest version.
	    /// </summary>
	    public override string UrlForOpenCommand
	    {
	        get
	        {
	            if (DeploySource != null && !InfoStore.ItemExists(this))
	            {
	                return DeploySource.Url;
	            }

				var parentList = GetParentList();

                // Check if we should register document open links on LRS
                var writeLog = false;
                // A missing or unparsable setting leaves writeLog false.
                bool.TryParse(ConfigurationManager.AppSettings["RegisterDocumentOpenLinkOnLRS"], out writeLog);

                // In cases of webpart pages, just return what's migrated 
                if (parentList == null|| parentList.ServerTemplate == (int)SPListTemplateType.WebPageLibrary || parentList.ServerTemplate == (int)SPListTemplateType.PagesLibrary)    
                {
					return base.UrlForOpenCommand;
				}

                // Home-page library items open at their own URL. Web-page and pages libraries, or
                // a missing list, use the base link.
                if (parentList.ServerTemplate == (int)SPListTemplateType.HomePageLibrary)
                {
					return Url;
				}

				// Posts, comments and categories use their own display pages; every other template
				// uses DispForm.aspx.
				var displayPageName = this.GetDisplayPageNameForListItemUrl(parentList.ServerTemplate);
                string retVal;

                object uiVersion = base.Properties["_UIVersion"];

                // Category links carry both SpsId and DisplayName in the query, e.g.
                // "…/Category.aspx?CategoryID=4&Name=News".
                if (parentList.ServerTemplate == (int)SPListTemplateType.Categories)
				{
					retVal = string.Format("{0}/{1}?CategoryID={2}&Name={3}", parentList.Url, displayPageName, SpsId, DisplayName);
				}
                //for link reporting
                else if ((parentList is SPS2003DocumentLibrary || parentList is SPS2003ImageLibrary))
                {
                    // When link reporting is on and the migration API is off, library files get a
                    // direct file URL instead of a form link. The list's path below the root
                    // server decides how many leading characters of FileRef to drop: up to the
                    // first '/' for SPS2007 sources, up to the last '/' otherwise.
                    if (!Options.OptionMigrationApi_IsUsing & writeLog)
                    {
                        var subUrl = parentList.Url.Remove(0, parentList.RootItem.Url.Length);
                        var index = 0;
                         
                        if(SourceXml.SourceInfoStoreType == InfoStoreType.SPS2007.ToString())//2007 blog 
                        {
                            index = subUrl.IndexOf("/");
                        }
                        else
                        {
                            index = subUrl.LastIndexOf("/");
                        }
                       
                        var rUrl = Properties["FileRef"].ToString().Remove(0, index);

                        var sitePathUri = new Uri(parentList.Parent.Url);

                        // The remaining FileRef is resolved against the site URL. When the
                        // resolved path begins with the site's local path, that prefix is cut and
                        // the rest unescaped, so it can be appended to the site URL.
                        var fileUri = new Uri(sitePathUri, rUrl);
                         

                        var fileRelativeUrl = rUrl;
                        var filePath = fileUri.PathAndQuery;
                        var siteRelativeUrl = sitePathUri.LocalPath;

                        if (filePath.StartsWith(siteRelativeUrl))
                        {
                            fileRelativeUrl = Uri.UnescapeDataString(filePath.Substring(siteRelativeUrl.Length));
                        }
                        string tmp; 
                        // The latest version links straight to the file; older ones go through the
                        // site's _vti_history folder, with the _UIVersion value placed before the
                        // relative path.
                        if (this.IsLastVersion)
                        { 

                            tmp = parentList.Parent.Url + fileRelativeUrl;
                        }
                        else
                        {
                            tmp = parentList.Parent.Url + "/_vti_history/" + (uiVersion != null ? uiVersion.ToString() : null) + fileRelativeUrl;
                        }
                        return tmp;
					}
					// Without link reporting, library items use the display page in the list's
					// Forms folder.
					retVal = string.Format("{0}/Forms/{1}?ID={2}", parentList.Url, displayPageName, SpsId);
				}
				else
				{
					retVal = string.Format("{0}/{1}?ID={2}", parentList.Url, displayPageName, SpsId);
				}
				// The latest version returns the form link as built; older versions get version
				// information added below.
				if(this.IsLastVersion)
					return (retVal);
				
	            // With link reporting on, an older version whose FileRef contains the list's
	            // display name at a position above 0 gets a _vti_history link that starts one
	            // character before that name. In every other case "&VersionNo=" and the _UIVersion
	            // value are appended to the form link.
	            if (uiVersion != null)
				{
					if (!Options.OptionMigrationApi_IsUsing & writeLog)
					{
					    var fileRelativeUrl = Properties["FileRef"];

                        // The list display name is looked for in FileRef; when it is missing the
                        // VersionNo form below is used instead.
                        var relativeUrlIndex = fileRelativeUrl.ToString().IndexOf(parentList.DisplayName, StringComparison.Ordinal);

						if (relativeUrlIndex > 0)
						{
					    var fileRelativeUrlString2 = fileRelativeUrl.ToString().Remove(0, relativeUrlIndex-1);

						return (parentList.Parent.Url + "/_vti_history/" + (uiVersion != null ? uiVersion.ToString() : null) + fileRelativeUrlString2);
						}
					}
					return (string.Format("{0}&VersionNo={1}", retVal, uiVersion));
				}
				// Without a _UIVersion value the plain form link is returned, even for older
				// versions.
				return (retVal);
	        }
	    }

	    private string GetDisplayPageNameForListItemUrl(int serverTemplate)
	    {
	        switch (serverTemplate)
	        {
                case (int)SPListTemplateType.Posts:
	                return "Post.aspx";
                case (int)SPListTemplateType.Comments:
	                return "ViewComment.aspx";
                case (int)SPListTemplateType.Categories:
                    return "Category.aspx";
	        }
	        return "DispForm.aspx";
	    }

	    #endregion

        #region Children

        private SPS2003File _parentItem;
        /// <summary>
        /// Only SPS2003File instances or null are accepted; anything else throws
        /// InvalidOperationException. Assigning the same reference again raises no event.
        /// </summary>
        public InfoItem ParentItem
        {
            get { return _parentItem; }
            set
            {
                if (ReferenceEquals(_parentItem, value))
                    return;
                if ((value != null) && !(value is SPS2003File))
                    throw new InvalidOperationException("ParentItem must be of type SPS2003File");
                _parentItem = (SPS2003File)value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "parentItem"));
            }
        }

		#region LinkToItem

		private InfoItem _linkToItem = null;
		/// <summary>
		/// Changing the link subscribes to the new item's InfoItemModified and its parent's
		/// ChildRemoved, and unsubscribes from the old item's. Changes in the linked item are
		/// forwarded, and removal through that parent clears the link. A new item must have a
		/// non-null Parent, and same-reference assignments do nothing.
		/// </summary>
		public InfoItem LinkToItem
		{
			get { return _linkToItem; }
			set
			{
				if(ReferenceEquals(_linkToItem,value))
					return;

				if (value != null)
				{
					value.InfoItemModified += OnLinkToItemModified;
					value.Parent.ChildRemoved += OnLinkToItemRemoved;
				}
				if (_linkToItem != null)
				{
					_linkToItem.InfoItemModified -= OnLinkToItemModified;
					_linkToItem.Parent.ChildRemoved -= OnLinkToItemRemoved;
				}

				_linkToItem = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "LinkToItem"));
			}
		}

		/// <summary>
		/// Re-raises any change in the linked item as a "LinkToItemModified" change of this item.
		/// </summary>
		private void OnLinkToItemModified(object sender, InfoItemModifiedEventArgs e)
		{
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "LinkToItemModified"));
		}

		/// <summary>
		/// Clears the link through the setter, which also removes both subscriptions and raises a
		/// LinkToItem change.
		/// </summary>
		private void OnLinkToItemRemoved(object sender, InfoItemModifiedEventArgs e)
		{
			LinkToItem = null;
		}
		#endregion

        #endregion

        #region privates

        private string _spsId;

		/// <summary>
		/// Reads the first repeatInstances element of the recurrence XML and reports values that
		/// are not integers or are 999 or more. The note added to errorMessage differs depending on
		/// Options.AutoFixOccurences.
		/// </summary>
		private static string CheckAndFixEventOccurrences(string strRecurrenceData, ref string errorMessage)
		{
			var retVar = strRecurrenceData;
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.LoadXml(strRecurrenceData);
			var nl = doc.GetElementsByTagName("repeatInstances");
			if(nl.Count > 0)
			{
				int occValue;
				// Example: the text "1200" gives occValue 1200 and a note. The text "x" fails to
				// parse and leaves occValue at 0, which the note then shows.
				if(!int.TryParse(nl[0].InnerXml, out occValue) || occValue >= 999)
				{
					if (!Options.AutoFixOccurences)
					{
						errorMessage += string.Format("Event occurrences value '{0}' is greater than 999.\r\n", occValue);
						return retVar;
					}

					errorMessage += string.Format("Event occurrences value '{0}' is greater than 999 and will be truncated to 999.\r\n", occValue);
				}
			}

			return retVar;
		}

        public void AddWebPartsToFile(IEnumerable<TzSPWebPart> webParts)
        {
            _webPartCollection.AddRange(webParts);
            RaiseModified();
        }

        public void AddWebPartToFile(TzSPWebPart webPart)
        {
            _webPartCollection.Add(webPart);
            RaiseModified();
        }

        /// <summary>
        /// A null list simply empties the collection before the modification event.
        /// </summary>
        public void ReplaceWebPartsOfFile(IEnumerable<TzSPWebPart> webParts)
        {
            _webPartCollection.Clear();
            if (webParts != null) _webPartCollection.AddRange(webParts);
            RaiseModified();
        }

        public TzSPWebPartCollection TzSPWebPartCollection
        {
            get { return _webPartCollection; }
        }

        /// <summary>
        /// Welcome-page status is taken from an SPS2003File deploy source when there is one.
        /// Otherwise a parsable isHomepage property decides. Failing both, the URL is compared
        /// without case to the site's WelcomePageUrl after turning "%20" into spaces, and a site
        /// without a welcome URL gives false.
        /// </summary>
        public bool IsWelcomePage
        {
            get
            {
                if(DeploySource is SPS2003File)
                    return ((SPS2003File)DeploySource).IsWelcomePage;

                var isHomepage = Properties.GetPropertyValueByName("isHomepage");
                if (isHomepage != null)
                {
                    bool ret;
                    if (Boolean.TryParse(isHomepage.ToString(), out ret))
                        return ret;
                }

                var url = Url.Replace("%20", " ");
                var welcomeUrl = GetParentList().GetParentSite().WelcomePageUrl;
                if (welcomeUrl == null)
                    return false;
                var welcome = welcomeUrl.Replace("%20", " ");

                return string.Compare(url, welcome,StringComparison.OrdinalIgnoreCase) == 0;
            }
        }
       

        #endregion

    }
}
