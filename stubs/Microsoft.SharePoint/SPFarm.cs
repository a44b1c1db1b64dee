// Stand-in for SharePoint Server's farm administration object model (Microsoft.SharePoint.Administration):
// one in-memory farm with its web applications and their site collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public class SPPersistedObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string DisplayName { get { return Name; } }
        public virtual void Update() { }
        public Hashtable Properties { get; } = new Hashtable();
    }

    /// <summary>The farm: its servers, its services and, through them, its web applications.</summary>
    public partial class SPFarm : SPPersistedObject
    {
        private static SPFarm _local;

        /// <summary>The farm of this machine, made on first use with one web application at http://localhost.</summary>
        public static SPFarm Local
        {
            get
            {
                if (_local == null)
                {
                    var farm = new SPFarm { Name = "Farm" };
                    var service = new SPWebService { Name = "WSS_Web", Farm = farm };
                    farm.Services.Add(service);
                    farm.Servers.Add(new SPServer { Name = Environment.MachineName, Address = "localhost", Farm = farm });
                    var app = new SPWebApplication { Name = "SharePoint - 80", Farm = farm, Url = "http://localhost/" };
                    ((SPService)service).WebApplications.Add(app);
                    _local = farm;
                    app.Sites.Add("/", "Home", "Home site", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
                }
                return _local;
            }
            set { _local = value; }
        }

        public SPServiceCollection Services { get; } = new SPServiceCollection();
        public List<SPServer> Servers { get; } = new List<SPServer>();
        public Version BuildVersion { get; set; } = new Version(12, 0, 0, 6219);

        /// <summary>Every web application of every service.</summary>
        public IEnumerable<SPWebApplication> WebApplications
        {
            get { return Services.SelectMany(s => s.WebApplications); }
        }

        /// <summary>The web application whose URL starts the given URL (longest match).</summary>
        public SPWebApplication FindWebApplication(string url)
        {
            return WebApplications
                .Where(a => url.StartsWith(a.Url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(a => a.Url.Length)
                .FirstOrDefault();
        }
    }

    public class SPServiceCollection : List<SPService>
    {
        /// <summary>The service of the given type (and name, when one is given).</summary>
        public T GetValue<T>(string name) where T : SPService
        {
            return this.OfType<T>().FirstOrDefault(s => string.IsNullOrEmpty(name) || s.Name == name);
        }

        public T GetValue<T>() where T : SPService
        {
            return GetValue<T>(null);
        }
    }

    public partial class SPServer : SPPersistedObject
    {
        public string Address { get; set; }
        public SPFarm Farm { get; set; }
        public static SPServer Local { get { return SPFarm.Local.Servers.FirstOrDefault(); } }
    }

    public class SPService : SPPersistedObject
    {
        public SPFarm Farm { get; set; }
        public List<SPWebApplication> WebApplications { get; } = new List<SPWebApplication>();
    }

    public partial class SPWebService : SPService
    {
        public static SPWebService ContentService
        {
            get { return SPFarm.Local.Services.OfType<SPWebService>().FirstOrDefault(); }
        }

        public static SPWebService AdministrationService
        {
            get { return ContentService; }
        }
    }

    public partial class SPWebApplication : SPPersistedObject
    {
        public SPWebApplication()
        {
            Sites = new SPSiteCollection(this);
        }

        public SPFarm Farm { get; set; }
        public string Url { get; set; }
        public SPSiteCollection Sites { get; protected set; }
        public bool RecycleBinEnabled { get; set; } = true;
        public long MaximumFileSize { get; set; } = 50;
        public Collection<string> BlockedFileExtensions { get; } = new Collection<string>();

        public static SPWebApplication Lookup(Uri requestUri)
        {
            return SPFarm.Local.FindWebApplication(requestUri.ToString());
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return new Uri(Url);
        }
    }

    public class Collection<T> : List<T>
    {
    }

    /// <summary>The central administration web application; it shows the sites of the farm's first web application.</summary>
    public partial class SPAdministrationWebApplication : SPWebApplication
    {
        public static SPAdministrationWebApplication Local
        {
            get
            {
                var app = SPFarm.Local.WebApplications.FirstOrDefault();
                if (app == null)
                    return null;
                var admin = new SPAdministrationWebApplication { Id = app.Id, Name = app.Name, Farm = app.Farm, Url = app.Url };
                admin.Sites = app.Sites;
                return admin;
            }
        }
    }

    /// <summary>The site collections of one web application.</summary>
    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly List<SPSite> _sites = new List<SPSite>();

        public SPSiteCollection(SPWebApplication webApplication)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }
        public int Count { get { return _sites.Count; } }

        /// <summary>Server-relative URLs of the site collections.</summary>
        public string[] Names
        {
            get { return _sites.Select(s => s.ServerRelativeUrl).ToArray(); }
        }

        public SPSite this[int index] { get { return _sites[index]; } }

        public SPSite this[string url]
        {
            get { return Find(url) ?? throw new ArgumentException("No site collection at " + url); }
        }

        internal SPSite Find(string url)
        {
            string path = url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(url).AbsolutePath : url;
            path = "/" + path.Trim('/');
            return _sites
                .Where(s => path.Equals(s.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                         || path.StartsWith(s.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s.ServerRelativeUrl.Length)
                .FirstOrDefault();
        }

        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate,
            string ownerLogin, string ownerName, string ownerEmail)
        {
            string path = siteUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(siteUrl).AbsolutePath : siteUrl;
            path = "/" + path.Trim('/');
            if (_sites.Any(s => s.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A site collection already exists at " + path);
            var site = new SPSite(WebApplication, path);
            var root = site.RootWeb;
            root.ProvisionTemplateLists(webTemplate);
            root.Title = title;
            root.Description = description;
            root.Language = nLCID;
            SPUser owner = root.EnsureUser(ownerLogin);
            owner.Name = ownerName;
            owner.Email = ownerEmail;
            owner.IsSiteAdmin = true;
            site.Owner = owner;
            _sites.Add(site);
            return site;
        }

        public void Delete(string url)
        {
            var site = Find(url);
            if (site != null)
                _sites.Remove(site);
        }

        public IEnumerator<SPSite> GetEnumerator() { return _sites.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
