// Stand-in for SharePoint Server's publishing webs and sites (Microsoft.SharePoint.Publishing):
// publishing state and navigation settings kept in the web's property bag, page layouts read from
// the site's master page gallery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Publishing
{
    public enum NodeTypes
    {
        None,
        Area,
        Page,
        List,
        ListItem,
        PageLayout,
        Heading,
        AuthoredLinkToPage,
        AuthoredLinkToWeb,
        AuthoredLinkPlain,
        Default
    }

    public enum OrderingMethod
    {
        Automatic,
        ManualWithAutomaticPageSorting,
        Manual
    }

    public class PublishingWeb
    {
        /// <summary>Property a web carries once its publishing feature is active.</summary>
        internal const string PublishingActivatedProperty = "__PublishingFeatureActivated";

        private PublishingWeb(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }

        public static bool IsPublishingWeb(SPWeb web)
        {
            return web != null && string.Equals(Convert.ToString(web.AllProperties[PublishingActivatedProperty]), "True", StringComparison.OrdinalIgnoreCase);
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            if (!IsPublishingWeb(web))
                throw new ArgumentException("The web is not a publishing web.");
            return new PublishingWeb(web);
        }

        public bool IncludePagesInNavigation
        {
            get { return GetFlag("__IncludePagesInNavigation", true); }
            set { Web.AllProperties["__IncludePagesInNavigation"] = value.ToString(); }
        }

        public bool IncludeSubSitesInNavigation
        {
            get { return GetFlag("__IncludeSubSitesInNavigation", true); }
            set { Web.AllProperties["__IncludeSubSitesInNavigation"] = value.ToString(); }
        }

        public bool InheritCurrentNavigation
        {
            get { return GetFlag("__InheritCurrentNavigation", false); }
            set { Web.AllProperties["__InheritCurrentNavigation"] = value.ToString(); }
        }

        public OrderingMethod NavigationOrderingMethod
        {
            get
            {
                OrderingMethod m;
                return Enum.TryParse(Convert.ToString(Web.AllProperties["__NavigationOrderingMethod"]), out m) ? m : OrderingMethod.Automatic;
            }
            set { Web.AllProperties["__NavigationOrderingMethod"] = value.ToString(); }
        }

        private bool GetFlag(string key, bool defaultValue)
        {
            bool b;
            return bool.TryParse(Convert.ToString(Web.AllProperties[key]), out b) ? b : defaultValue;
        }

        public void Update() { Web.Update(); }
        public void Close() { }
    }

    public class PageLayout
    {
        internal PageLayout(SPListItem item)
        {
            ListItem = item;
        }

        public SPListItem ListItem { get; private set; }
        public string Name { get { return ListItem.Name; } }
        public string Title { get { return ListItem.Title; } }
        public string ServerRelativeUrl { get { return ListItem.File != null ? ListItem.File.ServerRelativeUrl : "/" + ListItem.Url; } }
    }

    public class PageLayoutCollection : IEnumerable<PageLayout>
    {
        private readonly List<PageLayout> _layouts;

        internal PageLayoutCollection(SPList library, IEnumerable<PageLayout> layouts)
        {
            LayoutsDocumentLibrary = library;
            _layouts = layouts.ToList();
        }

        public SPList LayoutsDocumentLibrary { get; private set; }
        public int Count { get { return _layouts.Count; } }
        public PageLayout this[int index] { get { return _layouts[index]; } }

        public IEnumerator<PageLayout> GetEnumerator() { return _layouts.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PublishingSite
    {
        /// <summary>The publishing infrastructure feature of a site collection.</summary>
        internal static readonly Guid PublishingSiteFeatureId = new Guid("f6924d36-2fa8-4f0b-b16d-06b7250180fa");

        public PublishingSite(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; private set; }

        public static bool IsPublishingSite(SPSite site)
        {
            return site != null && site.Features[PublishingSiteFeatureId] != null;
        }

        /// <summary>The .aspx files of the site's master page gallery.</summary>
        public PageLayoutCollection PageLayouts
        {
            get
            {
                SPList gallery = Site.RootWeb.Lists.TryGetList("Master Page Gallery");
                IEnumerable<PageLayout> layouts = gallery == null ? Enumerable.Empty<PageLayout>()
                    : gallery.Items.Where(i => i.Name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)).Select(i => new PageLayout(i));
                return new PageLayoutCollection(gallery, layouts);
            }
        }

        public PageLayoutCollection GetPageLayouts(bool excludeObsolete)
        {
            return PageLayouts;
        }
    }
}

