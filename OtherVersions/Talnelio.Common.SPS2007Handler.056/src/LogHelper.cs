/*
 * Passes messages to Talnelio.Common.Log under the shared StringTable entry 8638.
 * LogPermissionEntry also adds the message as an error entry on a CheckPermissionResult, then logs
 * it at the default level.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

internal class LogHelper
{
    internal static void LogPermissionEntry(CheckPermissionResult result, string message, params object[] @params)
    {
        result.AddEntry(LogEntryType.Error, message, @params);
        LogInfo(message, @params);
    }

    internal static void LogWithLevel(LogLevel level, string message, params object[] @params)
    {
        Talnelio.Common.Log.WriteLine(level, StringTable.Get(8638), message, @params);
    }

    internal static void LogInfo(string message, params object[] @params)
    {
        Talnelio.Common.Log.WriteLine(StringTable.Get(8638), message, @params);
    }
}
