/*
 * Validates an item tree before it is written to a SharePoint-style target, and rewrites item
 * names with find-and-replace rules. CheckStructure visits an item, asks CheckItem for its problem
 * lines, and then recurses into children in parallel, merging every non-empty message into one
 * concurrent dictionary keyed by item. CheckItem picks its checks from the item's runtime type:
 * sites, lists and files each have their own. It covers name and URL lengths, blocked extensions,
 * attachments, file and version sizes, property values, hyperlinks and lookup columns. GetNewName
 * passes a name through FindAndReplaceName and then GetLegalNameForItem.
 * RefreshFindAndReplaceMappingFromFile loads the rules that FindAndReplaceName consumes from an
 * XML file and stores them in FindAndReplaceList.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Utilities;
using Talnelio.DE2.XmlStore;
using System.Threading.Tasks;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Web;
using Talnelio.Common.LongPath;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore : InfoStore
    {

        #region Methods (5) 

        // Private Methods (1) 

        /// <summary>
        /// Thr method performs validations that can be done on a single item
        /// (it does not check consistancy across different items)
        /// </summary>
        private string CheckItem(InfoItem item, bool ignoreExistItems, out bool checkChildren, ref DeploymentErrorLevel errorLevel)
        {
            // Broken items return null, so CheckStructure records nothing for them.
            if (item.IsBroken)
            {
                checkChildren = false;
                return null;
            }
            checkChildren = true;
            // The limit depends on the item's runtime type and its parent. Inside the site branch
            // this variable is later reused to hold a different limit.
            int allowedNameLen = GetMaxNameLen(item.GetType(), item.Parent, false);
            string fullUrl;
            try
            {
                // Only SPS2010 stores percent-encode the path first, so the later length check
                // counts encoded characters: "a b" becomes "a%20b", which is five characters
                // instead of three. If encoding throws, the raw URL is used. fullUrl is read only
                // by the general URL-length check further down.
                if (item.InfoStore.InfoStoreType == InfoStoreType.SPS2010)
                    fullUrl = HttpUtility.UrlPathEncode(item.Url);
                else
                    fullUrl = item.Url;
            }
            catch
            {
                fullUrl = item.Url;
            }

            // Deleted items are always skipped. Items that already exist in the target are skipped
            // only when ignoreExistItems is set and no commit commands have run for them. Both
            // cases return null with checkChildren left true.
            if ((ignoreExistItems && ExistsInSPS2003(item) && !_itemCommitCommandsExecuted.ContainsKey(item)) || item.IsDeleted)
                return null;

            // Each problem is added as its own line. The final Trim removes the trailing line
            // break, and returns an empty string when nothing was found.
            StringBuilder result = new StringBuilder();

            // Checking Site (normal or root)
            Type itemType = item.GetType();
            // This matches SPS2003Site and any subclass, so root and ordinary sites both enter
            // this branch. Only problems found in this branch raise errorLevel to Error.
            if (itemType == typeof(SPS2003Site) || itemType.IsSubclassOf(typeof(SPS2003Site)))
            {
                if (item is SPS2003RootWss)
                { // length of name is site url within given web application
                    if (item.Url.Length - item.Parent.Url.Length > allowedNameLen)
                    {
                        result.AppendLine(string.Format("Site Name in Url exceeds {0} characters", allowedNameLen));
                        errorLevel = DeploymentErrorLevel.Error;
                    }
                }
                else
                {   // length of name is site inner url within given web - 1 for concat '/'
                    // The extra 1 discounts the joining slash. A parent URL of 20 characters and
                    // an item URL of 25 give 25 - 20 - 1 = 4, which is exactly the length of a
                    // four-character name.
                    if (item.Url.Length - item.Parent.Url.Length - 1 > allowedNameLen)
                    {
                        result.AppendLine(string.Format("Site Name in Url exceeds {0} characters", allowedNameLen));
                        errorLevel = DeploymentErrorLevel.Error;
                    }
                }

                // From here on, allowedNameLen holds the limit for the whole internal URL, chosen
                // by the item type and this store's type. The message below quotes
                // MaxCompleteUrlLen rather than this computed value.
                allowedNameLen = GetMaxInternalCompleteUrlLen(item.GetType(), GetType());
                if (item.Url.Length > allowedNameLen)
                {
                    result.AppendLine(
                           String.Format("Site Url exceeds {0} characters (with system path such as '/default.aspx' added to Url)",
                               MaxCompleteUrlLen));
                    errorLevel = DeploymentErrorLevel.Error;
                }
            }
            else if ((!(item is SPS2003BaseList) || ((SPS2003BaseList)item).BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary))
            {
                // This covers every non-site item except lists whose base type is DocumentLibrary.
                // A name problem here adds a message but does not change errorLevel.
                if (item.Name.Length > allowedNameLen)
                {
                    string itemType1;
                    // When the name and URL are the same string, the message calls it a URL so the
                    // text matches what the user sees.
                    if (item.Name == item.Url)
                        itemType1 = "URL";
                    else
                        itemType1 = "Name";

                    result.AppendLine(
                        String.Format("{0} exceeds {1} characters", itemType1, allowedNameLen));
                }
            }

            // Checking general item (it doesn't matter what it is. it's even Url length is OK
            int allowedUrlLen = GetMaxAllowedUrlLength(true);
            // This check runs for every item that reaches this point, whatever its type. The
            // reported length comes from Utils.GetLongUrlLength, not from string.Length.
            if (Utils.CheckLongUrl(fullUrl, allowedUrlLen))
            {
                result.AppendLine(
                    String.Format("URL exceeds {0} characters, current length is {1} characters",
                        allowedUrlLen, Utils.GetLongUrlLength(fullUrl)));
                checkChildren = true;
            }

            // Checking specific item(file, calendar item, etc)
            if (item is SPS2003File)
            {
                // The physical-path check runs only when the migration API option is on and the
                // item is not a data item. Its text is appended only when it is non-empty.
                if (Options.OptionMigrationApi_IsUsing && !item.IsDataItem)
                {
                    if (!String.IsNullOrEmpty(CheckItemPhysicalPathLength(item)))
                        result.AppendLine(CheckItemPhysicalPathLength(item));
                }
                // The parent list's BaseType decides which of the following checks apply to this
                // file.
                SPS2003BaseList list = ((SPS2003File)item).GetParentList();

                // This if/else-if/else chain runs exactly one branch: area listings without a
                // link, then blocked extensions in document libraries, then attachments in generic
                // lists and discussion boards. A listing with no link is reported unless its
                // AreaListingType value is null or "Person".
                if (list is SPS2003AreaListing && ((SPS2003File)item).LinkToItem == null)
                {
                    if ((item.Properties[AreaListingType.Name] != null && item.Properties[AreaListingType.Name].ToString() != "Person"))
                    {
                        result.AppendLine("Listing does not link to any item");
                        checkChildren = false;
                    }
                }
                else if (((SPS2003VirtualServer)item.RootItem).BlockedExtensions != null && ((SPS2003VirtualServer)item.RootItem).BlockedExtensions.Length > 0 && list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                {
                    // Every blocked extension is given a leading dot if it lacks one and then
                    // compared, ignoring case, with the end of the trimmed name. For example,
                    // "exe" becomes ".exe" and matches "Setup.EXE". The first match stops the
                    // loop.
                    var name = item.Name.Trim();
                    foreach (string blockedExtension in ((SPS2003VirtualServer)item.RootItem).BlockedExtensions)
                    {
                        string blockedExt = blockedExtension.StartsWith(".") ? blockedExtension : "." + blockedExtension;
                        if (name.EndsWith(blockedExt, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.AppendLine("Item name ends with a blocked extension, and might not be uploaded to SharePoint");
                            checkChildren = false;
                            break;
                        }
                    }
                }
                else
                {
                    // Attachments are checked only for generic lists and discussion boards, and
                    // only when the item carries an attachment collection.
                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList || list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    {

                        if (item.Attachments != null)
                        {
                            foreach (FileDetails attachment in item.Attachments)
                            {
                                // The checks run in order. A too-long path, an empty file or a
                                // missing file each ends the checks for that attachment with
                                // continue, and the loop moves to the next one.
                                String attchTitle = attachment.Title.Trim();
                                // Href is compared against the same limit that is used for item
                                // URLs.
                                if (attachment.Href.Length > allowedUrlLen)
                                {
                                    result.AppendLine("The physical path of attachment '" + attchTitle + "' exceeded " + allowedUrlLen + " characters, and might not be uploaded to SharePoint");
                                    checkChildren = false;
                                    continue;
                                }
                                // An existing file is opened read-only just to read its length. A
                                // zero-byte attachment is reported.
                                if (LongPathFile.Exists(attachment.Href))
                                {
                                    using (var attachmentStream = LongPathFile.Open(attachment.Href, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    if (attachmentStream.Length == 0)
                                    {
                                        result.AppendLine("The attachment '" + attachment.Title + "' is of 0kb file size, and might not be uploaded to SharePoint");
                                        checkChildren = false;
                                        continue;
                                    }
                                }
                                else if (item.DeploySource != null && !(InfoStoreUtility.GetInfoStoreGenericType(item.DeploySource.InfoStore) == InfoStoreGenericType.ProductionKey))
                                {
                                    // A missing file is reported only when the item has a deploy
                                    // source whose store is not of the ProductionKey generic type.
                                    // Otherwise the attachment falls through to the URL and
                                    // extension checks. This message is added with Append, so no
                                    // line break follows it.
                                    result.Append("The attachment '" + attchTitle + "' of data item '" + item.Name + "' wasn't found in the filestore '" + attachment.Href + "'.");
                                    checkChildren = false;
                                    continue;
                                }

                                // The expected URL length is the parent list URL plus fixed
                                // allowances plus the title. With a parent URL length of 100 and
                                // the title "report.pdf" (10), this gives 100 + 14 + 7 + 10 = 131,
                                // which is reported when allowedUrlLen is below 131.
                                if (Utils.GetLongUrlLength(item.Parent.Url) + 14 + 7 + attchTitle.Length > allowedUrlLen) // "/Attachments/ID/
                                {
                                    result.AppendLine("The expected URL of attachment '" + attchTitle + "' exceeded " + allowedUrlLen + " characters, and might not be uploaded to SharePoint");
                                    checkChildren = false;
                                }
                                else
                                {
                                    // The blocked-extension test on the attachment title runs only
                                    // when the expected URL fits.
                                    if (((SPS2003VirtualServer)item.RootItem).BlockedExtensions != null && ((SPS2003VirtualServer)item.RootItem).BlockedExtensions.Length > 0)
                                    {
                                        foreach (string blockedExtension in ((SPS2003VirtualServer)item.RootItem).BlockedExtensions)
                                        {
                                            string blockedExt = blockedExtension.StartsWith(".") ? blockedExtension : "." + blockedExtension;
                                            if (attchTitle.EndsWith(blockedExt, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                result.AppendLine("Attachment '" + attchTitle + "' ends with a blocked extension, and might not be uploaded to SharePoint");
                                                checkChildren = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // For document libraries, a size that was read into the deploy source's properties
                // takes priority over DeploySource.Size. The (long) cast unboxes, so the stored
                // value must be a boxed long.
                if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary && item.DeploySource != null)
                {
                    //when file size is pulled using filesprop collection
                    bool pulledFilesPropFileSize = false;
                    foreach (KeyValuePair<InfoItemProperty, object> pair in item.DeploySource.Properties)
                    {
                        if (pair.Key.PropertyType == PropertyType.Size)
                        {
                            pulledFilesPropFileSize = true;
                            // pulledFilesPropFileSize becomes true at the first Size property even
                            // when that size passes, so the fallback below is then skipped.
                            string errorMessage = CheckMaxMinFileSize((long)pair.Value, ((SPS2003VirtualServer)item.RootItem).MaxFileSize, item.NumVersions);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                result.AppendLine(errorMessage);
                                checkChildren = false;
                                break;
                            }
                        }
                    }
                    //when file size is not pulled using filesprop collection
                    if (!pulledFilesPropFileSize)
                    {
                        // This path appends the message but leaves checkChildren unchanged.
                        string errorMessage = CheckMaxMinFileSize((long)item.DeploySource.Size, ((SPS2003VirtualServer)item.RootItem).MaxFileSize, item.NumVersions);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            result.AppendLine(errorMessage);
                        }
                    }

                }
                // Each version of a multi-version document-library file is checked separately with
                // versions = 1, so an empty version is always reported as 0KB. The loop stops at
                // the first failing version.
                if (item.NumVersions > 1 && ((list.BaseType)).Equals((int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary))
                {
                    long maxFileSize = ((SPS2003VirtualServer)item.RootItem).MaxFileSize;
                    foreach (var version in item.Versions)
                    {
                        if (version.DeploySource != null)
                        {
                            string errorMessage;
                            if (version.DeploySource is SPS2003File)
                            {
                                // CheckMaxMinFileSize returns string.Empty rather than null when
                                // the size passes, so a Length greater than zero means a message
                                // was returned.
                                errorMessage = CheckMaxMinFileSize((long)version.DeploySource.Size, maxFileSize, 1);
                                if (errorMessage.Length > 0)
                                {
                                    result.AppendLine("Document version " + errorMessage);
                                    checkChildren = false;
                                    break;
                                }
                            }
                            // For XmlFile versions, the recorded "fileSize" property is used when
                            // present. A value that does not parse leaves 0, which then produces
                            // the 0KB message.
                            if (version.DeploySource is XmlFile)
                            {
                                XmlFile current = (XmlFile)version.DeploySource;
                                //while deploying from API file properties will have physical file size recorded in file size properties other wise deploy source file check is required
                                if (current.Properties["fileSize"] != null)
                                {
                                    long.TryParse(current.Properties["fileSize"].ToString(), out long itemFileSize);
                                    errorMessage = CheckMaxMinFileSize(itemFileSize, maxFileSize, 1);
                                    if (errorMessage.Length > 0)
                                    {
                                        result.AppendLine("Document version " + errorMessage);
                                        checkChildren = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Without a recorded size, the physical file at
                                    // UrlForOpenCommand is measured. If that file does not exist,
                                    // the version is not size-checked.
                                    if (File.Exists(version.DeploySource.UrlForOpenCommand))
                                    {
                                        var info = new FileInfo(version.DeploySource.UrlForOpenCommand);
                                        errorMessage = CheckMaxMinFileSize(info.Length, maxFileSize, 1);
                                        if (errorMessage.Length > 0)
                                        {
                                            result.AppendLine("Document version " + errorMessage);
                                            checkChildren = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                List<InfoItemProperty> requiredProperties = new List<InfoItemProperty>();
                List<InfoItemProperty> linkProperties = new List<InfoItemProperty>();
                List<InfoItemProperty> propertyNamesInDefaultCT = new List<InfoItemProperty>();

                var defaultCTName = string.Empty;

                // The default content type is the first name in ContentTypeOrder, matched by name
                // ignoring case. Its fields decide the third argument to IsValidValue for
                // properties that are not lookups.
                if (list.ContentTypeOrder != null && list.ContentTypeOrder.Count > 0 && list.ContentTypes.Count > 0)
                {
                    defaultCTName = list.ContentTypeOrder[0];

                    // FindIndex gives -1 when no content type name matches, and then no fields
                    // are added.
                    var ctIndex = list.ContentTypes.FindIndex(x => string.Compare(x.Name, defaultCTName, true) == 0);

                    if (ctIndex >= 0)
                        propertyNamesInDefaultCT.AddRange(list.ContentTypes[ctIndex].Fields);
                }

                // The same errors variable is reused as the out target for every IsValidValue
                // call.
                IEnumerable<string> errors = null;

                // Every property of every child property set of the list is examined. The name,
                // URL, version and UrlForOpenCommand properties are excluded by the test below.
                foreach (InfoItemPropertySet properties in list.ChildrenPropertySets)
                {
                    foreach (InfoItemProperty property in properties)
                    {
                        if ((property.Name != InfoItemProperty.NamePropertyName) && (property.Name != InfoItemProperty.UrlPropertyName) && (property.Name != InfoItemProperty.VersionPropertyName) && (property.Name != InfoItemProperty.UrlForOpenCommandPropertyName))
                        {
                            // check if the property is a hyperlink and needs to start with a protocol
                            if (!property.IsHidden && property.CanChangeValue && property.PropertyType == PropertyType.HyperLink)
                                linkProperties.Add(property);

                            // Lookup values are validated only when not deploying, and only for
                            // visible, editable properties, always with true as the third
                            // argument. Other visible, editable properties pass true only when
                            // their name appears, compared case-sensitively, among the default
                            // content type's fields.
                            if (property.PropertyType == PropertyType.Lookup || property.PropertyType == PropertyType.LookUpMulti)
                            {
                                if (!IsDeploying && !property.IsHidden && property.CanChangeValue)
                                {
                                    if (!property.IsValidValue(item.Properties[property], out errors, true))
                                    {

                                        foreach (var error in errors)
                                            result.AppendLine(error);
                                    }
                                }

                            }
                            else if (!property.IsHidden && property.CanChangeValue)
                            {
                                if (!property.IsValidValue(item.Properties[property], out errors, propertyNamesInDefaultCT.Exists(x => x != null && x.Name.Equals(property.Name))))
                                {
                                    foreach (var error in errors)
                                        result.AppendLine(error);
                                }
                            }
                            if (!property.BuiltInProperty && !property.CanBeEmpty && property.DefaultValue == null)
                                requiredProperties.Add(property);
                        }

                    }
                }

                // Hyperlink values are checked only for properties in the item's own property set
                // that hold a non-null value. The prefix must match one of
                // ValidHyperLinkProtocols, ignoring case.
                foreach (InfoItemProperty property in linkProperties)
                {
                    if (item.PropertySet.Contains(property))
                    {
                        string hyperLinkValueStr = string.Empty;

                        object itemProperty = item.Properties[property];
                        if (itemProperty != null)
                        {
                            hyperLinkValueStr = itemProperty.ToString();
                            if (!ValidHyperLinkProtocols.Any(allowedProtocol => hyperLinkValueStr.StartsWith(allowedProtocol, true, CultureInfo.InvariantCulture)))
                            {
                                result.AppendLine(string.Format("Item value in a property '{0}' doesn't start with a SharePoint allowed protocol", property.DisplayName));
                            }

                            //validate url legth
                            string actUrl = hyperLinkValueStr.ToString();
                            string urlDescSrcSplitter = string.Empty;

                            if (actUrl.Contains(", "))
                            {
                                int splitLoc = actUrl.IndexOf(", ");
                                actUrl = actUrl.Substring(0, splitLoc);
                                urlDescSrcSplitter = hyperLinkValueStr.Substring(splitLoc + 2);
                            }

                            actUrl = item.InfoStore.InfoStoreType == InfoStoreType.SPS2013 ? actUrl : actUrl.Replace(" ", "%20");
                            if (actUrl.Length > 255)
                            {
                                result.AppendLine(string.Format("The length of Url in '{0}' exceeds {1} characters. Current length is {2}", property.DisplayName, 255, actUrl.Length));
                            }
                            if (urlDescSrcSplitter.Length > 255)
                            {
                                result.AppendLine(string.Format("The length of Url Description in '{0}' exceeds {1} characters. Current length is {2}", property.DisplayName, 255, urlDescSrcSplitter.Length));
                            }
                        }
                    }
                }
            }
            else if (item is SPS2003BaseList)
            {
                // A list with children is checked for required properties: those that are not
                // built-in, cannot be empty and have no default. Scanning stops at the first
                // direct child that holds null for one of them, so at most one such message is
                // added.
                if (((SPS2003BaseList)item).ChildCount > 0)
                {//Parent has child but check if child have any required properties
                    List<InfoItemProperty> requiredProperties = new List<InfoItemProperty>();

                    foreach (InfoItemPropertySet properties in ((SPS2003BaseList)item).ChildrenPropertySets)
                    {
                        foreach (InfoItemProperty property in properties)
                        {
                            if (!property.BuiltInProperty && !property.CanBeEmpty && property.DefaultValue == null)
                                requiredProperties.Add(property);
                        }
                    }
                    bool matchFound = false;
                    // EnumerateComposites = false limits the walk to the list's direct children.
                    IInfoItemEnumerator enumerator = new ItemsEnumerator
                    {
                        //We want direct children only
                        EnumerateComposites = false
                    };
                    enumerator.SetItems(
                        ((SPS2003BaseList)item).Children
                    );


                    while (enumerator.MoveNext())
                    {
                        InfoItem curItem = enumerator.Current;
                        foreach (InfoItemProperty infoItemProperty in requiredProperties)
                        {
                            if (curItem.PropertySet.Contains(infoItemProperty) && curItem.Properties[infoItemProperty] == null)
                            {
                                result.AppendLine("List has a required property that doesn't have a default value");
                                checkChildren = true;
                                matchFound = true;
                                break;
                            }
                        }
                        if (matchFound)
                            break;
                    }
                }
                // Lookup columns are validated only when not deploying. The candidates are visible
                // SPS2003InfoItemProperty lookups that are not internal lookups.
                if (!IsDeploying)
                {
                    SPS2003BaseList itemList = item as SPS2003BaseList;
                    List<InfoItemProperty> cols = new List<InfoItemProperty>(((SPS2003BaseList)item).ChildrenPropertySet);
                    foreach (InfoItemProperty propertyInfo in cols.FindAll(property => property is SPS2003InfoItemProperty && property.IsLookupProperty && !property.IsInternalLookupProperty && !property.IsHidden))
                    {
                        SPS2003InfoItemProperty property = propertyInfo as SPS2003InfoItemProperty;
                        string webId = property.GetIdOfWebLookingAt();
                        // A web id that is not a GUID becomes Guid.Empty before the matching web
                        // is searched for.
                        Guid webGuid = Utils.IsGuid(webId) ? new Guid(webId) : Guid.Empty;
                        string listId = property.IdOfListLookingAt;
                        SPS2003BaseList lookupList;
                        // A list id of "self", ignoring case, or one equal to this list's Guid
                        // makes the lookup point back at this list.
                        if (string.Compare(listId, "self", true) == 0 || (Utils.IsGuid(listId) && listId.Equals(itemList.Guid)))
                        {
                            lookupList = itemList;
                        }
                        else
                        {
                            // Otherwise the search for the target web starts at the root site of
                            // this list's site.
                            SPS2003Site web = LookupUtils.GetMatchingWebLookingAt(itemList.GetParentSite().GetRootSite() as SPS2003RootWss, webGuid, listId);
                            if (web == null)
                            {
                                result.AppendLine(string.Format("Could not find the list to which the lookup property '{0}' points to.", property.Name));
                                // An unresolved lookup target adds its message and break ends the
                                // loop, so later lookup properties of this list are not checked.
                                break;
                            }
                            lookupList = LookupUtils.GetMatchingListLookingAt(web, listId);
                        }

                        if (lookupList == null)
                        {
                            result.AppendLine(string.Format("Could not find the list to which the lookup property '{0}' points to.", property.Name));
                            break;
                        }
                        string propertyLookingAtName = property.PropertyLookingAt;
                        // The looked-up field is valid if it is among the fields this list may
                        // show from the target list. Each candidate is matched by its
                        // "PropertyOrigNameEntry" extra data, or by its Name when that is empty,
                        // ignoring case.
                        var avaliableProperties = GetAvaliableShowFieldForLookupList(lookupList, itemList, null);
                        bool _lookupProperty = false;
                        foreach (SPS2003InfoItemProperty availableProperty in avaliableProperties)
                        {
                            string origName = availableProperty.GetExtraData("PropertyOrigNameEntry");
                            if (String.IsNullOrEmpty(origName))
                                origName = availableProperty.Name;

                            if (String.Compare(origName, propertyLookingAtName, true) == 0)
                            {
                                _lookupProperty = true;
                                break;
                            }
                        }
                        // When no candidate matches, the message says whether the field exists in
                        // the target list but cannot be looked up, or is missing altogether. Both
                        // messages are added with Append, without a line break.
                        if (!_lookupProperty)
                            if (lookupList.ChildrenPropertySet[propertyLookingAtName] != null)
                                result.Append(
                                    string.Format(
                                    " The lookup property '{0}' points to property '{1}' of list '{2}' which is not valid. The property '{1}' cannot be looked up."
                                    , property.Name, propertyLookingAtName, lookupList.Url));

                            else
                                result.Append(
                                     string.Format(
                                       "Could not find the property '{0}' in list '{1}' to which the lookup property '{2}' points to."
                                       , propertyLookingAtName, lookupList.Url, property.Name));

                    }
                }
            }

            // Line breaks between messages remain inside the string until CheckStructure replaces
            // them.
            return result.ToString().Trim();
        }
        private static string CheckItemPhysicalPathLength(InfoItem item)
        {

            return string.Empty;
        }
        /// <summary>
        /// The size limit is exclusive: a size equal to allowedSizeLimit passes. A zero size is
        /// reported only when versions is 1, so a zero size with versions = 3 returns an empty
        /// string. A passing size returns string.Empty, never null.
        /// </summary>
        private static string CheckMaxMinFileSize(long currentFileSize, long allowedSizeLimit, int versions)
        {
            if (currentFileSize > allowedSizeLimit)
            {
                return "Item is larger than maximum size, and might not be uploaded to SharePoint";
            }
            else
                if (currentFileSize.Equals(0) && versions.Equals(1))
                {
                    return "Item is of 0KB size, and might not be uploaded to SharePoint";
                }
            return string.Empty;
        }

        /// <summary>
        /// Each call returns its own dictionary. CheckStructure reads checkChildren only when the
        /// item's message is non-empty, so an item without problems always has its children
        /// visited.
        /// </summary>
        protected override IDictionary<InfoItem, string> CheckStructure(InfoItem item, bool ignoreExistItems)
        {
            ConcurrentDictionary<InfoItem, string> problems = new ConcurrentDictionary<InfoItem, string>();
            bool checkChildren;

            string itemMessage = this.CheckItem(item, ignoreExistItems, out checkChildren);

            if (!string.IsNullOrEmpty(itemMessage))
            {
                // Line breaks are replaced with two spaces, so each item's problems are stored as
                // a single line.
                itemMessage = itemMessage.Replace(Environment.NewLine, "  ");
                problems.TryAdd(item, itemMessage);
                if (!checkChildren)
                    return problems;
            }

            if (item is CompositeInfoItem)
            {
                // The children visited are composite items, plus non-composite items that have a
                // DeploySource. The children run concurrently, which is why results go into a
                // ConcurrentDictionary.
                System.Threading.Tasks.Parallel.ForEach(((CompositeInfoItem)item).Children.Where(x => ((x is CompositeInfoItem) || (!((x is CompositeInfoItem)) && ((InfoItem)x).DeploySource != null))), (child) =>
                {
                    // A list template and its whole subtree are left unchecked.
                    if (child is SPS2003ListTemplate)
                    {
                        return;
                    }

                    // Results from the recursive call are merged in. If an item appears twice, the
                    // value that arrives last is kept.
                    foreach (KeyValuePair<InfoItem, string> kvp in this.CheckStructure(child, ignoreExistItems))
                        problems.AddOrUpdate(kvp.Key, kvp.Value, (i, s) => kvp.Value);
                });

            }
            return problems;
        }

        /// <summary>
        /// A name is treated as a document name only for SPS2003File items whose IsDocument is set.
        /// The replaced name is then made legal for the item's type and parent.
        /// </summary>
        public string GetNewName(InfoItem item, List<FindAndReplace> ListToReplace, bool replaceFileName, bool replaceFileExtension)
        {
            string itemName = item.Name;
            CompositeInfoItem parent = item.Parent;
            string preElimNameReplaced = FindAndReplaceName(item is SPS2003File && ((SPS2003File)item).IsDocument, ListToReplace, replaceFileName, replaceFileExtension, itemName);
            return GetLegalNameForItem(item.GetType(), parent, preElimNameReplaced, false);
        }
        /// <summary>
        /// Rules are applied in list order, and each one works on the name produced by the rules
        /// before it. Rules with an empty Find, or with Find equal to Replace, are skipped. Nothing
        /// changes unless replaceFileName or replaceFileExtension is true.
        /// </summary>
        public string FindAndReplaceName(
            bool isDocument,
            List<FindAndReplace> ListToReplace,
            bool replaceFileName,
            bool replaceFileExtension,
            String itemName)
        {
            String replaceWithString = "";
            foreach (FindAndReplace item in ListToReplace)
            {
                bool CaseSensative = item.MatchCase;
                string find = item.Find;
                string replace = item.Replace;

                //to prevent circular insert of replaceable condition in name
                if (find == replace)
                    continue;


                if (!String.IsNullOrEmpty(find))
                {
                    //Process only name=> Replace only name, XML replace only extension
                    if (replaceFileName || replaceFileExtension)
                    {
                        string pattern;
                        string FileNameFindString, FileExtFindString, FileNameReplace, FileExtReplace;

                        int FirstDot = -1, LastDot = -1, ReplaceFirstDot = -1, ReplaceLastDot = -1;

                        // With both flags set, the extension part of Find and Replace starts at
                        // their last dot, and the name part is the whole string. For example, find
                        // "old.doc" and replace "new.docx" give ".doc" and ".docx".
                        if (replaceFileName & replaceFileExtension)
                        {

                            FirstDot = find.IndexOf('.');
                            LastDot = find.LastIndexOf('.');

                            FileExtFindString = FirstDot > -1 ? find.Substring(LastDot) : find;

                            ReplaceFirstDot = replace.IndexOf('.');
                            ReplaceLastDot = replace.LastIndexOf('.');

                            FileExtReplace = ReplaceFirstDot > -1 ? replace.Substring(ReplaceLastDot) : replace;

                            FileNameFindString = find;
                            FileNameReplace = replace;
                        }
                        else
                        {
                            // In name-only mode the extension strings are empty, and LastDot stays
                            // -1.
                            if (replaceFileName)
                            {

                                FileNameFindString = find;
                                FileExtFindString = "";
                                FileNameReplace = replace;
                                FileExtReplace = "";
                            }
                            else
                            {
                                // In extension-only mode the name strings are empty. A find string
                                // without a dot, such as "pdf", is used as the extension pattern
                                // unchanged.
                                FirstDot = find.IndexOf('.');
                                LastDot = find.LastIndexOf('.');

                                FileNameFindString = "";
                                FileExtFindString = FirstDot > -1 ? find.Substring(LastDot) : find;


                                ReplaceFirstDot = replace.IndexOf('.');
                                ReplaceLastDot = replace.LastIndexOf('.');

                                FileNameReplace = "";
                                FileExtReplace = ReplaceFirstDot > -1 ? replace.Substring(ReplaceLastDot) : replace;

                            }

                        }

                        // Document rules apply to documents only when the rule's IsDocument is
                        // null or true. A document meeting a rule whose IsDocument is false falls
                        // through every branch below and is left unchanged.
                        if (isDocument && (item.IsDocument == null || item.IsDocument == true))
                        {
                            // The name splits at its last dot. "Report.v2.pdf" gives "Report.v2"
                            // and ".pdf". A name without a dot keeps the whole name and an empty
                            // extension.
                            int iterator = itemName.IndexOf('.');
                            int precedent = itemName.LastIndexOf('.');
                            String targetName = iterator > -1 ? itemName.Substring(0, precedent) : itemName;
                            String targetExt = iterator > -1 ? itemName.Substring(precedent) : "";

                            // These take the text after the dot, so ".doc" gives "doc" and ".pdf"
                            // gives "pdf". They are used for equality tests and, for regex rules,
                            // the extension match.
                            String FileExtFindLeft = FileExtFindString.Contains('.') ? FileExtFindString.Split('.')[1] : FileExtFindString, FileExtRightLeft = targetExt.Contains('.') ? targetExt.Split('.')[1] : targetExt;



                            // This looks for the whole find string in the whole name, lowercasing
                            // both sides unless MatchCase is set.
                            int FileNameLocation = CaseSensative ? itemName.IndexOf(find) : itemName.ToLower().IndexOf(find.ToLower());



                            // These take Find and Replace up to their last dot. "old.doc" gives
                            // "old" and "new.docx" gives "new".
                            String replaceChars = FirstDot > -1 ? find.Substring(0, LastDot) : "";
                            String TargetReplacer = ReplaceFirstDot > -1 ? replace.Substring(0, ReplaceLastDot) : "";

                            // Non-regex rules are escaped so their text matches literally. The
                            // special-case comparisons below use the unescaped replaceChars.
                            if (!item.IsRegex)
                            {
                                find = Regex.Escape(find);
                                FileNameFindString = Regex.Escape(FileNameFindString);
                                FileExtFindString = Regex.Escape(FileExtFindString);
                            }

                            // Doubling every "$" makes Regex.Replace insert it literally, so no
                            // "$1"-style group reference is expanded, even for regex rules.
                            replace = replace.Replace("$", "$$");
                            FileNameReplace = FileNameReplace.Replace("$", "$$");
                            FileExtReplace = FileExtReplace.Replace("$", "$$");

                            // This case needs both flags set, since only then is LastDot computed
                            // alongside replaceFileName. For example, "Budget old.doc" with find
                            // "old.doc" and replace "new.docx" gives "Budget " + "new". A trailing
                            // "old" that does not end the name leaves it unchanged.
                            if (replaceFileName && LastDot > 0 && string.Compare(FileExtFindLeft, FileExtRightLeft, StringComparison.OrdinalIgnoreCase) == 0 && FileNameLocation > -1)
                            {
                                int min = targetName.LastIndexOf(replaceChars, CaseSensative ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
                                replaceWithString = (min > -1 && targetName.EndsWith(replaceChars, CaseSensative ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase)) ? targetName.Substring(0, min) + TargetReplacer : targetName; ;
                            }
                            else
                                replaceWithString = Regex.Replace(targetName, FileNameFindString, FileNameReplace, CaseSensative ? RegexOptions.None : RegexOptions.IgnoreCase);
                            // A name emptied by the replacement becomes "_". In extension-only
                            // mode the name pattern and replacement are both empty, so the name
                            // passes through unchanged.
                            replaceWithString = string.IsNullOrEmpty(replaceWithString) ? "_" : replaceWithString;

                            pattern = targetExt;

                            // Regex rules test the find extension as a pattern against the item's
                            // extension. Other rules require equality ignoring case. Continuing
                            // the example, ".doc" becomes ".docx", giving "Budget new.docx".
                            if (replaceFileExtension)
                            {

                                if (
                                 item.IsRegex ?
                                 Regex.IsMatch(FileExtRightLeft, FileExtFindLeft, CaseSensative ? RegexOptions.None : RegexOptions.IgnoreCase) :
                                 string.Compare(FileExtFindLeft, FileExtRightLeft, StringComparison.OrdinalIgnoreCase) == 0
                                )
                                {
                                    pattern = Regex.Replace(targetExt, FileExtFindString, FileExtReplace, CaseSensative ? RegexOptions.None : RegexOptions.IgnoreCase);
                                    pattern = string.IsNullOrEmpty(pattern) ? "_" : pattern;

                                }
                            }

                            // The name and extension are rejoined and become the input for the
                            // next rule.
                            replaceWithString += pattern;
                            itemName = replaceWithString;

                            //it should not apply  replaceWithString  Find And Replace strategy for case of apply in document to non document.
                            continue;
                        }

                        // Rules marked as document rules never touch non-document names.
                        if (item.IsDocument == true)
                        {
                            continue;
                        }

                        // For non-documents, the rule is applied to the whole name, dots included,
                        // and an empty result becomes "_".
                        if (!isDocument)
                        {
                            if (!item.IsRegex)
                                find = Regex.Escape(find);

                            replace = replace.Replace("$", "$$");
                            replaceWithString = Regex.Replace(itemName, find, replace, CaseSensative ? RegexOptions.None : RegexOptions.IgnoreCase);

                            replaceWithString = string.IsNullOrEmpty(replaceWithString) ? "_" : replaceWithString;
                            itemName = replaceWithString;


                        }
                    }
                }
            }

            return itemName;
        }
        /// <summary>
        /// A missing file returns an empty list without setting errorMessage. XmlResolver = null
        /// stops the document from resolving external entities or DTDs while it loads.
        /// </summary>
        public List<FindAndReplace> RefreshFindAndReplaceMappingFromFile(ref string errorMessage, string findReplaceFilePath)
        {
            var listFindAndReplacerFromFile = new List<FindAndReplace>();
            try
            {
                if (System.IO.File.Exists(findReplaceFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(findReplaceFilePath);

                    // Three passes read rules with node names "", "Document" and "Folder". Each
                    // later pass runs only while errorMessage is still empty, which includes a
                    // non-empty value passed in by the caller.
                    this.AddFindAndReplaceFromNode(ref errorMessage, ref listFindAndReplacerFromFile, doc, "");

                    // if everything is ok above then only import doc and folder items.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        this.AddFindAndReplaceFromNode(ref errorMessage, ref listFindAndReplacerFromFile, doc, "Document");
                    }

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        this.AddFindAndReplaceFromNode(ref errorMessage, ref listFindAndReplacerFromFile, doc, "Folder");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in a later pass, logs the exception, sets the user
                // message and discards the rules already read.
                Log.WriteLine(LogLevel.Exception, this, "Invalid file or file data.", ex);
                errorMessage = "Mapping file submitted is either invalid or content within file is not in valid format.";
                listFindAndReplacerFromFile = new List<FindAndReplace>();

            }
            // Rules with an empty Find are dropped. The filtered list is both stored in
            // FindAndReplaceList and returned.
            FindAndReplaceList = listFindAndReplacerFromFile.Where(s => !(string.IsNullOrEmpty(s.Find))).ToList();
            return FindAndReplaceList;
        }

        #endregion Methods 

    }
}
