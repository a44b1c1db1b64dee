/// <summary>
/// Root pair a block decodes with: literal/length symbols and distance codes.
/// </summary>
internal sealed class HuffmanTrees
{
	internal HuffmanNode LiteralTree;
	internal HuffmanNode DistanceTree;
}
