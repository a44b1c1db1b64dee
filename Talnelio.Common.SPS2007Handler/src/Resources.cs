namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Log texts and the element and attribute names of the users, groups and roles XML the
    /// handler writes.
    /// </summary>
    internal static class Resources
    {
        internal const string AddGroupFailed = "Add Group Failed: {0}";
        internal const string AddRoleFailed = "Add Role Failed: {0}";
        internal const string AddUserToRoleFailed = "Add User To Role Failed: {0}";
        internal const string AddedGroup = "Added Group";
        internal const string AddedRole = "Added Role";
        internal const string AddingGroup = "Adding Group";
        internal const string AddingRole = "Adding Role";
        internal const string DomainUserType = "user";
        internal const string GetRoleInfoFailed = "Get Role Info Failed: {0}";
        internal const string GetRolesAndPermissionsFailed = "Get Roles And Permissions Failed: {0}";
        internal const string GetUserCollectionFailed = "Get User Collection Failed: {0}";
        internal const string GetUserInfoFailed = "Get User Info Failed: {0}";
        internal const string GroupExists = "Group Exists";
        internal const string HandlerLogClassAddingSubNavigationIndicator = "Handler Log Class Adding Sub Navigation Indicator";
        internal const string HandlerLogClassErrorGetNavigationFlags = "Handler Log Class Error Get Navigation Flags: {0}";
        internal const string HandlerLogClassErrorUpdateNavigationFlags = "Handler Log Class Error Update Navigation Flags: {0}";
        internal const string HandlerLogClassProcessingPublishingWeb = "Handler Log Class Processing Publishing Web";
        internal const string HandlerLogClassSubAndCurrentNavigation = "Handler Log Class Sub And Current Navigation";
        internal const string RemoteDeployerServiceAddingMembershipProvider = "Remote Deployer Service Adding Membership Provider";
        internal const string RemoteDeployerServiceDidNotFindTrustedDomain = "Remote Deployer Service Did Not Find Trusted Domain";
        internal const string RemoteDeployerServiceGetMembershipProviderUsers = "Remote Deployer Service Get Membership Provider Users";
        internal const string RemoteDeployerServiceGetMembershipProviderUsers2 = "Remote Deployer Service Get Membership Provider Users2";
        internal const string RemoteDeployerServiceGetMembershipProviderUsers3 = "Remote Deployer Service Get Membership Provider Users3";
        internal const string RemoteDeployerServiceGetMembershipProviderUsersFromAnotherDomain = "Remote Deployer Service Get Membership Provider Users From Another Domain";
        internal const string RemoteDeployerServiceGetTrustedDomainListFromRemote = "Remote Deployer Service Get Trusted Domain List From Remote";
        internal const string RemoteDeployerServiceGetTrustedDomainsList = "Remote Deployer Service Get Trusted Domains List";
        internal const string RemoteDeployerServiceGetTrustedDomainsListCount = "Remote Deployer Service Get Trusted Domains List Count";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch = "Remote Deployer Service Update Site Quick Launch";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch1 = "Remote Deployer Service Update Site Quick Launch1";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch10 = "Remote Deployer Service Update Site Quick Launch10";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch2 = "Remote Deployer Service Update Site Quick Launch2";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch3 = "Remote Deployer Service Update Site Quick Launch3";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch4 = "Remote Deployer Service Update Site Quick Launch4";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch5 = "Remote Deployer Service Update Site Quick Launch5";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch6 = "Remote Deployer Service Update Site Quick Launch6";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch7 = "Remote Deployer Service Update Site Quick Launch7";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch8 = "Remote Deployer Service Update Site Quick Launch8";
        internal const string RemoteDeployerServiceUpdateSiteQuickLaunch9 = "Remote Deployer Service Update Site Quick Launch9";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar = "Remote Deployer Service Update Site Top Navigation Bar";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar1 = "Remote Deployer Service Update Site Top Navigation Bar1";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar2 = "Remote Deployer Service Update Site Top Navigation Bar2";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar3 = "Remote Deployer Service Update Site Top Navigation Bar3";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar4 = "Remote Deployer Service Update Site Top Navigation Bar4";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar5 = "Remote Deployer Service Update Site Top Navigation Bar5";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar6 = "Remote Deployer Service Update Site Top Navigation Bar6";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar7 = "Remote Deployer Service Update Site Top Navigation Bar7";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar8 = "Remote Deployer Service Update Site Top Navigation Bar8";
        internal const string RemoteDeployerServiceUpdateSiteTopNavigationBar9 = "Remote Deployer Service Update Site Top Navigation Bar9";
        internal const string RemoveRole = "Remove Role";
        internal const string RemovedRole = "Removed Role";
        internal const string RemovedRoleFailed = "Removed Role Failed: {0}";
        internal const string UnexpectedGroupOwnerType = "Unexpected Group Owner Type";
        internal const string UpdatedRole = "Updated Role";
        internal const string UpdatingRole = "Updating Role";
        internal const string XmlAttr2DGroup = "IsDomainGroup";
        internal const string XmlAttr2Email = "Email";
        internal const string XmlAttr2Id = "ID";
        internal const string XmlAttr2LoginName = "LoginName";
        internal const string XmlAttr2Name = "Name";
        internal const string XmlAttr2Notes = "Notes";
        internal const string XmlAttr2Sid = "Sid";
        internal const string XmlAttr2SiteAdmin = "IsSiteAdmin";
        internal const string XmlAttr3DGroup = "IsDomainGroup";
        internal const string XmlAttr3Email = "Email";
        internal const string XmlAttr3Id = "ID";
        internal const string XmlAttr3LoginName = "LoginName";
        internal const string XmlAttr3Name = "Name";
        internal const string XmlAttr3Notes = "Notes";
        internal const string XmlAttr3Sid = "Sid";
        internal const string XmlAttr3SiteAdmin = "IsSiteAdmin";
        internal const string XmlAttrDescription = "Description";
        internal const string XmlAttrHidden = "Hidden";
        internal const string XmlAttrId = "ID";
        internal const string XmlAttrName = "Name";
        internal const string XmlAttrPermissions = "Permissions";
        internal const string XmlAttrType = "Type";
        internal const string XmlTag2User = "User";
        internal const string XmlTag3User = "User";
        internal const string XmlTag4EndRoles = "</Roles>";
        internal const string XmlTagEndRoles = "</Roles>";
        internal const string XmlTagRole = "Role";
        internal const string XmlTagRoles = "<Roles>";
        internal const string XmlTrag2Users = "Users";
    }
}
