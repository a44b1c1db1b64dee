/// <summary>
/// Tree node types: a ushort split character, a leaf flag and two links.
/// </summary>
internal sealed class Node
{
    internal bool isLeaf;
    internal ushort splitchar;
    internal Node left;
    internal Node right;
}

internal sealed class NodePair
{
    internal Node first;
    internal Node second;
}
