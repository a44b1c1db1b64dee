/*
 * Read-only view of a recently opened project; OpenedAt is text, not a DateTime.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface IRecentProjectItem
    {
        string MachineName { get; }

        string OpenedAt { get; }

        string ProjectId { get; }

        string ProjectName { get; }

        string ProjectPath { get; }
    }
}
