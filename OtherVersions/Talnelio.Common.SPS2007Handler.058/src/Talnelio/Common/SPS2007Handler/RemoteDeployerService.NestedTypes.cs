/*
 * Nested helper types of RemoteDeployerService that read the SharePoint farm layout and create
 * site collections and subwebs. VirtualServerHolder.LoadVirtualServers walks every web application
 * of the local farm's content service and appends one VirtualServer summary per application to
 * Servers. RootSiteLoader appends one RootSite per site collection of the web application named by
 * WebApplicationId. DeploymentContext and CreateWebContext hold parameters: a caller sets their
 * public fields, then calls CreateSite or CreateWeb2, which stores the new SPSite or SPWeb in a
 * field. CreateWeb2 builds a subweb from a TSPWeb description, and if a later step throws it
 * deletes the web it made and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2007LicenseService;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		private sealed partial class VirtualServerHolder
		{
			/// <summary>
			/// Used to retrieve all VirtualServers in the farm - this should be called
			/// with a System account.
			/// </summary>
			internal void LoadVirtualServers()
			{
				VirtualServer vs;
				LogHelper.LogInfo("In GetAllWebApplications, identity core: {0}", new object[] { WindowsIdentity.GetCurrent().Name });
				LogHelper.LogInfo(ResourceStrings.zm(52340), new object[0]);
				var webAppCol = SPWebService.ContentService.WebApplications;
				LogHelper.LogInfo("In GetAllWebApplications webappCol has {0} items", new object[] { webAppCol.Count });
				// Each web application is read inside its own try, so one that throws is logged
				// and skipped while the rest still load. Servers.Add comes last, so a partly read
				// application is never added.
				foreach (SPWebApplication sws in webAppCol)
				{
					// These locals are reset on every pass, so the catch log shows empty Name and
					// Url when the failure happens before they are assigned.
					List<Prefix> includedPathsList = null;
					string[] altUrls = null;
					int i = 0;
					string name = "";
					string url = "";
					try
					{
						name = sws.Name;
						// For Central Administration Web Application there is no URL
						// Thus, its response URL is fetched (which is the same for CA)
						url = sws.AlternateUrls.GetResponseUrl(SPUrlZone.Default, true).Uri.ToString();

						LogHelper.LogInfo(ResourceStrings.zm(52261), new object[] { name, url });

						vs = new VirtualServer(sws.Id, url, name);
						includedPathsList = new List<Prefix>(sws.Prefixes.Count);
						foreach (SPPrefix sp in sws.Prefixes)
						{
							// Characters from StringSplits.Slash are trimmed from both ends and a
							// single '/' is put in front. A wildcard inclusion also gets a
							// trailing '/', unless the result is only "/", which would otherwise
							// become "//".
							var prefixName = "/" + sp.Name.Trim(StringSplits.Slash);
							if (sp.PrefixType == SPPrefixType.WildcardInclusion && prefixName.Length > 1)
							{
								prefixName += "/";
							}
							includedPathsList.Add(
								new Prefix
								{
									Name = prefixName,
									PrefixType = sp.PrefixType
								});
						}
						vs.IncludedPaths = includedPathsList.ToArray();
						// The array is sized from Count and filled by index i in enumeration
						// order.
						altUrls = new string[sws.AlternateUrls.Count];
						foreach (SPAlternateUrl au in sws.AlternateUrls)
						{
							altUrls[i] = au.Uri.ToString();
							i++;
						}
						vs.AlternateUrls = altUrls;
						// MaximumFileSize is in megabytes; the long factors keep the product from
						// overflowing int, e.g. 50 gives 52,428,800 bytes.
						vs.MaxFilePostSize = sws.MaximumFileSize * 1024L * 1024L; //MB to BYTES
						vs.BlockedFileExtensions = new List<string>(sws.BlockedFileExtensions).ToArray();
						vs.SiteCount = sws.Sites.Count;
						Servers.Add(vs);
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo("In GetAllWebApplications (foreach) Could not resolve: Name='{0}' Url='{1}' ({2})", new object[] { name, url, ex });
					}
				}
			}
		}

		/// <summary>
		/// RootSites is only appended to, so the caller must assign a list before calling
		/// LoadRootSites.
		/// </summary>
		private sealed class RootSiteLoader
		{
			public Guid WebApplicationId;
			public List<RootSite> RootSites;

			internal void LoadRootSites()
			{
				LogHelper.LogInfo("In GetListRootSteSites webAppId={0}", new object[] { WebApplicationId });

				// GetObject resolves the id across the farm; the cast yields null for an unknown
				// id or a non-web-application object, and a NullReferenceException naming the id
				// is thrown instead.
				SPWebApplication webAppRequested = SPFarm.Local.GetObject(WebApplicationId) as SPWebApplication;
				if (webAppRequested == null) throw new NullReferenceException(string.Format("Not found webApp {0}", WebApplicationId));

				LogHelper.LogInfo(ResourceStrings.zm(52576), new object[] { webAppRequested.Name });
				LogHelper.LogInfo(ResourceStrings.zm(52571), new object[] { webAppRequested.ContentDatabases.Count });

				foreach (SPContentDatabase db in webAppRequested.ContentDatabases)
				{
					LogHelper.LogInfo("In GetListRootSteSites ContentDatabases for db={1} has {0} sites", new object[] { db.Sites.Count, db.Name });
					// The finally below disposes every SPSite taken from this enumeration,
					// including when the continue for a null item runs.
					foreach (SPSite site in db.Sites)
					{
						try
						{
							var rootSite = new RootSite();
							if (site == null)
							{
								LogHelper.LogInfo("In GetListRootSteSites item from _rootSite_ was null", new object[0]);
								continue;
							}

							try
							{
								rootSite.Id = site.ID;
								// Only the text before the first ';' of vti_defaultlanguage is
								// kept, e.g. "en-us;x" gives "en-us"; a value without ';' is used
								// whole, and a missing one stays null.
								var defaultLanguage = site.RootWeb.Properties["vti_defaultlanguage"];
								if (defaultLanguage != null && defaultLanguage.Contains(";"))
								{
									rootSite.DefaultLanguagecode = defaultLanguage.Substring(0, defaultLanguage.IndexOf(';'));
								}
								else
								{
									rootSite.DefaultLanguagecode = defaultLanguage;
								}
								rootSite.Title = site.RootWeb.Title;
								// The web opened here is used only to read its locale LCID and is
								// disposed right after.
								using (var tmpWeb = site.OpenWeb())
								{
									var l = tmpWeb.Locale;
									rootSite.LCID = l.LCID;
								}
							}
							catch (Exception webLoadEx)
							{
								//The ListrootSites service was run on a site collection the SPrincipal running the services doesn't have access to.
								rootSite.Id = Constants.BadItemId;
								// On any read failure the entry is still added, with Id set to
								// Constants.BadItemId and a placeholder title. RootSiteId below
								// still carries the real site.ID, so the caller can tell which
								// site was unreadable.
								rootSite.Title = "* SITE REQUIRES SITE COLLECTION ADMIN - ADD READ/WRITE PERMISSION TO LIST FOR THIS ACCOUNT *";
								LogHelper.LogInfo("In GetListRootSteSites unable to access this site {0}. {1}", new object[] { site.Url, webLoadEx });
							}
							rootSite.Url = site.Url;
							rootSite.VirtualServerID = webAppRequested.Id;
							rootSite.SiteDbName = db.Id.ToString();
							rootSite.RootSiteId = site.ID;
							RootSites.Add(rootSite);
						}
						finally
						{
							if (site != null)
							{
								site.Dispose();
							}
						}
					}
				}
			}
		}

		private sealed class DeploymentContext
		{
			public SPSite CreatedSite;
			public string Title;
			public string Description;
			public int Lcid;
			public string OwnerLogin;
			public string OwnerName;
			public string OwnerEmail;
			public SPWebApplication WebApplication;
			public Uri Url;
			public string WebTemplate;

			/// <summary>
			/// All fields must be set before this call; Lcid is cast to uint for Sites.Add, and the
			/// new site collection is kept in CreatedSite.
			/// </summary>
			internal void CreateSite()
			{
				CreatedSite = WebApplication.Sites.Add(Url.ToString(), Title, Description, (uint)Lcid, WebTemplate, OwnerLogin, OwnerName, OwnerEmail);
			}
		}

		/// <summary>
		/// IsWebCreated and CreatedWeb are written by CreateWeb2. Request.WebTemplate may be
		/// overwritten during the call, while WebTemplateName keeps the template name as it was
		/// received.
		/// </summary>
		private sealed class CreateWebContext
		{
			public TSPWeb SourceWeb;
			public bool IsWebCreated;
			public string WebTemplateName;
			public CreateWebRequest Request;
			public SPWeb CreatedWeb;

			internal void CreateWeb2()
			{
				string templateParams;
				Uri sourceUri = new Uri(SourceWeb.Url);
				using (SPSite site = DeployerHelpers.OpenSite(SourceWeb.Url))
				{
					Uri siteUri = new Uri(site.Url + "/");
					string relativeUrl = siteUri.MakeRelativeUri(sourceUri).ToString();
					List<string> webNames = new List<string>(site.AllWebs.Names);
					// A web already listed under that relative URL (compared case-insensitively)
					// stops the call with a FormattedException before anything is created.
					if (webNames.BinarySearch(relativeUrl, StringComparer.InvariantCultureIgnoreCase) >= 0)
					{
						throw new FormattedException(ResourceStrings.zm(52870), new object[] { relativeUrl, SourceWeb.Url });
					}
					string webUrl = DeployerHelpers.ExtractSitePath(SourceWeb.Url);

					// Stays false until AllWebs.Add returns; the outer catch reads it to decide
					// whether there is a web to delete.
					IsWebCreated = false;
					LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(52821), new object[] { webUrl, site.Url });
					templateParams = null;
					WebTemplateName = Request.WebTemplate;

					// When a feature id is given and the template has '#' past its first
					// character, a template string is built from two resource strings, the feature
					// id and the part before '#' (e.g. "STS#1" gives "STS"). It replaces
					// Request.WebTemplate and is passed to Add. Otherwise templateParams stays
					// null, the web is created without a template, and the template is applied
					// further down.
					if (!string.IsNullOrEmpty(Request.WebTemplateFeatureId))
					{
						int templateParamIndex = WebTemplateName.IndexOf('#');
						if (templateParamIndex > 0)
						{
							templateParams = ResourceStrings.zm(63480) + Request.WebTemplateFeatureId + ResourceStrings.zm(52769) + WebTemplateName.Substring(0, templateParamIndex);
							Request.WebTemplate = templateParams;
						}
					}

					CreatedWeb = site.AllWebs.Add(
						webUrl,
						string.IsNullOrEmpty(SourceWeb.Title) ? null : SourceWeb.Title.Trim(),
						string.IsNullOrEmpty(SourceWeb.Description) ? null : SourceWeb.Description.Trim(),
						SourceWeb.Language,
						templateParams,
						SourceWeb.HasUniqueRoleAssignments,
						false);
					// The using disposes the web returned by Add when this block ends, whether it
					// ends normally or by the rethrow.
					using (SPWeb addedWeb = CreatedWeb)
					{
						IsWebCreated = true;
						LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(52772), new object[0]);
						// step holds the label of the stage in progress, so the catch log and the
						// delete-failure log report where the process stopped.
						string step = ResourceStrings.zm(53217);
						try
						{
							// For templates that start with this resource prefix, the site-level
							// publishing infrastructure feature is ensured before any template is
							// applied.
							if (Request.WebTemplate.StartsWith(ResourceStrings.zm(53210)))
							{
								LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(53185), new object[] { site.Url });
								bool infrastructureActivated;
								DeployerHelpers.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out infrastructureActivated);
							}

							// When the template was not passed to Add, it is applied now. On error
							// code -2146232832 the publishing infrastructure feature is activated
							// and the template is applied once more. Any other SPException is logged
							// and rethrown.
							if (templateParams == null)
							{
								try
								{
									CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
								}
								catch (SPException templateEx)
								{
									if (templateEx.ErrorCode == -2146232832)
									{
										LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(53185), new object[] { site.Url });
										bool retryActivated;
										DeployerHelpers.EnsureSiteFeature(site, Constants.PublishingInfraStructureFeatureId, out retryActivated);
										CreatedWeb.ApplyWebTemplate(Request.WebTemplate);
									}
									else
									{
										LogHelper.LogWithLevel(LogLevel.Error, ResourceStrings.zm(53131), new object[] { Request.WebTemplate, site.Url, templateEx });
										throw;
									}
								}
							}

							// Two template names also get the wiki home page web feature ensured.
							if (CreatedWeb.WebTemplate.Equals(ResourceStrings.zm(53079)) || CreatedWeb.WebTemplate.Equals(ResourceStrings.zm(53057)))
							{
								LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(53043), new object[] { CreatedWeb.Url });
								bool wikiActivated;
								DeployerHelpers.EnsureWebFeature(CreatedWeb, Constants.WikiPageHomePageFeatureId, out wikiActivated);
							}

							// The first SPWeb object is disposed and the web is opened again by
							// URL, so the later changes go through a fresh object that has its own
							// using.
							CreatedWeb.Dispose();
							CreatedWeb = site.OpenWeb(webUrl);
							using (SPWeb reopenedWeb = CreatedWeb)
							{
								step = ResourceStrings.zm(52993);
								// Role definition inheritance is broken only when the source web
								// had unique role definitions.
								if (SourceWeb.HasUniqueRoleDefinitions)
								{
									LogHelper.LogInfo(ResourceStrings.zm(51445), new object[0]);
									CreatedWeb.RoleDefinitions.BreakInheritance(true, true);
								}

								step = ResourceStrings.zm(51422);
								if (SourceWeb.PropertyBag != null)
								{
									string propertyValue;
									// One property bag entry is copied, and only when the source
									// has it with a non-null value; Properties.Update persists it.
									if (SourceWeb.PropertyBag.TryGetValue(ResourceStrings.zm(9137), out propertyValue))
									{
										LogHelper.LogInfo(ResourceStrings.zm(51379), new object[0]);
										if (propertyValue != null)
										{
											LogHelper.LogWithLevel(LogLevel.Debug, ResourceStrings.zm(51365), new object[] { propertyValue });
											CreatedWeb.Properties.Add(ResourceStrings.zm(9137), propertyValue);
											CreatedWeb.Properties.Update();
										}
									}
								}

								step = ResourceStrings.zm(51313);
								CreatedWeb.Navigation.UseShared = Request.SharedNavigation;
								// parentWeb is tracked separately so the finally can dispose it
								// even when a navigation step throws.
								SPWeb parentWeb = null;
								try
								{
									parentWeb = CreatedWeb.ParentWeb;
									if (Request.SourceSiteCustomMetaData != null)
									{
										LogHelper.LogInfo(ResourceStrings.zm(51293), new object[] { CreatedWeb.Title });
									}
									else
									{
										LogHelper.LogInfo(ResourceStrings.zm(51220), new object[] { CreatedWeb.Title, Request.SourceSiteCustomMetaData });
									}

									// The web goes on the parent's top navigation bar only when
									// OnTopNav is set, a parent exists and is not a publishing
									// web, and either UpdateSiteTopNavigation is off or no custom
									// metadata was sent. Any failure here is logged and ignored.
									if (Request.OnTopNav && parentWeb != null && !RemoteDeployerService.IsPublishingWeb(parentWeb))
									{
										if (!Request.UpdateSiteTopNavigation || Request.SourceSiteCustomMetaData == null)
										{
											LogHelper.LogInfo(ResourceStrings.zm(51688), new object[] { CreatedWeb.Title, parentWeb.Title });
											try
											{
												RemoteDeployerService.AddToParentTopNavigationBar(CreatedWeb);
											}
											catch
											{
												LogHelper.LogInfo(ResourceStrings.zm(51574), new object[] { CreatedWeb.Title, parentWeb.Title });
											}
										}
									}

									// Quick launch is used only when the source had neither
									// publishing flag; a FileNotFoundException there is logged and
									// ignored, while other exceptions reach the outer catch.
									if (Request.OnQuickLaunch && !SourceWeb.IsPublishingInfraStructureFeatureActivated && !SourceWeb.IsPublishingActivated)
									{
										LogHelper.LogInfo(ResourceStrings.zm(51965), new object[] { CreatedWeb.Title, parentWeb.Title });
										try
										{
											DeployerHelpers.AddToQuickLaunch(CreatedWeb);
										}
										catch (FileNotFoundException quickLaunchEx)
										{
											LogHelper.LogInfo(ResourceStrings.zm(51893), new object[] { quickLaunchEx });
										}
									}
								}
								finally
								{
									if (parentWeb != null)
									{
										parentWeb.Dispose();
									}
								}

								// Regional settings are applied before CreatedWeb.Update, so the
								// same Update persists them together with the navigation change.
								if (Request.SourceSiteCustomMetaData != null)
								{
									DeployerHelpers.ApplyRegionalSettings(CreatedWeb, Request.SourceSiteCustomMetaData);
								}
								CreatedWeb.Update();

								if (Request.SourceSiteCustomMetaData != null && Request.SourceSiteCustomMetaData.MeetingSeriesCollection != null)
								{
									step = ResourceStrings.zm(51854);
									MeetingImporter.ImportMeetingSeries(Request.SourceSiteCustomMetaData.MeetingSeriesCollection, CreatedWeb);
								}

								// For publishing sources the site and web publishing features are
								// ensured. The returned bool and the out flag only choose which
								// message is logged; neither stops the process.
								if (SourceWeb.IsPublishingInfraStructureFeatureActivated || SourceWeb.IsPublishingActivated)
								{
									LogHelper.LogInfo(ResourceStrings.zm(51816), new object[] { CreatedWeb.Url });
									bool featureActivated;
									if (DeployerHelpers.EnsureSiteFeature(CreatedWeb.Site, Constants.PublishingInfraStructureFeatureId, out featureActivated))
									{
										if (!featureActivated)
										{
											LogHelper.LogInfo(ResourceStrings.zm(51742), new object[0]);
										}
									}
									else
									{
										LogHelper.LogInfo(ResourceStrings.zm(52145), new object[0]);
									}

									if (SourceWeb.IsPublishingActivated)
									{
										LogHelper.LogInfo(ResourceStrings.zm(52069), new object[] { CreatedWeb.Url });
										if (DeployerHelpers.EnsureWebFeature(CreatedWeb, Constants.PublishingFeatureId, out featureActivated))
										{
											if (!featureActivated)
											{
												LogHelper.LogInfo(ResourceStrings.zm(52008), new object[0]);
											}
										}
										else
										{
											LogHelper.LogInfo(ResourceStrings.zm(50384), new object[0]);
										}
									}
								}

								// Navigation and welcome page failures are logged and swallowed,
								// so they never trigger the delete in the outer catch.
								try
								{
									RemoteDeployerService.ConfigureNavigation(SourceWeb.IncludeSubSiteNavigation, SourceWeb.IncludePageNavigation, CreatedWeb, SourceWeb.Title);
								}
								catch (FileNotFoundException navigationFileEx)
								{
									LogHelper.LogInfo(ResourceStrings.zm(22617), new object[] { navigationFileEx });
								}
								catch (Exception navigationEx)
								{
									LogHelper.LogInfo(ResourceStrings.zm(22547), new object[] { navigationEx });
								}

								try
								{
									RemoteDeployerService.SetWelcomePage(CreatedWeb);
								}
								catch (Exception welcomePageEx)
								{
									LogHelper.LogInfo(ResourceStrings.zm(23015), new object[] { CreatedWeb.Url, welcomePageEx });
								}
							}
						}
						catch (Exception ex)
						{
							// Any exception after Add is logged with the current step, then the
							// new web is deleted if IsWebCreated is set. A failed delete is only
							// logged, and the original exception is rethrown.
							LogHelper.LogInfo(ResourceStrings.zm(50325), new object[] { step, ex });
							try
							{
								LogHelper.LogInfo(ResourceStrings.zm(50297), new object[0]);
								if (IsWebCreated)
								{
									CreatedWeb.Delete();
								}
							}
							catch (Exception deleteEx)
							{
								LogHelper.LogInfo(ResourceStrings.zm(50240), new object[] { webUrl, step, deleteEx });
							}
							throw;
						}
					}
				}
			}
		}

		/// <summary>
		/// Delegate types fix the parameter and return types of callbacks for the service; this
		/// part declares them but does not invoke them.
		/// </summary>
		private delegate bool SiteSettingsAction(string farmAddressServer, string sql_username, string sql_password, bool sslMode);
		private delegate string CreateSiteCollectionWorker(LicenseActionDetails mainAction, string licenseServerURL, string addressServerURL, string webAppUrl, int teamId, SourceSiteCustomMetaData metaData, string sourceWcmPath, string subtitle, string pageLayoutFtp, string csrFromPackage, string certFromPackage, string keyFromPackage, string keyPasswordFromPackage, string srcSiteCollQuota, Dictionary<string, string> webAppSetting, System.Boolean modernSource, System.Boolean associateToParentGroups, System.Boolean authUsersCanConfigPers, System.Boolean lockTeamSite);
		private delegate CreateWebResponse CreateWebCallback(CreateWebRequest createRequest);
		private delegate Guid CreateGuidCallback(string webAppURL, string dbName, string serverName);
		private delegate bool StringPredicate(string siteUrl);
		private delegate void ProgressCallback(string siteUrl, int x, int y);
		private delegate void IndexedProgressCallback(string siteUrl, int ReviewersNotifications);
		private delegate void ReplaceSubkeyWorker(string webUrl, string dataSource, string secureDb, Guid appId, SourceXmlGenerator generator);
		private delegate void ListPropertyDelegate(string webUrl, Guid targetAppId);
		private delegate void NamePairCallback(string item1, string item2);
		private delegate void ClearPropertiesDelegate(string item1);
		private delegate bool UpdateViewsDelegate(string webUrl, Guid appId, Talnelio.Common.SPS2003Handler.SPHandlerViewCollection views, Talnelio.Common.SPS2003Handler.ListHandleViews handledViews);
		private delegate string AddListDelegate(LicenseActionDetails mainAction, string webAppUrl, string listUrl, string viewName, int reviewsNotification, bool configurePublishing);
		private delegate string AddListFromFeatureDelegate(LicenseActionDetails mainAction, string webAppUrl, string webUrl, Guid dlcListId, int status, bool replaceByExternalResource);
		private delegate void ListPropertyWorker(SPWeb web, SPList list, string propertyName, XmlTextWriter writer);
	}
}
