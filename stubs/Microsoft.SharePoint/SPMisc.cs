// Stand-in for further SharePoint Server object-model types the remote deployer handler uses
// (Microsoft.SharePoint): moderation, lookup fields, web templates, time zones, site
// administration, external security and field links, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPModerationStatusType
    {
        Approved = 0,
        Denied = 1,
        Pending = 2,
        Draft = 3,
        Scheduled = 4
    }

    public partial class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName) : base(fields, "Lookup", fieldName) { }

        public string LookupList { get; set; }
        public Guid LookupWebId { get; set; }
        public string LookupField { get; set; } = "Title";
        public bool AllowMultipleValues { get; set; }
        public bool IsRelationship { get; set; }
    }

    public partial class SPWebTemplate
    {
        public SPWebTemplate(string name, string title)
        {
            Name = name;
            Title = title;
        }

        public string Name { get; private set; }
        public string Title { get; private set; }
        public string Description { get; set; }
        public int ID { get; set; }
        public int Lcid { get; set; } = 1033;
        public bool IsHidden { get; set; }
        public bool IsCustomTemplate { get; set; }
    }

    public class SPWebTemplateCollection : List<SPWebTemplate>
    {
        public SPWebTemplate this[string name] { get { return this.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
    }

    public struct SPSystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    public class SPTimeZoneInformation
    {
        public int Bias { get; set; }
        public int StandardBias { get; set; }
        public int DaylightBias { get; set; }
        public SPSystemTime StandardDate { get; set; }
        public SPSystemTime DaylightDate { get; set; }
    }

    /// <summary>Administrative view of a site collection.</summary>
    public partial class SPSiteAdministration : IDisposable
    {
        private readonly SPSite _site;

        public SPSiteAdministration(string strUrl)
        {
            _site = new SPSite(strUrl);
        }

        public SPSiteAdministration(Guid id)
        {
            _site = new SPSite(id);
        }

        public string Title { get { return _site.RootWeb.Title; } set { _site.RootWeb.Title = value; } }
        public string Description { get { return _site.RootWeb.Description; } set { _site.RootWeb.Description = value; } }
        public string OwnerLoginName { get { return _site.Owner == null ? null : _site.Owner.LoginName; } }
        public string Url { get { return _site.Url; } }
        public SPSite Site { get { return _site; } }
        public void Dispose() { }
    }

    /// <summary>A provider of external security for a web (Microsoft.SharePoint.IExternalSecurityWeb).</summary>
    public interface IExternalSecurityWeb
    {
        void Init(SPSite site, SPWeb web);
        string GetPermission();
        bool GetAnonymousState();
        DateTime GetLastModified();
        ExternalSecurityWebProperty[] GetProperties();
    }

    public class ExternalSecurityWebProperty
    {
        public string PropertyName { get; set; }
        public object PropertyValue { get; set; }
    }

    public class SPFieldLink
    {
        public SPFieldLink(SPField field)
        {
            Id = field.Id;
            Name = field.InternalName;
            DisplayName = field.Title;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public bool Hidden { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class SPFieldLinkCollection : IEnumerable<SPFieldLink>
    {
        private readonly List<SPFieldLink> _links = new List<SPFieldLink>();

        public int Count { get { return _links.Count; } }
        public SPFieldLink this[int index] { get { return _links[index]; } }
        public SPFieldLink this[Guid id] { get { return _links.FirstOrDefault(l => l.Id == id); } }
        public SPFieldLink this[string name] { get { return _links.FirstOrDefault(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
        public void Add(SPFieldLink fieldLink) { if (this[fieldLink.Id] == null) _links.Add(fieldLink); }
        public void Delete(Guid id) { _links.RemoveAll(l => l.Id == id); }
        public void Delete(string name) { _links.RemoveAll(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        public void Reorder(string[] internalNames)
        {
            var ordered = internalNames.Select(n => this[n]).Where(l => l != null).ToList();
            _links.RemoveAll(ordered.Contains);
            _links.InsertRange(0, ordered);
        }

        public IEnumerator<SPFieldLink> GetEnumerator() { return _links.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint.Meetings
{
    /// <summary>Meeting workspace helpers (Microsoft.SharePoint.Meetings.SPMeeting).</summary>
    public class SPMeeting
    {
        public static bool IsMeetingWorkspaceWeb(SPWeb web)
        {
            return web.WebTemplate != null && web.WebTemplate.StartsWith("MPS", StringComparison.OrdinalIgnoreCase);
        }

        public static SPMeeting GetMeetingInformation(SPWeb web)
        {
            return new SPMeeting();
        }

        public int InstanceId { get; set; }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public partial class SPWorkflow
    {
        public Guid InstanceId { get; } = Guid.NewGuid();
        public bool IsCompleted { get; set; }
        public Guid AssociationId { get; set; }
    }

    public class SPWorkflowCollection : List<SPWorkflow>
    {
    }

    public class SPWorkflowManager
    {
        public static void CancelWorkflow(SPWorkflow workflow)
        {
            workflow.IsCompleted = true;
        }
    }
}
