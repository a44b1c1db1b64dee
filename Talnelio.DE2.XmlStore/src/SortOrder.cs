/*
 * Sort direction values; Unknown is the first member and so the default.
 */
namespace Talnelio.DE2.XmlStore
{
    public enum SortOrder
    {
        Unknown,
        Ascending,
        Descending
    };
}
