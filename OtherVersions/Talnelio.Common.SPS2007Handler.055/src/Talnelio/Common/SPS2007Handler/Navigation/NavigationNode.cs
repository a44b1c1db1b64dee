/*
 * Holds an in-memory tree of navigation nodes. Each node carries a title, URL, type, numeric id,
 * parent id and audience, plus a list of child nodes. The shorter constructors chain to the
 * six-argument one and fill the missing values with empty strings or zero. A separate settings
 * class holds the option to override existing navigation.
 */
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Administration;


namespace Talnelio.Common.SPS2007Handler.Navigation
{
    // instance of one navigation node
    [System.Diagnostics.DebuggerDisplay("{Title} ({NodeType})")]
    public class NavigationNode
    {
        private string url;
        private string title;
        private string nodeType;

        /// <summary>
        /// For example, new NavigationNode("Home", "/") ends with NodeType "", Id 0, ParentNodeId 0
        /// and Audience "".
        /// </summary>
        public NavigationNode(string title, string url) : this(title, url, string.Empty)
        { }

        public NavigationNode(string title, string url, string nodeType) : this(title, url, nodeType, 0, 0)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
        }

        /// <summary>
        /// The chained call passes 0, 0 and an empty audience, and its body runs first. This body
        /// then overwrites Id and ParentNodeId with the real values, so only Audience keeps the
        /// chained default.
        /// </summary>
        public NavigationNode(string title, string url, string nodeType, int id, int parentNodeId) : this(title, url, nodeType, 0, 0, string.Empty)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.Id = id;
            this.ParentNodeId = parentNodeId;
        }

        private int parentNodeId;
        private int id;

        /// <summary>
        /// Each instance starts with its own empty list, so ChildNodes is non-null unless a caller
        /// reassigns this public field.
        /// </summary>
        public NavigationNodeCollections ChildNodes = new NavigationNodeCollections();

        public NavigationNode(string title, string url, string nodeType, int id, int parentNodeId, string audience)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.ParentNodeId = parentNodeId;
            this.Id = id;
            this.Audience = audience;
        }
        /// <summary>
        /// Appends without a duplicate check and does not set the child's ParentNodeId; callers
        /// keep the ids consistent.
        /// </summary>
        public void AddChildNode(NavigationNode node)
        {
            this.ChildNodes.Add(node);
        }

        public string Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public string NodeType
        {
            get { return this.nodeType; }
            set { this.nodeType = value; }
        }

        public int ParentNodeId
        {
            get { return this.parentNodeId; }
            set { this.parentNodeId = value; }
        }

        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private string audience;

        public string Audience
        {
            get { return this.audience; }
            set { this.audience = value; }
        }

    }
    public class NavigationNodeCollections:List<NavigationNode>
    {

    }


    public sealed class NavigationMigratorSettings
    {
        /// <summary>
        /// set to true if the destination navigation will be overwritten
        /// </summary>
        private bool overrideExisting;
        /// <summary>
        /// Defaults to false when the settings object is created.
        /// </summary>
        public bool OverrideExisting { get { return this.overrideExisting; } set { this.overrideExisting = value; } }

    }


 
}
