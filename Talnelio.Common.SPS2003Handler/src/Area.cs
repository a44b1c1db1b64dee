/*
 * Represents a portal area as a Site whose root-site status comes from the IsHomeArea flag rather
 * than a fixed value. A child area takes its database name, users, root site id and virtual server
 * id from its parent area.
 */
using System;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class Area : Site
	{
		#region Members
        /// <summary>
        /// Defaults to true, so an area reports itself as a root site until this flag is cleared.
        /// </summary>
        public bool IsHomeArea = true;
		#endregion Members

        #region Constructors
        public Area() : base()
        {

        }

        public Area(Guid areaGuid, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId, Guid virtualServerId, string description, SPUser owner, string author)
            : base(areaGuid, title, url, dbName, siteUsers, rootSiteId, virtualServerId, description, owner, author)
        {
        }

        /// <summary>
        /// A null parentArea throws NullReferenceException while the base arguments are built.
        /// </summary>
        public Area(Area parentArea, Guid areaId, string title, string url, string description, SPUser owner, string author)
            : base(areaId, title, url, parentArea.SiteDbName, parentArea.SiteUsers, parentArea.RootSiteId, parentArea.VirtualServerId, description, owner, author)
        {
            // Cross-site groups are inherited from the parent along with the values passed to the
            // base.
            CrossSiteGroups = parentArea.CrossSiteGroups;
        }
        #endregion //Constructors

        #region Properties

        public override bool IsRootSite
        {
            get { return IsHomeArea; }
        }
        #endregion Properties
	}
}
