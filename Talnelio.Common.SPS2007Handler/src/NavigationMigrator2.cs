/*
 * Implements INavigationMigrator with members that do no work. Reads return empty strings, lookups
 * return new empty Hashtables, checks return false, and the create and exclude calls leave the web
 * untouched. The only state is ErrorUrl, which holds whatever list a caller assigns.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Navigation;
using Talnelio.Common.SPS2007Handler.Navigation;

class NavigationMigrator2 : INavigationMigrator
{
    #region Implementation of INavigationMigrator interface

    /// <summary>
    /// Backing field for ErrorUrl; it stays null until a caller assigns a list.
    /// </summary>
    private List<String> errUrl;
    
    /// <summary>
    /// Returns an empty string for any web, as do the other two Read methods.
    /// </summary>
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
    /// Does nothing; the quickLaunch text and the settings are ignored.
    /// </summary>
    public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
    {
       
    }

    public void CreateTopNavigationBar(SPWeb web, string topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
    {
       
    }


    /// <summary>
    /// Each call returns a new empty Hashtable, so callers find no excluded URLs and never share
    /// one instance.
    /// </summary>
    public System.Collections.Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
    {
        return new System.Collections.Hashtable();
    }

    public void ExcludeHiddenGlobalNavigationNode(SPWeb web, System.Collections.Hashtable excludedGlobalNavURLsWithGuid)
    {
       
    }

    public System.Collections.Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
    {
        return new System.Collections.Hashtable();
    }

    public void ExcludeHiddenCurrentNavigationNode(SPWeb web, System.Collections.Hashtable excludedGlobalNavURLsWithGuid)
    {
       
    }

    /// <summary>
    /// Returns false for any web, as OnQuickLaunchNav does.
    /// </summary>
    public bool OnTopNavigationBar(SPWeb web)
    {
        return false;
    }

    public bool OnQuickLaunchNav(SPWeb web)
    {
        return false;
    }

    public List<String> ErrorUrl
    {
        get
        {
            return errUrl;
        }
        set
        {
            errUrl = value;
        }
    }
    #endregion

}
