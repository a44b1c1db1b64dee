namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Tag and attribute names of stored page markup after FixTagNames (ac:name is ac-name).
    /// </summary>
    public static class ConfluenceConstants
    {
        public const string AcName = "ac-name";
        public const string MacroNameAttribute = AcName;
        public const string StructuredMacroTagName = "ac-structured-macro";
        public const string AcStructuredMacroTag = StructuredMacroTagName;
        public const string MacroTagName = "ac-macro";
        public const string AcMacroTag = MacroTagName;
        public const string ParameterTagName = "ac-parameter";
        public const string AcParameterTag = ParameterTagName;
        public const string AcLinkTag = "ac-link";
        public const string AcPlainTextBodyTag = "ac-plain-text-body";
        public const string AcTaskList = "ac-task-list";
        public const string AcTaskTag = "ac-task";
        public const string AcTaskIdTag = "ac-task-id";
        public const string AcTaskStatusTag = "ac-task-status";
        public const string AcTaskBodyTag = "ac-task-body";
        public const string RiUserTag = "ri-user";
        public const string RiUserKey = "ri-userkey";
        public const string RiValue = "ri-value";
        public const string DateTime = "datetime";
        public const string Href = "href";
    }

    /// <summary>
    /// Attribute names of the storage format, as ConfluenceConstants.
    /// </summary>
    public static class ConfluenceFormat
    {
        public const string AC_NAME = ConfluenceConstants.AcName;
        public const string AC_PARAMETER = ConfluenceConstants.ParameterTagName;
        public const string AC_MACRO_ID = "ac-macro-id";
    }

    public static class RegexPatterns
    {
        /// <summary>
        /// A CDATA section; group 1 is its text.
        /// </summary>
        public static readonly System.Text.RegularExpressions.Regex CDataRegex =
            new System.Text.RegularExpressions.Regex(@"<!\[CDATA\[(.*?)\]\]>", System.Text.RegularExpressions.RegexOptions.Singleline);
    }
}
