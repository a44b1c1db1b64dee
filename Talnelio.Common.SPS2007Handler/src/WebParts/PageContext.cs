/*
 * Lists the web part zones of a SharePoint page, read from a property of the page file and, when
 * the page lists none, from the same property of its master page. PageContext holds the page file
 * and its web, and Zones builds the list on first read and caches it, so later property changes
 * are not seen. Dispose releases the web and drops both references.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class PageContext : IContext, IDisposable
    {
        private SPWeb web;
        private SPFile file;
        private List<string> zones;
        /// <summary>
        /// Stores the references as given; nothing is read until Zones is first used.
        /// </summary>
        public PageContext(SPFile pageFile, SPWeb web)
        {
            this.file = pageFile;
            this.web = web;
        }

        public SPWeb Web { get { return web; } }

        public SPFile Page { get { return file; } }

        public List<string> Zones
        {
            get
            {
                if (zones == null)
                {
                    zones = new List<string>(GetZones(file));
                    int count = zones.Count;
                    #region getMasterPage
                    // The master page fallback runs only when the page itself yields no zones, and
                    // its zones are appended to that empty list.
                    if (count == 0)
                    {
                        string t = GetMasterPageUrl(file);
                        if (!String.IsNullOrEmpty(t))
                        {
                            SPWeb w = Web;
                            // The master page url is looked up in the site's root web, not in a
                            // subweb.
                            if (!w.IsRootWeb)
                            {
                                w = w.Site.RootWeb;
                            }
                            SPFile fx = w.GetFile(t);
                            zones.AddRange(GetZones(fx));
                        }
                    }
                    #endregion
                }
                return zones;
            }
        }

        private static IEnumerable<string> GetZones(SPFile file)
        {
            if (file.Properties != null && file.Properties.ContainsKey(TalnelioStrings.ItemZones))
            {
                string q = file.Properties[TalnelioStrings.ItemZones] as string;
                if (!String.IsNullOrEmpty(q))
                {
                    return q.Split(StringSplits.Space, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            // A missing or empty property yields an empty sequence rather than null, so Zones can
            // always wrap the result.
            return Collection.EmptyArray<string>.Instance;
        }

        private static String GetMasterPageUrl(SPFile file)
        {
            if (file.Properties.ContainsKey(TalnelioStrings.MasterPageUrl))
            {
                string masterFileUrl = file.Properties[TalnelioStrings.MasterPageUrl] as string;
                if (!String.IsNullOrEmpty(masterFileUrl))
                {
                    // Keeps only the text before the first StringSplits.Comma.
                    return masterFileUrl.Split(StringSplits.Comma)[0];
                }
            }
            return String.Empty;
        }

        public void Dispose()
        {
            // Errors while releasing are swallowed, so Dispose never throws.
            try
            {
                SharePointHelper.DisposeWebAndSite(this.web);
                this.file = null;
                this.web = null;
            }
            catch { }
        }
    }
}
