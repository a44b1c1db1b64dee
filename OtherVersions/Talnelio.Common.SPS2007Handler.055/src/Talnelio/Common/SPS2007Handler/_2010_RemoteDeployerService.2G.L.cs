/*
 * Turns an SPHandlerView description into SharePoint view XML and applies its stored settings to
 * an existing SPView. BuildViewXml creates a view element with url, title, type and scope
 * attributes, a calendar child for calendar views, and a fields element from BuildFieldElement,
 * then reloads it as the document root. The remaining methods each copy one area onto the target
 * view: view data, aggregations, query, flags and style. The XML areas are parsed without an
 * external resolver. For SpMdvVarWithDispFinal sources, two specific field-name values are
 * rewritten before the root's inner XML is stored. The target SPView's Update method is never
 * called here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using TransformUtils;
using Talnelio.Common;
using Talnelio.Common.Deployment;
using Talnelio.Common.SPOMigration;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using global::Talnelio.Common.License;
    using global::Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using System.ServiceModel;
    using System.Web;
    using System.Security.Principal; 
    using Newtonsoft.Json;
    using System.Collections;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region SPViews
        /// <summary>
        /// Builds a fields element in doc holding one child per distinct field name of the view, in
        /// first-seen order. Each child gets the name attribute plus rebuilt copies of that field's
        /// extra attributes. On any exception the view title and error are logged and null is
        /// returned, so partial results are dropped.
        /// </summary>
        static private XmlNode BuildFieldElement(XmlDocument doc, SPHandlerView view)
        {
            XmlAttribute Attr;
            XmlAttribute Attr2;
            System.Collections.Generic.List<XmlAttribute> ExtraAttributesOfField;

            XmlNode FieldsNode = doc.CreateElement(StringResolver.GetString(41882));
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(41967), new object[] { view.Title });
                // Tracks names already emitted. A repeated entry such as ["A","B","A"] produces
                // only two children. Lookup is case-sensitive for string keys.
                Hashtable handledFields = new Hashtable();
                foreach (string FieldName in view.ViewFields)
                {
                    if (!handledFields.ContainsKey(FieldName))
                    {
                        XmlNode newNode;
                        newNode = doc.CreateElement(StringResolver.GetString(41950));

                        Attr = doc.CreateAttribute(StringResolver.GetString(12805));

                        Attr.Value = FieldName;
                        newNode.Attributes.Append(Attr);

                        ExtraAttributesOfField = view.GetExtraAttributesOfField(FieldName);

                        if (ExtraAttributesOfField.Count > 0)
                        {
                            foreach (XmlAttribute item in ExtraAttributesOfField)
                            {
                                // The attribute is rebuilt in doc because XmlAttribute instances
                                // cannot be appended across documents.
                                Attr2 = doc.CreateAttribute((string)item.Name);
                                Attr2.Value = (string)item.Value;
                                newNode.Attributes.Append(Attr2);
                            }
                        }
                        FieldsNode.AppendChild(newNode);                     
                        handledFields[FieldName] = true;
                    }
                }
                return FieldsNode;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(40997), new object[] { view.Title, ex });
                return null;
            }
        }

        /// <summary>
        /// Creates a fresh XmlDocument holding a single view element for list and view. Attribute
        /// order is url, title, type, scope, followed by an optional calendar child and then the
        /// fields element.
        /// </summary>
        static private XmlDocument BuildViewXml(SPList list, SPHandlerView view)
        {

            XmlAttribute Attr = null;
            XmlAttribute Attr2 = null;

            SPViewCollection.SPViewType ViewTypeEnum = SPViewCollection.SPViewType.Html;
            string strFirstScope = null;
            string strSecondScope = null;
            string strThirdScope = null;


            XmlDocument doc = new XmlDocument();

            XmlNode viewNode = doc.CreateElement(StringResolver.GetString(40989));

            // RRUrl is the absolute root folder URL of the list, to which the view's page name is
            // joined.
            string RRUrl = BuildAbsoluteUrl(list.ParentWeb, list.RootFolder.Url);
            Attr2 = doc.CreateAttribute(StringResolver.GetString(40984));
            // If view.Url has a slash, the text from the last slash on is appended. For example,
            // "a/b/View.aspx" gives RRUrl + "/View.aspx". Otherwise a resolved string goes between
            // RRUrl and the full view.Url.
            int i = view.Url.LastIndexOf('/');

            if (i > -1)
            {
                Attr2.Value = RRUrl + view.Url.Substring(i);
            }
            else
            {
                Attr2.Value = RRUrl + StringResolver.GetString(12761) + view.Url;
            }
            viewNode.Attributes.Append(Attr2);

            // create title attr
            Attr = doc.CreateAttribute(StringResolver.GetString(12821));
            Attr.Value = view.Title;
            viewNode.Attributes.Append(Attr);

            // create type attr
            Attr = doc.CreateAttribute(StringResolver.GetString(8260));
            ViewTypeEnum = SPViewCollection.SPViewType.Html;
            // An empty Type, or text neither parse accepts, leaves the type as Html.
            if (!string.IsNullOrEmpty(view.Type))
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(41060), new object[] { view.Type });
                try
                {
                    // Case-insensitive name parse. Numeric text like "1" also succeeds, since
                    // Enum.Parse accepts underlying values.
                    ViewTypeEnum = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type, true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(41029), new object[] { view.Type, ex });
                    try
                    {
                        // Fallback parse of the lower-cased text, case-sensitive. Failure is only
                        // logged.
                        ViewTypeEnum = (SPViewCollection.SPViewType)Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type.ToLower());
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(41053), new object[] { view.Type, ex2 });
                    }
                }
            }
            Attr.Value = SPViewCollection.SPViewTypeToString(ViewTypeEnum);

            viewNode.Attributes.Append(Attr);

            // Overwrites the already appended type attribute. ViewTypeEnum keeps the parsed value,
            // so the calendar test below ignores this override.
            if (view.RecurrenceRowset == true && view.Source == SPViewSource.SpMdvVarWithDispFinal)
                Attr.Value = SPViewCollection.SPViewTypeToString(SPViewCollection.SPViewType.Recurrence);

            // create scope attr
            Attr = doc.CreateAttribute(StringResolver.GetString(41098));
            Attr.Value = view.Scope.ToString();
            viewNode.Attributes.Append(Attr);

            // For calendar views, all three placeholders get one resolved string, and then one is
            // swapped for another by CalanderViewScope: Day the first, Week the second, anything
            // else the third. The result of format 41113 becomes the calendar child's markup.
            if (ViewTypeEnum == SPViewCollection.SPViewType.Calendar)
            {
                strFirstScope = StringResolver.GetString(41108);
                strThirdScope = StringResolver.GetString(41108);
                strSecondScope = StringResolver.GetString(41108);

                if (view.CalanderViewScope == SPCalanderViewScope.Day)
                    strFirstScope = StringResolver.GetString(41118);
                else if (view.CalanderViewScope == SPCalanderViewScope.Week)
                    strSecondScope = StringResolver.GetString(41118);
                else
                    strThirdScope = StringResolver.GetString(41118);

                string calendarXml = string.Format(StringResolver.GetString(41113), strFirstScope, strSecondScope, strThirdScope);
                XmlNode calendarNode = doc.CreateElement(StringResolver.GetString(22631));
                // InnerXml parses the formatted string, so a malformed fragment throws here.
                calendarNode.InnerXml = calendarXml;
                viewNode.AppendChild(calendarNode);
            }

            // The fields element is built from the same doc, so no import is needed before
            // appending.
            XmlNode fieldsNode = BuildFieldElement(doc, view);
            viewNode.AppendChild(fieldsNode);

            // append string to doc
            doc.LoadXml(viewNode.OuterXml);
            
            // LoadXml above replaced the document's contents with a parsed copy of viewNode's
            // markup. The root returned is that copy.
            return doc;
        }

        /// <summary>
        /// Sets newView.ViewData from the source's ViewData, using an empty string when the source
        /// has none. The stored text needs one root element, and only its inner XML is kept. Errors
        /// are logged and not rethrown, so a failure leaves the existing ViewData in place.
        /// </summary>
        static private void UpdateViewData(SPView newView, SPHandlerView view)
        {
            XmlDocument Doc = null;

            string viewDataEdit = view.ViewData;

            string NewViewData = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(viewDataEdit))
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(42545), new object[] { viewDataEdit });

                    Doc = new XmlDocument();
                    // Without a resolver, DTDs and external entities referenced by the stored text
                    // are not fetched.
                    Doc.XmlResolver = null;
                    Doc.LoadXml(viewDataEdit);

                    if (view.Source == SPViewSource.SpMdvVarWithDispFinal)
                    {
                        List<XmlNode> Fields = XmlUtils.GetAllNodesByName(Doc.DocumentElement, StringResolver.GetString(41950));
                        if (Fields != null && Fields.Count > 0)
                        {
                            foreach (XmlNode field in Fields)
                            {
                                // Two exact name values are each mapped to a replacement, and
                                // other names stay unchanged. A node missing the name attribute
                                // throws on Value, which the catch logs.
                                if (field.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(940))
                                    field.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15050);
                                else if (field.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(952))
                                    field.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15057);
                            }
                        }
                    }

                    // "<R><A/></R>" becomes "<A />": the outer element is removed.
                    NewViewData = Doc.DocumentElement.InnerXml;
                }
                // An absent source value reaches here as the empty string, clearing ViewData.
                newView.ViewData = NewViewData;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(42518), new object[] { ex });
            }
        }

        /// <summary>
        /// Runs only when the source AggregationsStatus matches a resolved string without regard to
        /// case. Otherwise only log entries are written and newView is untouched. The aggregation
        /// text is normalized, parsed and rewritten for SpMdvVarWithDispFinal sources. Then its
        /// inner XML and the same status string are set on newView. Exceptions are not caught here
        /// and propagate to the caller.
        /// </summary>
        static private void UpdateAggregations(SPView newView, SPHandlerView view)
        {
            string NewAggregations = null;
            LogHelper.WriteInfoLog(StringResolver.GetString(42605), new object[0]);

            if (string.Compare(view.AggregationsStatus, StringResolver.GetString(42616), true) == 0)
            {
                XmlDocument viewAggDoc = new XmlDocument();
                viewAggDoc.XmlResolver = null;
                string oldAggregations = view.Aggregations;
                // Both the parse and the later log use this normalized text.
                NewAggregations = NormalizeXmlNamespace(oldAggregations);
                viewAggDoc.LoadXml(NewAggregations);

                if (view.Source == SPViewSource.SpMdvVarWithDispFinal)
                {
                    List<XmlNode> Names = XmlUtils.GetAllNodesByName(viewAggDoc.DocumentElement, StringResolver.GetString(41950));
                    if (Names != null && Names.Count > 0)
                    {
                        foreach (XmlNode node in Names)
                        {
                            if (node.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(940))
                                node.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15050);
                            else if (node.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(952))
                                node.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15057);
                        }
                    }
                }

                LogHelper.WriteInfoLog(StringResolver.GetString(42565), new object[] { NewAggregations });
                // As in the other Update methods, only the root's children are stored.
                newView.Aggregations = viewAggDoc.DocumentElement.InnerXml;
                newView.AggregationsStatus = StringResolver.GetString(42616);
            }
            else
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(42659), new object[0]);
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(42680), new object[0]);
        }
        /// <summary>
        /// Copies a set of settings from view to newView, adding a formatted log entry before each
        /// assignment. The mobile flags apply only when view.Type equals a resolved string ignoring
        /// case. MobileDefaultView is copied only when MobileView ends up true.
        /// </summary>
        private static void ApplyViewSettings(SPView newView, SPHandlerView view)
        {

            StringBuilder log = new StringBuilder();
            try
            {
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42740), view.DefaultViewForContentType);
                newView.DefaultViewForContentType = view.DefaultViewForContentType;

                if (string.Compare(view.Type, StringResolver.GetString(41857), true) == 0)
                {
                    log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42698), view.MobileView);
                    newView.MobileView = view.MobileView;
                    // Tests the value just assigned to newView, not the source.
                    if (newView.MobileView == true)
                    {
                        log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42719), view.MobileDefaultView);
                        newView.MobileDefaultView = view.MobileDefaultView;
                    }
                }
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42797), view.EditorModified);
                newView.EditorModified = view.EditorModified;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42814), view.IncludeRootFolder);
                newView.IncludeRootFolder = view.IncludeRootFolder;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(11577), view.Hidden);
                newView.Hidden = view.Hidden;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42814), view.IncludeRootFolder);
                newView.IncludeRootFolder = view.IncludeRootFolder;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42772), view.Paged);
                newView.Paged = view.Paged;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42869), view.RowLimitExceeded);
                newView.RowLimitExceeded = view.RowLimitExceeded;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42764), view.Formats);
                newView.Formats = view.Formats;
                log.AppendFormat(StringResolver.GetString(42654), StringResolver.GetString(42782), view.OpenApplicationExtension);
                newView.OpenApplicationExtension = view.OpenApplicationExtension;
            }
            finally
            {
                // The finally block writes the collected entries even if an assignment throws,
                // showing how far copying got. The exception is still propagated.
                LogHelper.WriteInfoLog(log.ToString(), new object[0]);
            }
        }
        /// <summary>
        /// Sets newView.Query from the source query after namespace normalization. For
        /// SpMdvVarWithDispFinal sources the same two field-name rewrites are applied. An empty
        /// normalized query produces an empty Query. Otherwise the inner XML of the single root is
        /// used. Parse errors propagate.
        /// </summary>
        private static void UpdateQuery(SPView newView, SPHandlerView view)
        {
            string viewQueryEdit = view.Query;
            string NewViewQuery;
            NewViewQuery = NormalizeXmlNamespace(viewQueryEdit);

            string NewFixedQuery = string.Empty;
            if (string.IsNullOrEmpty(NewViewQuery) == false)
            {
                XmlDocument Doc = new XmlDocument();
                Doc.XmlResolver = null;
                Doc.LoadXml(NewViewQuery);

                if (view.Source == SPViewSource.SpMdvVarWithDispFinal)
                {
                    List<XmlNode> foundNodes = XmlUtils.GetAllNodesByName(Doc.DocumentElement, StringResolver.GetString(41950));

                    if (foundNodes != null && foundNodes.Count > 0)
                    {
                        foreach (XmlNode node in foundNodes)
                        {
                            if (node.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(940))
                                node.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15050);
                            else if (node.Attributes[StringResolver.GetString(12805)].Value == StringResolver.GetString(952))
                                node.Attributes[StringResolver.GetString(12805)].Value = StringResolver.GetString(15057);
                        }
                    }
                }
                NewFixedQuery = Doc.DocumentElement.InnerXml;
            }

            LogHelper.WriteInfoLog(StringResolver.GetString(42820), new object[] { NewFixedQuery });

            newView.Query = NewFixedQuery;
            // Logs the value read back from newView after assignment, not the local string.
            LogHelper.WriteInfoLog(StringResolver.GetString(42845), new object[] { newView.Query });
        }
        /// <summary>
        /// Only views with Source OOB_INPLACE_SEARCH and a non-null StyleId are handled. Others
        /// return silently. Every entry of dstWeb.ViewStyles whose ID text matches StyleId,
        /// ignoring case, is applied to dstView. A null dstWeb or ViewStyles, or no match, leads to
        /// a not-found log entry.
        /// </summary>
        private static void ApplyViewStyle(SPWeb dstWeb, SPView dstView, SPHandlerView view)
        {
            if (view.Source != SPViewSource.OOB_INPLACE_SEARCH)
                return;

            if (view.StyleId == null)
                return;

            LogHelper.WriteInfoLog(StringResolver.GetString(42880), new object[] { view.StyleId, view.Title });

            bool success = false;
            if (dstWeb != null)
            {
                if (dstWeb.ViewStyles != null)
                {
                    string styleId = view.StyleId.ToLower();
                    foreach (SPViewStyle viewStyle in dstWeb.ViewStyles)
                    {
                        // Matching compares text, so "7" matches a style whose ID prints as 7,
                        // while "07" does not.
                        if (string.Compare(viewStyle.ID.ToString(), styleId, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            success = true;
                            // There is no break, so all matching styles are applied in turn.
                            dstView.ApplyStyle(viewStyle);
                        }
                    }
                }
            }
            // Stays false when the web or its styles are null or no ID matched.
            if (!success)
                LogHelper.WriteInfoLog(StringResolver.GetString(42986), new object[] { view.StyleId, view.Title });
        }
        #endregion
    }
}
