/*
 * Turns a source view description into SharePoint view settings: it builds the VIEW XML used to
 * create a view, then copies view data, aggregations, query, plain properties and a table style
 * onto an existing SPView. BuildViewXml calls BuildFieldsElement to add the VIEWFIELDS child. The
 * other methods each take the target view and the source view and set one group of target
 * properties. TransformViewData, ApplyAggregations and ApplyQuery load the source XML and, when
 * the source is InfoPath forms, rename FIELDREF names EndDate and Recurrence to DateTime before
 * writing the root element's inner XML to the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint;
using SPSView = Microsoft.SharePoint.SPView;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns a VIEWFIELDS element with one FIELDREF per distinct field name, in the order of
        /// view.ViewFields, or null if any step throws; the error is logged, not rethrown.
        /// </summary>
        static XmlNode BuildFieldsElement(XmlDocument doc, SPHandlerView view)
        {
            XmlNode viewRefsNode = doc.CreateElement("VIEWFIELDS");

            XmlAttribute id;
            List<XmlAttribute> attrs;
            XmlAttribute statAttr;

            try
            {
                LogHelper.LogInfo("Creating view fields for view named [{0}].", view.Title);

                // Used only as a set of field names already emitted, so a repeated name keeps its
                // first FIELDREF and later copies are skipped; for the list A, B, A only two
                // FIELDREF nodes are produced.
                Hashtable seenFields = new Hashtable();

                foreach (string viewField in view.ViewFields)
                {
                    if (!seenFields.ContainsKey(viewField))
                    {
                        XmlNode fieldRef = doc.CreateElement("FIELDREF");

                        id = doc.CreateAttribute("Name");
                        id.Value = viewField;

                        fieldRef.Attributes.Append(id);

                        // Extra attributes may belong to another XmlDocument, so each one is
                        // recreated in doc with the same name and value rather than appended
                        // directly, which XmlDocument would reject.
                        attrs = view.GetExtraAttributesOfField(viewField);

                        if (attrs.Count > 0)
                        {
                            foreach (XmlAttribute attr in attrs)
                            {
                                statAttr = doc.CreateAttribute(attr.Name);
                                statAttr.Value = attr.Value;
                                fieldRef.Attributes.Append(statAttr);
                            }
                        }

                        viewRefsNode.AppendChild(fieldRef);

                        seenFields[viewField] = true;  // no values needed, just the key are of interest
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error building viewfield {0} nodes due to {1}.", view.Title, e);
                viewRefsNode = null;
            }

            return viewRefsNode;
        }

        /// <summary>
        /// Builds a standalone document whose root is VIEW, carrying url, DisplayName, Type and
        /// Scope attributes, an optional RecurrenceViewWhere child, and the VIEWFIELDS child.
        /// </summary>
        static XmlDocument BuildViewXml(SPList scope, SPHandlerView view)
        {
            XmlAttribute id, type;
            // Stays Html when view.Type is empty or neither parse attempt succeeds.
            SPViewCollection.SPViewType spViewType = SPViewCollection.SPViewType.Html;

            XmlDocument doc = new XmlDocument();

            XmlElement viewNode = doc.CreateElement("VIEW");

            // <VIEW> attributes for SPView that should be maintained:
            //url
            //Type
            //DisplayName
            string listVDir = BuildFileUrl(scope.ParentWeb, scope.RootFolder.Url);

            XmlAttribute urlAttr = doc.CreateAttribute("url");
            // Keeps only the last path segment of the view URL and puts it under the list's folder
            // URL; for a view Url of Lists/Tasks/AllItems.aspx the value is listVDir plus
            // /AllItems.aspx, and for AllItems.aspx with no slash a slash is added first.
            int start = view.Url.LastIndexOf('/');
            if (start > -1)
                urlAttr.Value = listVDir + view.Url.Substring(start);
            else
                urlAttr.Value = listVDir + "/" + view.Url;
            viewNode.Attributes.Append(urlAttr);

            id = doc.CreateAttribute("DisplayName");
            id.Value = view.Title;
            viewNode.Attributes.Append(id);

            // the type must be something that we can parse to an SPViewType
            if (!String.IsNullOrEmpty(view.Type))
            {
                LogHelper.LogInfo("Trying to parse view type '{0}'", view.Type);
                try
                {
                    // First attempt parses ignoring case; the second only runs if that throws, and
                    // parses the lowercased text case-sensitively. Both failures are logged and
                    // swallowed.
                    spViewType = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type, true);
                }
                catch (Exception e1)
                {
                    LogHelper.LogInfo("Error parsing view type '{0}' (with capitalization) due to {1}", view.Type, e1);
                    try
                    {
                        spViewType = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type.ToLower());
                    }
                    catch (Exception e2)
                    {
                        LogHelper.LogInfo("Error parsing view type '{0}' (lowercase) due to {1}", view.Type, e2);
                    }
                }
            }
            type = doc.CreateAttribute("Type");
            type.Value = SPViewCollection.SPViewTypeToString(spViewType);
            viewNode.Attributes.Append(type);

            // If this is an InfoPath Form based view with recurring rows, make a Recurrence View out of it.
            if (view.RecurrenceRowset && view.Source == SPViewSource.InfopathForms)
            {
                // Only the emitted Type text is overridden here; spViewType keeps the parsed
                // value, so the check below still tests the parsed type.
                type.Value = SPViewCollection.SPViewTypeToString(SPViewCollection.SPViewType.Recurrence);
            }

            XmlAttribute scopeAttr = doc.CreateAttribute("Scope");
            scopeAttr.Value = view.Scope.ToString();
            viewNode.Attributes.Append(scopeAttr);

            XmlNode xmlQueryNode;

            // The RecurrenceViewWhere child is added only when the parsed type's numeric value is
            // exactly 524288.
            if ((int)spViewType == 524288)
            {
                // Exactly one of the three placeholders becomes MonthFrom, chosen by the calendar
                // scope: v1 for FirstDayOfMonth, v2 for FirstDayOfWeek, v3 for every other scope;
                // the rest stay DayFrom.
                string v1 = "DayFrom", v2 = "DayFrom", v3 = "DayFrom";

                switch (view.CalanderViewScope)
                {
                    case SPCalanderViewScope.FirstDayOfMonth:
                        v1 = "MonthFrom";
                        break;
                    case SPCalanderViewScope.FirstDayOfWeek:
                        v2 = "MonthFrom";
                        break;
                    default:
                        v3 = "MonthFrom";
                        break;
                }

                // The recurringXML template is filled positionally with v1, v2 and v3 and set as
                // inner XML, so the template must be well-formed once filled.
                string xministrrr = String.Format(recurringXML, v1, v2, v3);

                xmlQueryNode = doc.CreateElement("RecurrenceViewWhere");
                xmlQueryNode.InnerXml = xministrrr;

                viewNode.AppendChild(xmlQueryNode);
            }

            // <We need also to append here the ViewFields>
            XmlNode viewRefsNode = BuildFieldsElement(doc, view);
            // BuildFieldsElement returns null when it fails, and that value is appended here as
            // is.
            viewNode.AppendChild(viewRefsNode);

            // because we need to access in a more strongly-typed manner, let's do this now:
            doc.LoadXml(viewNode.OuterXml);

            return doc;
        }

        /// <summary>
        /// Sets targetView.ViewData to the inner XML of the source's ViewData root, or to an empty
        /// string when the source has none.
        /// </summary>
        static void TransformViewData(SPSView targetView, SPHandlerView sourceView)
        {
            string viewData = (string.IsNullOrEmpty(sourceView.ViewData)) ? string.Empty : sourceView.ViewData;

            string xml = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(viewData))
                {
                    LogHelper.LogInfo(@"Going to copy view data [{0}].", viewData);

                    XmlDocument doc = new XmlDocument();
                    // If the XML fails to load or a FIELDREF lacks a Name attribute, the exception
                    // is logged and swallowed, and targetView.ViewData is left unchanged because
                    // the assignment below is never reached.
                    doc.LoadXml(viewData);
                    if (sourceView.Source == SPViewSource.InfopathForms)
                    {
                        List<XmlNode> viewFields = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FIELDREF");
                        if (viewFields != null && viewFields.Count > 0)
                        {
                            foreach (XmlNode vField in viewFields)
                            {
                                if (vField.Attributes["Name"].Value == "EndDate")
                                {
                                    vField.Attributes["Name"].Value = "DateTime";
                                }
                                else if (vField.Attributes["Name"].Value == "Recurrence")
                                {
                                    vField.Attributes["Name"].Value = "DateTime";
                                }

                            }
                        }

                    }
                    // Only the children of the root are kept, so for a source like
                    // <ViewData><FieldRef .../></ViewData> the target receives just the inner
                    // FieldRef markup.
                    xml = doc.DocumentElement.InnerXml;

                }

                targetView.ViewData = xml;

            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error extracting rendered view information {0}.", e);
            }
        }

        /// <summary>
        /// Copies aggregations only when AggregationsStatus equals on in any casing; otherwise the
        /// target's aggregation settings are not touched. Nothing here catches exceptions, so
        /// malformed aggregation XML throws to the caller.
        /// </summary>
        static void ApplyAggregations(SPSView targetView, SPHandlerView sourceView)
        {
            LogHelper.LogInfo(@"This is the Aggregation value of the view:");
            string aggrXml;
            if (string.Compare(sourceView.AggregationsStatus, "on", true) == 0)
            {
                XmlDocument doc = new XmlDocument();
                aggrXml = NormalizeXml(sourceView.Aggregations);
                doc.LoadXml(aggrXml);

                if (sourceView.Source == SPViewSource.InfopathForms)
                {
                    List<XmlNode> viewFields = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FIELDREF");
                    if (viewFields != null && viewFields.Count > 0)
                    {
                        foreach (XmlNode vField in viewFields)
                        {
                            if (vField.Attributes["Name"].Value == "EndDate")
                            {
                                vField.Attributes["Name"].Value = "DateTime";
                            }
                            else if (vField.Attributes["Name"].Value == "Recurrence")
                            {
                                vField.Attributes["Name"].Value = "DateTime";
                            }

                        }
                    }
                }

                // The logged text is the normalized XML before any field renaming, so it can
                // differ from what is actually assigned.
                LogHelper.LogInfo(@"About to set Aggregations to value: [{0}]", aggrXml);
                targetView.Aggregations = doc.DocumentElement.InnerXml;
                // Status is set after the XML so the target turns aggregations on only once the
                // new definition is in place.
                targetView.AggregationsStatus = "on";
            }
            else
            {
                LogHelper.LogInfo(@"There are no aggregation data from the source, skipping.");
            }
            LogHelper.LogInfo("This is the end of Aggregation value of the view!");
        }

        static void ApplyViewProperties(SPSView targetView, SPHandlerView sourceView)
        {
            // Every property is written into one log line as Name = [value]., which is emitted in
            // the finally block even when a setter throws; the exception still reaches the caller.
            const string format = "{0} = [{1}]. ";

            StringBuilder log = new StringBuilder();

            try
            {
                log.AppendFormat(format, "DefaultViewForContentType", sourceView.DefaultViewForContentType);
                targetView.DefaultViewForContentType = sourceView.DefaultViewForContentType;

                // Mobile settings are copied only for views whose type text is Html in any casing.
                if (string.Compare(sourceView.Type, "Html", true) == 0)
                {
                    log.AppendFormat(format, "MobileView", sourceView.MobileView);
                    targetView.MobileView = sourceView.MobileView;

                    // Reads the target after the assignment above, so MobileDefaultView is copied
                    // only when the view has just been made a mobile view.
                    if (targetView.MobileView)
                    {
                        log.AppendFormat(format, "MobileDefaultView", sourceView.MobileDefaultView);
                        targetView.MobileDefaultView = sourceView.MobileDefaultView;
                    }
                }

                log.AppendFormat(format, "EditorModified", sourceView.EditorModified);
                targetView.EditorModified = sourceView.EditorModified;

                log.AppendFormat(format, "IncludeRootFolder", sourceView.IncludeRootFolder);
                targetView.IncludeRootFolder = sourceView.IncludeRootFolder;

                log.AppendFormat(format, "Hidden", sourceView.Hidden);
                targetView.Hidden = sourceView.Hidden;

                log.AppendFormat(format, "IncludeRootFolder", sourceView.IncludeRootFolder);
                targetView.IncludeRootFolder = sourceView.IncludeRootFolder;

                log.AppendFormat(format, "Paged", sourceView.Paged);
                targetView.Paged = sourceView.Paged;

                log.AppendFormat(format, "RowLimitExceeded", sourceView.RowLimitExceeded);
                targetView.RowLimitExceeded = sourceView.RowLimitExceeded;

                log.AppendFormat(format, "Formats", sourceView.Formats);
                targetView.Formats = sourceView.Formats;

                log.AppendFormat(format, "OpenApplicationExtension", sourceView.OpenApplicationExtension);
                targetView.OpenApplicationExtension = sourceView.OpenApplicationExtension;
            }
            finally
            {
                LogHelper.LogInfo(log.ToString());
            }
        }

        /// <summary>
        /// Sets targetView.Query to the inner XML of the normalized source query, or to an empty
        /// string when the normalized query is null or empty, clearing any earlier query.
        /// </summary>
        static void ApplyQuery(SPSView targetView, SPHandlerView sourceView)
        {
            string query = NormalizeXml(sourceView.Query);

            string xml = string.Empty;

            if (!string.IsNullOrEmpty(query))
            {
                XmlDocument doc = new XmlDocument();
                // Not wrapped in a try block, so invalid query XML or a FIELDREF without a Name
                // attribute throws to the caller before the target's Query is changed.
                doc.LoadXml(query);
                if (sourceView.Source == SPViewSource.InfopathForms)
                {
                    List<XmlNode> viewFields = XmlUtils.GetAllNodesByName(doc.DocumentElement, "FIELDREF");
                    if (viewFields != null && viewFields.Count > 0)
                    {
                        foreach (XmlNode vField in viewFields)
                        {
                            if (vField.Attributes["Name"].Value == "EndDate")
                            {
                                vField.Attributes["Name"].Value = "DateTime";
                            }
                            else if (vField.Attributes["Name"].Value == "Recurrence")
                            {
                                vField.Attributes["Name"].Value = "DateTime";
                            }
                        }
                    }
                }
                xml = doc.DocumentElement.InnerXml;
            }

            LogHelper.LogInfo(@"Query to be set [{0}].", xml);
            targetView.Query = xml;
            // Reads the query back from the target after setting it, so the log shows what the
            // view itself holds.
            LogHelper.LogInfo(@"Query of the view is now [{0}].", targetView.Query);
        }

        /// <summary>
        /// Applies the site's view style whose ID matches the source StyleId, only for
        /// style-sheet-transformed sources with a non-null StyleId; a missing web, missing style
        /// collection or no match only logs a message.
        /// </summary>
        static void ApplyViewStyle(SPWeb web, SPView targetView, SPHandlerView sourceView)
        {
            if (sourceView.Source != SPViewSource.StyleSheetTransformed)
                return;

            if (null == sourceView.StyleId)
                return;

            LogHelper.LogInfo(@"Processing table style [{0}] for view [{1}].", sourceView.StyleId, sourceView.Title);

            bool applied = false;

            string styleId = sourceView.StyleId.ToLower();
            if (null != web)
            {
                if (null != web.ViewStyles)
                {
                    foreach (SPViewStyle vs in web.ViewStyles)
                    {
                        // IDs are compared as text ignoring case, so the lowercasing above does
                        // not change the outcome; every style whose ID matches is applied in
                        // collection order, so a later match would be applied last.
                        if (String.Compare(vs.ID.ToString(), styleId, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            applied = true;
                            targetView.ApplyStyle(vs);
                        }
                    }
                }
            }

            if (!applied)
            {
                LogHelper.LogInfo("Table style [{0}] could not be applied for the view [{1}].", sourceView.StyleId, sourceView.Title);
            }
        }

    }
}
