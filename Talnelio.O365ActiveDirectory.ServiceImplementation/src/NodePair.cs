/// <summary>
/// Groups two TreeNode references into one object, with no constructor or checks.
/// </summary>
internal sealed class NodePair {
    internal TreeNode First;
    internal TreeNode Second;
}
