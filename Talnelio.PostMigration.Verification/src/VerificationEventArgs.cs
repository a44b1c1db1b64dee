using System;
using System.Collections.Generic;

namespace Talnelio.PostMigration.Verification
{
    /// <summary>
    /// Event payload. A single-item event still carries a one-element list.
    /// </summary>
    public class VerificationEventArgs : EventArgs
    {
        public List<UpdateItem> UpdateItems = new List<UpdateItem>();
        public VerificationEventArgs(UpdateItem item)
        {
            UpdateItems.Add(item);
        }
        public VerificationEventArgs(List<UpdateItem> items)
        {
            UpdateItems.AddRange(items);
        }
    }

    /// <summary>
    /// One status record sent to listeners for an item, a progress step, or a whole run.
    /// </summary>
    public class UpdateItem
    {
        // Common fields for Experience work tasks and verification work tasks.
        public int Id { get; set; }

        // Below two fields are specific for Verification work tasks.
        public int JobId { get { return Id; } }
        public string CurrentFile { get; set; }
        /// <summary>
        /// The 1-based data line in CurrentFile, used as the resume point and the retry key.
        /// </summary>
        public int CurrentLine { get; set; }

        public string File { get { return CurrentFile; } }
        public int Line { get { return CurrentLine; } }

        // Below field is used to store the current report file, required for Resume work tasks.
        public string CurrentReportFile { get; set; }
        public int TotalCount { get; set; }// To Bind the Task Data
        /// <summary>
        /// Progress counter, never set in PostMigrationVerification.
        /// </summary>
        public int ProcessCount { get; set; }


        // Extra fileds as UI doesn't bind the objects like in WPF using Dictonaries, should be directly binded to work task items.
        public string Name { get; set; } // Written this because Dictionary<string,object> can not be bind to Workitem Properties in UI
        public string SourceURL { get; set; }// Written this because Dictionary<string,object> can not be bind to Workitem Properties in UI
        public string TargetURL { get; set; }// Written this because Dictionary<string,object> can not be bind to Workitem Properties in UI
        public string FailedType { get; set; }// Written this because Dictionary<string,object> can not be bind to Workitem Properties in UI
        public string Message { get; set; }// Written this because Dictionary<string,object> can not be bind to Workitem Properties in UI

        // Extra fileds for Current Batch Value 
        public int BatchCount { get; set; }
        public UpdateItem(int workId)
        {
            Id = workId;
        }
        public UpdateItem(int workId, int totalCount)
        {
            Id = workId;
            TotalCount = totalCount;
        }
        public UpdateItem(int workId, string message)
        {
            Id = workId;
            Message = message;

        }
        public UpdateItem(string failedType, int workId, string message, string name, string sourceUrl, string targetUrl, string currentFile, int line,
                string report)
        {
            FailedType = failedType;
            Id = workId;
            Message = message;
            Name = name;
            SourceURL = sourceUrl;
            TargetURL = targetUrl;
            CurrentFile = currentFile;
            CurrentLine = line;
            CurrentReportFile = report;

        }

    }


    public enum FailedType
    {
        Normal,
        Retryable
    }
    public enum VerificationType
    {
        Normal,
        Resume,
        Retry
    }
}
