// Stand-in for SharePoint Online's tenant: the site collections a ClientContext can open, kept in
// memory for the process. No server and no sign-in: a site collection exists once it is created here
// (or through Tenant.CreateSite).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public static class StandInTenant
    {
        private static readonly List<Site> Sites = new List<Site>();
        private static readonly object SyncRoot = new object();

        /// <summary>Creates (or returns) the site collection at the absolute URL, with its root web and the lists every team site has.</summary>
        public static Site CreateSiteCollection(string url, string title, uint lcid = 1033, string template = "STS#0")
        {
            lock (SyncRoot)
            {
                var existing = Sites.FirstOrDefault(s => string.Equals(s.Url, url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                if (existing != null) return existing;
                var site = new Site(url.TrimEnd('/'));
                site.RootWeb = new Web(site, null, site.Url, title, lcid, template);
                Sites.Add(site);
                return site;
            }
        }

        public static IList<Site> SiteCollections { get { lock (SyncRoot) return Sites.ToList(); } }

        public static void Clear()
        {
            lock (SyncRoot) Sites.Clear();
        }

        /// <summary>The site collection whose URL is the longest prefix of the given URL.</summary>
        internal static Site FindSite(string url)
        {
            var target = Normalize(url);
            lock (SyncRoot)
            {
                return Sites.Where(s => IsUnder(target, Normalize(s.Url)))
                    .OrderByDescending(s => s.Url.Length).FirstOrDefault();
            }
        }

        internal static string Normalize(string url)
        {
            return Uri.UnescapeDataString(url ?? string.Empty).TrimEnd('/').ToLowerInvariant();
        }

        internal static bool IsUnder(string url, string root)
        {
            return url == root || url.StartsWith(root + "/", StringComparison.Ordinal);
        }

        internal static string ServerRelative(string absoluteUrl)
        {
            var uri = new Uri(absoluteUrl);
            var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
            return path.Length == 0 ? "/" : path;
        }

        internal static string Authority(string absoluteUrl)
        {
            var uri = new Uri(absoluteUrl);
            return uri.Scheme + "://" + uri.Authority;
        }
    }
}
