using System;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Contents manager of a SharePoint 2010 or later target; callers use it through the 2007 members.
    /// </summary>
    public interface ISPS2010ContentsManager : ISPS2007ContentsManager, IDisposable
    {
    }

    /// <summary>
    /// Contents manager of a SharePoint reached remotely (not through the on-premises web services):
    /// the 2007 target members, plus the Active Directory and link resolver checks the Deployer asks
    /// the remote side for.
    /// </summary>
    public interface ISPRemoteContentsManager : ISPS2007ContentsManager
    {
        bool IsDeactivated { get; set; }

        bool IsAdReachable(string username, string password, string srcDomain);

        string[] GetCachedDomainsList(string[] domainList);

        string GetValidNameForDomain(string inDomainName, string username, string password);

        bool TestConnectivity();
    }
}
