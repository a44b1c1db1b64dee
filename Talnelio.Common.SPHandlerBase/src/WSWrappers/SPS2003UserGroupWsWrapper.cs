/*
 * Each public method carries out one UserGroup web service operation for roles, groups and users
 * at a given URL. GetService builds a new UserGroup client for each call. It uses the explicit
 * Credentials if set, otherwise the configuration's TargetCredentials. It applies the explicit
 * Proxy, or else proxy settings read from the configuration and cached in _proxy. The public
 * method logs a fixed debug message, makes the remote call and disposes the client at the end of
 * the using block. XmlNode arguments and results pass through unchanged, and void operations
 * report failure only through exceptions from the client.
 */
using System;
using System.Net;
using System.Xml;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;

namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
    public class SPS2003UserGroupWsWrapper : WSWrapperBase
    {
        /// <summary>
        /// Null after the parameterless constructor. Then Credentials must be set before any
        /// operation, because GetService falls back to TargetCredentials on this object.
        /// </summary>
        private SPNetworkConfiguration _config;
        /// <summary>
        /// When non-null, this takes priority over the configuration's TargetCredentials on every
        /// call.
        /// </summary>
        private ICredentials _credentials;
        /// <summary>
        /// Either set through Proxy or filled on the first call from the configuration. Once
        /// non-null, later calls reuse it and do not query the configuration again.
        /// </summary>
        private IWebProxy _proxy;

        public SPS2003UserGroupWsWrapper()
        {
        }

        /// <summary>
        /// Only this constructor rejects a null configuration. The NetworkConfiguration setter
        /// performs no such check.
        /// </summary>
        public SPS2003UserGroupWsWrapper(SPNetworkConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            this._config = config;
        }

        public SPNetworkConfiguration NetworkConfiguration { 
            get {
                return _config; 
            }
            set { 
                this._config = value; 
            }
        }

        /// <summary>
        /// Read anew by each GetService call, so a change takes effect on the next operation.
        /// Setting it back to null restores the configuration's credentials.
        /// </summary>
        public ICredentials Credentials {
            get {
                 return _credentials; 
            }
            set {
                _credentials = value;
            }
        }

        /// <summary>
        /// Setting this to null makes the next call fetch proxy settings from the configuration
        /// again and cache them.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        /// <summary>
        /// Returns a new client that the caller must dispose. Example: with Proxy unset and
        /// GetProxySettings returning proxy P, the first call stores P in both the local and
        /// _proxy. A second call sees _proxy already equal to P and skips the configuration. When
        /// GetProxySettings returns null, nothing is cached and each call asks again.
        /// </summary>
        private UserGroup GetService(string serviceUrl)
        {
            // With both Credentials and the configuration null, this line reads TargetCredentials
            // on a null reference, so one of them has to be set first.
            ICredentials cred = _credentials != null? _credentials : _config.TargetCredentials;
            UserGroup service = new UserGroup(serviceUrl, cred);
            if (service == null)
            {
                throw new Exception("Failed creating web service 'UserGroup'");
            }
            IWebProxy proxy = _proxy;
            // The configuration is asked only while no proxy is cached, and only when a
            // configuration exists.
            if (_proxy == null && _config != null)
            {
                proxy = _proxy = _config.GetProxySettings();
            }
            
            // With no proxy from either source, the client keeps its own default proxy setting.
            if (proxy != null)
            {
                service.Proxy = proxy;
            }
            return service;
        }
        
        /// <summary>
        /// Every method below has this shape. serviceUrl selects the endpoint and is not forwarded;
        /// the remaining arguments go to the service in their given order. Here the XmlNode result
        /// is returned exactly as the service produced it.
        /// </summary>
        public XmlNode GetUserLoginFromEmail(string serviceUrl, XmlNode emailXml)
        {
            XmlNode _return;
            // The client is disposed even if the call throws, and the exception then propagates to
            // the caller.
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                // The argument array is empty, so neither the URL nor any names are logged.
                // Because the line is written after GetService, a failure while creating the
                // client leaves no log entry.
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserLoginFromEmail WebService", args0);

                _return = service.GetUserLoginFromEmail(emailXml);

            
            }
            return _return;
        }
        /// <summary>
        /// A void operation: a normal return means only that the client raised no exception.
        /// </summary>
        public void RemoveRole(string serviceUrl, string roleName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveRole WebService", args0);

                service.RemoveRole(roleName);

            
            }
        }
        /// <summary>
        /// The old name comes first and identifies the role to change. The new name, description
        /// and permission mask follow, all forwarded without checks.
        /// </summary>
        public void UpdateRoleInfo(string serviceUrl, string oldRoleName, string roleName, string description, int permissionMask)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling UpdateRoleInfo WebService", args0);

                service.UpdateRoleInfo(oldRoleName, roleName, description, permissionMask);

            
            }
        }
        /// <summary>
        /// permissionMask is an int passed straight through; this wrapper does no validation of its
        /// bits.
        /// </summary>
        public void AddRole(string serviceUrl, string roleName, string description, int permissionMask)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddRole WebService", args0);

                service.AddRole(roleName, description, permissionMask);

            
            }
        }
        /// <summary>
        /// Returns the service's XmlNode for the named role as is.
        /// </summary>
        public XmlNode GetRoleInfo(string serviceUrl, string roleName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetRoleInfo WebService", args0);

                _return = service.GetRoleInfo(roleName);

            
            }
            return _return;
        }
        /// <summary>
        /// roleNamesXml is forwarded as is. Building its structure is the caller's job, because
        /// this wrapper does not inspect it.
        /// </summary>
        public XmlNode GetRoleCollection(string serviceUrl, XmlNode roleNamesXml)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetRoleCollection WebService", args0);

                _return = service.GetRoleCollection(roleNamesXml);

            
            }
            return _return;
        }
        /// <summary>
        /// The login name is forwarded unchanged. The XmlNode result is returned without being
        /// parsed.
        /// </summary>
        public XmlNode GetRoleCollectionFromUser(string serviceUrl, string userLoginName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetRoleCollectionFromUser WebService", args0);

                _return = service.GetRoleCollectionFromUser(userLoginName);

            
            }
            return _return;
        }
        public XmlNode GetRoleCollectionFromGroup(string serviceUrl, string groupName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetRoleCollectionFromGroup WebService", args0);

                _return = service.GetRoleCollectionFromGroup(groupName);

            
            }
            return _return;
        }
        /// <summary>
        /// Takes no argument apart from the URL, so serviceUrl alone decides which web the result
        /// describes.
        /// </summary>
        public XmlNode GetRoleCollectionFromWeb(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetRoleCollectionFromWeb WebService", args0);

                _return = service.GetRoleCollectionFromWeb();

            
            }
            return _return;
        }
        /// <summary>
        /// The argument order matters: the role name comes first and the group name second.
        /// </summary>
        public void RemoveGroupFromRole(string serviceUrl, string roleName, string groupName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveGroupFromRole WebService", args0);

                service.RemoveGroupFromRole(roleName, groupName);

            
            }
        }
        /// <summary>
        /// Void; the service call's own exceptions are the only failure signal.
        /// </summary>
        public void RemoveGroup(string serviceUrl, string groupName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveGroup WebService", args0);

                service.RemoveGroup(groupName);

            
            }
        }
        /// <summary>
        /// oldGroupName identifies the group. The new name, owner identifier, owner type and
        /// description follow in that order and are forwarded as given.
        /// </summary>
        public void UpdateGroupInfo(string serviceUrl, string oldGroupName, string groupName, string ownerIdentifier, string ownerType, string description)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling UpdateGroupInfo WebService", args0);

                service.UpdateGroupInfo(oldGroupName, groupName, ownerIdentifier, ownerType, description);

            
            }
        }
        /// <summary>
        /// The role name comes first and the group name second, the same order as
        /// RemoveGroupFromRole.
        /// </summary>
        public void AddGroupToRole(string serviceUrl, string roleName, string groupName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddGroupToRole WebService", args0);

                service.AddGroupToRole(roleName, groupName);

            
            }
        }
        /// <summary>
        /// The five strings go to the service in this exact order, including defaultUserLoginName
        /// between owner type and description.
        /// </summary>
        public void AddGroup(string serviceUrl, string groupName, string ownerIdentifier, string ownerType, string defaultUserLoginName, string description)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddGroup WebService", args0);

                service.AddGroup(groupName, ownerIdentifier, ownerType, defaultUserLoginName, description);

            
            }
        }
        public XmlNode GetGroupInfo(string serviceUrl, string groupName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupInfo WebService", args0);

                _return = service.GetGroupInfo(groupName);

            
            }
            return _return;
        }
        /// <summary>
        /// groupNamesXml passes through unchanged. The caller supplies whatever structure the
        /// service expects.
        /// </summary>
        public XmlNode GetGroupCollection(string serviceUrl, XmlNode groupNamesXml)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupCollection WebService", args0);

                _return = service.GetGroupCollection(groupNamesXml);

            
            }
            return _return;
        }
        public XmlNode GetGroupCollectionFromUser(string serviceUrl, string userLoginName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupCollectionFromUser WebService", args0);

                _return = service.GetGroupCollectionFromUser(userLoginName);

            
            }
            return _return;
        }
        public XmlNode GetGroupCollectionFromRole(string serviceUrl, string roleName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupCollectionFromRole WebService", args0);

                _return = service.GetGroupCollectionFromRole(roleName);

            
            }
            return _return;
        }
        /// <summary>
        /// Like GetRoleCollectionFromWeb, the target is determined only by serviceUrl.
        /// </summary>
        public XmlNode GetGroupCollectionFromWeb(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupCollectionFromWeb WebService", args0);

                _return = service.GetGroupCollectionFromWeb();

            
            }
            return _return;
        }
        /// <summary>
        /// The scope comes only from serviceUrl, as with the web-level call above.
        /// </summary>
        public XmlNode GetGroupCollectionFromSite(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetGroupCollectionFromSite WebService", args0);

                _return = service.GetGroupCollectionFromSite();

            
            }
            return _return;
        }
        /// <summary>
        /// Removes every login listed in the one XmlNode with a single remote call, not one call
        /// per user.
        /// </summary>
        public void RemoveUserCollectionFromRole(string serviceUrl, string roleName, XmlNode userLoginNamesXml)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserCollectionFromRole WebService", args0);

                service.RemoveUserCollectionFromRole(roleName, userLoginNamesXml);

            
            }
        }
        /// <summary>
        /// The single-user version of the collection removal above; the role name comes before the
        /// login.
        /// </summary>
        public void RemoveUserFromRole(string serviceUrl, string roleName, string userLoginName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserFromRole WebService", args0);

                service.RemoveUserFromRole(roleName, userLoginName);

            
            }
        }
        /// <summary>
        /// The whole XmlNode goes out in one remote call, so the wrapper gives no per-user result.
        /// </summary>
        public void RemoveUserCollectionFromGroup(string serviceUrl, string groupName, XmlNode userLoginNamesXml)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserCollectionFromGroup WebService", args0);

                service.RemoveUserCollectionFromGroup(groupName, userLoginNamesXml);

            
            }
        }
        public void RemoveUserFromGroup(string serviceUrl, string groupName, string userLoginName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserFromGroup WebService", args0);

                service.RemoveUserFromGroup(groupName, userLoginName);

            
            }
        }
        /// <summary>
        /// Only the login is forwarded; the URL picks the web.
        /// </summary>
        public void RemoveUserFromWeb(string serviceUrl, string userLoginName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserFromWeb WebService", args0);

                service.RemoveUserFromWeb(userLoginName);

            
            }
        }
        /// <summary>
        /// The single XmlNode is passed in one remote call, as with the role and group collection
        /// removals.
        /// </summary>
        public void RemoveUserCollectionFromSite(string serviceUrl, XmlNode userLoginNamesXml)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserCollectionFromSite WebService", args0);

                service.RemoveUserCollectionFromSite(userLoginNamesXml);

            
            }
        }
        public void RemoveUserFromSite(string serviceUrl, string userLoginName)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling RemoveUserFromSite WebService", args0);

                service.RemoveUserFromSite(userLoginName);

            
            }
        }
        /// <summary>
        /// The login identifies the user. Name, email and notes are forwarded in that order without
        /// checks.
        /// </summary>
        public void UpdateUserInfo(string serviceUrl, string userLoginName, string userName, string userEmail, string userNotes)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling UpdateUserInfo WebService", args0);

                service.UpdateUserInfo(userLoginName, userName, userEmail, userNotes);

            
            }
        }
        /// <summary>
        /// Sends the whole XmlNode in one remote call. A caller with a list of separate nodes uses
        /// the IEnumerable&lt;XmlNode&gt; overload at the end of this class. An XmlNodeList
        /// implements only the non-generic IEnumerable, so it does not match that overload.
        /// </summary>
        public void AddUserCollectionToRole(string serviceUrl, string roleName, XmlNode usersInfoXml)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddUserCollectionToRole WebService", args0);

                service.AddUserCollectionToRole(roleName, usersInfoXml);

            
            }
        }
        /// <summary>
        /// The role name comes first, then display name, login and email; the login follows the
        /// display name in this order.
        /// </summary>
        public void AddUserToRole(string serviceUrl, string roleName, string userName, string userLoginName, string userEmail)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddUserToRole WebService", args0);

                service.AddUserToRole(roleName, userName, userLoginName, userEmail);

            
            }
        }
        /// <summary>
        /// Sends the whole XmlNode to the service in one remote call.
        /// </summary>
        public void AddUserCollectionToGroup(string serviceUrl, string groupName, XmlNode usersInfoXml)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddUserCollectionToGroup WebService", args0);

                service.AddUserCollectionToGroup(groupName, usersInfoXml);

            
            }
        }
        /// <summary>
        /// The group name comes first, then display name, login and email, the same order as
        /// AddUserToRole.
        /// </summary>
        public void AddUserToGroup(string serviceUrl, string groupName, string userName, string userLoginName, string userEmail)
        {
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddUserToGroup WebService", args0);

                service.AddUserToGroup(groupName, userName, userLoginName, userEmail);

            
            }
        }
        /// <summary>
        /// Returns the service's XmlNode for the login without parsing it.
        /// </summary>
        public XmlNode GetUserInfo(string serviceUrl, string userLoginName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserInfo WebService", args0);

                _return = service.GetUserInfo(userLoginName);

            
            }
            return _return;
        }
        /// <summary>
        /// userLoginNamesXml is forwarded unchanged and the result is returned as is.
        /// </summary>
        public XmlNode GetUserCollection(string serviceUrl, XmlNode userLoginNamesXml)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserCollection WebService", args0);

                _return = service.GetUserCollection(userLoginNamesXml);

            
            }
            return _return;
        }
        public XmlNode GetUserCollectionFromRole(string serviceUrl, string roleName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserCollectionFromRole WebService", args0);

                _return = service.GetUserCollectionFromRole(roleName);

            
            }
            return _return;
        }
        public XmlNode GetUserCollectionFromGroup(string serviceUrl, string groupName)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserCollectionFromGroup WebService", args0);

                _return = service.GetUserCollectionFromGroup(groupName);

            
            }
            return _return;
        }
        /// <summary>
        /// Takes only the URL; it differs from GetUserCollectionFromWeb only in which service
        /// operation it calls.
        /// </summary>
        public XmlNode GetAllUserCollectionFromWeb(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetAllUserCollectionFromWeb WebService", args0);

                _return = service.GetAllUserCollectionFromWeb();

            
            }
            return _return;
        }
        public XmlNode GetUserCollectionFromWeb(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserCollectionFromWeb WebService", args0);

                _return = service.GetUserCollectionFromWeb();

            
            }
            return _return;
        }
        /// <summary>
        /// The scope comes only from serviceUrl; the result is returned unchanged.
        /// </summary>
        public XmlNode GetUserCollectionFromSite(string serviceUrl)
        {
            XmlNode _return;
            using (var service = this.GetService(serviceUrl))
            {
            

                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                Log.WriteLine(level0, "SPHandlerBase", "Calling GetUserCollectionFromSite WebService", args0);

                _return = service.GetUserCollectionFromSite();

            
            }
            return _return;
        }

        /// <summary>
        /// An overload that sends each node as a separate AddUserCollectionToRole call on one
        /// shared client, so the service sees several requests instead of one.
        /// </summary>
        public void AddUserCollectionToRole(string serviceUrl, string roleName, System.Collections.Generic.IEnumerable<XmlNode> usersInfoXml)
        {
            // One client serves the whole loop and is disposed once at the end, including when a
            // call partway through throws.
            using (var service = this.GetService(serviceUrl))
            {
                LogLevel level0 = LogLevel.Debug;
                object[] args0 = new object[] {  };
                // Logged once for the batch, not once per node.
                Log.WriteLine(level0, "SPHandlerBase", "Calling AddUserCollectionToRole WebService", args0);
                // Nodes are sent in enumeration order. If one call throws, the nodes already sent
                // stay added and the rest are skipped. An empty sequence makes no remote call, and
                // a null sequence throws NullReferenceException here.
                foreach(XmlNode xn in usersInfoXml)
                {
                    service.AddUserCollectionToRole(roleName, xn);
                } 
            }
        }
    }
}
