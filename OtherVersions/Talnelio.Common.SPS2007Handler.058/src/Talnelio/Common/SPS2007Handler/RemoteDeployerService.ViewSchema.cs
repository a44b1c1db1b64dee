/*
 * Turns a handler-side view description (SPHandlerView) into SharePoint view XML and copies its
 * settings onto an existing SPView. BuildViewSchema makes a standalone View document with link,
 * display name, type, scope, optional calendar parameters and a ViewFields list built by
 * BuildFieldsNode. The Apply and Rewrite helpers each move one part onto the target SPView: view
 * data, aggregations, query, plain properties and view style. For foundation-source views, the
 * view data, aggregation and query helpers first change FieldRef Sortable values of false or the
 * null marker to true. Some helpers log and swallow exceptions, while others let them reach the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.MigrationService;
using Talnelio.Common.OMDirect;
using Talnelio.Common.SDC;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Constants = Talnelio.Common.SPS2003Handler.Constants;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Builds a ViewFields element owned by doc, with one FieldRef per distinct name in
        /// view.ViewFields, in first-seen order. On any exception it logs and returns null instead
        /// of throwing, so a caller may get no node back.
        /// </summary>
        private static XmlNode BuildFieldsNode(XmlDocument doc, SPHandlerView view)
        {
            XmlElement collFields = doc.CreateElement("ViewFields");
            try
            {
                LogHelper.LogInfo("Creating ViewFields for view {0}", view.Title);
                // Tracks names already emitted so duplicates are skipped, e.g. ViewFields
                // ["Title", "Author", "Title"] yields two FieldRef elements, Title then Author.
                Hashtable fieldAlready = new Hashtable();
                
                foreach (string item in view.ViewFields)
                {
                    if (!fieldAlready.ContainsKey(item))
                    {
                        XmlNode itemFieldRef = doc.CreateElement("FieldRef");
                        XmlAttribute xAttr = doc.CreateAttribute("Name");
                        xAttr.Value = item;
                        itemFieldRef.Attributes.Append(xAttr);
                        List<XmlAttribute> extraAttributes = view.GetExtraAttributesOfField(item);

                        // Append any extra attributes for view fields (for lookup only for beginning)
                        if (extraAttributes.Count > 0)
                        {
                            foreach (XmlAttribute extraAttribute in extraAttributes)
                            {
                                // Each extra attribute is recreated through doc because
                                // XmlAttributeCollection.Append rejects an attribute created by a
                                // different XmlDocument.
                                var extraAttr = doc.CreateAttribute(extraAttribute.Name);
                                extraAttr.Value = extraAttribute.Value;
                                itemFieldRef.Attributes.Append(extraAttr);
                            }
                        }
                        // Add fiels to doc;
                        collFields.AppendChild(itemFieldRef);
                        fieldAlready[item] = true;
                    }
                }
                return collFields;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("SPHandler - DefaultQueryStringToViewFieldsOnViewCreation - failed for view - {0} . Error:{1}", view.Title, ex);
            }
            return null;
        }

        /// <summary>
        /// Produces a new XmlDocument whose root is a View element describing the view for the
        /// given list, with the attributes Link, DisplayName, Type and Scope, then calendar
        /// Parameters when needed, then ViewFields.
        /// </summary>
        private static XmlDocument BuildViewSchema(SPList list, SPHandlerView view)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode viewNode = doc.CreateElement("View");
            string parentLink = GetFullUrl(list.ParentWeb, list.RootFolder.Url);

            // Append Link Attribute
            XmlAttribute linkXmlAttribute = doc.CreateAttribute("Link");
            // The Link keeps only the last segment of view.Url and puts it after the list root
            // folder's full URL, e.g. root "/sites/a/Lists/Tasks" and Url
            // "Lists/Tasks/AllItems.aspx" give "/sites/a/Lists/Tasks/AllItems.aspx".
            int lastSlashIndex = view.Url.LastIndexOf('/');
            if (lastSlashIndex > -1)
            {
                linkXmlAttribute.Value = parentLink + view.Url.Substring(lastSlashIndex);
            }
            else
            {
                // With no slash in view.Url, a separator is added, so "AllItems.aspx" also becomes
                // ".../Lists/Tasks/AllItems.aspx".
                linkXmlAttribute.Value = parentLink + "/" + view.Url;
            }

            viewNode.Attributes.Append(linkXmlAttribute);

            // Append Title Attribute
            XmlAttribute titleXmlAttribute = doc.CreateAttribute("DisplayName");
            titleXmlAttribute.Value = view.Title;
            viewNode.Attributes.Append(titleXmlAttribute);

            // Append Type Attribute
            XmlAttribute typeXmlAttribute = doc.CreateAttribute("Type");
            // Html is the fallback when view.Type is empty or neither parse below succeeds.
            SPViewCollection.SPViewType viewType = SPViewCollection.SPViewType.Html;

            if (!string.IsNullOrEmpty(view.Type))
            {
                LogHelper.LogInfo("Parsing view type {0}", view.Type);
                try
                {
                    // Enum.Parse with ignoreCase true accepts any casing of a member name. An
                    // unknown name throws and moves on to the second attempt.
                    viewType = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type, true);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Failed to parse view type {0}. Error:{1}", view.Type, ex);
                    try
                    {
                        // This second, case-sensitive parse of the lowercased name runs only after
                        // the first one failed. If it also throws, the error is logged and
                        // viewType stays Html.
                        viewType = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type.ToLower());
                    }
                    catch (Exception innerEx)
                    {
                        LogHelper.LogInfo("Failed to parse lower case view type {0}. Error:{1}", view.Type, innerEx);
                    }
                }
            }

            // The Type attribute comes from the parsed enum value, not from the raw view.Type
            // string.
            typeXmlAttribute.Value = SPViewCollection.SPViewTypeToString(viewType);
            viewNode.Attributes.Append(typeXmlAttribute);

            // Recurrence rowset views from foundation are created as recurrence views
            if (view.RecurrenceRowset)
            {
                // Only the attribute text is overridden here. The viewType variable keeps its
                // parsed value, so the calendar check below still sees the original type.
                if (view.Source == SPViewSource.Foundation)
                {
                    typeXmlAttribute.Value = SPViewCollection.SPViewTypeToString(SPViewCollection.SPViewType.Recurrence);
                }
            }

            // Append Scope Attribute
            XmlAttribute scopeAttribute = doc.CreateAttribute("Scope");
            // Scope is written as the enum member name from ToString.
            scopeAttribute.Value = view.Scope.ToString();
            viewNode.Attributes.Append(scopeAttribute);

            // Only calendar views get a Parameters child. Its position, after the attributes and
            // before ViewFields, follows from the append order.
            if (viewType == SPViewCollection.SPViewType.Calendar)
            {
                string dayXml = "";
                string weekXml = "";
                string monthXml = "";

                // Exactly one of the three slots gets the DayAgenda='TRUE' attribute and the other
                // two stay empty. A Week scope marks the second ViewStyle, and any scope other than
                // Day or Week marks the third (month) one.
                if (view.CalanderViewScope == SPCalanderViewScope.Day)
                    dayXml = "DayAgenda='TRUE'";
                else if (view.CalanderViewScope == SPCalanderViewScope.Week)
                    weekXml = "DayAgenda='TRUE'";
                else
                    monthXml = "DayAgenda='TRUE'";

                string calanderViewXml = string.Format(@"<CalendarViewStyles>
                                        <ViewStyle {0} MoveUpThreshold='3' MoveDownThreshold='1'/>
                                        <ViewStyle {1} MoveUpThreshold='3' MoveDownThreshold='1'/>
                                        <ViewStyle {2} MoveUpThreshold='3' MoveDownThreshold='1'/>
                                     </CalendarViewStyles>",
                                                  dayXml, weekXml, monthXml);

                // Setting InnerXml parses the formatted string into child nodes, so the three
                // ViewStyle elements become real children of Parameters. An empty slot leaves only
                // the threshold attributes on that ViewStyle.
                XmlNode calanderViewNode = doc.CreateElement("Parameters");
                calanderViewNode.InnerXml = calanderViewXml;
                viewNode.AppendChild(calanderViewNode);
            }

            // Append view fields
            XmlNode viewDataNode = BuildFieldsNode(doc, view);
            viewNode.AppendChild(viewDataNode);

            // viewNode was created by doc but never attached to it, so the document is reloaded
            // from its markup to make View the document element of the returned document.
            doc.LoadXml(viewNode.OuterXml);
            return doc;
        }

        /// <summary>
        /// Copies cpView.ViewData onto spView.ViewData, keeping only the children of the stored
        /// XML's root element. Empty or null ViewData sets spView.ViewData to an empty string. Any
        /// exception is logged and swallowed, and in that case spView.ViewData is not assigned.
        /// </summary>
        private static void RewriteViewData(SPView spView, SPHandlerView cpView)
        {
            XmlDocument retDoc = null;
            string viewData = cpView.ViewData;
            string updatedViewData = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(viewData))
                {
                    LogHelper.LogInfo("Add ViewData before pre addition override.ViewData:{0}", viewData);

                    retDoc = new XmlDocument();
                    retDoc.LoadXml(viewData);

                    // If source is foundation enable sort for all the fields.
                    if (cpView.Source == SPViewSource.Foundation)
                    {
                        List<XmlNode> allViewFieldElements = XmlUtils.GetAllNodesByName(retDoc.DocumentElement, "FieldRef");
                        if (allViewFieldElements != null && allViewFieldElements.Count > 0)
                        {
                            foreach (var xmlNode in allViewFieldElements)
                            {
                                // Here every FieldRef is expected to carry a Sortable attribute.
                                // If one lacks it, the resulting exception goes to the catch below
                                // and spView.ViewData is left unassigned.
                                if (xmlNode.Attributes["Sortable"].Value == Constants.StringFalse)
                                {
                                    xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                                }
                                else if (xmlNode.Attributes["Sortable"].Value == Constants.StringNull)
                                {
                                    xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                                }
                            }
                        }
                    }
                    // InnerXml drops the wrapper element, e.g. "<ViewFields><FieldRef
                    // Name='Title'/></ViewFields>" is stored as "<FieldRef Name='Title'/>". For
                    // this reason the source value must have a single root element for LoadXml to
                    // accept it.
                    updatedViewData = retDoc.DocumentElement.InnerXml;
                }

                spView.ViewData = updatedViewData;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("SPHandler Preview - PreAddition.ex:{0}", ex);
            }
        }

        /// <summary>
        /// Sets aggregations only when AggregationsStatus matches the pre-value constant, ignoring
        /// case. There is no try/catch, so malformed aggregation XML from LoadXml propagates to the
        /// caller.
        /// </summary>
        private static void ApplyAggregations(SPView spView, SPHandlerView cpView)
        {
            LogHelper.LogInfo("Debug: pre addition starting");

            if (string.Compare(cpView.AggregationsStatus, Constants.StringPreValue, true) == 0)
            {
                XmlDocument doc = new XmlDocument();
                string orgAggregation = NormalizeXml(cpView.Aggregations);
                doc.LoadXml(orgAggregation);

                // If source is foundation enable sort for all the fields.
                if (cpView.Source == SPViewSource.Foundation)
                {
                    // Unlike RewriteViewData, this loop skips FieldRef elements without a Sortable
                    // attribute instead of failing on them.
                    List<XmlNode> allAggViewFieldElements = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FieldRef");
                    if (allAggViewFieldElements != null && allAggViewFieldElements.Count > 0)
                    {
                        foreach (var xmlNode in allAggViewFieldElements)
                        {
                            if (xmlNode.Attributes["Sortable"] == null)
                            {
                                continue;
                            }
                            if (xmlNode.Attributes["Sortable"].Value == Constants.StringFalse)
                            {
                                xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                            }
                            else if (xmlNode.Attributes["Sortable"].Value == Constants.StringNull)
                            {
                                xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                            }
                        }
                    }
                }

                LogHelper.LogInfo("**ProcessViewResult** Aggregations:{0}", orgAggregation);
                // As with view data, only the children of the root element are stored on the
                // SPView.
                spView.Aggregations = doc.DocumentElement.InnerXml;
                // The status is written back as the exact constant, so a stored value that differs
                // only in case is normalized.
                spView.AggregationsStatus = Constants.StringPreValue;
            }
            else
            {
                LogHelper.LogInfo("Debug: aggregations are not pre valued, skipping");
            }

            LogHelper.LogInfo("Debug: pre addition done");
        }

        /// <summary>
        /// Copies the simple view flags from cpView onto spView and records each name/value pair in
        /// one log line. The finally block writes that log even if a setter throws, so the log
        /// shows the properties applied up to the failing one.
        /// </summary>
        private static void ApplyViewProperties(SPView spView, SPHandlerView cpView)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendFormat(" #Edited*{0}*{1}# ", " DefaultViewForContentType ", cpView.DefaultViewForContentType);
                spView.DefaultViewForContentType = cpView.DefaultViewForContentType;

                // Mobile settings are copied only for the grid view type, compared without regard
                // to case.
                if (string.Compare(cpView.Type, Constants.StringGridViewType, true) == 0)
                {
                    sb.AppendFormat(" #Edited*{0}*{1}# ", " MobileView ", cpView.MobileView);
                    spView.MobileView = cpView.MobileView;
                    // MobileDefaultView is set only when the value just assigned to
                    // spView.MobileView is true.
                    if (spView.MobileView)
                    {
                        sb.AppendFormat(" #Edited*{0}*{1}# ", " MobileDefaultView ", cpView.MobileDefaultView);
                        spView.MobileDefaultView = cpView.MobileDefaultView;
                    }
                }

                sb.AppendFormat(" #Edited*{0}*{1}# ", " EditorModified ", cpView.EditorModified);
                spView.EditorModified = cpView.EditorModified;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " IncludeRootFolder ", cpView.IncludeRootFolder);
                spView.IncludeRootFolder = cpView.IncludeRootFolder;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " Hidden ", cpView.Hidden);
                spView.Hidden = cpView.Hidden;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " IncludeRootFolder ", cpView.IncludeRootFolder);
                spView.IncludeRootFolder = cpView.IncludeRootFolder;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " Paged ", cpView.Paged);
                spView.Paged = cpView.Paged;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " RowLimitExceeded ", cpView.RowLimitExceeded);
                spView.RowLimitExceeded = cpView.RowLimitExceeded;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " Formats ", cpView.Formats);
                spView.Formats = cpView.Formats;

                sb.AppendFormat(" #Edited*{0}*{1}# ", " OpenApplicationExtension ", cpView.OpenApplicationExtension);
                spView.OpenApplicationExtension = cpView.OpenApplicationExtension;
            }
            finally
            {
                LogHelper.LogInfo(sb.ToString());
            }
        }

        /// <summary>
        /// Replaces spView.Query with the children of the normalized query's root element. An empty
        /// normalized query clears the query to an empty string rather than leaving the old one.
        /// </summary>
        private static void ApplyQuery(SPView spView, SPHandlerView cpView)
        {
            string query = NormalizeXml(cpView.Query);
            string orgProjectedFields = string.Empty;

            if (!string.IsNullOrEmpty(query))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(query);

                // If source is foundation enable sort for all the fields.
                if (cpView.Source == SPViewSource.Foundation)
                {
                    List<XmlNode> allAggViewFieldElements = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FieldRef");
                    if (allAggViewFieldElements != null && allAggViewFieldElements.Count > 0)
                    {
                        foreach (var xmlNode in allAggViewFieldElements)
                        {
                            // FieldRef elements without a Sortable attribute are left untouched.
                            if (xmlNode.Attributes["Sortable"] == null)
                            {
                                continue;
                            }
                            if (xmlNode.Attributes["Sortable"].Value == Constants.StringFalse)
                            {
                                xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                            }
                            else if (xmlNode.Attributes["Sortable"].Value == Constants.StringNull)
                            {
                                xmlNode.Attributes["Sortable"].Value = Constants.StringTrue;
                            }
                        }
                    }
                }

                // Only the inner content is kept, e.g. "<Query><OrderBy>...</OrderBy></Query>"
                // becomes "<OrderBy>...</OrderBy>".
                orgProjectedFields = doc.DocumentElement.InnerXml;
            }
            LogHelper.LogInfo("Black Forrest - {0}", orgProjectedFields);
            spView.Query = orgProjectedFields;
            LogHelper.LogInfo("Query after assignment - {0}", spView.Query);
        }

        /// <summary>
        /// Applies a site view style to the view, but only for redirector-source views that have a
        /// StyleId. Each style in web.ViewStyles whose ID matches is applied. When none matches, or
        /// web or its style collection is null, a message is logged and the view is left as it is.
        /// </summary>
        private static void ApplyViewStyle(SPWeb web, SPView redirectorSPView, SPHandlerView faCPView)
        {
            if (!faCPView.Source.Equals(SPViewSource.Redirector))
                return;
            var styleId = faCPView.StyleId;

            if (styleId == null)
                return;

            LogHelper.LogInfo("UpdateAppliedStyle.styleid:{0} viewtitle:{1}", faCPView.StyleId, faCPView.Title);

            string tampstyleid = faCPView.StyleId.ToLower();

            bool isStyleApplied = false;

            if (web != null)
                if (web.ViewStyles != null)
                {
                    foreach (SPViewStyle viewstyle in web.ViewStyles)
                    {
                        var l = viewstyle.ID;
                        // SPViewStyle.ID is numeric and compared through its string form, so
                        // StyleId must be written the same way, e.g. "17" matches ID 17 and "017"
                        // does not.
                        if (
                            (string.Compare(l.ToString(), tampstyleid, StringComparison.InvariantCultureIgnoreCase) ==
                             0))
                        {
                            isStyleApplied = true;
                            // The loop does not stop at the first hit, so every matching style is
                            // applied in collection order.
                            redirectorSPView.ApplyStyle(viewstyle);
                        }
                    }
                }

            if (!isStyleApplied)
            {
                LogHelper.LogInfo(
                    "View style info is not available on source Sharepoint for this view. Please modify Sharepoint view {0} under list {1} to apply style",
                    faCPView.StyleId, faCPView.Title);
            }
        }
    }
}
