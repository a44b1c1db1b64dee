namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A contents manager that works on a SharePoint through a remote service (SPRemoteContentsManager
    /// through the remote deployer service that runs inside the farm): the 2007 target members, plus
    /// the Active Directory and link resolver checks the Deployer asks the remote side for.
    /// </summary>
    public interface ISPRemoteContentsManager : ISPS2007ContentsManager
    {
        /// <summary>
        /// Set by the reader for a deactivated project; kept across contents-manager resets.
        /// </summary>
        bool IsDeactivated { get; set; }

        bool IsAdReachable(string username, string password, string srcDomain);

        string[] GetCachedDomainsList(string[] domainList);

        string GetValidNameForDomain(string inDomainName, string username, string password);

        /// <summary>
        /// Tests the connection to the link resolver service.
        /// </summary>
        bool TestConnectivity();
    }
}
