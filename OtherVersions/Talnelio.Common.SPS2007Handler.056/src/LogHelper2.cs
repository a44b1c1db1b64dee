/*
 * Writes trace lines through TraceLog.WriteLine, always passing the value StringTable.zm(1911) as
 * the second argument. The item, file and text helpers build on WriteLogEntry at Normal level.
 * Each writes one header line and then its content line by line. Each of them writes nothing when
 * its list or text is null or empty.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common;
using TraceLog = Talnelio.Common.Log;

internal class LogHelper2
{
    internal static void WriteLogEntry(LogLevel level, string formatMsg, params object[] values)
    {
        TraceLog.WriteLine(level, StringTable.zm(1911), formatMsg, values);
    }

    internal static void WriteLogMessage(string formatMsg, params object[] values)
    {
        TraceLog.WriteLine(StringTable.zm(1911), formatMsg, values);
    }

    internal static void LogItemEntries(SPItem item, string context, List<string> entries)
    {
        // A null or empty list returns here, so no header is written without entries under it.
        if (entries == null || entries.Count <= 0)
        {
            return;
        }
        object itemName = item[StringTable.zm(1863)];
        // An item whose name field is missing or blank is skipped entirely, even when entries has
        // content.
        if (itemName == null || string.IsNullOrEmpty(itemName.ToString()))
        {
            return;
        }
        WriteLogEntry(LogLevel.Normal, StringTable.zm(1877), itemName, context);
        foreach (string entry in entries)
        {
            // Each entry becomes the format string itself, with no values.
            WriteLogEntry(LogLevel.Normal, entry);
        }
    }

    internal static void LogFileEntries(SPFile file, string first, string second, string third, List<string> entries)
    {
        if (entries == null || entries.Count <= 0)
        {
            return;
        }
        // The header values go in the order first, second, file URL, third.
        WriteLogEntry(LogLevel.Normal, StringTable.zm(1257), first, second, file.Url, third);
        foreach (string entry in entries)
        {
            WriteLogEntry(LogLevel.Normal, entry);
        }
    }

    internal static void LogIfNotEmpty(string text, string title)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        WriteLogEntry(LogLevel.Normal, StringTable.zm(1035), title);
        WriteLogEntry(LogLevel.Normal, text);
    }
}
