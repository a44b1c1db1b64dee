// Stand-in for SharePoint Server's publishing navigation (Microsoft.SharePoint.Publishing.Navigation):
// a site map of the in-memory webs, their sub-webs and their navigation nodes.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.SharePoint.Publishing.Navigation
{
    [Flags]
    public enum PortalNavigationType
    {
        None = 0,
        Global = 1,
        Current = 2,
        Both = 3
    }

    /// <summary>A node of the publishing site map.</summary>
    public class PortalSiteMapNode : SiteMapNode
    {
        public PortalSiteMapNode(SiteMapProvider provider, string key, string url, string title, NodeTypes type)
            : base(provider, key, url, title)
        {
            Type = type;
        }

        public NodeTypes Type { get; private set; }
        internal SiteMapNodeCollection Children { get; } = new SiteMapNodeCollection();

        public override SiteMapNodeCollection ChildNodes
        {
            get { return Children; }
            set { }
        }

        public override bool HasChildNodes { get { return Children.Count > 0; } }
    }

    /// <summary>The site map node of a web.</summary>
    public class PortalWebSiteMapNode : PortalSiteMapNode
    {
        public PortalWebSiteMapNode(SiteMapProvider provider, SPWeb web)
            : base(provider, web.ServerRelativeUrl, web.ServerRelativeUrl, web.Title, NodeTypes.Area)
        {
            InheritNavigation = Convert.ToString(web.AllProperties["__InheritCurrentNavigation"]) == "True";
        }

        public bool InheritNavigation { get; private set; }
    }

    /// <summary>The site map node of a navigation node; also creates navigation nodes of a publishing type.</summary>
    public class SPNavigationSiteMapNode : PortalSiteMapNode
    {
        public SPNavigationSiteMapNode(SiteMapProvider provider, SPNavigationNode node)
            : base(provider, "nav" + node.Id, node.Url, node.Title, NodeTypes.AuthoredLinkPlain)
        {
            NodeId = node.Id;
        }

        public int NodeId { get; private set; }

        /// <summary>Adds a node of the given publishing type at the end of the collection.</summary>
        public static SPNavigationNode CreateSPNavigationNode(string title, string url, NodeTypes type, SPNavigationNodeCollection parentCollection)
        {
            var node = new SPNavigationNode(title, url, true);
            parentCollection.AddAsLast(node);
            node.Properties["NodeType"] = type.ToString();
            return node;
        }
    }

    /// <summary>Site map over the webs of the in-memory farm.</summary>
    public class PortalSiteMapProvider : SiteMapProvider
    {
        public enum IncludeOption
        {
            Always = 0,
            PerWeb = 1,
            Never = 2
        }

        public static PortalSiteMapProvider WebSiteMapProvider { get; } = new PortalSiteMapProvider();

        public PortalNavigationType NavigationType { get; set; }
        public bool FlattenHeadings { get; set; }
        public bool IncludeAuthoredLinks { get; set; }
        public IncludeOption IncludeSubSites { get; set; }
        public IncludeOption IncludePages { get; set; }

        /// <summary>There is no request, so there is no current node.</summary>
        public override SiteMapNode CurrentNode { get { return null; } }

        /// <summary>The node of the web at the given server-relative URL, with its sub-webs and quick launch nodes as children.</summary>
        public override SiteMapNode FindSiteMapNode(string rawUrl)
        {
            SPWeb web = Microsoft.SharePoint.Administration.SPFarm.Local.WebApplications
                .SelectMany(a => a.Sites).SelectMany(s => s.AllWebs)
                .FirstOrDefault(w => w.ServerRelativeUrl.Equals(rawUrl, StringComparison.OrdinalIgnoreCase));
            if (web == null)
                return null;
            var node = new PortalWebSiteMapNode(this, web);
            if (IncludeSubSites != IncludeOption.Never)
                foreach (SPWeb sub in web.Webs)
                    node.Children.Add(new PortalWebSiteMapNode(this, sub));
            if (IncludeAuthoredLinks)
                foreach (SPNavigationNode nav in NavigationType == PortalNavigationType.Global ? web.Navigation.TopNavigationBar : web.Navigation.QuickLaunch)
                    node.Children.Add(new SPNavigationSiteMapNode(this, nav));
            return node;
        }

        public override SiteMapNodeCollection GetChildNodes(SiteMapNode node) { return node.ChildNodes; }
        public override SiteMapNode GetParentNode(SiteMapNode node) { return null; }
        protected override SiteMapNode GetRootNodeCore() { return null; }
    }
}
