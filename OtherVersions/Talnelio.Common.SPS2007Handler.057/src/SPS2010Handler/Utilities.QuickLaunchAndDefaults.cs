/*
 * Reads and adjusts SharePoint site settings for a handler that implements IUtilities: it reorders
 * Quick Launch nodes, collects column default values for a list's root folder or a named folder,
 * pulls term values out of managed metadata fields, and edits list web parts on calendar views.
 * Most methods open their own SPWeb from a URL and release it in a finally block, so callers hand
 * over plain URLs and ids and get back plain lists. Exceptions are mostly logged or swallowed,
 * which means failures show up as empty or partial results rather than thrown errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Microsoft.Office.DocumentManagement;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using WebPartPages = Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2010Handler
{
    public partial class Utilities : IUtilities
    {
        /// <summary>
        /// View flag bit that FixRecurrenceOnCalenderView ORs into list web parts that do not yet
        /// carry it.
        /// </summary>
        private const SPViewFlags RecurrenceRowsetFlag = (SPViewFlags)0x2000L;

        /// <summary>
        /// Moves the named Quick Launch nodes, in the order given, to the top of the site's Quick
        /// Launch, running with elevated privileges so the current user's rights do not limit the
        /// move.
        /// </summary>
        public void OrderQuickLaunch(string[] nodeNames, string url)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            // Counts only the names that were actually found, so a missing name
                            // does not leave a gap. For example, with names {A, B, C} and five
                            // nodes: A goes first at position 0, B goes after quickLaunch[0] (now
                            // A), and C goes after quickLaunch[1] (now B).
                            int position = 0;
                            SPNavigationNodeCollection quickLaunch = web.Navigation.QuickLaunch;
                            // Read once before any move; moves do not change the collection size,
                            // so this bound stays valid for the whole loop.
                            int nodeCount = quickLaunch.Count;
                            for (int nameIndex = 0; nameIndex < nodeNames.Count(); nameIndex++)
                            {
                                string nodeName = nodeNames[nameIndex];
                                SPNavigationNode node = null;
                                try
                                {
                                    // Matches on title only; when several nodes share a title, the
                                    // first one wins.
                                    node = quickLaunch.Cast<SPNavigationNode>().FirstOrDefault(o => (o.Title == nodeName));
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogAtLevel(LogLevel.Debug, StringTable.zm(32157), new object[] { nodeName, ex });
                                }
                                if (node == null)
                                {
                                    // A name with no matching node is logged and skipped, and
                                    // position is not advanced.
                                    LogHelper.LogAtLevel(LogLevel.Debug, StringTable.zm(32236), new object[] { nodeName, null });
                                    continue;
                                }
                                if (position == 0)
                                {
                                    node.MoveToFirst(quickLaunch);
                                }
                                // This is checked separately from the MoveToFirst branch above, so
                                // in a collection with one node (nodeCount - 1 == 0) the first
                                // node is also moved to last.
                                if (position >= nodeCount - 1)
                                {
                                    node.MoveToLast(quickLaunch);
                                }
                                else if ((position > 0)
                                         && (position < nodeCount))
                                {
                                    // Places the node right after the one now at position - 1,
                                    // which is the node placed on the previous pass.
                                    node.Move(quickLaunch, quickLaunch[position - 1]);
                                }
                                position++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure ends the loop, so nodes already moved stay where they
                            // are and later names are not processed.
                            Console.WriteLine(StringTable.zm(32062) + ex.Message + StringTable.zm(32042) + ex.StackTrace);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the column defaults stored on the list's root folder, restricted to visible
        /// fields in one field group whose type is a simple value type or one of two named custom
        /// types.
        /// </summary>
        public List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            List<MetaDataDefaults> metaDataDefaults = new List<MetaDataDefaults>();
            try
            {
                // If the web is null, the exception thrown next is caught by the empty catch
                // below, so the caller gets an empty list.
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(32461), siteUrl));
                }
                SPList list = web.Lists[listId];
                if (list.RootFolder != null)
                {
                    MetadataDefaults listDefaults = new MetadataDefaults(list);
                    foreach (SPField field in list.Fields)
                    {
                        // Hidden fields and fields outside the expected group are skipped before
                        // the type check.
                        if (field.Hidden || !field.Group.Equals(StringTable.zm(32307)))
                        {
                            continue;
                        }
                        if ((field.Type == SPFieldType.Text)
                            || (field.Type == SPFieldType.Currency)
                            || (field.Type == SPFieldType.Choice)
                            || (field.Type == SPFieldType.Number)
                            || (field.Type == SPFieldType.MultiChoice)
                            || (field.Type == SPFieldType.DateTime)
                            || (field.Type == SPFieldType.Boolean)
                            || (field.TypeAsString.Equals(StringTable.zm(32315)))
                            || (field.TypeAsString.Equals(StringTable.zm(32297))))
                        {
                            // Fields with no default on the root folder (null result) are left out
                            // instead of being added with an empty value.
                            string defaultValue = listDefaults.GetFieldDefault(list.RootFolder, field.InternalName);
                            if (defaultValue != null)
                            {
                                MetaDataDefaults fieldDefault = new MetaDataDefaults
                                                                     {
                                                                         FieldName = field.InternalName,
                                                                         DefaultValue = defaultValue
                                                                     };
                                metaDataDefaults.Add(fieldDefault);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success, on a swallowed exception and on the early throw alike, so the
                // web opened here is always released.
                SharePointUtils.DisposeWebAndSite(web);
            }
            // May be partial: a failure part-way through the field loop keeps whatever entries
            // were already added.
            return metaDataDefaults;
        }

        /// <summary>
        /// Same field filter as GetListMetaDataDefaults, but it reads defaults from the folder at
        /// folderUrl instead of from the root folder.
        /// </summary>
        public List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderUrl)
        {
            SPWeb web = null;
            List<MetaDataDefaults> metaDataDefaults = new List<MetaDataDefaults>();
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(32461), siteUrl));
                }
                SPList list = web.Lists[listId];
                // A list without a root folder is logged and returns an empty result; the finally
                // block still disposes the web.
                if (list.RootFolder == null)
                {
                    LogHelper.LogInfo(StringTable.zm(32258), new object[] { list.Title });
                    return metaDataDefaults;
                }
                MetadataDefaults listDefaults = new MetadataDefaults(list);
                // The folder is resolved against the web, not the list, so folderUrl must be a URL
                // that the web can resolve.
                SPFolder folder = web.GetFolder(folderUrl);
                foreach (SPField field in list.Fields)
                {
                    if (field.Hidden || !field.Group.Equals(StringTable.zm(32307)))
                    {
                        continue;
                    }
                    if ((field.Type == SPFieldType.Text)
                        || (field.Type == SPFieldType.Currency)
                        || (field.Type == SPFieldType.Choice)
                        || (field.Type == SPFieldType.Number)
                        || (field.Type == SPFieldType.MultiChoice)
                        || (field.Type == SPFieldType.DateTime)
                        || (field.Type == SPFieldType.Boolean)
                        || (field.TypeAsString.Equals(StringTable.zm(32315)))
                        || (field.TypeAsString.Equals(StringTable.zm(32297))))
                    {
                        string defaultValue = listDefaults.GetFieldDefault(folder, field.InternalName);
                        if (defaultValue == null)
                        {
                            continue;
                        }
                        MetaDataDefaults fieldDefault = new MetaDataDefaults
                                                              {
                                                                  FieldName = field.InternalName,
                                                                  DefaultValue = defaultValue
                                                              };
                        metaDataDefaults.Add(fieldDefault);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return metaDataDefaults;
        }

        public bool SharepointIsWSSVersion
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the term parts of a managed metadata field's value on an item, or null when the
        /// field is not a TaxonomyField or holds no terms.
        /// </summary>
        public object GetTaxonomyFieldValuesForDeployer(object spItem, object spField)
        {
            SPListItem listItem = spItem as SPListItem;
            TaxonomyField taxonomyField = (spField as SPField) as TaxonomyField;
            if (taxonomyField == null)
            {
                return null;
            }
            // The validated string is split on the lookup separator, and the loop keeps the parts
            // at odd indexes: for parts p0, p1, p2, p3 it returns {p1, p3}.
            string[] valueParts = taxonomyField.GetValidatedString(listItem[taxonomyField.Id]).Split(StringSplits.LookupSplitter, StringSplitOptions.None);
            // Capacity is half the part count, which matches the number of odd indexes when the
            // count is even.
            List<string> values = new List<string>(valueParts.Length / 2);
            for (int index = 1; index < valueParts.Length; index += 2)
            {
                values.Add(valueParts[index]);
            }
            if (values.Count > 0)
            {
                return values;
            }
            return null;
        }

        /// <summary>
        /// Throws NullReferenceException when the argument is not an SPFeatureDefinition, because
        /// the result of the as-cast is used without a check.
        /// </summary>
        public bool FeatureIsCompatible(object featureDefinition)
        {
            if ((featureDefinition as SPFeatureDefinition).CompatibilityLevel < 15)
            {
                return false;
            }
            return true;
        }

        public int GetSPMajorVersion()
        {
            return 15;
        }

        public void ProvisionDocumentSet(object objList, string listItemId)
        {
        }

        /// <summary>
        /// Adds the node under the Libraries heading of the parent web's Quick Launch, not the
        /// Quick Launch of the web that was passed in.
        /// </summary>
        public void AddtoQuickLaunch(object spweb, object spnode)
        {
            SPWeb web = spweb as SPWeb;
            SPNavigationNode node = spnode as SPNavigationNode;
            web.ParentWeb.Navigation.AddToQuickLaunch(node, SPQuickLaunchHeading.Libraries);
        }

        /// <summary>
        /// Ensures every list web part on the view's page carries RecurrenceRowsetFlag; a view that
        /// is not an SPView is ignored.
        /// </summary>
        public void FixRecurrenceOnCalenderView(object currentView)
        {
            SPView view = currentView as SPView;
            if (view == null)
            {
                return;
            }
            WebPartPages.SPLimitedWebPartManager webPartManager =
            view.ParentList.ParentWeb.GetLimitedWebPartManager(view.Url,
                System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
            try
            {
                try
                {
                    foreach (WebPartPages.WebPart webPart in webPartManager.WebParts)
                    {
                        if (!(webPart is WebPartPages.IListWebPart))
                        {
                            continue;
                        }
                        WebPartPages.IListWebPart listWebPart = (WebPartPages.IListWebPart) webPart;
                        // Parts that already have the flag are skipped, so running this more than
                        // once saves nothing new.
                        if ((listWebPart.ViewFlags & RecurrenceRowsetFlag) == RecurrenceRowsetFlag)
                        {
                            continue;
                        }
                        listWebPart.ViewFlags = listWebPart.ViewFlags | RecurrenceRowsetFlag;
                        // Changes are saved one web part at a time, so parts saved before a
                        // failure keep their new flags.
                        webPartManager.SaveChanges(webPart);
                    }
                }
                finally
                {
                    // The web behind the manager is disposed before the manager itself, and the
                    // outer finally makes sure the manager is disposed even if disposing the web
                    // throws.
                    webPartManager.Web.Dispose();
                }
            }
            finally
            {
                ((IDisposable) webPartManager).Dispose();
            }
        }

        /// <summary>
        /// Parses the text into a business data field on the item, then copies a value into the
        /// field's related field; any failure is only logged.
        /// </summary>
        public void SetBusinessDataValue(object spItem, object spField, string value)
        {
            SPListItem listItem = null;
            try
            {
                SPBusinessDataField businessDataField = spField as SPBusinessDataField;
                listItem = spItem as SPListItem;
                businessDataField.ParseAndSetValue(listItem, value);
                // After the value is parsed, the related field is set to the item's value of the
                // field found by title.
                listItem[businessDataField.RelatedField] = listItem[businessDataField.Title];
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(32363), new object[] { ex });
            }
        }
    }
}
