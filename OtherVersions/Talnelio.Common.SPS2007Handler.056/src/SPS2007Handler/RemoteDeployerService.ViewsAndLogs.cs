/*
 * Exposes service operations that read and clear SharePoint web property-bag entries, list and
 * fetch this service's log files, force a garbage collection, convert a list's views into
 * SPHandlerView objects and hand view updates to a worker. Failures in the SharePoint operations
 * are logged through LogHelper and rethrown to the client as FaultException<ExceptionDetail>.
 * Every SPWeb opened with SharePointHelper.OpenWeb is passed to DisposeWebAndSite in a finally
 * block. Clearing and updating run through a ThreadHelper: the code starts it, waits for it, calls
 * ThrowException and only then reads Output. GetViews hands the list's views to ToHandlerViews,
 * which filters them and maps each one through ToHandlerView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007RH.SDC;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the text that SharePointHelper.GetSourceXml produces for the given list GUID
        /// string, after DumpPropertyBagToLog has run for the same URL.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
	    public string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
        {
            // Starts as null so the finally block has a value to pass even when OpenWeb throws.
            SPWeb currentWeb = null;
            try
            {
                currentWeb = SharePointHelper.OpenWeb(webUrl);
                if (currentWeb != null)
                {
                    DumpPropertyBagToLog(webUrl);

                    var tarList = SharePointHelper.GetSourceXml(currentWeb, requiredTargetListGuid);

                    return tarList;
                }
                // Thrown inside the try, so a web that fails to open is logged and turned into a
                // fault by the catch below, the same as any other error.
                throw new NullReferenceException(string.Format("web {0} is null", webUrl));
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to GetExistingTargetList on site {0}. Exception: {1}", new object[] { webUrl, ex });
                // The fault carries an ExceptionDetail of the original exception and uses its
                // message as the reason, so the client sees the cause rather than a generic
                // service error.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(currentWeb);
            }
        }

        /// <summary>
        /// Runs ClearWebPropertyBagEntries on a ThreadHelper with webUrl as its only argument and
        /// blocks until the work finishes. ThrowException is called before returning, and any
        /// exception that reaches the catch is logged and sent back as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
	    public void ClearAllListSourceInfoFromWebPropertyBag(string webUrl)
        {
            try
            {
                var thelper = new ThreadHelper(new ClearPropertyBagDelegate(ClearWebPropertyBagEntries), new object[] { webUrl });
                thelper.Start();
                thelper.WaitForThread();
                thelper.ThrowException();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to ClearWebPropertyFunc for web {0}. Exception: {1}", new object[] { webUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

	    /// <summary>
	    /// Removes every web property whose key ends in "_lst" and logs the property count before
	    /// and after. It has no catch, so errors go to whoever invoked the delegate, and the
	    /// finally still releases the web.
	    /// </summary>
	    private static void ClearWebPropertyBagEntries(string webUrl)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(webUrl);
                int count = spWeb.Properties.Count;
                LogHelper.LogInfo("clearing list properties at web {0} has {1} properties", new object[] { webUrl, count });
                // Matching keys are gathered first and changed in a second loop because assigning
                // entries while enumerating spWeb.Properties would modify the collection under the
                // active enumerator.
                var keysToClear = new List<string>();
                foreach (DictionaryEntry dictionaryEntry in spWeb.Properties)
                {
                    var key = dictionaryEntry.Key.ToString();
                    // A null value is logged as null rather than converted with ToString().
                    var val = dictionaryEntry.Value == null ? null : dictionaryEntry.Value.ToString();
                    // EndsWith here is case-sensitive. For keys "Docs_lst", "Docs_LST" and
                    // "Title", only "Docs_lst" is cleared.
                    if(!key.EndsWith("_lst"))
                        continue;

                    LogHelper.LogInfo("clearing {0} : {1} value from web property bag {2}", new object[] { key, val, webUrl });
                    keysToClear.Add(key);
                }
                foreach (var key in keysToClear)
                {
                    // Each matched entry is set to null. Properties.Update and spWeb.Update then
                    // write the changed bag back, which is why newCount is read only after both
                    // calls.
                    spWeb.Properties[key] = null;
                }
                spWeb.Properties.Update();
                spWeb.Update();

                var newCount = spWeb.Properties.Count;
                LogHelper.LogInfo("Properties at web {0} has {1} properties after cleanup", new object[] { webUrl, newCount });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Returns the bare file names, not full paths, of files in Log.DefaultDir whose last write
        /// time falls within the range. Returns null when the directory is unset, does not exist or
        /// cannot be read, and returns an empty array when no file matches.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
        {
            if (Log.DefaultDir == null)
                return null;
            var list = new List<string>();
            try
            {
                if (!Directory.Exists(Log.DefaultDir))
                    return null;
                var files = Directory.GetFiles(Log.DefaultDir);
                int i = 0;
                while (i < files.Length)
                {
                    var file = new FileInfo(files[i]);
                    // Both bounds are inclusive. With startDate at 00:00 on the 1st and endDate at
                    // 00:00 on the 2nd, a file written exactly at 00:00 on the 2nd is listed.
                    // LastWriteTime is local time, and DateTime comparison ignores Kind, so UTC
                    // arguments are compared as if they were local.
                    if (file.LastWriteTime >= startDate && file.LastWriteTime <= endDate)
                    {
                        list.Add(file.Name);
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                // Any IO or access error is logged and reported to the caller only as null.
                LogHelper.LogInfo("Failed to get a list of debug files:", new object[] { ex });
                return null;
            }

            return list.ToArray();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DebugGcCollect()
        {
            // Forces a blocking collection of all generations in the service process.
            GC.Collect();
        }

        /// <summary>
        /// Returns the named log file as compressed by CompressorHelper.CompressFile. Returns null
        /// when the name fails validation or no log directory is configured.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] GetRemoteServiceLog(string logFileName)
        {
            // Validation must come before Path.Combine. A rooted second argument would replace
            // DefaultDir, and ".." would point outside it. Directory separators and ':' are
            // invalid file-name characters, so such names are refused here.
            if (!IsValidLogFileName(logFileName))
                return null;

            if (Log.DefaultDir == null)
                return null;

            return CompressorHelper.CompressFile(Path.Combine(Log.DefaultDir, logFileName));

        }

        /// <summary>
        /// Accepts only a single non-empty file name, not "." or "..", with no invalid file-name
        /// characters. The name must also not start with the LogName.RProxy, LogName.ConfigService
        /// or LogName.Srm prefixes (case-sensitive), so those logs cannot be fetched through
        /// GetRemoteServiceLog.
        /// </summary>
        private static bool IsValidLogFileName(string fileName)
        {
            return fileName != null &&
                   fileName.Length > 0 &&
                   fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                   fileName != "." &&
                   fileName != ".." &&
                   !(fileName.StartsWith(LogName.RProxy) ||
                     fileName.StartsWith(LogName.ConfigService) ||
                     fileName.StartsWith(LogName.Srm));
        }

		/// <summary>
		/// Looks up the list by ID in the opened web and converts its views. A list with no views
		/// yields null, not an empty collection, so callers must handle null.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPHandlerViewCollection GetViews(string siteUrl, Guid listId)
        {
            SPWeb spWeb = null;
            SPHandlerViewCollection collection;
            try
            {
                LogHelper.LogInfo("GetViews", new object[0]);
                spWeb = SharePointHelper.OpenWeb(siteUrl);
                SPList spList = spWeb.Lists[listId];
                SPViewCollection views = spList.Views;
                if (views.Count <= 0)
                {
                    LogHelper.LogInfo("Views list is empty", new object[0]);
                    collection = null;
                }
                else
                    collection = ToHandlerViews(views);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to GetViews for list {0} inside {1}. Exception: ", new object[] { listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
            return collection;
        }

        /// <summary>
        /// Walks the views with an explicit enumerator that is disposed in the finally block.
        /// Titled hidden views are skipped. An untitled hidden view is kept only when its
        /// ServerRelativeUrl contains the list's root folder URL; for example,
        /// "/sites/a/Lists/Tasks/v.aspx" contains "Lists/Tasks". Views whose conversion returned
        /// null, and views ret.Contains already reports, are left out.
        /// </summary>
        private static SPHandlerViewCollection ToHandlerViews(SPViewCollection oViews)
        {
            try
            {
                LogHelper.LogInfo("attempting to get the views collection. found {0} views", new object[] { oViews.Count });
                // The capacity is the full view count, but skipped views can leave the final Count
                // smaller.
                var ret = new SPHandlerViewCollection(oViews.Count);
                IEnumerator enumerator = oViews.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        SPView view = (SPView) enumerator.Current;
                        if (view.Hidden)
                        {
                            if (!string.IsNullOrEmpty(view.Title))
                                continue;
                            string url = view.Views.List.RootFolder.Url;
                            if (!view.ServerRelativeUrl.Contains(url))
                                continue;
                        }
                        SPHandlerView spHandlerView = ToHandlerView(view);
                        if (spHandlerView != null && !ret.Contains(spHandlerView))
                            ret.Add(spHandlerView);
                    }
                }
                finally
                {
                    IDisposable idisp = enumerator as IDisposable;
                    if (idisp != null)
                    {
                        idisp.Dispose();
                    }
                }
                LogHelper.LogInfo("got the views collection of size {0}", new object[] { ret.Count });
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GenerateViews failed to get views", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Converts one SPView into an SPHandlerView, or returns null when anything in the
        /// conversion throws. The caller relies on that null to drop the view instead of failing
        /// the whole list.
        /// </summary>
        private static SPHandlerView ToHandlerView(SPView x)
        {
            SPHandlerView ret;
            try
            {
                List<string> list = new List<string>(x.ViewFields.Count);
                IEnumerator enumerator = x.ViewFields.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        object current = enumerator.Current;
                        // View fields that are strings are kept as they are and SPField entries
                        // are kept by StaticName. Anything else is logged and left out of the
                        // field list.
                        if (current is string)
                        {
                            list.Add(current.ToString());
                        }
                        else if (current is SPField)
                        {
                            list.Add(((SPField)current).StaticName);
                        }
                        else
                            LogHelper.LogInfo("View field type unknown {0}", new object[] { current.GetType().ToString() });
                    }
                }
                finally
                {
                    IDisposable idisp = enumerator as IDisposable;
                    if (idisp != null)
                    {
                        idisp.Dispose();
                    }
                }

                // Aggregations, Query and ViewData are each wrapped in their own element so that
                // every stored value is a single XML element.
                var spHandlerView = new SPHandlerView(x.Title, x.ID, list, x.BaseViewID)
                                        {
                                            ViewFieldsStr =
                                                x.ViewFields.SchemaXml,
                                            Aggregations = "<Aggregations>" + x.Aggregations + "</Aggregations>",
                                            AggregationsStatus =
                                                x.AggregationsStatus,
                                            BaseViewID = x.BaseViewID
                                        };
                spHandlerView.ContentTypeId = x.ContentTypeId.ToString();
                spHandlerView.DefaultView = x.DefaultView;
                spHandlerView.DefaultViewForContentType = x.DefaultViewForContentType;
                spHandlerView.EditorModified = x.EditorModified;
                spHandlerView.Formats = x.Formats;
                spHandlerView.Hidden = x.Hidden;
                spHandlerView.IncludeRootFolder = x.IncludeRootFolder;
                // Level and Scope are converted by enum member name. A name missing from the
                // target enum makes Enum.Parse throw, so this method returns null and the view is
                // dropped.
                spHandlerView.Level = (SPHandlerFileLevel) Enum.Parse(typeof (SPHandlerFileLevel), x.Level.ToString());
                spHandlerView.MobileDefaultView = x.MobileDefaultView;
                spHandlerView.MobileView = x.MobileView;
                spHandlerView.ModerationType = x.ModerationType;
                spHandlerView.OpenApplicationExtension = x.OpenApplicationExtension;
                spHandlerView.OrderedView = x.OrderedView;
                spHandlerView.Paged = x.Paged;
                spHandlerView.PersonalView = x.PersonalView;
                spHandlerView.PropertiesXml = x.PropertiesXml;
                spHandlerView.Query = "<Query>" + x.Query + "</Query>";
                spHandlerView.ReadOnlyView = x.ReadOnlyView;
                spHandlerView.RecurrenceRowset = x.RecurrenceRowset;
                spHandlerView.RequiresClientIntegration = x.RequiresClientIntegration;
                spHandlerView.RowLimit = x.RowLimit;
                spHandlerView.RowLimitExceeded = x.RowLimitExceeded;
                spHandlerView.Scope = (SPHandlerViewScope) Enum.Parse(typeof (SPHandlerViewScope), x.Scope.ToString());
                spHandlerView.ServerRelativeUrl = x.ServerRelativeUrl;
                spHandlerView.StyleId = x.StyleID;
                spHandlerView.Threaded = x.Threaded;
                spHandlerView.ToolbarTemplateName = x.ToolbarTemplateName;
                spHandlerView.ToolbarType = x.ToolbarType;
                spHandlerView.Type = GetViewTypeName(x);
                spHandlerView.Url = x.Url;
                spHandlerView.ViewData = "<viewData>" + x.ViewData + "</viewData>";
                ret = spHandlerView;
                // ContentTypeName is filled only when the list has content types enabled and the
                // indexer finds the view's content type id. Otherwise it stays unset.
                if (x.ParentList.ContentTypesEnabled && x.ParentList.ContentTypes.Count > 0)
                {
                    SPContentType spContentType = x.ParentList.ContentTypes[x.ContentTypeId];
                    if (spContentType != null)
                    {
                        ret.ContentTypeName = spContentType.Name;
                    }
                }
                // Derives CalanderViewScope from the ViewStyles node of the view schema. With no
                // schema at all, the scope is left as it is.
                string schemaXml = x.SchemaXml;
                if (!string.IsNullOrEmpty(schemaXml))
                {
                    try
                    {
                        var schemaXmlDoc = new XmlDocument();
                        schemaXmlDoc.LoadXml(schemaXml);
                        XmlElement documentElement = schemaXmlDoc.DocumentElement;
                        if (documentElement == null)
                        {
                            throw new NullReferenceException("view.SchemaXml doesn't have documentElenet which is wrong");
                        }
                        // The "//" path searches the whole schema document, not only the root's
                        // direct children.
                        XmlNode node = documentElement.SelectSingleNode("//ViewStyles");
                        if (node != null)
                        {
                            // Pieces that are empty or one character long are ignored. Each other
                            // piece is trimmed of StringSplits.SemiColon characters and wrapped as
                            // attribute text of a ViewStyle element. For example, ' ID="1"
                            // Default="TRUE"' becomes an element whose Default parses as true,
                            // which gives OpenInTask. When several pieces are default, the last
                            // one wins.
                            string[] array = node.InnerXml.Split(FallbackFileNames, StringSplitOptions.None);
                            int i = 0;
                            while (i < array.Length)
                            {
                                string text = array[i];
                                bool flag;
                                if (!string.IsNullOrEmpty(text) && text.Length != 1)
                                {
                                    string xml = "<ViewStyle" + text.Trim(StringSplits.SemiColon) + "></ViewStyle>";
                                    // Reusing schemaXmlDoc replaces the view schema, which is
                                    // harmless because only the freshly loaded element is read
                                    // after this point.
                                    schemaXmlDoc.LoadXml(xml);
                                    XmlElement documentElement2 = schemaXmlDoc.DocumentElement;
                                    // A piece with no Default or ID attribute throws a
                                    // NullReferenceException here, which the inner catch turns
                                    // into OpenInListForm.
                                    if (bool.TryParse(documentElement2.Attributes["Default"].Value, out flag) && flag)
                                    {
                                        string text2 = documentElement2.Attributes["ID"].Value.ToLower();
                                        if (text2 == "-1")
                                        {
                                            ret.CalanderViewScope = SPCalanderViewScope.OpenInDatasheet;
                                        }
                                        else if (text2 == "1")
                                        {
                                            ret.CalanderViewScope = SPCalanderViewScope.OpenInTask;
                                        }
                                        else
                                        {
                                            ret.CalanderViewScope = SPCalanderViewScope.OpenInListForm;
                                        }
                                    }
                                }
                                i++;
                            }
                        }
                        else if (x.ParentList.BaseTemplate == SPListTemplateType.Events && x.BaseViewID == "5" )
                        {
                            ret.CalanderViewScope = SPCalanderViewScope.OpenInListForm;
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse failure falls back to OpenInListForm instead of losing the
                        // whole view.
                        ret.CalanderViewScope = SPCalanderViewScope.OpenInListForm;
                    }
                }
                // Every view that converts successfully is marked with Library as its source.
                ret.Source = SPViewSource.Library;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Can't add view", new object[] { ex });
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Parses view.Type case-insensitively into SPViewCollection.SPViewType and returns the
        /// member's canonical name; for example, "html" gives "Html". A null or unrecognised type
        /// throws, so ToHandlerView returns null for that view.
        /// </summary>
        private static string GetViewTypeName(SPView view)
        {
            string text = Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type, true).ToString();
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            LogHelper.LogInfo("view {0} has no type", new object[] { view.Title });
            var spViewType = SPViewCollection.SPViewType.Grid;
            return spViewType.ToString();
        }

        /// <summary>
        /// With NoHandleViews, returns true at once without opening the site. Otherwise
        /// ApplyListViewSettings runs on a ThreadHelper with all four arguments, and any failure is
        /// logged and returned to the client as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
        {
            if (listHandleViews == ListHandleViews.NoHandleViews)
                return true;
            try
            {
                var thelper = new ThreadHelper(new UpdateListViewsDelegate(ApplyListViewSettings), new object[] {siteUrl, listId, spHandlerViewCollection, listHandleViews});
                thelper.Start();
                thelper.WaitForThread();
                thelper.ThrowException();
                // Only a boxed true counts as success. A null Output or a value that is not a bool
                // yields false, the same as an explicit false.
                return thelper.Output is bool && (bool) thelper.Output;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Update list views failed. Exception: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
