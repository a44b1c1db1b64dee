/*
 * Copies list view definitions onto a SharePoint list and fixes default view fields by matching
 * each incoming field name to a field that exists on the target list. AddPropertiesToDefaultView
 * is a service operation that rebuilds the default view's field set and then appends requested
 * properties. ApplyListViewSettings opens the web and list, may remove existing non-default views,
 * and passes each incoming view to CreateView. CreateView resolves field names through a chain of
 * fallback lookups, rewrites the view XML for renamed fields, clones a new view from it, applies
 * its settings and content type, and saves it. Two predicates pick out read-only HTML views that
 * CreateView leaves alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.Interfaces;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Summary description for RemoteDeployerService
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// LCID=1037 SPList.DefaultView.ViewFields() get field SPField.StaticName="_x05f3_x105fand_x05f3_x104f";
        /// does not present in SPList.Fields collection.
        /// We need convert field SPField.StaticName="_x05f3_x105fand_x05f3_x104f" to SPField.InternalName="_x05f3__x105f_and__x05f3__x104f_"
        /// </summary>
        /// <param name="propsOrigName"></param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection)
        {
            // The whole body sits in this try, so any failure, including a missing list, is logged
            // and rethrown as a fault the WCF client can receive.
            try
            {
                LogHelper.LogInfo("RemoteDeployerService.AddPropertiesToDefaultView", new object[0]);
                LogHelper.LogInfo("siteUrl={0}; listId={1}; propsOrigName.Count={2}", new object[] { siteUrl, listId, propsOrigName.Count });
                using (var web = SharePointHelper.OpenWeb(siteUrl))
                {
                    var list = web.Lists[listId];
                    if (list == null) throw new NullReferenceException(String.Format(StringTable.zm(29327), listId, siteUrl));
                    var view = list.DefaultView;
                    // Each default-view field is resolved to an SPField so it can be stored back
                    // under its InternalName; names that no step resolves are dropped from the
                    // rebuilt view.
                    var fieldNames = new List<string>(view.ViewFields.Count);
                    SPField field;
                    for (int i = 0; i < view.ViewFields.Count; i++)
                    {
                        var fieldStaticName = view.ViewFields[i];
                        field = null;
                        try
                        {
                            // First attempt uses the view field name directly as an internal name.
                            // Each later fallback runs only when the one before it threw.
                            field = list.Fields.GetFieldByInternalName(fieldStaticName);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // Second attempt rewrites every "]" plus two hex digits that is
                                // directly followed by "[" using the shared evaluator; the "[" is
                                // only a lookahead, so in "a]3F[b" just "]3F" is replaced. The
                                // rewritten name is also what later fallbacks and log entries use.
                                fieldStaticName = Regex.Replace(fieldStaticName, @"\]([0-9a-fA-F]{2})(?=\[)", ConversionHelpers.SharedInstance.LowerCaseGroupValue);
                                field = list.Fields.GetFieldByInternalName(fieldStaticName);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // Third attempt XML-encodes the already rewritten name, so
                                    // characters not allowed in XML names are escaped before the
                                    // lookup.
                                    field = list.Fields.GetFieldByInternalName(XmlConvert.EncodeName(fieldStaticName));
                                }
                                catch
                                {
                                    // Last attempt scans the list fields for a StaticName that
                                    // differs from the name only by letter case; an exact match is
                                    // skipped by the continue below, and the first case-only match
                                    // wins.
                                    LogHelper.LogInfo(StringTable.zm(48902), new object[] { fieldStaticName });
                                    try
                                    {
                                        foreach (SPField field2 in list.Fields)
                                        {
                                            if (field2.StaticName.Equals(fieldStaticName))
                                                continue;
                                            if (field2.StaticName.Equals(fieldStaticName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                field = list.Fields.GetFieldByInternalName(field2.StaticName);
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only an exception thrown during the scan lands here; the
                                        // name is logged and the loop moves on without adding
                                        // anything.
                                        LogHelper.LogInfo(StringTable.zm(48298), new object[] { fieldStaticName, ex });
                                        continue;
                                    }
                                }
                            }
                        }
                        // field is reset to null at the top of each iteration, so a scan that
                        // found nothing adds no entry.
                        if (field != null)
                            fieldNames.Add(field.InternalName);
                    }

                    // The field set is replaced only when at least one name resolved; otherwise
                    // the existing view fields stay as they are.
                    if (fieldNames.Count > 0)
                    {
                        // Deleting and re-adding keeps the original column order while swapping
                        // each entry for its internal name.
                        view.ViewFields.DeleteAll();
                        foreach (string InternalName in fieldNames)
                            view.ViewFields.Add(InternalName);
                        view.Update();
                    }

                    ///
                    /// WOKRAROUND: SPViewFieldCollection.Add(fieldName) accept only InternalName.
                    /// When we try add SPField.StaticName = "_x05f3_x105fand_x05f3_x104f" - we must add it as SPField.InternalName="_x05f3__x105f_and__x05f3__x104f_"
                    /// 
                    foreach (string propOrigName in propsOrigName)
                    {
                        // Requested property names get the same "]"-plus-two-hex-digits rewrite,
                        // but through the alternative evaluator.
                        string fixedFieldName = Regex.Replace(propOrigName, @"\]([0-9a-fA-F]{2})(?=\[)", ConversionHelpers.SharedInstance.LowerCaseGroupValueAlt);
                        // The internal name is tried first; otherwise the field indexer is tried,
                        // and an ArgumentException from it is treated as no match.
                        if (list.Fields.ContainsField(fixedFieldName))
                            field = list.Fields.GetFieldByInternalName(fixedFieldName);
                        else
                        {
                            try
                            {
                                field = list.Fields[fixedFieldName];
                            }
                            catch (ArgumentException)
                            {
                                field = null;
                            }
                        }
                        // Every branch above assigns field, so each property is judged on its own
                        // lookup; a field already in the view is not added again.
                        if (field != null)
                            if (!view.ViewFields.Exists(field.InternalName))
                                view.ViewFields.Add(field);

                    }
                    // This save commits the appended properties; the rebuilt field set was already
                    // saved above when it changed.
                    view.Update();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(StringTable.zm(48269), new object[] { e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Applies view definitions to the list with id remoteListID in the web at webUrl,
        /// returning true on every path that does not throw.
        /// </summary>
        private static bool ApplyListViewSettings(string webUrl, Guid remoteListID, SPHandlerViewCollection views, ListHandleViews ListHandleViews_Flags)
        {
            // With DoNoHandleViews nothing is opened or changed.
            if (ListHandleViews_Flags == ListHandleViews.DoNoHandleViews)
                return true;
            SPList list = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("DataUtils.AppendList: start", new object[0]);
                LogHelper.LogInfo(StringTable.zm(48772), new object[] { remoteListID, webUrl, views.Count, ListHandleViews_Flags.ToString() });

                web = SharePointHelper.OpenWeb(webUrl);
                list = web.Lists[remoteListID];
                if (list == null)
                    throw new NullReferenceException(string.Format(StringTable.zm(29327), remoteListID, webUrl));

                // The first view decides whether the whole collection is treated as a linked
                // calendar; an empty collection counts as not linked.
                bool isLinkCalendarList = views.Count > 0 && views[0].Source == SPViewSource.LinkCalendarView;
                bool onQuickLaunch = list.OnQuickLaunch;

                // Discussion boards are left alone unless the views come from a linked calendar,
                // and surveys are always left alone; both return true without creating views.
                if (!isLinkCalendarList && list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    LogHelper.LogInfo(StringTable.zm(48848), new object[0]);
                    return true;
                }
                else if (list.BaseTemplate == SPListTemplateType.Survey)
                {
                    LogHelper.LogInfo(StringTable.zm(48737), new object[0]);
                    return true;
                }

                // Only in AppendRootFolderalendarView mode are existing non-default views removed
                // first; exportHidden is true for ordinary lists and false for linked calendars.
                if (ListHandleViews_Flags == ListHandleViews.AppendRootFolderalendarView)
                {
                    var exportHidden = !isLinkCalendarList;
                    DeleteNonDefaultViews(list, exportHidden);
                }

                // Each view is created on its own: a failure is logged with the view title and the
                // loop continues, so one bad view does not stop the rest.
                foreach (var view in views)
                {
                    try
                    {
                        CreateView(web, list, view);
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogInfo(string.Format(StringTable.zm(49080), view.Title), new object[] { e });
                    }
                }

                if (onQuickLaunch != false)
                    list.OnQuickLaunch = true;

                {
                    list.Update();
                }
                return true;
            }
            finally
            {
                // Runs after success, the early returns and exceptions alike; web may still be
                // null here if opening it failed.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Builds one new view from a definition, unless either predicate matches or a view with
        /// the same title already exists.
        /// </summary>
        private static void CreateView(SPWeb web, SPList list, SPHandlerView view)
        {
            LogHelper.LogInfo(StringTable.zm(48370), new object[] { view.Title, view.BaseViewID });
            if (IsSystemViewCopyable(view))
            {
                LogHelper.LogInfo(StringTable.zm(48178), new object[] { view.Title });
                return;
            }
            if (IsCustomViewCopyable(view))
            {
                LogHelper.LogInfo(StringTable.zm(48205), new object[] { view.Title });
                return;
            }

            string viewTitle = view.Title;
            try
            {
                // A view with the same title makes this a no-op; if the title lookup throws, the
                // failure is only logged and creation goes ahead.
                if (list.Views[viewTitle] != null)
                {
                    LogHelper.LogInfo(StringTable.zm(48536), new object[] { viewTitle });
                    return;
                }
            }
            catch (Exception)
            {
                LogHelper.LogInfo(StringTable.zm(48606), new object[] { viewTitle });
            }

            // renamedFields holds names matched only by letter case and is used to rewrite the
            // view XML; replacedFields holds names whose internal name differs from the incoming
            // one and is applied to the definition through ReplaceField.
            var renamedFields = new Dictionary<string, string>();
            var viewFields = new StringCollection();
            LogHelper.LogInfo(StringTable.zm(48434), new object[] { view.ViewFields.Count });
            var replacedFields = new Dictionary<string, string>();
            foreach (string fieldName in view.ViewFields)
            {
                SPField field = null;
                string internalName = fieldName;
                // For linked calendar views some incoming names are mapped to other internal names
                // from the string table before lookup; other names are looked up as given.
                if (view.Source == SPViewSource.LinkCalendarView)
                {
                    if (fieldName == StringTable.zm(48480) || fieldName == StringTable.zm(4100))
                        internalName = StringTable.zm(6310);
                    else if (fieldName == StringTable.zm(48510) || fieldName == StringTable.zm(4200))
                        internalName = StringTable.zm(6335);
                    else if (fieldName == StringTable.zm(48459))
                        internalName = StringTable.zm(48479);
                }

                try
                {
                    // A match under a name that differs from the incoming one, ignoring case, is
                    // recorded in replacedFields, as happens for the mapped calendar names above.
                    field = list.Fields.GetFieldByInternalName(internalName);
                    if (string.Compare(fieldName, internalName, true) != 0)
                        replacedFields[fieldName] = internalName;
                }
                catch (Exception e)
                {
                    try
                    {
                        // The XML-encoded name becomes internalName, so it is what gets recorded
                        // and collected if this lookup succeeds.
                        internalName = XmlConvert.EncodeName(internalName);
                        field = list.Fields.GetFieldByInternalName(internalName);
                        if (string.Compare(fieldName, internalName, true) != 0)
                            replacedFields[fieldName] = internalName;
                    }
                    catch
                    {
                        LogHelper.LogInfo(StringTable.zm(48902), new object[] { fieldName });
                        try
                        {
                            // Same case-only scan as in AddPropertiesToDefaultView, but the match
                            // is also stored in renamedFields; if one incoming name reaches this
                            // step twice, Add throws and the catch below skips it.
                            foreach (SPField listField in list.Fields)
                            {
                                if (!listField.StaticName.Equals(fieldName) && listField.StaticName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    field = list.Fields.GetFieldByInternalName(listField.StaticName);
                                    renamedFields.Add(fieldName, listField.StaticName);
                                    LogHelper.LogInfo(StringTable.zm(45740), new object[] { fieldName, listField.StaticName });
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo(StringTable.zm(45803), new object[] { fieldName, ex });
                            var fieldList = new StringBuilder();
                            foreach (SPField existingField in list.Fields)
                                fieldList.AppendLine(existingField.InternalName);
                            string existingFieldNames = fieldList.ToString();
                            LogHelper.LogInfo(StringTable.zm(45785), new object[] { list.Title, list.RootFolder.Url, existingFieldNames, e });
                            // On failure the list's internal field names are logged for diagnosis
                            // and this field is skipped.
                            continue;
                        }
                    }
                }

                // Each resolved internal name is collected once; the collection feeds only the
                // count logged below.
                if (field != null && !viewFields.Contains(internalName))
                    viewFields.Add(internalName);
            }

            // Replacements are made on the definition before the view XML is built from it.
            foreach (var pair in replacedFields)
                view.ReplaceField(pair.Key, pair.Value);

            LogHelper.LogInfo(StringTable.zm(45630), new object[] { viewFields.Count });

            SPView newView = null;
            XmlDocument viewXml = BuildListViewXml(list, view);
            // Case-only matches are fixed in a working copy of the XML: every child of the
            // selected nodes whose name attribute appears in renamedFields gets the matched
            // StaticName, and the copy is written back to viewXml.
            if (renamedFields.Count > 0)
            {
                var renamedXml = new XmlDocument();
                renamedXml.LoadXml(viewXml.InnerXml);
                foreach (XmlNode node in renamedXml.SelectNodes(StringTable.zm(45590)))
                {
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        string name = node.ChildNodes[i].Attributes[StringTable.zm(9187)].Value;
                        string newName;
                        if (renamedFields.TryGetValue(name, out newName))
                            node.ChildNodes[i].Attributes[StringTable.zm(9187)].Value = newName;
                    }
                }
                viewXml.InnerXml = renamedXml.InnerXml;
            }

            if (viewXml != null)
            {
                var templateView = new SPView(list, viewXml);
                // Only the URL leaf is kept, then cut at the first occurrence of a string-table
                // marker; for example "Lists/Tasks/MyView.aspx" yields "MyView.aspx" before that
                // cut.
                string viewUrl = view.Url.Substring(view.Url.LastIndexOf('/') + 1);
                int extensionIndex = viewUrl.IndexOf(StringTable.zm(19845));
                if (extensionIndex != -1)
                    viewUrl = viewUrl.Substring(0, extensionIndex);
                // The template view built from the XML is cloned under that leaf name with the
                // definition's row limit, paging and default flag, and the clone takes the
                // original title.
                newView = templateView.Clone(viewUrl, view.RowLimit, view.Paged, view.DefaultView);
                newView.Title = viewTitle;
            }

            var info = new StringBuilder();
            info.AppendFormat(StringTable.zm(45671), new object[] { newView.Title, newView.Query, newView.RowLimit, newView.Paged, newView.DefaultView, newView.Type, newView.PersonalView });
            if (newView.ViewFields != null && newView.ViewFields.Count > 0)
                info.AppendFormat(StringTable.zm(46034), newView.Title, newView.ViewFields.Count);
            if (newView.DefaultView)
            {
                info.AppendFormat(StringTable.zm(45875), newView.Title);
                info.AppendFormat(StringTable.zm(45901), list.DefaultView != null ? list.DefaultView.Title : StringTable.zm(45225));
            }
            info.AppendFormat(StringTable.zm(45245), newView.Title);

            LogHelper.LogInfo(info.ToString(), new object[0]);
            // Settings are applied to the clone in this order; nothing is persisted until
            // newView.Update below.
            ApplyViewProperties(newView, view);
            ApplyViewQuery(newView, view);
            ApplyViewAggregations(newView, view);
            ApplyViewData(newView, view);
            ApplyViewStyle(web, newView, view);

            // A content type is set only when the definition names one; if its id is not on the
            // list, the content type name is tried and that type's id is used instead.
            if (!string.IsNullOrEmpty(view.ContentTypeId))
            {
                LogHelper.LogInfo(StringTable.zm(45207), new object[] { "", view.ContentTypeId });
                var contentTypeId = new SPContentTypeId(view.ContentTypeId);
                if (list.ContentTypes.Count > 0)
                {
                    SPContentType contentType = list.ContentTypes[contentTypeId];
                    if (contentType == null && !string.IsNullOrEmpty(view.ContentTypeName))
                    {
                        contentType = list.ContentTypes[view.ContentTypeName];
                        if (contentType != null)
                            contentTypeId = contentType.Id;
                    }
                }
                // If neither lookup finds a type, the original id is still assigned, provided it
                // is not the empty id.
                if (contentTypeId != SPContentTypeId.Empty)
                    newView.ContentTypeId = contentTypeId;
            }

            LogHelper.LogInfo(StringTable.zm(45258), new object[] { newView.Title });
            LogHelper.LogInfo(StringTable.zm(45065), new object[] { newView.Title });
            newView.Update();
            // Calendar recurrence handling runs only after Update, on the saved view.
            SharePointHelper.FixCalendarRecurrence(newView);
            LogHelper.LogInfo(StringTable.zm(45099), new object[] { newView.Title });
            // Links lists get one more step: the definition's ordered flag is passed to the
            // utilities service with the web URL, list id and new view URL.
            if (list.BaseTemplate == SPListTemplateType.Links)
                DataUtils.GetIOC<IUtilities>().ModifyViewFlags(web.Url, list.ID, newView.Url, view.OrderedView);
        }

        /// <summary>
        /// True only when every condition holds: linked calendar source, type "HTML" in any case,
        /// base view id equal to the string-table value, read-only, recurrence rowset on, and a
        /// query containing "&lt;Where&gt;". CreateView skips such views.
        /// </summary>
        private static bool IsSystemViewCopyable(SPHandlerView view)
        {
            var viewSource = view.Source;
            if (viewSource == SPViewSource.LinkCalendarView)
                if (string.Compare(view.Type, "HTML", true) == 0)
                    if (view.BaseViewID == StringTable.zm(47576))
                        if (view.ReadOnlyView)
                            if (view.RecurrenceRowset)
                                if (!string.IsNullOrEmpty(view.Query))
                                    if (view.Query.IndexOf(@"<Where>") != -1)
                                        return true;
            return false;
        }

        /// <summary>
        /// Same chain as IsSystemViewCopyable but for DataSources views with recurrence rowset off;
        /// a true result also makes CreateView skip the view.
        /// </summary>
        private static bool IsCustomViewCopyable(SPHandlerView view)
        {
            var viewSource = view.Source;
            if (viewSource == SPViewSource.DataSources)
                if (string.Compare(view.Type, "HTML", true) == 0)
                    if (view.BaseViewID == StringTable.zm(47576))
                        if (view.ReadOnlyView)
                            if (!view.RecurrenceRowset)
                                if (!string.IsNullOrEmpty(view.Query))
                                    if (view.Query.IndexOf(@"<Where>") != -1)
                                        return true;
            return false;
        }
    }
}
