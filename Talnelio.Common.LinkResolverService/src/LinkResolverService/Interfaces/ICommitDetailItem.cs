/*
 * Read-only view of one commit's summary: who committed it, the source and target ECM, start and
 * end times, and its item, folder, permission and property counts. Every value except CommitId is
 * a string, so counts and times arrive as text and any parsing is left to the caller.
 */
namespace Talnelio.Common.LinkResolverService.Interfaces
{
    public interface ICommitDetailItem
    {
        string AverageMetadata { get; }
        
        string CommitedUser { get; }
        
        int CommitId { get; }
        
        string CreatedPropertyCount { get; }
        
        string EndAt { get; }
        
        string FailedFolderCount { get; }
        
        string FailedItemCount { get; }
        
        string FolderCount { get; }
        
        string ItemCount { get; }
        
        string ItemCountWithInheritedPermission { get; }

        string ItemCountWithUniquePermission { get; }
  
        string ProjectName { get; }

        string Size { get; }
     
        string SourceECM { get; }

        string StartAt { get; }

        string SuccessItem { get; }

        string TargetECM { get; }

        string ToolUsed { get; }

        string UpdatedPropertyCount { get; }
    }
}
