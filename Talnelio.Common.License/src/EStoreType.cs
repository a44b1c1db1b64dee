namespace Talnelio.Common.License
{
    /// <summary>
    /// Where a licensed store stands: migration source or target; the License Service Console
    /// also groups its tables by InfoStore and Network.
    /// </summary>
    public enum EStoreType
    {
        Source,
        Target,
        ContentDB,
        InfoStore,
        Network
    }
}
