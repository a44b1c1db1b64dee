// Stand-in for SharePoint Online's tenant: the site collections a ClientContext can open. No server
// and no sign-in: a site collection exists once it is created here (or through Tenant.CreateSite), or
// once the environment variable SPO_STANDIN_SITES (else the appSetting "SharePointOnline.StandInSites")
// names its URL (several separated by ';'). Where the variable SPO_STANDIN_TENANT (else the setting
// "SharePointOnline.StandInTenant") names a folder (the tenant is its file
// tenant.bin) or a file, relative to the program's folder or absolute, the tenant is kept there and
// shared by every process that uses the stand-in: read when a context opens, written when a change
// is executed (ExecuteQuery) or a site collection created. Without it the tenant is kept in memory
// for the process.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Microsoft.SharePoint.Client
{
    public static class StandInTenant
    {
        public const string TenantSetting = "SharePointOnline.StandInTenant", TenantVariable = "SPO_STANDIN_TENANT";
        public const string SitesSetting = "SharePointOnline.StandInSites", SitesVariable = "SPO_STANDIN_SITES";
        private static readonly List<Site> Sites = new List<Site>();
        private static readonly object SyncRoot = new object();
        // The version of the tenant file this process last read or wrote, and the hash of that tenant.
        private static Guid _version;
        private static byte[] _hash;

        /// <summary>Creates (or returns) the site collection at the absolute URL, with its root web and the lists every team site has.</summary>
        public static Site CreateSiteCollection(string url, string title, uint lcid = 1033, string template = "STS#0")
        {
            lock (SyncRoot)
            {
                Refresh();
                var site = Add(url, title, lcid, template);
                Save();
                return site;
            }
        }

        private static Site Add(string url, string title, uint lcid, string template)
        {
            var existing = Sites.FirstOrDefault(s => string.Equals(s.Url, url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (existing != null) return existing;
            var site = new Site(url.TrimEnd('/'));
            site.RootWeb = new Web(site, null, site.Url, title, lcid, template);
            Sites.Add(site);
            return site;
        }

        private static string Setting(string setting, string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? ConfigurationManager.AppSettings[setting] : value;
        }

        internal static string TenantFile()
        {
            var path = Setting(TenantSetting, TenantVariable);
            if (string.IsNullOrEmpty(path)) return null;
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!Directory.Exists(path) && Path.HasExtension(path)) return path;
            Directory.CreateDirectory(path);
            return Path.Combine(path, "tenant.bin");
        }

        /// <summary>What the tenant file holds: the site collections, the term stores, the last principal ids and the migration jobs.</summary>
        private static object[] State { get { return new object[] { Sites, TaxonomySession.Stores, PrincipalIds.Last, SiteMigrationExtensions.Jobs }; } }

        private static void Fill<T>(ICollection<T> target, object items)
        {
            lock (target)
            {
                target.Clear();
                foreach (var item in (IEnumerable<T>)items) target.Add(item);
            }
        }

        /// <summary>When a context opens: the tenant as another process last wrote it, and the site collections the setting names.</summary>
        internal static void Refresh()
        {
            lock (SyncRoot)
            {
                var file = TenantFile();
                if (file != null && System.IO.File.Exists(file))
                    using (var reader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        var version = new Guid(reader.ReadBytes(16));
                        if (version != _version)
                        {
                            var payload = reader.ReadBytes((int)reader.BaseStream.Length - 16);
                            var state = (object[])new BinaryFormatter().Deserialize(new MemoryStream(payload));
                            Fill(Sites, state[0]);
                            Fill(TaxonomySession.Stores, state[1]);
                            Fill(PrincipalIds.Last, state[2]);
                            Fill(SiteMigrationExtensions.Jobs, state[3]);
                            _version = version;
                            _hash = MD5.Create().ComputeHash(payload);
                        }
                    }
                var named = (Setting(SitesSetting, SitesVariable) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(u => u.Trim()).Where(u => u.Length > 0 && !Sites.Any(s => Normalize(s.Url) == Normalize(u))).ToList();
                foreach (var url in named)
                    Add(url, new Uri(url).Segments.Last().Trim('/'), 1033, "STS#0");
                if (named.Count > 0) Save();
            }
        }

        /// <summary>
        /// When a change is executed: the tenant is written where the setting points, if this process
        /// changed it. The new file takes the old one's place at once, so no reader sees half of it.
        /// </summary>
        internal static void Save()
        {
            lock (SyncRoot)
            {
                var file = TenantFile();
                if (file == null) return;
                var payload = new MemoryStream();
                new BinaryFormatter().Serialize(payload, State);
                var hash = MD5.Create().ComputeHash(payload.ToArray());
                if (_hash != null && Enumerable.SequenceEqual(hash, _hash)) return;
                var version = Guid.NewGuid();
                var temp = file + "." + version.ToString("N");
                using (var stream = System.IO.File.Create(temp))
                {
                    stream.Write(version.ToByteArray(), 0, 16);
                    payload.WriteTo(stream);
                }
                try { System.IO.File.Replace(temp, file, null); }
                catch (FileNotFoundException) { System.IO.File.Move(temp, file); }
                _version = version;
                _hash = hash;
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
