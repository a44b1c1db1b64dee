/*
 * Part of the SPS2003InfoStore class. It turns a composite type code into a readable property set
 * name and finds a free variant of that name. It resolves a URL to an info item by trying three
 * searches in turn, each fuller than the last. It routes user-typed properties to dedicated value
 * mappings, and its CheckItem overloads fill in default arguments before passing the call to the
 * overload that takes an error level.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore : InfoStore
    {
        #region NewPropertySetName
        /// <summary>
        /// Splits compositeType into a list base type and a server template through
        /// GetPropertySetBaseTypeAndServerTemplate, then looks the pair up in fixed tables. Each
        /// known base type has its own "Unspecified ..." fallback for unrecognised templates. For
        /// example, GenericList with the Tasks template yields "Tasks Property Set", while
        /// GenericList with an unlisted template yields "Unspecified Generic List Property Set".
        /// </summary>
        public override string PropertySetTypeName(int compositeType)
        {
            int baseTypeValue;
            int serverTemplate;
            GetPropertySetBaseTypeAndServerTemplate(compositeType, out baseTypeValue, out serverTemplate);
            SPBaseType baseType = (SPBaseType)baseTypeValue;
            switch (baseType)
            {
                case SPBaseType.UnspecifiedBaseType:
                    return "Unspecified List Property Set";
                case SPBaseType.GenericList:
                    SPListTemplateType tp = (SPListTemplateType)serverTemplate;
                    switch (tp)
                    {
                        case SPListTemplateType.Announcements:
                            return "Announcements Property Set";
                        case SPListTemplateType.Contacts:
                            return "Contacts Property Set";
                        case SPListTemplateType.Events:
                            return "Events Property Set";
                        case SPListTemplateType.Links:
                            return "Links Property Set";
                        case SPListTemplateType.MeetingAgenda:
                            return "Meeting Agenda Property Set";
                        case SPListTemplateType.MeetingAttendees:
                            return "Meeting Attendees Property Set";
                        case SPListTemplateType.MeetingDecisions:
                            return "Meeting Decisions Property Set";
                        case SPListTemplateType.MeetingObjective:
                            return "Meeting Objectives Property Set";
                        case SPListTemplateType.MeetingTextbox:
                            return "Meeting Textbox Property Set";
                        case SPListTemplateType.MeetingThingsToBring:
                            return "Meeting Things To Bring Property Set";
                        case SPListTemplateType.MeetingWorkspacePages:
                            return "Meeting Workspace Pages Property Set";
                        case SPListTemplateType.Tasks:
                            return "Tasks Property Set";
                        case SPListTemplateType.PortalSitesList:
                            return "Portal Sites Property Set";
                        case SPListTemplateType.Posts:
                            return "Blog Posts Property Set";
                        default:
                            return "Unspecified Generic List Property Set";
                    }
                case SPBaseType.DocumentLibrary:
                    SPListTemplateType dltp = (SPListTemplateType)serverTemplate;
                    switch (dltp)
                    {
                        case SPListTemplateType.DocumentLibrary:
                            return "Document Library Property Set";
                        case SPListTemplateType.XMLForm:
                            return "Form Library Property Set";
                        case SPListTemplateType.PictureLibrary:
                            return "Picture Library Property Set";
                        case SPListTemplateType.WebPartCatalog:
                            return "Web Part Gallery Property Set";
                        case SPListTemplateType.ListTemplateCatalog:
                            return "List Template Gallery Property Set";
                        case SPListTemplateType.PersonalDocumentLibrary:
                            return "Personal Document Library Property Set";
                        case SPListTemplateType.PrivateDocumentLibrary:
                            return "Private Document Library Property Set";
                        case SPListTemplateType.WikiPageLibrary:
                            return "Wiki Page Library Property Set";
                        case SPListTemplateType.AreaDocumentLibrary:
                            return "Area Document Library Property Set";
                        case SPListTemplateType.WebTemplateCatalog:
                            return "Site Template Gallery Property Set";
                    }
                    return "Unspecified Library Property Set";
                case SPBaseType.DiscussionBoard:
                    // The discussion, survey and issue branches compare the raw template integer
                    // against the cast enum value instead of casting the integer to the enum; the
                    // result is the same.
                    switch (serverTemplate)
                    {
                        case (int)SPListTemplateType.DiscussionBoard:
                            return "General Discussion Property Set";
                    }
                    return "Unspecified Discussion Property Set";
                case SPBaseType.Survey:
                    switch (serverTemplate)
                    {
                        case (int)SPListTemplateType.Survey:
                            // Returns the SurveyPropertySetName member rather than a literal, so
                            // the survey name follows that member.
                            return SurveyPropertySetName;
                    }
                    return "Unspecified Survey Property Set";

                case SPBaseType.Issue:
                    switch (serverTemplate)
                    {
                        case (int)SPListTemplateType.IssueTracking:
                            return "Issue Tracking Property Set";
                    }
                    return "Unspecified Issues List Property Set";
            }
            // Reached for any base type outside the five cases above, including values that match
            // no SPBaseType member.
            return "Custom List Property Set";
        }
        /// <summary>
        /// Tries the bare type name first, then appends " 1", " 2" and so on, and returns the first
        /// candidate not already present in the property set collection. When isForTemplate is
        /// true, the suffix is added after the counter: if "Tasks Property Set (Template property
        /// set)" is taken, the next try is "Tasks Property Set 1 (Template property set)".
        /// </summary>
        public override string NewPropertySetName(int compositeType, bool isForTemplate)
        {
            string name = PropertySetTypeName(compositeType);
            string test;
            // A fresh collection built from PropertySets, whose string indexer is used below, with
            // null meaning the name is free.
            InfoItemPropertySetCollection propertySets = new InfoItemPropertySetCollection(PropertySets);
            int i = 0;
            do
            {
                // The name without a counter is tried first; the counter is appended from the
                // second pass onward.
                test = i == 0 ? name : name + " " + i.ToString();
                if (isForTemplate)
                {
                    test += " (Template property set)";
                }
                i++;
            } while (propertySets[test] != null);
            return test;
        }
        #endregion NewPropertySetName

        /// <summary>
        /// The indexer applies no type filter.
        /// </summary>
        public override InfoItem this[string url] => GetInfoItemByUrlAndType(url, null);

        /// <summary>
        /// Runs up to three searches and returns null if none matches. The first descends from
        /// _roots level by level, checking each item and its PrevVersion chain, and steps into the
        /// most specific container whose URL prefixes the target. The second follows
        /// SPS2003AreaListing containers and checks direct URL matches. The third walks everything
        /// under each SPS2003HomeArea.
        /// </summary>
        public InfoItem GetInfoItemByUrlAndType(string url, Type type)
        {
            InfoItem result = null;
            IEnumerable area = _roots;
            CompositeInfoItem nextArea;
            do
            {
                nextArea = null;
                // Enumeration of each level happens under a lock on that level's collection.
                lock (area)
                {
                    foreach (InfoItem root in area)
                    {
                        for (InfoItem current = root; current != null; current = current.PrevVersion)
                        {
                            // In this search the type filter is tested against the root item, not
                            // the version being compared, so an older version is accepted whenever
                            // the newest one has the requested type.
                            if (string.Equals(current.Url, url, StringComparison.InvariantCultureIgnoreCase) && (type == null || type.IsInstanceOfType(root)))
                            {
                                // A matching SPS2003VirtualServer is never returned here; the scan
                                // moves on to older versions and other items.
                                if (!(current is SPS2003VirtualServer))
                                {
                                    result = current;
                                    break;
                                }
                            }
                        }
                        if (result != null)
                        {
                            break;
                        }
                        // The history pattern is built only for folders; for other items the
                        // second prefix test below gets this value.
                        string newurl = "";
                        if ((root) is SPS2003Folder)
                        {
                            SPS2003Folder f = (root) as SPS2003Folder;
                            // Builds a pattern for the folder's entries under the site's version
                            // history. Example: with list "/site/Docs" and folder "/site/Docs/A",
                            // f_rel is "A", p_rel is "Docs", and the pattern is
                            // "/site/_vti_history/\d+/Docs/A", with each literal piece
                            // regex-escaped.
                            string pl = f.GetParentList().Url;
                            string f_rel = "";
                            // The guard keeps Substring in range when the folder URL is no longer
                            // than the list URL plus its separator; f_rel then stays empty.
                            if (root.Url.Length >= pl.Length + 1)
                                f_rel = root.Url.Substring(pl.Length + 1);
                            string p_rel = pl.Substring(pl.LastIndexOf('/') + 1);
                            newurl = String.Format("{0}_vti_history/\\d+/{1}/{2}",
                                System.Text.RegularExpressions.Regex.Escape(pl.Substring(0, pl.Length - p_rel.Length)),
                                System.Text.RegularExpressions.Regex.Escape(p_rel),
                                System.Text.RegularExpressions.Regex.Escape(f_rel));
                        }

                        if ((root) is CompositeInfoItem)
                        {
                            // A container qualifies if the target starts with its URL or matches
                            // its history pattern.
                            if (url.StartsWith(root.Url, StringComparison.InvariantCultureIgnoreCase) || Utils.StartsWith(url, newurl))
                                if (nextArea == null || root.Url.Length > nextArea.Url.Length)
                                {
                                    nextArea = (CompositeInfoItem)root;
                                }
                        }
                    }
                }
                // The loop stops once a match is found or no container at the current level
                // qualifies.
                area = nextArea;
            } while (result == null && nextArea != null);

            if (result != null)
            {
                return result;
            }

            // Second search, done without locking; it follows area listings rather than URL
            // prefixes.
            area = _roots;
            do
            {
                nextArea = null;
                foreach (InfoItem root in area)
                {
                    if (string.Equals(root.Url, url, StringComparison.InvariantCultureIgnoreCase) && (type == null || type.IsInstanceOfType(root)))
                    {
                        result = root;
                        break;
                    }
                    else if (root is CompositeInfoItem && root is SPS2003AreaListing)
                    {
                        // If one level holds several area listings, the last one enumerated is
                        // followed.
                        nextArea = (CompositeInfoItem)root;
                    }
                }
                area = nextArea;
            } while (result == null && nextArea != null);

            if (result != null)
            {
                return result;
            }

            // Items are popped in reverse push order, so the traversal is depth-first despite the
            // variable name.
            Stack<InfoItem> bfs = new Stack<InfoItem>();
            foreach (CompositeInfoItem root in _roots)
            {
                foreach (SPS2003HomeArea o in root.OfType<SPS2003HomeArea>())
                {
                    bfs.Push(o);
                }
            }
            // With no home areas under any root there is nothing more to search, and null is
            // returned.
            if (bfs.Count == 0)
            {
                return result;
            }
            while (bfs.Count > 0)
            {
                InfoItem item = bfs.Pop();

                InfoItem current = item;
                for (; current != null; current = current.PrevVersion)
                {
                    // Here the type filter tests each version itself.
                    if (string.Equals(current.Url, url, StringComparison.InvariantCultureIgnoreCase) && (type == null || type.IsInstanceOfType(current)))
                    {
                        result = current;
                        break;
                    }
                }
                if (result != null)
                {
                    break;
                }
                // Only the current version's children are pushed; the children of older versions
                // are not visited.
                if (item is CompositeInfoItem)
                {
                    foreach (InfoItem child in (CompositeInfoItem)item)
                    {
                        bfs.Push(child);
                    }
                }
            }

            return result;
        }

        protected override void Optimize()
        {
            SPS2003Optimizer optimizer = new SPS2003Optimizer(this);
            // Runs a store-specific optimizer over this store with true as its argument.
            optimizer.Optimize(true);
        }

        /// <summary>
        /// Null throws ArgumentException. User and PT_USER_ID properties get the mapping for the
        /// User type when they hold users only, and the named "Users and Groups value mapping"
        /// otherwise; all other types fall through to the base implementation.
        /// </summary>
        public override PropertyValueMapping GetPropertyValueMapping(InfoItemProperty property)
        {
            if (property == null)
            {
                throw new ArgumentException("property");
            }
            switch (property.PropertyType)
            {
                case PropertyType.User:
                case PropertyType.PT_USER_ID:
                    if (property.IsUsersOnlyProperty)
                    {
                        return GetPropertyValueMapping(PropertyType.User);
                    }
                    else
                    {
                        return GetPropertyValueMapping("Users and Groups value mapping");
                    }
                default:
                    return base.GetPropertyValueMapping(property);
            }
        }


        /// <summary>
        /// Passes ignoreExistItems as true, discards the checkChildren flag, and leaves the error
        /// level to the private overload.
        /// </summary>
        public string CheckItem(InfoItem item)
        {
            bool checkChildren;
            return CheckItem(item, true, out checkChildren);
        }

        /// <summary>
        /// Same defaults as above, but the caller's errorLevel is passed on by reference so the
        /// check can raise it.
        /// </summary>
        public string CheckItem(InfoItem item, ref DeploymentErrorLevel errorLevel)
        {
            bool checkChildren;
            return CheckItem(item, true, out checkChildren, ref errorLevel);
        }

        /// <summary>
        /// Starts the error level at None and discards it after the call, returning only the
        /// message string.
        /// </summary>
        private string CheckItem(InfoItem item, bool ignoreExistItems, out bool checkChildren)
        {
            DeploymentErrorLevel errorLevel = DeploymentErrorLevel.None;
            return CheckItem(item, ignoreExistItems, out checkChildren, ref errorLevel);
        }
    }
}
