/*
 * Holds a navigation tree in memory: each NavigationNode carries a title, URL, type string,
 * numeric id, parent id and audience, and owns its children in a ChildNodes list. The shorter
 * constructors chain down to the six-argument one, so an omitted id becomes 0 and an omitted type
 * or audience becomes an empty string. Id and ParentNodeId are stored values only; nothing here
 * links them to ChildNodes.
 */
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    [System.Diagnostics.DebuggerDisplay("{Title} ({NodeType})")]
    public class NavigationNode
    {
        public NavigationNode(string title, string url)
            : this(title, url, string.Empty)
        {
        }

        public NavigationNode(string title, string url, string nodeType) : this(title, url, nodeType, 0, 0)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
        }

        /// <summary>
        /// Chains with 0, 0 and an empty audience, then overwrites the ids with the given values,
        /// so only Audience keeps the chained default.
        /// </summary>
        public NavigationNode(string title, string url, string nodeType, int id,int parentNodeId) : this(title, url, nodeType, 0, 0, string.Empty)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.Id = id;
            this.ParentNodeId = parentNodeId;
        }

        /// <summary>
        /// The initializer runs for every constructor through the chain, giving each node its own
        /// empty list.
        /// </summary>
        public NavigationNodeCollections ChildNodes = new NavigationNodeCollections();

        public NavigationNode(string title, string url, string nodeType,int id,int parentNodeId,string audience)
        {
            this.Title = title;
            this.Url = url;
            this.NodeType = nodeType;
            this.Id = id;
            this.ParentNodeId = parentNodeId;
            this.Audience = audience;
        }

        public void AddChildNode(NavigationNode node)
        {
            this.ChildNodes.Add(node);
        }

        private string _Url;
        public string Url { get { return _Url; } set { _Url = value; } }


        private string _Title;
        public string Title { get { return _Title; } set { _Title = value; } }


        private string _NodeType;
        public string NodeType { get { return _NodeType; } set { _NodeType = value; } }


        private int _ParentNodeId;
        public int ParentNodeId { get { return _ParentNodeId; } set { _ParentNodeId = value; } }


        private int _Id;
        public int Id { get { return _Id; } set { _Id = value; } }


        private string _Audience;
        public string Audience { get { return _Audience; } set { _Audience = value; } }
    }

    public class NavigationNodeCollections : List<NavigationNode>
    {

    }
}
