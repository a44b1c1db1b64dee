// Stand-in for SharePoint Online's client object model: the utilities, taxonomy, publishing and
// tenant-administration members the project's code uses, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum PrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    public enum DateTimeFormat { DateTime = 0, DateOnly = 1, TimeOnly = 2, ISO8601 = 3, MonthDayOnly = 4, MonthYearOnly = 5, LongDate = 6, UnknownFormat = 7 }

    public static class Utility
    {
        /// <summary>Formats a date the way a web of the given locale shows it.</summary>
        public static ClientResult<string> FormatDateTime(ClientRuntimeContext context, Web web, DateTime datetime, DateTimeFormat format)
        {
            var culture = new CultureInfo((int)web.RegionalSettings.LocaleId);
            string text;
            switch (format)
            {
                case DateTimeFormat.DateOnly: text = datetime.ToString("d", culture); break;
                case DateTimeFormat.TimeOnly: text = datetime.ToString("t", culture); break;
                case DateTimeFormat.ISO8601: text = datetime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture); break;
                case DateTimeFormat.LongDate: text = datetime.ToString("D", culture); break;
                default: text = datetime.ToString("g", culture); break;
            }
            return new ClientResult<string>(text);
        }
    }
}

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        internal static readonly Dictionary<string, TermStore> Stores = new Dictionary<string, TermStore>();
        private readonly TermStore _store;

        private TaxonomySession(TermStore store)
        {
            _store = store;
            TermStores = new TermStoreCollection();
            TermStores.Items.Add(store);
        }

        /// <summary>One term store per tenant (host) of the stand-in.</summary>
        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context)
        {
            var host = new Uri(context.Url).Host.ToLowerInvariant();
            TermStore store;
            lock (Stores)
            {
                if (!Stores.TryGetValue(host, out store)) Stores[host] = store = new TermStore("Taxonomy_" + host);
            }
            return new TaxonomySession(store) { Context = context };
        }

        public TermStoreCollection TermStores { get; private set; }
        public TermStore GetDefaultSiteCollectionTermStore() { return _store; }
        public TermStore GetDefaultKeywordsTermStore() { return _store; }
        public Term GetTerm(Guid termId) { return _store.GetTerm(termId); }
        public TermCollection GetTermsById(Guid[] termIds) { var c = new TermCollection(); c.Items.AddRange(termIds.Select(_store.GetTerm).Where(t => t != null)); return c; }
        public TermSetCollection GetTermSetsByName(string name, int lcid) { var c = new TermSetCollection(); c.Items.AddRange(_store.AllTermSets.Where(s => s.Name == name)); return c; }
    }

    [Serializable]
    public abstract class TaxonomyItem : ClientObject
    {
        public Guid Id { get; internal set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; internal set; }
        public DateTime LastModifiedDate { get; internal set; }
        public void DeleteObject() { }
    }

    [Serializable]
    public class TermStore : TaxonomyItem
    {
        internal TermStore(string name)
        {
            Id = Guid.NewGuid();
            Name = name;
            Groups = new TermGroupCollection();
            DefaultLanguage = 1033;
            var system = CreateGroup("System", Guid.NewGuid());
            KeywordsTermSet = system.CreateTermSet("Keywords", Guid.NewGuid(), 1033);
        }

        public int DefaultLanguage { get; set; }
        public bool IsOnline { get { return true; } }
        public TermGroupCollection Groups { get; private set; }
        public TermSet KeywordsTermSet { get; private set; }
        internal IEnumerable<TermSet> AllTermSets { get { return Groups.SelectMany(g => g.TermSets); } }

        public TermGroup CreateGroup(string name, Guid id)
        {
            var group = new TermGroup(this) { Id = id, Name = name, CreatedDate = DateTime.UtcNow };
            Groups.Items.Add(group);
            return group;
        }

        public TermGroup GetGroup(Guid id) { return Groups.FirstOrDefault(g => g.Id == id); }
        public TermSet GetTermSet(Guid termSetId) { return AllTermSets.FirstOrDefault(s => s.Id == termSetId); }

        public Term GetTerm(Guid termId)
        {
            return AllTermSets.SelectMany(s => s.AllTerms).FirstOrDefault(t => t.Id == termId);
        }

        public TermCollection GetTerms(LabelMatchInformation labelMatchInformation)
        {
            var c = new TermCollection();
            c.Items.AddRange(AllTermSets.SelectMany(s => s.AllTerms).Where(t => string.Equals(t.Name, labelMatchInformation.TermLabel, StringComparison.OrdinalIgnoreCase)));
            return c;
        }

        public void CommitAll() { }
        public void UpdateCache() { }
    }

    [Serializable]
    public class TermStoreCollection : ClientObjectCollection<TermStore>
    {
        public TermStore GetById(Guid id) { return Items.FirstOrDefault(s => s.Id == id) ?? Items.FirstOrDefault(); }
        public TermStore GetByName(string name) { return Items.FirstOrDefault(s => s.Name == name); }
    }

    [Serializable]
    public class TermGroup : TaxonomyItem
    {
        internal TermGroup(TermStore store) { TermStore = store; TermSets = new TermSetCollection(); }
        public TermStore TermStore { get; private set; }
        public TermSetCollection TermSets { get; private set; }
        public bool IsSiteCollectionGroup { get; internal set; }

        public TermSet CreateTermSet(string name, Guid newTermSetId, int lcid)
        {
            if (TermSets.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("A term set with the same name already exists.", "Microsoft.SharePoint.Taxonomy.TermStoreOperationException");
            var set = new TermSet(this) { Id = newTermSetId, Name = name, CreatedDate = DateTime.UtcNow };
            TermSets.Items.Add(set);
            return set;
        }
    }

    [Serializable]
    public class TermGroupCollection : ClientObjectCollection<TermGroup>
    {
        public TermGroup GetById(Guid id) { return Items.FirstOrDefault(g => g.Id == id); }
        public TermGroup GetByName(string name) { return Items.FirstOrDefault(g => g.Name == name); }
    }

    [Serializable]
    public abstract class TermSetItem : TaxonomyItem
    {
        internal TermSetItem() { Terms = new TermCollection(); }
        public TermCollection Terms { get; private set; }
        public bool IsAvailableForTagging { get; set; }
        public string CustomSortOrder { get; set; }

        public Term CreateTerm(string name, int lcid, Guid newTermId)
        {
            if (Terms.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("There is already a term with the same default label and parent term.", "Microsoft.SharePoint.Taxonomy.TermStoreOperationException");
            var set = this as TermSet ?? ((Term)this).TermSet;
            var term = new Term(set, this as Term) { Id = newTermId, Name = name, CreatedDate = DateTime.UtcNow, IsAvailableForTagging = true };
            Terms.Items.Add(term);
            return term;
        }
    }

    [Serializable]
    public class TermSet : TermSetItem
    {
        internal TermSet(TermGroup group) { Group = group; }
        public TermGroup Group { get; private set; }
        public string Description { get; set; }
        public bool IsOpenForTermCreation { get; set; }
        internal IEnumerable<Term> AllTerms { get { return Terms.SelectMany(t => new[] { t }.Concat(t.AllDescendants)); } }
        public Term GetTerm(Guid termId) { return AllTerms.FirstOrDefault(t => t.Id == termId); }
        public TermCollection GetAllTerms() { var c = new TermCollection(); c.Items.AddRange(AllTerms); return c; }
        public TermCollection GetTerms(LabelMatchInformation labelMatchInformation)
        {
            var c = new TermCollection();
            c.Items.AddRange(AllTerms.Where(t => string.Equals(t.Name, labelMatchInformation.TermLabel, StringComparison.OrdinalIgnoreCase)));
            return c;
        }
    }

    [Serializable]
    public class TermSetCollection : ClientObjectCollection<TermSet>
    {
        public TermSet GetById(Guid id) { return Items.FirstOrDefault(s => s.Id == id); }
        public TermSet GetByName(string name) { return Items.FirstOrDefault(s => s.Name == name); }
    }

    [Serializable]
    public class Term : TermSetItem
    {
        internal Term(TermSet set, Term parent) { TermSet = set; Parent = parent; }
        public TermSet TermSet { get; private set; }
        public Term Parent { get; private set; }
        public bool IsRoot { get { return Parent == null; } }
        public bool IsDeprecated { get; internal set; }
        public string Description { get; set; }
        public int TermsCount { get { return Terms.Count; } }
        public string PathOfTerm { get { return Parent == null ? Name : Parent.PathOfTerm + ";" + Name; } }
        internal IEnumerable<Term> AllDescendants { get { return Terms.SelectMany(t => new[] { t }.Concat(t.AllDescendants)); } }
        public ClientResult<string> GetDefaultLabel(int lcid) { return new ClientResult<string>(Name); }
        public TermCollection GetTerms(int pagingLimit) { var c = new TermCollection(); c.Items.AddRange(Terms.Take(pagingLimit)); return c; }
    }

    [Serializable]
    public class TermCollection : ClientObjectCollection<Term>
    {
        public Term GetById(Guid id) { return Items.FirstOrDefault(t => t.Id == id); }
        public Term GetByName(string name) { return Items.FirstOrDefault(t => t.Name == name); }
    }

    public class LabelMatchInformation : ClientValueObject
    {
        public LabelMatchInformation(ClientRuntimeContext context) { }
        public string TermLabel { get; set; }
        public int Lcid { get; set; }
        public bool TrimUnavailable { get; set; }
        public int ResultCollectionSize { get; set; }
        public StringMatchOption StringMatchOption { get; set; }
    }

    public enum StringMatchOption { StartsWith = 0, ExactMatch = 1 }

    /// <summary>A managed-metadata field: the term store and term set come from the schema; values are "Label|TermGuid".</summary>
    [Serializable]
    public class TaxonomyField : FieldLookup
    {
        private static readonly System.Xml.Linq.XNamespace None = System.Xml.Linq.XNamespace.None;

        private string Prop(string name)
        {
            var p = Core.Schema.Descendants("Property").FirstOrDefault(e => (string)e.Element("Name") == name);
            return p == null ? null : (string)p.Element("Value");
        }

        private void SetProp(string name, string value)
        {
            var custom = Core.Schema.Element("Customization");
            if (custom == null) Core.Schema.Add(custom = new System.Xml.Linq.XElement("Customization", new System.Xml.Linq.XElement("ArrayOfProperty")));
            var array = custom.Element("ArrayOfProperty");
            var p = array.Elements("Property").FirstOrDefault(e => (string)e.Element("Name") == name);
            if (p == null) array.Add(p = new System.Xml.Linq.XElement("Property", new System.Xml.Linq.XElement("Name", name), new System.Xml.Linq.XElement("Value")));
            p.SetElementValue("Value", value);
        }

        private Guid GuidProp(string name) { var v = Prop(name); return string.IsNullOrEmpty(v) ? Guid.Empty : new Guid(v); }

        public Guid SspId { get { return GuidProp("SspId"); } set { SetProp("SspId", value.ToString()); } }
        public Guid TermSetId { get { return GuidProp("TermSetId"); } set { SetProp("TermSetId", value.ToString()); } }
        public Guid AnchorId { get { return GuidProp("AnchorId"); } set { SetProp("AnchorId", value.ToString()); } }
        public bool Open { get { return Prop("Open") == "true"; } set { SetProp("Open", value ? "true" : "false"); } }
        public bool CreateValuesInEditForm { get { return Prop("CreateValuesInEditForm") == "true"; } set { SetProp("CreateValuesInEditForm", value ? "true" : "false"); } }
        public bool IsKeyword { get { return InternalName == "TaxKeyword"; } }
        public Guid TextField { get { return Guid.Empty; } }

        public void SetFieldValueByValue(ListItem item, TaxonomyFieldValue taxValue)
        {
            item[InternalName] = taxValue;
        }

        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection taxValueCollection)
        {
            item[InternalName] = taxValueCollection;
        }

        public void SetFieldValueByTerm(ListItem item, Term term, int lcid)
        {
            item[InternalName] = new TaxonomyFieldValue { Label = term.Name, TermGuid = term.Id.ToString(), WssId = -1 };
        }

        public void SetFieldValueByCollection(ListItem item, IEnumerable<Term> terms, int lcid)
        {
            item[InternalName] = new TaxonomyFieldValueCollection(Context, string.Join(";", terms.Select(t => t.Name + "|" + t.Id)), this);
        }

        public ClientResult<string> GetValidatedString(TaxonomyFieldValue value) { return new ClientResult<string>(value.WssId + ";#" + value.Label + "|" + value.TermGuid); }
    }

    [Serializable]
    public class TaxonomyFieldValue : ClientValueObject
    {
        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }
        public override string ToString() { return Label + "|" + TermGuid; }
    }

    /// <summary>Several managed-metadata values, read from "Label|Guid;Label|Guid".</summary>
    [Serializable]
    public class TaxonomyFieldValueCollection : ClientObjectCollection<ClientObject>, IEnumerable<TaxonomyFieldValue>
    {
        private readonly List<TaxonomyFieldValue> _values = new List<TaxonomyFieldValue>();

        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField)
        {
            Context = context;
            PopulateFromLabelGuidPairs(fieldValue);
        }

        public new int Count { get { return _values.Count; } }
        public new TaxonomyFieldValue this[int index] { get { return _values[index]; } }

        public void PopulateFromLabelGuidPairs(string text)
        {
            _values.Clear();
            if (string.IsNullOrEmpty(text)) return;
            foreach (var pair in text.Split(new[] { ";#", ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('|');
                _values.Add(new TaxonomyFieldValue { Label = parts[0], TermGuid = parts.Length > 1 ? parts[1] : Guid.Empty.ToString(), WssId = -1 });
            }
        }

        public new IEnumerator<TaxonomyFieldValue> GetEnumerator() { return _values.GetEnumerator(); }
        public override string ToString() { return string.Join(";", _values.Select(v => v.ToString())); }
    }
}

namespace Microsoft.SharePoint.Client.Publishing
{
    public class PublishingPageInformation
    {
        public string Name { get; set; }
        public ListItem PageLayoutListItem { get; set; }
        public PublishingPage Folder { get; set; }
    }

    [Serializable]
    public class PublishingPage : ClientObject
    {
        public ListItem ListItem { get; internal set; }
    }

    public class PublishingWeb : ClientObject
    {
        private readonly Web _web;
        private PublishingWeb(Web web) { _web = web; }
        public Web Web { get { return _web; } }

        public static PublishingWeb GetPublishingWeb(ClientRuntimeContext context, Web web) { return new PublishingWeb(web) { Context = context }; }

        /// <summary>Adds a page to the web's Pages library (created when the web has none).</summary>
        public PublishingPage AddPublishingPage(PublishingPageInformation pageInformation)
        {
            var pages = _web.Lists.FirstOrDefault(l => l.Title == "Pages") ?? _web.Lists.Add(new ListCreationInformation { Title = "Pages", Url = "Pages", TemplateType = 850 });
            var name = pageInformation.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? pageInformation.Name : pageInformation.Name + ".aspx";
            var file = pages.RootFolder.Files.Add(new FileCreationInformation { Url = name, Content = new byte[0], Overwrite = false });
            if (pageInformation.PageLayoutListItem != null) file.ListItemAllFields["PublishingPageLayout"] = pageInformation.PageLayoutListItem["FileRef"];
            return new PublishingPage { ListItem = file.ListItemAllFields, Context = Context };
        }
    }
}

namespace Microsoft.SharePoint.Client.Publishing.Navigation
{
    public enum StandardNavigationSource { Unknown = 0, InheritFromParentWeb = 1, TaxonomyProvider = 2, PortalProvider = 3 }

    [Serializable]
    public class StandardNavigationSettings : ClientObject
    {
        public StandardNavigationSource Source { get; set; }
        public Guid TermSetId { get; set; }
        public Guid TermStoreId { get; set; }
    }

    public class WebNavigationSettings : ClientObject
    {
        public WebNavigationSettings(ClientRuntimeContext context, Web web)
        {
            Context = context;
            GlobalNavigation = new StandardNavigationSettings { Source = StandardNavigationSource.PortalProvider };
            CurrentNavigation = new StandardNavigationSettings { Source = StandardNavigationSource.PortalProvider };
        }

        public StandardNavigationSettings GlobalNavigation { get; private set; }
        public StandardNavigationSettings CurrentNavigation { get; private set; }
        public bool AddNewPagesToNavigation { get; set; }
        public bool CreateFriendlyUrlsForNewPages { get; set; }
        public void Update(Taxonomy.TaxonomySession taxonomySession) { }
    }
}

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SiteProperties : ClientObject
    {
        public string Url { get; internal set; }
        public string Title { get; internal set; }
        public string Template { get; internal set; }
        public string Status { get; internal set; }
        public uint Lcid { get; internal set; }
        public string Owner { get; internal set; }
        public long StorageUsage { get; internal set; }
    }

    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        public int NextStartIndex { get; internal set; }
    }

    public class SpoOperation : ClientObject
    {
        public bool IsComplete { get { return true; } }
        public int PollingInterval { get { return 0; } }
    }

    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Template { get; set; }
        public uint Lcid { get; set; }
        public long StorageMaximumLevel { get; set; }
        public int TimeZoneId { get; set; }
    }

    /// <summary>The stand-in tenant's administration: lists and creates the site collections kept by StandInTenant.</summary>
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) { Context = context; }

        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePoint(string startIndex, bool includeDetail)
        {
            const int pageSize = 300;
            var start = string.IsNullOrEmpty(startIndex) ? 0 : int.Parse(startIndex, CultureInfo.InvariantCulture);
            var all = StandInTenant.SiteCollections.Where(s => string.Equals(new Uri(s.Url).Host, new Uri(Context.Url).Host.Replace("-admin.", "."), StringComparison.OrdinalIgnoreCase)).ToList();
            var page = new SPOSitePropertiesEnumerable();
            foreach (var site in all.Skip(start).Take(pageSize))
                page.Items.Add(new SiteProperties
                {
                    Url = site.Url, Title = site.RootWeb.Title, Template = site.RootWeb.WebTemplate + "#" + site.RootWeb.Configuration,
                    Status = "Active", Lcid = site.RootWeb.Language, Owner = site.Owner == null ? null : site.Owner.LoginName
                });
            page.NextStartIndex = start + pageSize < all.Count ? start + pageSize : -1;
            return page;
        }

        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            var site = StandInTenant.CreateSiteCollection(siteCreationProperties.Url, siteCreationProperties.Title, siteCreationProperties.Lcid == 0 ? 1033 : siteCreationProperties.Lcid,
                string.IsNullOrEmpty(siteCreationProperties.Template) ? "STS#0" : siteCreationProperties.Template);
            if (!string.IsNullOrEmpty(siteCreationProperties.Owner)) site.Owner = site.RootWeb.EnsureUser(siteCreationProperties.Owner);
            return new SpoOperation { Context = Context };
        }

        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail)
        {
            var site = StandInTenant.FindSite(url);
            if (site == null) throw new ServerException("Cannot get site " + url + ".", "Microsoft.Online.SharePoint.Common.SpoNoSiteException");
            return new SiteProperties { Url = site.Url, Title = site.RootWeb.Title, Template = site.RootWeb.WebTemplate + "#" + site.RootWeb.Configuration, Status = "Active", Lcid = site.RootWeb.Language };
        }
    }
}
