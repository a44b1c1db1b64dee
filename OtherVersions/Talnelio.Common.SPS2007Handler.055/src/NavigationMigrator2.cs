/*
 * Gives a version of the navigation migrator that reads and writes nothing. Every read method
 * returns an empty string, an empty Hashtable or false, and every create or exclude method returns
 * without touching the web. Callers therefore get "no navigation" results, not exceptions.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Talnelio.Common.SPS2007Handler.Navigation;

class NavigationMigrator2 : INavigationMigrator
{
    public string ReadQuickLaunch(SPWeb web)
    {
        // The interface's read results come back as strings, and this class returns an empty one
        // for both quick launch and top navigation reads.
        return string.Empty;
    }

    public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
    {
        return string.Empty;
    }

    public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
    {
    }

    public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
    {
    }

    public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
    {
        return string.Empty;
    }
    public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
    {
        // Each call returns a new empty table, so callers may add to it without affecting later
        // calls.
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

    public bool OnTopNavigationBar(SPWeb web)
    {
        return false;
    }
    public bool OnQuickLaunchNav(SPWeb web)
    {
        return false;
    }
    /// <summary>
    /// No value is assigned in this class, so ErrorUrl reads null until a caller sets it.
    /// </summary>
    List<string> errorUrl;
    public List<string> ErrorUrl
    {
        get { return this.errorUrl; }
        set { this.errorUrl = value; }
    }

}
