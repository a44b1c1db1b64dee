/*
 * Copies list view definitions onto a SharePoint list and rebuilds the column set of a list's
 * default view, always working through a web opened by URL and a list found by GUID.
 * ProcessListViews picks, from the list type and the ListHandleViews mode, whether to skip the
 * list or clear its views first, then hands each SPHandlerView to CreateOrUpdateView. That method
 * resolves the view's field names against the list's fields, builds view XML, clones a new SPView
 * under a URL name and title, applies the view's settings and saves it. AddPropertiesToDefaultView
 * maps the default view's fields to internal names and appends more fields. Errors in single views
 * are logged and skipped, while errors in AddPropertiesToDefaultView reach the caller as a WCF
 * fault.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using Talnelio.Common;
    using Talnelio.Common.SPS2003Handler;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.DirectoryServices;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Xml;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns true on every path that does not throw; a failure to open the web or find the
        /// list propagates to the caller after the finally block has run.
        /// </summary>
        private static bool ProcessListViews(string websiteUrl, Guid ListGuid, SPHandlerViewCollection Views, ListHandleViews ListHandleViews)
        {
            // DisableViewCreation returns before any web is opened, so in that mode nothing is
            // logged or opened.
            if (ListHandleViews == ListHandleViews.DisableViewCreation)
            {
                return true;
            }
            // Declared outside the try so the finally block can pass whatever was opened to
            // DisposeWebAndSite.
            SPWeb sPWeb = null;
            bool result;
            try
            {
                LogHelper.LogInfo(StringTable.GetString(61510), new object[0]);
                LogHelper.LogInfo(StringTable.GetString(63416), new object[]
                {
                    ListGuid,
                    websiteUrl,
                    Views.Count,
                    ListHandleViews.ToString()
                });
                sPWeb = SharePointUtils.OpenWebByUrl(websiteUrl);
                // A missing list GUID throws with the GUID and URL in the message; the exception
                // leaves the method uncaught.
                SPList sPList = sPWeb.Lists[ListGuid];
                if (sPList == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.GetString(15293), ListGuid, websiteUrl));
                }
                // Only the first view's Source is checked and stands for the whole collection; an
                // empty collection counts as not coming from SPView.
                bool fromSPView = Views.Count > 0 && Views[0].Source == SPViewSource.SPView;
                // Read before any views change, so the check after the loop sees the list's
                // original quick launch state.
                bool onQuickLaunch = sPList.OnQuickLaunch;
                // Discussion boards are skipped only for SPView-sourced views, while surveys below
                // are skipped for any source.
                if (fromSPView && sPList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    LogHelper.LogInfo(StringTable.GetString(63468), new object[0]);
                    result = true;
                    return result;
                }
                if (sPList.BaseTemplate == SPListTemplateType.Survey)
                {
                    LogHelper.LogInfo(StringTable.GetString(63259), new object[0]);
                    result = true;
                    return result;
                }
                if (ListHandleViews == ListHandleViews.DisableViewCreation)
                {
                    result = true;
                    return result;
                }
                // In this mode the list's existing views are removed first; deleteAll is true only
                // when the views did not come from SPView.
                if (ListHandleViews == ListHandleViews.UpdateListFormToMatchOriginalList)
                {
                    bool deleteAll = !fromSPView;
                    RemoteDeployerService.DeleteViews(sPList, deleteAll);
                }
                // Each view is created on its own; an exception is logged with the view title and
                // the loop goes on, so the method still returns true even if every view failed.
                foreach (SPHandlerView current in Views)
                {
                    try
                    {
                        RemoteDeployerService.CreateOrUpdateView(sPWeb, sPList, current);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(string.Format(StringTable.GetString(63300), current.Title), new object[]
                        {
                            ex
                        });
                    }
                }
                // The list is put on quick launch if it was not, and the Update below saves that
                // list-level change.
                if (!onQuickLaunch)
                {
                    sPList.OnQuickLaunch = true;
                }
                sPList.Update();
                result = true;
            }
            finally
            {
                // Also runs on the early returns for discussion boards and surveys, so the web is
                // released on every exit after opening.
                SharePointUtils.DisposeWebAndSite(sPWeb);
            }
            return result;
        }

        /// <summary>
        /// The attribute permits, but does not require, impersonating the caller. The method
        /// rewrites the default view's fields as internal names, then appends the fields named in
        /// propsOrigName.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public bool AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection)
        {
            bool result;
            try
            {
                LogHelper.LogInfo(StringTable.GetString(63140), new object[0]);
                LogHelper.LogInfo(StringTable.GetString(63116), new object[]
                {
                    siteUrl,
                    listId,
                    propsOrigName.Count
                });
                using (SPWeb sPWeb = SharePointUtils.OpenWebByUrl(siteUrl))
                {
                    SPList sPList = sPWeb.Lists[listId];
                    if (sPList == null)
                    {
                        throw new NullReferenceException(string.Format(StringTable.GetString(15293), listId, siteUrl));
                    }
                    SPView defaultView = sPList.DefaultView;
                    // Collects resolved internal names in the default view's existing order; sized
                    // to the current field count.
                    List<string> list = new List<string>(defaultView.ViewFields.Count);
                    // Each field name goes through a lookup ladder: exact internal name, then the
                    // name rewritten by the StringTable regex, then that rewritten name
                    // XML-encoded, then a case-insensitive scan of static names.
                    for (int i = 0; i < defaultView.ViewFields.Count; i++)
                    {
                        SPField sPField = null;
                        string fieldName = defaultView.ViewFields[i];
                        try
                        {
                            sPField = sPList.Fields.GetFieldByInternalName(fieldName);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // fieldName is overwritten here, so the encoded lookup and the log
                                // message below both use the rewritten name, not the original.
                                fieldName = System.Text.RegularExpressions.Regex.Replace(fieldName, StringTable.GetString(21282), (System.Text.RegularExpressions.Match m) => NameReplacerCache.Instance.GroupValueToLower(m));
                                sPField = sPList.Fields.GetFieldByInternalName(fieldName);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    sPField = sPList.Fields.GetFieldByInternalName(XmlConvert.EncodeName(fieldName));
                                }
                                catch
                                {
                                    LogHelper.LogInfo(StringTable.GetString(63014), new object[]
                                    {
                                        fieldName
                                    });
                                    try
                                    {
                                        // The scan takes the first field whose StaticName differs
                                        // from fieldName only in letter case; an exact match is
                                        // excluded because the exact lookups already failed. If
                                        // none matches, sPField stays null.
                                        foreach (SPField sPField2 in sPList.Fields)
                                        {
                                            if (!sPField2.StaticName.Equals(fieldName) && sPField2.StaticName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                sPField = sPList.Fields.GetFieldByInternalName(sPField2.StaticName);
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.LogInfo(StringTable.GetString(63058), new object[]
                                        {
                                            fieldName,
                                            ex
                                        });
                                        // Skips only this field; the loop goes on with the next
                                        // view field.
                                        continue;
                                    }
                                }
                            }
                        }
                        // A name that no step resolves is left out of list and so drops out of the
                        // default view.
                        if (sPField != null)
                        {
                            list.Add(sPField.InternalName);
                        }
                    }
                    // The view is rewritten only when at least one field resolved, so a view where
                    // nothing resolves keeps its fields. Example: fields A, B, C with B unresolved
                    // become A, C.
                    if (list.Count > 0)
                    {
                        defaultView.ViewFields.DeleteAll();
                        foreach (string current in list)
                        {
                            defaultView.ViewFields.Add(current);
                        }
                        defaultView.Update();
                    }
                    foreach (string propName in propsOrigName)
                    {
                        // Extra names use the alternate group replacer, not the one used for the
                        // existing view fields.
                        string text = System.Text.RegularExpressions.Regex.Replace(propName, StringTable.GetString(21282), (System.Text.RegularExpressions.Match m) => NameReplacerCache.Instance.GroupValueToLowerAlt(m));
                        SPField sPField3;
                        if (sPList.Fields.ContainsField(text))
                        {
                            sPField3 = sPList.Fields.GetFieldByInternalName(text);
                        }
                        else
                        {
                            // A name that is not an internal name falls back to the collection
                            // indexer, so display names are accepted too; a name that matches
                            // nothing is skipped.
                            try
                            {
                                sPField3 = sPList.Fields[text];
                            }
                            catch (ArgumentException)
                            {
                                sPField3 = null;
                            }
                        }
                        // The Exists check stops a field already in the view, or named twice in
                        // propsOrigName, from being added again; new fields go after the existing
                        // ones.
                        if (sPField3 != null && !defaultView.ViewFields.Exists(sPField3.InternalName))
                        {
                            defaultView.ViewFields.Add(sPField3);
                        }
                    }
                    // A second Update saves the appended fields, separate from the one that saved
                    // the rewritten list.
                    defaultView.Update();
                }
                result = true;
            }
            catch (Exception ex3)
            {
                // Any failure, including a missing list, is logged and rethrown as
                // FaultException<ExceptionDetail> so the WCF client gets the message and details.
                LogHelper.LogInfo(StringTable.GetString(62911), new object[]
                {
                    ex3
                });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex3), ex3.Message);
            }
            return result;
        }

        /// <summary>
        /// A view whose title already exists on the list is left as it is; otherwise a new view is
        /// built from the SPHandlerView, configured and saved. Exceptions not caught here reach
        /// ProcessListViews, which logs them.
        /// </summary>
        private static void CreateOrUpdateView(SPWeb web, SPList list, SPHandlerView view)
        {
            string format = StringTable.GetString(62858);
            object[] args = new object[]
            {
                view.Title,
                view.BaseViewID
            };
            LogHelper.LogInfo(format, args);
            // Views that IsInternalSimpleView or IsExternalSimpleView match are logged and never
            // created.
            if (RemoteDeployerService.IsInternalSimpleView(view))
            {
                LogHelper.LogInfo(StringTable.GetString(62922), new object[]
                {
                    view.Title
                });
                return;
            }
            if (RemoteDeployerService.IsExternalSimpleView(view))
            {
                LogHelper.LogInfo(StringTable.GetString(62847), new object[]
                {
                    view.Title
                });
                return;
            }
            string title = view.Title;
            try
            {
                // If the title lookup throws, the exception is logged and creation goes on as for
                // a missing title.
                if (list.Views[title] != null)
                {
                    LogHelper.LogInfo(StringTable.GetString(62628), new object[]
                    {
                        title
                    });
                    return;
                }
            }
            catch (Exception)
            {
                LogHelper.LogInfo(StringTable.GetString(62702), new object[]
                {
                    title
                });
            }
            // Holds case-only renames found by scanning the list's fields; these are later patched
            // into the view XML.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Distinct resolved names; used here only for the count that is logged.
            StringCollection stringCollection = new StringCollection();
            LogHelper.LogInfo(StringTable.GetString(62666), new object[]
            {
                view.ViewFields.Count
            });
            // Holds renames found by direct lookup; applied to the SPHandlerView through
            // ReplaceField before the XML is built.
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
            foreach (string item in view.ViewFields)
            {
                SPField sPField = null;
                string text = item;
                // For SPView-sourced views, a few known field names are mapped to other names from
                // the StringTable before lookup; CAML views use their names as given.
                if (view.Source == SPViewSource.SPView)
                {
                    if (item == StringTable.GetString(62492) || item == StringTable.GetString(22840))
                    {
                        text = StringTable.GetString(21062);
                    }
                    else
                    {
                        if (item == StringTable.GetString(62478) || item == StringTable.GetString(22804))
                        {
                            text = StringTable.GetString(21069);
                        }
                        else if (item == StringTable.GetString(62577))
                        {
                            text = StringTable.GetString(62573);
                        }
                    }
                }
                try
                {
                    sPField = list.Fields.GetFieldByInternalName(text);
                    // Only a rename that differs by more than letter case is recorded; if the
                    // lookup name equals the item ignoring case, no entry is made.
                    if (string.Compare(item, text, true) != 0)
                    {
                        dictionary2[item] = text;
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // text keeps the encoded form, so that form is what goes into
                        // stringCollection and dictionary2.
                        text = XmlConvert.EncodeName(text);
                        sPField = list.Fields.GetFieldByInternalName(text);
                        if (string.Compare(item, text, true) != 0)
                        {
                            dictionary2[item] = text;
                        }
                    }
                    catch
                    {
                        LogHelper.LogInfo(StringTable.GetString(63014), new object[]
                        {
                            item
                        });
                        try
                        {
                            foreach (SPField sPField2 in list.Fields)
                            {
                                // Same case-only scan as in AddPropertiesToDefaultView, but the
                                // match is also recorded in dictionary for the XML patch.
                                if (!sPField2.StaticName.Equals(item) && sPField2.StaticName.Equals(item, StringComparison.OrdinalIgnoreCase))
                                {
                                    sPField = list.Fields.GetFieldByInternalName(sPField2.StaticName);
                                    dictionary.Add(item, sPField2.StaticName);
                                    LogHelper.LogInfo(StringTable.GetString(62544), new object[]
                                    {
                                        item,
                                        sPField2.StaticName
                                    });
                                    break;
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            LogHelper.LogInfo(StringTable.GetString(64401), new object[]
                            {
                                item,
                                ex2
                            });
                            // When the scan itself fails, every internal field name of the list is
                            // written to the log with the list title and root folder URL, then
                            // this field is skipped.
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (SPField sPField3 in list.Fields)
                            {
                                stringBuilder.AppendLine(sPField3.InternalName);
                            }
                            string str = stringBuilder.ToString();
                            LogHelper.LogInfo(StringTable.GetString(64483), new object[]
                            {
                                list.Title,
                                list.RootFolder.Url,
                                str,
                                ex
                            });
                            continue;
                        }
                    }
                }
                if (sPField != null && !stringCollection.Contains(text))
                {
                    stringCollection.Add(text);
                }
            }
            // Renames are applied after the loop finishes, not while view.ViewFields is being
            // enumerated.
            foreach (KeyValuePair<string, string> keyValuePair in dictionary2)
            {
                view.ReplaceField(keyValuePair.Key, keyValuePair.Value);
            }
            LogHelper.LogInfo(StringTable.GetString(64462), new object[]
            {
                stringCollection.Count
            });
            SPView sPView = null;
            XmlDocument viewXml = RemoteDeployerService.BuildViewXml(list, view);
            // The view XML is copied into a fresh document; for each node selected by the
            // StringTable XPath, every child's named attribute is swapped through dictionary, and
            // the result is written back into viewXml.
            if (dictionary.Count > 0)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(viewXml.InnerXml);
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes(StringTable.GetString(64278));
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    int i = 0;
                    while (i < xmlNode.ChildNodes.Count)
                    {
                        // Each child of a selected node is read with that attribute present; names
                        // not in dictionary keep their value.
                        string value = xmlNode.ChildNodes[i].Attributes[StringTable.GetString(27289)].Value;
                        string value2;
                        if (dictionary.TryGetValue(value, out value2))
                        {
                            xmlNode.ChildNodes[i].Attributes[StringTable.GetString(27289)].Value = value2;
                        }
                        i++;
                    }
                }
                viewXml.InnerXml = xmlDocument.InnerXml;
            }
            if (viewXml != null)
            {
                SPView sPView2 = new SPView(list, viewXml);
                // The URL name is the last path segment of view.Url, cut before the first
                // StringTable marker. Example: a URL ending in "/MyView" plus the marker and more
                // text gives "MyView"; without the marker the whole segment is kept.
                string text2 = view.Url.Substring(view.Url.LastIndexOf('/') + 1);
                int num = text2.IndexOf(StringTable.GetString(1191));
                if (num != -1)
                {
                    text2 = text2.Substring(0, num);
                }
                // Clone creates the new view on the list with this URL name, row limit, paging and
                // default flag; the display title is then set apart from the URL name.
                sPView = sPView2.Clone(text2, view.RowLimit, view.Paged, view.DefaultView);
                sPView.Title = title;
            }
            // The summary built here feeds only the log; it does not change the view.
            StringBuilder stringBuilder2 = new StringBuilder();
            stringBuilder2.AppendFormat(StringTable.GetString(64261), new object[]
            {
                sPView.Title,
                sPView.Query,
                sPView.RowLimit,
                sPView.Paged,
                sPView.DefaultView,
                sPView.Type,
                sPView.PersonalView
            });
            if (sPView.ViewFields != null && sPView.ViewFields.Count > 0)
            {
                stringBuilder2.AppendFormat(StringTable.GetString(64234), sPView.Title, sPView.ViewFields.Count);
            }
            if (sPView.DefaultView)
            {
                stringBuilder2.AppendFormat(StringTable.GetString(64201), sPView.Title);
                stringBuilder2.AppendFormat(StringTable.GetString(64127), (list.DefaultView != null) ? list.DefaultView.Title : StringTable.GetString(64083));
            }
            stringBuilder2.AppendFormat(StringTable.GetString(64079), sPView.Title);
            LogHelper.LogInfo(stringBuilder2.ToString(), new object[0]);
            // Properties, query, aggregations, data transforms and style are applied in this order
            // to the unsaved view, before the content type and the single Update below.
            RemoteDeployerService.ApplyViewProperties(sPView, view);
            RemoteDeployerService.ApplyQuery(sPView, view);
            RemoteDeployerService.ApplyAggregations(sPView, view);
            RemoteDeployerService.TransformViewData(sPView, view);
            RemoteDeployerService.ApplyViewStyle(web, sPView, view);
            if (!string.IsNullOrEmpty(view.ContentTypeId))
            {
                LogHelper.LogInfo(StringTable.GetString(63893), new object[]
                {
                    "",
                    view.ContentTypeId
                });
                // Content type resolution: the given id is looked up on the list; if not found, a
                // type with the given name is tried and its id adopted. If neither matches, or the
                // list has no content types, the given id is still used unless it equals
                // SPContentTypeId.Empty.
                SPContentTypeId empty = new SPContentTypeId(view.ContentTypeId);
                if (list.ContentTypes.Count > 0)
                {
                    SPContentType sPContentType = list.ContentTypes[empty];
                    if (sPContentType == null && !string.IsNullOrEmpty(view.ContentTypeName))
                    {
                        sPContentType = list.ContentTypes[view.ContentTypeName];
                        if (sPContentType != null)
                        {
                            empty = sPContentType.Id;
                        }
                    }
                }
                if (empty != SPContentTypeId.Empty)
                {
                    sPView.ContentTypeId = empty;
                }
            }
            LogHelper.LogInfo(StringTable.GetString(63986), new object[]
            {
                sPView.Title
            });
            LogHelper.LogInfo(StringTable.GetString(63795), new object[]
            {
                sPView.Title
            });
            // Saved once with all settings; FixCalendarRecurrence runs only after this save.
            sPView.Update();
            SharePointUtils.FixCalendarRecurrence(sPView);
            LogHelper.LogInfo(StringTable.GetString(63953), new object[]
            {
                sPView.Title
            });
            // Only links lists get the ordered flag, set through IUtilities from DataUtils.GetIOC
            // with the web URL, list ID and the new view's URL.
            if (list.BaseTemplate == SPListTemplateType.Links)
            {
                DataUtils.GetIOC<IUtilities>().ModifyViewFlags(web.Url, list.ID, sPView.Url, view.OrderedView);
            }
        }

        private static bool IsInternalSimpleView(SPHandlerView view)
        {
            SPViewSource source = view.Source;
            // True only when all tests pass: SPView source, a type matching the StringTable value
            // ignoring case, an exact base view ID, read-only, RecurrenceRowset set, and a
            // non-empty query containing the marker.
            return source == SPViewSource.SPView && string.Compare(view.Type, StringTable.GetString(63790), true) == 0 && view.BaseViewID == StringTable.GetString(61668) && view.ReadOnlyView && view.RecurrenceRowset && !string.IsNullOrEmpty(view.Query) && view.Query.IndexOf(StringTable.GetString(63785)) >= 0;
        }

        private static bool IsExternalSimpleView(SPHandlerView view)
        {
            SPViewSource source = view.Source;
            // Same tests as IsInternalSimpleView except for CAML source with RecurrenceRowset not
            // set, so a view can never match both methods.
            return source == SPViewSource.CAML && string.Compare(view.Type, StringTable.GetString(63790), true) == 0 && view.BaseViewID == StringTable.GetString(61668) && view.ReadOnlyView && !view.RecurrenceRowset && !string.IsNullOrEmpty(view.Query) && view.Query.IndexOf(StringTable.GetString(63785)) >= 0;
        }
    }
}
