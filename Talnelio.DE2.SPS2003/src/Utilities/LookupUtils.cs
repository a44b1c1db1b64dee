/*
 * Resolves the targets of lookup properties within a tree of SPS2003Site objects and their child
 * lists, and copies field attributes from a handler list onto those properties.
 * GetMatchingWebLookingAt walks the site tree breadth-first, first by web GUID and then by whether
 * a site holds the referenced list, using GetMatchingListLookingAt for that list test.
 * TryUpdateLookupProperty first calls TryUpdateLookupPropertyShowField to adjust the shown field,
 * then rewrites IdOfListLookingAt into a braced GUID string for "self" or name references.
 * RefreshLookupFieldsExtraAttributes parses each lookup field's ExtraAttributes XML into extra
 * data on the matching property. The methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;

namespace Talnelio.DE2.SPS2003.Utilities
{
    public static class LookupUtils
    {
        /// <summary>
        /// Returns the site under rootSite whose web ID matches webID, or, failing that, the first
        /// site holding the list named by strListLookingAt, or null when neither search hits. Both
        /// passes are breadth-first, so a match nearer the root wins over a deeper one.
        /// </summary>
        public static SPS2003Site GetMatchingWebLookingAt(SPS2003RootWss rootSite, Guid webID, string strListLookingAt)
        {
            // One queue serves both passes; the second pass clears it and seeds it again with the
            // root.
            var webs = new Queue<SPS2003Site>();

            // An empty webID skips the GUID pass entirely, so a site whose own WebID is also empty
            // is never matched by it.
            if (webID != Guid.Empty)
            {
                webs.Enqueue(rootSite);
                while (webs.Count > 0)
                {
                    SPS2003Site website = webs.Dequeue();
                    if (website.WebID == webID)
                        return website;

                    // A site also matches when its source is a CalneNia.SiteSourceXmlGenerator
                    // whose WebId equals webID, even if the site's own WebID differs.
                    if (website.SourceXml is CalneNia.SiteSourceXmlGenerator
                        && Equals(((CalneNia.SiteSourceXmlGenerator)website.SourceXml).WebId, webID))
                    {
                        return website;
                    }

                    // Only children that are SPS2003Site are queued; lists and other child types
                    // are not walked.
                    foreach (var child in website.Children.OfType<SPS2003Site>())
                        webs.Enqueue(child);
                }
            }
            // This pass is reached only when the GUID pass found nothing, since a hit there
            // returns at once.
            if (!String.IsNullOrEmpty(strListLookingAt))
            {
                webs.Clear();
                webs.Enqueue(rootSite);
                while (webs.Count > 0)
                {
                    SPS2003Site website = webs.Dequeue();

                    // looking for referred site by referred list and field
                    if (GetMatchingListLookingAt(website, strListLookingAt) != null)
                        return website;

                    foreach (var child in website.Children.OfType<SPS2003Site>())
                        webs.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a child list of site by GUID or by name; returns null for a null site or when
        /// nothing matches. For a name, the text up to and including the first slash is dropped, so
        /// "Lists/Tasks" becomes "Tasks" and "a/b/c" becomes "b/c".
        /// </summary>
        public static SPS2003BaseList GetMatchingListLookingAt(SPS2003Site site, string listLookingAt)
        {
            if (site == null) return null;
            bool isGuid = Utils.IsGuid(listLookingAt);
            if (!isGuid)
            {
                int slash = listLookingAt.IndexOf('/');
                if (slash != -1)
                {
                    listLookingAt = listLookingAt.Substring(slash + 1);
                }
            }
            // Holds a list that matched by its source generator Uid but already has an SpsId; it
            // is returned only when the loop finds no better match, and a later such list
            // overwrites an earlier one.
            SPS2003BaseList backup = null;
            foreach (var list in site.Children.OfType<SPS2003BaseList>())
            {
                // A direct Guid match returns at once, ahead of any backup.
                if (isGuid && Equals(list.Guid, new Guid(listLookingAt)))
                {
                    return list;
                }
                else if (isGuid && list.SourceXml is CalneNia.SPS2003BaseListSourceXmlGenerator
                && Equals(((CalneNia.SPS2003BaseListSourceXmlGenerator)list.SourceXml).Uid, new Guid(listLookingAt)))
                {
                    // A Uid match whose SpsId is null returns at once; one with an SpsId is only
                    // kept as a backup, so the loop goes on looking for a direct Guid match or a
                    // list without an SpsId.
                    if (list.SpsId == null)
                    {
                        return list;
                    }
                    else
                    {
                        backup = list;
                    }
                }
                else if (!isGuid && String.Compare(list.Name, listLookingAt, true) == 0)
                {
                    return list;
                }
            }

            return backup;
        }

        /// <summary>
        /// Rewrites the reference to the looked-at list held in IdOfListLookingAt, and possibly
        /// PropertyLookingAt, for lookup properties that are not internal lookups. The property
        /// must be an SPS2003InfoItemProperty, or the casts below throw InvalidCastException.
        /// </summary>
        public static void TryUpdateLookupProperty(SPS2003BaseList list, InfoItemProperty property)
        {
            if (!property.IsLookupProperty || property.IsInternalLookupProperty) return;

            SPS2003Site parentWebLookingAt = ((SPS2003InfoItemProperty)property).GetLookingAtWeb();
            string strListLookingAt = ((SPS2003InfoItemProperty)property).IdOfListLookingAt;
            // Runs before any rewrite, with the original reference and the looked-at web; a null
            // web simply yields no matching list there.
            TryUpdateLookupPropertyShowField(strListLookingAt, property, parentWebLookingAt);
            // A case-insensitive "self" means the list points at itself: its source generator Uid
            // becomes the reference in braced "b" form. Without such a source the reference stays
            // "self". Either way the method returns here, skipping the web check.
            if (String.Compare(strListLookingAt, "self", true) == 0)
            {
                /*
                * Choose the BaseList GUID as the list referred to...
                */
                if (list.SourceXml != null && list.SourceXml is CalneNia.SPS2003BaseListSourceXmlGenerator)
                {
                    strListLookingAt = ((CalneNia.SPS2003BaseListSourceXmlGenerator)list.SourceXml).Uid.ToString("b");
                    ((SPS2003InfoItemProperty)property).IdOfListLookingAt = strListLookingAt;
                }
                return;
            }
            // All other references need the target web; without it the property is left unchanged.
            if (parentWebLookingAt == null)
            {
                Log.WriteLine("Unable to find target parent web for lookup property '{0}'", property.Name);
                return;
            }
            // GUID references are kept as they are; only names are resolved to a list GUID.
            if (Utils.IsGuid(strListLookingAt) == false)
            {
                // Same slash stripping as in GetMatchingListLookingAt, so "Lists/Tasks" is looked
                // up as "Tasks".
                int slash = strListLookingAt.IndexOf('/');
                if (slash != -1)
                {
                    strListLookingAt = strListLookingAt.Substring(slash + 1);
                }
                foreach (SPS2003BaseList child in parentWebLookingAt.Children.OfType<SPS2003BaseList>())
                {
                    // A name match counts only when the list has IsInSps set; the first such list
                    // wins and its Guid is stored in braced form.
                    if (string.Compare(child.Name, strListLookingAt, true) == 0 && child.IsInSps == true)
                    {
                        ((SPS2003InfoItemProperty)property).IdOfListLookingAt = child.Guid.ToString("b");
                        return;
                    }
                }
                // When no list qualifies the property keeps its original reference; the stripped
                // name is used only in this message.
                Log.WriteLine("Count not find list specified by ListLookingAt '{0}' value of lookup property '{1}'.", strListLookingAt, property.Name);
            }
        }

        /// <summary>
        /// Replaces PropertyLookingAt with the target field's stored original name when the field
        /// was referred to by display name. Example: PropertyLookingAt "Status" finds a field whose
        /// DisplayName is "Status", Name "Stat2" and PropertyOrigNameEntry "Stat", so
        /// PropertyLookingAt becomes "Stat".
        /// </summary>
        public static void TryUpdateLookupPropertyShowField(string strlistLookingAt, InfoItemProperty property, SPS2003Site parentSite)
        {
            string propLookingAt = ((SPS2003InfoItemProperty)property).PropertyLookingAt;
            SPS2003BaseList list = GetMatchingListLookingAt(parentSite, strlistLookingAt);
            if (list != null)
            {
                InfoItemProperty p = list.ChildrenPropertySet[propLookingAt];
                // A missing or built-in target field leaves the property untouched.
                if (p == null || p.BuiltInProperty) return;
                if (String.Compare(p.DisplayName, propLookingAt, true) == 0)
                {
                    string origName = p.GetExtraData("PropertyOrigNameEntry");
                    // Nothing changes when no original name is stored or it equals the field's
                    // current Name, ignoring case.
                    if (!string.IsNullOrEmpty(origName) && string.Compare(p.Name, origName, true) != 0)
                    {
                        ((SPS2003InfoItemProperty)property).PropertyLookingAt = origName;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// For each non-internal lookup property of baseList, finds the handler property with the
        /// same name and copies its ExtraAttributes string, then selected attributes of its XML
        /// root element, into the property's extra data. Null arguments make it a no-op.
        /// </summary>
        public static void RefreshLookupFieldsExtraAttributes(SPS2003BaseList baseList, Talnelio.Common.SPS2003Handler.SPList handlerList)
        {
            if (baseList == null || handlerList == null)
            {
                return;
            }
            // Properties are gathered by Name first; Add throws ArgumentException if two
            // qualifying properties share a name.
            Dictionary<string, InfoItemProperty> props = new Dictionary<string, InfoItemProperty>();
            foreach (InfoItemProperty prop in baseList.ChildrenPropertySet.Properties)
            {
                if (prop.IsLookupProperty && !prop.IsInternalLookupProperty)
                {
                    props.Add(prop.Name, prop);
                }
            }
            foreach (KeyValuePair<string, InfoItemProperty> pairs in props)
            {
                string propName = pairs.Key.ToString();
                InfoItemProperty property = pairs.Value;
                // Lookup properties with no handler property of that name are skipped and keep
                // their current extra data.
                Talnelio.Common.SPS2003Handler.Property handlerProperty = handlerList.Properties.GetPropertyByName(propName);
                if (handlerProperty != null)
                {
                    // The raw string is stored before the emptiness check, so even an empty value
                    // replaces what was stored under this key.
                    property.SetExtraData("PropertyExtraAttributesEntry", handlerProperty.ExtraAttributes, false);
                    if (!string.IsNullOrEmpty(handlerProperty.ExtraAttributes))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        if (!string.IsNullOrEmpty(handlerProperty.ExtraAttributes))
                        {
                            // LoadXml throws XmlException on malformed text; nothing here catches
                            // it, so it ends the loop for all remaining properties.
                            xmlDoc.LoadXml(handlerProperty.ExtraAttributes);
                            if (xmlDoc.DocumentElement != null)
                            {
                                // Each attribute lookup yields null when the root element lacks
                                // that attribute.
                                var hiddenNode = xmlDoc.DocumentElement.Attributes["Hidden"];
                                var multNode = xmlDoc.DocumentElement.Attributes["Mult"];
                                var formatNode = xmlDoc.DocumentElement.Attributes["Format"];
                                var enableLookupNode = xmlDoc.DocumentElement.Attributes["EnableLookup"];
                                var sealedNode = xmlDoc.DocumentElement.Attributes["Sealed"];
                                var percentage = xmlDoc.DocumentElement.Attributes["Percentage"];
                                var decimalsNode = xmlDoc.DocumentElement.Attributes["Decimals"];
                                var userSelectionMode = xmlDoc.DocumentElement.Attributes["UserSelectionMode"];
                                var colName = xmlDoc.DocumentElement.Attributes["ColName"];
                                var readOnly = xmlDoc.DocumentElement.Attributes["ReadOnly"];
                                var name = xmlDoc.DocumentElement.Attributes["Name"];
                                var required = xmlDoc.DocumentElement.Attributes["Required"];
                                var type = xmlDoc.DocumentElement.Attributes["Type"];
                                var list = xmlDoc.DocumentElement.Attributes["List"];
                                var showField = xmlDoc.DocumentElement.Attributes["ShowField"];
                                var staticName = xmlDoc.DocumentElement.Attributes["StaticName"];
                                var webId = xmlDoc.DocumentElement.Attributes["WebId"];
                                var countRelated = xmlDoc.DocumentElement.Attributes["CountRelated"];
                                var authoringInfo = xmlDoc.DocumentElement.Attributes["AuthoringInfo"];
                                // Both XPath queries start with "//", so they search the whole
                                // document rather than only below the root, and select the Value
                                // element of the Property whose Name child is FilterClassName or
                                // IsKeyword.
                                var managed = xmlDoc.DocumentElement.SelectSingleNode("//Customization//ArrayOfProperty//Property[Name='FilterClassName']/Value");
                                var isKeyword = xmlDoc.DocumentElement.SelectSingleNode("//Customization//ArrayOfProperty//Property[Name='IsKeyword']/Value");

                                // Each attribute is copied only when present and not blank after
                                // trimming, and the untrimmed value is stored; an absent or blank
                                // attribute leaves any earlier value under that key in place.
                                if (hiddenNode != null && hiddenNode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Hidden", hiddenNode.Value);
                                }
                                if (multNode != null && multNode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Mult", multNode.Value);
                                }
                                if (formatNode != null && formatNode.Value.Trim().Length > 0)
                                {
                                    // Format is stored under the key "PropertyFormat" rather than
                                    // under its attribute name.
                                    property.SetExtraData("PropertyFormat", formatNode.Value);
                                }
                                if (enableLookupNode != null && enableLookupNode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("EnableLookup", enableLookupNode.Value);
                                }
                                if (sealedNode != null && sealedNode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Sealed", sealedNode.Value);
                                }
                                if (percentage != null && percentage.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Percentage", percentage.Value);
                                }
                                if (decimalsNode != null && decimalsNode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Decimals", decimalsNode.Value);
                                }
                                if (userSelectionMode != null && userSelectionMode.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("UserSelectionMode", userSelectionMode.Value);
                                }
                                if (colName != null && colName.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("ColName", colName.Value);
                                }
                                if (readOnly != null && readOnly.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("ReadOnly", readOnly.Value);
                                }
                                if (name != null && name.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Name", name.Value);
                                }
                                if (required != null && required.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Required", required.Value);
                                }
                                if (type != null && type.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("Type", type.Value);
                                }
                                if (list != null && list.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("List", list.Value);
                                }
                                if (showField != null && showField.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("ShowField", showField.Value);
                                }
                                if (staticName != null && staticName.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("StaticName", staticName.Value);
                                }
                                if (webId != null && webId.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("WebId", webId.Value);
                                }
                                if (countRelated != null && countRelated.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("CountRelated", countRelated.Value);
                                }
                                if (authoringInfo != null && authoringInfo.Value.Trim().Length > 0)
                                {
                                    property.SetExtraData("AuthoringInfo", authoringInfo.Value);
                                }
                                // Unlike the attributes, the FilterClassName value is stored even
                                // when its InnerText is empty.
                                if (managed != null)
                                {
                                    property.SetExtraData("PropertyManagedMetadata", managed.InnerText);
                                }
                                // Only the first child node's Value is stored; for a text child
                                // this is its text, while an element child gives null.
                                if(isKeyword != null && isKeyword.HasChildNodes == true)
                                {
                                    property.SetExtraData("PropertyKeywordNode", isKeyword.ChildNodes[0].Value);
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both outputs are reset first, so callers get null and Guid.Empty when the property is
        /// not an SPS2003InfoItemProperty or has no looked-at web.
        /// </summary>
        public static void GetUrlAndGuidOfLookingAtWeb(InfoItemProperty property, out string lookingAtWebUrl, out Guid lookingAtWebGuid)
        {
            lookingAtWebUrl = null;
            lookingAtWebGuid = Guid.Empty;
            if(property is SPS2003InfoItemProperty)
            {
                SPS2003Site webLookingAt = ((SPS2003InfoItemProperty) property).GetLookingAtWeb();
                if(webLookingAt != null)
                {
                    lookingAtWebUrl = webLookingAt.Url;
                    lookingAtWebGuid = webLookingAt.WebID;
                }
            }
        }
    

        /// <summary>
        /// Casts directly, so a property of another type throws InvalidCastException here, unlike
        /// GetUrlAndGuidOfLookingAtWeb. A GUID reference is parsed as it stands; a name is resolved
        /// through GetLookingAtList, and Guid.Empty comes back when no list is found.
        /// </summary>
        public static Guid GetLookingAtListGuid(InfoItemProperty property)
        {
            SPS2003InfoItemProperty property2002 = (SPS2003InfoItemProperty)property;
            Guid lookingAtListGuid = Guid.Empty;
            if (Utils.IsGuid(property2002.IdOfListLookingAt) == false)
            {
                SPS2003BaseList referencedList = property2002.GetLookingAtList();
                if (referencedList != null)
                {
                    lookingAtListGuid = referencedList.Guid;
                }
            }
            else
            {
                lookingAtListGuid = new Guid(property2002.IdOfListLookingAt);
            }
            return lookingAtListGuid;
        }
    }
}
