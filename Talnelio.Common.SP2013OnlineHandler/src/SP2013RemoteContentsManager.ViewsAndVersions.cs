/*
 * Copies list views to SharePoint Online and reads an item's version history through the client
 * object model. AddView skips default 2003/2007 calendar views and titles already present, keeps
 * only view fields the list has, creates the view under a title taken from its URL file name, then
 * restores the original title and applies basic values, query, aggregations and view data before
 * one Update. For 2003 sources, the query and view data have their
 * Last_x0020_Modified/Created_x0020_Date FieldRefs renamed to Modified/Created. GetItemVersions
 * merges per-version metadata with multi-valued managed metadata values, which are matched to
 * versions by position, and builds a history file path for each version. The Item overload wraps
 * the result into an ItemCollection.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.O365.SandboxedContracts;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.SP2013Online.Utils;
using SP = Microsoft.SharePoint.Client;
using SPT = Microsoft.SharePoint.Client.Taxonomy;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager, ISPS2010ContentsManager, ISPS2007ContentsManager, ISPSContentsManager, IDisposable
    {
        /// <summary>
        /// Needs list.Views and list.Fields to be enumerable on the list's context. The view is
        /// sent to the server twice: once to create it and load it back, and once to push the
        /// remaining settings.
        /// </summary>
        private static void AddView(SP.List list, SPHandlerView handlerView)
        {
            var context = list.Context;
            LogWriteLine("Trying to add view '{0}' to list (view has a BaseViewID of {1})", handlerView.Title, handlerView.BaseViewID);
            // Default calendar views from 2003 and 2007 sources are not copied. The two checks
            // differ only in whether RecurrenceRowset must be set.
            if (ViewIsDefault2003CalanderView(handlerView))
            {
                LogWriteLine("Skipping creating new view '{0}' - this is the default 2003 calendar view.", handlerView.Title);
                return;
            }
            if (ViewIsDefault2007CalanderView(handlerView))
            {
                LogWriteLine("Skipping creating new view '{0}' - this is the default 2007 calendar view.", handlerView.Title);
                return;
            }
            var originalTitle = handlerView.Title;
            try
            {
                // The title match ignores case. If the view collection cannot be enumerated, the
                // catch only logs and creation goes ahead, so a duplicate title is then not
                // detected here.
                if (list.Views.Any(view => string.Compare(view.Title, originalTitle, true) == 0))
                {
                    LogWriteLine("Skipping creating new view '{0}' - view with same name already exist.", originalTitle);
                    return;
                }
            }
            catch
            {
                LogWriteLine("Creating new view with the name {0}", originalTitle);
            }
            // Html stays the type when Type is empty or when both parse attempts fail. The first
            // attempt already ignores case, so the second is only a fallback on the lowered text.
            var viewType = SP.ViewType.Html; //default
            if (!string.IsNullOrEmpty(handlerView.Type))
            {
                LogWriteLine("Trying to set view type to {0}", handlerView.Type);
                try
                {
                    viewType = (SP.ViewType)Enum.Parse(typeof(SP.ViewType), handlerView.Type, true);
                }
                catch (Exception ex)
                {
                    LogWriteLine("Failed parsing type {0}", handlerView.Type, ex);
                    try
                    {
                        viewType = (SP.ViewType)Enum.Parse(typeof(SP.ViewType), handlerView.Type.ToLower());
                    }
                    catch (Exception ex1)
                    {
                        LogWriteLine("Failed parsing type {0}, setting to default (HTML)", handlerView.Type.ToLower(), ex1);
                    }
                }
            }
            LogWriteLine("Finding view fields  - looking for {0} fields", handlerView.ViewFields.Count);
            var fields = list.Fields;
            var mapFromToDisplayName = new Dictionary<string, string>();

            if (handlerView.ViewFields.Count != 0)
            {
                // The loop walks backwards so that RemoveAt does not shift entries still to be
                // visited. For example, with [A, B, C], removing B at index 1 leaves A at index 0
                // untouched.
                for (var j = handlerView.ViewFields.Count - 1; j >= 0; j--)
                {
                    var fieldRef = handlerView.ViewFields[j];

                    // The match is an exact, case-sensitive comparison against StaticName. Fields
                    // the target list lacks are dropped from the view instead of failing the
                    // creation.
                    if (!fields.Select(d => d.StaticName).Any(s => s == fieldRef))
                    {
                        handlerView.ViewFields.RemoveAt(j);
                    }
                    else
                    {
                        var displayName = fieldRef;
                        // Only 2003 sources are remapped. Both the spaced and the XML-encoded
                        // spellings are accepted, so "Last_x0020_Modified" becomes "Modified" and
                        // "Created Date" becomes "Created".
                        if (handlerView.Source == SPViewSource.SharePoint2003)
                        {
                            if (fieldRef == "Last Modified" || fieldRef == "Last_x0020_Modified")
                            {
                                displayName = "Modified";
                            }
                            else if (fieldRef == "Created Date" || fieldRef == "Created_x0020_Date")
                            {
                                displayName = "Created";
                            }
                        }

                        try
                        {
                            // A mapping is recorded only when the names differ ignoring case, so
                            // unchanged fields generate no ReplaceField call.
                            if (string.Compare(fieldRef, displayName, true) != 0)
                            {
                                mapFromToDisplayName[fieldRef] = displayName;
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                var encodedViewFieldName = XmlConvert.EncodeName(displayName);
                                if (string.Compare(fieldRef, encodedViewFieldName, true) != 0)
                                {
                                    mapFromToDisplayName[fieldRef] = encodedViewFieldName;
                                }
                            }
                            catch (Exception ex2)
                            {
                                LogWriteLine("Could not find field '{0}' in list, skipping.", fieldRef, ex2);
                                var sbderp = new StringBuilder();
                                foreach (var field in fields)
                                {
                                    sbderp.AppendLine(field.InternalName);
                                }
                                var derp = sbderp.ToString();
                                LogWriteLine("List '{0}' (URL: '{1}') fields : {2}", list.Title, list.RootFolder.ServerRelativeUrl, derp, ex);
                            }
                        }
                    }
                }
            }


            // Replacements run after the scan finishes, so ViewFields is only shortened, never
            // renamed, while it is being indexed.
            foreach (var keyValue in mapFromToDisplayName)
            {
                handlerView.ReplaceField(keyValue.Key, keyValue.Value);
            }


            // Takes the text after the last '/', for example "/Lists/Tasks/AllItems.aspx" gives
            // "AllItems.aspx" and then "AllItems". A Url without '/' is used whole, because
            // LastIndexOf returns -1 and +1 makes it 0. Everything from the first ".aspx" onward
            // is cut off.
            var urlFileName = handlerView.Url.Substring(handlerView.Url.LastIndexOf('/') + 1);
            if (urlFileName.Contains(".aspx"))
            {
                urlFileName = urlFileName.Remove(urlFileName.IndexOf(".aspx"));
            }
            // SharePoint derives the new view's page name from the creation title. Creating under
            // the URL file name keeps the source page name, and the display title is restored
            // afterwards.
            var newTitle = urlFileName;
            var vci = new SP.ViewCreationInformation
            {
                Title = newTitle,
                ViewTypeKind = viewType,
                RowLimit = handlerView.RowLimit,
                Query = handlerView.Query,
                ViewFields = handlerView.ViewFields.ToArray(),
                Paged = handlerView.Paged,
                PersonalView = handlerView.PersonalView,
                SetAsDefaultView = handlerView.DefaultView
            };

            // Add only queues the creation. The lookup below must use the temporary title, because
            // the rename has not happened yet.
            list.Views.Add(vci);
            var newView = list.Views.GetByTitle(newTitle);

            // ViewFields is requested explicitly so the count logged below reflects what the
            // server created.
            context.Load(newView);
            context.Load(newView, v => v.ViewFields);
            context.ExecuteQueryWithIncrementalRetry();

            // The rename is only local until newView.Update() and the second
            // ExecuteQueryWithIncrementalRetry send it together with the other settings.
            newView.Title = originalTitle;

            var sbcapoot = new StringBuilder();
            sbcapoot.AppendFormat("View '{0}' added to list, dumping default values: Title : '{0}', Query : '{1}', RowLimit : '{2}', Paged : '{3}', DefaultView : '{4}', Type : '{5}', PersonalView : '{6}'\n", newView.Title, newView.ViewQuery, newView.RowLimit, newView.Paged, newView.DefaultView, newView.ViewType, newView.PersonalView);

            if (newView.ViewFields != null && newView.ViewFields.Count > 0)
            {
                sbcapoot.AppendFormat("View '{0}' has {1} view fields.\n", newView.Title, newView.ViewFields.Count);
            }

            if (newView.DefaultView)
            {
                sbcapoot.AppendFormat("View '{0}' added to list, and is the default view - checking it in list.\n", newView.Title);
            }

            sbcapoot.AppendFormat("View '{0}' added to list, setting values.", newView.Title);
            LogWriteLine(sbcapoot.ToString());

            // The order of these setters has no server effect of its own, since all of them are
            // batched into the single Update below. A malformed Query or Aggregations XML throws
            // out of AddView before that Update, leaving the view created with its temporary
            // title.
            SetBasicValues(newView, handlerView);
            SetQuery(newView, handlerView);
            SetAggregations(newView, handlerView);
            SetViewData(newView, handlerView);

            LogWriteLine("View '{0}' added to list - DONE.", newView.Title);
            LogWriteLine("View '{0}' - UPDATE.", newView.Title);
            newView.Update();
            context.ExecuteQueryWithIncrementalRetry();
            LogWriteLine("View '{0}' - UPDATE finished.", newView.Title);
        }

        /// <summary>
        /// Returns true only when every condition holds: source 2003, type "HTML" ignoring case,
        /// BaseViewID exactly "2", read-only, RecurrenceRowset set, and a non-empty query
        /// containing "DateRangesOverlap" (case-sensitive).
        /// </summary>
        private static bool ViewIsDefault2003CalanderView(SPHandlerView handlerView)
        {
            if (handlerView.Source != SPViewSource.SharePoint2003 || string.Compare(handlerView.Type, "HTML", true) != 0 || handlerView.BaseViewID != "2" || !handlerView.ReadOnlyView || !handlerView.RecurrenceRowset || string.IsNullOrEmpty(handlerView.Query) || handlerView.Query.IndexOf("DateRangesOverlap") == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same test as the 2003 variant, except that the source must be 2007 and RecurrenceRowset
        /// must be false.
        /// </summary>
        private static bool ViewIsDefault2007CalanderView(SPHandlerView handlerView)
        {
            if (handlerView.Source != SPViewSource.SharePoint2007 || string.Compare(handlerView.Type, "HTML", true) != 0 || handlerView.BaseViewID != "2" || !handlerView.ReadOnlyView || handlerView.RecurrenceRowset || string.IsNullOrEmpty(handlerView.Query) || handlerView.Query.IndexOf("DateRangesOverlap") == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The finally block writes the accumulated log even when a setter throws; the exception
        /// still propagates to AddView.
        /// </summary>
        private static void SetBasicValues(SP.View currentView, SPHandlerView handlerView)
        {
            var sb = new StringBuilder();
            try
            {
                sb.AppendFormat("Setting {0} to value {1}\n", "DefaultViewForContentType", handlerView.DefaultViewForContentType);
                currentView.DefaultViewForContentType = handlerView.DefaultViewForContentType;

                // Mobile settings are copied only for HTML views (case-insensitive).
                // MobileDefaultView is copied only when MobileView ended up true.
                if (string.Compare(handlerView.Type, "HTML", true) == 0)
                {
                    sb.AppendFormat("Setting {0} to value {1}\n", "MobileView", handlerView.MobileView);
                    currentView.MobileView = handlerView.MobileView;
                    if (currentView.MobileView)
                    {
                        sb.AppendFormat("Setting {0} to value {1}\n", "MobileDefaultView", handlerView.MobileDefaultView);
                        currentView.MobileDefaultView = handlerView.MobileDefaultView;
                    }
                }

                sb.AppendFormat("Setting {0} to value {1}\n", "EditorModified", handlerView.EditorModified);
                currentView.EditorModified = handlerView.EditorModified;

                sb.AppendFormat("Setting {0} to value {1}\n", "IncludeRootFolder", handlerView.IncludeRootFolder);
                currentView.IncludeRootFolder = handlerView.IncludeRootFolder;

                sb.AppendFormat("Setting {0} to value {1}\n", "Hidden", handlerView.Hidden);
                currentView.Hidden = handlerView.Hidden;

                sb.AppendFormat("Setting {0} to value {1}\n", "IncludeRootFolder", handlerView.IncludeRootFolder);
                currentView.IncludeRootFolder = handlerView.IncludeRootFolder;

                sb.AppendFormat("Setting {0} to value {1}\n", "Paged", handlerView.Paged);
                currentView.Paged = handlerView.Paged;

                sb.AppendFormat("Setting {0} to value {1}\n", "RowLimitExceeded", handlerView.RowLimitExceeded);
                currentView.RowLimit = handlerView.RowLimit;

                sb.AppendFormat("Setting {0} to value {1}\n", "Formats", handlerView.Formats);
                currentView.Formats = handlerView.Formats;
            }
            finally
            {
                LogWriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// An empty or null query sets ViewQuery to an empty string. Otherwise the stored value is
        /// the root element's InnerXml, so the wrapping element is dropped and only its children
        /// (for example Where and OrderBy) are kept.
        /// </summary>
        private static void SetQuery(SP.View view, SPHandlerView handlerView)
        {
            var query = handlerView.Query;
            query = RemoveUnneededNameSpace(query);
            var result = string.Empty;
            if (!string.IsNullOrEmpty(query))
            {
                var doc = new XmlDocument();
                // LoadXml throws on malformed input, and nothing here catches it.
                doc.LoadXml(query);

                // SP 2003/2007 use Last_x0020_Modified/Created_x0020_Date for last saved date/created date fields. In SP2013 their names changed to Modified/Created respectively. This fixes the problem.
                if (handlerView.Source == SPViewSource.SharePoint2003)
                {
                    // The rename matches attribute values exactly and case-sensitively, so
                    // "Last_x0020_Modified" becomes "Modified", while any other spelling is left
                    // as it is.
                    var nodeFieldReunode = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FieldRef");
                    if (nodeFieldReunode != null && nodeFieldReunode.Count > 0)
                    {
                        foreach (var fieldRefNode in nodeFieldReunode)
                        {
                            if (fieldRefNode.Attributes["Name"].Value == "Last_x0020_Modified")
                            {
                                fieldRefNode.Attributes["Name"].Value = "Modified";
                            }
                            else if (fieldRefNode.Attributes["Name"].Value == "Created_x0020_Date")
                            {
                                fieldRefNode.Attributes["Name"].Value = "Created";
                            }
                        }
                    }
                }

                result = doc.DocumentElement.InnerXml;
            }
            LogWriteLine("Setting query to '{0}'", result);
            view.ViewQuery = result;
            LogWriteLine("Finished setting query, view query is: '{0}'", view.ViewQuery);
        }

        /// <summary>
        /// Aggregations are written only when AggregationsStatus is "On" (ignoring case). In that
        /// case the full namespace-stripped string, root element included, is assigned and the
        /// status is forced to "On"; otherwise the view keeps its own values.
        /// </summary>
        private static void SetAggregations(SP.View currentView, SPHandlerView handlerView)
        {
            LogWriteLine("Setting aggregations");
            if (string.Compare(handlerView.AggregationsStatus, "On", true) == 0)
            {
                var doc = new XmlDocument();
                var newAggregation = RemoveUnneededNameSpace(handlerView.Aggregations);
                doc.LoadXml(newAggregation);
                if (handlerView.Source == SPViewSource.SharePoint2003)
                {
                    var nodeFieldReunode = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FieldRef");
                    if (nodeFieldReunode != null && nodeFieldReunode.Count > 0)
                    {
                        foreach (var fieldRefNode in nodeFieldReunode)
                        {
                            if (fieldRefNode.Attributes["Name"].Value == "Last_x0020_Modified")
                            {
                                fieldRefNode.Attributes["Name"].Value = "Modified";
                            }
                            else if (fieldRefNode.Attributes["Name"].Value == "Created_x0020_Date")
                            {
                                fieldRefNode.Attributes["Name"].Value = "Created";
                            }
                        }
                    }
                }
                LogWriteLine("Setting aggregations to value {0}", newAggregation);
                currentView.Aggregations = newAggregation;
                currentView.AggregationsStatus = "On";

            }
            else
            {
                LogWriteLine("Aggregations is turned off");
                // default value is off
            }

            LogWriteLine("Done setting aggregations");
        }

        /// <summary>
        /// Unlike the query, a failure here (for example malformed XML) is only logged, and
        /// ViewData is then left unassigned. Empty input assigns an empty string.
        /// </summary>
        private static void SetViewData(SP.View currentView, SPHandlerView handlerView)
        {
            var viewData = handlerView.ViewData;

            var result = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(viewData))
                {
                    LogWriteLine("Setting view data to '{0}'", viewData);
                    var doc = new XmlDocument();
                    doc.LoadXml(viewData);
                    if (handlerView.Source == SPViewSource.SharePoint2003)
                    {
                        var nodeFieldReunode = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FieldRef");
                        if (nodeFieldReunode != null && nodeFieldReunode.Count > 0)
                        {
                            foreach (var fieldRefNode in nodeFieldReunode)
                            {
                                if (fieldRefNode.Attributes["Name"].Value == "Last_x0020_Modified")
                                {
                                    fieldRefNode.Attributes["Name"].Value = "Modified";
                                }
                                else if (fieldRefNode.Attributes["Name"].Value == "Created_x0020_Date")
                                {
                                    fieldRefNode.Attributes["Name"].Value = "Created";
                                }
                            }
                        }
                    }
                    // As with the query, only the root element's inner XML is stored.
                    result = doc.DocumentElement.InnerXml;
                }
                currentView.ViewData = result;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed setting view data", ex);
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the result is the root element's
        /// OuterXml, so anything outside the root, such as an XML declaration, is dropped even when
        /// no namespace is present.
        /// </summary>
        private static string RemoveUnneededNameSpace(string strXml)
        {
            LogWriteLine("Removing unneeded namespace, before : '{0}'", strXml);
            if (!string.IsNullOrEmpty(strXml))
            {
                var viewXml = new XmlDocument();
                viewXml.LoadXml(strXml);
                var node = viewXml.DocumentElement;
                if (node != null && !string.IsNullOrEmpty(node.NamespaceURI))
                {
                    LogWriteLine("Removing unneeded namespace, found name space : '{0}'", node.NamespaceURI);
                    // Only the root's xmlns attribute is removed here.
                    viewXml.DocumentElement.RemoveAttribute("xmlns");
                }
                if (viewXml.DocumentElement != null) strXml = viewXml.DocumentElement.OuterXml;
                // The textual replace removes every occurrence of the SOAP namespace declaration,
                // including ones carried by child elements.
                if (strXml.IndexOf("xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"") != -1)
                {
                    strXml = strXml.Replace("xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"", string.Empty);
                }
            }
            LogWriteLine("Removing unneeded namespace, after : '{0}'", strXml);
            return strXml;
        }

        /// <summary>
        /// Every failure, including the argument checks, reaches the caller. Metadata comes from
        /// O365WebUtils.GetItemVersions, which also yields historyHandlerUrl. That URL is used both
        /// for the Lists web service and as the base of the history paths.
        /// </summary>
        private ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            try
            {
                var webUrl = itemRequest.WebUrl;
                var listId = itemRequest.ListId;
                var itemId = itemRequest.ItemId;

                var apiHandler = this.SharePointApiHandler;
                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentException("Invalid webUrl");
                }
                if (listId.Equals(Guid.Empty))
                {
                    throw new ArgumentException("Invalid List ID");
                }
                if (itemId <= 0)
                {
                    throw new ArgumentException("Invalid List Item ID");
                }

                Log.WriteLine("SPRemoteHandler", "Getting versions for item id: {0} in list with id: {1} from site: {2}", itemId, listId, webUrl);

                // The list is read for its Url and Title, which form the history path, and for its
                // Properties, which select the managed metadata fields.
                var targetList = apiHandler.ReadList(webUrl, listId.ToString());
                var targetListUrl = targetList.Url;

                string historyHandlerUrl;

                var response = O365WebUtils.GetItemVersions(itemRequest.WebUrl, itemRequest.ListId, itemRequest.ItemId, this._isNtmlAuth, out historyHandlerUrl);

                var itemVersions = response.ItemVersionsMetadata;

                var itemVersionsResponse = new ItemVersionsResponse{
                    ItemVersionsMetadata = new List<ItemMetadata>(itemVersions.Count)
                };

                var propertiesLookup = new Dictionary<string, string[]>();
                // FindAll materialises the matching properties, and the Select is enumerated once,
                // by the loop below.
                var multipleValueFields = targetList.Properties
                    .FindAll(property => property.IsManagedMetadata)
                    .Select(property => property.OrigName);

                // response doesn't have all of the needed version properties for all versions, so even if we fix the
                // single value managed properties we will still miss the multi valued ones. Sadly, we need to query
                // each version to get back all the data.
                //[version index] -> [server property name] -> [value in that version]
                var table = new Dictionary<int, Dictionary<string, string>>(0);
                // The Lists web service is called once per managed metadata field.
                var versions2007 = new Talnelio.Common.SPWebServicesHelper.SPS2007ListsWs.Lists(historyHandlerUrl, true);
                foreach (var property in multipleValueFields)
                {
                    // Each returned element is read as one version's value; First() throws if a
                    // descendant lacks the attribute. The position of a value becomes its version
                    // index. For example, two versions of "Tags" give table[0]["Tags"] and
                    // table[1]["Tags"], which are later matched to itemVersions by the same
                    // position.
                    var versionsResponse = versions2007.GetVersionCollection(listId.ToString(), itemId.ToString(), property);
                    var xDoc = System.Xml.Linq.XElement.Parse(versionsResponse.OuterXml);
                    var values = xDoc.Descendants()
                        .Select(v => { return v.Attributes(property).First().Value; });

                    var versionIndex = 0;
                    foreach (var value in values)
                    {
                        Dictionary<string, string> propertyValues;
                        if (table.TryGetValue(versionIndex, out propertyValues))
                        {
                            propertyValues[property] = value;
                        }
                        else
                        {
                            propertyValues = new Dictionary<string, string>();
                            table[versionIndex] = propertyValues;
                            propertyValues[property] = value;
                        }
                        versionIndex++;
                    }
                }
                var i = 0;
                // i is advanced once per version, so the nth metadata entry picks up table[n].
                foreach (var version in itemVersions)
                {
                    // The lookup is reused across versions and must be cleared so values from one
                    // version do not leak into the next.
                    propertiesLookup.Clear();

                    var versionProperties = version.Properties;
                    // since arraylist int, string and other type can't be serialized via our serialization mechansim (known type and java) we need to read out theat lists
                    // into string[] and replace the value in the dictionary
                    foreach (var kvp in versionProperties)
                    {
                        // Each ArrayList element becomes its ToString() text, and null elements
                        // stay null in the array.
                        if (kvp.Value is ArrayList)
                        {
                            var stringValues = (kvp.Value as ArrayList).Cast<object>().Select(o => o == null ? null : o.ToString()).ToArray();
                            propertiesLookup.Add(kvp.Key, stringValues);
                        }
                    }

                    object dictObject;
                    var isCurrent = false;
                    if (versionProperties.TryGetValue("_IsCurrentVersion",
                        out dictObject) && (dictObject != null))
                    {
                        // A value that does not parse as a bool leaves isCurrent false, so the
                        // version is treated as historical.
                        bool.TryParse(dictObject.ToString(), out isCurrent);
                    }

                    object verNumberObj;
                    var history_handler_version_str = string.Empty;
                    // _UIVersion is preferred. Without it, the "Version" entry is required and the
                    // indexer throws if it is missing.
                    if (versionProperties.TryGetValue("_UIVersion", out verNumberObj)
                        && verNumberObj != null)
                    {
                        history_handler_version_str = verNumberObj.ToString();
                    }
                    else
                    {
                        history_handler_version_str = versionProperties["Version"].ToString();
                    }

                    object nameObj;
                    var name = string.Empty;
                    if (versionProperties.TryGetValue("FileLeafRef", out nameObj)
                        && null != nameObj)
                    {
                        name = nameObj.ToString();
                    }

                    var uri = new Uri(historyHandlerUrl);

                    // The current version uses the server host plus its FileRef. An older version
                    // uses the web URL, then "/_vti_history/", the version id, the list path
                    // relative to the web (or the list title when the list URL does not contain
                    // the web URL) and the file name. For example, web W with list W/Docs, version
                    // 512 and file x.docx give W/_vti_history/512/Docs/x.docx.
                    var history_handler_file_path = isCurrent
                        ? uri.GetLeftPart(UriPartial.Authority) + versionProperties["FileRef"]
                        : $"{uri.AbsoluteUri}/_vti_history/{history_handler_version_str}/{(targetListUrl.Contains(uri.AbsoluteUri) ? targetListUrl.Replace(uri.AbsoluteUri, "").Trim(StringSplits.Slash) : targetList.Title)}/{name}";
                    // The label is the version as it is shown ("2.0"); the history path takes its id (_UIVersion, 1024).
                    var history_handler_version_label_str = versionProperties.TryGetValue("_UIVersionString", out object labelObj) && labelObj != null
                        ? labelObj.ToString() : history_handler_version_str;
                    // Enum.Parse is case-sensitive and throws on an unknown name. A missing or
                    // non-string value leaves the type Invalid, which later skips size and
                    // check-in comment.
                    TSPFileSystemObjectType fsObjectType = TSPFileSystemObjectType.Invalid;
                    object fileSystemObjectTypeRaw;
                    if (versionProperties.TryGetValue(SP2013Constants.FSObjTypePropName, out fileSystemObjectTypeRaw))
                    {
                        var typestr = fileSystemObjectTypeRaw as string;
                        if (!string.IsNullOrEmpty(typestr))
                        {
                            fsObjectType = (TSPFileSystemObjectType)Enum.Parse(typeof(TSPFileSystemObjectType), typestr);
                        }
                    }

                    // Size stays 0 for non-files and when the value is not a string that parses as
                    // a long.
                    long fileSize = 0;
                    if (TSPFileSystemObjectType.File == fsObjectType)
                    {
                        object fileSizeObject;
                        if (versionProperties.TryGetValue(SP2013Constants.FileSizePropName, out fileSizeObject))
                        {
                            long.TryParse((fileSizeObject as string), out fileSize);
                        }
                    }

					var md = new ItemMetadata(itemRequest.ItemId, history_handler_file_path, history_handler_version_label_str, fileSize);

                    object moderationStatusObj;
                    if (versionProperties.TryGetValue("_ModerationStatus", out moderationStatusObj)
                        && moderationStatusObj != null)
                    {
                        // The status is taken only when the split yields exactly two non-empty
                        // parts. The second part is parsed, and a name that does not parse leaves
                        // ModerationStatus unset.
                        var statusParts = moderationStatusObj.ToString()
                            .Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                        if (statusParts.Length == 2)
                        {
                            var statusStr = statusParts[1];
                            var modStatus = TSPModerationStatusType.Unknown;
                            if (Utils.EnumTryParse(statusStr, ref modStatus))
                            {
                                md.ModerationStatus = modStatus;
                            }
                        }
                    }

                    if (TSPFileSystemObjectType.File == fsObjectType)
                    {
                        object checkInComment;
                        if (versionProperties.TryGetValue("_CheckinComment", out checkInComment))
                        {
                            md.CheckInComment = checkInComment as string;
                        }
                    }

                    // The version's values as the item's are read (a user by its login name).
                    md.Properties = DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(Admin.GetAuthenticatedClientContext(webUrl), version.Properties);
                    // copy the good stuff
                    foreach (var goodStuff in propertiesLookup)
                    {
                        md.Properties[goodStuff.Key] = goodStuff.Value;
                    }

                    Dictionary<string, string> missingValues;
                    // Values from the web service replace earlier ones for the same key. A value
                    // containing ';' is stored split into an array, and other values are stored as
                    // a single string.
                    if (table.TryGetValue(i++, out missingValues) && missingValues != null)
                    {
                        foreach (var kvp in missingValues)
                        {
                            if (kvp.Value.Contains(";"))
                            {
                                var values = kvp.Value.Split(StringSplits.SemiColon);
                                md.Properties[kvp.Key] = values;
                            }
                            else
                            {
                                md.Properties[kvp.Key] = kvp.Value;
                            }

                        }
                    }

                    itemVersionsResponse.ItemVersionsMetadata.Add(md);
                }

                // The table is local, so clearing it only releases its contents before returning.
                table.Clear();

                return itemVersionsResponse;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// All versions are still fetched. When readAllVersions is false, only the first entry in
        /// the order returned is turned into an Item.
        /// </summary>
        private ItemCollection GetItemVersions(Item listItem, bool readAllVersions)
        {
            try
            {
                var itemRequest = new ListItemRequest
                {
                    WebUrl = listItem.List.ParentSite.Url,
                    ListId = listItem.List.Guid,
                    ItemId = listItem.IdAsInt
                };

                var itemVersionsResponse = GetItemVersions(itemRequest);
                var coll = new ItemCollection(itemVersionsResponse.ItemVersionsMetadata.Count);

                foreach (var version in itemVersionsResponse.ItemVersionsMetadata)
                {
                    var item = CreateItemFromVersionData(listItem, version);
                    // Every version item takes the list item's own name, whatever
                    // CreateItemFromVersionData set.
                    item.Name = listItem.Name;

                    coll.Add(item);

                    if (false == readAllVersions)
                    {
                        break;
                    }
                }

                return coll;
            }
            catch (Exception e)
            {
                // The failure is logged with the item URL and then rethrown unchanged.
                Log.WriteLine(LogLevel.Error, "SPRemoteHandler", "Failed to get versions of list item '{0}'", listItem.Url, e);
                throw;
            }
        }
    }
}
