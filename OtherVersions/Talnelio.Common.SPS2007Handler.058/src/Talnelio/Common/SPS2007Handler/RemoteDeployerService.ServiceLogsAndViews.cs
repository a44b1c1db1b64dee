/*
 * Exposes the service operations for reading and clearing web property bag entries, listing and
 * fetching log files, and converting or updating list views. Every operation that opens an SPWeb
 * disposes it in a finally block, and most failures are logged and rethrown as a FaultException
 * carrying ExceptionDetail. Property bag clearing and view updates run through ThreadHelper:
 * Start, then WaitForThread, then ThrowException. Log file requests go through a name filter and a
 * directory check before the file is compressed. GetViews turns an SPViewCollection into handler
 * views through ConvertViews and ConvertView, which also works out a calendar scope from the view
 * schema XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
		{
			string result;
			SPWeb web = null;
			try
			{
				web = DeployerHelpers.OpenWebByUrl(webUrl);
				// Opening the web yields null rather than throwing in some cases, so a null web is
				// turned into an exception to reach the shared catch and fault path.
				if (web == null)
					throw new NullReferenceException(string.Format("Could not open web {0}", webUrl));

				DumpPropertyBagToLog(webUrl);
				result = DeployerHelpers.GetSourceXmlGenerator(web, requiredTargetListGuid);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: GetExistingTargetListPropertyBag Failed on web {0}. {1}", new object[] { webUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web);
			}
			return result;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void ClearAllListSourceInfoFromWebPropertyBag(string webUrl)
		{
			try
			{
				// ThrowException follows WaitForThread so that an exception raised inside
				// ClearWebPropertyBagEntries surfaces here and is wrapped as a fault like the
				// direct operations.
				var thread = new ThreadHelper(new ClearPropertiesDelegate(ClearWebPropertyBagEntries), new object[] { webUrl });
				thread.Start();
				thread.WaitForThread();
				thread.ThrowException();
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: ClearAllListSourceInfoFromWebPropertyBag Failed on web {0}. {1}", new object[] { webUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		private static void ClearWebPropertyBagEntries(string webUrl)
		{
			SPWeb web = null;
			try
			{
				web = DeployerHelpers.OpenWebByUrl(webUrl);
				var countBefore = web.Properties.Count;
				LogHelper.LogInfo("RemoteDeployerService: ClearWebPropertyBagEntries: web {0} has {1} properties", new object[] { webUrl, countBefore });

				// Keys are gathered first and nulled in a second loop so the property collection
				// is not changed while it is being enumerated.
				var keysToClear = new List<string>();
				foreach (DictionaryEntry entry in web.Properties)
				{
					var key = entry.Key.ToString();
					var value = entry.Value == null ? null : entry.Value.ToString();
					// Only entries whose key ends with the compared suffix are cleared; all other
					// properties are left untouched.
					if (!key.EndsWith(ResourceStrings.zm(7356))) continue;

					LogHelper.LogInfo("RemoteDeployerService: ClearWebPropertyBagEntries: clearing property {0} = {1} on web {2}", new object[] { key, value, webUrl });
					keysToClear.Add(key);
				}
				foreach (var key in keysToClear)
				{
					web.Properties[key] = null;
				}
				// Both Properties.Update and web.Update are called to save the nulled entries; the
				// count logged afterwards shows how many keys remain.
				web.Properties.Update();
				web.Update();

				var countAfter = web.Properties.Count;
				LogHelper.LogInfo("RemoteDeployerService: ClearWebPropertyBagEntries: web {0} has {1} properties left", new object[] { webUrl, countAfter });
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
		{
			// A missing or unconfigured log directory yields null, while a directory with no
			// matching files yields an empty array, so callers can tell the two apart.
			if (Log.DefaultDir == null) return null;

			var logFiles = new List<string>();
			try
			{
				if (!Directory.Exists(Log.DefaultDir)) return null;

				var files = Directory.GetFiles(Log.DefaultDir);
				for (int i = 0; i < files.Length; i++)
				{
					var fileInfo = new FileInfo(files[i]);
					// The range is inclusive at both ends and compares local LastWriteTime; only
					// bare file names are returned, which GetRemoteServiceLog later resolves
					// against the same directory.
					if (fileInfo.LastWriteTime >= startDate && fileInfo.LastWriteTime <= endDate)
					{
						logFiles.Add(fileInfo.Name);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: GetRemoteServiceLogsList Failed. {0}", new object[] { ex });
				return null;
			}
			return logFiles.ToArray();
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void DebugGcCollect()
		{
			GC.Collect();
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public byte[] GetRemoteServiceLog(string logFileName)
		{
			// Null names and names starting with any of the three rejected prefixes return null
			// before any path is built.
			if (!IsValidLogFileName(logFileName)) return null;
			if (Log.DefaultDir == null) return null;

			var logFilePath = GetLogFilePathInDefaultDir(logFileName);
			if (logFilePath == null) return null;

			return CompressorHelper.CompressFile(logFilePath);
		}

		private static string GetLogFilePathInDefaultDir(string logFileName)
		{
			// An empty DefaultDir is taken as the current directory. The full path of the combined
			// name must have exactly the base directory as its parent: with base C:\Logs, "a.log"
			// gives C:\Logs\a.log and passes, while "..\a.log" (parent C:\), "sub\a.log" (parent
			// C:\Logs\sub) and an absolute "D:\a.log" all return null.
			var baseDir = Path.GetFullPath(Log.DefaultDir.Length == 0 ? "." : Log.DefaultDir);
			var fullPath = Path.GetFullPath(Path.Combine(baseDir, logFileName));
			var parentDir = Path.GetDirectoryName(fullPath);
			if (parentDir == null) return null;

			var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			// Trailing separators are trimmed on both sides and the comparison ignores case, so
			// C:\Logs\ and c:\logs count as the same directory.
			if (!string.Equals(parentDir.TrimEnd(separators), baseDir.TrimEnd(separators), StringComparison.OrdinalIgnoreCase)) return null;
			return fullPath;
		}

		private static bool IsValidLogFileName(string logFileName)
		{
			if (logFileName == null) return false;
			if (logFileName.StartsWith(ResourceStrings.zm(4114))) return false;
			if (logFileName.StartsWith(ResourceStrings.zm(8628))) return false;
			if (logFileName.StartsWith(ResourceStrings.zm(14429))) return false;
			return true;
		}

		#region View

		/// <summary>
		/// Returns the Target List Views
		/// </summary>
		/// <param name="siteUrl">Site Url</param>
		/// <param name="listId">List ID</param>
		/// <returns>Visible the Target List Views</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public Common.SPS2003Handler.SPHandlerViewCollection GetViews(string siteUrl, Guid listId)
		{
			SPList list = null;
			Common.SPS2003Handler.SPHandlerViewCollection results = null;
			SPWeb web = null;
			try
			{
				LogHelper.LogInfo("RemoteDeployerService: GetViews called", new object[0]);
				web = DeployerHelpers.OpenWebByUrl(siteUrl);
				// A list id not present on the web throws here and becomes a fault; a list with no
				// views returns null instead of an empty collection.
				list = web.Lists[listId];
				if (list.Views.Count > 0)
				{
					results = ConvertViews(list.Views);
				}
				else LogHelper.LogInfo("SPViewCollection is empty.", new object[0]);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: GetViews Failed. ListGuid {0}, on site {1}. {2}", new object[] { listId, siteUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web);
			}
			return results;
		}

		private static Common.SPS2003Handler.SPHandlerViewCollection ConvertViews(SPViewCollection spViewCollection)
		{
			try
			{
				Common.SPS2003Handler.SPHandlerViewCollection spHandlerViewCollection;
				LogHelper.LogInfo("RemoteDeployerService: ConvertViews. Received {0} views", new object[] { spViewCollection.Count });
				spHandlerViewCollection = new Common.SPS2003Handler.SPHandlerViewCollection(spViewCollection.Count);
				foreach (SPView view in spViewCollection)
				{
					// A hidden view is skipped if it has a title or if its URL does not contain
					// the list root folder URL; hidden views survive only when untitled and under
					// the root folder.
					if (view.Hidden && (!string.IsNullOrEmpty(view.Title) || !view.ServerRelativeUrl.Contains(view.Views.List.RootFolder.Url))) continue;
					var spHanderView = ConvertView(view);
					// ConvertView returns null on any failure, so one bad view is dropped rather
					// than failing the whole conversion; the Contains check keeps repeated views
					// out of the result.
					if (spHanderView == null || spHandlerViewCollection.Contains(spHanderView)) continue;

					spHandlerViewCollection.Add(spHanderView);
				}

				LogHelper.LogInfo("RemoteDeployerService: ConvertViews. SPViewCollection as HandlerViews: Count={0}", new object[] { spHandlerViewCollection.Count });
				return spHandlerViewCollection;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: ConvertViews Failed. {0}", new object[] { ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		private static Common.SPS2003Handler.SPHandlerView ConvertView(SPView spView)
		{
			try
			{
				var listOfViewFields = new List<string>(spView.ViewFields.Count);
				// View fields may be plain names or SPField objects; fields contribute their
				// StaticName, and any other type is logged and left out.
				foreach (object viewField in spView.ViewFields)
				{
					if (viewField is string)
					{
						listOfViewFields.Add(viewField.ToString());
					}
					else if (viewField is SPField)
					{
						listOfViewFields.Add(((SPField) viewField).StaticName);
					}
					else
						LogHelper.LogInfo("RemoteDeployerService: ConvertView: Unknown ViewField type: {0}", new object[] { viewField.GetType().ToString() });
				}
				// Level and Scope are mapped to the handler enums by member name, so a name with
				// no match throws and the outer catch drops the view.
				var spHandlerView = new Common.SPS2003Handler.SPHandlerView(spView.Title, spView.ID, listOfViewFields, spView.BaseViewID)
				{
					ViewFieldsStr = spView.ViewFields.SchemaXml,
					Aggregations = " " + spView.Aggregations + " ",
					AggregationsStatus = spView.AggregationsStatus,
					BaseViewID = spView.BaseViewID,
					ContentTypeId = spView.ContentTypeId.ToString(),
					DefaultView = spView.DefaultView,
					DefaultViewForContentType = spView.DefaultViewForContentType,
					EditorModified = spView.EditorModified,
					Formats = spView.Formats,
					Hidden = spView.Hidden,
					IncludeRootFolder = spView.IncludeRootFolder,
					Level = (Common.SPS2003Handler.SPHandlerFileLevel) Enum.Parse(typeof (Common.SPS2003Handler.SPHandlerFileLevel), spView.Level.ToString()),
					MobileDefaultView = spView.MobileDefaultView,
					MobileView = spView.MobileView,
					ModerationType = spView.ModerationType,
					OpenApplicationExtension = spView.OpenApplicationExtension,
					OrderedView = spView.OrderedView,
					Paged = spView.Paged,
					PersonalView = spView.PersonalView,
					PropertiesXml = spView.PropertiesXml,
					Query = " " + spView.Query + " ",
					ReadOnlyView = spView.ReadOnlyView,
					RecurrenceRowset = spView.RecurrenceRowset,
					RequiresClientIntegration = spView.RequiresClientIntegration,
					RowLimit = spView.RowLimit,
					RowLimitExceeded = spView.RowLimitExceeded,
					Scope = (Common.SPS2003Handler.SPHandlerViewScope) Enum.Parse(typeof (Common.SPS2003Handler.SPHandlerViewScope), spView.Scope.ToString()),
					ServerRelativeUrl = spView.ServerRelativeUrl,
					StyleId = spView.StyleID,
					Threaded = spView.Threaded,
					ToolbarTemplateName = spView.ToolbarTemplateName,
					ToolbarType = spView.ToolbarType,
					Type = GetViewTypeName(spView),
					Url = spView.Url,
					ViewData = " " + spView.ViewData + " "
				};

				// ContentTypeName is filled only when the parent list has content types enabled
				// and at least one exists, and the view's content type id resolves to one of them.
				if (((SPList) spView.ParentList).ContentTypesEnabled && ((SPList) spView.ParentList).ContentTypes.Count > 0)
				{
					var contentType = ((SPList) spView.ParentList).ContentTypes[((SPView) spView).ContentTypeId];
					if (contentType != null)
					{
						spHandlerView.ContentTypeName = contentType.Name;
					}
				}

				var viewAsXml = spView.SchemaXml;
				if (!string.IsNullOrEmpty(viewAsXml))
				{
					try
					{
						var spViewAsXml = new XmlDocument();
						spViewAsXml.LoadXml(viewAsXml);
						var spViewAsXmlRoot = spViewAsXml.DocumentElement;
						if (spViewAsXmlRoot == null) throw new NullReferenceException("the SPViewAsXml element was null");
						
						var parameterBindingsNode = spViewAsXmlRoot.SelectSingleNode("ParameterBindings");
						if (parameterBindingsNode != null)
						{
							// The ParameterBindings inner XML is split into parts; empty or
							// one-character parts are skipped, and each remaining part is wrapped
							// as its own ParameterBinding element after trimming the SemiColon
							// characters.
							var innerXmlParts = parameterBindingsNode.InnerXml.Split(DefaultValues, StringSplitOptions.None);
							for (int i = 0; i < innerXmlParts.Length; i++)
							{
								var innerXmlPart = innerXmlParts[i];
								if (!string.IsNullOrEmpty(innerXmlPart) && innerXmlPart.Length != 1)
								{
									var innerCurrent =
										@"<ParameterBinding " + innerXmlPart.Trim(StringSplits.SemiColon) + @"/>";
									XmlNode paremeterBinding;
									Boolean isCalendarScoped;

									// Loading into the same XmlDocument replaces the view schema,
									// which is safe to lose here because the split parts were
									// already taken from it.
									spViewAsXml.LoadXml(innerCurrent);
									paremeterBinding = spViewAsXml.DocumentElement;

									// A part with no CalendarScoped attribute is skipped. The
									// catch below turns any parse failure into DayView.
									var calendarScopedAttribute = paremeterBinding.Attributes["CalendarScoped"];
									if (calendarScopedAttribute != null && bool.TryParse(calendarScopedAttribute.Value, out isCalendarScoped) && isCalendarScoped)
									{
										// Each CalendarScoped part overwrites the scope, so the
										// last matching part wins; its Name is lowercased before
										// comparison, and names other than the week or month keys
										// give DayView.
										var nodeType = paremeterBinding.Attributes["Name"].Value.ToLower();
										if (nodeType == "calendarweekdate")
										{
											spHandlerView.CalanderViewScope = Common.SPS2003Handler.SPCalanderViewScope.WeekView;
										}
										else if (nodeType == "calendarmonthdate")
										{
											spHandlerView.CalanderViewScope = Common.SPS2003Handler.SPCalanderViewScope.MonthView;
										}
										else
										{
											spHandlerView.CalanderViewScope = Common.SPS2003Handler.SPCalanderViewScope.DayView;
										}									
									}
								}
							}
						}
						else if (((SPView) spView).ParentList.BaseTemplate == SPListTemplateType.Events && ((SPView) spView).BaseViewID == "2")
						{
							spHandlerView.CalanderViewScope = Common.SPS2003Handler.SPCalanderViewScope.DayView;
						}
					}
					catch (Exception)
					{
						spHandlerView.CalanderViewScope = Common.SPS2003Handler.SPCalanderViewScope.DayView;
					}
				}
				// Every view converted here is marked as coming from the local site.
				spHandlerView.Source = Common.SPS2003Handler.SPViewSource.Local;
				return spHandlerView;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: ConvertView. View copy failed. {0}", new object[] { ex });
				return null;
			}
		}

		private static string GetViewTypeName(SPView spView)
		{
			var tmp = spView.Type;
			// The parse ignores case, and its result is the enum's own member name, so differently
			// cased view types come back in a single canonical form.
			var result = (Enum.Parse(typeof(SPViewCollection.SPViewType), tmp, true)).ToString();
			
			if (!String.IsNullOrEmpty(result))
			{
				return result;
			}
			LogHelper.LogInfo("RemoteDeployerService: GetViewTypeName: View '{0}' does not have a type of the existing types, setting to default type.", new object[] { spView.Title });
			return SPViewCollection.SPViewType.Html.ToString();
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool UpdateListViews(string siteUrl, Guid listId, Common.SPS2003Handler.SPHandlerViewCollection spHandlerViewCollection, Common.SPS2003Handler.ListHandleViews listHandleViews)
		{
			// With DoNotCopyViews, the call reports success without touching any view.
			if (listHandleViews == Common.SPS2003Handler.ListHandleViews.DoNotCopyViews) return true;

			bool result;
			try
			{
				var thread = new ThreadHelper(new UpdateViewsDelegate(ApplyListSettings), new object[] { siteUrl, listId, spHandlerViewCollection, listHandleViews });

				thread.Start();
				thread.WaitForThread();
				thread.ThrowException();
				// The result is true only when the delegate's Output is a boxed true; a null or
				// non-bool output counts as false rather than throwing.
				result = thread.Output is bool && (bool)thread.Output;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("RemoteDeployerService: UpdateListViews: Copy of views failed, msg: {0}", new object[] { ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}

			return result;
		}

	  #endregion
	  }
}
