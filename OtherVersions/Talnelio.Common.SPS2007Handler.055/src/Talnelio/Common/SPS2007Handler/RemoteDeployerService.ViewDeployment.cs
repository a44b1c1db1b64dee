/*
 * Deploys view definitions carried in SPHandlerView objects onto a SharePoint list, and extends a
 * list's default view with extra fields. ConfigureListViews opens the web and uses the list
 * template and the views' source to decide whether to act. It can clear existing views through
 * CleanUpListViews, then passes each view to DeployView. DeployView filters views through
 * CanDeployView and CanReplaceView and resolves each requested field against the list. It then
 * builds view XML, clones it into a saved SPView and applies settings, query, aggregations, data,
 * style and content type. AddPropertiesToDefaultView rebuilds the default view's fields from those
 * that still resolve and appends the requested properties.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.Import;
using Microsoft.SharePoint;
using Talnelio.Common.LinkResolver.SDC;
using System.Text.RegularExpressions;
namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {   
        #region Private Methods
        /// <summary>
        /// Returns true on every path that completes; exceptions raised outside the per-view loop
        /// propagate to the caller after the finally block disposes the web.
        /// </summary>
        private static bool ConfigureListViews(string siteUrl, Guid listId
            , SPHandlerViewCollection spViewCollection, ListHandleViews listHandleViews)
        {
            if (listHandleViews == ListHandleViews.Add) return true;

            // Declared outside the try so the finally block can reach it; if OpenWeb throws,
            // DisposeWeb receives null.
            SPWeb web = null;
            try
            {
                LogHelper.WriteInfoLog("Updating field in views...");
                LogHelper.WriteInfoLog("Handling views of list '{0}' at '{1}': [Views]:[{2}] [ListHandleViews]:[{3}]",
                    listId, siteUrl, spViewCollection.Count, listHandleViews.ToString());
                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id '{0}' and url '{1}' is not null", listId, siteUrl));
                }

                // The first view's source decides for the whole collection; an empty collection
                // counts as not coming from SPO.
                bool isSourceFromMiddleTier = (spViewCollection.Count > 0
                    && spViewCollection[0].Source == SPViewSource.SPO);

                // Captured before cleanup and deployment so the Quick Launch check below uses the
                // list's state from when the method started.
                bool isOnQuickLaunch = list.OnQuickLaunch;
                // Discussion boards are left untouched unless the views come from an SPO source.
                if (!isSourceFromMiddleTier && list.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    LogHelper.WriteInfoLog("[Blocking] List is gallery where source is not middle tier...");
                    return true;
                }
                // Survey lists are skipped regardless of the views' source or the requested mode.
                if (list.BaseTemplate == SPListTemplateType.Survey)
                {
                    LogHelper.WriteInfoLog("[Blocking] List is Master Page Catalog...");
                    return true;
                }
                else if (listHandleViews == ListHandleViews.Add)
                {
                    return true;
                }
                else if (listHandleViews == ListHandleViews.Replace)
                {
                    // In Replace mode the flag passed to CleanUpListViews is true for non-SPO
                    // views and false for SPO views.
                    bool onQL = !isSourceFromMiddleTier;
                    CleanUpListViews(list, onQL);
                }
                
                foreach (SPHandlerView spView in spViewCollection)
                {
                    // Each view is deployed in its own try so that a failing view is only logged
                    // and the remaining views are still processed.
                    try
                    {
                        DeployView(web, list, spView);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(string.Format("Cant update view ('{0}')", spView.Title), ex);
                    }
                }
                // The list is put on Quick Launch if it was not there, and list.Update persists
                // that change.
                if (!isOnQuickLaunch)
                    list.OnQuickLaunch = true;

                list.Update();
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
            return true;
        }

        /// <summary>
        /// Works in two phases: it first rebuilds the default view from fields that still resolve,
        /// then appends each requested property that exists on the list and is not already shown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection)
        {
            try
            {
                LogHelper.WriteInfoLog("Adding properties to default view...");
                LogHelper.WriteInfoLog("[Site]:[{0}] [List]:[{1}] [Properties]:[{2}]", siteUrl, listId, propsOrigName.Count);
                using (SPWeb web = SharePointUtils.OpenWeb(siteUrl))
                {
                    SPList list = web.Lists[listId];
                    if (list == null)
                    {
                        throw new NullReferenceException(string.Format("List with id '{0}' and url '{1}' is not null", listId, siteUrl));
                    }
                    SPView defaultView = list.DefaultView;
                    // Gathers canonical internal names for the default view's current fields;
                    // unresolved entries are dropped.
                    List<string> existingFields = new List<string>(defaultView.ViewFields.Count);
                    for (int index = 0; index < defaultView.ViewFields.Count; index++)
                    {
                        SPField field = null;
                        string fieldName = defaultView.ViewFields[index];
                        try
                        {
                            // Resolution tries, in order: the exact internal name, the name with
                            // _xHHHH_ escapes rewritten by LowerGroup, the XML-encoded name, and a
                            // case-insensitive StaticName match. Fallbacks after the rewrite use
                            // the rewritten name.
                            field = list.Fields.GetFieldByInternalName(fieldName);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                fieldName = Regex.Replace(fieldName, @"_x[0-9A-Fa-f]{4}_", ConversionHelpers.Instance.LowerGroup);
                                field = list.Fields.GetFieldByInternalName(fieldName);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // XmlConvert.EncodeName escapes characters that are invalid in
                                    // XML names, so "Due Date" becomes "Due_x0020_Date".
                                    field = list.Fields.GetFieldByInternalName(System.Xml.XmlConvert.EncodeName(fieldName));
                                }
                                catch
                                {
                                    LogHelper.WriteInfoLog("List has no field '{0}' by internalName", fieldName);
                                    try
                                    {
                                        foreach (SPField f in list.Fields)
                                        {
                                            // Only a StaticName that differs from the requested
                                            // name solely in case is accepted, and the first such
                                            // field wins.
                                            if (!f.StaticName.Equals(fieldName)
                                                && f.StaticName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                field = list.Fields.GetFieldByInternalName(f.StaticName);
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteInfoLog("Field '{0}' not found in default view: {1}", fieldName, ex);
                                        // Skips only this view field; if the scan finishes without
                                        // a match, field stays null and nothing is recorded.
                                        continue;
                                    }
                                }
                            }
                        }
                        if (field != null)
                        {
                            existingFields.Add(field.InternalName);
                        }
                    }

                    // Rebuilds only when at least one field resolved. For example, five view
                    // fields with three resolving leave a view of those three, under their
                    // canonical internal names. If none resolve, the view's fields stay as they
                    // were.
                    if (existingFields.Count > 0)
                    {
                        defaultView.ViewFields.DeleteAll();
                        foreach (string existingField in existingFields)
                        {
                            defaultView.ViewFields.Add(existingField);
                        }
                        defaultView.Update();
                    }

                    foreach (string propOrigName in propsOrigName)
                    {
                        // Each property name has its _xHHHH_ escapes rewritten by LowerGroupTwo
                        // before lookup.
                        string propName = Regex.Replace(propOrigName, @"_x[0-9A-Fa-f]{4}_", ConversionHelpers.Instance.LowerGroupTwo);
                        SPField propField;
                        // A name reported by ContainsField is read by internal name; otherwise the
                        // indexer is tried, and an ArgumentException from it means the property is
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
                                propField = null;
                            }
                        }

                        // The Exists check keeps a property already in the view from being added
                        // twice.
                        if (propField != null && !defaultView.ViewFields.Exists(propField.InternalName))
                        {
                            defaultView.ViewFields.Add(propField);
                        }
                    }
                    // Called even when no property was added, so fields rebuilt above stay saved.
                    defaultView.Update();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Failed adding properties to default view: {0}", ex);
                // Any failure reaches WCF callers as a FaultException<ExceptionDetail> carrying
                // the original message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Creates a new view on the list from the handler view, unless a filter rejects it or a
        /// view with the same title already exists.
        /// </summary>
        private static void DeployView(SPWeb web, SPList list, SPHandlerView view)
        {
            LogHelper.WriteInfoLog("Updating [View]:[{0}] [Base_View__ID]:[{1}]", view.Title, view.BaseViewID);

            // A true result here means the view is skipped: an SPO read-only ListView with
            // BaseViewID "1", a recurrence rowset and a query containing a Set element.
            if (CanDeployView(view))
            {
                LogHelper.WriteInfoLog("[Ignored]:[invalid view]:[view name='{0}']", view.Title);
                return;
            }

            // A true result also skips the view: the same shape from a SharePoint source, but
            // without a recurrence rowset.
            if (CanReplaceView(view))
            {
                LogHelper.WriteInfoLog("[Ignored]:[read only view]:[view name='{0}']", view.Title);
                return;
            }
            string titleOriginal = view.Title;// use to search logical view name
            try
            {
                // An existing view with the same title is never overwritten; a lookup that throws
                // is treated as the view being absent.
                if (list.Views[titleOriginal] != null)
                {
                    LogHelper.WriteInfoLog("[Ignored]:[view with name already exists]:[view name='{0}']", titleOriginal);
                    return;
                }
            }
            catch (Exception)
            {
                LogHelper.WriteInfoLog("[Creating]:[view does not exist yet]:[view name='{0}']", titleOriginal);
            }
            // BEGIN Handle fields in dictionary for conversion/mapping as needed
            Dictionary<string, string> renameFields = new Dictionary<string, string>();
            // Collects each resolved local name once; here it only feeds the count logged after
            // the loop.
            StringCollection viewFields = new StringCollection();

            LogHelper.WriteInfoLog("[Input.View.ViewFields] - [{0}]", view.ViewFields.Count);
            // Maps an incoming field name to the local internal name when they differ ignoring
            // case. It is applied to the handler view through ReplaceField before the XML is
            // built. renameFields instead holds case-only StaticName matches and is applied to the
            // generated XML.
            Dictionary<string, string> htViewFields = new Dictionary<string, string>();
            foreach (string viewField in view.ViewFields)
            {
                SPField field = null;
                string localViewFieldName = viewField;
                // SPO views get substitutions: SMTotalSize and FileSizeDisplay become
                // File_x0020_Size, Size and DocIcon become LinkFilename, and LinkTitleNoMenu
                // becomes LinkTitle.
                if (view.Source == SPViewSource.SPO)
                {
                    if (viewField == @"SMTotalSize" || viewField == @"FileSizeDisplay")
                    {
                        localViewFieldName = @"File_x0020_Size";
                    }
                    else if (viewField == "Size" || viewField == "DocIcon")
                    {
                        localViewFieldName = "LinkFilename";
                    }
                    else if (viewField == "LinkTitleNoMenu")
                    {
                        localViewFieldName = "LinkTitle";
                    }
                }

                try
                {
                    field = list.Fields.GetFieldByInternalName(localViewFieldName);
                    // For example, DocIcon resolving as LinkFilename records
                    // htViewFields["DocIcon"] = "LinkFilename"; a difference only in case is not
                    // recorded because the comparison ignores case.
                    if (string.Compare(viewField, localViewFieldName, true) != 0)
                    {
                        htViewFields[viewField] = localViewFieldName;
                    }
                    
                }
                catch (Exception fieldEx)
                {
                    try
                    {
                        // The encoded name replaces the local name, so it is both the one looked
                        // up and the one stored in viewFields.
                        localViewFieldName = System.Xml.XmlConvert.EncodeName(localViewFieldName);
                        field = list.Fields.GetFieldByInternalName(localViewFieldName);
                        if (string.Compare(viewField, localViewFieldName, true) != 0)
                        {
                            htViewFields[viewField] = localViewFieldName;
                        }
                    }
                    catch (Exception)
                    {
                        LogHelper.WriteInfoLog("List has no field '{0}' by internalName", viewField);
                        try
                        {
                            // Without an exception, a scan that finds no case-only match leaves
                            // field null, and the name is simply not collected.
                            foreach (SPField f in list.Fields)
                            {
                                if (!f.StaticName.Equals(viewField)
                                    && f.StaticName.Equals(viewField, StringComparison.OrdinalIgnoreCase))
                                {
                                    field = list.Fields.GetFieldByInternalName(f.StaticName);
                                    renameFields.Add(viewField, f.StaticName);
                                    LogHelper.WriteInfoLog("Replacing displayName '{0}' with value '{1}'", viewField, f.StaticName);
                                    break;
                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog("List '{0}' has no field '{1}' by DisplayName", viewField, ex);
                            // On failure, every internal name on the list is logged with the first
                            // lookup's exception to aid diagnosis, and the field is skipped.
                            StringBuilder builder = new StringBuilder();
                            foreach (SPField originalField in list.Fields)
                            {
                                builder.AppendLine(originalField.InternalName);
                            }
                            string viewable = builder.ToString();
                            LogHelper.WriteInfoLog("[Links] [{0}] [{1}] can't get field. [{2}][{3}]", list.Title, list.RootFolder.Url, viewable, fieldEx);

                            continue;
                        }

                    }
                }

                if (field != null)
                {
                    if (!viewFields.Contains(localViewFieldName))
                    {
                        viewFields.Add(localViewFieldName);
                    }
                }
            }
            // Runs after the field loop, so the handler view is only rewritten once all mappings
            // are known.
            foreach (KeyValuePair<string, string> kvp in htViewFields)
            {
                view.ReplaceField(kvp.Key, kvp.Value);

            }
            LogHelper.WriteInfoLog("Found Fields in Views=[{0}]", viewFields.Count);
            // END Handle fields in dictionary for conversion/mapping as needed

            SPView mewSPView = null;
            // Built from the handler view after the ReplaceField calls, so its FieldRef names
            // already reflect htViewFields.
            XmlDocument metaDoc = BuildViewXml(list, view);

            // Rewrites FieldRef Name attributes under View/ViewFields in a copy of the XML, using
            // the case-only matches, then writes the result back into metaDoc.
            if (renameFields.Count > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(metaDoc.InnerXml);
                foreach (XmlNode nd in doc.SelectNodes("//View//ViewFields//FieldRef"))
                {
                    string originalName = nd.Attributes["Name"].Value;
                    string changeName;
                    if(renameFields.TryGetValue(originalName,out changeName))
                        nd.Attributes["Name"].Value = changeName;
                }
                metaDoc.InnerXml = doc.InnerXml;
               
            }
            if (metaDoc != null)
            {
                SPView newView = new SPView(list, metaDoc);
                // Keeps the last path segment without its query string, e.g.
                // "/Lists/Tasks/AllItems.aspx?x=1" becomes "AllItems.aspx".
                string url = view.Url.Substring(view.Url.LastIndexOf('/') + 1);
                int indexToQSMark = url.IndexOf("?");
                if (indexToQSMark != -1)
                    url = url.Substring(0, indexToQSMark);
                // Clone creates the view under that url with the incoming row limit, paging and
                // default flag; the title is set afterwards to the original title.
                mewSPView = newView.Clone(url, view.RowLimit, view.Paged, view.DefaultView);
                mewSPView.Title = titleOriginal;
            }

            var sb = new StringBuilder();
            sb.AppendFormat("-[Output]:[SPView.Title]:[{0}]-[SPView.Query]:[{1}]-",
                mewSPView.Title,
                mewSPView.Query);
            sb.AppendFormat("-[SPView.RowLimit]:[{0}]-[SPView.Paged]:[{1}]-",
                mewSPView.RowLimit,
                mewSPView.Paged);
            sb.AppendFormat("[SPView.DefaultView]:[{0}]-[SPView.Type]:[{1}]-",
                mewSPView.DefaultView,
                mewSPView.Type);
            sb.AppendFormat("[SPView.PersonalView]:[{0}]",
                mewSPView.PersonalView);
            if (mewSPView.ViewFields != null && mewSPView.ViewFields.Count > 0)
            {
                sb.AppendFormat("--[Output.View.ViewFields]:[SPView.['{0}'].ViewFields={1}]", mewSPView.Title, mewSPView.ViewFields.Count);
            }
            if (mewSPView.DefaultView)
            {
                sb.AppendFormat("!!IGNORED2 VIEW:'{0}' REMAIN COMPATIBLE WITH IT'S DEFAULT VIEW:", mewSPView.Title);
                sb.AppendFormat("[SPList.DefaultView]:['{0}']", list.DefaultView != null ? list.DefaultView.Title : "N/A");
            }
            sb.AppendFormat("[End.View]:[SPView.Title]:[{0}]-", mewSPView.Title);
            LogHelper.WriteInfoLog(sb.ToString());
            // These helpers modify the cloned view in memory; their changes are persisted together
            // by the Update call below.
            ApplyViewSettings(mewSPView, view);
            UpdateQuery(mewSPView, view);
            UpdateAggregations(mewSPView, view);
            UpdateViewData(mewSPView, view);
            ApplyViewStyle(web, mewSPView, view);
            // Starts from the view's content type id. If the list has content types and none
            // matches that id, the view's content type name is tried instead. An id left unmatched
            // is still applied as long as it is not Empty.
            var cTypeId = SPContentTypeId.Empty;
            if (!string.IsNullOrEmpty(view.ContentTypeId))
            {
                LogHelper.WriteInfoLog("Setting ContentType view='{0}'", view.ContentTypeId);
                cTypeId = new SPContentTypeId(view.ContentTypeId);
                if(list.ContentTypes.Count > 0)
                { 
                    var ctype = list.ContentTypes[cTypeId];
                    if(ctype == null)
                    {
                        if(!string.IsNullOrEmpty(view.ContentTypeName))
                        {
                            ctype = list.ContentTypes[view.ContentTypeName];
                            if(ctype != null) 
                                cTypeId = ctype.Id;
                        }
                    }
                }
                if(cTypeId != SPContentTypeId.Empty)
                {
                    mewSPView.ContentTypeId = cTypeId;
                }
            }            
            LogHelper.WriteInfoLog("Updating [View]:[{0}]", mewSPView.Title);
            LogHelper.WriteInfoLog("Saving [View]:[{0}]", mewSPView.Title);
            mewSPView.Update();
            // The calendar recurrence fix runs only after the view has been saved.
            SharePointUtils.FixCalendarRecurrence(mewSPView);
            LogHelper.WriteInfoLog("Saved [View]:[{0}]", mewSPView.Title);
            // Links lists additionally get their view flags set through an IUtilities resolved
            // from the container, using the view's OrderedView setting.
            if (list.BaseTemplate == SPListTemplateType.Links)
            {
                IUtilities spUtilities = DataUtils.GetIOC<IUtilities>();
                spUtilities.ModifyViewFlags(web.Url, list.ID, mewSPView.Url, view.OrderedView);
            }
        }

        /// <summary>
        /// Returns true only for SPO-source views meeting every condition below; every other source
        /// returns false. Type is compared ignoring case, while BaseViewID must equal "1" exactly.
        /// </summary>
        private static bool CanDeployView(SPHandlerView view)
        {
            SPViewSource source = view.Source;
            switch (source)
            {
                case SPViewSource.SPO:
                    {
                        if (string.Compare(view.Type, "ListView", true) != 0)
                            return false;
                        if (view.BaseViewID != @"1")
                            return false;
                        if (!view.ReadOnlyView)
                            return false;
                        if (!view.RecurrenceRowset)
                            return false;
                        if (string.IsNullOrEmpty(view.Query))
                            return false;
                        if (view.Query.IndexOf(@"<Set Name=") == -1)
                            return false;

                        return true;
                    }
                default:
                    {
                        return false;
                    }
            
            }
        }
        /// <summary>
        /// Mirrors CanDeployView for SharePoint-source views, except that it requires
        /// RecurrenceRowset to be false; every other source returns false.
        /// </summary>
        private static bool CanReplaceView(SPHandlerView view)
        {
            SPViewSource source = view.Source;
            switch (source)
            {
                case SPViewSource.SharePoint:
                    {
                        if (string.Compare(view.Type, "ListView", true) != 0)
                            return false;
                        if (view.BaseViewID != @"1")
                            return false;
                        if (!view.ReadOnlyView)
                            return false;
                        if (view.RecurrenceRowset)
                            return false;
                        if (string.IsNullOrEmpty(view.Query))
                            return false;
                        if (view.Query.IndexOf(@"<Set Name=") == -1)
                            return false;

                        return true;
                    }
                default:
                    {
                        return false;
                    }

            }
        }
        #endregion
    }
}
