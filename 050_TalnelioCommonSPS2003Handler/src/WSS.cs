using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler.Security;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A SharePoint (WSS) site or sub-site, as opposed to a portal Area.
    /// </summary>
    [Serializable]
    public class WSS : Site
    {
        public WSS() : base()
        {
        }

        public WSS(Guid id, string title, string url)
            : base(id, title, url)
        {
        }

        /// <summary>
        /// A sub-site shares the database name, users, root and virtual server IDs of its parent.
        /// </summary>
        public WSS(Site parentSite, Guid id, string title, string url, string description, SPUser owner, string author)
            : base(id, title, url, parentSite.SiteDbName, parentSite.SiteUsers, parentSite.RootSiteId, parentSite.VirtualServerId, description, owner, author)
        {
        }

        public bool OnTopNavigationBar
        {
            get { return OnTopLinkBar; }
            set { OnTopLinkBar = value; }
        }

        public bool OnQuickLaunch
        {
            get { return OnQuicklaunchNav; }
            set { OnQuicklaunchNav = value; }
        }
    }

    [Serializable]
    public class WSSCollection : List<WSS>
    {
        public WSSCollection(IEnumerable<WSS> sites)
            : base(sites)
        {
        }

        public WSSCollection()
        {
        }
    }
}
