/*
 * Proposes default source-to-target property mappings for copying items into a SharePoint-style
 * store. GetDefaultPropertyPairs builds a list of hand-written pairs chosen by the source store's
 * generic type (file system, SharePoint or XML). It then passes that list to
 * GetBestMatchPropertyPairs, which keeps those pairs and fills the remaining editable target
 * properties by name matching, trying a fixed sequence of tiers. Each tier calls
 * WasMappingFoundAndAdded, which appends at most one pair and records the target's name so that
 * target is not mapped again in the same call. Some branches also modify the sets they receive:
 * the target title's display name, or the source set's display-name property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore:InfoStore
    {

        /// <summary>
        /// Returns the explicit pairs for the source's store type plus any name-based matches. A
        /// source store whose generic type is none of the three handled ones gets an empty list.
        /// Every pairing first checks the set indexer for null, so a pair is made only when both
        /// sides have the property.
        /// </summary>
        public override IEnumerable<PropertyPair> GetDefaultPropertyPairs(
            InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet)
        {
            var pairs = new List<PropertyPair>();

            // This is the default result, so a source store whose generic type matches no branch
            // below yields no pairs at all, not even name-based matches.
            IEnumerable<PropertyPair> retVal = new List<PropertyPair>(0);

            // The branch is chosen from the source store only; the target store's type does not
            // affect which hand-written pairs are tried.
            var genericSourceType = InfoStoreUtility.GetInfoStoreGenericType(sourceSet.InfoStore);

            if (genericSourceType == InfoStoreGenericType.FileSystem)
            {
                #region File system


                // Here the source keys are plain names such as "Created" and "Modified", while the
                // targets use the document library constants. The source and target sides of each
                // pair therefore need not share a name.
                if (targetSet[DocLibCreatedPropertyName] != null && sourceSet["Created"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Created"],
                                               targetSet[DocLibCreatedPropertyName]));

                if (targetSet[DocLibLastModifiedPropertyName] != null && sourceSet["Modified"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Modified"], targetSet[DocLibLastModifiedPropertyName]));

                // The source author property is paired twice, here to the target author and below
                // to the target owner. A source property may feed several targets; only targets
                // are kept unique.
                if (targetSet[DocLibAuthorPropertyName] != null && sourceSet[DocLibAuthorPropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibAuthorPropertyName], targetSet[DocLibAuthorPropertyName]));

                //DocLib "Title"
                if (targetSet[DocLibTitlePropertyName] != null && sourceSet[DocLibTitlePropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibTitlePropertyName], targetSet[DocLibTitlePropertyName]));

                // The target description takes the source property keyed "Description", not a
                // property with the target's own key.
                if (targetSet[DocLibSPSDescriptionPropertyName] != null && sourceSet["Description"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Description"], targetSet[DocLibSPSDescriptionPropertyName]));

                if(targetSet[DocLibOwnerPropertyName] != null && sourceSet[DocLibAuthorPropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibAuthorPropertyName], targetSet[DocLibOwnerPropertyName]));

                // Subject and Keywords are looked up on the target by display name but on the
                // source by key. IsTargetPropertyMapped skips them when an earlier pair in this
                // branch already targets the same property object.
                var targetSubjectProperty = targetSet.GetPropertyByDisplayName("Subject");
                if(targetSubjectProperty != null && !IsTargetPropertyMapped(pairs,targetSubjectProperty) && sourceSet["Subject"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Subject"], targetSubjectProperty));

                //Keywords
                var targetKeywordsProperty = targetSet.GetPropertyByDisplayName("Keywords");
                if (targetKeywordsProperty != null && !IsTargetPropertyMapped(pairs, targetKeywordsProperty) && sourceSet["Keywords"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Keywords"], targetKeywordsProperty));

                // The pairs built above go into the best-match pass, where they are kept, and
                // their target names are excluded from further matching.
                retVal = GetBestMatchPropertyPairs(sourceSet, targetSet, pairs);

                #endregion
                
            }
            else if (genericSourceType == InfoStoreGenericType.SharePoint)
            {
                #region SharePoint

                // DiscussionLastUpdated prefers the source's own value. When the source has none,
                // it falls back to the source's Modified. At most one of the two pairs is added.
                if (sourceSet["DiscussionLastUpdated"] != null && targetSet["DiscussionLastUpdated"] != null)
                {
                    pairs.Add(new PropertyPair(sourceSet["DiscussionLastUpdated"], targetSet["DiscussionLastUpdated"]));
                }
                else  if (sourceSet["Modified"] != null && targetSet["DiscussionLastUpdated"] != null)
                {
                    pairs.Add(new PropertyPair(sourceSet["Modified"], targetSet["DiscussionLastUpdated"]));
                }

                //Created
                if (sourceSet[DocLibCreatedPropertyName] != null && targetSet[DocLibCreatedPropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibCreatedPropertyName], targetSet[DocLibCreatedPropertyName]));

                // These pairs map Created and Modified by their plain keys, alongside the document
                // library constant pairs above. A target can be reached under both keys if both
                // exist.
                if(sourceSet["Created"]!= null && targetSet["Created"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Created"], targetSet["Created"]));

                if(sourceSet["Modified"] != null && targetSet["Modified"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Modified"], targetSet["Modified"]));

                //Last modified
                if (sourceSet[DocLibLastModifiedPropertyName] != null && targetSet[DocLibLastModifiedPropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibLastModifiedPropertyName], targetSet[DocLibLastModifiedPropertyName]));

                //Moderation Status
                if (sourceSet["_ModerationStatus"] != null && targetSet["_ModerationStatus"] != null)
                    pairs.Add(new PropertyPair(sourceSet["_ModerationStatus"], targetSet["_ModerationStatus"]));

                //Moderation Comments
                if (sourceSet["_ModerationComments"] != null && targetSet["_ModerationComments"] != null)
                    pairs.Add(new PropertyPair(sourceSet["_ModerationComments"], targetSet["_ModerationComments"]));

                //Number of Comments
                if (sourceSet["NumComments"] != null && targetSet["NumComments"] != null)
                    pairs.Add(new PropertyPair(sourceSet["NumComments"], targetSet["NumComments"]));

                //Title
                if (sourceSet[DocLibTitlePropertyName] != null && targetSet[DocLibTitlePropertyName] != null)
                {
                    // The comparison ignores case: "title" against "Title" leaves the target
                    // unchanged, while "Headline" against "Title" renames the target's display
                    // name to "Headline". This modifies the caller's target set before the pair is
                    // made.
                    if (string.Compare(sourceSet[DocLibTitlePropertyName].DisplayName, targetSet[DocLibTitlePropertyName].DisplayName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        targetSet[DocLibTitlePropertyName].DisplayName = sourceSet[DocLibTitlePropertyName].DisplayName;
                    }
                    pairs.Add(new PropertyPair(sourceSet[DocLibTitlePropertyName], targetSet[DocLibTitlePropertyName]));
                }

                //FileLeafRef
                if (targetSet[DocLibFileLeafRefPropertyName] != null)
                {
                    // The source's own FileLeafRef is used only when the source store is SPS 2007
                    // or later. Otherwise, or when that property is missing, the generic Name
                    // property fills the target. LinkFilenameNoMenu and LinkFilename below follow
                    // the same rule.
                    if(sourceSet[DocLibFileLeafRefPropertyName] != null && InfoStoreUtility.IsInfoStoreTypeSps2007Plus(sourceSet.InfoStore.InfoStoreType))
                        pairs.Add(new PropertyPair(sourceSet[DocLibFileLeafRefPropertyName], targetSet[DocLibFileLeafRefPropertyName]));
                    else if(sourceSet[InfoItemProperty.NamePropertyName] != null)
                        pairs.Add(new PropertyPair(sourceSet[InfoItemProperty.NamePropertyName], targetSet[DocLibFileLeafRefPropertyName]));
                }

                //LinkFilenameNoMenu
                if (targetSet["LinkFilenameNoMenu"] != null)
                {
                    if (sourceSet["LinkFilenameNoMenu"] != null && InfoStoreUtility.IsInfoStoreTypeSps2007Plus(sourceSet.InfoStore.InfoStoreType))
                        pairs.Add(new PropertyPair(sourceSet["LinkFilenameNoMenu"], targetSet["LinkFilenameNoMenu"]));
                    else if (sourceSet[InfoItemProperty.NamePropertyName] != null)
                        pairs.Add(new PropertyPair(sourceSet[InfoItemProperty.NamePropertyName], targetSet["LinkFilenameNoMenu"]));
                }

                //LinkFilename
                if (targetSet["LinkFilename"] != null)
                {
                    if (sourceSet["LinkFilename"] != null && InfoStoreUtility.IsInfoStoreTypeSps2007Plus(sourceSet.InfoStore.InfoStoreType))
                        pairs.Add(new PropertyPair(sourceSet["LinkFilename"], targetSet["LinkFilename"]));
                    else if (sourceSet[InfoItemProperty.NamePropertyName] != null)
                        pairs.Add(new PropertyPair(sourceSet[InfoItemProperty.NamePropertyName], targetSet["LinkFilename"]));
                }

                //Link Title
                if (sourceSet[DocLibLinkTitlePropertyName] != null && targetSet[DocLibLinkTitlePropertyName] != null)
                    pairs.Add(new PropertyPair(sourceSet[DocLibLinkTitlePropertyName], targetSet[DocLibLinkTitlePropertyName]));

                //LinkTitleNoMenu
                if (sourceSet["LinkTitleNoMenu"] != null && targetSet["LinkTitleNoMenu"] != null)
                    pairs.Add(new PropertyPair(sourceSet["LinkTitleNoMenu"], targetSet["LinkTitleNoMenu"]));

                //LinkCheckedOutTitle
                if (sourceSet["LinkCheckedOutTitle"] != null && targetSet["LinkCheckedOutTitle"] != null)
                    pairs.Add(new PropertyPair(sourceSet["LinkCheckedOutTitle"], targetSet["LinkCheckedOutTitle"]));

                //AllDayEvent
                if (sourceSet["fAllDayEvent"] != null && targetSet["fAllDayEvent"] != null)
                    pairs.Add(new PropertyPair(sourceSet["fAllDayEvent"], targetSet["fAllDayEvent"]));

                //RecurrenceID
                if (sourceSet["RecurrenceID"] != null && targetSet["RecurrenceID"] != null)
                    pairs.Add(new PropertyPair(sourceSet["RecurrenceID"], targetSet["RecurrenceID"]));

                //Master Series Item ID
                if (sourceSet["MasterSeriesItemID"] != null && targetSet["MasterSeriesItemID"] != null)
                    pairs.Add(new PropertyPair(sourceSet["MasterSeriesItemID"], targetSet["MasterSeriesItemID"]));

                //WorkspaceLink
                if (sourceSet["WorkspaceLink"] != null && targetSet["WorkspaceLink"] != null)
                    pairs.Add(new PropertyPair(sourceSet["WorkspaceLink"], targetSet["WorkspaceLink"]));

                //Workspace
                if (sourceSet["Workspace"] != null && targetSet["Workspace"] != null)
                    pairs.Add(new PropertyPair(sourceSet["Workspace"], targetSet["Workspace"]));

                //Item Child Count
                if (sourceSet["ItemChildCount"] != null && targetSet["ItemChildCount"] != null)
                    pairs.Add(new PropertyPair(sourceSet["ItemChildCount"], targetSet["ItemChildCount"]));

                //PostCategory
                if (sourceSet["PostCategory"] != null && targetSet["PostCategory"] != null)
                    pairs.Add(new PropertyPair(sourceSet["PostCategory"], targetSet["PostCategory"]));

                //PublishedDate
                if (sourceSet["PublishedDate"] != null && targetSet["PublishedDate"] != null)
                    pairs.Add(new PropertyPair(sourceSet["PublishedDate"], targetSet["PublishedDate"]));

                //InstanceID
                if (sourceSet["InstanceID"] != null && targetSet["InstanceID"] != null)
                    pairs.Add(new PropertyPair(sourceSet["InstanceID"], targetSet["InstanceID"]));

                //PublishingPageLayout
                if (sourceSet["PublishingPageLayout"] != null && targetSet["PublishingPageLayout"] != null)
                    pairs.Add(new PropertyPair(sourceSet["PublishingPageLayout"], targetSet["PublishingPageLayout"]));

                //CorrectBodyToShow
                if (sourceSet["CorrectBodyToShow"] != null && targetSet["CorrectBodyToShow"] != null)
                    pairs.Add(new PropertyPair(sourceSet["CorrectBodyToShow"], targetSet["CorrectBodyToShow"]));

                //TrimmedBody
                if (sourceSet["TrimmedBody"] != null && targetSet["TrimmedBody"] != null)
                    pairs.Add(new PropertyPair(sourceSet["TrimmedBody"], targetSet["TrimmedBody"]));

                //ParentID
                if (sourceSet["ParentID"] != null && targetSet["ParentID"] != null)
                    pairs.Add(new PropertyPair(sourceSet["ParentID"], targetSet["ParentID"]));

                // As in the file system branch, the explicit pairs seed the best-match pass, which
                // then adds name matches for the remaining editable targets.
                retVal = GetBestMatchPropertyPairs(sourceSet, targetSet, pairs);
                #endregion
            }
            else if (genericSourceType == InfoStoreGenericType.Xml)
            {
                #region XML

                // Both values come from the target set's composite type through the out
                // parameters. Only baseType is read afterwards.
                int baseType;
                int serverTemplate;
                GetPropertySetBaseTypeAndServerTemplate(targetSet.CompositeType, out baseType, out serverTemplate);

                var targetBaseType = (SPBaseType)baseType;
                // Lists and discussion boards get only the pair into the target property keyed by
                // the fixed GUID string. Other base types pair the source display-name property
                // with the target's display-name property and with its title.
                if (targetBaseType == SPBaseType.GenericList || targetBaseType == SPBaseType.DiscussionBoard)
                {
                    //set the display name
                    if (sourceSet.DisplayNameProperty == null && (sourceSet.ContainsKey("title")))
                        sourceSet.DisplayNameProperty = sourceSet["title"];

                    //Generic List - Title to Title
                    if (sourceSet.DisplayNameProperty != null && targetSet["D996E646-5C05-45b7-B24A-9AFAF5B21503"] != null)
                    {
                        pairs.Add(new PropertyPair(sourceSet.DisplayNameProperty, targetSet["D996E646-5C05-45b7-B24A-9AFAF5B21503"]));
                    }
                }
                else
                {

                    // GetDisplayNameProperty returns the first visible SPS2003 property marked as
                    // the display name, or null.
                    var targetDisplayName = GetDisplayNameProperty(targetSet);

                    //DIsplayName to DisplayName
                    if (targetDisplayName != null && sourceSet.DisplayNameProperty != null)
                        pairs.Add(new PropertyPair(sourceSet.DisplayNameProperty, targetDisplayName));

                    //DiplayNameProperty to "Title"
                    if (sourceSet.DisplayNameProperty != null && targetSet[DocLibTitlePropertyName] != null && pairs.All(pair => pair.Target != targetSet[DocLibTitlePropertyName]))
                        pairs.Add(new PropertyPair(sourceSet.DisplayNameProperty, targetSet[DocLibTitlePropertyName]));
                }


                // The result is materialised into a list so that a pair can be removed from it
                // below.
                var list = GetBestMatchPropertyPairs(sourceSet, targetSet, pairs).ToList();

                // For lists and discussion boards, a pair into the target title that came from
                // name matching is dropped. Only the first such pair is removed.
                if (baseType == (int)SPBaseType.GenericList || baseType == (int)SPBaseType.DiscussionBoard)
                {
                    var pair = list.FirstOrDefault(x => x.Target.Name == DocLibTitlePropertyName);
                    if (pair != null)
                        list.Remove(pair);
                }

                retVal = list;

                #endregion
            }
            return retVal;
        }

        /// <summary>
        /// Walks the set in its own order and returns the first non-hidden SPS2003InfoItemProperty
        /// whose IsDisplayNameProperty is true. It returns null for a null set, or when no property
        /// qualifies, including when the set holds only other property types.
        /// </summary>
        public static InfoItemProperty GetDisplayNameProperty(InfoItemPropertySet targetSet)
        {
            if (targetSet != null)
            {
                foreach (InfoItemProperty prop in targetSet)
                {
                    if (prop is SPS2003InfoItemProperty && !prop.IsHidden)
                    {
                        if (((SPS2003InfoItemProperty)prop).IsDisplayNameProperty == true)
                            return prop;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns alreadyMappedPairs followed by pairs found by name for the remaining editable
        /// target properties. Sources are indexed six ways (exact name, exact display name,
        /// lowercase name, lowercase display name, name after StripGuidPart, display name without
        /// trailing digits). For each target, these lookups are tried in tiers from strictest to
        /// loosest until one adds a pair.
        /// </summary>
        internal static IEnumerable<PropertyPair> GetBestMatchPropertyPairs(InfoItemPropertySet sourceSet, InfoItemPropertySet targetSet, IEnumerable<PropertyPair> alreadyMappedPairs)
        {
            var retVal = new List<PropertyPair>();

            //add already mapped properties
            if (alreadyMappedPairs != null)
                retVal.AddRange(alreadyMappedPairs);
            
            // Stores count as the same kind when their runtime types are equal or both derive from
            // SPS2003InfoStore. In that case hidden source properties may be matched; otherwise
            // they are left out of every lookup.
            var isSameInfoStoreType = targetSet.InfoStore.GetType() == sourceSet.InfoStore.GetType();

            if (!isSameInfoStoreType)
            {
                isSameInfoStoreType = targetSet.InfoStore is SPS2003InfoStore && sourceSet.InfoStore is SPS2003InfoStore;
            }

            // Targets already paired by the caller are recorded here. The target loop skips them,
            // and WasMappingFoundAndAdded adds each new target it maps, so no target gets two
            // pairs from this method.
            var mappedTargetValues =
                new HashSet<string>(retVal.Select(p => p.Target.Name));


            //Create arrays in the same order as the props, so lower order props
            // have precendence. These arrays will be searched for matches
            var sourceValArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            var sourceDisplayValArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            var sourceValLowerCaseArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            var sourceDisplayValLowercaseArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            var sourceValWithoutGuidsArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            var sourceAPPropValArr = new OneToListMap<string, InfoItemProperty>(sourceSet.Count);
            // The properties are copied into a new list, so sorting it by Order does not reorder
            // the source set itself.
            var props = new List<InfoItemProperty>(sourceSet.Properties);

            // After this sort, each lookup list holds its candidates in ascending Order, so when
            // several candidates qualify, the lowest Order wins. List.Sort is not stable, so
            // candidates with equal Order may come in either sequence.
            props.Sort((p1, p2) => p1.Order.CompareTo(p2.Order));

            for (int i = 0; i < sourceSet.Count; i++)
            {
                InfoItemProperty prop = props[i];
                // A source property can be indexed under several keys, and any key can map to
                // several properties, which OneToListMap keeps as a list.
                if (isSameInfoStoreType || !prop.IsHidden)
                {
                        sourceValArr.AddValue(prop.Name, prop);
                        sourceDisplayValArr.AddValue(prop.DisplayName, prop);
                        sourceValLowerCaseArr.AddValue(prop.Name.ToLower(), prop);
                        sourceDisplayValLowercaseArr.AddValue(prop.DisplayName.ToLower(), prop);

                        string str = InfoItemProperty.StripGuidPart(prop.Name);
                        sourceValWithoutGuidsArr.AddValue(str, prop);

                        string trimmedStr = prop.DisplayName;
                        // The trailing-digit key lets a target display name such as "Comments2"
                        // find a source whose display name trims to "Comments". This index is
                        // consulted only after a GUID-stripped name match.
                        trimmedStr = trimmedStr.TrimEnd(StringSplits.Digits);
                        sourceAPPropValArr.AddValue(trimmedStr, prop);
                }
            }

            var targetProps = targetSet.Properties;
            // Targets are visited in the target set's own order. Sources are never marked as used,
            // so two targets may map to the same source property.
            for (int i = 0; i < targetSet.Count; i++)
            {
                InfoItemProperty targetProp = targetProps[i];
                if (!mappedTargetValues.Contains(targetProp.Name))
                {
                    // Read-only targets are never given a name-based mapping, but any pairs passed
                    // in for them by the caller are kept.
                    if (targetProp.CanChangeValue || targetProp.CanAddValues)
                    { //Only editable target props should have mapping
                        bool isDisplayNameMatch = false;
                        bool isNameMatch = false;
                        bool isNameWithoutGuidsMatch = false;
                        bool isDisplayNameLowercaseMatch = false;
                        bool isNameLowerCaseMatch = false;
                        bool isAPPropMatch = false;

                        // Each lookup that misses leaves an empty list here rather than null, so
                        // every list passed to WasMappingFoundAndAdded exists.
                        IList<InfoItemProperty> names = new List<InfoItemProperty>(2);
                        IList<InfoItemProperty> displayNames = new List<InfoItemProperty>(2);
                        IList<InfoItemProperty> namesLowercase = new List<InfoItemProperty>(2);
                        IList<InfoItemProperty> displayNamesLowercase = new List<InfoItemProperty>(2);
                        IList<InfoItemProperty> namesWithoutGuids = new List<InfoItemProperty>(2);
                        IList<InfoItemProperty> trimedDisplayNames = new List<InfoItemProperty>(2);

                        //find matches
                        if (sourceValArr.ContainsKey(targetProp.Name))
                        {
                            names = sourceValArr[targetProp.Name];
                            isNameMatch = true;
                        }

                        if (sourceDisplayValArr.ContainsKey(targetProp.DisplayName))
                        {
                            displayNames = sourceDisplayValArr[targetProp.DisplayName];
                            isDisplayNameMatch = true;
                        }

                        if (sourceValLowerCaseArr.ContainsKey(targetProp.Name.ToLower()))
                        {
                            namesLowercase = sourceValLowerCaseArr[targetProp.Name.ToLower()];
                            isNameLowerCaseMatch = true;
                        }

                        if (sourceDisplayValLowercaseArr.ContainsKey(targetProp.DisplayName.ToLower()))
                        {
                            displayNamesLowercase = sourceDisplayValLowercaseArr[targetProp.DisplayName.ToLower()];
                            isDisplayNameLowercaseMatch = true;
                        }

                        var propWithoutGuids = InfoItemProperty.StripGuidPart(targetProp.Name);
                        if (sourceValWithoutGuidsArr.ContainsKey(propWithoutGuids))
                        {
                            namesWithoutGuids = sourceValWithoutGuidsArr[propWithoutGuids];
                            isNameWithoutGuidsMatch = true;
                        }

                        // The trimmed display-name lookup is tried only for targets whose
                        // GUID-stripped name found candidates.
                        if (isNameWithoutGuidsMatch)
                        {
                            var trimmedStr = targetProp.DisplayName;
                            // This strips trailing digits: "Comments2" becomes "Comments". An
                            // all-digit display name such as "123" would become empty, so the
                            // untrimmed value is used instead.
                            while (trimmedStr.Length > 0 && char.IsDigit(trimmedStr[trimmedStr.Length - 1]))
                                trimmedStr = trimmedStr.Substring(0, trimmedStr.Length - 1);

                            if (string.IsNullOrEmpty(trimmedStr))
                            {
                                trimmedStr = targetProp.DisplayName;
                            }

                            if (sourceAPPropValArr.ContainsKey(trimmedStr))
                            {
                                trimedDisplayNames = sourceAPPropValArr[trimmedStr];
                                isAPPropMatch = true;
                            }
                        }

                        // WasMappingFoundAndAdded returns false once it has added a pair. Each
                        // "condition == false || call" step therefore moves to the next tier when
                        // the tier does not apply or finds no acceptable candidate. The tiers run
                        // in this order: name with display name, stripped name with display name,
                        // display name alone, name alone, stripped name with name, the
                        // stripped-name tiers, lowercase name, and lowercase display name.
                        if ((isNameMatch && isDisplayNameMatch) == false || WasMappingFoundAndAdded(names, displayNames, targetProp, retVal, mappedTargetValues))
                        {
                            if ((isNameWithoutGuidsMatch && isDisplayNameMatch) == false || WasMappingFoundAndAdded(namesWithoutGuids, displayNames, targetProp, retVal, mappedTargetValues))
                            {
                                if (isDisplayNameMatch == false || WasMappingFoundAndAdded(displayNames, displayNames, targetProp, retVal, mappedTargetValues))
                                {
                                    if (isNameMatch == false || WasMappingFoundAndAdded(names, names, targetProp, retVal, mappedTargetValues))
                                    {
                                        if ((isNameWithoutGuidsMatch && isNameMatch) == false || WasMappingFoundAndAdded(namesWithoutGuids, names, targetProp, retVal, mappedTargetValues))
                                        {
                                            // When the stripped name matched, this first tries
                                            // candidates that also match the trimmed display name,
                                            // if any, and otherwise the stripped-name candidates
                                            // alone. The loop continues to the next target as soon
                                            // as either adds a pair; if neither does, the
                                            // lowercase tiers follow.
                                            if (isNameWithoutGuidsMatch
                                                &&
                                                ((isAPPropMatch && WasMappingFoundAndAdded(namesWithoutGuids, trimedDisplayNames, targetProp, retVal, mappedTargetValues) == false)
                                                ||
                                                WasMappingFoundAndAdded(namesWithoutGuids, namesWithoutGuids, targetProp, retVal, mappedTargetValues) == false))
                                                continue;
                                            if (isNameLowerCaseMatch == false || WasMappingFoundAndAdded(namesLowercase, namesLowercase, targetProp, retVal, mappedTargetValues))
                                            {
                                                if (isDisplayNameLowercaseMatch)
                                                {
                                                    // This is the last tier. Its result is not needed
                                                    // because nothing follows it for this target.
                                                    WasMappingFoundAndAdded(displayNamesLowercase, displayNamesLowercase, targetProp, retVal, mappedTargetValues);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The lookup maps and their lists belong to this call alone. The result holds only
            // PropertyPair objects, so emptying them here does not change what is returned.
            mappedTargetValues.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceValArr)
            {
                pair.Value.Clear();
            }
            sourceValArr.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceDisplayValArr)
            {
                pair.Value.Clear();
            }
            sourceDisplayValArr.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceValLowerCaseArr)
            {
                pair.Value.Clear();
            }
            sourceValLowerCaseArr.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceDisplayValLowercaseArr)
            {
                pair.Value.Clear();
            }
            sourceDisplayValLowercaseArr.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceValWithoutGuidsArr)
            {
                pair.Value.Clear();
            }
            sourceValWithoutGuidsArr.Clear();

            foreach (KeyValuePair<string, IList<InfoItemProperty>> pair in sourceAPPropValArr)
            {
                pair.Value.Clear();
            }
            sourceAPPropValArr.Clear();

            return retVal;
        }

        /// <summary>
        /// Returns false after adding one pair for targetProp, and true when nothing was added,
        /// including when any exception is thrown. The call sites rely on this inverted sense to
        /// fall through to the next tier. Candidates are those common to both lists as returned by
        /// Utils.Intersect; for single-lookup tiers, the same list is passed as both arguments.
        /// </summary>
        private static bool WasMappingFoundAndAdded(IList<InfoItemProperty> arr1, IList<InfoItemProperty> arr2, InfoItemProperty targetProp, ICollection<PropertyPair> pairs, HashSet<string> mappedTargetValues)
        {
            try
            {
                var r = Utils.Intersect(arr1, arr2);
                if (r.Count > 0)
                {
                    // Candidates are tried in list order, which follows the source Order sort. The
                    // first one passing every check is paired, and no others are tried.
                    for (int j = 0; j < r.Count; j++)
                    {
                        var spProp = r[j];
                        // Re-checking mappedTargetValues keeps a target from being paired twice
                        // within one call. A candidate also needs a MatchesProperty mark of at
                        // least 6 (the display names match) and compatible system types.
                        if (!mappedTargetValues.Contains(targetProp.Name) &&
                            spProp != null && spProp.MatchesProperty(targetProp) >= 6 &&
                            InfoItemProperty.SystemTypesCanBeMapped(spProp.SystemType,
                                                                    targetProp.SystemType))
                        {
                            PropertyPair pairToRemove = null;
                            // For a target that is not built in, the first existing pair whose
                            // source has exactly the target's display name (a case-sensitive
                            // comparison) and the same Type is removed. That may be a pair
                            // supplied by the caller. mappedTargetValues is left unchanged, so the
                            // removed pair's target is not mapped again in this call.
                            if (!targetProp.BuiltInProperty)
                                foreach (PropertyPair item in pairs)
                                {
                                    if (item.Source.DisplayName.Equals(targetProp.DisplayName))
                                        if (item.Source.Type.Equals(targetProp.Type))
                                        {
                                            pairToRemove = item;
                                            break;
                                        }
                                }
                            if (pairToRemove != null)
                                pairs.Remove(pairToRemove);


                            pairs.Add(new PropertyPair(spProp, targetProp));
                            mappedTargetValues.Add(targetProp.Name);
                            // False signals success to the caller, which then skips all later
                            // tiers for this target.
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // An exception in the intersection or the checks is treated like finding no match,
                // so matching goes on with the next tier.
                return true;
            }
        }

        /// <summary>
        /// Returns true if any pair's target equals targetProperty according to the == operator.
        /// The pairs are searched with PLINQ, and an empty sequence yields false.
        /// </summary>
        private static bool IsTargetPropertyMapped(IEnumerable<PropertyPair> pairs, InfoItemProperty targetProperty)
        {
            return pairs.AsParallel().Any(pair => pair.Target == targetProperty);
        }
    }
}
