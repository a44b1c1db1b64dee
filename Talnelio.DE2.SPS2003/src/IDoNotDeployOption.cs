namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// The target type of an item's deploy options when the item is not to be deployed ("Do Not
    /// Deploy"); only its type is used, as a marker next to the item types.
    /// </summary>
    public interface IDoNotDeployOption
    {
    }
}
