/*
 * Wraps calls to the link resolver and post-migration verification service clients for the
 * dashboard, so that most methods return false, null or an empty list instead of throwing.
 * Recently opened projects are keyed by project file path and tagged with the machine's fully
 * qualified host name. Commit details read from the service are copied into CommitDetails objects,
 * with the committing user trimmed and a Status derived from the failure counts. The verification
 * methods also report through an out flag whether the service call went through.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2007LinkResolver;
using Talnelio.Common;
using System.Net;
using Talnelio.PostMigration.ServiceAndDataContract;
using Talnelio.LinkResolver.Common.HelperClasses;

namespace Talnelio.DE2.SPS2003.Helper_classes.Dashboard
{
    /// <summary>
    /// Dashboard row for one commit. Counts arrive from the service as strings, and Status is set
    /// by GetCommitDetails rather than by the service.
    /// </summary>
    public class CommitDetails
    {
        public int CommitId { get; set; }
        public string ProjectName { get; set; }
        public string ToolUsed { get; set; }
        public string SourceECM { get; set; }
        public string TargetECM { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public string Size { get; set; }
        public string CommitedUser { get; set; }
        public string AverageMetadata { get; set; }
        public string SuccessItem { get; set; }
        public string FailedItemCount { get; set; }
        public string ItemCount { get; set; }
        public string FolderCount { get; set; }
        public string Status { get; set; }
        public string FailedFolderCount { get; set; }
        public string CreatedPropertyCount { get; set; }
        public string UpdatedPropertyCount { get; set; }
        public string ItemCountWithUniquePermission { get; set; }
        public string ItemCountWithInheritedPermission { get; set; }
    }
    public class DashboardHelper
    {
        // To REgister the Recently Opned Project from the SPS.
        static string LogName = "DashboardHelper";

        /// <summary>
        /// The two values GetCommitDetails assigns to Status.
        /// </summary>
        static string statusPending = "Pending";
        static string statusCompleted = "Completed";

        public static bool RegisterRecentlyOpenedProject(Guid ProjectId, string ProjectFilePath)
        {
            try
            {
                // ProjectName is the text after the last backslash, so C:\Projects\Demo.tde gives
                // Demo.tde; a path with no backslash is kept whole because LastIndexOf returns -1.
                // Any exception, including a failed host name lookup, becomes false.
                return Talnelio.Common.LinkResolverServiceClient.RegisterRecentlyOpenedProject(
                    new DashboardDetailsInfo()
                    {
                        ProjectId = ProjectId.ToString(),
                        ProjectName = ProjectFilePath.Substring(ProjectFilePath.LastIndexOf('\\') + 1),
                        ProjectPath = ProjectFilePath,
                        OpenedAt = DateTime.Now,
                        MachineName = GetFullPCName()
                    });
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool UpdateRecentlyOpenedProject(string ProjectFilePath)
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.UpdateRecentlyOpenedProject(ProjectFilePath, DateTime.Now, GetFullPCName());
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CheckIfProjectExists(string ProjectFilePath)
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.CheckIfProjectExists(ProjectFilePath);
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Unlike its neighbours this is an instance method, so it needs a DashboardHelper object.
        /// </summary>
        public bool UnRegisterRecentlyOpenedProject(string ProjectFilePath)
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.UnRegisterRecentlyOpenedProject(ProjectFilePath);
            }
            catch (Exception)
            {
                return false;
            }
        }


        // TO Hangel the commit Details request
        #region "Commit Details Implementation"
        public static bool RegisterCommitDetails(DashboardDetailsInfo commitDetails)
        {
            try
            {
                // The service result is not used; true means only that the call did not throw.
                Talnelio.Common.LinkResolverServiceClient.RegisterCommitDetails(commitDetails, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool UnRegisterLoginDetail()
        {
            try
            {
                Talnelio.Common.MigrationVerification.PostMigrationVerificationServiceClient.UnRegisterLoginDetail(true);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine("DashboardHelper", "Fail to unregister login detail.", e);
                return false;
            }
        }

        public static List<RecentProjects> GetRecentlyOpenedProjects()
        {
            try
            {
                // Only projects recorded under this machine's host name are requested.
                List<RecentProjectsResponse> responseData = Talnelio.Common.LinkResolverServiceClient.GetRecentlyOpenedProjects(GetFullPCName());

                // An empty response yields null rather than an empty list, and exceptions are
                // rethrown instead of being turned into a return value, unlike the other methods
                // here.
                if(responseData.Count() > 0)
                {
                    // Here send the data to the display module
                    // Set this data to the class - recentproject and send
                    List<RecentProjects> recentProjectItem = new List<RecentProjects>();

                    foreach (RecentProjectsResponse item in responseData)
                    {
                        RecentProjects recentProjectItemObj = new RecentProjects()
                        {
                            ProjectId = item.ProjectId,
                            ProjectName = item.ProjectName,
                            ProjectPath = item.ProjectPath,
                            OpenedAt = item.OpenedAt,
                            MachineName = item.Machinename,
                        };

                        recentProjectItem.Add(recentProjectItemObj);

                    }
                    return recentProjectItem;

                }

                return null;
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        #endregion
        // To Hangel the commit Details request
        #region "Commit Details Implementation"
        public static List<CommitDetails> GetCommitDetails()
        {
            try
            {
                // A failure of the service call itself returns null, while a failure on a single
                // record only skips that record.
                List<CommitDetailsResponse> responseData = Talnelio.Common.LinkResolverServiceClient.GetCommitDetails();

                List<CommitDetails> commitDetailObj = new List<CommitDetails>();

                foreach (var item in responseData)
                {
                    CommitDetails commitDetails = null;
                    try
                    {
                        // CommitedUser keeps the text after the last '|', so a|b becomes b and a
                        // value without '|' stays whole. Status is Pending when either failure
                        // count converts above zero; for example, folders 0 and items 3 give
                        // Pending. A null count converts to 0, but non-numeric text or a null user
                        // throws, and the record is then dropped with a warning.
                        commitDetails = new CommitDetails()
                        {
                            CommitId = item.CommitId,
                            ProjectName = item.ProjectName,
                            ToolUsed = item.ToolUsed,
                            SourceECM = item.SourceECM,
                            TargetECM = item.TargetECM,
                            StartAt = item.StartAt,
                            EndAt = item.EndAt,
                            Size = item.Size,
                            CommitedUser = item.CommitedUser.Substring(item.CommitedUser.LastIndexOf('|') + 1),
                            AverageMetadata = item.AverageMetadata,
                            SuccessItem = item.SuccessItem,
                            FailedItemCount = item.FailedItemCount,
                            ItemCount = item.ItemCount,
                            FolderCount = item.FolderCount,
                            FailedFolderCount = item.FailedFolderCount,
                            CreatedPropertyCount = item.CreatedPropertyCount,
                            UpdatedPropertyCount = item.UpdatedPropertyCount,
                            ItemCountWithUniquePermission = item.ItemCountWithUniquePermission,
                            ItemCountWithInheritedPermission = item.ItemCountWithInheritedPermission,
                            Status = Convert.ToInt32(item.FailedFolderCount) > 0 || Convert.ToInt32(item.FailedItemCount) > 0 ? statusPending : statusCompleted

                        };
                        commitDetailObj.Add(commitDetails);
                    }
                    catch
                    {
                        Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Error Occured While reading Commitdetails With Id:"+item.CommitId.ToString());
                    }
                }
                
                return commitDetailObj;
            }
            catch(Exception)
            {
                return null;
            }
        }
        #endregion


        #region "MIgration verification"
        public static bool UpdateStatus(int id, out bool isServiceRunning)
        {
            // The flag starts true and turns false on any exception, so it tells whether the call
            // threw, not why.
            isServiceRunning = true;
            try
            {
                Talnelio.Common.MigrationVerification.PostMigrationVerificationServiceClient.UpdateStatus(id, true);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine("DashboardHelper", "Fail to update status of verification job.", e);
                isServiceRunning = false;
                return false;
            }
        }

        public static bool RegisterLoginDetail(string userName, string tenentUrl, out bool isServiceRunning)
        {
            isServiceRunning = true;
            try
            {
                Talnelio.Common.MigrationVerification.PostMigrationVerificationServiceClient.RegisterLoginDetail(userName, tenentUrl, true);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine("DashboardHelper", "Fail to register login detail.", e);
                isServiceRunning = false;
                return false;
            }
        }

        public static LoginDetail getLoginDetail(out bool isServiceRunning)
        {
            isServiceRunning = true;
            LoginDetail loginDetails = null;
            try
            {
                // On failure the null initial value is returned.
                return loginDetails = Talnelio.Common.MigrationVerification.PostMigrationVerificationServiceClient.GetLoginDetail(true);
            }
            catch (Exception e)
            {
                Log.WriteLine("DashboardHelper", "Fail to get login detail.", e);
                isServiceRunning = false;
                return loginDetails;
            }
        }

        public static IEnumerable<ProjectStatusItem> getPostMigrationVerifications()
        {
            try
            {
                // An empty list is also returned on failure, so only the log tells an error apart
                // from having no jobs.
                return Talnelio.Common.MigrationVerification.PostMigrationVerificationServiceClient.GetAllTask(true);
            }
            catch (Exception e)
            {
                Log.WriteLine("DashboardHelper", "Fail to get all verification job.", e);
                return new List<ProjectStatusItem>();
            }
        }

        #endregion

        #region "Helper Method"

        // To get the FullPCName
        public static string GetFullPCName()
        {
            // Resolves the local machine name through DNS to its fully qualified host name; a
            // failed lookup throws SocketException to the caller.
            return Dns.GetHostEntry(Environment.MachineName).HostName;
        }

        public static string GetProjectNameFromPath(string projectPath)
        {
            
            // Returns the text between the last backslash and the first .tde, so
            // C:\Projects\Demo.tde gives start 12, index 16 and Demo. The path must contain .tde
            // after its last backslash, or the length is negative and Substring throws
            // ArgumentOutOfRangeException.
            int index = projectPath.IndexOf(".tde");
            int startIndex = projectPath.LastIndexOf('\\') + 1;
            return projectPath.Substring(startIndex, index - startIndex);
        }
        #endregion

    }


}
