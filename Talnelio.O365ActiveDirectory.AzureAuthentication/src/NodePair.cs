/// <summary>
/// Plain holder that groups two Node references, First and Second.
/// </summary>
internal sealed class NodePair
{
    internal Node First;
    internal Node Second;
}
