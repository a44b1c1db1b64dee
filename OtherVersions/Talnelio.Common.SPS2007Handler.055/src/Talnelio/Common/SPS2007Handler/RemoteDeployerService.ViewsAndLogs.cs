/*
 * Serves remote calls that read or clear a site's property bag, list and fetch service log files,
 * turn a list's views into SPHandlerView objects and pass view collections on to be applied to a
 * target list. The SharePoint operations open an SPWeb through SharePointUtils and release it in a
 * finally block. They log any failure and rethrow it as FaultException<ExceptionDetail>, so the
 * caller receives the exception details. The two operations that change data run through a
 * ThreadHelper. GetViews feeds ConvertViews, which calls ConvertView and GetViewType for each
 * view. A view that fails to convert comes back as null and is dropped, so one bad view does not
 * fail the whole call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteServices Members

        #region GetExistingTargetListPropertyBag

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
        {
            // Declared outside the try so the finally block can dispose it, even when opening or
            // reading fails.
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(webUrl);
                // A null web is turned into an exception here, so it reaches the catch below and
                // leaves the service as a fault rather than as a null result.
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringResolver.GetString(21859), webUrl));
                }

                // The bag is written to the log before the XML is read, so the log shows its state
                // even if GetSourceXml then throws.
                DumpPropertyBagToLog(webUrl);
                return SharePointUtils.GetSourceXml(web, requiredTargetListGuid);
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(16227), new object[] { webUrl, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                // Runs on success and on failure, including after the fault is thrown from the
                // catch.
                SharePointUtils.DisposeWeb(web);
            }
        }

        #endregion

        #region ClearAllListSourceInfoFromWebPropertyBag

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ClearAllListSourceInfoFromWebPropertyBag(string webUrl)
        {
            try
            {
                // The work runs in RemoveListSourceProperties through a ThreadHelper built with
                // the web URL as its only argument.
                ThreadHelper clearPropertyBag =
                    new ThreadHelper(new ClearPropertyBagCallback(RemoveListSourceProperties), new object[] { webUrl });
                // The helper is started, waited on and then asked to rethrow, in that order. Any
                // exception raised here is logged by the catch below and turned into a fault.
                clearPropertyBag.Start();
                clearPropertyBag.WaitForThread();
                clearPropertyBag.ThrowException();
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(21933), new object[] { webUrl, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        /// <summary>
        /// Removes every property-bag entry whose key ends with a fixed resource suffix, then saves
        /// the bag and the web. It logs the property count before and after, and each key it
        /// removes.
        /// </summary>
        private static void RemoveListSourceProperties(string webUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(webUrl);

                int countBefore = web.Properties.Count;
                LogHelper.WriteInfoLog(StringResolver.GetString(21912), new object[] { webUrl, countBefore });

                // Keys are gathered first and removed in a second loop, because changing the
                // property collection while the foreach is enumerating it would throw.
                List<string> keysToClear = new List<string>();
                foreach (DictionaryEntry entry in web.Properties)
                {
                    string key = entry.Key.ToString();
                    string value = entry.Value.ToString();

                    // Only keys ending with the resource suffix are collected. All other entries
                    // stay untouched.
                    if (!key.EndsWith(StringResolver.GetString(13609)))
                    {
                        continue;
                    }

                    LogHelper.WriteInfoLog(StringResolver.GetString(23090), new object[] { key, value, webUrl });
                    keysToClear.Add(key);
                }

                foreach (string key in keysToClear)
                {
                    // Setting an entry to null is how this code clears it. The change is only
                    // persisted by the two Update calls that follow.
                    web.Properties[key] = null;
                }

                // The bag is saved first and the web second. Both calls are needed for the
                // removals to be stored.
                web.Properties.Update();
                web.Update();

                // Read after saving, so the logged count shows the removed entries, for example 12
                // before and 9 after when three keys matched.
                int countAfter = web.Properties.Count;
                LogHelper.WriteInfoLog(StringResolver.GetString(23149), new object[] { webUrl, countAfter });
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        #endregion


        /// <summary>
        /// Returns the names, not full paths, of files in the log directory whose last write time
        /// falls within startDate to endDate, with both bounds included. The result is null when
        /// there is no log directory, when it does not exist or when any error occurs. It is an
        /// empty array when no file is in range.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
        {
            if (Log.DefaultDir == null) return null;
            List<string> retList = new List<string>();

            try
            {
                if (!Directory.Exists(Log.DefaultDir))
                {
                    return null;
                }

                string[] files = Directory.GetFiles(Log.DefaultDir);
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fi = new FileInfo(files[i]);
                    // LastWriteTime is in local time and is compared directly with the given
                    // dates. A file written exactly at endDate is still included.
                    if (fi.LastWriteTime < startDate || fi.LastWriteTime > endDate) continue;
                    retList.Add(fi.Name);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as null instead of as a fault, unlike the
                // SharePoint operations.
                LogHelper.WriteInfoLog(StringResolver.GetString(23182), new object[] { ex });
                return null;
            }

            return retList.ToArray();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DebugGcCollect()
        {
            // Forces an immediate garbage collection of all generations and blocks until it
            // completes.
            GC.Collect();
        }

        /// <summary>
        /// Returns the compressed contents of one log file, or null when the name is rejected or no
        /// log directory is set.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetRemoteServiceLog(string logFileName)
        {
            // The name is checked before it is combined with the directory, so only a bare file
            // name inside Log.DefaultDir can be read.
            if (IsAllowedLogFile(logFileName) == false)
            {
                return null;
            }

            if (Log.DefaultDir == null) return null;
            return CompressorHelper.CompressFile(Path.Combine(Log.DefaultDir, logFileName));
        }

        /// <summary>
        /// Accepts only a bare file name that does not start with one of three reserved prefixes.
        /// </summary>
        private static bool IsAllowedLogFile(string logFileName)
        {
            if (logFileName == null) return false;

            // Path.GetFileName strips any directory part, so a name such as "sub\a.log" gives
            // "a.log". That does not equal the input, and the name is rejected.
            if (logFileName.Length == 0 || logFileName == "." || logFileName == ".."
                || !string.Equals(Path.GetFileName(logFileName), logFileName, StringComparison.Ordinal))
            {
                return false;
            }

            // The prefix match is case-sensitive under the current culture. Files whose names
            // begin with these prefixes are never returned.
            if (logFileName.StartsWith("TalnelioDBConnection") || logFileName.StartsWith("TalnelioDestinationErrors")
                || logFileName.StartsWith("TalnelioLinkResolver"))
            {
                return false;
            }


            return true;
        }


        #region GetViews


        /// <summary>
        /// Returns the converted views of the list with the given id on the site. It returns null
        /// when the list has no views at all, and throws a fault when the site or list cannot be
        /// read.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPHandlerViewCollection GetViews(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(23287), new object[0]);
                web = SharePointUtils.OpenWeb(siteUrl);

                // The list indexer is used without a null check; a missing list surfaces as an
                // exception in the catch below.
                SPList list = web.Lists[listId];

                if (list.Views.Count <= 0)
                {
                    LogHelper.WriteInfoLog(Resource.ListHasNoViews, new object[0]);

                    // No views gives null, not an empty collection. Callers have to handle both
                    // null and empty results.
                    return null;
                }

                return ConvertViews(list.Views);
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(23337), new object[] { listId, siteUrl, exception });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        #endregion

        #region UpdateListViews

        /// <summary>
        /// Converts each view that passes the hidden-view filter, dropping conversions that failed
        /// and duplicates. The returned count can therefore be lower than the source count, which
        /// is logged on entry.
        /// </summary>
        private static SPHandlerViewCollection ConvertViews(SPViewCollection spViewCollection)
        {
            try
            {
                LogHelper.WriteInfoLog(Resource.ProducingViewListOfList, new object[] { spViewCollection.Count });

                SPHandlerViewCollection retList = new SPHandlerViewCollection(spViewCollection.Count);
                foreach (SPView view in spViewCollection)
                {
                    // A visible view always reaches conversion. A hidden view is skipped if it has
                    // a title. An untitled hidden view is kept only if its URL contains the list's
                    // root folder URL. For example, an untitled hidden view at
                    // "/sites/a/Lists/Tasks/x.aspx" is kept for a root folder "Lists/Tasks".
                    if (view.Hidden)
                    {
                        if (!string.IsNullOrEmpty(view.Title))
                        {
                            continue;
                        }

                        string webServerRelativeUrl = view.Views.List.RootFolder.Url;
                        if (!view.ServerRelativeUrl.Contains(webServerRelativeUrl))
                        {
                            continue;
                        }
                    }

                    SPHandlerView spView = ConvertView(view);

                    // ConvertView returns null when it catches an error, so a single bad view is
                    // skipped instead of failing the whole list.
                    if (spView == null)
                    {
                        continue;
                    }

                    // The collection's Contains decides what counts as a duplicate. The first
                    // occurrence wins.
                    if (retList.Contains(spView))
                    {
                        continue;
                    }

                    retList.Add(spView);
                }

                LogHelper.WriteInfoLog(Resource.SucceedProducingViewListOfListActualReturnedOnlyValue, new object[] { retList.Count });

                return retList;
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(Resource.ExceptionCreateViewException, new object[] { exception });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }


        /// <summary>
        /// Copies the properties of one SharePoint view into a new SPHandlerView and derives its
        /// calendar scope from the view schema. It returns null if any step outside the inner
        /// schema block throws.
        /// </summary>
        private static SPHandlerView ConvertView(SPView spView)
        {
            try
            {
                List<string> viewFields = new List<string>(spView.ViewFields.Count);
                // String entries are kept as they are, and SPField entries contribute their
                // StaticName. Any other type is logged and left out of the field list.
                foreach (object viewField in spView.ViewFields)
                {
                    var s = viewField as string;
                    if (s != null)
                    {
                        viewFields.Add(viewField.ToString());
                        continue;
                    }

                    if (viewField is SPField)
                    {
                        viewFields.Add(((SPField)viewField).StaticName);
                        continue;
                    }

                    LogHelper.WriteInfoLog("Got viewField of type '{0}'", new object[] { viewField.GetType().ToString() });
                }

                #region Create view
                // Aggregations, Query and ViewData are wrapped in their own XML tags. Level and
                // Scope are mapped to the handler enums by name, so a name missing from the target
                // enum throws and the view becomes null.
                SPHandlerView newSpView = new SPHandlerView(spView.Title, spView.ID, viewFields, spView.BaseViewID)
                                              {
                                                  ViewFieldsStr = spView.ViewFields.SchemaXml,
                                                  Aggregations =
                                                      " <" + SPHandlerView.XmlViewTags.ViewAggregationsTag + ">" + spView.Aggregations + "</" +
                                                      SPHandlerView.XmlViewTags.ViewAggregationsTag + ">",
                                                  AggregationsStatus = spView.AggregationsStatus,
                                                  BaseViewID = spView.BaseViewID,
                                                  ContentTypeId = spView.ContentTypeId.ToString(),
                                                  DefaultView = spView.DefaultView,
                                                  DefaultViewForContentType = spView.DefaultViewForContentType,
                                                  EditorModified = spView.EditorModified,
                                                  Formats = spView.Formats,
                                                  Hidden = spView.Hidden,
                                                  IncludeRootFolder = spView.IncludeRootFolder,
                                                  Level = (SPHandlerFileLevel)Enum.Parse(typeof(SPHandlerFileLevel), spView.Level.ToString()),
                                                  MobileDefaultView = spView.MobileDefaultView,
                                                  MobileView = spView.MobileView,
                                                  ModerationType = spView.ModerationType,
                                                  OpenApplicationExtension = spView.OpenApplicationExtension,
                                                  OrderedView = spView.OrderedView,
                                                  Paged = spView.Paged,
                                                  PersonalView = spView.PersonalView,
                                                  PropertiesXml = spView.PropertiesXml,
                                                  Query = "<" + SPHandlerView.XmlViewTags.QueryTag + ">" + spView.Query + "</" +
                                                              SPHandlerView.XmlViewTags.QueryTag + ">",
                                                  ReadOnlyView = spView.ReadOnlyView,
                                                  RecurrenceRowset = spView.RecurrenceRowset,
                                                  RequiresClientIntegration = spView.RequiresClientIntegration,
                                                  RowLimit = spView.RowLimit,
                                                  RowLimitExceeded = spView.RowLimitExceeded,
                                                  Scope = (SPHandlerViewScope)Enum.Parse(typeof(SPHandlerViewScope), spView.Scope.ToString()),
                                                  ServerRelativeUrl = spView.ServerRelativeUrl,
                                                  StyleId = spView.StyleID,
                                                  Threaded = spView.Threaded,
                                                  ToolbarTemplateName = spView.ToolbarTemplateName,
                                                  ToolbarType = spView.ToolbarType,
                                                  Type = GetViewType(spView),
                                                  Url = spView.Url,

                                                  ViewData = "<" + SPHandlerView.XmlViewTags.ViewDataTag + ">" + spView.ViewData + "</" + SPHandlerView.XmlViewTags.ViewDataTag + ">",
                                              };
                #endregion

                // The content type name is filled in only when the list has content types enabled
                // and defines at least one. A lookup that finds nothing leaves the name unset.
                if (spView.ParentList.ContentTypesEnabled && spView.ParentList.ContentTypes.Count > 0)
                {
                    SPContentType contentType = spView.ParentList.ContentTypes[spView.ContentTypeId];
                    if (contentType != null)
                    {
                        newSpView.ContentTypeName = contentType.Name;
                    }
                }

                string schemaXml = spView.SchemaXml;

                // Everything inside this block affects only CalanderViewScope. Any error in it
                // sets the scope to Regular instead of failing the conversion.
                if (!string.IsNullOrEmpty(schemaXml))
                {
                    try
                    {
                        XmlDocument schmea = new XmlDocument();
                        schmea.LoadXml(schemaXml);

                        XmlElement documentElement = schmea.DocumentElement;
                        if (documentElement != null)
                        {
                            XmlNode viewHeaders = documentElement.SelectSingleNode(SPHandlerView.XmlViewTags.ViewToolbarTag);

                            if (viewHeaders != null)
                            {
                                // The toolbar's inner XML is split into pieces that are parsed one
                                // by one. The text is taken before the document is reused, so
                                // reloading it below does not affect the loop.
                                string[] viewToolbar = viewHeaders.InnerXml.Split(DefaultNames, StringSplitOptions.None);

                                for (int index = 0; index < viewToolbar.Length; index++)
                                {
                                    string type = viewToolbar[index];

                                    if (string.IsNullOrEmpty(type))
                                    {
                                        continue;
                                    }

                                    // Empty pieces and single-character pieces are skipped before
                                    // any parsing.
                                    if (type.Length == 1)
                                    {
                                        continue;
                                    }

                                    // Semicolons are trimmed from both ends and the piece is
                                    // wrapped in a root element, so its attributes can be read
                                    // from a single element.
                                    string val = @"<root>" + type.Trim(StringSplits.SemiColon) + @"</root>";

                                    schmea.LoadXml(val);
                                    XmlNode newChild = schmea.DocumentElement;
                                    bool bool1;

                                    // A missing attribute raises an exception that the inner catch
                                    // turns into Regular. Only a value that parses as true, such
                                    // as "True", changes the scope.
                                    if (bool.TryParse(newChild.Attributes[XmlViewTagTypes.ATTR_GROUPING_ENABLED].Value, out bool1) && bool1)
                                    {
                                        // The match ignores case, so "RecursiveAll" becomes
                                        // "recursiveall" and gives InheerintAll. When several
                                        // pieces have grouping enabled, the last one decides the
                                        // scope.
                                        string par = newChild.Attributes[XmlViewTagTypes.ATTR_VIEW_SCOPE].Value.ToLower();

                                        if (par == "recursive")
                                        {
                                            newSpView.CalanderViewScope = SPCalanderViewScope.Inheerit;
                                        }
                                        else if (par == "recursiveall")
                                        {
                                            newSpView.CalanderViewScope = SPCalanderViewScope.InheerintAll;
                                        }
                                        else
                                        {
                                            newSpView.CalanderViewScope = SPCalanderViewScope.Regular;
                                        }
                                    }
                                }
                            }
                            else if (spView.ParentList.BaseTemplate == SPListTemplateType.Events)
                            {
                                if (spView.BaseViewID == SPHandlerView.CALENDAR_VIEW_BASE_VIEW_ID)
                                {
                                    newSpView.CalanderViewScope = SPCalanderViewScope.Regular;
                                }
                            }
                        }
                        else
                        {
                            // Raised on purpose so the catch below applies the Regular default.
                            throw new NullReferenceException(StringResolver.GetString(22551));
                        }
                    }
                    catch (Exception)
                    {
                        newSpView.CalanderViewScope = SPCalanderViewScope.Regular;
                    }
                }

                // Set last, on every successfully converted view.
                newSpView.Source = SPViewSource.OtherSite;

                return newSpView;
            }
            catch (Exception exception)
            {
                LogHelper.WriteInfoLog(Resource.ExceptionCreateSpView, new object[] { exception });
                return null;
            }
        }

        /// <summary>
        /// Parses the view's Type string into SPViewCollection.SPViewType, ignoring case, and
        /// returns the enum name. Logging and falling back to Html happen only when that name comes
        /// out empty. A string that does not parse throws to ConvertView, which then drops the
        /// view.
        /// </summary>
        private static string GetViewType(SPView spView)
        {
            string str = Enum.Parse(typeof(SPViewCollection.SPViewType), spView.Type, true).ToString();
            if (!string.IsNullOrEmpty(str))
            {
                return str;
            }

            LogHelper.WriteInfoLog(Resource.ViewTypeNotSupportedWillTryToProduceAndReturnValue, new object[] { spView.Title });

            return SPViewCollection.SPViewType.Html.ToString();
        }


        #endregion

        #region UpdateListViews

        /// <summary>
        /// Returns true at once, without touching the site, when the caller asked for no views on
        /// the target. Otherwise the update is handed to ConfigureListViews through a ThreadHelper.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
        {
            if (listHandleViews.Equals(ListHandleViews.DoNotCreateViewsOnTargetList))
            {
                return true;
            }

            try
            {
                // The order of these parameters has to match the signature of ConfigureListViews
                // that the ListViewHandler delegate wraps.
                var methodParameters = new object[] { siteUrl, listId, spHandlerViewCollection, listHandleViews };
                ThreadHelper updateListViews = new ThreadHelper(new ListViewHandler(ConfigureListViews), methodParameters);
                updateListViews.Start();
                updateListViews.WaitForThread();
                updateListViews.ThrowException();

                // The result is true only when the worker's Output is a boxed true. A null or
                // non-boolean output gives false.
                return updateListViews.Output is bool && (bool)updateListViews.Output;
            }
            catch (Exception exception)
            {
                // Any failure, including one rethrown from the worker, is logged and reaches the
                // caller as a fault, not as false.
                LogHelper.WriteInfoLog(StringResolver.GetString(22769), new object[] { exception });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        #endregion
        #endregion
    }
}
