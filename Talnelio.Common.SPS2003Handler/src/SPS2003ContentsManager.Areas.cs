using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The 2003 manager's portal areas, over SharePoint Portal Server 2003's Area web service at the
    /// portal's url (the root of its virtual server): a portal's root site is its home area, whose
    /// sub-sites are its sub-areas; an area's id is its web's.
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        /// <summary>The url of the portal the site is in: its virtual server's root.</summary>
        private static string PortalUrl(string siteUrl)
        {
            return new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
        }

        /// <summary>The root site at the url: the portal's home area when the url is a portal's root, a WSS site otherwise.</summary>
        private Site NewRootSite(string url)
        {
            try
            {
                AreaData home = _areasWs.GetAreaData(url, _areasWs.GetHomeAreaID(url));
                if (string.Equals(home.WebUrl.TrimEnd(StringSplits.Slash), url, StringComparison.OrdinalIgnoreCase))
                    return new Area { Url = url, IsHomeArea = true };
            }
            catch (Exception ex)
            {
                LogWriteLine(LogLevel.Debug, "'{0}' is no portal: {1}", url, ex.Message);
            }
            return new WSS(Guid.Empty, string.Empty, url);
        }

        /// <summary>The area of the Area service's data, below its parent.</summary>
        private static Area AreaFromData(Area parentArea, AreaData data)
        {
            return new Area(parentArea, data.AreaID, data.Title, data.WebUrl.TrimEnd(StringSplits.Slash), data.Description, null, string.Empty) { IsHomeArea = false };
        }

        /// <summary>Writes the area's title and description (the Area service's SetAreaData).</summary>
        private bool WriteAreaData(Area area, string title, string description)
        {
            LogER("Updating area '{0}': title '{1}'", area.Url, title);
            string portal = PortalUrl(area.Url);
            AreaData data = _areasWs.GetAreaData(portal, area.Guid);
            data.Title = title;
            data.Description = description ?? string.Empty;
            _areasWs.SetAreaData(portal, area.Guid, data);
            area.Title = title;
            area.Description = data.Description;
            return true;
        }

        /// <summary>The area's url from its id, at the virtual server of that host name (of the configuration's, else the server's).</summary>
        private string AreaUrl(string serverName, Guid guid)
        {
            VirtualServer virtualServer = (NetworkConfig.VirtualServers ?? (IEnumerable<VirtualServer>)GetVirtualServers(true).Values).First(server => string.Equals(WebUtils.GetHostNameFormFullPath(server.Url), serverName, StringComparison.OrdinalIgnoreCase));
            return _areasWs.GetAreaData(PortalUrl(virtualServer.Url), guid).WebUrl.TrimEnd(StringSplits.Slash);
        }
    }
}
