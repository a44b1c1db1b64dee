/*
 * Turns the view description held in an SPHandlerView into SharePoint view XML and copies its
 * settings onto an SPView. BuildListViewXml assembles a root element carrying URL, title, type and
 * scope attributes, an optional calendar child and the field list from BuildViewFieldsNode, then
 * reloads it as a standalone document. The ApplyView* methods each set one area of an existing
 * SPView: query, view data, aggregations, plain properties and style. When the source is VIEW, the
 * query, view data and aggregations all get the same rewrite: two specific field-name values are
 * replaced with two others before the inner XML is stored.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Creates one child element per distinct name in ViewFields, keeping first-seen order. The
        /// hashtable records names already written, so ["A","B","A"] yields two children, A then B.
        /// Each child gets a name attribute plus copies of any extra attributes for that field. Any
        /// exception is logged and the method returns null instead of a node.
        /// </summary>
        private static System.Xml.XmlNode BuildViewFieldsNode(System.Xml.XmlDocument xmlDoc, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            System.Xml.XmlNode node = xmlDoc.CreateElement(StringTable.zm(45157));
            try
            {
                LogHelper.LogInfo(StringTable.zm(45168), new object[] { spViewData.Title });
                System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
                foreach (string str in spViewData.ViewFields)
                {
                    if (!hashtable.ContainsKey(str))
                    {
                        System.Xml.XmlNode newChild = xmlDoc.CreateElement(StringTable.zm(45473));
                        System.Xml.XmlAttribute newAttribute = xmlDoc.CreateAttribute(StringTable.zm(9187));
                        newAttribute.Value = str;
                        newChild.Attributes.Append(newAttribute);
                        System.Collections.Generic.List<System.Xml.XmlAttribute> xmlFieldExtraAttributes = spViewData.GetExtraAttributesOfField(str);
                        if (xmlFieldExtraAttributes.Count > 0)
                        {
                            // The extra attributes belong to another document, so each one is
                            // recreated in xmlDoc with its name and value, and the new attribute
                            // is appended rather than the source node.
                            foreach (System.Xml.XmlAttribute attribute2 in xmlFieldExtraAttributes)
                            {
                                System.Xml.XmlAttribute xmlAttribute2 = xmlDoc.CreateAttribute(attribute2.Name);
                                xmlAttribute2.Value = attribute2.Value;
                                newChild.Attributes.Append(xmlAttribute2);
                            }
                        }
                        node.AppendChild(newChild);
                        hashtable[str] = true;
                    }
                }
                return node;
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo(StringTable.zm(45498), new object[] { spViewData.Title, exception });
                return null;
            }
        }

        /// <summary>
        /// Builds a complete view document for the list from spViewData. The element is created by
        /// doc but never attached to it; the final LoadXml makes it the document element.
        /// </summary>
        private static System.Xml.XmlDocument BuildListViewXml(Microsoft.SharePoint.SPList list, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlNode element = doc.CreateElement(StringTable.zm(45538));
            // The view URL is the list's web URL plus the file part of spViewData.Url. For
            // "Lists/Tasks/AllItems.aspx" the last '/' is at index 11, so "/AllItems.aspx" is
            // appended. A URL with no '/' gets the separator string inserted before the whole
            // value.
            string webUrl = CombineWebUrl(list.ParentWeb, list.RootFolder.Url);
            System.Xml.XmlAttribute node = doc.CreateAttribute(StringTable.zm(45543));
            int index = spViewData.Url.LastIndexOf('/');
            if (index > -1)
            {
                node.Value = webUrl + spViewData.Url.Substring(index);
            }
            else
            {
                node.Value = webUrl + StringTable.zm(10127) + spViewData.Url;
            }
            element.Attributes.Append(node);

            System.Xml.XmlAttribute attribute3 = doc.CreateAttribute(StringTable.zm(9203));
            attribute3.Value = spViewData.Title;
            element.Attributes.Append(attribute3);

            System.Xml.XmlAttribute attribute6 = doc.CreateAttribute(StringTable.zm(15511));
            // Html is the fallback type. The first parse ignores case; if it throws, a
            // case-sensitive parse of the lower-cased text is tried. A value that neither parse
            // accepts leaves Html in place, and each failure is logged.
            Microsoft.SharePoint.SPViewCollection.SPViewType spViewType = Microsoft.SharePoint.SPViewCollection.SPViewType.Html;
            if (!string.IsNullOrEmpty(spViewData.Type))
            {
                LogHelper.LogInfo(StringTable.zm(45563), new object[] { spViewData.Type });
                try
                {
                    spViewType = (Microsoft.SharePoint.SPViewCollection.SPViewType)Enum.Parse(typeof(Microsoft.SharePoint.SPViewCollection.SPViewType), spViewData.Type, true);
                }
                catch (Exception exception)
                {
                    LogHelper.LogInfo(StringTable.zm(45530), new object[] { spViewData.Type, exception });
                    try
                    {
                        spViewType = (Microsoft.SharePoint.SPViewCollection.SPViewType)Enum.Parse(typeof(Microsoft.SharePoint.SPViewCollection.SPViewType), spViewData.Type.ToLower());
                    }
                    catch (Exception exception2)
                    {
                        LogHelper.LogInfo(StringTable.zm(45346), new object[] { spViewData.Type, exception2 });
                    }
                }
            }
            attribute6.Value = Microsoft.SharePoint.SPViewCollection.SPViewTypeToString(spViewType);
            element.Attributes.Append(attribute6);
            // The attribute object is already on the element, so changing its Value here still
            // updates the output. Only the attribute switches to Recurrence; spViewType keeps the
            // parsed value, and that value drives the calendar check below.
            if (spViewData.RecurrenceRowset && (spViewData.Source == Talnelio.Common.SPS2003Handler.SPViewSource.VIEW))
            {
                attribute6.Value = Microsoft.SharePoint.SPViewCollection.SPViewTypeToString(Microsoft.SharePoint.SPViewCollection.SPViewType.Recurrence);
            }

            System.Xml.XmlAttribute attribute7 = doc.CreateAttribute(StringTable.zm(45333));
            attribute7.Value = spViewData.Scope.ToString();
            element.Attributes.Append(attribute7);

            // For calendar views, three flags start at the same default and exactly one is
            // switched. The format arguments run {month, timeline, other}, so MONTH sets argument
            // 0, TIMELINE sets argument 1, and any other scope sets argument 2. The formatted text
            // becomes the inner XML of a new child element.
            if (spViewType == Microsoft.SharePoint.SPViewCollection.SPViewType.Calendar)
            {
                string str2 = StringTable.zm(45419);
                string str = StringTable.zm(45419);
                string str3 = StringTable.zm(45419);
                if (spViewData.CalanderViewScope == Talnelio.Common.SPS2003Handler.SPCalanderViewScope.MONTH)
                {
                    str2 = StringTable.zm(45409);
                }
                else if (spViewData.CalanderViewScope == Talnelio.Common.SPS2003Handler.SPCalanderViewScope.TIMELINE)
                {
                    str3 = StringTable.zm(45409);
                }
                else
                {
                    str = StringTable.zm(45409);
                }
                string innerXml = string.Format(StringTable.zm(45414), new object[] { str2, str3, str });
                System.Xml.XmlNode el = doc.CreateElement(StringTable.zm(47608));
                el.InnerXml = innerXml;
                element.AppendChild(el);
            }

            System.Xml.XmlNode fieldsNode = BuildViewFieldsNode(doc, spViewData);
            element.AppendChild(fieldsNode);
            // Serialising the element and loading it back replaces doc's contents, so the returned
            // document has this element as its root.
            doc.LoadXml(element.OuterXml);
            return doc;
        }

        /// <summary>
        /// Copies spViewData.ViewData onto the view. A null or empty value stores an empty string.
        /// Otherwise the text is parsed, the field-name rewrite runs for VIEW sources, and only the
        /// children of the parsed root are stored. A parse or rewrite failure is logged and
        /// swallowed, and then spView.ViewData is not assigned at all.
        /// </summary>
        private static void ApplyViewData(Microsoft.SharePoint.SPView spView, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            string str = spViewData.ViewData;
            string viewData = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    LogHelper.LogInfo(StringTable.zm(46990), new object[] { str });
                    System.Xml.XmlDocument document2 = new System.Xml.XmlDocument();
                    document2.LoadXml(str);
                    if (spViewData.Source == Talnelio.Common.SPS2003Handler.SPViewSource.VIEW)
                    {
                        System.Collections.Generic.List<System.Xml.XmlNode> fieldNodes = Talnelio.Common.XmlUtils.GetAllNodesByName(document2.DocumentElement, StringTable.zm(45473));
                        if (fieldNodes != null && fieldNodes.Count > 0)
                        {
                            foreach (System.Xml.XmlNode el in fieldNodes)
                            {
                                System.Xml.XmlAttribute attribute = el.Attributes[StringTable.zm(9187)];
                                // Only the two listed values are changed; all other field names
                                // are left as they are.
                                if (attribute.Value == StringTable.zm(4100))
                                {
                                    attribute.Value = StringTable.zm(6310);
                                }
                                else if (attribute.Value == StringTable.zm(4200))
                                {
                                    attribute.Value = StringTable.zm(6335);
                                }
                            }
                        }
                    }
                    // InnerXml drops the wrapper root, so the view receives only the elements
                    // inside it.
                    viewData = document2.DocumentElement.InnerXml;
                }
                spView.ViewData = viewData;
            }
            catch (Exception exception)
            {
                LogHelper.LogInfo(StringTable.zm(47081), new object[] { exception });
            }
        }

        /// <summary>
        /// Works only when AggregationsStatus equals the expected status string, ignoring case. A
        /// null status compares as unequal, so it goes to the else branch and is only logged. On a
        /// match, the normalised aggregations XML is parsed and given the VIEW field rewrite. The
        /// root's inner XML is stored and the status is set to that same string. There is no try
        /// block here, so parse failures reach the caller.
        /// </summary>
        private static void ApplyViewAggregations(Microsoft.SharePoint.SPView spView, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            string xml = null;
            LogHelper.LogInfo(StringTable.zm(47090), new object[0]);
            int num = string.Compare(spViewData.AggregationsStatus, StringTable.zm(47047), true);
            if (num == 0)
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xml = NormalizeXml(spViewData.Aggregations);
                xmlDoc.LoadXml(xml);
                if (spViewData.Source == Talnelio.Common.SPS2003Handler.SPViewSource.VIEW)
                {
                    System.Collections.Generic.List<System.Xml.XmlNode> allNodesByName = Talnelio.Common.XmlUtils.GetAllNodesByName(xmlDoc.DocumentElement, StringTable.zm(45473));
                    if (allNodesByName != null && allNodesByName.Count > 0)
                    {
                        foreach (System.Xml.XmlNode node in allNodesByName)
                        {
                            if (node.Attributes[StringTable.zm(9187)].Value == StringTable.zm(4100))
                            {
                                node.Attributes[StringTable.zm(9187)].Value = StringTable.zm(6310);
                            }
                            else if (node.Attributes[StringTable.zm(9187)].Value == StringTable.zm(4200))
                            {
                                node.Attributes[StringTable.zm(9187)].Value = StringTable.zm(6335);
                            }
                        }
                    }
                }
                LogHelper.LogInfo(StringTable.zm(47066), new object[] { xml });
                spView.Aggregations = xmlDoc.DocumentElement.InnerXml;
                spView.AggregationsStatus = StringTable.zm(47047);
            }
            else
            {
                LogHelper.LogInfo(StringTable.zm(46908), new object[0]);
            }
            LogHelper.LogInfo(StringTable.zm(46855), new object[0]);
        }

        private static void ApplyViewProperties(Microsoft.SharePoint.SPView spView, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            // Each property is written to the log buffer just before it is assigned. Because the
            // log is flushed in finally, a failing assignment still leaves a record of every
            // property up to and including the one that failed.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            try
            {
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46923), spViewData.DefaultViewForContentType);
                spView.DefaultViewForContentType = spViewData.DefaultViewForContentType;
                // Mobile settings are applied only when the view type matches this one string,
                // ignoring case. MobileDefaultView is set only if MobileView reads back as true
                // after the assignment.
                if (string.Compare(spViewData.Type, StringTable.zm(45086), true) == 0)
                {
                    stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46933), spViewData.MobileView);
                    spView.MobileView = spViewData.MobileView;
                    if (spView.MobileView)
                    {
                        stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46240), spViewData.MobileDefaultView);
                        spView.MobileDefaultView = spViewData.MobileDefaultView;
                    }
                }
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46258), spViewData.EditorModified);
                spView.EditorModified = spViewData.EditorModified;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46209), spViewData.IncludeRootFolder);
                spView.IncludeRootFolder = spViewData.IncludeRootFolder;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(8943), spViewData.Hidden);
                spView.Hidden = spViewData.Hidden;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46209), spViewData.IncludeRootFolder);
                spView.IncludeRootFolder = spViewData.IncludeRootFolder;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46277), spViewData.Paged);
                spView.Paged = spViewData.Paged;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46324), spViewData.RowLimitExceeded);
                spView.RowLimitExceeded = spViewData.RowLimitExceeded;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46227), spViewData.Formats);
                spView.Formats = spViewData.Formats;
                stringBuilder.AppendFormat(StringTable.zm(46945), StringTable.zm(46315), spViewData.OpenApplicationExtension);
                spView.OpenApplicationExtension = spViewData.OpenApplicationExtension;
            }
            finally
            {
                LogHelper.LogInfo(stringBuilder.ToString(), new object[0]);
            }
        }

        /// <summary>
        /// Sets the view's query from the normalised spViewData.Query. An empty result stores an
        /// empty string. Otherwise the query is parsed, the VIEW field rewrite is applied, and the
        /// root's inner XML is stored. The query is logged before assignment and read back from the
        /// view afterwards, so the second log shows what SharePoint kept.
        /// </summary>
        private static void ApplyViewQuery(Microsoft.SharePoint.SPView spView, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            string xml = spViewData.Query;
            xml = NormalizeXml(xml);
            string str2 = string.Empty;
            if (!string.IsNullOrEmpty(xml))
            {
                System.Xml.XmlDocument document2 = new System.Xml.XmlDocument();
                document2.LoadXml(xml);
                if (spViewData.Source == Talnelio.Common.SPS2003Handler.SPViewSource.VIEW)
                {
                    System.Collections.Generic.List<System.Xml.XmlNode> fieldRefs = Talnelio.Common.XmlUtils.GetAllNodesByName(document2.DocumentElement, StringTable.zm(45473));
                    if (fieldRefs != null && fieldRefs.Count > 0)
                    {
                        foreach (System.Xml.XmlNode fieldRef in fieldRefs)
                        {
                            if (fieldRef.Attributes[StringTable.zm(9187)].Value == StringTable.zm(4100))
                            {
                                fieldRef.Attributes[StringTable.zm(9187)].Value = StringTable.zm(6310);
                            }
                            else if (fieldRef.Attributes[StringTable.zm(9187)].Value == StringTable.zm(4200))
                            {
                                fieldRef.Attributes[StringTable.zm(9187)].Value = StringTable.zm(6335);
                            }
                        }
                    }
                }
                str2 = document2.DocumentElement.InnerXml;
            }
            LogHelper.LogInfo(StringTable.zm(46299), new object[] { str2 });
            spView.Query = str2;
            LogHelper.LogInfo(StringTable.zm(46114), new object[] { spView.Query });
        }

        /// <summary>
        /// Applies a web view style only to STYLE-sourced views with a non-null StyleId. Each
        /// style's numeric ID is turned into a string and compared to StyleId ignoring case, so a
        /// StyleId of "17" matches the style whose ID is 17. Every matching style is applied. If
        /// spWeb or its styles are null, or nothing matches, only a not-found message is logged.
        /// </summary>
        private static void ApplyViewStyle(Microsoft.SharePoint.SPWeb spWeb, Microsoft.SharePoint.SPView spView, Talnelio.Common.SPS2003Handler.SPHandlerView spViewData)
        {
            if (spViewData.Source != Talnelio.Common.SPS2003Handler.SPViewSource.STYLE)
            {
                return;
            }
            if (spViewData.StyleId == null)
            {
                return;
            }
            LogHelper.LogInfo(StringTable.zm(46111), new object[] { spViewData.StyleId, spViewData.Title });
            string item = spViewData.StyleId.ToLower();
            bool flag = false;
            if (spWeb != null && spWeb.ViewStyles != null)
            {
                foreach (Microsoft.SharePoint.SPViewStyle style in spWeb.ViewStyles)
                {
                    int id = style.ID;
                    if (string.Compare(id.ToString(), item, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        flag = true;
                        spView.ApplyStyle(style);
                    }
                }
            }
            if (!flag)
            {
                LogHelper.LogInfo(StringTable.zm(46197), new object[] { spViewData.StyleId, spViewData.Title });
            }
        }
    }
}
