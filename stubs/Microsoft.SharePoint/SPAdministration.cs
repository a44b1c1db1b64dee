// Stand-in for SharePoint Server's farm administration (Microsoft.SharePoint.Administration): the
// settings, policies, prefixes, alternate URLs, IIS settings and databases of the in-memory farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole
    {
        Invalid,
        WebFrontEnd,
        Application,
        SingleServer
    }

    public enum SPPrefixType
    {
        ExplicitInclusion,
        WildcardInclusion
    }

    public enum SPPolicyRoleType
    {
        None,
        FullRead,
        FullControl,
        DenyWrite,
        DenyAll
    }

    public enum IdentityType
    {
        LocalService,
        LocalSystem,
        NetworkService,
        SpecificUser
    }

    public partial class SPServer
    {
        public SPServerRole Role { get; set; } = SPServerRole.SingleServer;
        public Version Version { get { return SPFarm.Local.BuildVersion; } }
    }

    public partial class SPFarm
    {
        public Microsoft.SharePoint.SPFeatureDefinitionCollection FeatureDefinitions { get; } = new Microsoft.SharePoint.SPFeatureDefinitionCollection();

        /// <summary>The web application, service or server with the given id.</summary>
        public SPPersistedObject GetObject(Guid id)
        {
            return WebApplications.Cast<SPPersistedObject>().Concat(Services).Concat(Servers).FirstOrDefault(o => o.Id == id);
        }
    }

    public class SPPrefix
    {
        public string Name { get; set; }
        public SPPrefixType PrefixType { get; set; }
    }

    public class SPPrefixCollection : List<SPPrefix>
    {
    }

    public class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone)
        {
            Uri = uri;
            UrlZone = zone;
        }

        public Uri Uri { get; private set; }
        public string IncomingUrl { get { return Uri.ToString(); } }
        public SPUrlZone UrlZone { get; private set; }

        /// <summary>The URL of the current request; the stand-in has none and gives the first web application's.</summary>
        public static Uri ContextUri { get { return new Uri(SPFarm.Local.WebApplications.First().Url); } }
    }

    public class SPAlternateUrlCollection : List<SPAlternateUrl>
    {
        public SPAlternateUrl GetResponseUrl(SPUrlZone urlZone, bool defaultZoneFallback)
        {
            return this.FirstOrDefault(u => u.UrlZone == urlZone) ?? (defaultZoneFallback ? this.FirstOrDefault() : null);
        }
    }

    public class SPIisSettings
    {
        public string ServerComment { get; set; }
        public string MembershipProvider { get; set; }
        public bool AllowAnonymous { get; set; }
    }

    public class SPPolicyRole
    {
        public string Name { get; set; }
        public SPPolicyRoleType Type { get; set; }
    }

    public class SPPolicyRoleBindingCollection : List<SPPolicyRole>
    {
    }

    public class SPPolicy
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public SPPolicyRoleBindingCollection PolicyRoleBindings { get; } = new SPPolicyRoleBindingCollection();
    }

    public class SPPolicyCollection : List<SPPolicy>
    {
    }

    public class SPDatabase : SPPersistedObject
    {
        public string DatabaseConnectionString { get; set; }
    }

    public partial class SPConfigDatabase : SPDatabase
    {
    }

    public class SPApplicationPool : SPPersistedObject
    {
        public IdentityType CurrentIdentityType { get; set; } = IdentityType.NetworkService;
        public string Username { get; set; } = "";
        public bool IsCredentialDeploymentEnabled { get; set; }
        public bool IsCredentialUpdateEnabled { get; set; }
        public long Version { get; set; } = 1;
    }

    public class SPApplicationPoolCollection : List<SPApplicationPool>
    {
    }

    public class SPContentDatabaseCollection : List<Microsoft.SharePoint.SPContentDatabase>
    {
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
    }

    public partial class SPWebService
    {
        public new SPWebApplicationCollection WebApplications
        {
            get { var c = new SPWebApplicationCollection(); c.AddRange(base.WebApplications); return c; }
        }

        public SPApplicationPoolCollection ApplicationPools { get; } = new SPApplicationPoolCollection { new SPApplicationPool { Name = "SharePoint - 80" } };
        public string DefaultServerComment { get; set; } = "SharePoint";
    }

    public partial class SPWebApplication
    {
        public SPAlternateUrlCollection AlternateUrls
        {
            get { return new SPAlternateUrlCollection { new SPAlternateUrl(new Uri(Url), SPUrlZone.Default) }; }
        }

        public SPContentDatabaseCollection ContentDatabases { get; } = new SPContentDatabaseCollection { new Microsoft.SharePoint.SPContentDatabase() };
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; } = new Dictionary<SPUrlZone, SPIisSettings> { { SPUrlZone.Default, new SPIisSettings { ServerComment = "SharePoint - 80" } } };
        public SPPolicyCollection Policies { get; } = new SPPolicyCollection();
        public SPPrefixCollection Prefixes { get; } = new SPPrefixCollection { new SPPrefix { Name = "", PrefixType = SPPrefixType.ExplicitInclusion }, new SPPrefix { Name = "sites", PrefixType = SPPrefixType.WildcardInclusion } };
        public SPWebService WebService { get { return Farm.Services.OfType<SPWebService>().FirstOrDefault(s => s.WebApplications.Any(w => w.Id == Id)); } }
        public SPApplicationPool ApplicationPool { get { return WebService == null ? null : WebService.ApplicationPools.FirstOrDefault(); } }
        public Version Version { get { return SPFarm.Local.BuildVersion; } }
    }

    /// <summary>Farm-wide administration entry point of the 2003-style API.</summary>
    public class SPGlobalAdmin : IDisposable
    {
        public SPConfigDatabase ConfigDatabase { get; } = new SPConfigDatabase { Name = "SharePoint_Config", DatabaseConnectionString = "in-memory" };
        public Uri AdminPortUrl { get { return new Uri(SPFarm.Local.WebApplications.First().Url); } }
        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public partial class SPConfigDatabase
    {
        public string Server { get; set; } = "localhost";
        public string UserName { get; set; } = "";
        public Version Version { get; set; } = new Version(12, 0);
        public bool WindowsAuthentication { get; set; } = true;
    }
}
