/*
 * Exposes the UserGroup web service's user, group and role operations as one method each, and
 * every method takes the service URL as its first argument. Each method asks GetService for a new
 * UserGroup client built from that URL, the credentials and the proxy. It then writes a debug log
 * line naming the operation and forwards its other arguments unchanged. The using block disposes
 * the client afterwards, even if the call throws. Credentials are read again on every call, while
 * a proxy taken from the network configuration is cached in the Proxy property after first use.
 * After the default constructor, either Credentials or NetworkConfiguration must be set before any
 * call.
 */
using System;
using System.Xml;
using System.Net;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using Talnelio.Common.SPWebServicesHelper.SPS2007UserGroupWs;


namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    /// <summary>
    /// Per-call state lives only in the client each method creates, so one instance can serve calls
    /// to many different service URLs. The only shared state is the three fields, and GetService
    /// reads them again on each call.
    /// </summary>
    public class SPS2007UserGroupWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Microsoft target network configuration.
        /// </summary>
        private SPNetworkConfiguration _config;
        /// <summary>
        /// User Credentials
        /// </summary>
        private ICredentials _credentials;
        /// <summary>
        /// Proxy used in the request.
        /// </summary>
        private IWebProxy _proxy;


        /// <summary>
        /// Default constructor
        /// </summary>
        public SPS2007UserGroupWsWrapper()
        {
        }

        /// <summary>
        /// Rejects a null configuration with ArgumentNullException naming the parameter. Instances
        /// built this way can therefore fall back on the configuration's credentials and proxy,
        /// unless NetworkConfiguration is later set to null.
        /// </summary>
        public SPS2007UserGroupWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            _config = config;
        }

        /// <summary>
        /// Returns or sets the Microsoft target network configuration.
        /// </summary>
        public SPNetworkConfiguration NetworkConfiguration
        {
            get { return _config; }
            // Replacing the configuration does not clear a proxy already cached from the old one.
            // Set Proxy to null as well if the new configuration's proxy settings should be used.
            set { _config = value;}
        }

        /// <summary>
        /// The user credentials
        /// </summary>
        public ICredentials Credentials
        {
            get { return _credentials; }
            // A change takes effect on the next call, because GetService reads this field each
            // time. Left null, every call uses the configuration's TargetCredentials instead.
            set { _credentials = value; }
        }
        /// <summary>
        /// The proxy used for the request.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            // A non-null value is applied as is to every client created afterwards. Setting null
            // lets the next GetService call load and cache the configuration's proxy settings
            // again.
            set { _proxy = value; }
        }

        /// <summary>
        /// Builds a new UserGroup client for exactly one wrapper call. Credentials come from the
        /// Credentials property when it is set, and otherwise from the configuration, which must
        /// then not be null. The proxy is resolved lazily and stored back into _proxy, so the
        /// configuration is asked only until it returns a non-null proxy. When no proxy is found,
        /// the client's own Proxy property is left unassigned.
        /// </summary>
        private UserGroup GetService(string serviceUrl)
        {
            ICredentials userCredentials = _credentials ?? _config.TargetCredentials;
            UserGroup result;
            result = new UserGroup(serviceUrl, userCredentials);
            if (result == null)
                throw new Exception("Failed creating web service 'UserGroup'");
            var proxy = _proxy;
            // Example: on the first call _proxy is null and the configuration returns proxy P, so
            // P is stored in both proxy and _proxy. The second call finds _proxy set and never
            // calls GetProxySettings. If GetProxySettings returns null, _proxy stays null and the
            // next call asks again.
            if (_proxy == null && _config != null)
                proxy = _proxy = _config.GetProxySettings();
            if (proxy != null)
                result.Proxy = proxy;
            return result;
        }

        #region Wrapper
        /// <summary>
        /// Every wrapper below follows this shape. The client lives only for the one call, and the
        /// XmlNode the service returned is handed back after the client has been disposed.
        /// </summary>
        public XmlNode GetUserCollectionFromSite(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                // The log line is written before the request, so it appears even when the service
                // call then throws.
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserCollectionFromSite" + " WebService");
                result = ws.GetUserCollectionFromSite();
            }
            return result;
        }
        /// <summary>
        /// Same pattern as GetUserCollectionFromSite; only the service operation differs, and the
        /// URL is again the only input.
        /// </summary>
        public XmlNode GetUserCollectionFromWeb(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserCollectionFromWeb" + " WebService");
                result = ws.GetUserCollectionFromWeb();
            }
            return result;
        }
        /// <summary>
        /// Same pattern again, calling GetAllUserCollectionFromWeb with no arguments beyond the
        /// URL.
        /// </summary>
        public XmlNode GetAllUserCollectionFromWeb(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetAllUserCollectionFromWeb" + " WebService");
                result = ws.GetAllUserCollectionFromWeb();
            }
            return result;
        }
        /// <summary>
        /// groupName is forwarded without a null or empty check, so any validation or error comes
        /// from the service call itself.
        /// </summary>
        public XmlNode GetUserCollectionFromGroup(string serviceUrl, string groupName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserCollectionFromGroup" + " WebService");
                result = ws.GetUserCollectionFromGroup(groupName);
            }
            return result;
        }
        /// <summary>
        /// roleName is forwarded unchecked in the same way as groupName in
        /// GetUserCollectionFromGroup.
        /// </summary>
        public XmlNode GetUserCollectionFromRole(string serviceUrl, string roleName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserCollectionFromRole" + " WebService");
                result = ws.GetUserCollectionFromRole(roleName);
            }
            return result;
        }
        /// <summary>
        /// userLoginNamesXml is passed as the XmlNode given. This method neither builds nor
        /// inspects it, so the caller must supply XML in the shape the service expects.
        /// </summary>
        public XmlNode GetUserCollection(string serviceUrl, XmlNode userLoginNamesXml)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserCollection" + " WebService");
                result = ws.GetUserCollection(userLoginNamesXml);
            }
            return result;
        }
        /// <summary>
        /// A single login name is forwarded as a string. Its reply node is returned untouched, just
        /// like the collection queries.
        /// </summary>
        public XmlNode GetUserInfo(string serviceUrl, string userLoginName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserInfo" + " WebService");
                result = ws.GetUserInfo(userLoginName);
            }
            return result;
        }
        /// <summary>
        /// Void wrappers like this one return nothing. A failure surfaces only as an exception from
        /// the service call, and the client is still disposed afterwards.
        /// </summary>
        public void AddUserToGroup(string serviceUrl, string groupName, string userName, string userLoginName, string userEmail, string userNotes)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddUserToGroup" + " WebService");
                ws.AddUserToGroup(groupName, userName, userLoginName, userEmail, userNotes);
            }

        }
        /// <summary>
        /// Sends the whole usersInfoXml node in one service call rather than one AddUserToGroup
        /// call per user.
        /// </summary>
        public void AddUserCollectionToGroup(string serviceUrl, string groupName, XmlNode usersInfoXml)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddUserCollectionToGroup" + " WebService");
                ws.AddUserCollectionToGroup(groupName, usersInfoXml);
            }

        }
        /// <summary>
        /// Argument order matches AddUserToGroup, with roleName taking the place of groupName.
        /// </summary>
        public void AddUserToRole(string serviceUrl, string roleName, string userName, string userLoginName, string userEmail, string userNotes)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddUserToRole" + " WebService");
                ws.AddUserToRole(roleName, userName, userLoginName, userEmail, userNotes);
            }

        }
        public void AddUserCollectionToRole(string serviceUrl, string roleName, XmlNode usersInfoXml)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddUserCollectionToRole" + " WebService");
                ws.AddUserCollectionToRole(roleName, usersInfoXml);
            }

        }
        /// <summary>
        /// The argument order differs from AddUserToGroup: here the login name comes first, then
        /// name, email and notes. Keep that order when changing either method.
        /// </summary>
        public void UpdateUserInfo(string serviceUrl, string userLoginName, string userName, string userEmail, string userNotes)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"UpdateUserInfo" + " WebService");
                ws.UpdateUserInfo(userLoginName, userName, userEmail, userNotes);
            }

        }
        /// <summary>
        /// Removes by login name with one service call; this wrapper does not also call
        /// RemoveUserFromWeb.
        /// </summary>
        public void RemoveUserFromSite(string serviceUrl, string userLoginName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserFromSite" + " WebService");
                ws.RemoveUserFromSite(userLoginName);
            }

        }
        /// <summary>
        /// The caller-built login-name node is forwarded unchanged, as in GetUserCollection.
        /// </summary>
        public void RemoveUserCollectionFromSite(string serviceUrl, XmlNode userLoginNamesXml)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserCollectionFromSite" + " WebService");
                ws.RemoveUserCollectionFromSite(userLoginNamesXml);
            }

        }
        public void RemoveUserFromWeb(string serviceUrl, string userLoginName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserFromWeb" + " WebService");
                ws.RemoveUserFromWeb(userLoginName);
            }

        }
        /// <summary>
        /// The service receives the group name first and the login name second, the same order this
        /// method takes after serviceUrl.
        /// </summary>
        public void RemoveUserFromGroup(string serviceUrl, string groupName, string userLoginName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserFromGroup" + " WebService");
                ws.RemoveUserFromGroup(groupName, userLoginName);
            }

        }
        /// <summary>
        /// Same as RemoveUserFromGroup, but for a caller-built node of login names sent in one
        /// call.
        /// </summary>
        public void RemoveUserCollectionFromGroup(string serviceUrl, string groupName, XmlNode userLoginNamesXml)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserCollectionFromGroup" + " WebService");
                ws.RemoveUserCollectionFromGroup(groupName, userLoginNamesXml);
            }

        }
        /// <summary>
        /// Same order as RemoveUserFromGroup: the role name first, then the login name.
        /// </summary>
        public void RemoveUserFromRole(string serviceUrl, string roleName, string userLoginName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserFromRole" + " WebService");
                ws.RemoveUserFromRole(roleName, userLoginName);
            }

        }
        public void RemoveUserCollectionFromRole(string serviceUrl, string roleName, XmlNode userLoginNamesXml)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveUserCollectionFromRole" + " WebService");
                ws.RemoveUserCollectionFromRole(roleName, userLoginNamesXml);
            }

        }
        /// <summary>
        /// Group queries follow the same create, log, call and dispose sequence, and return the
        /// service's XmlNode unchanged.
        /// </summary>
        public XmlNode GetGroupCollectionFromSite(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupCollectionFromSite" + " WebService");
                result = ws.GetGroupCollectionFromSite();
            }
            return result;
        }
        public XmlNode GetGroupCollectionFromWeb(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupCollectionFromWeb" + " WebService");
                result = ws.GetGroupCollectionFromWeb();
            }
            return result;
        }
        /// <summary>
        /// roleName is forwarded unchecked, and a missing role shows up only through the service's
        /// own reply or exception.
        /// </summary>
        public XmlNode GetGroupCollectionFromRole(string serviceUrl, string roleName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupCollectionFromRole" + " WebService");
                result = ws.GetGroupCollectionFromRole(roleName);
            }
            return result;
        }
        public XmlNode GetGroupCollectionFromUser(string serviceUrl, string userLoginName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupCollectionFromUser" + " WebService");
                result = ws.GetGroupCollectionFromUser(userLoginName);
            }
            return result;
        }
        /// <summary>
        /// groupNamesXml is built by the caller and forwarded as is, mirroring GetUserCollection.
        /// </summary>
        public XmlNode GetGroupCollection(string serviceUrl, XmlNode groupNamesXml)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupCollection" + " WebService");
                result = ws.GetGroupCollection(groupNamesXml);
            }
            return result;
        }
        public XmlNode GetGroupInfo(string serviceUrl, string groupName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetGroupInfo" + " WebService");
                result = ws.GetGroupInfo(groupName);
            }
            return result;
        }
        /// <summary>
        /// All five group fields are forwarded in the order given. ownerType is a plain string here
        /// and is not checked against any set of values.
        /// </summary>
        public void AddGroup(string serviceUrl, string groupName, string ownerIdentifier, string ownerType, string defaultUserLoginName, string description)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddGroup" + " WebService");
                ws.AddGroup(groupName, ownerIdentifier, ownerType, defaultUserLoginName, description);
            }

        }
        /// <summary>
        /// The role name is passed before the group name, the reverse of their order in
        /// RemoveUserFromGroup-style methods; keep them in that order.
        /// </summary>
        public void AddGroupToRole(string serviceUrl, string roleName, string groupName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddGroupToRole" + " WebService");
                ws.AddGroupToRole(roleName, groupName);
            }

        }
        /// <summary>
        /// oldGroupName is passed first and groupName second, followed by the owner fields and the
        /// description, in the same order the service method takes them.
        /// </summary>
        public void UpdateGroupInfo(string serviceUrl, string oldGroupName, string groupName, string ownerIdentifier, string ownerType, string description)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"UpdateGroupInfo" + " WebService");
                ws.UpdateGroupInfo(oldGroupName, groupName, ownerIdentifier, ownerType, description);
            }

        }
        public void RemoveGroup(string serviceUrl, string groupName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveGroup" + " WebService");
                ws.RemoveGroup(groupName);
            }

        }
        /// <summary>
        /// Same role-then-group argument order as AddGroupToRole.
        /// </summary>
        public void RemoveGroupFromRole(string serviceUrl, string roleName, string groupName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveGroupFromRole" + " WebService");
                ws.RemoveGroupFromRole(roleName, groupName);
            }

        }
        /// <summary>
        /// Role queries use the same per-call client, so a fresh UserGroup is created even for
        /// back-to-back calls to the same URL.
        /// </summary>
        public XmlNode GetRoleCollectionFromWeb(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRoleCollectionFromWeb" + " WebService");
                result = ws.GetRoleCollectionFromWeb();
            }
            return result;
        }
        public XmlNode GetRoleCollectionFromGroup(string serviceUrl, string groupName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRoleCollectionFromGroup" + " WebService");
                result = ws.GetRoleCollectionFromGroup(groupName);
            }
            return result;
        }
        public XmlNode GetRoleCollectionFromUser(string serviceUrl, string userLoginName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRoleCollectionFromUser" + " WebService");
                result = ws.GetRoleCollectionFromUser(userLoginName);
            }
            return result;
        }
        /// <summary>
        /// roleNamesXml is built by the caller and forwarded as is, like the other name-list
        /// queries.
        /// </summary>
        public XmlNode GetRoleCollection(string serviceUrl, XmlNode roleNamesXml)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRoleCollection" + " WebService");
                result = ws.GetRoleCollection(roleNamesXml);
            }
            return result;
        }
        public XmlNode GetRoleInfo(string serviceUrl, string roleName)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRoleInfo" + " WebService");
                result = ws.GetRoleInfo(roleName);
            }
            return result;
        }
        /// <summary>
        /// permissionMask is an int here, while AddRoleDef takes a ulong. Each value goes unchanged
        /// to its own service method, so a mask above Int32.MaxValue can only be sent through
        /// AddRoleDef.
        /// </summary>
        public void AddRole(string serviceUrl, string roleName, string description, int permissionMask)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddRole" + " WebService");
                ws.AddRole(roleName, description, permissionMask);
            }

        }
        /// <summary>
        /// The ulong mask is forwarded without any conversion or range check.
        /// </summary>
        public void AddRoleDef(string serviceUrl, string roleName, string description, ulong permissionMask)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"AddRoleDef" + " WebService");
                ws.AddRoleDef(roleName, description, permissionMask);
            }

        }
        /// <summary>
        /// The same int-versus-ulong split applies here: UpdateRoleInfo takes an int mask and
        /// UpdateRoleDefInfo a ulong. In both, the old role name comes before the new one.
        /// </summary>
        public void UpdateRoleInfo(string serviceUrl, string oldRoleName, string roleName, string description, int permissionMask)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"UpdateRoleInfo" + " WebService");
                ws.UpdateRoleInfo(oldRoleName, roleName, description, permissionMask);
            }

        }
        /// <summary>
        /// The ulong mask and both role names are forwarded unchanged in the order given.
        /// </summary>
        public void UpdateRoleDefInfo(string serviceUrl, string oldRoleName, string roleName, string description, ulong permissionMask)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"UpdateRoleDefInfo" + " WebService");
                ws.UpdateRoleDefInfo(oldRoleName, roleName, description, permissionMask);
            }

        }
        /// <summary>
        /// Only the role name is sent, so nothing here checks whether groups or users still refer
        /// to the role.
        /// </summary>
        public void RemoveRole(string serviceUrl, string roleName)
        {
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"RemoveRole" + " WebService");
                ws.RemoveRole(roleName);
            }

        }
        /// <summary>
        /// emailXml is a caller-built XmlNode passed through as is, and the service's reply is
        /// returned unchanged.
        /// </summary>
        public XmlNode GetUserLoginFromEmail(string serviceUrl, XmlNode emailXml)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetUserLoginFromEmail" + " WebService");
                result = ws.GetUserLoginFromEmail(emailXml);
            }
            return result;
        }
        /// <summary>
        /// The credentials GetService attaches decide which identity the request is sent as. That
        /// is the Credentials property if set, and otherwise the configuration's TargetCredentials.
        /// </summary>
        public XmlNode GetRolesAndPermissionsForCurrentUser(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRolesAndPermissionsForCurrentUser" + " WebService");
                result = ws.GetRolesAndPermissionsForCurrentUser();
            }
            return result;
        }
        /// <summary>
        /// Takes only the URL. As with every method here, the target is chosen by serviceUrl alone,
        /// and no site is remembered between calls.
        /// </summary>
        public XmlNode GetRolesAndPermissionsForSite(string serviceUrl)
        {
            XmlNode result;
            using (UserGroup ws = GetService(serviceUrl))
            {
                Log.WriteLine(LogLevel.Debug, "SPHandlerBase", "Calling "+"GetRolesAndPermissionsForSite" + " WebService");
                result = ws.GetRolesAndPermissionsForSite();
            }
            return result;
        }
        #endregion
    }
}
