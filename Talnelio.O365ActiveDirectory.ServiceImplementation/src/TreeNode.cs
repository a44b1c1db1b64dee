/// <summary>
/// Binary tree node with a flag, a 16-bit weight and two children.
/// </summary>
internal sealed class TreeNode {
	internal bool IsFlagged;
	internal ushort Weight;
	internal TreeNode Left;
	internal TreeNode Right;
}
