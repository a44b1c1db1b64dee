using System.Collections.Generic;

namespace Talnelio.PostMigration.Verification
{
    /// <summary>
    /// Settings for a run. The batch size must be at least 1 for batching to group rows.
    /// </summary>
    public class VerificationExtraData
    {
        public readonly int NoOfItemsToRequestInBatch;
        public VerificationExtraData(int noofIteminBatch)
        {
            RetryFilesAndLines = new Dictionary<string, List<int>>();
            NoOfItemsToRequestInBatch = noofIteminBatch;
        }

        // Below properties are required for Resume Verification.
        public string ResumeFile { get; set; }
        /// <summary>
        /// The last line already handled in ResumeFile. Lines up to and including it are skipped.
        /// </summary>
        public int ResumeLine { get; set; }
        public string ResumeReportFile { get; set; }

        // Below property is required for Retry Verification
        public Dictionary<string, List<int>> RetryFilesAndLines { get; set; }
    }
}
