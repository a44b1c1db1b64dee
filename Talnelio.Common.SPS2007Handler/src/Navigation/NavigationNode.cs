/*
 * Holds a tree of navigation entries in memory. Each NavigationNode carries a title, URL, type
 * string, numeric id, parent id and audience, plus a list of children that AddChildNode fills. The
 * shorter constructors fill the missing values by chaining to the fuller ones, so Id and
 * ParentNodeId default to 0 and Audience defaults to an empty string. Ids and parent ids are
 * stored as given, and nothing here links a child to its parent through them.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
     /// <summary>
     /// Shows each node in the debugger as its title followed by its type in parentheses.
     /// </summary>
     [DebuggerDisplay("{Title} ({NodeType})")]
    public class NavigationNode
    {
        private string nodeUrl;
        public string Url
        {
            get
            {
                return this.nodeUrl;
            }
            set
            {
                this.nodeUrl = value;
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        private string nodeType;
        public string NodeType
        {
            get
            {
                return this.nodeType;
            }
            set
            {
                this.nodeType = value;
            }
        }

        private int parentNodeId;
        public int ParentNodeId
        {
            get
            {
                return this.parentNodeId;
            }
            set
            {
                this.parentNodeId = value;
            }
        }

        private int id;
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        private string audience;
        public string Audience
        {
            get
            {
                return this.audience;
            }
            set
            {
                this.audience = value;
            }
        }

        /// <summary>
        /// Created with each node, so it is an empty list rather than null until children are added
        /// or the field is replaced.
        /// </summary>
        public NavigationNodeCollections ChildNodes = new NavigationNodeCollections();

        /// <summary>
        /// Passes an empty type string, so the node also ends with Id 0, ParentNodeId 0 and an
        /// empty Audience.
        /// </summary>
        public NavigationNode(string title, string url)
            : this(title, url, string.Empty)
        {
        }

        /// <summary>
        /// Chains to the five-argument constructor with 0 for both ids, then sets title, URL and
        /// type again to the same values.
        /// </summary>
        public NavigationNode(string title, string url, string nodeType) : this(title,url,nodeType,0,0)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;

        }

        /// <summary>
        /// The chained call receives 0 for both ids, and this body then overwrites them, so the
        /// passed id and parentNodeId are kept while Audience stays empty.
        /// </summary>
        public NavigationNode(string title, string url, string nodeType, int id, int parentNodeId) : this(title, url, nodeType,0,0,string.Empty)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.Id = id;
            this.ParentNodeId = parentNodeId;
        }

        public NavigationNode(string title, string url, string nodeType, int id, int parentNodeId, string audience)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.Id = id;
            this.ParentNodeId = parentNodeId;
            this.Audience = audience;
        }

        /// <summary>
        /// Appends without checking for null or duplicates, and does not set the child's
        /// ParentNodeId.
        /// </summary>
        public void AddChildNode(NavigationNode node)
        {
            ChildNodes.Add(node);
        }

    }

    /// <summary>
    /// A plain list of nodes that adds nothing beyond a parameterless constructor.
    /// </summary>
    public class NavigationNodeCollections : List<NavigationNode>
    {
        public NavigationNodeCollections()
        {

        }
    }
}
