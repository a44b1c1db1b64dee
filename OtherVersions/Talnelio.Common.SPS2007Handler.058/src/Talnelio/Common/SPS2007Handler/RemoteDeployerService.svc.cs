/*
 * Adds web parts to a SharePoint page for a remote caller and reports the outcome of each part.
 * The target page can switch to the site's welcome page on Enterprise Wiki sites. Pages that do
 * not take the wiki path are handed to RemoveExistingWebParts and AddWebPartsToPage. For wiki
 * pages, the page is checked out when its library requires it and its moderation data is recorded.
 * Each part is then built through WebPartHelper and WebPartFixer, added with
 * SPLimitedWebPartManager, and placed into the page content. The moderation data is restored
 * afterwards, and every failure reaches the caller as FaultException<ExceptionDetail>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;


namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region Web Parts and layouts

		/// <summary>
		/// On the wiki path this returns true even when single parts failed. newWebParts then lists
		/// every requested part in sorted order, each with Committed and CommitError telling its
		/// fate. warning is non-empty only when the page has no zones. On the other path the result
		/// of AddWebPartsToPage is returned as is.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts,
			bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning)
		{
			// These are declared outside the try so the finally block can check in and dispose
			// whatever was opened before a failure.
			SPWeb web = null;
			SPLimitedWebPartManager mgr = null;
			newWebParts = new TzSPWebPartCollection();
			warning = string.Empty;
			PageContext srcContext = null;
			SPFile file = null;

			Dictionary<TzSPWebPart, WebPart> allWebParts = null;

			// Set only when this call checked the page out, so the finally block never checks in a
			// file that someone else checked out.
			bool fileCO = false;

			try
			{
				web = DeployerHelpers.OpenWebByUrl(siteUrl);
				file = web.GetFile(pageUrl);
				if (!file.Exists)
				{
					var ex = new TalnelioException(Messages.FileNotExistOnWeb, pageUrl, siteUrl);
					// This error code lets the outer catch log a missing file apart from other
					// errors. Both cases still throw the same fault type.
					ex.ErrorInfo = new ErrorInfo(19851016);
					throw ex;
				}

				SPListItem item = null;
				SPList list = null;

				// For a file outside a document library, item and list stay null and every later
				// moderation step is skipped.
				if (file.InDocumentLibrary)
				{
					item = file.Item;
					list = item.ParentList;
				}

				// on an Enterprise Wiki site, web parts are added to the welcome page
				if (isEnterpriseWikiSite && string.Compare(file.Url, web.RootFolder.WelcomePage, true) != 0)
				{
					// pageUrl becomes an absolute URL of the welcome page. The removal, manager,
					// check-out and re-fetch calls below therefore all act on that page.
					pageUrl = web.Url + "/" + web.RootFolder.WelcomePage;
					file = web.GetFile(web.RootFolder.WelcomePage);
					item = file.InDocumentLibrary ? file.Item : null;
					list = item != null ? item.ParentList : null;
				}

				LogHelper.LogInfo("Removing web parts from page '{0}'", pageUrl);
				var isClassic = DeployerHelpers.HasWikiHomePageFeature(web);
				// only wiki pages in a document library get the wiki deployment;
				// every other page gets the regular web part deployment
				if (!(isClassic || isEnterpriseWikiSite) || !file.InDocumentLibrary ||
					string.Compare(file.ProgID, "SharePoint.WebPartPage.Document", true) == 0)
				{
					// A file whose ProgID is SharePoint.WebPartPage.Document takes this path even
					// inside a wiki library. The finally block still runs here, but fileCO is
					// false, so nothing is checked in.
					RemoveExistingWebParts(siteUrl, pageUrl);
					LogHelper.LogInfo("Classic page? {0}. Document Library: {1}. SPWeb.Url: {2}", isClassic, file.InDocumentLibrary, web.Url);
					return AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
				}
				else
				{
					if (file.ParentFolder != null &&
						file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
					{
						var list2 = web.Lists[file.ParentFolder.ContainingDocumentLibrary];

						XmlDocument xdoc = new XmlDocument();
						// RequireCheckout is read from the library's schema XML. If the attribute
						// is missing or is not a boolean, the page is not checked out.
						xdoc.LoadXml(list2.PropertiesXml);

						XmlAttribute att = null;

						if (xdoc.DocumentElement != null)
						{
							att = xdoc.DocumentElement.Attributes["RequireCheckout"];
						}

						if (att != null)
						{
							bool reqCheckout;

							if (bool.TryParse(att.Value, out reqCheckout))
							{
								if (reqCheckout)
								{
									LogHelper.LogInfo("Required checkout library detected. Trying to check out page '{0}'", pageUrl);
									fileCO = CheckOutFile(siteUrl, pageUrl, Messages.CheckOutComment, string.Empty);
									// The file is fetched again so the object reflects the
									// check-out; the finally block checks in through this object.
									file = web.GetFile(pageUrl);
								}
							}
						}
					}

					// modify associated list item
					bool isPublishingTaken = false;
					// These values are captured before any change so the original modified date,
					// editor, approval status and comment can be written back at the end.
					DateTime? modifiedDate = null;
					SPUser modifiedObj = null;
					SPModerationStatusType approvalStatus = default(SPModerationStatusType);
					string approvalComment = null;

					if (item != null)
					{
						if (item.ModerationInformation != null)
						{
							modifiedDate = (DateTime)item[ResourceStrings.zm(7903)];
							modifiedObj = DeployerHelpers.ResolveUserFromLookup(web, item[ResourceStrings.zm(7432)]);
							approvalStatus = item.ModerationInformation.Status;
							approvalComment = item.ModerationInformation.Comment;
							LogHelper.LogInfo("Approval Status for this List Item is {0}", approvalStatus);
						}
					}

					if (item != null && DeployerHelpers.IsPublishPending(item))
					{
						try
						{
							LogHelper.LogInfo("Calling TakeOffline() for item");
							// After TakeOffline the item is read again from the file, because the
							// old item object no longer matches. isPublishingTaken set to true
							// forces the list item update at the end.
							item.File.TakeOffline();
							item = item.File.Item;
							isPublishingTaken = true;
						}
						catch (Exception exc)
						{
							LogHelper.LogInfo("WARNING: Some modifications could not be performed.{0}", exc);
							isPublishingTaken = false;
						}
					}

					if (item != null)
					{
						// When this field holds 0 and the list uses moderation, the item is set to
						// Draft with SystemUpdate before parts are added, and the final update is
						// then forced.
						if (string.Compare(item[ResourceStrings.zm(5309)].ToString(), 0.ToString(), true, CultureInfo.InvariantCulture) == 0 && list.EnableModeration)
						{
							item[ResourceStrings.zm(5309)] = (int)SPModerationStatusType.Draft;
							item.SystemUpdate();
							isPublishingTaken = true;
						}
					}

					mgr = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);

					srcContext =
						new PageContext(file, web);

					// A page without zones only produces a warning; the parts are still processed.
					if (srcContext.Zones == null || srcContext.Zones.Count == 0)
					{
						LogHelper.LogInfo("WARNING: no zones founds on page '{0}'", pageUrl);
						warning = "Page with no web parts zones";
					}

					WebPartFixer fixer = new WebPartFixer(srcContext);

					// Maps each created part to whether its mapping's fixer needs an HTTP context.
					// TextLayoutGenerator receives this map.
					Dictionary<WebPart, bool> fixers = new Dictionary<WebPart, bool>();

					// deploy web parts
					allWebParts = new Dictionary<TzSPWebPart, WebPart>();
					Dictionary<WebPart, TzSPWebPart> reversedWebParts = new Dictionary<WebPart, TzSPWebPart>();

					// The sorted order decides both the order in which parts are added and the
					// order of newWebParts.
					IList<TzSPWebPart> sortedWebParts = webParts.Sort();

					foreach (TzSPWebPart tzWebPart in sortedWebParts)
					{
						// The part is added before any attempt, so a part that fails is still
						// returned to the caller.
						newWebParts.Add(tzWebPart);

						try
						{
							LogHelper.LogInfo("Deploying new web part {0}, {1}, {2} on page {3}",
								tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);

							bool isNewWebPartZone;
							tzWebPart.ZoneId = WebPartHelper.ResolveZoneId(srcContext, tzWebPart, out isNewWebPartZone);
							if (isNewWebPartZone)
							{
								LogHelper.LogInfo("WebPart {0}. Detemined zone from file: {1} (source zone ID: {2})",
									tzWebPart.Title, tzWebPart.ZoneId, tzWebPart.SourceZoneId);
							}
							else
							{
								LogHelper.LogInfo("WebPart {0} set to zone ID {1} provided by user", tzWebPart.Title,
									tzWebPart.SourceZoneId);
							}

							WebPart webPart;
							try
							{
								webPart = WebPartHelper.CreateWebPartFromMapping(srcContext, tzWebPart);
							}
							catch (Exception exc)
							{
								var desc = string.Format(Messages.WebPartCommitError, tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);
								LogHelper.LogInfo(desc, exc);
								tzWebPart.CommitError = (desc + exc.Message);
								tzWebPart.Committed = false;
								// A part that cannot be created never enters allWebParts, so the
								// add and layout phases below skip it.
								continue;
							}

							// special fixed web parts
							try
							{
								// If fixing fails, this is only logged and the unfixed part is
								// used.
								webPart = fixer.FixWebPart(srcContext, tzWebPart, webPart);
							}
							catch (Exception exc)
							{
								LogHelper.LogInfo("WebPart '{0}' could not be fixed. Probably being not supported. {1}", tzWebPart.Title, exc);
							}

							allWebParts.Add(tzWebPart, webPart);

							bool isClosed = false;
							if (tzWebPart.Mapping != null)
							{
								isClosed = NeedsHttpContext(tzWebPart.Mapping.Fixer);
							}
							fixers.Add(webPart, isClosed);

							// At this point Committed only means the part object exists. The add
							// phase resets it to false if adding to the page fails.
							tzWebPart.Committed = true;

							reversedWebParts.Add(webPart, tzWebPart);

							LogHelper.LogInfo("Added web part {0}, {1}, {2} on page {3}",
								tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);
						}
						catch (Exception exc)
						{
							// This catch does not touch Committed, so a part that fails after
							// creation keeps the value it had at that point.
							LogHelper.LogInfo("WebPart '{0}' deployed on page '{1}'. {2}", tzWebPart.Title, pageUrl, exc);
						}
					}

					// add web parts
					if (file.Properties.ContainsKey(ResourceStrings.zm(34182)) ||
						file.Properties.ContainsKey(ResourceStrings.zm(34168)))
					{
						// add layout
						var wpPageStructure = new WebPartContentBuilder();

						// modify the content in the page and reference the destinations url of the web part
						Dictionary<string, string> reverseUrls = new Dictionary<string, string>();

						// This branch runs when the file has either of the two properties. Each
						// created part is added and saved one at a time, and reverseUrls pairs its
						// source UniqueId with its new UniqueID for rewriting the stored page
						// structure.
						foreach (TzSPWebPart tzWebPart in newWebParts)
						{
							WebPart webPart;

							// allWebParts holds only the parts created in the first phase.
							if (!allWebParts.TryGetValue(tzWebPart, out webPart))
							{
								// web part was not found in allWebParts. It means
								// that something went wrong in the commit web part phase
								continue;
							}

							try
							{
								bool isClosedFixer = false;
								bool doResetDocLib = false;

								if (tzWebPart.Mapping != null)
								{
									isClosedFixer = NeedsHttpContext(tzWebPart.Mapping.Fixer);
									doResetDocLib = NeedsBrowserInfo(tzWebPart.Mapping.Fixer);
								}

								// reset doc lib if necessary
								if (isClosedFixer)
								{
									// Some fixers need a current web context while the part is
									// added; it is cleared after SaveChanges, also if AddWebPart or
									// SaveChanges throws.
									DeployerHelpers.SetCurrentWebContext(web, doResetDocLib);
								}

								try
								{
									// The zone comes from ResolveZoneId above; the index is the
									// one the created part carries.
									mgr.AddWebPart(webPart, tzWebPart.ZoneId, webPart.ZoneIndex);
									mgr.SaveChanges(webPart);
								}
								finally
								{
									if (isClosedFixer)
									{
										DeployerHelpers.ClearCurrentWebContext();
									}
								}

								// map between the url of the web part on the source to the url of the web part in the destination
								reverseUrls.Add(tzWebPart.UniqueId, webPart.UniqueID);
							}
							catch (Exception exc)
							{
								var desc = string.Format(Messages.WebPartCommitError, tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);
								tzWebPart.Committed = false;
								tzWebPart.CommitError = (desc + exc.Message);

								// One TargetInvocationException layer is unwrapped so the log
								// shows the inner error. CommitError still holds the outer
								// message.
								Exception uncompressedEx = exc;
								if (exc is TargetInvocationException)
								{
									uncompressedEx = uncompressedEx.InnerException;
								}

								LogHelper.LogInfo(desc, uncompressedEx);
							}
						}

						// A null field gives ModifyContent a null source; the result replaces the
						// field in every case.
						string wppSource = file.Item[ResourceStrings.zm(34182)] != null ?
													 file.Item[ResourceStrings.zm(34182)].ToString() : null;
						file.Item[ResourceStrings.zm(34182)] =
							 wpPageStructure.ModifyContent(wppSource, reverseUrls);

						DeployerHelpers.ApplyItemUpdate(file.Item);

						// A positive pauseMilliseconds waits after the item update before the
						// fixes run.
						if (pauseMilliseconds > 0)
						{
							Thread.Sleep(pauseMilliseconds);
						}
					}
					else
					{
						// wiki page
						// in this case we need to use TextLayouts, otherwise they will be lost
						using (TextLayoutGenerator wpPageStructure = new TextLayoutGenerator(fixers))
						{
							// With replaceExistingPageContent the existing wiki field is not
							// passed, so the layout is built only from the new parts. Otherwise
							// the current content goes into GetTextLayout.
							var textLayout =
								wpPageStructure.GetTextLayout(mgr, reversedWebParts, pageUrl,
									replaceExistingPageContent ? null : Convert.ToString(file.Item["vti_wikifield"]));

							StringBuilder content = new StringBuilder();
							// The layout is chosen by the runtime type name. For example,
							// TextLayoutTwoColumnsWithHeader gives (true, true, 2), and
							// TextLayoutFourColumnsWithHeader passes 3. Any name not listed falls
							// back to (false, false, 1), the same as TextLayout.
							if (textLayout.GetType().Name == "TextLayout")
							{
								content = wpPageStructure.GenerateLayoutContent(false, false, 1);
							}
							else
							{
								if (textLayout.GetType().Name == "TextLayoutOneColumnRight" ||
									 textLayout.GetType().Name == "TextLayoutOneColumnLeft")
								{
									content =
										wpPageStructure.GenerateLayoutContent(false, false, 2);
								}
								else
								{
									if (textLayout.GetType().Name == "TextLayoutTwoColumns")
									{
										content =
											wpPageStructure.GenerateLayoutContent(true, false, 2);
									}
									else
									{
										if (textLayout.GetType().Name == "TextLayoutTwoColumnsWithHeader")
										{
											content =
												wpPageStructure.GenerateLayoutContent(true, true, 2);
										}
										else
										{
											if (textLayout.GetType().Name == "TextLayoutThreeColumns")
											{
												content =
													wpPageStructure.GenerateLayoutContent(false, false, 3);
											}
											else
											{
												if (textLayout.GetType().Name == "TextLayoutThreeColumnsWithHeader")
												{
													content =
														wpPageStructure.GenerateLayoutContent(true, false, 3);
												}
												else
												{
													if (textLayout.GetType().Name == "TextLayoutFourColumnsWithHeader")
													{
														content =
															wpPageStructure.GenerateLayoutContent(true, true, 3);
													}
													else
													{
														content =
															wpPageStructure.GenerateLayoutContent(false, false, 1);
													}
												}
											}
										}

									}
								}
							}

							// The generated markup replaces the wiki field, which decides where
							// the parts show on the page.
							file.Item["vti_wikifield"] = content.ToString();
							DeployerHelpers.ApplyItemUpdate(file.Item);

							if (pauseMilliseconds > 0)
							{
								Thread.Sleep(pauseMilliseconds);
							}
						}
					}

					// Runs after the page content is saved and covers the whole list, using
					// allWebParts to find each part's object.
					ApplyWebPartFixes(newWebParts, srcContext, file, allWebParts);

					if (item != null)
					{
						bool modifyListItem = true;

						// Unless publishing was taken above, the item is rewritten only on a
						// visible change. On a moderated list that means a changed status or
						// comment. On an unmoderated list it means minor versions are on and the
						// original status was not Draft; for example, Approved gives an update and
						// Draft does not.
						if (isPublishingTaken == false)
						{
							if (list.EnableModeration)
							{
								var oldApprovalComment = approvalComment;
								var newApprovalComment = item.ModerationInformation.Comment;
								if (newApprovalComment == null)
								{
									newApprovalComment = string.Empty;
								}

								modifyListItem = item.ModerationInformation.Status != approvalStatus ||
									string.Compare(oldApprovalComment, newApprovalComment, true, CultureInfo.InvariantCulture) != 0;
							}
							else
							{
								modifyListItem = list.EnableMinorVersions &&
									approvalStatus != SPModerationStatusType.Draft;
							}
						}

						if (modifyListItem)
						{
							try
							{
								// The item is read again with elevation. The approved flag is true
								// only when the original status was Approved.
								item = DeployerHelpers.GetItemElevated(list, item.ID);
								UpdateListItem(item, approvalStatus == SPModerationStatusType.Approved, approvalStatus, approvalComment, modifiedDate, modifiedObj);
								// The file is fetched again so the finally block's check-in sees
								// its state after the update.
								file = web.GetFile(pageUrl);
							}
							catch (Exception exc)
							{
								// A failure here is only logged; the method still returns true.
								LogHelper.LogInfo(
									"WARNING: Something wrong occured while updating the List Item Modified Date.{0}",
									exc);
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				// Both branches throw the same fault; the error code changes only the log text.
				if (exc is TalnelioException)
				{
					if (((TalnelioException)exc).ErrorInfo.ErrorCode == 19851016)
					{
						LogHelper.LogInfo("FileNotExistOnWeb: Could not add web parts to the page. '{0}', '{1}'", pageUrl, exc);
						throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
					}
				}
				LogHelper.LogInfo("ERROR: Could not add web parts to the page. '{0}', '{1}'", pageUrl, exc);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
			}
			finally
			{
				if (file != null && fileCO)
				{
					// The check-in is a major version and reuses the file's current check-in
					// comment.
					if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
					{
						LogHelper.LogInfo("File '{0}' was checked out. Now it will be checked in.", pageUrl);
						file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
					}
				}

				if (srcContext != null)
				{
					srcContext.Dispose();
				}

				if (mgr != null)
				{
					// Both the manager's own web and the manager are disposed, separately from web
					// below.
					mgr.Web.Dispose();
					mgr.Dispose();
				}

				if (allWebParts != null)
				{
					allWebParts.Clear();
				}

				if (web != null)
				{
					web.Dispose();
				}
			}
			// Reached only on the wiki path; the other path returns earlier and every error
			// throws.
			return true;
		}

		#endregion
	}
}
