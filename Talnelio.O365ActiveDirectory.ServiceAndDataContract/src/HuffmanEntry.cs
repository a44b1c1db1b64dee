/// <summary>
/// One symbol's Huffman code, as the inflater and DeflateTables use it: code holds the bit pattern,
/// and length says how many of its low bits count (0 for a symbol that is not used).
/// </summary>
internal struct HuffmanEntry
{
    internal int code;
    internal int length;
}
