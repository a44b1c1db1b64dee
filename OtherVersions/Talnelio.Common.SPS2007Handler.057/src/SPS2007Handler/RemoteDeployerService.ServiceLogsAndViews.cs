/*
 * Exposes service operations that act on a SharePoint web and on the service's own log directory.
 * Web-based operations open the web from its URL, read or change it, and dispose it in a finally
 * block. Some run their work through a ThreadHelper and wait for it before returning. The log
 * operations list files in Log.DefaultDir by write time and return one chosen file compressed,
 * after checking its name and resolved path. GetViews turns a list's views into an
 * SPHandlerViewCollection through ConvertViewCollection, ConvertView and GetViewTypeName. Several
 * operations log failures and rethrow them as FaultException<ExceptionDetail> so callers get the
 * original message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.Threading;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
        {
            string propertyBagJson;
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(webUrl);

                // A missing web is turned into an exception so that it goes through the same
                // log-and-fault path as any other failure.
                if (web == null) { throw new NullReferenceException(string.Format("[GetTrackerExtendedPropertiesCollection] Could not locate web in {0} on SourceEnviroment Server.", webUrl)); }

                DumpPropertyBagToLog(webUrl);
                // The returned string is whatever GetSourceXml produces for the given list id; it
                // is only assigned when every step above succeeded.
                propertyBagJson = SharePointUtils.GetSourceXml(web, requiredTargetListGuid);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[GetTrackerExtendedPropertiesCollection({0})]: {1}", new object[] { webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally { SharePointUtils.DisposeWebAndSite(web); }
            return propertyBagJson;
        }

        /// <summary>
        /// Clears the propertybag of all SP2010MoveListURL_ keys from web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ClearAllListSourceInfoFromWebPropertyBag(string webUrl)
        {
            try
            {
                // The removal runs as a ClearPropertyBagDelegate with the URL as its only
                // argument. Start, WaitForThread and ThrowException are called in that order, so
                // this call returns only after the helper has been waited on. Anything
                // ThrowException raises lands in the catch below and becomes a fault.
                ThreadHelper t = new ThreadHelper(new ClearPropertyBagDelegate(RemovePropertyBagEntries), new object[] { webUrl });
                t.Start();
                t.WaitForThread();
                t.ThrowException();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[ClearAllListSourceInfoFromWebPropertyBag({0})]: {1}", new object[] { webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        private static void RemovePropertyBagEntries(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);

                // The count is read before and after the removal so the log shows how many entries
                // went away.
                int webPropsCount = web.Properties.Count;
                LogHelper.LogInfo("[ClearWebPropertyBag] Properties count for {0} is {1}.", new object[] { siteUrl, webPropsCount });

                // Matching keys are collected first and removed in a second loop, because changing
                // the property bag while it is being enumerated would throw.
                var keysToRemove = new List<string>();
                foreach (DictionaryEntry prop in web.Properties)
                {
                    var key = prop.Key.ToString();
                    var value = prop.Value == null ? null : prop.Value.ToString();
                    // Only keys starting with the marker are removed; any other key is kept.
                    if (key.StartsWith("SP2010MoveListURL_") == false)
                        continue;

                    LogHelper.LogInfo("[ClearWebPropertyBag] Removing strPropName? [{0}] strPropValue? {1} From {2}", new object[] { key, value, siteUrl });
                    keysToRemove.Add(key);
                }

                foreach (var key in keysToRemove)
                {
                    // Each key is set to null instead of being removed. Properties.Update and
                    // web.Update below persist the change.
                    web.Properties[key] = null;
                }

                web.Properties.Update();
                web.Update();

                webPropsCount = web.Properties.Count;
                LogHelper.LogInfo("[ClearWebPropertyBag] Properties count for {0} Updated to {1}.", new object[] { siteUrl, webPropsCount });
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
        {
            // A null log directory and a missing directory both return null instead of an empty
            // array, so callers must handle null.
            if (Log.DefaultDir == null)
                return null;

            var all_files = new List<string>();
            try
            {
                if (Directory.Exists(Log.DefaultDir) == false)
                    return null;

                var files = Directory.GetFiles(Log.DefaultDir);
                int size = files.Length;
                for (int index = 0; index < size; index++)
                {
                    var file_info = new FileInfo(files[index]);
                    // The window is inclusive at both ends and compared against local last-write
                    // time. A file written exactly at endDate is listed.
                    if (file_info.LastWriteTime >= startDate && file_info.LastWriteTime <= endDate)
                    {
                        // Only the bare file name is returned; GetRemoteServiceLog resolves it
                        // against the same directory.
                        all_files.Add(file_info.Name);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[GetRemoteServiceLogs()] Following error occured: {0}", new object[] { ex });
                // Any I/O failure is logged and reported as null, not as a fault.
                return null;

            }
            return all_files.ToArray();
        }

        /// <summary>
        /// <para>For Debug Purpose!</para>
        /// <para>Use this method to free up as much memory as possible on a migration server!</para>
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DebugGcCollect()
        {
            // Forces a full blocking collection of all generations on the service process.
            GC.Collect();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetRemoteServiceLog(string logFileName)
        {
            // The name is checked twice: here on the raw input, and again after path resolution.
            // For example, "x\..\Cache_a.log" passes this check because it starts with "x". It
            // then resolves to "Cache_a.log" and is rejected by the second check.
            if (IsAllowedLogFile(logFileName) == false)
                return null;

            if (Log.DefaultDir == null)
                return null;

            // An empty log directory means the process's current directory, made absolute by
            // GetFullPath.
            var baseDir = Path.GetFullPath(Log.DefaultDir.Length == 0 ? "." : Log.DefaultDir);
            // If logFileName is rooted, Path.Combine returns it unchanged. IsInsideDirectory then
            // rejects it unless it lies under baseDir.
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, logFileName));
            if (IsInsideDirectory(baseDir, fullPath) == false)
                return null;

            if (IsAllowedLogFile(Path.GetFileName(fullPath)) == false)
                return null;

            // Only a path that passed all checks is read and returned compressed.
            return CompressorHelper.CompressFile(fullPath);
        }
        private static bool IsInsideDirectory(string baseDir, string fullPath)
        {
            // The separator is appended so that a sibling folder with a longer name does not
            // match. With base "C:\Logs", the path "C:\Logs2\a.log" fails because the root becomes
            // "C:\Logs\".
            var root = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsAllowedLogFile(string logFileName)
        {
            // Null is refused. Names with the three listed prefixes are refused; any other name is
            // allowed. The prefix test is case-sensitive.
            if (logFileName == null)
                return false;

            if (logFileName.StartsWith("Cache_")
                || logFileName.StartsWith("Deployer_")
                || logFileName.StartsWith("SdcDiagnostics_"))
                return false;

            return true;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPHandlerViewCollection GetViews(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            SPHandlerViewCollection hvc;
            try
            {
                LogHelper.LogInfo("[GetViews] Trying to get views list!", new object[0]);

                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // The list is looked up by its GUID in the opened web.
                var list = web.Lists[listId];

                if (list.Views.Count <= 0)
                {
                    LogHelper.LogInfo("[GetViews] List count <= 0", new object[0]);
                    // A list with no views yields null. The finally block still disposes the web.
                    return null;
                }

                hvc = ConvertViewCollection(list.Views);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[GetViews] List {0} Site {1} Error: {2}", new object[] { listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return hvc;
        }
        private static SPHandlerViewCollection ConvertViewCollection(SPViewCollection list)
        {
            try
            {
                LogHelper.LogInfo("[ConstructViewCollection] Going to add {0} fields to view-collection", new object[] { list.Count });

                var collection = new SPHandlerViewCollection(list.Count);

                foreach (SPView item in list)
                {
                    // Hidden views are kept only when they have no title and their URL contains
                    // the list's root folder URL. Any other hidden view is skipped.
                    if (item.Hidden &&
                        (!String.IsNullOrEmpty(item.Title) ||
                        !item.ServerRelativeUrl.Contains(item.Views.List.RootFolder.Url)))
                    {
                        continue;
                    }
                    SPHandlerView currentitem = ConvertView(item);
                    // A null result means ConvertView failed and already logged it. An item the
                    // collection already contains is skipped, so duplicates are not added.
                    if (currentitem == null || collection.Contains(currentitem)) { continue; }
                    collection.Add(currentitem);

                }
                LogHelper.LogInfo("[ConstructViewCollection] Finished to add {0} fields to view-collection", new object[] { collection.Count });
                return collection;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[ConstructViewCollection] Failed due following exception: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        private static SPHandlerView ConvertView(SPView o)
        {
            try
            {
                var viewFields = new List<string>(o.ViewFields.Count);
                foreach (var item in o.ViewFields)
                {
                    // View fields may come back as plain names or as SPField objects; fields use
                    // their StaticName. Any other type is logged and left out.
                    if (item is string)
                        viewFields.Add(item.ToString());
                    else
                        if (item is SPField)
                        viewFields.Add(((SPField)item).StaticName);
                    else
                        LogHelper.LogInfo("[ConstructView] Unkown item viewFields type ({0}).", new object[] { item.GetType().ToString() });

                }

                // Aggregations, Query and ViewData are wrapped in their element tags so each
                // fragment becomes a single-rooted XML string. Level and Scope are mapped by enum
                // name, so a name missing from the target enum throws. The outer catch then
                // returns null and the view is dropped.
                var rootSPview = new SPHandlerView(o.Title, o.ID, viewFields, o.BaseViewID)
                {
                    ViewFieldsStr = o.ViewFields.SchemaXml,
                    Aggregations = "<Aggregations>" + o.Aggregations + "</Aggregations>",
                    AggregationsStatus = o.AggregationsStatus,
                    BaseViewID = o.BaseViewID,
                    ContentTypeId = o.ContentTypeId.ToString(),
                    DefaultView = o.DefaultView,
                    DefaultViewForContentType = o.DefaultViewForContentType,
                    EditorModified = o.EditorModified,
                    Formats = o.Formats,
                    Hidden = o.Hidden,
                    IncludeRootFolder = o.IncludeRootFolder,
                    Level = (SPHandlerFileLevel)Enum.Parse(typeof(SPHandlerFileLevel),
                                                    o.Level.ToString()),
                    MobileDefaultView = o.MobileDefaultView,
                    MobileView = o.MobileView,
                    ModerationType = o.ModerationType,
                    OpenApplicationExtension = o.OpenApplicationExtension,
                    OrderedView = o.OrderedView,
                    Paged = o.Paged,
                    PersonalView = o.PersonalView,
                    PropertiesXml = o.PropertiesXml,
                    Query = "<Query>" + o.Query + "</Query>",
                    ReadOnlyView = o.ReadOnlyView,
                    RecurrenceRowset = o.RecurrenceRowset,
                    RequiresClientIntegration = o.RequiresClientIntegration,
                    RowLimit = o.RowLimit,
                    RowLimitExceeded = o.RowLimitExceeded,
                    Scope = (SPHandlerViewScope)Enum.Parse(typeof(SPHandlerViewScope), o.Scope.ToString()),
                    ServerRelativeUrl = o.ServerRelativeUrl,
                    StyleId = o.StyleID,
                    Threaded = o.Threaded,
                    ToolbarTemplateName = o.ToolbarTemplateName,
                    ToolbarType = o.ToolbarType,
                    Type = GetViewTypeName(o),
                    Url = o.Url,
                    ViewData = "<ViewData>" + o.ViewData + "</ViewData>",

                };

                // The content type name is filled only when the list has content types enabled and
                // at least one exists. An id with no match leaves ContentTypeName unset.
                if (o.ParentList.ContentTypesEnabled && o.ParentList.ContentTypes.Count > 0)
                {
                    var cType = o.ParentList.ContentTypes[o.ContentTypeId];
                    if (cType != null)
                        rootSPview.ContentTypeName = cType.Name;
                }

                // An empty schema skips calendar-scope detection and leaves CalanderViewScope at
                // its default.
                var sSchemaXml = o.SchemaXml;
                if (!string.IsNullOrEmpty(sSchemaXml))
                {
                    try
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sSchemaXml);
                        var rootElement = xmlDoc.DocumentElement;
                        if (rootElement == null)
                        {
                            throw new NullReferenceException("root element is null");
                        }

                        var xmlAttributes = rootElement.SelectSingleNode("Toolbar");
                        if (xmlAttributes != null)
                        {
                            // The Toolbar element's inner XML is split into pieces. Empty pieces
                            // and one-character pieces are ignored.
                            var pointmonths = xmlAttributes.InnerXml.Split(defaultNames, StringSplitOptions.None);
                            for (var i = 0; i < pointmonths.Length; i++)
                            {
                                var value = pointmonths[i];
                                if (!string.IsNullOrEmpty(value) && value.Length != 1)
                                {
                                    var doc = string.Format(@"<root>{0}</root>", value.Trim(StringSplits.SemiColon));
                                    // Reloading into the same document is possible because
                                    // rootElement and the Toolbar node were already taken from the
                                    // first load.
                                    xmlDoc.LoadXml(doc);
                                    var xmlElement = xmlDoc.DocumentElement;
                                    bool isDefaultView;
                                    if (xmlElement != null &&
                                        (bool.TryParse(xmlElement.Attributes["DefaultView"].Value, out isDefaultView) && isDefaultView))
                                    {
                                        // The first default piece decides the scope: "month" gives
                                        // CurrentMonth, "week" gives WeekWithWeekend, and any
                                        // other type gives Dynamic.
                                        var type = xmlElement.Attributes["Type"].Value.ToLower();
                                        if (type == "month")
                                        {
                                            rootSPview.CalanderViewScope = SPCalanderViewScope.CurrentMonth;
                                        }
                                        else if (type == "week")
                                        {
                                            rootSPview.CalanderViewScope = SPCalanderViewScope.WeekWithWeekend;
                                        }
                                        else
                                        {
                                            rootSPview.CalanderViewScope = SPCalanderViewScope.Dynamic;
                                        }
                                    }
                                }
                            }
                        }
                        else if (o.ParentList.BaseTemplate == SPListTemplateType.Events)
                        {
                            // Without a Toolbar element, an events list's view with base id "0" is
                            // treated as Dynamic.
                            if (o.BaseViewID == "0")
                            {
                                rootSPview.CalanderViewScope = SPCalanderViewScope.Dynamic;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse failure, such as malformed XML or a missing attribute, falls
                        // back to Dynamic instead of dropping the view.
                        rootSPview.CalanderViewScope = SPCalanderViewScope.Dynamic;
                    }
                }

                // Marks the view as read from the source environment.
                rootSPview.Source = SPViewSource.SourceEnv;
                return rootSPview;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[ConstructView] Failed due following exception: {0}", new object[] { ex });
                // Returning null lets ConvertViewCollection skip this one view and carry on with
                // the rest.
                return null;
            }
        }

        private static string GetViewTypeName(SPView o)
        {
            // Parsing ignores case, so "calendar" becomes "Calendar". A type name that is not in
            // the enum throws, and ConvertView then returns null.
            var spViewTypeStr = Enum.Parse(typeof(SPViewCollection.SPViewType), o.Type, true).ToString();
            if (string.IsNullOrEmpty(spViewTypeStr))
            {
                LogHelper.LogInfo("[ConstructView] View type none (Title: {0})", new object[] { o.Title });
                return SPViewCollection.SPViewType.Html.ToString();
            }
            return spViewTypeStr;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
        {
            // NoIssue returns true at once, without opening the site or starting a thread.
            if (listHandleViews == ListHandleViews.NoIssue) { return true; }
            try
            {
                var t = new ThreadHelper(new UpdateViewsDelegate(ProcessListViews), new object[] { siteUrl, listId, spHandlerViewCollection, listHandleViews });
                t.Start();
                t.WaitForThread();
                t.ThrowException();
                // A null or non-boolean Output counts as false.
                return t.Output is bool && (bool)t.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("[UpdateListViews] failed due following exception: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
