using System.Collections.Generic;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ADGuiManager
    {
        /// <summary>
        /// This will be added to the domain name if a cached domain
        /// has to be used.
        /// </summary>
        public const string CachedString = " (Cached)";
        private readonly Dictionary<string, TreeNode> _nodesAdded = new Dictionary<string, TreeNode>();

        public TreeNode GetNode(ADData data)
        {
            TreeNode node = new TreeNode();

            node.Text = data.Name;
            node.Tag = data;

            try
            {
                // A missing "name" property throws here. That error, like any file error, is
                // swallowed and leaves the node unmarked.
                string cacheFileName = data["name"].ToUpper();

                if (global::System.IO.File.Exists(global::System.IO.Path.Combine(Talnelio.Common.Utils.GetADCachePath(), "ADCache_" + cacheFileName)))
                {
                    //Mark the name of the domain and indicate that a cached domain will returned
                    node.ForeColor = global::System.Drawing.Color.Red;
                    node.Text += CachedString;
                }

            }
            catch { }
            
            // The placeholder child makes the node show as expandable.
            TreeNode dummyNode = new TreeNode("dummy");

            node.Nodes.Add(dummyNode);

            // Keyed by display text, so a cached domain is stored under its name plus
            // CachedString. A repeat returns the first node stored and discards the one just
            // built.
            if (!_nodesAdded.ContainsKey(node.Text))
            {
                _nodesAdded.Add(node.Text, node);

                return node;
            }
            return _nodesAdded[node.Text];
        }

        internal bool NodeExists(string nodeName)
        {
            // Both forms are checked because the keys include the cached suffix.
            return _nodesAdded.ContainsKey(nodeName) || _nodesAdded.ContainsKey(nodeName + CachedString);
        }
    }
}
