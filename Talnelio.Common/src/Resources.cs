namespace Talnelio.Common
{
    /// <summary>
    /// The texts the common screens and messages show (the part's string resources, in plain form).
    /// </summary>
    internal static class Resources
    {
        // Message box button sets and buttons
        internal static string AbortRetryIgnore { get { return "Abort, Retry, Ignore"; } }
        internal static string OK { get { return "OK"; } }
        internal static string OkCancel { get { return "OK, Cancel"; } }
        internal static string YesNo { get { return "Yes, No"; } }
        internal static string YesNoCancel { get { return "&Yes"; } }
        internal static string Abort { get { return "buttonAbort"; } }
        internal static string Abort1 { get { return "&Abort"; } }
        internal static string Retry_J { get { return "buttonRetry"; } }
        internal static string RetryText { get { return "&Retry"; } }
        internal static string Ignore { get { return "buttonIgnore"; } }
        internal static string Ignore1 { get { return "&Ignore"; } }
        internal static string OkText { get { return "buttonOk"; } }
        internal static string OkText1 { get { return "OK"; } }
        internal static string Cancel { get { return "buttonCancel"; } }
        internal static string Cancel1 { get { return "Cancel"; } }
        internal static string Yes { get { return "buttonYes"; } }
        internal static string No { get { return "buttonNo"; } }
        internal static string No1 { get { return "&No"; } }
        internal static string CheckboxText { get { return "Do not show this message again"; } }

        // Execution report
        internal static string ExecutionReportTimeColumnLabel { get { return "Time"; } }
        internal static string ExecutionReportDescriptionColumnLabel { get { return "Description"; } }
        internal static string Info { get { return "Info"; } }
        internal static string Warnings { get { return "Warning"; } }
        internal static string Errors { get { return "Error"; } }
        internal static string Fatals { get { return "Fatal"; } }
        internal static string Success { get { return "Success"; } }
        internal static string Pause { get { return "Pause"; } }
        internal static string Resume { get { return "Resume"; } }
        internal static string UnableToSaveToFile { get { return "UnableToSaveToFile"; } }

        // Data access
        internal static string kParamExistingConnectionIsNull { get { return "existingConnection"; } }
        internal static string kDataSetAdapterMismatch { get { return "The data set was not filled by this boundary with a saved data adapter."; } }
        internal static string kErrorParameterDisplay { get { return "dataSet"; } }
        internal static string kExecuteStatementResultFailure { get { return "{0} rows were affected instead of one by: {1}"; } }

        internal static class UIStrings
        {
            internal static string ExecutionReport_ReportNotSet { get { return "The execution report is not set."; } }
            internal static string ExecutionReport_CloseBtn { get { return "Close"; } }
            internal static string ExecutionReport_Title { get { return "Execution report"; } }
            internal static string ExecutionReport_PauseBtn { get { return "Pause"; } }
            internal static string ExecutionReport_ResumeBtn { get { return "Resume"; } }
            internal static string ExecutionReport_ReportTitle { get { return "Execution report"; } }
        }

        internal static class Exceptions
        {
            internal static string EntityParamNull { get { return "entity"; } }
            internal static string RoleParamNull { get { return "role"; } }
            internal static string AclWrongEntryRoleBased { get { return "A role-based entry can not be added to a standard access control list."; } }
            internal static string AclWrongEntryRoleStandard { get { return "A standard entry can not be added to a role-based access control list."; } }
            internal static string AclEntryParentNotNull { get { return "The entry already belongs to an access control list."; } }
        }
    }
}
