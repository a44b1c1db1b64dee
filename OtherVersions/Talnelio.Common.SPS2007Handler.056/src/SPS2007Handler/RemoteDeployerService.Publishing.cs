/*
 * Supports SharePoint publishing during deployment. It checks whether a web or site collection
 * uses Publishing, lists and resolves page layouts, adds a web to its parent's top navigation bar
 * and sets a root folder welcome page from application settings. A nested finder pages through the
 * users of a named membership provider. Publishing types are reached only through small NoInlining
 * methods, so a FileNotFoundException raised while loading those types surfaces inside a caller's
 * try block, where it is caught and turned into a false result or a fallback path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Web.Security;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;

using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : Talnelio.Common.SPS2007Handler.IRemoteDeployer, Talnelio.Common.SPS2007Handler.IRedirectorServiceProxy, System.IDisposable
	{
		#region private types

		/// <summary>
		/// Derives from MarshalByRefObject, so an instance can be called by reference across an
		/// application domain boundary.
		/// </summary>
		class MembershipUserFinder : MarshalByRefObject
		{
			/// <summary>
			/// Collects users only from providers whose name matches providerName by a
			/// case-sensitive comparison. Any exception is logged, and the users gathered up to
			/// that point are returned, possibly none.
			/// </summary>
			public List<ADEntity> FindUsersByName(string providerName)
			{
				List<ADEntity> result = new List<ADEntity>();
				try
				{
					LogHelper.LogInfo("Start GetUsers({0})", new object[] { providerName });
					LogHelper.LogInfo("Assuming there are {0} providers", new object[] { Membership.Providers.Count });
					foreach (MembershipProvider provider in Membership.Providers)
					{
						if (string.Compare(provider.Name, providerName) == 0)
						{
							// Requests pages of 200 users. With 450 users, pages 0, 1 and 2 return
							// 200, 200 and 50. After page 2 the count is 450, which equals
							// totalRecords, so the loop ends.
							for (int pageIndex = 0; true; pageIndex++)
							{
								int totalRecords;
								foreach (MembershipUser user in provider.GetAllUsers(pageIndex, 200, out totalRecords))
								{
									string accountName = user.ProviderName.ToLower() + "\\" + user.UserName;
									ADEntity entity = new ADEntity(accountName, user.Email, accountName, user.UserName, user.Comment, false);
									result.Add(entity);
								}
								if (result.Count >= totalRecords)
								{
									break;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo("Failed to get users fro pattern:{0}, exception:{1}", new object[] { providerName, ex });
				}
				return result;
			}
		}

		#endregion

		private static readonly string[] FallbackFileNames = new string[] { StringTable.zm(54357), StringTable.zm(54697) };

		#region Public Methods
		#region Public Static Methods
		#region Publishing
		/// <summary>
		/// Returns false only when the Publishing types cannot be loaded. Any other exception from
		/// the check reaches the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsPublishingWeb(SPWeb web)
		{
			try
			{
				return CheckPublishingWeb(web);
			}
			catch (System.IO.FileNotFoundException)
			{
			}
			return false;
		}

		/// <summary>
		/// Works like IsPublishingWeb, but for a site collection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static bool IsPublishingSiteSafe(SPSite o)
		{
			try
			{
				return CheckPublishingSite(o);
			}
			catch (System.IO.FileNotFoundException)
			{
			}
			return false;
		}

		/// <summary>
		/// Keeps the PublishingWeb reference in its own non-inlined method so that a load failure
		/// is thrown at this call rather than while the wrapper is compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static bool CheckPublishingWeb(SPWeb o)
		{
			return PublishingWeb.IsPublishingWeb(o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static bool CheckPublishingSite(SPSite o)
		{
			return PublishingSite.IsPublishingSite(o);
		}

		/// <summary>
		/// Any failure, including a FileNotFoundException, returns the names added before it, so
		/// the list can be partial or empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static List<string> GetPageLayoutNames(SPSite o)
		{
			List<string> result = new List<string>();
			try
			{
				foreach (PageLayout pl in new PublishingSite(o).GetPageLayouts(true))
				{
					result.Add(pl.Name);
				}
				return result;
			}
			catch
			{
				return result;
			}
		}

		#endregion
		/// <summary>
		/// Does nothing for a root web, because it has no parent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddToParentTopNavigationBar(SPWeb web)
		{
			Microsoft.SharePoint.SPWeb parentWeb = web.ParentWeb;
			if (parentWeb == null)
			{
				return;
			}
			LogHelper.LogInfo("AddToParentTopNavigationBar: Site {0} in site {1} is shared!", new object[] { web.Title, web.ParentWeb.Title });
			SPNavigationNodeCollection parentWebTopNavigationBar = null;

			// When the parent inherits shared navigation, the bar stays null and no node is added.
			if (parentWeb.Navigation.UseShared==false)
				parentWebTopNavigationBar = web.ParentWeb.Navigation.TopNavigationBar;
			if (parentWebTopNavigationBar != null)
			{
				try
				{
					// A plain navigation node is used only when the parent is not a publishing
					// web, the site has no publishing infrastructure and the web has no publishing
					// feature.
					if (!IsPublishingWeb(web.ParentWeb) && !SharePointHelper.HasPublishingInfrastructure(web.Site) && !SharePointHelper.HasPublishingFeature(web))
					{
						SPNavigationNode menuItem = SharePointHelper.CreateNavigationNode(web, web.Title);
						parentWebTopNavigationBar.AddAsLast(menuItem);
						LogHelper.LogInfo("Copying security=true", new object[] { web.Title, web.ParentWeb.Title });
					}
					else
					{
						// Creates an Area node inside the parent's top navigation collection, and
						// Update saves it.
						SPNavigationNode node = SPNavigationSiteMapNode.CreateSPNavigationNode(web.Title, web.Url, NodeTypes.Area, parentWebTopNavigationBar);
						node.Update();
						LogHelper.LogInfo("Created node: Title={0}, Url={1}, NodeType={2}, Parent=[{3}]", new object[] { node.Title, node.Url, NodeTypes.Area.ToString(), web.ParentWeb.Title });
					}
				}
				catch (Microsoft.SharePoint.SPException ex)
				{
					LogHelper.LogInfo("Failed to add a node title=[{0}], url=[{1}] to the parent web [{2}], site collection presentation menu; Err=[{3}]", new object[] { web.Title, web.Url, web.ParentWeb.Title, ex });
				}
				catch (System.IO.FileNotFoundException ex)
				{
					LogHelper.LogInfo("The custom Publishing GetPageLayouts=[{0}] caused a FileNotFoundException page layout=[{1}]; Err=[{2}]", new object[] { web.Title, web.ParentWeb.Title, ex });
					// A FileNotFoundException means publishing could not run, so this falls back
					// to the plain node path.
					try
					{
						SPNavigationNode menuItem = SharePointHelper.CreateNavigationNode(web, web.Title);
						parentWebTopNavigationBar.AddAsLast(menuItem);
					}
					catch (Microsoft.SharePoint.SPException exx)
					{
						LogHelper.LogInfo("Failed to add a node title=[{0}], url=[{1}] to the parent web [{2}], site collection presentation menu; Err=[{3}]", new object[] { web.Title, web.Url, web.ParentWeb.Title, exx });
					}
				}
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// In the page layouts of the site collection, match pageLayoutName with the page layout name and return the file url.
		/// </summary>
		/// <param name="pageLayoutName">Name of a custom page layout (A page layout, among others, is a set of .ASPX files in _catalogs/masterpage);</param>
		/// <param name="site"></param>
		/// <param name="pageLayoutUrl">Url of the requested page layout.</param>
		/// <returns>True when a page layout with the requested name is found in the target site collection; false otherwise;</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool RetrieveLayoutPageUrl(SPSite site, string pageLayoutName, out string pageLayoutUrl)
		{
			// Returns the first page layout whose Name matches pageLayoutName, ignoring case under
			// the invariant culture. If no layout matches or an exception occurs, it returns false
			// and pageLayoutUrl stays empty.
			LogHelper.LogInfo("PageLayout::GetPublishingPageLayout; Layout=[{0}] in site collection=[{1}].", new object[] { pageLayoutName, site.Url });
			pageLayoutUrl = string.Empty;
			bool found = false;
			try
			{
				PageLayoutCollection PublishingPageLayoutCollection = new PublishingSite(site).PageLayouts;
				foreach (PageLayout availablePageLayout in PublishingPageLayoutCollection)
				{
					if (string.Compare(availablePageLayout.Name, pageLayoutName, true, CultureInfo.InvariantCulture) == 0)
					{
						// Joins three parts with slashes: the full URL of the layout's
						// server-relative URL, a string-table segment and the layout's Title.
						pageLayoutUrl = String.Format("{0}/{1}/{2}", site.MakeFullUrl(availablePageLayout.ServerRelativeUrl), StringTable.zm(7763), availablePageLayout.Title);
						found = true;
						break;
					}
				}
				// The layout library's root folder is read here only to name it in the log
				// message.
				if (!found)
					LogHelper.LogInfo("Did not find any match for Page Layout=[{0}] file titles in the Publishing Page Layout library [{1}]; Site=[{2}].", new object[] { pageLayoutName, PublishingPageLayoutCollection.LayoutsDocumentLibrary.RootFolder.Url, site.Url });
				return found;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Exception caught while finding the Url matching Page Layout=[{0}] page layout files in site collection [{1}]; It might happen when changing constraint on multiple site collections at a time BT=[{2}].", new object[] { pageLayoutName, site.Url, ex });
				return false;
			}
		}

		/// <summary>
		/// Sets the web's root folder welcome page to the page named in application settings. It
		/// keeps the current welcome page only when that setting is empty and the folder already
		/// has one. If the configured page is missing or the update fails, it tries a fixed
		/// fallback page instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void ApplyWelcomePage(SPWeb web)
		{
			SPFolder folder = web.RootFolder;
			string pageUrl = ConfigurationManager.AppSettings[StringTable.zm(55272)];
			if (String.IsNullOrEmpty(pageUrl) && !String.IsNullOrEmpty(folder.WelcomePage))
			{
				return;
			}
			LogHelper.LogWithLevel(LogLevel.Info, "AssignCustomWelcomePage: Overriding the SPWeb.WelcomePage value of the site {1} with {0}. This value has been configured in Upgrade.exe.config", new object[] { pageUrl, web.Url });
			try
			{
				// Throwing here sends control to the catch below, so a missing configured page
				// leads to the fallback page.
				if (web.GetFile(pageUrl).Exists == false)
				{
					throw new TalnelioException("The custom welcome page [{0}] is not available!", new object[] { pageUrl });
				}

				folder.WelcomePage = pageUrl;
				folder.Update();
				LogHelper.LogWithLevel(LogLevel.Info, "Update Start [Microsoft.SharePoint.SPFolder] in web [{1}], NewWelcomePage [{0}]", new object[] { folder.WelcomePage, web.Url });
			}
			catch (Exception ex)
			{
				LogHelper.LogWithLevel(LogLevel.Info, "Update Ma non funzionato [Microsoft.SharePoint.SPFolder] page [{0}] in the site {1}: Err=[{1}]", new object[] { folder.WelcomePage, ex });
				try
				{
					// The fallback page is assigned only if the file exists in this web; otherwise
					// the welcome page is left unchanged.
					if (!web.GetFile(StringTable.zm(6085)).Exists)
					{
						LogHelper.LogWithLevel(LogLevel.Error, "Could not find page {0} in the web {1}, cannot set the welcome page", new object[] { web.Url });
						return;
					}
					LogHelper.LogWithLevel(LogLevel.Info, "Assigned {0} to WelcomePage Start [Microsoft.SharePoint.SPFolder] in site {0}", new object[] { web.Url });
					folder.WelcomePage = StringTable.zm(6085);
					folder.Update();
				}
				catch
				{
					// Logs the exception from the first attempt, not the one thrown during the
					// fallback.
					LogHelper.LogWithLevel(LogLevel.Error, "We failed to assign a value to the [Microsoft.SharePoint.SPFolder] welcome page of the site {0}: Err=[{1}]", new object[] { web.Url, ex });
				}
			}
		}

		#endregion
		#endregion
	}
}
