/*
 * These service operations read and clear SharePoint web property-bag entries, list and return
 * compressed copies of the service's own log files, and export a list's views as SPHandlerView
 * objects. Each SharePoint operation opens an SPWeb through SharePointHelper and hands it to
 * DisposeWebAndSite in a finally block. The public SharePoint operations log failures and rethrow
 * them as FaultException<ExceptionDetail>, so the client receives the exception message.
 * Property-bag cleanup and view updates run on a worker thread through ThreadHelper while the
 * caller blocks. GetViews passes the list's views to ConvertViews, which filters hidden views and
 * calls ConvertView for each one; ConvertView copies the view's properties and works out a
 * calendar scope from its schema XML.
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
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid)
		{
			string empty = default;
			SPWeb value = null;
			try
			{
				value = SharePointHelper.OpenWeb(webUrl);
				// A null web is turned into an exception here, so the catch below logs it and
				// faults it like any other failure.
				if (value is object)
				{
					// The web's property bag is written to the log before the source XML for the
					// requested list GUID is read from it.
					DumpPropertyBagToLog(webUrl);
					empty = SharePointHelper.GetSourceXml(value, requiredTargetListGuid);
				}
				else
				{
					throw new NullReferenceException(string.Format(ResourceStrings.wd(275), webUrl));
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(30739), new object[]
				{
					webUrl, 
					ex
				});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				// This runs on success and on failure, including when OpenWeb threw and value is
				// still null.
				SharePointHelper.DisposeWebAndSite(value);
			}
			return empty;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void ClearAllListSourceInfoFromWebPropertyBag(string webUrl)
		{
			try
			{
				// CleanWebPropertyBag runs on the helper's thread. The calls go in this order:
				// start it, block until it ends, then call ThrowException. Any exception that
				// reaches this catch is logged and faulted.
				ThreadHelper threadHelper = new ThreadHelper(new RemoteDeployerService.CleanWebPropertyBagCallback(RemoteDeployerService.CleanWebPropertyBag), new object[]
				{
					webUrl
				});
				threadHelper.Start();
				threadHelper.WaitForThread();
				threadHelper.ThrowException();
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(729), new object[]{webUrl, ex});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// This has no catch of its own, so its exceptions go back through the ThreadHelper to
		/// ClearAllListSourceInfoFromWebPropertyBag. The property count is logged before and after,
		/// which shows how many entries were removed.
		/// </summary>
		private static void CleanWebPropertyBag(string webUrl)
		{
			int countBefore = default;
			int countAfter = default;
			SPWeb sPWeb = null;
			try
			{
				sPWeb = SharePointHelper.OpenWeb(webUrl);
				countBefore = sPWeb.Properties.Count;
				LogHelper.LogMessage(ResourceStrings.wd(662), new object[]
				{
					webUrl, 
					countBefore
				});
				// Matching keys are collected inside the enumeration and set to null after it. Their removal is
				// persisted only by Properties.Update and Web.Update after the loop.
				List<string> keysToClear = new List<string>();
				foreach (DictionaryEntry dictionaryEntry in sPWeb.Properties)
				{
					string propertyKey = dictionaryEntry.Key.ToString();
					string propertyValue = dictionaryEntry.Value.ToString();
					// Only keys ending with this resource suffix are cleared. A key made of any
					// prefix plus the suffix matches, and all other keys are kept.
					if (propertyKey.EndsWith(ResourceStrings.wd(25207)))
					{
						LogHelper.LogMessage(ResourceStrings.wd(556), new object[]
						{
							propertyKey, 
							propertyValue, 
							webUrl
						});
						keysToClear.Add(propertyKey);
					}
				}
				// Keys are nulled in a second loop, after the enumeration of Properties has
				// finished, so the collection is not changed while it is being enumerated.
				foreach (string key in keysToClear)
				{
					sPWeb.Properties[key] = null;
				}
				// The property bag is saved first and then the web. Only after both calls is the
				// cleared state stored.
				sPWeb.Properties.Update();
				sPWeb.Update();
				countAfter = sPWeb.Properties.Count;
				LogHelper.LogMessage(ResourceStrings.wd(537), new object[]
				{
					webUrl, 
					countAfter
				});
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(sPWeb);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
		{
			// Callers must handle null. It is returned when no log directory is set, when the
			// directory does not exist, and when reading fails.
			if (Log.DefaultDir is null)
			{
				return null;
			}
			List<string> list = new List<string>();
			string[] result;
			try
			{
				if (!Directory.Exists(Log.DefaultDir))
				{
					result = null;
				}
				else
				{
					string[] files = Directory.GetFiles(Log.DefaultDir);
					int index = 0;
					while (index < files.Length)
					{
						FileInfo fileInfo = new FileInfo(files[index]);
						// Both ends of the range are inclusive, so a file last written exactly at
						// endDate is listed.
						if (fileInfo.LastWriteTime >= startDate && fileInfo.LastWriteTime <= endDate)
						{
							// Only the bare file name is returned. GetRemoteServiceLog joins it
							// back onto Log.DefaultDir.
							list.Add(fileInfo.Name);
						}
						index++;
					}
					return list.ToArray();
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(952), new object[]
				{
					ex
				});
				result = null;
			}
			return result;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void DebugGcCollect()
		{
			GC.Collect();
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public byte[] GetRemoteServiceLog(string logFileName)
		{
			// A name must pass the prefix filter in IsValidLogFileName. The combined path must
			// then still lie under the log directory before the file is compressed and returned;
			// otherwise the result is null.
			if (IsValidLogFileName(logFileName) && Log.DefaultDir is object)
			{
				string logFilePath = Path.Combine(Log.DefaultDir, logFileName);
				if (IsInsideLogDir(Log.DefaultDir, logFilePath))
				{
					return CompressorHelper.CompressFile(logFilePath);
				}
			}
			return null;
		}

		private static bool IsInsideLogDir(string baseDir, string path)
		{
			// The root is the full log path with exactly one trailing separator, and an empty base
			// means the current directory. With base C:\logs, C:\logs\a.log passes, while
			// C:\logs\..\x.txt (which resolves to C:\x.txt) and C:\logs2\a.log fail. The
			// comparison ignores case.
			string root = Path.GetFullPath(baseDir.Length == 0 ? "." : baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsValidLogFileName(string logFileName)
		{
			// A null name is rejected, and so is any name that starts with one of the three
			// resource prefixes.
			return !(logFileName is null) && !(logFileName.StartsWith(ResourceStrings.wd(32695)) || logFileName.StartsWith(ResourceStrings.wd(28519)) || logFileName.StartsWith(ResourceStrings.wd(26757)));
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public SPHandlerViewCollection GetViews(string siteUrl, Guid listId)
		{
			SPList sPList = default;
			SPHandlerViewCollection sPHandlerViewCollection = default;
			SPWeb sPWeb = null;
			try
			{
				LogHelper.LogMessage(ResourceStrings.wd(871), new object[0]);
				sPWeb = SharePointHelper.OpenWeb(siteUrl);
				sPList = sPWeb.Lists[listId];
				// A list with no views yields null rather than an empty collection.
				if (sPList.Views.Count > 0)
				{
					sPHandlerViewCollection = RemoteDeployerService.ConvertViews(sPList.Views);
				}
				else
				{
					LogHelper.LogMessage(ResourceStrings.wd(880), new object[0]);
					sPHandlerViewCollection = null;
				}
				return sPHandlerViewCollection;
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(805), new object[]
				{
					listId, 
					siteUrl, 
					ex
				});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(sPWeb);
			}
		}

		private static SPHandlerViewCollection ConvertViews(SPViewCollection views)
		{
			SPHandlerViewCollection result;
			try
			{
				string item = ResourceStrings.wd(785);
				LogHelper.LogMessage(item, new object[]{views.Count});
				SPHandlerViewCollection sPHandlerViewCollection = new SPHandlerViewCollection(views.Count);
				// Views that are not hidden are always converted. A hidden view with a title is
				// skipped. A hidden view without a title is kept only if its server-relative URL
				// contains the list's root folder URL.
				foreach (SPView sPView in views)
				{
					if (sPView.Hidden)
					{
						if (!string.IsNullOrEmpty(sPView.Title))
						{
							continue;
						}
						string rootFolderUrl = sPView.Views.List.RootFolder.Url;
						if (!sPView.ServerRelativeUrl.Contains(rootFolderUrl))
						{
							continue;
						}
					}
					SPHandlerView sPHandlerView = RemoteDeployerService.ConvertView(sPView);
					// Views that ConvertView could not convert come back as null and are dropped.
					// A view is also not added when the collection's Contains already reports it.
					if (sPHandlerView is object && !sPHandlerViewCollection.Contains(sPHandlerView))
					{
						sPHandlerViewCollection.Add(sPHandlerView);
					}
				}
				LogHelper.LogMessage(ResourceStrings.wd(1229), new object[]
				{
					sPHandlerViewCollection.Count
				});
				result = sPHandlerViewCollection;
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(1153), new object[]{ex});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return result;
		}

		private static SPHandlerView ConvertView(SPView view)
		{
			SPHandlerView result;
			try
			{
				// A view field may be a plain name or an SPField, whose StaticName is used. Any
				// other type is logged and left out of the list.
				List<string> list = new List<string>(view.ViewFields.Count);
				foreach (object viewField in view.ViewFields)
				{
					if (viewField is string)
					{
						list.Add(viewField.ToString());
					}
					else if (viewField is SPField)
					{
						list.Add(((SPField)viewField).StaticName);
					}
					else
					{
						LogHelper.LogMessage(ResourceStrings.wd(1131), new object[]
						{
							viewField.GetType().ToString()
						});
					}
				}
				SPHandlerView sPHandlerView = new SPHandlerView(view.Title, view.ID, list, view.BaseViewID);
				sPHandlerView.ViewFieldsStr = view.ViewFields.SchemaXml;
				// Aggregations, Query and ViewData are each wrapped between a pair of resource
				// strings instead of being copied bare.
				sPHandlerView.Aggregations = ResourceStrings.wd(1144) + view.Aggregations + ResourceStrings.wd(1103);
				sPHandlerView.AggregationsStatus = view.AggregationsStatus;
				sPHandlerView.BaseViewID = view.BaseViewID;
				sPHandlerView.ContentTypeId = view.ContentTypeId.ToString();
				sPHandlerView.DefaultView = view.DefaultView;
				sPHandlerView.DefaultViewForContentType = view.DefaultViewForContentType;
				sPHandlerView.EditorModified = view.EditorModified;
				sPHandlerView.Formats = view.Formats;
				sPHandlerView.Hidden = view.Hidden;
				sPHandlerView.IncludeRootFolder = view.IncludeRootFolder;
				// Level and Scope are mapped by enum name. A name with no match throws, which the
				// outer catch turns into a null view.
				sPHandlerView.Level = (SPHandlerFileLevel)Enum.Parse(typeof(SPHandlerFileLevel), view.Level.ToString());
				sPHandlerView.MobileDefaultView = view.MobileDefaultView;
				sPHandlerView.MobileView = view.MobileView;
				sPHandlerView.ModerationType = view.ModerationType;
				sPHandlerView.OpenApplicationExtension = view.OpenApplicationExtension;
				sPHandlerView.OrderedView = view.OrderedView;
				sPHandlerView.Paged = view.Paged;
				sPHandlerView.PersonalView = view.PersonalView;
				sPHandlerView.PropertiesXml = view.PropertiesXml;
				sPHandlerView.Query = ResourceStrings.wd(1119) + view.Query + ResourceStrings.wd(1063);
				sPHandlerView.ReadOnlyView = view.ReadOnlyView;
				sPHandlerView.RecurrenceRowset = view.RecurrenceRowset;
				sPHandlerView.RequiresClientIntegration = view.RequiresClientIntegration;
				sPHandlerView.RowLimit = view.RowLimit;
				sPHandlerView.RowLimitExceeded = view.RowLimitExceeded;
				sPHandlerView.Scope = (SPHandlerViewScope)Enum.Parse(typeof(SPHandlerViewScope), view.Scope.ToString());
				sPHandlerView.ServerRelativeUrl = view.ServerRelativeUrl;
				sPHandlerView.StyleId = view.StyleID;
				sPHandlerView.Threaded = view.Threaded;
				sPHandlerView.ToolbarTemplateName = view.ToolbarTemplateName;
				sPHandlerView.ToolbarType = view.ToolbarType;
				sPHandlerView.Type = RemoteDeployerService.GetViewTypeName(view);
				sPHandlerView.Url = view.Url;
				sPHandlerView.ViewData = ResourceStrings.wd(1064) + view.ViewData + ResourceStrings.wd(1075);
				// The content type name is filled in only when content types are enabled on the
				// list and it has at least one. The lookup uses the view's content type id.
				if (view.ParentList.ContentTypesEnabled && view.ParentList.ContentTypes.Count > 0)
				{
					SPContentType sPContentType = view.ParentList.ContentTypes[view.ContentTypeId];
					if (sPContentType is object)
					{
						sPHandlerView.ContentTypeName = sPContentType.Name;
					}
				}
				// When the schema XML is empty, the calendar scope keeps whatever value the
				// SPHandlerView constructor gave it.
				string schemaXml = view.SchemaXml;
				if (!string.IsNullOrEmpty(schemaXml))
				{
					try
					{
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.LoadXml(schemaXml);
						XmlElement documentElement = xmlDocument.DocumentElement;
						if (documentElement is null)
						{
							throw new NullReferenceException(ResourceStrings.wd(1031));
						}
						XmlNode xmlNode = documentElement.SelectSingleNode(ResourceStrings.wd(1047));
						if (xmlNode is object)
						{
							// The node's inner XML is split on DefaultKeys. Pieces that are empty
							// or one character long are skipped. Because every matching piece
							// overwrites CalanderViewScope, the last qualifying piece decides the
							// result.
							string[] pieces = xmlNode.InnerXml.Split(RemoteDeployerService.DefaultKeys, StringSplitOptions.None);
							for (int i = 0; i < pieces.Length; i = checked(i + 1))
							{
								string piece = pieces[i];
								string text2;
								if (!string.IsNullOrEmpty(piece) && piece.Length != 1)
								{
									text2 = ResourceStrings.wd(1506) + piece.Trim(StringSplits.SemiColon) + ResourceStrings.wd(1516);
									// Each piece is trimmed of semicolons, wrapped in the resource
									// markup and reparsed into the same XmlDocument, replacing the
									// schema document loaded earlier.
									xmlDocument.LoadXml(text2);
									XmlNode xmlNode2 = xmlDocument.DocumentElement;
									bool flag;
									// A piece counts only when this attribute parses as the
									// boolean true. A missing attribute or a non-boolean value
									// skips the piece.
									if (!(bool.TryParse(xmlNode2.Attributes[ResourceStrings.wd(1518)]?.Value, out flag) && flag))
									{
										continue;
									}
									// The second attribute is lowercased and compared with two
									// resource values: the first gives DayView, the second
									// MonthView, and anything else WeekView. If this attribute is
									// missing, the resulting exception falls to the catch below.
									text2 = xmlNode2.Attributes[ResourceStrings.wd(1526)].Value.ToLower();
									if (!(text2 == ResourceStrings.wd(1523)))
									{
										if (!(text2 == ResourceStrings.wd(1528)))
										{
											sPHandlerView.CalanderViewScope = SPCalanderViewScope.WeekView;
										}
										else
										{
											sPHandlerView.CalanderViewScope = SPCalanderViewScope.MonthView;
										}
									}
									else
									{
										sPHandlerView.CalanderViewScope = SPCalanderViewScope.DayView;
									}
								}
							}
						}
						else
						{
							// When the node is absent, WeekView is set only for an Events list
							// whose base view id equals the resource value. Otherwise the scope is
							// left unchanged.
							if (view.ParentList.BaseTemplate == SPListTemplateType.Events)
							{
								if (view.BaseViewID == ResourceStrings.wd(1476))
								{
									sPHandlerView.CalanderViewScope = SPCalanderViewScope.WeekView;
								}
							}
						}
					}
					catch (Exception)
					{
						// Any failure while reading the schema sets WeekView but keeps the rest of
						// the converted view.
						sPHandlerView.CalanderViewScope = SPCalanderViewScope.WeekView;
					}
				}
				sPHandlerView.Source = SPViewSource.List;
				result = sPHandlerView;
			}
			catch (Exception ex2)
			{
				LogHelper.LogMessage(ResourceStrings.wd(1478), new object[]
				{
					ex2
				});
				// A failed conversion is logged and returns null, which ConvertViews then skips.
				result = null;
			}
			return result;
		}

		private static string GetViewTypeName(SPView view)
		{
			// The view type is parsed case-insensitively. A name that is not an SPViewType throws,
			// and ConvertView catches that. The Html fallback applies only when the parsed name is
			// empty.
			string result = Enum.Parse(typeof(SPViewCollection.SPViewType), view.Type, true).ToString();
			if (string.IsNullOrEmpty(result))
			{
				LogHelper.LogMessage(ResourceStrings.wd(1449), new object[]
				{
					view.Title
				});
				SPViewCollection.SPViewType spviewType = SPViewCollection.SPViewType.Html;
				result = spviewType.ToString();
			}
			return result;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews)
		{
			bool result;
			try
			{
				// With Ignore, nothing is opened and the call reports success.
				if (listHandleViews == ListHandleViews.Ignore)
				{
					result = true;
				}
				else
				{
					// ApplyListViews receives the site URL, list id, view collection and handling
					// mode, in that order, on the worker thread.
					ThreadHelper threadHelper = new ThreadHelper(new RemoteDeployerService.ListViewHandler(ApplyListViews), new object[]
					{
						siteUrl, 
						listId, 
						spHandlerViewCollection, 
						listHandleViews
					});
					threadHelper.Start();
					threadHelper.WaitForThread();
					threadHelper.ThrowException();
					// The result is true only when the worker's Output is the boolean true. A null
					// or non-boolean output gives false.
					result = (threadHelper.Output is bool && (bool)threadHelper.Output);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(1394), new object[]
				{
					ex
				});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return result;
		}
	}
}
