/*
 * Models SharePoint groups and users as entities that carry an id and a name, and keeps a per-site
 * list of them. GetSecurityEntityCollectionFromSite first looks in the Enterprise Library cache
 * under a key built from the lowercased site URL. On a miss it loads the site's groups and then
 * its users through the client object model, logs the count and caches the list with a five-minute
 * sliding expiry. ClearSiteEntitiesCache removes that same entry, so the next call fetches again.
 * Lookups by id or by login name scan the list in order, and a second loader builds the same list
 * from the user-group web service's XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using System.Globalization;


namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Base for groups and users; MSOSPGroup exposes Uid as SpsId and Name as GroupName.
    /// </summary>
    [Serializable]
    public abstract class MSOSPSecurityEntity
    {
        /// <summary>
        /// The SharePoint principal id as a string; in the client object model path a numeric Id of
        /// 7 is stored as "7".
        /// </summary>
        private string _uid;
        private string _name;

        /// <summary>
        /// Leaves both fields null; the parameterless constructors of derived classes chain here.
        /// </summary>
        protected MSOSPSecurityEntity()
        {
            
        }
        protected MSOSPSecurityEntity(string uid, string name)
        {
            _uid = uid;
            _name = name;
        }

        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }


    [Serializable]
    public partial class MSOSPSecurityEntityCollection : List<MSOSPSecurityEntity>
    {
        #region constructors

        /// <summary>
        /// A null argument is skipped, so the list starts empty rather than holding a null entry.
        /// </summary>
        public MSOSPSecurityEntityCollection(MSOSPSecurityEntity securityEntity)
        {
            if (securityEntity != null)
            {
                Add(securityEntity);
            }
        }

        /// <summary>
        /// Copies the entries in enumeration order; a null sequence throws ArgumentNullException
        /// from List&lt;T&gt;.
        /// </summary>
        public MSOSPSecurityEntityCollection(IEnumerable<MSOSPSecurityEntity> securityEntitys)
            : base(securityEntitys)
        {
        }

        public MSOSPSecurityEntityCollection(int capacity)
            : base(capacity)
        {
        }

        public MSOSPSecurityEntityCollection()
        {
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// The match is ordinal and case-sensitive, and a miss returns null.
        /// </summary>
        public MSOSPSecurityEntity FindSPSecurityEntityBySPSId(string spsId)
        {
            // SingleOrDefault throws InvalidOperationException when two entries share a Uid.
            return this.Where(x => x.Uid == spsId).SingleOrDefault();
        }

        public MSOSPSecurityEntity FindSPSecurityEntityByLoginName(string name)
        {
            // Null or empty input returns null before any scan, unlike the group lookup, which
            // compares an empty name.
            if (string.IsNullOrEmpty(name)) return null;

            foreach (MSOSPSecurityEntity securityEntity in this)
            {
                // It stays empty for names without the claims prefix; since the searched name is
                // non-empty, the second comparison cannot match for those entries.
                string claimsName = string.Empty;
                // This dereferences Name before the null check below, so a null entry or a null
                // Name throws here.
                if (securityEntity.Name.StartsWith("i:0#.w"))
                {
                    int idx = securityEntity.Name.IndexOf('|');
                    claimsName = securityEntity.Name.Substring(idx + 1);
                }

                if (securityEntity != null)
                {
                    // The comparison ignores case under the invariant culture, so either the full
                    // claims login or the part after the pipe finds the entry.
                    if (string.Compare(securityEntity.Name, name, true, CultureInfo.InvariantCulture)== 0
                        || string.Compare(claimsName, name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return securityEntity;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure is swallowed silently, including a null siteUrl, which throws inside the
        /// try.
        /// </summary>
        public static void ClearSiteEntitiesCache(string siteUrl)
        {
            try
            {
                CacheManager cacheManager = CacheFactory.GetCacheManager();
                // The key is built from the lowercased URL so that URLs differing only in case
                // share one cache entry. It must match the key built in
                // GetSecurityEntityCollectionFromSite.
                string key = string.Format("MSOSPSecurityEntity-{0}", siteUrl.ToLowerInvariant());
                if (cacheManager.Contains(key))
                {
                    cacheManager.Remove(key);
                }
            }
            catch 
            {
                //intentionally do not log anything to avoid flooding the log file
                return;
            }
        }

        /// <summary>
        /// Returns groups and users for the site, cached for five minutes of sliding inactivity per
        /// site URL. Any failure is logged and rethrown as a wrapped exception.
        /// </summary>
        public static MSOSPSecurityEntityCollection GetSecurityEntityCollectionFromSite(string siteUrl)
        {
            // These two steps run outside the try, so a null siteUrl or a cache factory failure
            // escapes unwrapped and without the log line.
            CacheManager cacheManager = CacheFactory.GetCacheManager();
            string key = string.Format("MSOSPSecurityEntity-{0}", siteUrl.ToLowerInvariant());
            try
            {
                if (cacheManager.Contains(key))
                {
                    // A cached entry of another type or a null value falls through to a fresh
                    // fetch instead of being returned.
                    var cachedResult = cacheManager.GetData(key) as MSOSPSecurityEntityCollection;
                    if (cachedResult != null)
                    {
                        return cachedResult;
                    }
                }

                // Only reached when there is no usable cached list.
                MSOSPSecurityEntityCollection securityEntityCol = ExtractMSOSecurityEntityForSiteCSOM(siteUrl);
                Log.WriteLine(LogLevel.Info, "SPRemoteHandler", "Found '{0}' Security Entities(s)", securityEntityCol.Count);

                // With a sliding expiry, each read within five minutes keeps the entry alive, so
                // it can outlive five minutes until it is cleared.
                cacheManager.Add(key, securityEntityCol,
                                 CacheItemPriority.Normal,
                                 null,
                                 new SlidingTime(TimeSpan.FromMinutes(5)));
                return securityEntityCol;
            }
            catch (Exception ex)
            {
                // The permission hint is logged first, then the original exception is wrapped as
                // the inner cause and rethrown.
                Log.WriteLine(SPSRemoteUtils.MANAGERLOG, "Error Reading SecurityEntities List from Site Collection '{0}'. Check User's Permission on the Web Application. \r\n(Central Administration > Application Management > Policy for Web Application)", siteUrl);
                throw TalnelioException.CreateAndLog("SPRemoteHandler", ex, "Error getting SecurityEntities from site '{0}'", siteUrl);
            }
        }

        /// <summary>
        /// The same through the client object model: the site collection's groups, then its users.
        /// </summary>
        private static MSOSPSecurityEntityCollection ExtractMSOSecurityEntityForSiteCSOM(string siteUrl)
        {
            MSOSPSecurityEntityCollection securityEntityCol = new MSOSPSecurityEntityCollection();
            Log.WriteLine("SPRemoteHandler", "Retrieving all Groups and Users from Site Collection '{0}'", siteUrl);
            // The context is disposed at the end of the block, after every entity has been built
            // from the loaded data.
            using (var context = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(siteUrl))
            {
                var groups = context.Web.SiteGroups;
                var users = context.Web.SiteUsers;
                // Both collections join one query, sent in a single round trip; the loops must
                // follow the execute call, since the collections hold no data until it runs.
                context.Load(groups);
                context.Load(users);
                Talnelio.SP2013Online.Utils.ClientContextExtension.ExecuteQueryWithIncrementalRetry(context);
                foreach (var group in groups)
                {
                    // The numeric group Id becomes the string Uid, and Title becomes Name.
                    securityEntityCol.Add(new MSOSPGroup(group.Id.ToString(), group.Title));
                }
                foreach (var user in users)
                {
                    // The last argument is true only when the principal type is SecurityGroup.
                    securityEntityCol.Add(new MSOSPUser(user.Id.ToString(), null, user.Title, user.LoginName, user.Email, null,
                        user.IsSiteAdmin, user.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup));
                }
            }
            return securityEntityCol;
        }

        private static MSOSPSecurityEntityCollection ExtractMSOSecurityEntityForSiteSOAP(string siteUrl)
        {
            MSOSPSecurityEntityCollection securityEntityCol = new MSOSPSecurityEntityCollection();
            Log.WriteLine("SPRemoteHandler", "Retrieving all Groups from Site Collection '{0}'", siteUrl);
            XmlNode groupNodes;
            // Each call uses its own service instance, which is disposed right after the call
            // returns.
            using (Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup userGroupWs = new Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup(siteUrl, true))
            {
                groupNodes = userGroupWs.GetGroupCollectionFromSite();
            }

            // The service's reply wraps its entries in one child element, so entries are read from
            // the first child's children. Groups are added before users.
            foreach (XmlNode groupNode in groupNodes.FirstChild.ChildNodes)
            {
                MSOSPGroup grp = MSOSPGroup.BuildSPGroupFromXml(groupNode);
                securityEntityCol.Add(grp);
            }

            Log.WriteLine("SPRemoteHandler", "Retrieving all Users from Site Collection '{0}'", siteUrl);
            XmlNode userNodes;
            // A second instance fetches the users, after the group entries have been added.
            using (Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup userGroupWs = new Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup(siteUrl, true))
            {
                userNodes = userGroupWs.GetUserCollectionFromSite();
            }

            foreach (XmlNode userNode in userNodes.FirstChild.ChildNodes)
            {
                MSOSPUser user = MSOSPUser.BuildSPUserFormXml(userNode);
                securityEntityCol.Add(user);
            }

            // Groups come before users, in the same order as the client object model loader.
            return securityEntityCol;
        }

        #endregion methods
    }
}
