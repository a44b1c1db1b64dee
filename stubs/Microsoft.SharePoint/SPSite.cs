// Stand-in for SharePoint Server's SPSite (Microsoft.SharePoint): a site collection kept in memory
// inside a web application of the in-memory farm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public partial class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception inner) : base(message, inner) { }
        public int ErrorCode { get; set; }
    }

    public class SPUserToken
    {
        public string LoginName { get; set; }
    }

    /// <summary>A site collection. Opening one by URL finds it in the farm; every SPSite object opened
    /// on the same collection shares the same webs.</summary>
    public partial class SPSite : IDisposable
    {
        private readonly SPSiteData _data;

        internal SPSite(SPWebApplication webApplication, string serverRelativeUrl)
        {
            _data = new SPSiteData { WebApplication = webApplication, ServerRelativeUrl = serverRelativeUrl, Id = Guid.NewGuid() };
            _data.Site = this;
            _data.RootWeb = new SPWeb(this, null, serverRelativeUrl);
        }

        public SPSite(string requestUrl)
        {
            var app = SPFarm.Local.FindWebApplication(requestUrl);
            SPSite site = app == null ? null : app.Sites.Find(requestUrl);
            if (site == null)
                throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            _data = site._data;
        }

        public SPSite(string requestUrl, SPUserToken userToken) : this(requestUrl)
        {
            UserToken = userToken;
        }

        public SPSite(Guid id)
        {
            SPSite site = SPFarm.Local.WebApplications.SelectMany(a => a.Sites).FirstOrDefault(s => s.ID == id);
            if (site == null)
                throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
            _data = site._data;
        }

        public SPSite(Guid id, SPUserToken userToken) : this(id)
        {
            UserToken = userToken;
        }

        private class SPSiteData
        {
            public SPSite Site;
            public SPWebApplication WebApplication;
            public string ServerRelativeUrl;
            public Guid Id;
            public SPWeb RootWeb;
            public SPUser Owner;
            public List<SPWebTemplate> CustomTemplates = new List<SPWebTemplate>();
        }

        public SPUserToken UserToken { get; private set; }
        public SPUserToken SystemAccount { get { return new SPUserToken { LoginName = "SHAREPOINT\\system" }; } }
        public Guid ID { get { return _data.Id; } }
        public Guid Id { get { return _data.Id; } }
        public SPWebApplication WebApplication { get { return _data.WebApplication; } }
        public string ServerRelativeUrl { get { return _data.ServerRelativeUrl; } }
        public string Url { get { return _data.WebApplication.Url.TrimEnd('/') + (_data.ServerRelativeUrl == "/" ? "" : _data.ServerRelativeUrl); } }
        public string HostName { get { return new Uri(_data.WebApplication.Url).Host; } }
        public int Port { get { return new Uri(_data.WebApplication.Url).Port; } }
        public SPUrlZone Zone { get { return SPUrlZone.Default; } }
        public SPWeb RootWeb { get { return _data.RootWeb; } }
        public SPUser Owner { get { return _data.Owner; } set { _data.Owner = value; } }
        public SPUser SecondaryContact { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
        public bool CatchAccessDeniedException { get; set; }
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();
        public SPContentDatabase ContentDatabase { get { return new SPContentDatabase(); } }
        public SPFarm Farm { get { return SPFarm.Local; } }

        /// <summary>Every web of the collection, the root web first.</summary>
        public SPWebCollection AllWebs
        {
            get
            {
                var all = new List<SPWeb>();
                Collect(RootWeb, all);
                return new SPWebCollection(all);
            }
        }

        private static void Collect(SPWeb web, List<SPWeb> all)
        {
            all.Add(web);
            foreach (SPWeb sub in web.Webs)
                Collect(sub, all);
        }

        public SPWeb OpenWeb()
        {
            return RootWeb;
        }

        /// <summary>Opens the web at the given server-relative, site-relative or absolute URL.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            if (strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                strUrl = new Uri(strUrl).AbsolutePath;
            string path = strUrl.StartsWith("/") ? strUrl : (ServerRelativeUrl.TrimEnd('/') + "/" + strUrl);
            path = "/" + path.Trim('/');
            SPWeb best = null;
            foreach (SPWeb web in AllWebs)
            {
                string webPath = web.ServerRelativeUrl;
                if (path.Equals(webPath, StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith(webPath.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                {
                    if (best == null || webPath.Length > best.ServerRelativeUrl.Length)
                        best = web;
                }
            }
            return best ?? RootWeb;
        }

        public SPWeb OpenWeb(string strUrl, bool requireExactUrl)
        {
            SPWeb web = OpenWeb(strUrl);
            string path = strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(strUrl).AbsolutePath : strUrl;
            if (requireExactUrl && !("/" + path.Trim('/')).Equals(web.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                throw new System.IO.FileNotFoundException("No web at " + strUrl);
            return web;
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            SPWeb web = AllWebs.FirstOrDefault(w => w.ID == gWebId);
            if (web == null)
                throw new System.IO.FileNotFoundException("No web with id " + gWebId);
            return web;
        }

        public string MakeFullUrl(string strUrl)
        {
            if (strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return strUrl;
            return _data.WebApplication.Url.TrimEnd('/') + "/" + strUrl.TrimStart('/');
        }

        /// <summary>Custom web templates uploaded to this site collection, for the given language.</summary>
        public SPWebTemplateCollection GetCustomWebTemplates(uint lcid)
        {
            var result = new SPWebTemplateCollection();
            result.AddRange(_data.CustomTemplates.Where(t => t.Lcid == lcid));
            return result;
        }

        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            return GetCustomWebTemplates(lcid);
        }

        public void Delete()
        {
            WebApplication.Sites.Delete(ServerRelativeUrl);
        }

        public void Dispose()
        {
        }

        public void Close()
        {
        }
    }

    public partial class SPContentDatabase
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; } = "WSS_Content";
    }

    public partial class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly List<SPWeb> _webs;

        internal SPWebCollection(List<SPWeb> webs)
        {
            _webs = webs;
        }

        public int Count { get { return _webs.Count; } }
        public SPWeb this[int index] { get { return _webs[index]; } }
        public SPWeb this[Guid id] { get { return _webs.First(w => w.ID == id); } }
        public SPWeb this[string name] { get { return _webs.First(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
        public string[] Names { get { return _webs.Select(w => w.Name).ToArray(); } }

        public IEnumerator<SPWeb> GetEnumerator() { return _webs.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPFeature
    {
        public Guid DefinitionId { get; set; }
        public SPFeatureDefinition Definition { get; set; }
        public SPFeaturePropertyCollection Properties { get; } = new SPFeaturePropertyCollection();
    }

    public partial class SPFeatureDefinition
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public bool Hidden { get; set; }
        public string RootDirectory { get; set; }
    }

    /// <summary>Features activated on a site or web.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> _features = new List<SPFeature>();

        public int Count { get { return _features.Count; } }
        public SPFeature this[Guid featureId] { get { return _features.FirstOrDefault(f => f.DefinitionId == featureId); } }

        public SPFeature Add(Guid featureId) { return Add(featureId, false); }

        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                feature = new SPFeature { DefinitionId = featureId, Definition = new SPFeatureDefinition { Id = featureId } };
                _features.Add(feature);
            }
            return feature;
        }

        public void Remove(Guid featureId) { Remove(featureId, false); }
        public void Remove(Guid featureId, bool force) { _features.RemoveAll(f => f.DefinitionId == featureId); }

        public IEnumerator<SPFeature> GetEnumerator() { return _features.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>String properties of a web or feature (a StringDictionary, keys without case).</summary>
    public class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update() { }
    }
}
