/*
 * Read-only view of a list's ID, web URL and unique property name.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface IListInfoItem
    {
        string ListID { get; }
        
        string UniqueProp { get; }

        string WebUrl { get; }
    }
}
