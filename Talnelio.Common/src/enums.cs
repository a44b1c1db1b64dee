/*
 * Declares the shared option enums and three interfaces. Casts between an enum and its number
 * depend on the explicit values rather than on declaration order, and several enums give many
 * names to one value.
 */
using System;

namespace Talnelio.Common {
    /// <summary>
    /// Members are out of numeric order, and default(LookupToChoice) is 0, which no member names.
    /// </summary>
    public enum LookupToChoice
    {
        LeaveAsIs = 1,
        Modify = 3,
        // A lookup value turned into a choice keeps only its text ("1;#Apple" -> "Apple").
        AsASingeValue = 2,
        // A lookup value turned into a choice keeps its id ("1;#Apple" -> "1;*Apple"), the choice list likewise.
        AsACascade = 4
    };
    /// <summary>
    /// Value 2 has no name, and OverWriteAllEntry is another name for OverwriteAll (0).
    /// </summary>
    public enum HandleSecurity
    {
        OverwriteAll = 0,
        OverwriteMapped = 1,
        None = 3,
        OverWriteAllEntry = OverwriteAll
    };
    /// <summary>
    /// Only odd numbers are used, so the default value 0 and every even number have no name.
    /// </summary>
    public enum HandleViews {
        DoNotMigrate = 1,
        Add = 3,
        Replace = 5
    };
    /// <summary>
    /// Implicit numbering: Site is 0 and SiteCollection 1, so inserting a member above them shifts
    /// every later value.
    /// </summary>
    public enum HandleInfoPathTemplates
    {
        Site,
        SiteCollection,
        // The deploy wizard's form template choices, cast from 053's InfoPathTemplateHandling by number (2, 3).
        OneContentTypePerTemplate,
        OneContentTypePerTemplateAndFormLevel
    };
    /// <summary>
    /// Explicit values 0–9 with no gaps, and 0 (AddExtension) is also the default.
    /// </summary>
    public enum HandleExistingItem
    {
        AddExtension = 0,
        Skip = 1,
        Overwrite = 2,
        IncrementalMigration = 3,
        IncrementalMigrationAddVersion = 4,
        IncrementalMigrationUpdateProperties = 5,
        IncrementalMigrationSecurityOnly = 6,
        UploadAsNewVersion = 7,
        MakeANewVersionOfAnExistingPage = 8,
        DontUpdateExistingItem = 9
    };
    /// <summary>
    /// None is 0, so an unset field reads as None.
    /// </summary>
    public enum ReadLists
    { 
        None = 0,
        Libraries = 1,
        All = 2,
        Folders = 3,
        OnlyListTemplates = 4,
        OnlyListsThatHaveFileTypeReference = 5
    }
    public enum ReadADSecurityEnum
    {
        None = 0, Service = 1
    };
    /// <summary>
    /// Mappings can be set and looked up for whole strings and for single characters. OthersMapping
    /// is a separate settable string alongside them.
    /// </summary>
    public interface IInvalidCharsMap
    {
        string GetMapping(string invalidValue);
        string GetMapping(char invalidChar);

        void SetMapping(string invalidValue, string validValue);
        void SetMapping(char invalidChar, string validValue);

        string OthersMapping { get; set; }

        string GetValue(string key);
    }
    /// <summary>
    /// Parsing accepts every alias, but ToString on a value with several names may return any of
    /// them, so compare values rather than names.
    /// </summary>
    public enum ModificationType {
        None,
        Modified,
        Added,
        Removed,
        // The names the parts use for the same four states.
        Unchanged = None, Modify = Modified, Change = Modified, Update = Modified, Updated = Modified,
        Add = Added, New = Added, Remove = Removed, Delete = Removed, Deleted = Removed
    }
    /// <summary>
    /// Declared out of numeric order: Debug is 2 and Trace is 3.
    /// </summary>
    public enum LogDevice
    {
        Null,
        Console,
        Trace = 3,
        Debug = 2,
        File = 4
    }
    /// <summary>
    /// Each member is a distinct power of two, so options combine with |, for example ShowAlways |
    /// DocumentProperties = 65. There is no zero member, so an empty set prints as 0.
    /// </summary>
    [Flags]
    public enum PropertyMappingDialogs
    {
        ShowAlways = 1,
        HideForEmptyContainer = 2,
        HideIfProvidedByRuleEngine = 4,
        HideAlways = 8,
        ExceptionShowIfMissingProperties = 16,
        ExceptionShowIfUnmapped = 32,
        DocumentProperties = 64,
        NonDocumentProperties = 128
    }
    /// <summary>
    /// Levels run from 0 to 4, so numeric comparisons work through aliases too: Warning &gt; Error
    /// because Normal (2) &gt; Low (1).
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Debug = 4,
        // The other parts name these levels in their own words; each name is one of the levels above.
        Error = Low, ERROR = Low, ERR = Low, Err = Low, ErrMsg = Low, Errors = Low, ErrorLevel = Low, Critical = Low,
        Exception = Low, FATAL = Low, FatalError = Low, Failure = Low, Min = Low,
        Warning = Normal, WARNING = Normal, WARN = Normal, Warn = Normal, WrnMsg = Normal,
        Info = Normal, INFO = Normal, Inf = Normal, InfoMsg = Normal, Information = Normal, INFORMATION = Normal, INFO01 = Normal,
        Message = Normal, Status = Normal,
        Verbose = High, Trace = High, TRACE = High, Fine = High, FLOW = High,
        DEBUG = Debug, DBG = Debug, DEV = Debug, DMP = Debug, DebugMsg = Debug,
        /// <summary>
        /// Every one of these names is only an alias, so ToString of Low, for instance, may come
        /// back as any of its names.
        /// </summary>
        ERRORS = Low, ErrorsOnly = Low, FULL_LOGGING = Debug, All = Debug, DIAGNOSTIC = Debug,
        Minimal = Low, Medium = Normal, WRN = Normal, STA = Normal, Detailed = High,
        INFO2 = Normal, ErrorLevel1 = Low, Finer = High, MethodDetails = Debug,
        ER = Low, VERBOSE = High, DebugAdvanced = Debug, Diagnostic = Debug, FULL = Debug
    }
    /// <summary>
    /// Private is 0 and therefore the default.
    /// </summary>
    public enum MigrationAPIStorageType
    {
        Private, SPOProvided
    }
    /// <summary>
    /// Combines progress reporting (Status, Progress, Update, ProgressStatusUpdated) with stop,
    /// pause and resume signals exposed through the Signaled properties. One AttachSubIndicator
    /// overload also takes an initial and a final progress value.
    /// </summary>
    public interface IProgressStatusIndicator
    {
        IProgressStatusIndicator SubIndicator { get; }
        string Status { get; set; }
        double Progress { get; set; }
        bool StopSignaled { get; }
        bool PausedSignaled { get; }
        bool ResumedSignaled { get; }

        void AttachSubIndicator(IProgressStatusIndicator subIndicator);
        void AttachSubIndicator(IProgressStatusIndicator subIndicator, double initialProgress, double finalProgress);
        void DetachSubIndicator();
        void Update(double progress, string status);

        void SignalStop();
        void SignalPause();
        void SignalResume();
        event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated;
    }
    /// <summary>
    /// Single-method source of an IProgressStatusIndicator.
    /// </summary>
    public interface IProgressStatusIndicatorSupplier
    {
        IProgressStatusIndicator GetProgressStatusIndicator();
    }
}
