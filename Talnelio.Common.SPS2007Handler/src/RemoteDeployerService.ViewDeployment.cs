/*
 * Copies list view definitions into an existing SharePoint list and reshapes that list's default
 * view. ApplyListViews opens the target web, skips some list types, optionally prunes the existing
 * views, then hands each view definition to DeployView and saves the list. DeployView matches each
 * source field name to a field on the target list through a chain of fallback lookups. It builds
 * view XML from the matched definition, clones it into a real view, then layers on properties,
 * query, aggregations, data, style and content type before saving. AddPropertiesToDefaultView
 * works apart from the others: it drops unmatched columns from the default view and then appends
 * requested properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using System.Xml;
using System.ServiceModel.Activation;
using System.Collections.Specialized;
using System.Net.Security;
using Microsoft.SharePoint.Workflow;
using Talnelio.Common.SPS2003Handler;
using System.Web;
using System.DirectoryServices;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Returns true on every path that does not throw. A missing list or a failure to open the
        /// web propagates, but a failing individual view is only logged.
        /// </summary>
        private static Boolean ApplyListViews(String descWebUrl, Guid descListId, Talnelio.Common.SPS2003Handler.SPHandlerViewCollection views, Talnelio.Common.SPS2003Handler.ListHandleViews response)
        {
            // This mode returns before any SharePoint object is opened, so the finally block below
            // is never reached.
            if (Talnelio.Common.SPS2003Handler.ListHandleViews.NewVersion == response)
                return true;

            // Declared before the try so the finally block can reach it and dispose it on every
            // exit, including the early returns.
            SPWeb desWeb = null;
            try
            {
                LogHelper.LogMessage(ResourceStrings.wd(1370), new object[0]);
                LogHelper.LogMessage(ResourceStrings.wd(1336), new object[] { descListId, descWebUrl, views.Count, response.ToString() });
                SPList sPList = null;

                desWeb = SharePointHelper.OpenWeb(descWebUrl);
                sPList = desWeb.Lists[descListId];
                if (sPList == null)
                    throw new NullReferenceException(string.Format(ResourceStrings.wd(22874), descListId, descWebUrl));

                // Only the first view's Source decides this for the whole collection, and an empty
                // collection gives false.
                bool IsAListViewWebpartListItemOrDataSource = ((views.Count > 0) && (views[0].Source == Talnelio.Common.SPS2003Handler.SPViewSource.ListItem));
                // Because the flag is only ever set to true further down, the list always ends up
                // shown on quick launch whatever its earlier state.
                bool origListOnQuickLaunch = sPList.OnQuickLaunch;

                // Discussion boards are skipped only for ListItem-sourced views, while surveys are
                // skipped for any source. These returns leave the list without an Update call.
                if (IsAListViewWebpartListItemOrDataSource && sPList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(1740), new object[0]);
                    return true;
                }
                else if (sPList.BaseTemplate == SPListTemplateType.Survey)
                {
                    LogHelper.LogMessage(ResourceStrings.wd(1693), new object[0]);
                    return true;
                }
                else if (response == Talnelio.Common.SPS2003Handler.ListHandleViews.NewByVersion)
                {
                    // Non-ListItem collections, including an empty one, pass true here. Pruning
                    // runs only in NewByVersion mode and always before any view is deployed.
                    bool hideTheMainList = !IsAListViewWebpartListItemOrDataSource;

                    PruneListViews(sPList, hideTheMainList);
                }

                // create SPQuery view in SP
                foreach (Talnelio.Common.SPS2003Handler.SPHandlerView viewStructure in views)
                {
                    // Each view gets its own try, so one failing definition is logged with its
                    // title and the remaining views still deploy.
                    try
                    {
                        DeployView(desWeb, sPList, viewStructure);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage(String.Format(ResourceStrings.wd(1572), viewStructure.Title), new object[] { ex });
                    }
                }

                //List OnQuickLaunch Change
                if ((!origListOnQuickLaunch))
                {
                    sPList.OnQuickLaunch = true;
                }
                // Runs even when nothing changed, saving the quick-launch setting together with
                // any pending list changes.
                sPList.Update();
                return true;
            }
            finally { SharePointHelper.DisposeWebAndSite(desWeb); }
        }

        /// <summary>
        /// Works in two phases that are saved separately. First it keeps only the default view's
        /// columns that resolve to list fields. Then it appends each requested property not already
        /// shown. Any exception is logged and rethrown to the caller as a
        /// FaultException&lt;ExceptionDetail&gt; carrying the original message.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, Talnelio.Common.SPS2003Handler.SPHandlerViewCollection spHandlerViewCollection)
        {
            try
            {
                LogHelper.LogMessage(ResourceStrings.wd(1540), new object[0]);
                LogHelper.LogMessage(ResourceStrings.wd(2028), new object[] { siteUrl, listId, propsOrigName.Count });
                using (SPWeb web = SharePointHelper.OpenWeb(siteUrl))
                {
                    SPList list = web.Lists[listId];
                    if (list == null)
                        throw new NullReferenceException(string.Format(ResourceStrings.wd(22874), listId, siteUrl));

                    SPView defaultView = list.DefaultView;
                    // The capacity is only a sizing hint; the list holds the resolved internal
                    // names in the view's original column order.
                    List<string> validFieldNames = new List<string>(defaultView.ViewFields.Count);

                    for (int i = 0; i < defaultView.ViewFields.Count; i++)
                    {
                        SPField field = null;
                        string fieldName = defaultView.ViewFields[i];
                        // The lookups go from most to least exact: the raw name, the name after a
                        // regex rewrite with the GroupToLower callback, the XML-encoded form, and
                        // finally a case-insensitive scan. The name stays rewritten for every
                        // later fallback.
                        try
                        {
                            field = list.Fields.GetFieldByInternalName(fieldName);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                fieldName = Regex.Replace(fieldName, ResourceStrings.wd(25586), CallbackCache.Instance.GroupToLower);
                                field = list.Fields.GetFieldByInternalName(fieldName);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // XmlConvert.EncodeName escapes characters that are not valid
                                    // in XML names, so "Due Date" is tried as "Due_x0020_Date".
                                    field = list.Fields.GetFieldByInternalName(XmlConvert.EncodeName(fieldName));
                                }
                                catch
                                {
                                    LogHelper.LogMessage(ResourceStrings.wd(1978), new object[] { fieldName });
                                    // try to find it ignoring case
                                    try
                                    {
                                        // An exact-case StaticName match is skipped because an
                                        // exact lookup already failed. The first match that
                                        // differs only by case wins, and if none matches the field
                                        // stays null and the column is dropped.
                                        foreach (SPField f in list.Fields)
                                        {
                                            if (f.StaticName.Equals(fieldName))
                                                continue;
                                            if (f.StaticName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                field = list.Fields.GetFieldByInternalName(f.StaticName);
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.LogMessage(ResourceStrings.wd(1878), new object[] { fieldName, ex });
                                        // An exception during the scan drops the column, the same
                                        // outcome as finding no match.
                                        continue;
                                    }
                                }
                            }
                        }
                        // Stores the list's own InternalName, so a column matched
                        // case-insensitively is re-added under the list's spelling.
                        if (field != null)
                            validFieldNames.Add(field.InternalName);
                    }

                    // When no column resolves, the view is left untouched instead of being
                    // emptied.
                    if (validFieldNames.Count > 0)
                    {
                        // Clearing and re-adding removes the unresolvable columns while keeping
                        // the order of the ones that resolved.
                        defaultView.ViewFields.DeleteAll();
                        foreach (string validFieldName in validFieldNames)
                        {
                            defaultView.ViewFields.Add(validFieldName);
                        }
                        defaultView.Update();
                    }

                    foreach (string propOrigName in propsOrigName)
                    {
                        // The regex is the same as in the fallback above, but here it uses the
                        // GroupToLowerB callback, so the rewrite can differ from the one applied
                        // to view columns.
                        string propName = Regex.Replace(propOrigName, ResourceStrings.wd(25586), CallbackCache.Instance.GroupToLowerB);
                        SPField propField;
                        // Falls back to a display-name lookup when no field has this internal
                        // name; when neither matches, that indexer throws and the property is
                        // skipped.
                        if (list.Fields.ContainsField(propName))
                            propField = list.Fields.GetFieldByInternalName(propName);
                        else
                        {
                            try
                            {
                                propField = list.Fields[propName];
                            }
                            catch (ArgumentException)
                            {
                                // Only ArgumentException is absorbed; any other exception escapes
                                // to the outer catch and fails the whole call.
                                propField = null;
                            }
                        }

                        if (propField != null)
                        {
                            // The Exists check keeps a property that is already a column from
                            // being added a second time.
                            if (!defaultView.ViewFields.Exists(propField.InternalName))
                                defaultView.ViewFields.Add(propField);
                        }
                    }
                    // Saves the appended properties; the earlier Update only saved the cleanup
                    // pass.
                    defaultView.Update();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(1841), new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Creates one view on the list from a definition, or returns early without creating
        /// anything. That happens when IsCustomView or IsDeployableView matches, or when a view
        /// with the same title already exists. The passed definition is changed in place through
        /// ReplaceField before the XML is built.
        /// </summary>
        private static void DeployView(SPWeb spWeb, SPList spList, Talnelio.Common.SPS2003Handler.SPHandlerView svs)
        {
            LogHelper.LogMessage(ResourceStrings.wd(6382), new object[] { svs.Title, svs.BaseViewID });

            if (IsCustomView(svs))
            {
                LogHelper.LogMessage(ResourceStrings.wd(6318), new object[] { svs.Title });
                return;
            }

            if (IsDeployableView(svs))
            {
                LogHelper.LogMessage(ResourceStrings.wd(6257), new object[] { svs.Title });
                return;
            }

            //Try To Get SPView By Title
            string infoMessage = svs.Title;
            // A title that is not found makes the indexer throw. That exception is only logged, so
            // deployment goes on as if no view existed.
            try
            {
                if (null != spList.Views[infoMessage])
                {
                    LogHelper.LogMessage(ResourceStrings.wd(6148), new object[] { infoMessage });
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(ResourceStrings.wd(6594), new object[] { infoMessage });
            }

            // Two rename maps are kept. chgColName holds case-only matches and is applied to the
            // generated XML. spvFldsOrigName holds alias or encoding renames and is applied to the
            // definition before the XML is built.
            Dictionary<string, string> chgColName = new Dictionary<string, string>();
            // Holds each resolved name once; only its count is used, in a log entry further down.
            StringCollection valdViewFlds = new StringCollection();

            LogHelper.LogMessage(ResourceStrings.wd(6574), new object[] { svs.ViewFields.Count });

            Dictionary<string, String> spvFldsOrigName = new Dictionary<string, String>();

            foreach (string viewFieldName in svs.ViewFields)
            {
                SPField spFld = null;
                string confirmedViewFieldName = viewFieldName;

                //Try To Change Views View Fields Names
                if (svs.Source == Talnelio.Common.SPS2003Handler.SPViewSource.ListItem)
                {
                    if (viewFieldName == ResourceStrings.wd(6556) || viewFieldName == ResourceStrings.wd(32218))
                    {
                        confirmedViewFieldName = ResourceStrings.wd(25745);
                    }
                    else if (viewFieldName == ResourceStrings.wd(6498) || viewFieldName == ResourceStrings.wd(32182))
                    {
                        confirmedViewFieldName = ResourceStrings.wd(25754);
                    }
                    else if (viewFieldName == ResourceStrings.wd(6519))
                    {
                        confirmedViewFieldName = ResourceStrings.wd(6467);
                    }
                }

                //Try To Get Views SPField
                try
                {
                    spFld = spList.Fields.GetFieldByInternalName(confirmedViewFieldName);
                    // A rename is recorded only when the names differ by more than letter case.
                    // Assigning through the indexer lets a repeated source name overwrite its
                    // entry instead of throwing.
                    if (0 != string.Compare(viewFieldName, confirmedViewFieldName, true))
                    {
                        spvFldsOrigName[viewFieldName] = confirmedViewFieldName;
                    }
                }
                catch (Exception ex1)
                {
                    try
                    {
                        // The encoded form replaces the working name, so it is also what gets
                        // recorded and collected when this lookup succeeds.
                        confirmedViewFieldName = XmlConvert.EncodeName(confirmedViewFieldName);
                        spFld = spList.Fields.GetFieldByInternalName(confirmedViewFieldName);
                        if (0 != string.Compare(viewFieldName, confirmedViewFieldName, true))
                        {
                            spvFldsOrigName[viewFieldName] = confirmedViewFieldName;
                        }
                    }
                    catch
                    {
                        LogHelper.LogMessage(ResourceStrings.wd(1978), new object[] { viewFieldName });
                        // try to find it ignoring case
                        try
                        {
                            // The case-insensitive scan uses the original source name, not the
                            // mapped or encoded one.
                            foreach (SPField f in spList.Fields)
                            {
                                if (f.StaticName.Equals(viewFieldName))
                                    continue;
                                if (f.StaticName.Equals(viewFieldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    spFld = spList.Fields.GetFieldByInternalName(f.StaticName);
                                    // remember name substitution
                                    chgColName.Add(viewFieldName, f.StaticName);
                                    LogHelper.LogMessage(ResourceStrings.wd(6480), new object[] { viewFieldName, f.StaticName });
                                    break;
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            // Logs every internal name on the list together with the first lookup
                            // failure to help diagnosis, then skips this column.
                            LogHelper.LogMessage(ResourceStrings.wd(6423), new object[] { viewFieldName, ex2 });
                            StringBuilder sb = new StringBuilder();
                            foreach (SPField f in spList.Fields)
                            {
                                sb.AppendLine(f.InternalName);
                            }

                            string availableFields = sb.ToString();
                            LogHelper.LogMessage(ResourceStrings.wd(6853), new object[] { spList.Title, spList.RootFolder.Url, availableFields, ex1 });
                            continue;
                        }
                    }
                }
                if (spFld != null)
                {
                    if (!valdViewFlds.Contains(confirmedViewFieldName))
                        valdViewFlds.Add(confirmedViewFieldName);
                }
            }

            // Applied before BuildViewXml so the generated XML already uses the target list's
            // names.
            foreach (KeyValuePair<string, string> replacedField in spvFldsOrigName)
            {
                svs.ReplaceField(replacedField.Key, replacedField.Value);
            }

            LogHelper.LogMessage(ResourceStrings.wd(6818), new object[] { valdViewFlds.Count });

            XmlDocument xmlSchema;
            SPView newView = null;
            xmlSchema = BuildViewXml(spList, svs);
            // The XML is loaded into a separate document, matching attribute values on the
            // selected nodes' children are renamed, and the result is copied back through
            // InnerXml. Names without an entry are left as they are.
            if (chgColName.Count > 0)
            {
                XmlDocument xmlSchemaDocument = new XmlDocument();
                xmlSchemaDocument.LoadXml(xmlSchema.InnerXml);
                foreach (XmlNode xn in xmlSchemaDocument.SelectNodes(ResourceStrings.wd(6794)))
                {
                    for (int i = 0; i < xn.ChildNodes.Count; i++)
                    {
                        string oldName = xn.ChildNodes[i].Attributes[ResourceStrings.wd(27227)].Value;
                        string newName;
                        if (chgColName.TryGetValue(oldName, out newName))
                        {
                            xn.ChildNodes[i].Attributes[ResourceStrings.wd(27227)].Value = newName;
                        }
                    }
                }
                xmlSchema.InnerXml = xmlSchemaDocument.InnerXml;
            }
            if (xmlSchema != null)
            {
                SPView tmpView = new SPView(spList, xmlSchema);
                // Takes the Url text after the last '/'. For example, "Lists/Tasks/Late.aspx"
                // gives "Late.aspx", which is then cut at the first occurrence of the configured
                // suffix.
                string viewUrl = svs.Url.Substring(svs.Url.LastIndexOf('/') + 1);
                int suffixIndex = viewUrl.IndexOf(ResourceStrings.wd(2100));
                if (suffixIndex != -1)
                    viewUrl = viewUrl.Substring(0, suffixIndex);
                // The temporary view only serves as a template. Clone creates the real view under
                // the URL-derived name with the source row limit, paging and default flags, so the
                // title is set afterwards to restore the source title.
                newView = tmpView.Clone(viewUrl, svs.RowLimit, svs.Paged, svs.DefaultView);
                newView.Title = infoMessage;
            }
            // Gathers the new view's main settings into one log entry before the remaining
            // settings are applied.
            StringBuilder baseStr = new StringBuilder();
            baseStr.AppendFormat(ResourceStrings.wd(6811),
                 newView.Title,
                 newView.Query,
                 newView.RowLimit,
                 newView.Paged,
                 newView.DefaultView,
                 newView.Type,
                 newView.PersonalView);
            if (newView.ViewFields != null && newView.ViewFields.Count > 0)
            {
                baseStr.AppendFormat(ResourceStrings.wd(7118), newView.Title, newView.ViewFields.Count);
            }
            if (newView.DefaultView)
            {
                baseStr.AppendFormat(ResourceStrings.wd(7087), newView.Title);
                baseStr.AppendFormat(ResourceStrings.wd(7025),
                    (spList.DefaultView != null) ? spList.DefaultView.Title : ResourceStrings.wd(6997));
            }
            baseStr.AppendFormat(ResourceStrings.wd(6945), newView.Title);
            //Log base info
            LogHelper.LogMessage(baseStr.ToString(), new object[0]);

            // These calls run in a fixed order on the unsaved view, and all their changes are
            // saved together by the Update below.
            ApplyViewProperties(newView, svs);
            ApplyQuery(newView, svs);
            ApplyAggregations(newView, svs);
            ApplyViewData(newView, svs);
            ApplyViewStyle(spWeb, newView, svs);

            // Tries the content type by id first. When the list has content types and the id is
            // not found, it tries the definition's content type name, and if that is found its id
            // replaces the source id. When neither is found, the source id is still assigned.
            if (!string.IsNullOrEmpty(svs.ContentTypeId))
            {
                LogHelper.LogMessage(ResourceStrings.wd(6923), new object[] { string.Empty, svs.ContentTypeId });
                SPContentTypeId ctId = new SPContentTypeId(svs.ContentTypeId);
                if (spList.ContentTypes.Count > 0)
                {
                    SPContentType spType = spList.ContentTypes[ctId];
                    if (null == spType)
                    {
                        if (!string.IsNullOrEmpty(svs.ContentTypeName))
                        {
                            spType = spList.ContentTypes[svs.ContentTypeName];
                            if (null != spType)
                            {
                                ctId = spType.Id;
                            }
                        }
                    }
                }
                if (ctId != SPContentTypeId.Empty)
                {
                    newView.ContentTypeId = ctId;
                }
            }

            LogHelper.LogMessage(ResourceStrings.wd(7414), new object[] { newView.Title });
            LogHelper.LogMessage(ResourceStrings.wd(7349), new object[] { newView.Title });

            // Saves the view first; the recurrence adjustment and the Links-list flag change both
            // run against the saved view.
            newView.Update();
            SharePointHelper.FixCalendarRecurrence(newView);
            LogHelper.LogMessage(ResourceStrings.wd(7383), new object[] { newView.Title });

            if (spList.BaseTemplate == SPListTemplateType.Links)
            {
                // Only for Links lists, passes the web URL, list id, new view URL and the
                // definition's OrderedView flag to the IUtilities implementation resolved through
                // GetIOC.
                DataUtils.GetIOC<IUtilities>().ModifyViewFlags(spWeb.Url, spList.ID, newView.Url, svs.OrderedView);
            }

        }

        /// <summary>
        /// True only for ListItem-sourced views that pass every test. The type must match
        /// case-insensitively, the base view id must match exactly, and the view must be read-only
        /// with a recurrence rowset. Its query must also contain the configured fragment.
        /// DeployView skips any view for which this returns true.
        /// </summary>
        private static bool IsCustomView(Talnelio.Common.SPS2003Handler.SPHandlerView svs)
        {
            Talnelio.Common.SPS2003Handler.SPViewSource sps = svs.Source;
            switch (sps)
            {
                case Talnelio.Common.SPS2003Handler.SPViewSource.ListItem:

                    if (0 != string.Compare(svs.Type, ResourceStrings.wd(7298), true))
                        return false;
                    if (svs.BaseViewID != ResourceStrings.wd(1476))
                        return false;
                    if (!svs.ReadOnlyView)
                        return false;
                    if (!svs.RecurrenceRowset)
                        return false;
                    // A null or empty query fails the test, the same as a query lacking the
                    // fragment.
                    if (string.IsNullOrEmpty(svs.Query) || (-1 == svs.Query.IndexOf(ResourceStrings.wd(7311))))
                        return false;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs the same tests as IsCustomView except that the source must be DataSource and
        /// RecurrenceRowset must be false. DeployView also skips any view for which this returns
        /// true.
        /// </summary>
        private static bool IsDeployableView(Talnelio.Common.SPS2003Handler.SPHandlerView svs)
        {
            Talnelio.Common.SPS2003Handler.SPViewSource sps = svs.Source;
            switch (sps)
            {
                case Talnelio.Common.SPS2003Handler.SPViewSource.DataSource:

                    if (0 != string.Compare(svs.Type, ResourceStrings.wd(7298), true))
                        return false;
                    if (svs.BaseViewID != ResourceStrings.wd(1476))
                        return false;
                    if (!svs.ReadOnlyView)
                        return false;
                    if (svs.RecurrenceRowset)
                        return false;
                    if (string.IsNullOrEmpty(svs.Query) || (-1 == svs.Query.IndexOf(ResourceStrings.wd(7311))))
                        return false;
                    return true;
                default:
                    return false;
            }
        }
    }
}
