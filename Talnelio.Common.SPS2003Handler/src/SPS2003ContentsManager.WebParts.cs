/*
 * Reads the web parts of a page through the SharePoint 2003 web part web service and returns them
 * as a TzSPWebPart collection. The other page, navigation and taxonomy overrides here throw
 * NotImplementedException, except UpdateQuickLaunch, which does nothing. GetPageWebParts queries
 * shared storage and then personal storage. It skips a fixed set of part types, hidden parts,
 * meeting-zone parts and ids it has already seen, and adds extra elements to some parts before
 * building them. A failure in a single part is logged and that part is dropped, while a failure in
 * a whole pass is logged and the next pass still runs.
 */
#region using System

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.Win32;
using System.Security.Permissions;
using Talnelio.Common.Interop.WinApi;

#endregion //using System

#region using Talnelio

using Talnelio.Common;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using SPS2003WebPartWs = Talnelio.Common.SPWebServicesHelper.SPS2003WebPartWs;

#endregion //using Talnelio

namespace Talnelio.Common.SPS2003Handler
{
	public partial class  SPS2003ContentsManager :SPSContentsManager, ISPS2003ContentsManager
	{
		#region ISPSContentsManager Members

		public override TzSPWebPartCollection GetPageWebParts(string siteUrl, string pageUrl, string listGuid, string webRelativeUrl, string owner, out string[] errors)
		{
			TzSPWebPartCollection result = new TzSPWebPartCollection(0);
			// errors is always set to an empty array here; problems are reported only through the
			// log.
			errors = Collection.EmptyArray<string>.Instance;
			// Shared parts are read first, so when a part appears in both passes the id check
			// below keeps the shared copy.
			SPS2003WebPartWs.Storage[] storageOptions = new[]
			                             	{
			                             		SPS2003WebPartWs.Storage.Shared,
			                             		SPS2003WebPartWs.Storage.Personal
			                             	};
			var webPartIds = new List<string>();

			foreach (var storageOption in storageOptions)
			{
				try
				{
					XmlNode webPartProps = _webpartWs.GetWebPartProperties(siteUrl, pageUrl, storageOption);
					// A null property set ends the whole call and returns the parts collected
					// in earlier passes.
					if (webPartProps == null)
					{
						LogERError(string.Format("Web part properties not found on page '{0}'.", pageUrl));
						return result;
					}
					// local-name() ignores namespaces, so the root WebPart element matches
					// whatever namespace the service returns.
					XmlNodeList webParts = webPartProps.SelectNodes("/*[local-name()='WebPart']");
					if (webParts == null)
					{
						LogERError(string.Format("Failed reading web parts of page '{0}' in site '{1}'.", pageUrl,
						                         siteUrl));
						// This returns the parts collected so far, like the null-properties case
						// above.
						return result;
					}
					LogER(string.Format("Read {0} '{1}' web part(s) on page '{2}' in site '{3}'.", webParts.Count, storageOption,
					                    pageUrl, siteUrl));

					foreach (XmlNode webPartNode in webParts)
					{
						string title = string.Empty;
						XmlNode titleNode = webPartNode.SelectSingleNode("./*[local-name()='Title']");
						if (titleNode != null)
						{
							title = titleNode.InnerText;
						}
						string storageKey = string.Empty;
						try
						{
							// If TypeName, the ID attribute or Assembly is missing, the
							// NullReferenceException is caught below and the part is logged as
							// failed and skipped.
							storageKey = webPartNode.SelectSingleNode("./*[local-name()='TypeName']").InnerText;
							LogER("Processing web part Title = '{0}', storageKey = '{1}' of page '{2}' in site '{3}'.",
							      title, storageKey, pageUrl, siteUrl);

							// These breadcrumb, title bar and search box part types are never
							// read.
							if (storageKey == "Microsoft.SharePoint.Portal.WebControls.BreadCrumbTrail" ||
							    storageKey == "Microsoft.SharePoint.WebPartPages.TitleBarWebPart" ||
							    storageKey == "Microsoft.SharePoint.Portal.WebControls.RightBodySectionSearchBox")
							{
								LogER("Skipped reading web part Title = '{0}', storageKey = '{1}' of page '{2}' in site '{3}'.", title, storageKey, pageUrl, siteUrl);
								continue;
							}

							string id = webPartNode.Attributes["ID"].Value;
							// The id is recorded before the hidden and zone checks, so a skipped
							// shared part also blocks its personal copy.
							if (webPartIds.Contains(id))
							{
								continue;
							}
							webPartIds.Add(id);
							

							XmlNode isIncluded = webPartNode.SelectSingleNode("./*[local-name()='IsIncluded']");
							// The comparison ignores case, so "False" or "FALSE" also marks a part
							// as hidden.
							if (isIncluded != null && String.Compare(isIncluded.InnerText, "false", true) == 0)
							{
								LogER("Skipped reading hidden web part Title = '{0}', storageKey = '{1}' of page '{2}' in site '{3}'.", title, storageKey, pageUrl, siteUrl);
								continue;
							}

							XmlNode zoneIDNode = webPartNode.SelectSingleNode("./*[local-name()='ZoneID']");
							if (zoneIDNode != null)
							{
								string zoneid = zoneIDNode.InnerText;
								// Parts in the MeetingSummary or MeetingNavigator zones are
								// skipped; this comparison is case-sensitive.
								if (string.Compare(zoneid, "MeetingSummary") == 0 || string.Compare(zoneid, "MeetingNavigator") == 0)
								{
									LogER("Skipped reading web part Title = '{0}', storageKey = '{1}' of page '{2}' in site '{3}'.", title, storageKey, pageUrl, siteUrl);
									continue;
								}
							}
							
						    TzSPWebPart webPart =  null;
                            string assembly = webPartNode.SelectSingleNode("./*[local-name()='Assembly']").InnerText;
                            try
                            {
                                XmlNode webPartNodeClone = webPartNode;
                                
                                // Loading the node's OuterXml into a new document gives an
                                // independent copy, so the elements appended below do not change
                                // the service response.
                                var clonedWebPartDoc = new XmlDocument();
                                clonedWebPartDoc.LoadXml(webPartNodeClone.OuterXml);

                                // ListingSummary parts get ListGuid and WebUrl children from the
                                // caller's arguments, but only when listGuid has non-whitespace
                                // text; WebUrl is added even when webRelativeUrl is empty.
                                if (storageKey == "Microsoft.SharePoint.Portal.WebControls.ListingSummary" && !string.IsNullOrWhiteSpace(listGuid))
                                {
                                    XmlElement listId = clonedWebPartDoc.CreateElement("ListGuid");
                                    listId.InnerText = listGuid;
                                    clonedWebPartDoc.DocumentElement.AppendChild(listId);

                                    XmlElement webUrl = clonedWebPartDoc.CreateElement("WebUrl");
                                    webUrl.InnerText = webRelativeUrl;

                                    clonedWebPartDoc.DocumentElement.AppendChild(webUrl);
                                }

                                // CategoryDetail parts get a Contact element holding the owner,
                                // but only when an owner is given.
                                if (storageKey == "Microsoft.SharePoint.Portal.WebControls.CategoryDetail" && !string.IsNullOrEmpty(owner))
                                {
                                    XmlElement contactNode = clonedWebPartDoc.CreateElement("Contact");
                                    contactNode.InnerText = owner;

                                    clonedWebPartDoc.DocumentElement.AppendChild(contactNode);
                                }

                                // CreateWebPart receives the modified root element together with
                                // the TypeName and Assembly values read above.
                                webPart = TzSPWebPart.CreateWebPart(clonedWebPartDoc.DocumentElement, storageKey, assembly);
                            }catch (Exception)
                            {
                                throw;
                                
                              
                            }
						    // When CreateWebPart throws, the error is passed to the catch below,
						    // which logs it, so no entry is added to the result.
						    result.Add(webPart);
						}
						catch (Exception exp)
						{
							string logMessage;
							// The title is left out of the message when the part had no Title
							// element or an empty one.
							if (string.IsNullOrEmpty(title))
							{
								logMessage = string.Format("Failed to read a web part with storage key '{0}' on page '{1}'. See logs for detail.",
								                           storageKey, pageUrl);
							}
							else
							{
								logMessage =
									string.Format("Failed to read a web part Title = '{0}', storageKey = '{1}' on page '{2}'. See logs for detail.",
									              title, storageKey, pageUrl);
							}
							LogERError(logMessage, exp);
						}
					}
				}
				catch (Exception exp)
				{
					// A failure outside the per-part handler, such as in the service call, ends
					// only this storage pass, and the loop goes on to the next option.
					LogERError(string.Format("Failed reading web parts of page '{0}' in site '{1}'.", pageUrl, siteUrl), exp);
				}
			}
			// Reached after both passes unless one of the early returns above has fired.
			return result;
		}

		public override string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
		{
			throw new NotImplementedException("Read ProgId and Zone info not implemented");
		}

		public override bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts,
		                                       out TzSPWebPartCollection newWebParts, out string warning)
		{
			throw new NotImplementedException("AddWebPartsToPage not implemented");
		}

		public override bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent,
		                                           out TzSPWebPartCollection newWebParts, out string warning)
		{
			throw new NotImplementedException("AddWebPartsToWikiPage not implemented");
		}

		public override bool RemoveExistingWebParts(string siteUrl, string pageUrl)
		{
			throw new NotImplementedException("RemoveExistingWebParts not implemented");
		}

		/// <summary>
		/// This method is empty. The update of quick launch is done as the general for source and target.
		/// </summary>
		/// <param name="commitSite"></param>
		/// <param name="quickLaunch"></param>
		/// <param name="inheritCurrentNavigation"></param>
		/// <param name="includeSubSiteNavigation"></param>
		/// <param name="includePageNavigation"></param>
		public override void UpdateQuickLaunch(Site commitSite, string quickLaunch, bool inheritCurrentNavigation, bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid)
		{
			//do nothing
		}

		public override List<string> UpdateTopNavigationBar(Site commitSite, string topNavigationBar, bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid)
		{
			throw new NotImplementedException();
		}

		protected override bool CreateTaxonomyField(SPList list, Property prop)
		{
			throw new NotImplementedException();
		}

		#endregion ISPSContentsManager Members
	}
}
