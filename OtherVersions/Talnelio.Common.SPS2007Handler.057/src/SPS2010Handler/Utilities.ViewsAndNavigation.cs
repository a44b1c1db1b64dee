/*
 * Covers list-view and navigation settings: it turns the ordered-view flag on or off for list web
 * parts on a view page, reads and writes publishing navigation flags for the global and current
 * menus, maps renamed target columns to their internal names, and reads list and view ids from
 * list web parts. It also holds the private helper that writes taxonomy values onto an item, which
 * SetTaxonomyFieldValue in Utilities.cs calls. Each public method opens its own SPWeb from a URL
 * and disposes it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using WebPartPages = Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2010Handler
{
    public partial class Utilities : IUtilities
    {
        /// <summary>
        /// View flag bit that ModifyViewFlags sets or clears on XsltListViewWebPart instances.
        /// </summary>
        private const SPViewFlags OrderedViewFlag = (SPViewFlags)0x400000L;

        /// <summary>
        /// Writes the given term strings into a taxonomy field on the item, falling back to the
        /// field's default value when there are no terms.
        /// </summary>
        private void SetTaxonomyItemValue(SPListItem listItem, TaxonomyField taxonomyField, string fieldTitle, List<string> values)
        {
            // Multi-value fields get a collection with one TaxonomyFieldValue per string.
            if (taxonomyField.AllowMultipleValues)
            {
                TaxonomyFieldValueCollection fieldValues = new TaxonomyFieldValueCollection(taxonomyField);
                foreach (string value in values)
                {
                    LogHelper.LogInfo(StringTable.zm(31166), new object[] {fieldTitle, value});
                    TaxonomyFieldValue fieldValue = new TaxonomyFieldValue(value);
                    fieldValues.Add(fieldValue);
                }
                if (values.Count == 0 && !string.IsNullOrEmpty(taxonomyField.DefaultValue))
                {
                    // Split without empty entries. Exactly two parts is treated as one label/id
                    // pair and passed whole; otherwise the parts are rejoined in pairs, so four
                    // parts p0..p3 become two values, p0 + sep + p1 and p2 + sep + p3.
                    string[] defaultParts = taxonomyField.DefaultValue.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                    if (defaultParts.Length == 2)
                    {
                        fieldValues.Add(new TaxonomyFieldValue(taxonomyField.DefaultValue));
                    }
                    else
                    {
                        for (int index = 0; index < defaultParts.Length; index += 2)
                        {
                            fieldValues.Add(new TaxonomyFieldValue(defaultParts[index] + StringTable.zm(31222) + defaultParts[index + 1]));
                        }
                    }
                }
                // This assignment happens even when the collection is empty, so an empty list with
                // no default clears a multi-value field.
                taxonomyField.SetFieldValue(listItem, fieldValues);
                return;
            }
            // Single-value fields keep only the first string; any further strings are ignored.
            if ((values != null) && (values.Count > 0))
            {
                TaxonomyFieldValue fieldValue = new TaxonomyFieldValue(values[0]);
                LogHelper.LogInfo(StringTable.zm(31166), new object[] {fieldTitle, values[0]});
                taxonomyField.SetFieldValue(listItem, fieldValue);
                return;
            }
            // With no values and no default, a single-value field is left unchanged.
            if (!string.IsNullOrEmpty(taxonomyField.DefaultValue))
            {
                TaxonomyFieldValue defaultValue = new TaxonomyFieldValue(taxonomyField.DefaultValue);
                taxonomyField.SetFieldValue(listItem, defaultValue);
            }
        }

        /// <summary>
        /// Sets or clears OrderedViewFlag on the list view web part of the view page whose title
        /// matches the list title. Returns true only when a flag was actually changed and saved.
        /// </summary>
        public bool ModifyViewFlags(string siteUrl, Guid listGuid, string viewUrl, bool orderedView)
        {
            SPWeb web = null;
            string pageUrl = string.Empty;
            WebPartPages.SPLimitedWebPartManager webPartManager = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    return false;
                }
                SPList list = web.Lists[listGuid];
                if (list == null)
                {
                    return false;
                }
                // The page URL is built from the site URL and the view URL, which is why viewUrl
                // is expected relative to siteUrl.
                pageUrl = string.Format(StringTable.zm(31219), siteUrl, viewUrl);
                webPartManager = web.GetLimitedWebPartManager(pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
                foreach (WebPartPages.WebPart webPart in webPartManager.WebParts)
                {
                    // Web parts are matched to the list by title, compared case-insensitively, so
                    // a renamed web part is not found.
                    if (string.Compare(webPart.Title, list.Title, true) != 0)
                    {
                        continue;
                    }
                    WebPartPages.XsltListViewWebPart listViewWebPart =
                    webPart as WebPartPages.XsltListViewWebPart;
                    if (listViewWebPart == null)
                    {
                        continue;
                    }
                    bool changed = false;
                    // The flag is written only when it differs from the requested state, so a part
                    // that is already right leaves changed false.
                    if (orderedView && ((listViewWebPart.ViewFlags & OrderedViewFlag) == 0))
                    {
                        listViewWebPart.ViewFlags = listViewWebPart.ViewFlags | OrderedViewFlag;
                        changed = true;
                    }
                    else if (!orderedView && ((listViewWebPart.ViewFlags & OrderedViewFlag) == OrderedViewFlag))
                    {
                        listViewWebPart.ViewFlags = listViewWebPart.ViewFlags & ~OrderedViewFlag;
                        changed = true;
                    }
                    if (changed)
                    {
                        webPartManager.SaveChanges(webPart);
                        web.Update();
                        LogHelper.LogInfo(StringTable.zm(31227), new object[] {pageUrl});
                        // Returns at the first changed part; any later matching parts on the page
                        // are not touched.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(31033), new object[] {pageUrl, ex});
            }
            finally
            {
                // The manager holds its own web, which is disposed separately from the web opened
                // above.
                if (webPartManager != null)
                {
                    if (webPartManager.Web != null)
                    {
                        webPartManager.Web.Dispose();
                    }
                    webPartManager.Dispose();
                }
                SharePointUtils.DisposeWebAndSite(web);
            }
            // Reached when nothing matched, nothing needed changing, or an exception was logged.
            return false;
        }

        /// <summary>
        /// Returns the four publishing navigation include flags (global/current × subsites/pages)
        /// under keys from the string table, or an empty dictionary when the web is not a
        /// publishing web or reading fails.
        /// </summary>
        public Dictionary<string, bool> GetNavigationFlags(string siteUrl)
        {
            PortalNavigation navigation = null;
            SPWeb web = null;
            PublishingWeb publishingWeb = null;
            Dictionary<string, bool> navigationFlags = new Dictionary<string, bool>(4);
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // Logged at Error level, as is the rest of this method's tracing.
                LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(31100), new object[] { web.Title });
                publishingWeb = PublishingWeb.GetPublishingWeb(web);
                navigation = publishingWeb.Navigation;
                if (navigation != null)
                {
                    LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(31045), new object[] { navigation.GlobalIncludeSubSites, navigation.GlobalIncludePages, navigation.CurrentIncludeSubSites, navigation.CurrentIncludePages });
                    navigationFlags.Add(StringTable.zm(30764), navigation.GlobalIncludeSubSites);
                    navigationFlags.Add(StringTable.zm(30726), navigation.GlobalIncludePages);
                    navigationFlags.Add(StringTable.zm(30835), navigation.CurrentIncludeSubSites);
                    navigationFlags.Add(StringTable.zm(30828), navigation.CurrentIncludePages);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(30808), new object[] { siteUrl, ex });

            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
                // The publishing web is closed in addition to the SPWeb being disposed.
                if (publishingWeb != null)
                {
                    publishingWeb.Close();
                }
            }

            return navigationFlags;
        }

        /// <summary>
        /// Sets the subsite and page include flags on either the global or the current navigation
        /// of a publishing web, then saves them with Update.
        /// </summary>
        public void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal)
        {
            PublishingWeb publishingWeb = null;
            PortalNavigation navigation = null;
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (isGlobal)
                {
                    LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(32658), new object[] { web.Title });
                }
                else
                {
                    LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(32739), new object[] { web.Title });
                }
                LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(32563), new object[] { includeSubSiteNavigation, includePageNavigation });
                publishingWeb = PublishingWeb.GetPublishingWeb(web);
                navigation = publishingWeb.Navigation;
                if (navigation != null)
                {
                    if (isGlobal)
                    {
                        navigation.GlobalIncludeSubSites = includeSubSiteNavigation;
                        navigation.GlobalIncludePages = includePageNavigation;
                    }
                    else
                    {
                        navigation.CurrentIncludeSubSites = includeSubSiteNavigation;
                        navigation.CurrentIncludePages = includePageNavigation;
                    }
                    LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(32628), new object[] { navigation.CurrentIncludeSubSites, navigation.CurrentIncludePages });
                }
                // Update runs even when navigation is null; Close comes only after a successful
                // Update, so on an exception only the SPWeb gets released.
                publishingWeb.Update();
                publishingWeb.Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogAtLevel(LogLevel.Error, StringTable.zm(32438), new object[] { siteUrl, ex });
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// For each source→target column mapping whose target name holds a given token and is not a
        /// field in the list, looks the field up by its static name with that token replaced and
        /// records its internal name under the source key.
        /// </summary>
        public Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, Guid listGuid, Dictionary<string, string> sourceTargetFields)
        {
            SPWeb web = null;
            // Only mappings that resolve to a field end up here; every other mapping is left out.
            Dictionary<string, string> renamedFields = new Dictionary<string, string>(0);
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listGuid];
                foreach (var sourceTargetField in sourceTargetFields)
                {
                    string targetColumnName = sourceTargetField.Value;
                    if (targetColumnName.Contains(StringTable.zm(32397)))
                    {
                        if(!list.Fields.ContainsField(targetColumnName))
                        {
                            var spFieldtemp = list.Fields.TryGetFieldByStaticName(targetColumnName.Replace(StringTable.zm(32397), StringTable.zm(32395)));
                            if (spFieldtemp != null)
                            {
                                renamedFields[sourceTargetField.Key] = spFieldtemp.InternalName;
                            }
                        }
                    }
                }
            }
            finally
            {
                // There is no catch, so errors such as an unknown list id reach the caller after
                // the web has been disposed.
                SharePointUtils.DisposeWebAndSite(web);
            }
            return renamedFields;
        }

        /// <summary>
        /// Casts the target to XsltListViewWebPart when the source web part's type string matches,
        /// otherwise to ListViewWebPart, and returns its list name. A target of the other type
        /// gives a null from the cast and throws.
        /// </summary>
        public string ListNameFromWebPart(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            if (string.Compare(srcWebPart.Type, StringTable.zm(32499), StringComparison.InvariantCulture) == 0)
            {
                return (targetWebPart as WebPartPages.XsltListViewWebPart).ListName;
            }
            return (targetWebPart as WebPartPages.ListViewWebPart).ListName;
        }

        /// <summary>
        /// Same type selection as ListNameFromWebPart, but it returns the view id.
        /// </summary>
        public string TargetViewId(TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            if (string.Compare(srcWebPart.Type, StringTable.zm(32499), StringComparison.InvariantCulture) == 0)
            {
                return (targetWebPart as WebPartPages.XsltListViewWebPart).ViewGuid;
            }
            return (targetWebPart as WebPartPages.ListViewWebPart).ViewGuid;
        }
    }
}
