/// <summary>
/// Binary tree node carrying a 16-bit weight and a mark flag.
/// </summary>
internal sealed class Node
{
    internal bool IsMarked;
    internal ushort Weight;
    internal Node Left;
    internal Node Right;
}
