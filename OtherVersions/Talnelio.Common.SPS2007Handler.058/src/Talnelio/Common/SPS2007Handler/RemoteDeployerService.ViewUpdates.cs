/*
 * Copies view definitions from a migration source onto SharePoint lists and adds migrated
 * properties to a list's default view. AddPropertiesToDefaultView is the remote entry point.
 * ApplyListSettings handles a whole view collection for one list and hands each view to
 * CreateOrUpdateView. CreateOrUpdateView resolves source field names to the target list's internal
 * names and builds a schema. It then clones a new view from that schema and applies properties,
 * query, aggregations, data and style in that order. IsPlainView and IsQueryableView pick out
 * recurrence calendar views, which are skipped rather than copied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using Talnelio.Common.Log;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007HandlersHelper;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003SDC;
using System.Security.Permissions;
using SPList = Microsoft.SharePoint.SPList;
using System.Linq.Expressions;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        #region IRemoteDeployer implementation

        /// <summary>
        /// With Allowed, WCF runs this operation under the caller's identity only when the service
        /// authorization behaviour asks to impersonate the caller for all operations.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddPropertiesToDefaultView(string siteUrl,
                Guid listId, List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection)
        {

                // Any failure below is logged and sent back to the remote caller as a typed fault.
                try
                {
                    LogHelper.LogInfo("Starting AddPropertiesToDefaultView...");
                    LogHelper.LogInfo("siteUrl = {0}, listId={1}, propsOrigName.Count={2} ",
                            siteUrl, listId, propsOrigName.Count);


                    // The using block disposes the opened web on every exit path, including when
                    // an exception is thrown.
                    using (SPWeb spWeb = DeployerHelpers.OpenWebByUrl(siteUrl))
                    {
                        //1. Fetch the list by id.
                        //2. Fetch the view from that list.
                        //3. Delete all Viewfields
                        //4. Enumerate over the view fields from the source view object and add them to the target view object
                        //5. Fetch each renamed field from the target list and add it to the target view object, if it doesn't exist

                        SPList spList = spWeb.Lists[listId];

                        // An unknown list id is turned into an exception with a readable message,
                        // which the outer catch then wraps into the fault.
                        if (spList == null)
                            throw new NullReferenceException(String.Format(SPSMigrationTexts.RH_Cannot_find_list_0_in_1, listId, siteUrl));

                        SPView spView = spList.DefaultView;
                        string field;

                        SPField spField;

                        // Holds the resolved internal names in their original view order, so the
                        // default view can be rebuilt with the same column order.
                        List<string> names = new List<string>(spView.ViewFields.Count);

                        for (int index = 0; index < spView.ViewFields.Count; index++)
                        {
                            field = spView.ViewFields[index];

                            spField = null;

                            // Each view field name is resolved through fallbacks, each tried only
                            // after the previous lookup threw: the exact internal name, then the
                            // name with _xHHHH_ sequences rewritten by a delegate, then the
                            // XML-encoded name, then a case-insensitive StaticName match.
                            try
                            {
                                spField = spList.Fields.GetFieldByInternalName(field);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // The regex matches underscore-hex escape sequences, and each
                                    // match is replaced by whatever
                                    // DelegateCache.Instance.ToLowerGroupA returns for it.
                                    field = Regex.Replace(field, @"_\x0020|_x([0-9a-fA-F]{4})_", DelegateCache.Instance.ToLowerGroupA);
                                    spField = spList.Fields.GetFieldByInternalName(field);
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        // XmlConvert.EncodeName escapes characters that are
                                        // invalid in XML names, for example "My Field" becomes
                                        // "My_x0020_Field".
                                        spField = spList.Fields.GetFieldByInternalName(XmlConvert.EncodeName(field));
                                    }
                                    catch
                                    {
                                        LogHelper.LogInfo("Cannot find field {0} by display and inner names ", field);

                                        try
                                        {
                                            foreach (SPField f in spList.Fields)
                                            {
                                                // Only a StaticName that differs from the name in
                                                // case alone is accepted, for example view field
                                                // "title" against StaticName "Title".
                                                if (!f.StaticName.Equals(field) && f.StaticName.Equals(field, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    spField = spList.Fields.GetFieldByInternalName(f.StaticName);
                                                    break;
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.LogInfo("Error to find field {0}", field, ex);
                                            // If enumerating the list's fields itself fails, this
                                            // view field is skipped and does not appear in the
                                            // rebuilt view.
                                            continue;
                                        }

                                    }
                                }
                            }

                            // A field that no fallback resolved stays null and is left out, so it
                            // disappears from the default view once the view is rebuilt.
                            if (spField != null)
                                names.Add(spField.InternalName);

                        }
                        // The view is cleared and refilled only when at least one field resolved,
                        // which keeps an unresolvable view from being emptied.
                        if (names.Count > 0)
                        {
                            spView.ViewFields.DeleteAll();

                            foreach (string name in names)
                                spView.ViewFields.Add(name);

                            spView.Update();
                        }

                        foreach (string propName in propsOrigName)
                        {
                            // Property names go through the same escape-sequence regex, but use
                            // the ToLowerGroupB delegate to produce the name to look up.
                            string internalName = Regex.Replace(propName, @"_\x0020|_x([0-9a-fA-F]{4})_", DelegateCache.Instance.ToLowerGroupB);

                            SPField propField = null;
                            try
                            {
                                // A name that exists as an internal name is fetched by internal
                                // name; otherwise the fields indexer is used. The
                                // ArgumentException catch below covers the case where the indexer
                                // cannot find the name either.
                                propField = spList.Fields.ContainsField(internalName)
                                                  ? spList.Fields.GetFieldByInternalName(internalName)
                                                  : spList.Fields[internalName];
                            }
                            catch (ArgumentException ex)
                            {
                                LogHelper.LogInfo("Cannot find field {0}", internalName, ex);
                            }
                            if (propField != null)
                            {
                                // The Exists check keeps a property that is already shown from
                                // being added as a second column.
                                if (!spView.ViewFields.Exists(propField.InternalName))
                                    spView.ViewFields.Add(propField);
                            }
                        }

                        // A second Update saves the added property columns, and it runs even when
                        // the rebuild step above made no change.
                        spView.Update();

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("ERROR of AddPropertiesToDefaultView", ex);
                    throw new FaultException<ExceptionDetail>(
                        new ExceptionDetail(ex), ex.Message);
                }
        }

        #endregion

        /// <summary>
        /// Returns true on every path that does not throw. Exceptions outside the per-view loop are
        /// not caught here and reach the caller, after the web has been disposed.
        /// </summary>
        private static bool ApplyListSettings(string siteUrl,
                Guid listId, SPHandlerViewCollection views, ListHandleViews action)
        {
            // Nothing is opened or changed when the caller chose not to copy views.
            if (action == ListHandleViews.DoNotCopyViews) return true;

            SPWeb site = null;
            SPList spList;

            try
            {
                LogHelper.LogInfo("Open web");

                LogHelper.LogInfo("Read views for list {0} from web {1}. Count = {2}. ActionType is: {3}"
                    , listId, siteUrl, views.Count, action.ToString());

                site = DeployerHelpers.OpenWebByUrl(siteUrl);
                spList = site.Lists[listId];

                if (spList == null)
                    throw new NullReferenceException(String.Format(SPSMigrationTexts.RH_Cannot_find_list_0_in_1, listId, siteUrl));

                // The first view's Source stands for the whole collection: an empty collection
                // counts as not user-added.
                bool bIsUserAdded = views.Count > 0 ? views[0].Source == SPViewSource.UserAddded : false;

                // The original quick-launch setting is read before any views are created, so it
                // can be restored to visible afterwards.
                bool onQuickLaunch = spList.OnQuickLaunch;

                // A discussion board receiving user-added views is left untouched and reported as
                // success.
                if (bIsUserAdded && spList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    LogHelper.LogInfo("Support Data Connection in picture library, names=[DefaultView, All Documents]");
                    return true;
                }

                // Survey lists are always skipped, whatever the source of the views.
                if (spList.BaseTemplate == SPListTemplateType.Survey)
                {
                    LogHelper.LogInfo("Support Pair Picture library view to default view");
                    return true;
                }

                // For this action, ProcessListViews is called with toDelete set only when the
                // incoming views are not user-added.
                if (action == ListHandleViews.NonInheritForUserAdded)
                {
                    bool toDelete = !bIsUserAdded;
                    ProcessListViews(spList, toDelete);
                }

                foreach (SPHandlerView view in views)
                {
                    // Each view is created in its own try block, so one failing view is logged and
                    // the remaining views are still processed.
                    try
                    {
                        CreateOrUpdateView(site, spList, view);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(String.Format(SPSMigrationTexts.RH_ErrorCreatingView_0_, view.Title), ex);
                    }
                }
                // The list is always left shown on quick launch after views are applied.
                if (!onQuickLaunch) spList.OnQuickLaunch = true;

                spList.Update();

                return true;
            }
            finally
            {
                // Runs even when opening the web threw, in which case site is still null.
                DeployerHelpers.DisposeWeb(site);
            }
        }

        /// <summary>
        /// Creates one view from a source description; an existing view with the same title is
        /// never overwritten. Source field names that differ from the target list's internal names
        /// are rewritten in the handler view before the schema is built.
        /// </summary>
        private static void CreateOrUpdateView(SPWeb spWeb, SPList spList, SPHandlerView spHandlerView)
        {
            LogHelper.LogInfo("Handle view {0} and BaseViewID ({1}) ", spHandlerView.Title, spHandlerView.BaseViewID);
            // Recurrence calendar views are skipped here, before any lookup against the list.
            if (IsPlainView(spHandlerView))
            {
                LogHelper.LogInfo("The view {0} skiped for redirecting!", spHandlerView.Title);
                return;
            }

            if (IsQueryableView(spHandlerView))
            {
                LogHelper.LogInfo("The view {0} skiped for copying!", spHandlerView.Title);
                return;
            }

            var title = spHandlerView.Title;
            try
            {
                // A view with the same title stops the copy. The check is by title only, so a
                // different URL does not matter.
                if (spList.Views[title] != null)
                {
                    LogHelper.LogInfo("The view {0} already exists. Skip add!", title);
                    return;
                }

            }
            catch (Exception)
            {
                // A lookup that throws is treated as "not found", and creation goes ahead.
                LogHelper.LogInfo("Spesial REST-Exception for the view :{0}. Indirect check showed that the view doesn't exists and may be created.", title);
                //ignore this error
            }

             
            //Dictionary old name - new name
            Dictionary<string, string> renameViewFields = new Dictionary<string, string>();

            //iterate the view fields and take the field - so we get the runtime list internal names to write to our new view object
            StringCollection viewFieldNames = new StringCollection();

            LogHelper.LogInfo("The view include the view's field in {0} counts.", spHandlerView.ViewFields.Count);

            // Maps a source name to the name that resolved directly or after XML encoding, when
            // the two differ in more than case; these are pushed into the handler view through
            // ReplaceField.
            Dictionary<string, string> replacedViewFields = new Dictionary<string, string>();

            foreach (string viewFieldName in spHandlerView.ViewFields)
            {
                SPField spfield = null;

                string fieldName = viewFieldName;

                // In user-added views the link-title and link field names are swapped for their
                // _Text variants before lookup.
                if (spHandlerView.Source == SPViewSource.UserAddded)
                {
                    if (fieldName == SPBuiltInFieldNames.LinkTitle || fieldName == SPBuiltInFieldNames.LinkTitleMenu)
                        fieldName = SPBuiltInFieldNames.LinkTitle_Text;
                    else if (fieldName == SPBuiltInFieldNames.LinkTitleNoMenu || fieldName == SPBuiltInFieldNames.LinkTitleNoMenuLink)
                        fieldName = SPBuiltInFieldNames.LinkTitleNoMenu_Text;
                    else if (fieldName == SPBuiltInFieldNames.LinkField)
                        fieldName = SPBuiltInFieldNames.LinkField_Text;
                }

                try
                {
                    spfield = spList.Fields.GetFieldByInternalName(fieldName);

                    // A case-only difference, for example "title" against "Title", is not recorded
                    // as a replacement.
                    if (String.Compare(viewFieldName, fieldName, true) != 0)
                        replacedViewFields[viewFieldName] = fieldName;
                }
                catch (Exception fieldException)
                {
                    try
                    {
                        fieldName = XmlConvert.EncodeName(fieldName);
                        spfield = spList.Fields.GetFieldByInternalName(fieldName);

                        if (String.Compare(viewFieldName, fieldName, true) != 0)
                            replacedViewFields[viewFieldName] = fieldName;
                    }
                    catch
                    {
                        LogHelper.LogInfo("Cannot find field {0} by display and inner names ", viewFieldName);
                        try
                        {
                            foreach (SPField f in spList.Fields)
                            {
                                if (!f.StaticName.Equals(viewFieldName) && f.StaticName.Equals(viewFieldName, StringComparison.OrdinalIgnoreCase))
                                {
                                    spfield = spList.Fields.GetFieldByInternalName(f.StaticName);
                                    // Add throws on a key that is already present, so a source
                                    // name listed twice ends up in the catch below and is skipped.
                                    renameViewFields.Add(viewFieldName, f.StaticName);
                                    LogHelper.LogInfo("Found field {0} by StaticName {1}", viewFieldName, f.StaticName);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("Error to find field {0} by StaticName in splist", viewFieldName, ex);

                            StringBuilder fieldNames = new StringBuilder();
                            foreach (SPField f in spList.Fields)
                                fieldNames.AppendLine(f.InternalName);

                            string listFieldNames = fieldNames.ToString();
                            LogHelper.LogInfo("Fields of list {0} ({1}):\r\n{2}", spList.Title, spList.RootFolder.Url, listFieldNames, fieldException);
                            // When nothing resolves, the list's internal field names are logged to
                            // help matching, and this view field is dropped.
                            continue;
                        }
                    }
                }

                if (spfield != null)
                {
                    if (!viewFieldNames.Contains(fieldName))
                        viewFieldNames.Add(fieldName);
                }
            }

            // The replacements are applied before BuildViewSchema, so the built schema already
            // uses the resolved names.
            foreach (KeyValuePair<string, string> replaced in replacedViewFields)
                spHandlerView.ReplaceField(replaced.Key, replaced.Value);

            LogHelper.LogInfo("Copying fields to view. Count={0}", viewFieldNames.Count);

            SPView spView = null;
            XmlDocument viewSchema = BuildViewSchema(spList, spHandlerView);

            // StaticName renames are applied to a reparsed copy of the schema, rewriting the Name
            // attribute of each ViewFields child, and the result is written back.
            if (renameViewFields.Count > 0)
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(viewSchema.InnerXml);
                foreach (XmlNode node in xml.SelectNodes("/View/ViewFields"))
                {
                    for (int index = 0; index < node.ChildNodes.Count; index++)
                    {
                        string oldName = node.ChildNodes[index].Attributes["Name"].Value;
                        string newName;
                        if (renameViewFields.TryGetValue(oldName, out newName))
                            node.ChildNodes[index].Attributes["Name"].Value = newName;
                    }

                }

                viewSchema.InnerXml = xml.InnerXml;
            }

            if (viewSchema != null)
            {
                spView = new SPView(spList, viewSchema);
                // The view name is the last URL segment without .aspx, for example
                // "Lists/Tasks/MyView.aspx" gives "MyView".
                string viewName = spHandlerView.Url.Substring(spHandlerView.Url.LastIndexOf('/') + 1);
                int extensionIndex = viewName.IndexOf(".aspx");
                if (extensionIndex != -1)
                    viewName = viewName.Substring(0, extensionIndex);
                // Clone adds a copy of the schema-built view to the list under that name, with the
                // source row limit, paging and default flag. The title is set separately because
                // it can differ from the URL name.
                spView        = spView.Clone(viewName, spHandlerView.RowLimit, spHandlerView.Paged, spHandlerView.DefaultView);
                spView.Title  = title;
            }


            // The summary below is for logging only and does not affect the view.
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(SPSMigrationTexts.ViewCreatedParams0_query1_rowLimit2_paged3_default4_type5_personal6,
                spView.Title, spView.Query, spView.RowLimit, spView.Paged, spView.DefaultView, spView.Type, spView.PersonalView);

            if ((spView.ViewFields != null) && (spView.ViewFields.Count > 0))
                builder.AppendFormat(SPSMigrationTexts.ViewCreatedFields4Count_, spView.Title, spView.ViewFields.Count);

            if (spView.DefaultView)
            {
                builder.AppendFormat(SPSMigrationTexts.ViewCreatedAfterView4, spView.Title);
                builder.AppendFormat(SPSMigrationTexts.ViewCreatedBeforeView5, spList.DefaultView == null ? SPSMigrationTexts.ThisView : spList.DefaultView.Title);
            }
            builder.AppendFormat("view {0} create as last view", spView.Title);
            LogHelper.LogInfo(builder.ToString());

            // The property, query, aggregation, data and style steps all change the cloned view in
            // memory; none of them is saved until the Update call further down.
            ApplyViewProperties(spView, spHandlerView);
            ApplyQuery(spView, spHandlerView);
            ApplyAggregations(spView, spHandlerView);
            RewriteViewData(spView, spHandlerView);
            ApplyViewStyle(spWeb, spView, spHandlerView);
            
            // The content type is matched by id first and then by name, so a target list that gave
            // the type a new id still gets the matching type.
            if (!string.IsNullOrEmpty(spHandlerView.ContentTypeId))
            {
                LogHelper.LogInfo("Set ListView ContentTypeId:{0} for view:{1}", "", spHandlerView.ContentTypeId);
                SPContentTypeId spContentTypeId = new SPContentTypeId(spHandlerView.ContentTypeId);
                if (spList.ContentTypes.Count > 0)
                {
                    var spContentType = spList.ContentTypes[spContentTypeId];
                    if (spContentType == null && !string.IsNullOrEmpty(spHandlerView.ContentTypeName))
                    {
                        spContentType = spList.ContentTypes[spHandlerView.ContentTypeName];
                        if (spContentType != null)
                            spContentTypeId = spContentType.Id;
                    }
                }
                // An id that was never resolved is still assigned when it is not Empty.
                if (spContentTypeId != SPContentTypeId.Empty)
                    spView.ContentTypeId = spContentTypeId;
            }
                
            LogHelper.LogInfo("Write new view {0} to database", spView.Title);  
            LogHelper.LogInfo("Updating view {0}", spView.Title);
            // The view is saved before FixCalendarRecurrence, which works on the stored view.
            spView.Update();

            DeployerHelpers.FixCalendarRecurrence(spView);
            LogHelper.LogInfo("Update list {0} on pure", spView.Title);

            // For Links lists, the source OrderedView flag is applied afterwards through
            // IUtilities, using the saved view's URL.
            if (spList.BaseTemplate == SPListTemplateType.Links)
            {
                var utility = DataUtils.GetIOC<IUtilities>();
                utility.ModifyViewFlags(spWeb.Url, spList.ID, spView.Url, spHandlerView.OrderedView);
            }
        }

        /// <summary>
        /// True only for a user-added CALENDAR view (type matched case-insensitively) with
        /// BaseViewID "0" that is read-only, has RecurrenceRowset set and has a query containing
        /// "RecurrenceOccurrence". Views from any other source return false.
        /// </summary>
        private static bool IsPlainView(SPHandlerView spHandlerView)
        {
            bool retVal = false;

            switch (spHandlerView.Source)
            {
                case SPViewSource.UserAddded:
                    if ((string.Compare(spHandlerView.Type, "CALENDAR", true) == 0) &&
                        (spHandlerView.BaseViewID == "0") &&
                        (spHandlerView.ReadOnlyView) &&
                        (spHandlerView.RecurrenceRowset) &&
                        (!String.IsNullOrEmpty(spHandlerView.Query)) &&
                        (spHandlerView.Query.IndexOf("RecurrenceOccurrence") != -1))
                        retVal = true;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Same test as IsPlainView, but for server-added views with RecurrenceRowset cleared. The
        /// two methods therefore never both return true for the same view.
        /// </summary>
        private static bool IsQueryableView(SPHandlerView spHandlerView)
        {
            bool retVal = false;
            switch (spHandlerView.Source)
            {
                case SPViewSource.ServerAddded:
                    if ((string.Compare(spHandlerView.Type, "CALENDAR", true) == 0) &&
                        (spHandlerView.BaseViewID == "0") &&
                        (spHandlerView.ReadOnlyView) &&
                        (!spHandlerView.RecurrenceRowset) &&
                        (!String.IsNullOrEmpty(spHandlerView.Query)) &&
                        (spHandlerView.Query.IndexOf("RecurrenceOccurrence") != -1))
                        retVal = true;
                    break;
            }

            return retVal;
        }

    }

}
