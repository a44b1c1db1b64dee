/*
 * Turns one view definition XML node into an SPHandlerView, and builds XML fragments back from a
 * view. BuildFromXmlNode first reads the view's own attributes. It then looks up the child
 * elements ViewFields, Query, RowLimit, Aggregations, ViewData and Toolbar through the "NS"
 * prefix, which is bound to the node's namespace URI. Each Get*Node helper creates its own
 * XmlDocument, so the node it returns belongs to that document. A caller must import the node with
 * ImportNode before appending it to another document, or XmlNode.AppendChild throws.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml;
using Talnelio.Common;

#endregion

namespace Talnelio.Common.SPS2003Handler
{
    public class SP2003HandlerView : SPHandlerView
    {
        /// <summary>
        /// A missing optional element leaves the matching view property at its default. A missing
        /// required attribute on a present element (Name on a field, Value on Aggregations, Type on
        /// Toolbar) throws a NullReferenceException from the attribute indexer.
        /// </summary>
        public static SPHandlerView BuildFromXmlNode(XmlNode node)
        {
            XmlNamespaceManager nsmng = new XmlNamespaceManager(new NameTable());
            string uri = node.NamespaceURI;
            // XPath cannot match default-namespace elements without a prefix, so the node's
            // namespace is given the arbitrary prefix "NS" for every query below.
            nsmng.AddNamespace("NS", uri);

            string name = SPSUtils.GetNodeAttr(node, "DisplayName");
            // The Name attribute must hold a GUID string; otherwise the Guid constructor throws
            // and no view is built.
            Guid id = new Guid(SPSUtils.GetNodeAttr(node, "Name"));
            // A path starting with "//" searches the whole owning document rather than only this
            // node's subtree, so the first ViewFields element in document order is the one used.
            XmlNode viewFieldsNode = node.SelectSingleNode("//NS:ViewFields", nsmng);
            List<string> fields = new List<string>();
            if (viewFieldsNode != null)
                foreach (XmlNode field in viewFieldsNode.ChildNodes)
                {
                    string fieldId = field.Attributes["Name"].Value;
                    // Duplicate field names are dropped, so each name appears once, in the order
                    // it first appears. For example, children named Title, Author, Title give the
                    // list [Title, Author].
                    if (!fields.Contains(fieldId))
                    {
                        fields.Add(fieldId);
                    }
                }
            string baseId = SPSUtils.GetNodeAttr(node, "BaseViewID");
            SPHandlerView spView = new SPHandlerView(name, id, fields, baseId);
            // ViewFieldsStr keeps the element's raw XML as read, duplicates included, while
            // ViewFields holds the de-duplicated names.
            if (viewFieldsNode != null)
                spView.ViewFieldsStr = viewFieldsNode.OuterXml;


            spView.DefaultView = SPSUtils.GetNodeAttrBool(node, "DefaultView");
            bool mobileView = SPSUtils.GetNodeAttrBool(node, "MobileView");
            bool mobileDefaultView = SPSUtils.GetNodeAttrBool(node, "MobileDefaultView");
            string type = SPSUtils.GetNodeAttr(node, "Type");
            string url = SPSUtils.GetNodeAttr(node, "Url");
            bool threaded = SPSUtils.GetNodeAttrBool(node, "Threaded");
            bool readOnly = SPSUtils.GetNodeAttrBool(node, "ReadOnly");
            bool recurrenceRowset = SPSUtils.GetNodeAttrBool(node, "RecurrenceRowset");
            bool hidden = SPSUtils.GetNodeAttrBool(node, "Hidden");
            bool orderedView = SPSUtils.GetNodeAttrBool(node, "OrderedView");
            string scope = SPSUtils.GetNodeAttr(node, "Scope");

            spView.Type = type;
            spView.Url = url;
            spView.MobileView = mobileView;
            spView.MobileDefaultView = mobileDefaultView;
            spView.Threaded = threaded;
            spView.ReadOnlyView = readOnly;
            spView.RecurrenceRowset = recurrenceRowset;
            spView.Hidden = hidden;
            spView.OrderedView = orderedView;

            if (scope != null)
            {
                // The scope text is matched to an SPHandlerViewScope name ignoring case; text that
                // matches no member makes Enum.Parse throw an ArgumentException.
                spView.Scope = (SPHandlerViewScope)Enum.Parse(typeof(SPHandlerViewScope), scope, true);
            }
            else
                spView.Scope = SPHandlerViewScope.None;


            // The calendar period is found by a text search of the serialized XML for the literal
            // marker, spaces included. The text right after the marker decides the value: "week"
            // gives Week, "day" gives Day, and any other value, a missing marker or an exception
            // gives Month. For example, CalendarPeriod = "day" yields Day.
            int calendarPeriodIndex = node.OuterXml.IndexOf("CalendarPeriod = ");

            if (calendarPeriodIndex != -1)
            {
                try
                {
                    string periodText = node.OuterXml.Substring((calendarPeriodIndex + "CalendarPeriod = ".Length));
                    if (periodText.StartsWith("\"week\""))
                        spView.CalanderViewScope = SPCalanderViewScope.Week;
                    else if (periodText.StartsWith("\"day\""))
                        spView.CalanderViewScope = SPCalanderViewScope.Day;
                    else
                        spView.CalanderViewScope = SPCalanderViewScope.Month;
                }
                catch (Exception)
                {
                    spView.CalanderViewScope = SPCalanderViewScope.Month;
                }
            }
            else
            {
                spView.CalanderViewScope = SPCalanderViewScope.Month;
            }

            XmlNode queryNode = node.SelectSingleNode("//NS:Query", nsmng);
            if (queryNode != null)
                spView.Query = queryNode.OuterXml;


            XmlNode rowLimitNode = node.SelectSingleNode("//NS:RowLimit", nsmng);
            if (rowLimitNode != null)
            {
                bool paged = SPSUtils.GetNodeAttrBool(rowLimitNode, "Paged");
                // The row limit text must be an integer, or int.Parse throws. A negative value
                // wraps when cast to uint, so -1 becomes 4294967295.
                int rowLimit = int.Parse(rowLimitNode.InnerText);
                spView.RowLimit = (uint)rowLimit;
                spView.Paged = paged;
            }


            // The aggregation XML is kept only when Value equals "On" ignoring case. Any other
            // value leaves both Aggregations and AggregationsStatus unset.
            XmlNode aggregationNode = node.SelectSingleNode("//NS:Aggregations", nsmng);
            if (aggregationNode != null)
                if (string.Compare(aggregationNode.Attributes["Value"].Value, "On", true) == 0)
                {
                    spView.Aggregations = aggregationNode.OuterXml;
                    spView.AggregationsStatus = "On";
                }

            XmlNode viewDataNode = node.SelectSingleNode("//NS:ViewData", nsmng);
            if (viewDataNode != null)
                spView.ViewData = viewDataNode.OuterXml;


            XmlNode toolbarNode = node.SelectSingleNode("//NS:Toolbar", nsmng);
            if (toolbarNode != null)
            {
                spView.ToolbarType = toolbarNode.Attributes["Type"].Value;
            }
            return spView;
        }

        /// <summary>
        /// Builds a ViewFields element with one FieldRef per name, in ViewFields order. The element
        /// has no namespace and is not attached to its document.
        /// </summary>
        public static XmlNode GetViewFieldsNode(SPHandlerView view)
        {
            XmlDocument doc = new XmlDocument();


            XmlElement viewFields = doc.CreateElement("ViewFields");
            foreach (string s in view.ViewFields)
            {
                XmlElement fr = doc.CreateElement("FieldRef");
                fr.SetAttribute("Name", s);
                viewFields.AppendChild(fr);
            }
            return viewFields;
        }

        /// <summary>
        /// Query must be well-formed XML with a single root element. A null, empty or malformed
        /// string makes LoadXml throw.
        /// </summary>
        public static XmlNode GetQueryNode(SPHandlerView view)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(view.Query);
            return doc.DocumentElement;
        }

        public static XmlNode GetRowLimitNode(SPHandlerView view)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement rowLimit = doc.CreateElement("RowLimit");
            // bool.ToString writes "True" or "False", and the limit is written as a decimal
            // number.
            rowLimit.SetAttribute("Paged", view.Paged.ToString());
            rowLimit.InnerText = view.RowLimit.ToString();
            return rowLimit;
        }

        /// <summary>
        /// Returns an empty Aggregations element; the view's Aggregations and AggregationsStatus
        /// are not read.
        /// </summary>
        public static XmlNode GetAggregationsNode(SPHandlerView view)
        {
            XmlDocument doc = new XmlDocument();
            return doc.CreateElement("Aggregations");
        }
    }
}
