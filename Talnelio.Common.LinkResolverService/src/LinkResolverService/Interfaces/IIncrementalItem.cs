/*
 * Read-only view of one incrementally tracked item: its web, list and item IDs plus a unique
 * property name and value.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface IIncrementalItem
    {
        string CreatedDate { get; }

        string ItemID { get; }

        string ListID { get; }

        string ListUrl { get; }

        string UniqueProp { get; }

        string UniquePropVal { get; }

        string WebUrl { get; }
    }
}
