/*
 * A plain list of NavigationNode, serving as each node's children, with no members added.
 */
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    public class NavigationNodeCollections : List<NavigationNode>
    {}
}
