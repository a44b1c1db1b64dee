/*
 * Implements the navigation migrator interface with methods that do nothing. Every read returns an
 * empty string, and each exclusion lookup returns a fresh empty Hashtable. Both placement checks
 * return false, and the create and exclude methods leave the SPWeb and settings untouched. A
 * caller driving it therefore reads no navigation and writes none.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Talnelio.Common.SPS2007Handler.Navigation;

internal class NullNavigationMigrator : INavigationMigrator
{
    /// <summary>
    /// Stays null unless a caller assigns it; no method here reads it or adds to it.
    /// </summary>
    private List<string> _errorUrl;
    public List<string> ErrorUrl
    {
        get { return _errorUrl; }
        set { _errorUrl = value; }
    }
    public string ReadQuickLaunch( SPWeb web )
    {
        return string.Empty;
    }

    public string ReadTopNavigationBar ( SPNavigationNodeCollection  nodes )
    {
        return string.Empty;
    }

    public string ReadTopNavigationNode ( SPWeb web,bool includeSubSiteNavigation, bool includePageNavigation)
    {
        return string.Empty;
    }

    public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
    {
        
    }

    public void CreateTopNavigationBar ( SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings ,
                                         bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull )
    {
        return;
    }

    public Hashtable GetExcludedGlobalNavURLsWithGuid( SPWeb web )
    {
        // A new table is built on every call, so a caller that fills the result does not change
        // later results.
        return new Hashtable();
    }

    public void ExcludeHiddenGlobalNavigationNode ( SPWeb web, Hashtable excludedGlobalNavURLsWithGuid )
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
    /// Both placement checks answer false for any web, including null.
    /// </summary>
    public bool OnTopNavigationBar(SPWeb web)
    {
        return false;
    }

    public bool OnQuickLaunchNav(SPWeb web)
    {
        return false;
    }
}
