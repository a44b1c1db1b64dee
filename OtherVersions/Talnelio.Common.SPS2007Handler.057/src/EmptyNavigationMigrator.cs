/*
 * Provides an INavigationMigrator that does nothing: each read returns an empty string, a new
 * empty Hashtable or false, and each create or exclude call returns without touching the SPWeb.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Navigation;
using System.Collections;
using Talnelio.Common.SPS2007Handler.Navigation;

class EmptyNavigationMigrator : INavigationMigrator
{

    #region INavigationMigrator Members
    /// <summary>
    /// Not initialized here, so ErrorUrl stays null until a caller assigns a list.
    /// </summary>
    private List<string> _ErrorUrl;
    public List<string> ErrorUrl { get { return _ErrorUrl; } set { _ErrorUrl = value; } }
    public string ReadQuickLaunch(SPWeb web)
    {
        return string.Empty;
    }

    public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
    {
        return string.Empty;
    }

    public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
    {
        return string.Empty;
    }

    /// <summary>
    /// Ignores all its arguments, including settings.OverrideExisting.
    /// </summary>
    public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
    {

    }

    public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
    {

    }

   

    /// <summary>
    /// A new instance is returned on each call, so callers may add to it without affecting later
    /// calls.
    /// </summary>
    public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
    {
        return new Hashtable();
    }

    public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
    {

    }

    public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
    {
        return new Hashtable();
    }

    public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
    {

    }

    /// <summary>
    /// Returning false reports the web as not shown on the top navigation bar, whatever its real
    /// settings.
    /// </summary>
    public bool OnTopNavigationBar(SPWeb web)
    {
        return false;
    }

    public bool OnQuickLaunchNav(SPWeb web)
    {
        return false;
    }

    #endregion

}
