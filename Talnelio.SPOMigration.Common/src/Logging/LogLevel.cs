namespace Talnelio.SPOMigration.Common.Logging
{
    /// <summary>
    /// Levels of a log entry; each value is that of the TraceEventType the entry is written with,
    /// so Info and Information, ErrorLog and Error are the same level.
    /// </summary>
    public enum LogLevel
    {
        Critical = 1,
        Error = 2,
        ErrorLog = 2,
        Warning = 4,
        Information = 8,
        Info = 8,
        Verbose = 16,
        Debug = 16
    }
}
