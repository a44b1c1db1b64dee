/*
 * Thin wrappers that write messages to the shared Log, each passing the same resource string ahead
 * of the message and its format arguments.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

internal class LogHelper
{
    /// <summary>
    /// Permission failures go to the result's entries, as errors, and to the log.
    /// </summary>
    internal static void LogPermissionEntry(CheckPermissionResult result, string message, params object[] paramList)
    {
        result.AddEntry(LogEntryType.Error, message, paramList);
        LogMessage(message, paramList);
    }
    internal static void LogLevelMessage(LogLevel level, string message, params object[] paramList)
    {
        Log.WriteLine(level, ResourceStrings.wd(28054), message, paramList);
    }
    internal static void LogMessage(string message, params object[] paramList)
    {
        Log.WriteLine(ResourceStrings.wd(28054), message, paramList);
    }
}
