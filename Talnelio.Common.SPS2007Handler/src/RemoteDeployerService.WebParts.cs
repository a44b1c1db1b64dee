/*
 * Reads and writes web parts on SharePoint pages for a remote deployment service.
 * GetZoneInfoProgId returns two page properties. GetPageWebPartCollection exports the shared-scope
 * web parts of a page into a collection and reports the parts that could not be exported.
 * AddWebPartsToPage loads, fixes and adds a sorted collection of parts to a page, rewrites
 * publishing page content with the new part ids, and then puts back the moderation and check-out
 * state it changed. Each method opens its own SPWeb and releases it in a finally block; the two
 * web part methods log whole-operation failures and rethrow them as
 * FaultException<ExceptionDetail>.
 */
namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, Talnelio.Common.IRedirectorServiceProxy, System.IDisposable
	{
		[System.ServiceModel.OperationBehavior(Impersonation=System.ServiceModel.ImpersonationOption.Allowed)]
		public string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
		{
			// Slot 0 receives PublishingPageLayout and slot 1 receives vti_pagedescription; a slot
			// stays null when its property is absent or when an earlier step throws.
			string[] zoneInfo = new string[2];
			Microsoft.SharePoint.SPFile file;
			Microsoft.SharePoint.SPWeb web = null;
			string[] toReturn;
			
			try
			{
				web = global::SharePointHelper.OpenWeb(siteUrl);
				file = web.GetFile(pageUrl);
				if (file.Properties["PublishingPageLayout"] != null)
				{
					zoneInfo[0] = file.Properties["PublishingPageLayout"].ToString();
				}
				
				if (file.Properties["vti_pagedescription"] != null)
				{
					zoneInfo[1] = file.Properties["vti_pagedescription"].ToString();
				}
				
				toReturn = zoneInfo;
			}
			catch (System.Exception)
			{
				// Failures are swallowed here, so the caller gets whatever slots were filled
				// before the exception; if OpenWeb throws, both slots are null.
				toReturn = zoneInfo;
			}
			finally
			{
				// Runs on success and on failure; web is still null here when OpenWeb threw.
				global::SharePointHelper.DisposeWebAndSite(web);
			}
			
			return toReturn;
		}
		
		[System.ServiceModel.OperationBehavior(Impersonation=System.ServiceModel.ImpersonationOption.Allowed)]
		public Talnelio.Common.SPS2003Handler.TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl, out string[] errors, out Talnelio.Common.SPS2003Handler.TzWebPartInfo[] failedWebParts)
		{
			Microsoft.SharePoint.SPFile file;
			System.Collections.Generic.List<Talnelio.Common.SPS2003Handler.TzWebPartInfo> sourceFailedWebParts = null;
			Talnelio.Common.SPS2003Handler.TzSPWebPartCollection result;
			// Both out parameters are set before any early return, so they are null whenever the
			// method returns null.
			failedWebParts = null;
			errors = null;
			// A page on a vti history path returns null before any web is opened.
			if ((global::WebPartUtils.IsVtiHistoryPath(pageUrl) == true))
			{
				global::LogHelper.LogMessage("pageUrl is empty. This can be case with pages/folders under list root folder.", new object[] { pageUrl });
				return null;
			}
			
			Microsoft.SharePoint.SPWeb spWeb = null;
			Talnelio.Common.SPS2003Handler.TzSPWebPartCollection sourceWebParts = null;
			Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager sourceWebPartManager = null;
			Microsoft.SharePoint.WebPartPages.SPLimitedWebPartCollection limSourceWebParts = null;
			try
			{
				spWeb = global::SharePointHelper.OpenWeb(siteUrl);
				file = spWeb.GetFile(pageUrl);
				// The HTTP context is set up before the limited web part manager is requested, and
				// it is cleared again in the finally block.
				global::SharePointHelper.InitializeHttpContext(spWeb);
				sourceWebPartManager = file.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
				limSourceWebParts = sourceWebPartManager.WebParts;
				// A page with no web parts returns null, not an empty collection; the finally
				// block still disposes everything opened so far.
				if (((limSourceWebParts == null) 
							|| (limSourceWebParts.Count == 0)))
				{
					global::LogHelper.LogMessage("Cannot export web part collection from page {0}", new object[] { pageUrl });
					return null;
				}
				
				// The capacity counts every part on the page, including parts that the loop below
				// skips.
				sourceWebParts = new Talnelio.Common.SPS2003Handler.TzSPWebPartCollection(limSourceWebParts.Count);
				System.Collections.Generic.List<string> failedWebPartsCodes = new System.Collections.Generic.List<string>();
				foreach (System.Web.UI.WebControls.WebParts.WebPart wp in limSourceWebParts)
				{
					try
					{
						// Closed parts are skipped without logging. Parts whose type is the error
						// placeholder type, and parts excluded by title and zone, are logged and
						// skipped.
						if ((wp.IsClosed == true))
						{
							continue;
						}
						
						if ((global::System.String.Compare(wp.GetType().FullName, "Microsoft.SharePoint.WebPartPages.MicrosoftSharePointWebPartPagesWebPartException", true) == 0))
						{
							global::LogHelper.LogMessage("WebPart \'{0}\' is not available on page \'{1}\'", new object[] { wp.Title, pageUrl });
							continue;
						}
						
						if ((global::WebPartUtils.IsExcludedName(wp.Title, sourceWebPartManager.GetZoneID(wp)) == true))
						{
							global::LogHelper.LogMessage("WebPart code: \'{0}\', page: \'{1}\' is empty or deleted.", new object[] { wp.Title, pageUrl });
							continue;
						}
						
						string wptitle = wp.Title;
						string wptype = wp.GetType().FullName;
						string wpassembly = wp.GetType().Assembly.ManifestModule.Name;
						try
						{
							global::LogHelper.LogMessage("Trying to get WebPart definition for code: {0}, type: \'{1}\', assembly: \'{2}\', page: {3}.", new object[] { wptitle, wptype, wpassembly, pageUrl });
							System.Text.StringBuilder parameters = new System.Text.StringBuilder();
							// ExportMode is forced to All so that ExportWebPart writes every
							// property. The finally block puts the original mode back even when
							// the export throws, so the live part is not left changed.
							System.Web.UI.WebControls.WebParts.WebPartExportMode originalExportMode = wp.ExportMode;
							wp.ExportMode = System.Web.UI.WebControls.WebParts.WebPartExportMode.All;
							try
							{
								using (System.IO.StringWriter stringWriter = new System.IO.StringWriter(parameters))
								{
									using (System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stringWriter))
									{
										sourceWebPartManager.ExportWebPart(wp, xmlWriter);
									}
								}
							}
							finally
							{
								wp.ExportMode = originalExportMode;
							}
							
							// The exported XML text and the part's zone id are combined into the
							// transferable definition.
							Talnelio.Common.SPS2003Handler.TzSPWebPart wpd = global::WebPartUtils.ConvertWebPart(wp, sourceWebPartManager.GetZoneID(wp), parameters.ToString());
							global::LogHelper.LogMessage("Successfully got WebPart definition for code: {0}, type: \'{1}\', assembly: \'{2}\', page: {3}.", new object[] { wptitle, wptype, wpassembly, pageUrl });
							sourceWebParts.Add(wpd);
						}
						catch(System.Exception ex)
						{
							// A failed export does not stop the loop. The part is recorded by
							// storage key, zone, zone index, UniqueID, title, type and assembly.
							// The list is created only on the first failure, so failedWebParts
							// stays null when every part succeeds.
							System.Guid guid = sourceWebPartManager.GetStorageKey(wp);
							Talnelio.Common.SPS2003Handler.TzWebPartInfo wpinfo = new Talnelio.Common.SPS2003Handler.TzWebPartInfo(guid.ToString(), sourceWebPartManager.GetZoneID(wp), wp.ZoneIndex.ToString(), wp.UniqueID, wptitle, wptype, wpassembly);
							if ((sourceFailedWebParts == null))
							{
								sourceFailedWebParts = new System.Collections.Generic.List<Talnelio.Common.SPS2003Handler.TzWebPartInfo>(1);
							}
							
							sourceFailedWebParts.Add(wpinfo);
							global::LogHelper.LogMessage("Failed getting WebPart definition for code: {0}, type: \'{1}\', assembly: \'{2}\', page: {3}. Error details: {4}.", new object[] { wptitle, wptype, wpassembly, pageUrl, ex });
						}
					}
					finally
					{
						if ((wp != null))
						{
							// Each part taken from the manager is disposed after its iteration,
							// including iterations that end with continue.
							wp.Dispose();
						}
					}
				}
				
				errors = failedWebPartsCodes.ToArray();
				if ((sourceFailedWebParts != null))
				{
					failedWebParts = sourceFailedWebParts.ToArray();
				}
				
				result = sourceWebParts;
			}
			catch (System.Exception ex)
			{
				global::LogHelper.LogMessage("GetPageWebPartCollection method: {0}. Error details: {1}.", new object[] { pageUrl, ex });
				// Any other failure is logged and rethrown as a fault, so a WCF client receives
				// the exception detail.
				throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex));
			}
			finally
			{
				if ((sourceWebPartManager != null))
				{
					// The manager's own Web is disposed separately, before the manager itself.
					sourceWebPartManager.Web.Dispose();
					sourceWebPartManager.Dispose();
				}
				
				global::SharePointHelper.DisposeWebAndSite(spWeb);
				global::SharePointHelper.ClearHttpContext();
				sourceWebParts = null;
				limSourceWebParts = null;
			}
			
			return result;
		}
		
		[System.ServiceModel.OperationBehavior(Impersonation=System.ServiceModel.ImpersonationOption.Allowed)]
		public bool AddWebPartsToPage(string siteUrl, string pageUrl, Talnelio.Common.SPS2003Handler.TzSPWebPartCollection webParts, out Talnelio.Common.SPS2003Handler.TzSPWebPartCollection newWebParts, out string warning)
		{
			Microsoft.SharePoint.SPWeb web = null;
			Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager dest = null;
			// The collection starts empty and receives every input part, whether it commits or
			// not. Each part's Committed and CommitError values tell the caller the outcome.
			newWebParts = new Talnelio.Common.SPS2003Handler.TzSPWebPartCollection();
			warning = string.Empty;
			Microsoft.SharePoint.WebPartPages.SPLimitedWebPartCollection destWebParts;
			Talnelio.Common.SPS2007Handler.WebParts.PageContext ctx = null;
			Microsoft.SharePoint.SPFile file = null;
			bool fileCheckedOut = false;
			bool result;
			try
			{
				global::LogHelper.LogMessage("Begin searching web park manager for page: {0}.", new object[] { pageUrl });
				web = global::SharePointHelper.OpenWeb(siteUrl);
				file = web.GetFile(pageUrl);
				Microsoft.SharePoint.SPListItem oldItem = null;
				Microsoft.SharePoint.SPList oldList = null;
				// oldItem and oldList are set only for files in a document library, and every
				// later moderation step is guarded by oldItem != null.
				if ((file.InDocumentLibrary == true))
				{
					oldItem = file.Item;
					oldList = oldItem.ParentList;
				}
				
				if ((file.ParentFolder != null))
				{
					// ForceCheckout is read from the library's PropertiesXml, with XmlResolver set
					// to null so no external resources are resolved while parsing. bool.TryParse
					// accepts values such as "TRUE"; a value it cannot parse leaves the file not
					// checked out.
					if ((file.ParentFolder.ContainingDocumentLibrary != System.Guid.Empty))
					{
						Microsoft.SharePoint.SPList libraryProps = web.Lists[file.ParentFolder.ContainingDocumentLibrary];
						System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
						xmlDoc.XmlResolver = null;
						xmlDoc.LoadXml(libraryProps.PropertiesXml);
						System.Xml.XmlAttribute forceCheckoutAttribute = null;
						if ((xmlDoc.DocumentElement != null))
						{
							forceCheckoutAttribute = xmlDoc.DocumentElement.Attributes["ForceCheckout"];
						}
						
						if ((forceCheckoutAttribute != null))
						{
							bool forceCheckout;
							if ((bool.TryParse(forceCheckoutAttribute.Value, out forceCheckout) == true))
							{
								if ((forceCheckout == true))
								{
									global::LogHelper.LogMessage("Library with ForceCheckout feature enabled. Page will be checked out before deploy: {0}.", new object[] { pageUrl });
									// fileCheckedOut decides whether the finally block checks the
									// page back in.
									fileCheckedOut = this.CheckOutFile(siteUrl, pageUrl, "", string.Empty);
								}
							}
						}
					}
				}
				
				bool itemUnpublished = false;
				System.Nullable<System.DateTime> publishingStartDate = null;
				Microsoft.SharePoint.SPUser publishingContact = null;
				string oldModerationComment = null;
				Microsoft.SharePoint.SPModerationStatusType oldModerationStatus = Microsoft.SharePoint.SPModerationStatusType.Approved;
				// The original moderation state is captured before anything changes so that it can
				// be restored later. The status defaults to Approved when the item has no
				// moderation information.
				if ((oldItem != null))
				{
					if ((oldItem.ModerationInformation != null))
					{
						publishingStartDate = ((System.Nullable<System.DateTime>)(oldItem["PublishingStartDate"]));
						oldModerationStatus = oldItem.ModerationInformation.Status;
						oldModerationComment = oldItem.ModerationInformation.Comment;
						publishingContact = global::SharePointHelper.GetUserFromIdString(web, oldItem["PublishingContact"]);
						global::LogHelper.LogMessage("Current item ModerationInformation is not null. Current ModerationInformation.Status = {0}", new object[] { oldModerationStatus });
					}
				}
				
				if ((oldItem != null))
				{
					// An item pending moderation is taken offline and re-read from its file. A
					// failure is only logged and leaves itemUnpublished false.
					if ((global::SharePointHelper.IsPendingModeration(oldItem) == true))
					{
						try
						{
							global::LogHelper.LogMessage("Check out item...", new object[0]);
							oldItem.File.TakeOffline();
							oldItem = oldItem.File.Item;
							itemUnpublished = true;
						}
						catch(System.Exception ex)
						{
							global::LogHelper.LogMessage("Item check out error: {0}", new object[] { ex });
							itemUnpublished = false;
						}
					}
				}
				
				if ((oldItem != null))
				{
					// _ModerationStatus is compared as text with the integer value of Approved. An
					// approved item in a moderated list is set to Draft without a new version, and
					// itemUnpublished marks it for restoring later.
					string oldModInfo = oldItem["_ModerationStatus"].ToString();
					if ((global::System.String.Compare(oldModInfo, ((int)(Microsoft.SharePoint.SPModerationStatusType.Approved)).ToString(), true, global::System.Globalization.CultureInfo.InvariantCulture) == 0))
					{
						if ((oldList.EnableModeration == true))
						{
							oldItem["_ModerationStatus"] = ((int)(Microsoft.SharePoint.SPModerationStatusType.Draft));
							oldItem.SystemUpdate();
							itemUnpublished = true;
						}
					}
				}
				
				// PageContext wraps the file and the web and supplies the zones used to place
				// parts. Empty zones only produce a warning, and deployment continues.
				dest = web.GetLimitedWebPartManager(pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
				ctx = new Talnelio.Common.SPS2007Handler.WebParts.PageContext(file, web);
				if (((ctx.Zones == null) 
							|| (ctx.Zones.Count == 0)))
				{
					global::LogHelper.LogMessage("PageContext zones are empty for page: {0}.", new object[] { pageUrl });
					warning = "PageContext zones is empty. Check that page display template and page layout exist and can be used.";
				}
				
				Talnelio.Common.SPS2007Handler.WebParts.WebPartFixer fixer = new Talnelio.Common.SPS2007Handler.WebParts.WebPartFixer(ctx);
				System.Collections.Generic.Dictionary<string, string> newWebPartStorageKeys = new System.Collections.Generic.Dictionary<string, string>();
				// Parts are added in the order Sort returns, and each part uses that order's
				// ZoneIndex.
				System.Collections.Generic.IList<Talnelio.Common.SPS2003Handler.TzSPWebPart> sortWebParts = webParts.Sort();
				for (int i = 0; (i < sortWebParts.Count); i = (i + 1))
				{
					Talnelio.Common.SPS2003Handler.TzSPWebPart wpInfo = sortWebParts[i];
					newWebParts.Add(wpInfo);
					try
					{
						global::LogHelper.LogMessage("Processing WebPart {0} [{1}, {2}] on page [{3}]", new object[] { wpInfo.Title, wpInfo.Type, wpInfo.Assembly, pageUrl });
						bool remappingRequired;
						// ZoneId is overwritten with the resolved target zone, while SourceZoneId
						// keeps the original zone for logging.
						wpInfo.ZoneId = global::WebPartUtils.ResolveZoneId(ctx, wpInfo, out remappingRequired);
						if ((remappingRequired == true))
						{
							global::LogHelper.LogMessage("Remapping required for this web part. Remapping registered for WebPart {0}: from zone {1} to zone {2}.", new object[] { wpInfo.Title, wpInfo.ZoneId, wpInfo.SourceZoneId });
						}
						else
						{
							global::LogHelper.LogMessage("Remapping not required for WebPart {0}: {1}", new object[] { wpInfo.Title, wpInfo.SourceZoneId });
						}
						
						System.Web.UI.WebControls.WebParts.WebPart sys = null;
						try
						{
							// If a part cannot be deserialized, it is marked uncommitted with the
							// exception message and the loop moves on without touching the page.
							sys = global::WebPartUtils.LoadWebPartFromMapping(ctx, wpInfo);
						}
						catch(System.Exception ex)
						{
							string failMsg = string.Format("Error deserializing web part \'{0}\' of type: \'{1}\', assembly: \'{2}\' on page [{3}].", wpInfo.Title, wpInfo.Type, wpInfo.Assembly, pageUrl);
							string reason = failMsg;
							global::LogHelper.LogMessage(reason, new object[] { ex });
							wpInfo.Committed = false;
							wpInfo.CommitError = (failMsg + ex.Message);
							continue;
						}
						try
						{
							// If FixWebPart throws, the assignment does not happen, so the unfixed
							// loaded part is still added.
							sys = fixer.FixWebPart(ctx, wpInfo, sys);
						}
						catch(System.Exception ex)
						{
							global::LogHelper.LogMessage("WebPart {0} fix error: {1}.", new object[] { wpInfo.Title, ex });
						}
						
						// For a single-part zone, every existing part in the target zone is
						// deleted first. The loop runs from the end so that deleting a part does
						// not shift indices still to be visited, and each fetched part is
						// disposed.
						if ((wpInfo.IsSingleWebPartZone == true))
						{
							global::LogHelper.LogMessage("Starting cleanup in zone \'{0}\'.", new object[] { wpInfo.ZoneId });
							destWebParts = dest.WebParts;
							if ((destWebParts != null))
							{
								for (int j = (destWebParts.Count - 1); (j >= 0); j = (j - 1))
								{
									System.Web.UI.WebControls.WebParts.WebPart spWp = destWebParts[j];
									try
									{
										if ((dest.GetZoneID(spWp) == wpInfo.ZoneId))
										{
											dest.DeleteWebPart(spWp);
										}
									}
									finally
									{
										spWp.Dispose();
										spWp = null;
									}
								}
							}
						}
						
						bool requiresHttpContext = false;
						if ((wpInfo.Mapping != null))
						{
							requiresHttpContext = FixerRequiresHttpContext(wpInfo.Mapping.Fixer);
							bool requiresBrowserInformation = FixerRequiresBrowserInformation(wpInfo.Mapping.Fixer);
							if ((requiresHttpContext == true))
							{
								// Some fixers need an HTTP context, and optionally browser
								// information, while the part is added and saved. The context is
								// cleared right after the save, also when it throws.
								global::SharePointHelper.InitializeHttpContextForWeb(web, requiresBrowserInformation);
							}
						}
						
						try
						{
							// ZoneIndex is text parsed with int.Parse, so a non-numeric value
							// throws and the part is recorded as failed by the outer catch.
							dest.AddWebPart(sys, wpInfo.ZoneId, int.Parse(wpInfo.ZoneIndex));
							dest.SaveChanges(sys);
						}
						finally
						{
							if ((requiresHttpContext == true))
							{
								global::SharePointHelper.ClearHttpContext();
							}
						}
						
						// The map from each source UniqueId to the new UniqueID drives the content
						// rewrite below. A duplicate source UniqueId makes Add throw, and the
						// outer catch then records that part as a failure.
						newWebPartStorageKeys.Add(wpInfo.UniqueId, sys.UniqueID);
						fixer.PostFixWebPart(wpInfo, sys);
						global::LogHelper.LogMessage("Web part [{0} of {1}, {2}] adding to page [{3}] complete.", new object[] { wpInfo.Title, wpInfo.Type, wpInfo.Assembly, pageUrl });
						wpInfo.Committed = true;
					}
					catch(System.Exception ex)
					{
						string failMsg = string.Format("Error adding web part \'{0}\' of type: \'{1}\', assembly: \'{2}\' to page [{3}].", wpInfo.Title, wpInfo.Type, wpInfo.Assembly, pageUrl);
						// A TargetInvocationException is unwrapped one level for the log only;
						// CommitError still uses the outer exception's message.
						System.Exception innerEx = ex;
						if ((innerEx is System.Reflection.TargetInvocationException))
						{
							innerEx = innerEx.InnerException;
						}
						
						global::LogHelper.LogMessage(failMsg, new object[] { innerEx });
						wpInfo.Committed = false;
						wpInfo.CommitError = (failMsg + ex.Message);
					}
				}
				
				// Only pages with publishing fields get this step. ModifyContent rewrites
				// PublishingPageContent using the old-to-new id map, which may start from null
				// content, and the item is saved. The thread then sleeps ConfiguredLimit
				// milliseconds when that value is positive.
				if (((file.Properties.ContainsKey("PublishingPageContent") == true) 
							|| (file.Properties.ContainsKey("PublishingPageLayout") == true)))
				{
					Talnelio.Common.SPS2007Handler.WebParts.WebPartContentBuilder resolver = new Talnelio.Common.SPS2007Handler.WebParts.WebPartContentBuilder();
					string content = null;
					if ((file.Item["PublishingPageContent"] != null))
					{
						content = file.Item["PublishingPageContent"].ToString();
					}
					
					file.Item["PublishingPageContent"] = resolver.ModifyContent(content, newWebPartStorageKeys);
					global::SharePointHelper.SystemUpdateItem(file.Item);
					if ((ConfiguredLimit > 0))
					{
						System.Threading.Thread.Sleep(ConfiguredLimit);
					}
				}
				
				// Restoring is needed if the item was unpublished above. Otherwise, a moderated
				// list needs it when the status or the case-insensitive comment differs from the
				// original. A list without moderation needs it when minor versions are on and the
				// original status was not Draft. Example: the original state was Approved with
				// comment "ok" and the item is now Pending, so the state is restored.
				if ((oldItem != null))
				{
					bool restoreRequired = itemUnpublished;
					if ((restoreRequired == false))
					{
						if ((oldList.EnableModeration == true))
						{
							string currentModerationComment = oldItem.ModerationInformation.Comment;
							if ((currentModerationComment == null))
							{
								currentModerationComment = string.Empty;
							}
							
							restoreRequired = ((oldItem.ModerationInformation.Status != oldModerationStatus) 
										|| (string.Compare(oldModerationComment, currentModerationComment, true, global::System.Globalization.CultureInfo.InvariantCulture) != 0));
						}
						else
						{
							restoreRequired = ((oldList.EnableMinorVersions == true) 
										&& (oldModerationStatus != Microsoft.SharePoint.SPModerationStatusType.Draft));
						}
					}
					
					if ((restoreRequired == true))
					{
						try
						{
							// The item is re-read elevated by its ID, and the approve flag passed
							// on is true only when the original status was Approved. A failure
							// here is only logged.
							oldItem = global::SharePointHelper.GetListItemElevated(oldList, oldItem.ID);
							SetItemModeration(oldItem, (oldModerationStatus == Microsoft.SharePoint.SPModerationStatusType.Approved), (TSPModerationStatusType)oldModerationStatus, oldModerationComment, publishingStartDate, publishingContact);
							file = web.GetFile(pageUrl);
						}
						catch(System.Exception ex)
						{
							global::LogHelper.LogMessage("Restore prev state error: {0}. Some version histories on page may be wrong.", new object[] { ex });
						}
					}
				}
				
				// The result is true even when single parts failed; the per-part outcome is
				// carried in newWebParts.
				result = true;
			}
			catch(System.Exception ex)
			{
				global::LogHelper.LogMessage("AddWebParts2CmsPage method: {0}. Error details: {1}.", new object[] { pageUrl, ex });
				throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex));
			}
			finally
			{
				// If this call checked the page out, the file is re-read and, if it is still
				// checked out, checked in as a major version with its existing check-in comment.
				// The context, the manager's Web, the manager and the web are disposed after that.
				if (((file != null) 
							&& (fileCheckedOut == true)))
				{
					file = web.GetFile(pageUrl);
					if ((file.CheckOutStatus != Microsoft.SharePoint.SPFile.SPCheckOutStatus.None))
					{
						global::LogHelper.LogMessage("Restore Checkout state of updated page.", new object[] { pageUrl });
						file.CheckIn(file.CheckInComment, Microsoft.SharePoint.SPCheckinType.MajorCheckIn);
					}
				}
				
				if ((ctx != null))
				{
					ctx.Dispose();
				}
				
				if ((dest != null))
				{
					dest.Web.Dispose();
					dest.Dispose();
				}
				
				if ((web != null))
				{
					global::SharePointHelper.DisposeWebAndSite(web);
				}
			}
			
			return result;
		}
	}
}
