/// <summary>
/// Huffman tree nodes that branch on bit 0 or 1 and hold symbols at leaves, a literal and distance
/// tree pair, and a code-plus-length record.
/// </summary>
internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Zero;
    internal HuffmanNode One;

    public HuffmanNode()
    {
    }
}

internal sealed class HuffmanTreePair
{
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;

    public HuffmanTreePair()
    {
    }
}

internal struct HuffmanCode
{
    public int Code;
    public int Length;
}
