// Stand-in for SharePoint Server's web-part pages and navigation (Microsoft.SharePoint.WebPartPages,
// Microsoft.SharePoint.Navigation) and utilities (Microsoft.SharePoint.Utilities): web parts of a
// page and navigation nodes of a web kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { Storage = storage; }
        public Storage Storage { get; private set; }
    }

    /// <summary>A SharePoint web part (Microsoft.SharePoint.WebPartPages.WebPart).</summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public string ZoneID { get; set; }
        public int PartOrder { get; set; }
        public string StorageKey { get; set; }
    }

    public class DataFormWebPart : WebPart
    {
        public string DataSourcesString { get; set; }
        public string Xsl { get; set; }
        public string ParameterBindings { get; set; }
    }

    public class MicrosoftSharePointWebPartPagesWebPartException : Exception
    {
        public MicrosoftSharePointWebPartPagesWebPartException(string message) : base(message) { }
    }

    public class SPLimitedWebPartCollection : IEnumerable<System.Web.UI.WebControls.WebParts.WebPart>
    {
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> _parts;

        internal SPLimitedWebPartCollection(List<System.Web.UI.WebControls.WebParts.WebPart> parts) { _parts = parts; }

        public int Count { get { return _parts.Count; } }
        public System.Web.UI.WebControls.WebParts.WebPart this[int index] { get { return _parts[index]; } }
        public System.Web.UI.WebControls.WebParts.WebPart this[Guid storageKey] { get { return _parts.FirstOrDefault(p => p.ID == storageKey.ToString()); } }
        public System.Web.UI.WebControls.WebParts.WebPart this[string id] { get { return _parts.FirstOrDefault(p => p.ID == id); } }

        public IEnumerator<System.Web.UI.WebControls.WebParts.WebPart> GetEnumerator() { return _parts.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The web parts of one page, by zone.</summary>
    public partial class SPLimitedWebPartManager : IDisposable
    {
        private static readonly Dictionary<string, List<System.Web.UI.WebControls.WebParts.WebPart>> Pages = new Dictionary<string, List<System.Web.UI.WebControls.WebParts.WebPart>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<System.Web.UI.WebControls.WebParts.WebPart, string> Zones = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, string>();
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> _parts;

        internal SPLimitedWebPartManager(SPWeb web, string pageUrl)
        {
            Web = web;
            string key = web.ToServerRelative(pageUrl);
            if (!Pages.TryGetValue(key, out _parts))
                Pages[key] = _parts = new List<System.Web.UI.WebControls.WebParts.WebPart>();
        }

        public SPWeb Web { get; private set; }
        public SPLimitedWebPartCollection WebParts { get { return new SPLimitedWebPartCollection(_parts); } }

        public void AddWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            if (string.IsNullOrEmpty(webPart.ID))
                webPart.ID = Guid.NewGuid().ToString();
            Zones[webPart] = zoneId;
            _parts.Add(webPart);
        }

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart) { _parts.Remove(webPart); Zones.Remove(webPart); }
        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart webPart) { }

        public string GetZoneID(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            string zone;
            return Zones.TryGetValue(webPart, out zone) ? zone : null;
        }

        public Guid GetStorageKey(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            Guid key;
            return Guid.TryParse(webPart.ID, out key) ? key : Guid.Empty;
        }

        /// <summary>Writes the web part's type and title as a web-part definition.</summary>
        public void ExportWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, XmlWriter writer)
        {
            writer.WriteStartElement("webPart", "http://schemas.microsoft.com/WebPart/v3");
            writer.WriteStartElement("metaData");
            writer.WriteElementString("type", webPart.GetType().AssemblyQualifiedName);
            writer.WriteEndElement();
            writer.WriteStartElement("data");
            writer.WriteStartElement("properties");
            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", "Title");
            writer.WriteString(webPart.Title);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>Creates a web part of the type the definition names, with its title.</summary>
        public System.Web.UI.WebControls.WebParts.WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            errorMessage = null;
            var doc = new XmlDocument();
            doc.Load(reader);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("wp", "http://schemas.microsoft.com/WebPart/v3");
            string typeName = doc.SelectSingleNode("//wp:type/@name", ns)?.Value ?? doc.SelectSingleNode("//wp:type", ns)?.InnerText;
            Type type = typeName == null ? null : Type.GetType(typeName, false);
            var part = (type != null && typeof(System.Web.UI.WebControls.WebParts.WebPart).IsAssignableFrom(type))
                ? (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(type) : new WebPart();
            part.Title = doc.SelectSingleNode("//wp:property[@name='Title']", ns)?.InnerText;
            return part;
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigationNode
    {
        public SPNavigationNode(string title, string url) : this(title, url, false) { }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
            IsExternal = isExternal;
            Children = new SPNavigationNodeCollection(this);
        }

        private static int _nextId = 1000;

        public int Id { get; internal set; }
        public int ParentId { get { return Parent == null ? 0 : Parent.Id; } }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; private set; }
        public bool IsVisible { get; set; } = true;
        public SPNavigationNode Parent { get; internal set; }
        public SPNavigationNodeCollection Children { get; private set; }
        public Hashtable Properties { get; } = new Hashtable();
        public DateTime LastModified { get; set; } = DateTime.Now;
        public void Update() { }
        public void Delete() { if (Parent != null) Parent.Children.Delete(this); }
        public void MoveToFirst(SPNavigationNodeCollection collection) { collection.Move(this, 0); }
        public void MoveToLast(SPNavigationNodeCollection collection) { collection.Move(this, collection.Count - 1); }
        public void Move(SPNavigationNodeCollection collection, SPNavigationNode previousSibling) { collection.Move(this, collection.IndexOf(previousSibling) + 1); }

        internal static int NextId() { return _nextId++; }
    }

    public class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        private readonly List<SPNavigationNode> _nodes = new List<SPNavigationNode>();
        private readonly SPNavigationNode _parent;

        internal SPNavigationNodeCollection(SPNavigationNode parent) { _parent = parent; }

        public int Count { get { return _nodes.Count; } }
        public SPNavigationNode this[int index] { get { return _nodes[index]; } }
        public SPNavigationNode Parent { get { return _parent; } }

        public SPNavigationNode AddAsFirst(SPNavigationNode node) { return Insert(node, 0); }
        public SPNavigationNode AddAsLast(SPNavigationNode node) { return Insert(node, _nodes.Count); }
        public SPNavigationNode Add(SPNavigationNode node, SPNavigationNode previousNode) { return Insert(node, _nodes.IndexOf(previousNode) + 1); }

        private SPNavigationNode Insert(SPNavigationNode node, int index)
        {
            node.Id = SPNavigationNode.NextId();
            node.Parent = _parent;
            _nodes.Insert(index, node);
            return node;
        }

        internal int IndexOf(SPNavigationNode node) { return _nodes.IndexOf(node); }

        internal void Move(SPNavigationNode node, int index)
        {
            _nodes.Remove(node);
            _nodes.Insert(Math.Max(0, Math.Min(index, _nodes.Count)), node);
        }

        public void Delete(SPNavigationNode node) { _nodes.Remove(node); }

        public IEnumerator<SPNavigationNode> GetEnumerator() { return _nodes.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The navigation of one web: its quick launch and top link bar.</summary>
    public class SPNavigation
    {
        internal SPNavigation(SPWeb web)
        {
            Web = web;
            QuickLaunch = new SPNavigationNodeCollection(null);
            TopNavigationBar = new SPNavigationNodeCollection(null);
        }

        public SPWeb Web { get; private set; }
        public SPNavigationNodeCollection QuickLaunch { get; private set; }
        public SPNavigationNodeCollection TopNavigationBar { get; private set; }
        public bool UseShared { get; set; }

        public SPNavigationNode GetNodeById(int id)
        {
            return Walk(QuickLaunch).Concat(Walk(TopNavigationBar)).FirstOrDefault(n => n.Id == id);
        }

        private static IEnumerable<SPNavigationNode> Walk(SPNavigationNodeCollection nodes)
        {
            foreach (SPNavigationNode n in nodes)
            {
                yield return n;
                foreach (SPNavigationNode c in Walk(n.Children))
                    yield return c;
            }
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtValue)
        {
            return dtValue.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateTime GetServerNow(SPWeb web) { return DateTime.Now; }

        /// <summary>The folder the stand-in treats as the SharePoint setup ("12 hive") folder.</summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePointSetup");
            return string.IsNullOrEmpty(strSubdir) ? root : System.IO.Path.Combine(root, strSubdir);
        }
    }

    public static class SPUrlUtility
    {
        private static readonly char[] Illegal = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };

        public static int IndexOfIllegalCharInUrlLeafName(string strLeafName)
        {
            return strLeafName.IndexOfAny(Illegal);
        }

        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}
