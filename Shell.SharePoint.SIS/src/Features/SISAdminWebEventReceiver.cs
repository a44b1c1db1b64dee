/*
 * On activation this turns a web into an admin site: the root folder's welcome page becomes
 * admin.aspx and the Quick Launch is replaced by a single link to that page. The previous welcome
 * page is kept in the web's property bag so deactivation can restore it. When the parent is not an
 * SPWeb, nothing happens. Any exception is logged (20143 on activation, 20144 on deactivation) and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Navigation;
using System.Xml.Serialization;

namespace Shell.SharePoint.SIS.Features
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("61e210ba-ca3c-4f65-a5d0-5d1a80ff7dba")]
    public class SISAdminWebEventReceiver : SPFeatureReceiver
    {
        #region Constant

        private const string ADMIN_SITE_HOMEPAGE = "admin.aspx";
        private const string WEB_PROPERTY_WELCOMEPAGE_KEY = "shell.sharepoint.sis_admin.site.homepage";
        #endregion

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = properties.Feature.Parent as SPWeb;
                
                // Check if the feature is activated on a web
                if (web != null)
                {
                    // The welcome page is set before the Quick Launch is rebuilt, so if
                    // SetWelcomePage throws, the navigation is left untouched.
                    SetWelcomePage(web, ADMIN_SITE_HOMEPAGE);
                    ReCreateQuicklaunch(web);
                }
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(global::Shell.SharePoint.SAEF.SAEFUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20143, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = properties.Feature.Parent as SPWeb;

                if (web != null)
                {
                    // An empty URL makes SetWelcomePage restore the saved page instead of setting
                    // a new one.
                    SetWelcomePage(web, string.Empty);
                }
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(global::Shell.SharePoint.SAEF.SAEFUtility.LogSiteCollection, string.Format("Error while deactivating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20144, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
        }

        private void ReCreateQuicklaunch(SPWeb web)
        {
            // Retrieve all nodes
            List<int> nodes = new List<int>();
            // Ids are collected first so that nodes are not deleted from the collection while it
            // is being enumerated.
            foreach (SPNavigationNode siteMap in web.Navigation.QuickLaunch)
            {
                nodes.Add(siteMap.Id);
            }

            // Delete all nodes
            foreach (int node in nodes)
            {
                web.Navigation.GetNodeById(node).Delete();
            }

            // Add own Quiklaunch
            SPNavigationNode adminSite = new SPNavigationNode(web.Title, SPUrlUtility.CombineUrl(web.ServerRelativeUrl, ADMIN_SITE_HOMEPAGE));
            // The single new link takes the web's title and points to admin.aspx under the web's
            // server-relative URL.
            web.Navigation.QuickLaunch.AddAsFirst(adminSite);
        }

        /// <summary>
        /// This swaps the stored and live welcome pages. Example: with live page
        /// SitePages/Home.aspx and no property yet, activation finds oldValue empty, sets the
        /// property to SitePages/Home.aspx and the live page to admin.aspx. Deactivation then finds
        /// oldValue SitePages/Home.aspx and makes it live again, and the property holds admin.aspx.
        /// </summary>
        private static void SetWelcomePage(SPWeb web, string welcomePageUrl)
        {
            // Ensure property bag setting is set
            if (!web.Properties.ContainsKey(WEB_PROPERTY_WELCOMEPAGE_KEY))
                web.Properties[WEB_PROPERTY_WELCOMEPAGE_KEY] = string.Empty;

            // Store old value
            string oldValue = web.Properties[WEB_PROPERTY_WELCOMEPAGE_KEY];

            // Get root folder
            SPFolder rootFolder = web.RootFolder;

            // Store welcome page settings indicating site is already configured
            web.Properties[WEB_PROPERTY_WELCOMEPAGE_KEY] = rootFolder.WelcomePage;

            // Set welcome page
            if (string.IsNullOrEmpty(welcomePageUrl))
                rootFolder.WelcomePage = oldValue;
            else
                rootFolder.WelcomePage = welcomePageUrl;

            // Both saves are needed: the folder holds the live welcome page, and the property bag
            // holds the value to restore.
            rootFolder.Update();
            web.Properties.Update();
        }

    }
}
