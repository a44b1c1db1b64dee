/*
 * Turns a source view description (SPHandlerView) into SharePoint view CAML and copies its
 * settings onto an existing SPView. BuildViewXml builds a standalone View element with ListUrl,
 * Name, Type and RecurrenceRowset attributes, optional calendar Details and a Fields list from
 * BuildFieldNodes. The Apply methods each copy one part onto the target view: view data,
 * aggregations, scalar properties, query and style. For sources marked Sp2010, the view data,
 * aggregation and query copies rename two specific FieldRef Name values before assigning. Some
 * steps log and swallow exceptions, while ApplyAggregations, ApplyQuery and ApplyViewProperties
 * let them reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Microsoft.SharePoint;
using System.Web;
using Talnelio.Common.SPS2003Handler;
using SPRecyleID = System.String;
using Microsoft.SharePoint.Publishing;
using System.Web.UI;
using SPWeb= Microsoft.SharePoint.SPWeb;
using HtmlAgilityPack;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.ServiceClientManager;
using Microsoft.SharePoint.Workflow;
using System.Web.ApplicationServices;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Net.Mime;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : 
IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Emits one FieldRef per distinct name in view.ViewFields, in first-seen order, each with
        /// its extra attributes. On any exception it logs and returns null, not a partly filled
        /// node.
        /// </summary>
        private static XmlNode BuildFieldNodes(XmlDocument xmlDoc, SPHandlerView view)
        {
            XmlNode fieldsNode = xmlDoc.CreateElement("Fields");
            try
            {
                LogHelper.LogMessage("Adding Fields of view {0}", new object[] { view.Title });
                // Only key membership matters; the stored value is never read. For ViewFields
                // ["Title", "Created", "Title"], two FieldRef elements are produced.
                Hashtable addedFields = new Hashtable();
                foreach (string fieldData in view.ViewFields)
                {
                    if (!addedFields.ContainsKey(fieldData)) // avoid duplications 
                    {
                        XmlNode xmlFieldNode = xmlDoc.CreateElement("FieldRef");
                        XmlAttribute newFieldAttribute = xmlDoc.CreateAttribute("Name");
                        newFieldAttribute.Value = fieldData;
                        xmlFieldNode.Attributes.Append(newFieldAttribute);
                        List<XmlAttribute> extraAttributes = view.GetExtraAttributesOfField(fieldData);
                        if (extraAttributes.Count > 0)
                        {
                            foreach (XmlAttribute attribute in extraAttributes)
                            {
                                // Extra attributes are rebuilt by name and value inside xmlDoc
                                // because XmlAttributeCollection.Append rejects a node owned by a
                                // different XmlDocument.
                                XmlAttribute att = xmlDoc.CreateAttribute(attribute.Name);
                                att.Value = attribute.Value;
                                xmlFieldNode.Attributes.Append(att);
                            }
                        }
                        fieldsNode.AppendChild(xmlFieldNode);
                        addedFields[fieldData] = true;
                    }
                }
                return fieldsNode;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Can't Add Fields of view {0}\nexception:{1}", new object[] { view.Title, ex });
                return null;
            }
        }
        /// <summary>
        /// Builds a new document whose root is a View element. The element is assembled detached
        /// from the document and only becomes the root at the end.
        /// </summary>
        private static XmlDocument BuildViewXml(SPList list, SPHandlerView view)
        {
            XmlDocument rtnXmlDoc = new XmlDocument();
            XmlNode viewNode = rtnXmlDoc.CreateElement("View");
            XmlAttribute attr;

            attr = rtnXmlDoc.CreateAttribute("ListUrl");
            // ListUrl is the web-combined root folder URL plus the last path segment of view.Url.
            // For view.Url "Lists/Tasks/AllItems.aspx", the segment "/AllItems.aspx" is appended.
            // A URL with no slash is appended after an added "/".
            string webBaseUrl = CombineWebUrl(list.ParentWeb, list.RootFolder.Url);
            int lastSlashIndex = view.Url.LastIndexOf('/');
            if (lastSlashIndex > -1)
            {
                attr.Value = webBaseUrl + view.Url.Substring(lastSlashIndex);
            }
            else
            {
                attr.Value = webBaseUrl + "/" + view.Url;
            }
            viewNode.Attributes.Append(attr);

            attr = rtnXmlDoc.CreateAttribute("Name");
            attr.Value = view.Title;
            viewNode.Attributes.Append(attr);
            XmlAttribute typeAttr = rtnXmlDoc.CreateAttribute("Type");
            // Type defaults to Html. A non-empty view.Type is first parsed case-insensitively,
            // then retried as its lowercase form. If both attempts throw, the failures are only
            // logged and Html is kept.
            Microsoft.SharePoint.SPViewCollection.SPViewType type = Microsoft.SharePoint.SPViewCollection.SPViewType.Html;
            if (!string.IsNullOrEmpty(view.Type))
            {
                LogHelper.LogMessage("Change View Type {0}", new object[] { view.Type });
                try
                {
                    type =
                       (Microsoft.SharePoint.SPViewCollection.SPViewType)Enum.Parse(typeof (Microsoft.SharePoint.SPViewCollection.SPViewType), view.Type, true);                       

                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Exception while view type convert {0} Exception: {1}", new object[] { view.Type, ex });

                    try
                    {
                        type = (Microsoft.SharePoint.SPViewCollection.SPViewType)Enum.Parse(typeof(Microsoft.SharePoint.SPViewCollection.SPViewType), view.Type.ToLower());                      
                    }
                    catch (Exception exs)
                    {
                        LogHelper.LogMessage("Exception while view type convert....   {0} Exception: {1}", new object[] { view.Type, exs });

                    }
                }
            }
            typeAttr.Value = Microsoft.SharePoint.SPViewCollection.SPViewTypeToString(type);
            viewNode.Attributes.Append(typeAttr);
            // a recurrence view overwrites the type
            if (view.RecurrenceRowset && view.Source == SPViewSource.Sp2010)
            {
                // Only the attribute text changes here; the local type keeps its parsed value, so
                // the Calendar check below still sees the original type.
                typeAttr.Value = Microsoft.SharePoint.SPViewCollection.SPViewTypeToString(Microsoft.SharePoint.SPViewCollection.SPViewType.Recurrence);
            }

            // This attribute is filled from view.RecurrenceRowset as TRUE or FALSE. The attribute
            // is appended before its value is set, and that still works because the node is live
            // in the document.
            attr = rtnXmlDoc.CreateAttribute("RecurrenceRowset");
            viewNode.Attributes.Append(attr);
            // SharePoint-style boolean text: "TRUE" when RecurrenceRowset is set, otherwise
            // "FALSE".
            attr.Value = view.RecurrenceRowset ? "TRUE" : "FALSE";
            // Exactly one of the three values becomes "None" and the others stay null, which
            // String.Format writes as empty text. For WideMonth this yields ViewType=""
            // CalType="None" SubCalType="". The formatted Details element becomes the child of the
            // Details node created here.
            if (type == Microsoft.SharePoint.SPViewCollection.SPViewType.Calendar)
            {
                string ViewType = null;
                string CalType = null;
                string SubCalType = null;
                if (view.CalanderViewScope == SPCalanderViewScope.None)
                {
                    ViewType = "None";
                }
                else if (view.CalanderViewScope == SPCalanderViewScope.WideMonth)
                {
                    CalType = "None";
                }
                else
                {
                    SubCalType = "None";
                }

                string details = String.Format("<Details fAutoGenView=\"TRUE\" ViewType=\"{0}\" CalType=\"{1}\" SubCalType=\"{2}\" />", ViewType, CalType, SubCalType);
                XmlNode detailsNode = rtnXmlDoc.CreateElement("Details");
                detailsNode.InnerXml = details;
                viewNode.AppendChild(detailsNode);
            }


            // Fields is appended after any Details node, so Details comes first among the View's
            // children.
            XmlNode fieldsNode = BuildFieldNodes(rtnXmlDoc, view);


            viewNode.AppendChild(fieldsNode);
            // Reloading from the detached element's outer XML makes View the document element of
            // rtnXmlDoc. The returned document therefore holds only that element tree.
            rtnXmlDoc.LoadXml(viewNode.OuterXml);
            return rtnXmlDoc;
        }
        /// <summary>
        /// Replaces the target's ViewData with the child markup of the source ViewData root. Null
        /// or empty source data sets an empty string. If parsing or renaming throws, the exception
        /// is logged and ViewData is left as it was, because the assignment comes after those
        /// steps.
        /// </summary>
        private static void ApplyViewData(SPView view, SPHandlerView fromView)
        {
            
            string viewData = fromView.ViewData;
            string viewDataXML = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(viewData))
                {
                    LogHelper.LogMessage("View Data.... {0} ", new object[] { viewData });

                    XmlDocument spviewdata = new XmlDocument();
                    spviewdata.LoadXml(viewData);

                    if (fromView.Source == SPViewSource.Sp2010)
                    {
                        // Only Sp2010 sources get the rename. Every FieldRef found under the root
                        // is checked, and only the two listed Name values are replaced; all other
                        // names pass through unchanged.
                        var nodes = XmlUtils.GetAllNodesByName(spviewdata.DocumentElement, "FieldRef");
                        if (nodes != null)
                        {
                            if (nodes.Count > 0)
                            {
                                foreach (XmlNode xmlNode in nodes)
                                {
                                    // The same two Name replacements are repeated in
                                    // ApplyAggregations and ApplyQuery, so a change to the mapping
                                    // must be made in all three places.
                                    if (xmlNode.Attributes["Name"].Value == "{5B841EE6-450E-4D21-A759-61C4C89375C4}")
                                    {
                                        xmlNode.Attributes["Name"].Value = "{E33C4782-5D2B-49EC-9DFF-BC9E39A68103}";
                                    }
                                    else
                                    {
                                        if (xmlNode.Attributes["Name"].Value == "{C12D1386-4062-430E-A4AA-ED658C22975B}")
                                        {
                                            xmlNode.Attributes["Name"].Value = "{B3C74D8F-7C27-4CC9-AA01-15D10252D7BC}";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    // InnerXml drops the root wrapper itself. For a source of <ViewData><FieldRef
                    // Name="X"/></ViewData>, the assigned value is <FieldRef Name="X"/>.
                    viewDataXML = spviewdata.DocumentElement.InnerXml;
                }
                view.ViewData = viewDataXML;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Failed to set view data {0}", new object[] { ex });

            }
        }
        /// <summary>
        /// Acts only when AggregationsStatus equals "On", ignoring case; any other value, including
        /// null, returns and leaves the target's aggregations untouched. No exception handling is
        /// done here, so parse errors reach the caller.
        /// </summary>
        private static void ApplyAggregations(SPView view, SPHandlerView fromView)
        {
            LogHelper.LogMessage("Checking view agregation status", new object[0]);

            if (string.Compare(fromView.AggregationsStatus, "On", true) != 0)
            {
                LogHelper.LogMessage("View have no agregations", new object[0]);
                LogHelper.LogMessage("Setting view data.....................done", new object[0]);
                return;
            }
            XmlDocument emptyDc = new XmlDocument();


            // The source text goes through NormalizeXml before parsing, and the same normalized
            // string is what gets logged below.
            string aggregationsXml = NormalizeXml(fromView.Aggregations);
            emptyDc.LoadXml(aggregationsXml);

            if (fromView.Source == SPViewSource.Sp2010)
            {
                var nodes = XmlUtils.GetAllNodesByName(emptyDc.DocumentElement, "FieldRef");

                if (nodes != null && nodes.Count > 0)
                {
                    foreach (XmlNode xmlNode in nodes)
                    {
                        if (xmlNode.Attributes["Name"].Value == "{5B841EE6-450E-4D21-A759-61C4C89375C4}")
                        {
                            xmlNode.Attributes["Name"].Value = "{E33C4782-5D2B-49EC-9DFF-BC9E39A68103}";
                        }
                        else
                        {
                            if (xmlNode.Attributes["Name"].Value == "{C12D1386-4062-430E-A4AA-ED658C22975B}")
                            {
                                xmlNode.Attributes["Name"].Value = "{B3C74D8F-7C27-4CC9-AA01-15D10252D7BC}";
                            }
                        }
                    }
                }
            }

            // This logs the normalized text as it was before the FieldRef renames, so for Sp2010
            // sources the log can differ from the assigned value.
            LogHelper.LogMessage("View Aggregate Fialds...generated .....{0}", new object[] { aggregationsXml });

            // The root's child markup is assigned, and the status is then forced to "On" to match
            // the source.
            view.Aggregations = emptyDc.DocumentElement.InnerXml;
            view.AggregationsStatus = "On";
            LogHelper.LogMessage("Setting view data.....................done", new object[0]);
        }

        /// <summary>
        /// Copies scalar view settings one by one and records each "name:value" before its
        /// assignment. The finally block logs whatever was recorded even if a setter throws, so the
        /// log shows how far the copy got; the exception itself still reaches the caller.
        /// </summary>
        private static void ApplyViewProperties(SPView view, SPHandlerView fromView)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendFormat("{0}:{1} \n", "DefaultViewForContentType", fromView.DefaultViewForContentType);
                view.DefaultViewForContentType = fromView.DefaultViewForContentType;
            
                // Mobile settings are copied only when the source type is "grid", ignoring case.
                if (string.Compare(fromView.Type, "grid", true) == 0)
                {
                    sb.AppendFormat("{0}:{1} \n", "MobileView", fromView.MobileView);
                    view.MobileView = fromView.MobileView;
                    // This reads back from the target view, so MobileDefaultView is copied only
                    // when the target actually holds MobileView as true after the assignment.
                    if (view.MobileView)
                    {
                        sb.AppendFormat("{0}:{1} \n", "MobileDefaultView", fromView.MobileDefaultView);
                        view.MobileDefaultView = fromView.MobileDefaultView;
                    }
                }

                sb.AppendFormat("{0}:{1} \n", "EditorModified", fromView.EditorModified);
                view.EditorModified = fromView.EditorModified;

                sb.AppendFormat("{0}:{1} \n", "IncludeRootFolder", fromView.IncludeRootFolder);
                view.IncludeRootFolder = fromView.IncludeRootFolder;

                sb.AppendFormat("{0}:{1} \n", "Hidden", fromView.Hidden);
                view.Hidden = fromView.Hidden;

                sb.AppendFormat("{0}:{1} \n", "IncludeRootFolder", fromView.IncludeRootFolder);
                view.IncludeRootFolder = fromView.IncludeRootFolder;

                sb.AppendFormat("{0}:{1} \n", "Paged", fromView.Paged);                        
                view.Paged = fromView.Paged;

                sb.AppendFormat("{0}:{1} \n", "RowLimitExceeded", fromView.RowLimitExceeded);
                view.RowLimitExceeded = fromView.RowLimitExceeded;

                sb.AppendFormat("{0}:{1} \n", "Formats", fromView.Formats);
                view.Formats = fromView.Formats;

                sb.AppendFormat("{0}:{1} \n", "OpenApplicationExtension", fromView.OpenApplicationExtension);
                view.OpenApplicationExtension = fromView.OpenApplicationExtension;
            }
            finally
            {
                LogHelper.LogMessage(sb.ToString(), new object[0]);
            }
        }

        /// <summary>
        /// Normalizes the source query, renames FieldRef names for Sp2010 sources and assigns the
        /// root's child markup as the view query. An empty normalized query sets an empty string.
        /// Parse errors are not caught here.
        /// </summary>
        private static void ApplyQuery(SPView view, SPHandlerView fromView)
        {
            string query = fromView.Query;
            query = NormalizeXml(query);
           
            string viewQueryXMLString = string.Empty;
            if (!string.IsNullOrEmpty(query))
            {
                XmlDocument spviewdata = new XmlDocument();
                spviewdata.LoadXml(query);
                if (fromView.Source == SPViewSource.Sp2010)
                {
                    var nodes = XmlUtils.GetAllNodesByName(spviewdata.DocumentElement, "FieldRef");
                    if (nodes != null)
                    {
                        if (nodes.Count > 0)
                        {
                            foreach (XmlNode xmlNode in nodes)
                            {
                                if (xmlNode.Attributes["Name"].Value == "{5B841EE6-450E-4D21-A759-61C4C89375C4}")
                                {
                                    xmlNode.Attributes["Name"].Value = "{E33C4782-5D2B-49EC-9DFF-BC9E39A68103}";
                                }
                                else
                                {
                                    if (xmlNode.Attributes["Name"].Value == "{C12D1386-4062-430E-A4AA-ED658C22975B}")
                                    {
                                        xmlNode.Attributes["Name"].Value = "{B3C74D8F-7C27-4CC9-AA01-15D10252D7BC}";
                                    }
                                }
                            }
                        }
                    }
                }

                // For a query of <Query><OrderBy>…</OrderBy></Query>, the assigned value is
                // <OrderBy>…</OrderBy>.
                viewQueryXMLString = spviewdata.DocumentElement.InnerXml;
            }

            LogHelper.LogMessage("View query ..  Fixed  {0}", new object[] { viewQueryXMLString });
            view.Query = viewQueryXMLString;
            // Reading view.Query back logs what the SPView actually kept after the assignment,
            // which can be compared with the line above.
            LogHelper.LogMessage("View query after set ..  {0}", new object[] { view.Query });
        }
        
        /// <summary>
        /// At this moment we are not going to migrate views who has #numeric style(added from sp2013) to sp2010,
        /// one, this view will simply not pop up, and second it will break sub sites migration
        /// </summary>
        /// <param name="web"> target web</param>
        /// <param name="currentView">our migrated View</param>
        /// <param name="fromView">the source view holding the style id that we are trying to apply</param>
        private static void ApplyViewStyle(SPWeb web, SPView currentView, SPHandlerView fromView)
        {
            // Styles are applied only for Sp2013 sources; other sources and a null StyleId return
            // without changing the view.
            if (fromView.Source != SPViewSource.Sp2013)
            {
                return ;
            }

            string viewStyleIdString = fromView.StyleId;
            if (viewStyleIdString == null)
            {
                return;
            }
            LogHelper.LogMessage("{1} View with style id {0} set up, trying to see if style exist at target. ", new object[] { fromView.StyleId, fromView.Title });
            string HttpSafeLowerCaseInfo = fromView.StyleId.ToLower();

            bool viewStyleApplied = false;
            // A null web or style collection leaves viewStyleApplied false, so the result is the
            // same as no match: a log entry and no style change.
            if (web != null)
            {
                if (web.ViewStyles != null)
                {
                    foreach (SPViewStyle style in web.ViewStyles)
                    {
                        int id2 = style.ID;
                        // Each style's integer ID is turned into text and compared with the
                        // StyleId, ignoring case. For StyleId "17", the style with ID 17 matches.
                        // The loop does not stop at a match, so every style that matches is
                        // applied in turn.
                        if (string.Compare(id2.ToString(), HttpSafeLowerCaseInfo, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            viewStyleApplied = true;
                            currentView.ApplyStyle(style);
                        }
                    }
                }
                
            }
            if (!viewStyleApplied)
            {
                // A missing style is only logged; the view keeps its current style and no
                // exception is raised.
                LogHelper.LogMessage("Style {0} failed to Apply to view {1}", new object[] { fromView.StyleId, fromView.Title });
            }
        }
    }
}
