using System;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// A site the contents manager has read, passed on by the reader's SiteRead event.
    /// </summary>
    public class ManagerSiteEventArgs : EventArgs
    {
        public ManagerSiteEventArgs(Site site)
        {
            Site = site;
        }

        public Site Site { get; private set; }
    }
}
