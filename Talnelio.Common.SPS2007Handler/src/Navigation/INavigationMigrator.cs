/*
 * Defines a contract for migrating a SharePoint site's navigation. Read methods turn an SPWeb's
 * quick launch or top navigation bar into a string, and Create methods rebuild them on a web from
 * such a string under NavigationMigratorSettings.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Collections;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Administration;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    public interface INavigationMigrator
    {

        void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings);

        void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull);

        string ReadQuickLaunch(SPWeb web);

        /// <summary>
        /// Unlike ReadQuickLaunch, this reads from a given node collection instead of a whole web.
        /// </summary>
        string ReadTopNavigationBar(SPNavigationNodeCollection nodes);

        string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation);

        Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web);

        /// <summary>
        /// Takes a Hashtable of the type that GetExcludedGlobalNavURLsWithGuid returns.
        /// </summary>
        void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid);

        Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web);

        void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid);

        bool OnTopNavigationBar(SPWeb web);

        bool OnQuickLaunchNav(SPWeb web);

        List<string> ErrorUrl { get; set; }

    }
}
