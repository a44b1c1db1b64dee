/*
 * Represents a SharePoint group as an ID and a name read from web-service XML, and keeps per-site
 * lists of these groups in the Enterprise Library cache. GetGroupCollectionFromSite calls the
 * UserGroup service, builds one MSOSPGroup per returned node and caches the list under a key made
 * from the lower-cased site URL. ClearSiteGroupsCache removes that same entry, so the next read
 * calls the service again. Xml writes the ID and Name attributes that the builder reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using System.Globalization;


namespace Talnelio.Common.SP2013OnlineHandler
{
    [Serializable]
    public class MSOSPGroup : MSOSPSecurityEntity
    {
        //A parameterless constructor is required for WCF serialization
        public MSOSPGroup() { }

        public MSOSPGroup(string spsId, string name)
            : base(spsId, name)
        {
        }

        /// <summary>
        /// Parses the whole string as one XML document and reads its root element; malformed XML
        /// makes LoadXml throw XmlException.
        /// </summary>
        public static MSOSPGroup BuildSPGroupFromXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            return BuildSPGroupFromXml(xmlDoc.DocumentElement);
        }

        public static MSOSPGroup BuildSPGroupFromXml(XmlNode xmlNode)
        {
            string spsId = SPSRemoteUtils.GetNodeAttr(xmlNode, "ID");
            string name = SPSRemoteUtils.GetNodeAttr(xmlNode, "Name");

            return new MSOSPGroup(spsId, name);
        }

        [XmlIgnore]
        public string Xml
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                // No XML declaration is written because WriteStartDocument is never called, so the
                // result is a single element such as <Group ID="7" Name="Owners" />.
                using (StringWriter sw = new StringWriter(stringBuilder))
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(sw))
                    {
                        xmlWriter.WriteStartElement("Group");
                        xmlWriter.WriteAttributeString("ID", SpsId);
                        xmlWriter.WriteAttributeString("Name", Name);
                        xmlWriter.WriteEndElement();
                        xmlWriter.Close();
                    }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// SpsId and GroupName pass through to the base Uid and Name, so setting either one changes
        /// what Xml and the collection lookups see.
        /// </summary>
        public string SpsId
        {
            get { return Uid; }
            set { Uid = value; }
        }
        public string GroupName
        {
            get { return Name; }
            set { Name = value; }
        }
    }

    [Serializable]
    public class MSOSPGroupCollection : List<MSOSPGroup>
    {
        #region constructors

        public MSOSPGroupCollection(MSOSPGroup group)
        {
            if (group != null)
            {
                Add(group);
            }
        }

        public MSOSPGroupCollection(IEnumerable<MSOSPGroup> groups)
            : base(groups)
        {
        }

        public MSOSPGroupCollection(int capacity)
            : base(capacity)
        {
        }

        public MSOSPGroupCollection()
        {
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Linear scan that returns the first group whose SpsId equals spsId by ordinal comparison,
        /// or null when none does.
        /// </summary>
        public MSOSPGroup FindSPGroupBySPSId(string spsId)
        {
            foreach (MSOSPGroup group in this)
            {
                if (group.SpsId == spsId)
                {
                    return group;
                }
            }
            return null;
        }

        public MSOSPGroup FindSPGroupByLoginName(string name)
        {
            if (name == null) return null;

            foreach (MSOSPGroup spGroup in this)
            {
                if (spGroup != null)
                {
                    // Compares against GroupName, ignoring case under the invariant culture, so
                    // "owners" finds a group named "Owners"; null entries are skipped.
                    if(string.Compare(spGroup.GroupName, name, true, CultureInfo.InvariantCulture)== 0)
                    {
                        return spGroup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the group cache. Its key prefix must match the one used by
        /// GetGroupCollectionFromSite.
        /// </summary>
        public static void ClearSiteGroupsCache(string siteUrl)
        {
            try
            {
                CacheManager cacheManager = CacheFactory.GetCacheManager();
                // This key format must stay identical to the one in GetGroupCollectionFromSite.
                // Lower-casing lets URLs that differ only in case share one entry. A null siteUrl
                // throws here, and the catch absorbs it silently.
                string key = string.Format("MSOSPGroup-{0}", siteUrl.ToLowerInvariant());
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

        public static MSOSPGroupCollection GetGroupCollectionFromSite(string siteUrl)
        {
            CacheManager cacheManager = CacheFactory.GetCacheManager();
            // The key is built before the try block, so a null siteUrl throws
            // NullReferenceException straight to the caller, without the logging below.
            string key = string.Format("MSOSPGroup-{0}", siteUrl.ToLowerInvariant());
            try
            {
                if (cacheManager.Contains(key))
                {
                    // A cache hit skips the service call and the logging. The 'as' cast yields
                    // null if something other than an MSOSPGroupCollection is stored under this
                    // key.
                    return cacheManager.GetData(key) as MSOSPGroupCollection;
                }

                Log.WriteLine("SPRemoteHandler", "Retrieving all Groups from Site Collection '{0}'", siteUrl);
                MSOSPGroupCollection grpCol = new MSOSPGroupCollection();
                XmlNode groupNodes;
                using (Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup userGroupWs = new Talnelio.Common.SPWebServicesHelper.SPS2003UserGroupWs.UserGroup(siteUrl, true))
                {
                    groupNodes = userGroupWs.GetGroupCollectionFromSite();
                }

                foreach (XmlNode groupNode in groupNodes.FirstChild.ChildNodes)
                {
                    MSOSPGroup grp = MSOSPGroup.BuildSPGroupFromXml(groupNode);

                    grpCol.Add(grp);
                }

                Log.WriteLine(LogLevel.Info, "SPRemoteHandler", "Found '{0}' User(s)", grpCol.Count);

                // The five-minute sliding expiration keeps the entry alive as long as it is read
                // at least every five minutes. The null refresh action means that expiry simply
                // drops the entry.
                cacheManager.Add(key, grpCol,
                                 CacheItemPriority.Normal,
                                 null,
                                 new SlidingTime(TimeSpan.FromMinutes(5)));
                return grpCol;
            }
            catch (Exception ex)
            {
                Log.WriteLine(SPSRemoteUtils.MANAGERLOG, "Error Reading Group List from Site Collection '{0}'. Check User's Permission on the Web Application. \r\n(Central Administration > Application Management > Policy for Web Application)", siteUrl);
                // Failures from the service call and from parsing the XML are logged here and then
                // surface as the exception that TalnelioException.CreateAndLog returns, not as the
                // original exception.
                throw TalnelioException.CreateAndLog("SPRemoteHandler", ex, "Error getting GroupList from site '{0}'", siteUrl);
            }
        }

        #endregion methods
    }
}
