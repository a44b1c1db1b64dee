/*
 * Holds a list of MSOSPUser entries with lookups by SharePoint id and by login name, and static
 * helpers that load and cache a site collection's users. GetUserCollectionFromSite first checks
 * the Enterprise Library cache under a key built from the lower-cased site URL. On a miss it
 * queries the site's users through CSOM, caches the list with a five-minute sliding expiration and
 * returns it. ClearSiteUsersCache removes the same key so the next call reloads from the site.
 * Both lookups scan the list in order and return the first match, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using System.Xml;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    [Serializable]
    public class MSOSPUserCollection : List<MSOSPUser>
    {
        public MSOSPUserCollection(MSOSPUser user)
        {
            // A null user leaves the collection empty rather than adding a null entry.
            if (user != null) Add(user);
        }

        public MSOSPUserCollection(IEnumerable<MSOSPUser> users) : base(users) { }
        public MSOSPUserCollection(int capacity) : base(capacity) { }
        public MSOSPUserCollection() { }

        #region Public methods

        /// <summary>
        /// Uses ordinal, case-sensitive equality on SpsId, unlike the case-insensitive login name
        /// lookup.
        /// </summary>
        public MSOSPUser FindSPUserBySPId(string spId) { foreach (var user in this) if (user.SpsId == spId) return user; return null; }

        /// <summary>
        /// Cross Farm column Copy support need to cover cases where sorce environmet profile is transformet hashed and is 
        /// diffrent from taregt user profile authentication as a result,
        /// </summary>
        /// <param name="loginName">could be one of the below cases:
        ///     1. loginname match
        ///     2. Source hashded user -> Check name to match exact user in target
        /// </param>
        /// <returns></returns>
        public MSOSPUser FindSPUserByLoginName(string loginName)
        {
            if (loginName == null) return null;
            foreach (var msospUser in this)
            {
                string ShortLoginname = string.Empty;
                if (!string.IsNullOrEmpty(msospUser.Sid) && msospUser.Sid.StartsWith("i:0#.w"))
                {
                    var index = msospUser.Sid.IndexOf('|');
                     ShortLoginname = msospUser.Sid.Substring(index + 1);
                }
                if (!string.IsNullOrEmpty(msospUser.LoginName) && msospUser.LoginName.StartsWith("i:0#.w"))
                {
                    var index = msospUser.LoginName.IndexOf('|');
                    ShortLoginname = msospUser.LoginName.Substring(index + 1);
                }  
                if (!string.IsNullOrEmpty(msospUser.Name) && msospUser.Name.StartsWith("i:0#.w"))
                {
                    var index = msospUser.Name.IndexOf('|');
                    ShortLoginname = msospUser.Name.Substring(index + 1);
                }
                // Matches case-insensitively under the invariant culture against LoginName, Sid,
                // Name or the short form, so a source login given without its claims prefix still
                // finds the target user. Because loginName is non-null, null fields never compare
                // equal to it.
                if (msospUser != null)
                    if (string.Compare(msospUser.LoginName, loginName, true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                        string.Compare(msospUser.Sid, loginName, true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                        string.Compare(msospUser.Name.ToString(), loginName, true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                        string.Compare(ShortLoginname,loginName,true,System.Globalization.CultureInfo.InvariantCulture) == 0)
                                      return msospUser;
            }
            return null;
        }
        #endregion

        #region  Static context methods
        public static void ClearSiteUsersCache(string siteUrl)
        {
            try
            {
                var cacheManager = CacheFactory.GetCacheManager();
                // Must use the same key format as GetUserCollectionFromSite, or the entry that
                // method reads would never be removed. Lower-casing lets URLs that differ only in
                // case share one entry.
                var cacheKey = string.Format("MSOSPUser-{0}", siteUrl.ToLowerInvariant());
                if (cacheManager.Contains(cacheKey)) cacheManager.Remove(cacheKey);
            }
            catch { }
        }

        public static MSOSPUserCollection GetUserCollectionFromSite(string siteUrl)
        {
            var cacheManager = CacheFactory.GetCacheManager();
            var cacheKey = string.Format("MSOSPUser-{0}", siteUrl.ToLowerInvariant());
            try
            {
                // The as cast yields null if a value of another type was stored under this key.
                if (cacheManager.Contains(cacheKey)) return cacheManager.GetData(cacheKey) as MSOSPUserCollection;

                Log.WriteLine("SPRemoteHandler", @"Retrieving all Users from Site Collection '{0}'", siteUrl);
                var users = ExtractMSOSPUserCollectionForSiteCSOM(siteUrl);
                Log.WriteLine(LogLevel.Diagnostic, "SPRemoteHandler", @"Found '{0}' User(s)", users.Count);

                // The sliding expiration restarts on each access, so a site read at least every
                // five minutes keeps its cached list.
                cacheManager.Add(cacheKey, users, CacheItemPriority.Normal, null, new SlidingTime(TimeSpan.FromMinutes(5)));
                return users;
            }
            catch (Exception ex)
            {
                // Every failure, whether from the cache or from the CSOM query, is logged with a
                // permission hint and then rethrown as the wrapped exception.
                Log.WriteLine(SPSRemoteUtils.MANAGERLOG, "Error Reading User List from Site Collection '{0}'. Check User's Permission on the Web Application. \r\n(Central Administration > Application Management > Policy for Web Application)", siteUrl);
                throw TalnelioException.CreateAndLog("SPRemoteHandler", ex, "Error getting UserList from site '{0}'", siteUrl);
            }
        }
        private static MSOSPUserCollection ExtractMSOSPUserCollectionForSiteCSOM(string siteUrl)
        {
            MSOSPUserCollection users = new MSOSPUserCollection();
            ClientContext cc = Admin.GetAuthenticatedClientContext(siteUrl);
            // Filtering on PrincipalType.User leaves groups out of the result. The LoadQuery
            // result is only populated after the execute call that follows.
            var allUsers = cc.LoadQuery(cc.Web.SiteUsers.Where(u => u.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User));
            cc.ExecuteQueryWithIncrementalRetry();

            foreach (var user in allUsers)
            {
                var id = user.Id.ToString();
                // Falls back to Title only when LoginName is null, not when it is empty.
                var loginname = user.LoginName ?? user.Title;
                var name = user.Title;
                var externalschemaname = user.LoginName;
                var email = user.Email;
                // CSOM users are created with an empty Sid and as not orphaned, so the lookups
                // match them by LoginName, Name or the short form.
                var sid = string.Empty;
                var siteAdmin = user.IsSiteAdmin;
                var orphan = false;
                if (string.IsNullOrEmpty(loginname))
                {
                    loginname = externalschemaname ?? name;
                }                
                var msosper = new MSOSPUser(id, loginname, name, externalschemaname, email, sid, siteAdmin, orphan);
                users.Add(msosper);
            }
            return users;
        }

        private static MSOSPUserCollection ExtractMSOSPUserCollectionForSiteSOAP(string siteUrl)
        {
            MSOSPUserCollection users = new MSOSPUserCollection();

            XmlNode userCollectionXmlNode;

            // The using block disposes the web service client before the returned XML is parsed.
            using (Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup ugWebSer = new Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup(siteUrl, true)) userCollectionXmlNode = ugWebSer.GetUserCollectionFromSite();

            // Each child of the response's first child node becomes one user through
            // BuildSPUserFormXml.
            foreach (XmlNode userXmlNode in userCollectionXmlNode.FirstChild.ChildNodes)
            {
                MSOSPUser msospUser = MSOSPUser.BuildSPUserFormXml(userXmlNode);
                users.Add(msospUser);
            }

            return users;
        }

       
        #endregion

    }
}
