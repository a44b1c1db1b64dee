// Stand-in for the parts of SharePoint Server's object model (Microsoft.SharePoint,
// Microsoft.SharePoint.Security, .Administration, .Utilities, .WebPartPages) that the SIS solution's
// feature receivers and web parts call: diagnostics logging, the object-model permission attribute,
// wiki pages, list view and image web parts, list creation with quick launch options, web
// properties and farm administrators. Everything is kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Security
{
    /// <summary>Declares that a member uses the SharePoint object model (checked by code access
    /// security on a real server; the stand-in only records it).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : Attribute
    {
        public SharePointPermissionAttribute(System.Security.Permissions.SecurityAction action) { Action = action; }
        public System.Security.Permissions.SecurityAction Action { get; private set; }
        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        public bool UnsafeSaveOnGet { get; set; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum EventSeverity
    {
        None,
        ErrorCritical,
        Error,
        Warning,
        Information,
        Verbose
    }

    public enum TraceSeverity
    {
        None,
        Unexpected,
        Monitorable,
        High,
        Medium,
        Verbose,
        VerboseEx
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
            TraceSeverity = traceSeverity;
            EventSeverity = eventSeverity;
        }

        public string Name { get; private set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }
    }

    /// <summary>One line of the trace log.</summary>
    public class SPDiagnosticsEntry
    {
        public uint Id { get; set; }
        public string Category { get; set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }
        public string Message { get; set; }
    }

    /// <summary>The farm's trace (ULS) and event log; the stand-in keeps the entries in memory and
    /// passes them to System.Diagnostics.Trace.</summary>
    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService _local = new SPDiagnosticsService();
        private readonly List<SPDiagnosticsEntry> _entries = new List<SPDiagnosticsEntry>();

        public static SPDiagnosticsService Local { get { return _local; } }

        public IList<SPDiagnosticsEntry> Entries { get { lock (_entries) return _entries.ToList(); } }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            Write(id, category, severity, category == null ? EventSeverity.None : category.EventSeverity, output, data);
        }

        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            Write(id, category, category == null ? TraceSeverity.None : category.TraceSeverity, severity, output, data);
        }

        private void Write(uint id, SPDiagnosticsCategory category, TraceSeverity traceSeverity, EventSeverity eventSeverity, string output, object[] data)
        {
            string message = data == null || data.Length == 0 ? output : string.Format(output, data);
            var entry = new SPDiagnosticsEntry { Id = id, Category = category == null ? null : category.Name, TraceSeverity = traceSeverity, EventSeverity = eventSeverity, Message = message };
            lock (_entries)
                _entries.Add(entry);
            System.Diagnostics.Trace.WriteLine(string.Format("{0} {1} {2}: {3}", id, entry.Category, eventSeverity, message));
        }
    }

    public static class SPSiteCollectionExtensions
    {
        /// <summary>Adds a site collection with a secondary contact (SPSiteCollection.Add with eleven arguments).</summary>
        public static SPSite Add(this SPSiteCollection sites, string siteUrl, string title, string description, uint nLCID, string webTemplate,
            string ownerLogin, string ownerName, string ownerEmail, string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail)
        {
            SPSite site = sites.Add(siteUrl, title, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail);
            SPUser contact = site.RootWeb.EnsureUser(secondaryContactLogin);
            contact.Name = secondaryContactName;
            contact.Email = secondaryContactEmail;
            site.SecondaryContact = contact;
            return site;
        }
    }

    public partial class SPFarm
    {
        /// <summary>Logins of the farm administrators.</summary>
        public List<string> Administrators { get; } = new List<string>();

        /// <summary>Whether the user of the current request is a farm administrator.</summary>
        public bool CurrentUserIsAdministrator(bool allowContentApplicationAccess)
        {
            SPContext context = SPContext.Current;
            if (context == null)
                return false;
            string login = context.Web.CurrentUser.LoginName;
            return Administrators.Any(a => a.Equals(login, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPException
    {
        public SPException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public partial class SPListTemplate
    {
        public enum QuickLaunchOptions
        {
            Off,
            On,
            Default
        }
    }

    public partial class SPListCollection
    {
        /// <summary>Adds a list from a feature's template and puts it on the quick launch when asked.</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType, SPListTemplate.QuickLaunchOptions quickLaunchOptions)
        {
            Guid id = Add(title, description, url, featureId, templateType, docTemplateType);
            this[id].OnQuickLaunch = quickLaunchOptions == SPListTemplate.QuickLaunchOptions.On;
            return id;
        }
    }

    public partial class SPWeb
    {
        /// <summary>A value of the web's property bag (AllProperties); null when it is not set.</summary>
        public object GetProperty(object key) { return AllProperties[key]; }
        public void SetProperty(object key, object value) { AllProperties[key] = value; }
    }

    public partial class SPFile
    {
        /// <summary>The file's list item, with the named fields loaded (the stand-in loads them all).</summary>
        public SPListItem GetListItem(params string[] fields)
        {
            return Item;
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public enum SPRedirectFlags
    {
        Default = 0,
        CheckUrl = 1,
        Trusted = 2,
        RelativeToLayoutsPage = 4,
        UseSource = 8,
        DoNotEndResponse = 32,
        Static = 64
    }

    public static partial class SPUtility
    {
        /// <summary>The English texts of the resource keys the callers name.</summary>
        private static readonly Dictionary<string, string> ResourceTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "DocumentsTitle", "Documents" }
        };

        /// <summary>The text of a "$Resources:file,key" reference: the key's English text (the key itself
        /// for one the stand-in doesn't know); any other text is returned as it is.</summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith("$Resources:", StringComparison.OrdinalIgnoreCase))
                return source;
            string reference = source.Substring("$Resources:".Length).TrimEnd(';');
            int comma = reference.IndexOf(',');
            string key = comma < 0 ? reference : reference.Substring(comma + 1);
            string text;
            return ResourceTexts.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>Creates an empty wiki page in the given library at the given URL.</summary>
        public static SPFile CreateNewWikiPage(SPList wikiList, string serverRelativeUrl)
        {
            SPFile page = wikiList.RootFolder.Files.Add(serverRelativeUrl, new byte[0]);
            if (page.Item != null)
                page.Item["WikiField"] = string.Empty;
            return page;
        }

        /// <summary>Sends the browser to another URL: ends the current response with a redirect.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, System.Web.HttpContext context)
        {
            if (context == null)
                return false;
            context.Response.Redirect(url, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>Refuses the request: the stand-in throws the access denied error.</summary>
        public static void HandleAccessDenied(Exception ex)
        {
            throw new UnauthorizedAccessException(ex == null ? "Access denied." : ex.Message, ex);
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text)
        {
            return System.Web.HttpUtility.HtmlEncode(text);
        }

        public static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            return System.Web.HttpUtility.UrlEncode(keyOrValueToEncode);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>Shows one picture.</summary>
    public class ImageWebPart : WebPart
    {
        public string ImageLink { get; set; }
        public string AlternativeText { get; set; }
    }

    /// <summary>The web part manager of a SharePoint page (only its list view factory; Mono's
    /// System.Web has no WebPartManager to derive from).</summary>
    public class SPWebPartManager
    {
        /// <summary>A list view web part showing the list's default view.</summary>
        public static System.Web.UI.WebControls.WebParts.WebPart CreateWebPartFromList(SPList list, bool useDefaultView)
        {
            return new ListViewWebPart { ListName = list.ID.ToString("B").ToUpperInvariant(), Title = list.Title };
        }
    }

    public partial class SPLimitedWebPartManager
    {
        /// <summary>Moves a web part to another zone (at the given index).</summary>
        public void MoveWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            Zones[webPart] = zoneId;
            _parts.Remove(webPart);
            _parts.Insert(Math.Min(zoneIndex, _parts.Count), webPart);
        }
    }
}
