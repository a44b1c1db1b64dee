/*
 * Models one navigation entry as a mutable tree node holding title, URL, type, numeric id, parent
 * id and audience. Its children sit in a list that AddChildNode appends to. The constructors chain
 * from fewest to most arguments, and the shorter ones pass an empty type, zero ids and an empty
 * audience. Each then reassigns the values it was given. DebuggerDisplay shows the title and type
 * in the debugger.
 */
using System.Diagnostics;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    [DebuggerDisplay("{Title} ({NodeType})")]
    public class NavigationNode
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _nodeType;

        public string NodeType
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        public NavigationNode ( string title, string url )
            : this( title, url, string.Empty )
        {}

        public NavigationNode ( string title, string url, string nodeType )
            : this( title, url, nodeType, 0, 0 )
        {
            Title = title;
            Url = url;
            NodeType = nodeType;
        }

        /// <summary>
        /// This chains with zero ids and an empty audience, then its body restores the given id and
        /// parentNodeId. So new NavigationNode("Home", "/") ends with NodeType "", Id 0,
        /// ParentNodeId 0 and Audience "" rather than null.
        /// </summary>
        public NavigationNode ( string title, string url, string nodeType, int id, int parentNodeId )
            : this( title, url, nodeType, 0, 0, string.Empty )
        {
            Title = title;
            Url = url;
            NodeType = nodeType;
            Id = id;
            ParentNodeId = parentNodeId;
        }   

        private int _parentNodeId;

        public int ParentNodeId
        {
            get { return _parentNodeId; }
            set { _parentNodeId = value; }
        }

        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _audience;

        public string Audience
        {
            get { return _audience; }
            set { _audience = value; }
        }

        /// <summary>
        /// Each node starts with its own empty list, so AddChildNode does not meet null unless this
        /// public field is reassigned.
        /// </summary>
        public NavigationNodeCollections ChildNodes = new NavigationNodeCollections();

        public NavigationNode(string title, string url, string nodeType, int id, int parentNodeId, string audience)
        {
            Title = title;
            Url = url;
            NodeType = nodeType;
            Id = id;
            ParentNodeId = parentNodeId;
            Audience = audience;
        }

        /// <summary>
        /// Appends in call order with no duplicate or null check, and does not set the child's
        /// ParentNodeId.
        /// </summary>
        public void AddChildNode ( NavigationNode node )
        {
            this.ChildNodes.Add( node );
        }
    }
}
