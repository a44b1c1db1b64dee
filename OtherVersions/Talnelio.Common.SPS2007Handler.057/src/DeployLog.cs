/*
 * Writes deployment diagnostics through Log.WriteLine, passing the same zm(20085) argument with
 * every message. The three reporting helpers write a header line at Error level, then one Error
 * line per collected entry. They write nothing when there is nothing to report.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common;

internal class DeployLog
{
    internal static void WriteAt(LogLevel level, string what, params object[] args)
    {
        Log.WriteLine(level, StringTable.zm(20085), what, args);
    }

    internal static void WriteInfo(string what, params object[] args)
    {
        Log.WriteLine(StringTable.zm(20085), what, args);
    }

    internal static void LogItemFieldEntries(SPItem item, string prop, List<string> list)
    {
        // A null or empty list means nothing to report, so no header is written either.
        if (list == null || list.Count <= 0)
            return;

        object value = item[StringTable.zm(20069)];
        // An item whose zm(20069) field is missing or blank is also skipped, so the header always
        // has a value to show.
        if (value == null || string.IsNullOrEmpty(value.ToString()))
            return;

        WriteAt(LogLevel.Error, StringTable.zm(20055), value, prop);
        foreach (string s in list)
        {
            WriteAt(LogLevel.Error, s);
        }
    }

    internal static void LogFileEntries(SPFile file, string prop, string url, string sel, List<string> list)
    {
        if (list == null || list.Count <= 0)
            return;

        WriteAt(LogLevel.Error, StringTable.zm(19859), prop, url, file.Url, sel);
        foreach (string s in list)
        {
            WriteAt(LogLevel.Error, s);
        }
    }

    internal static void LogIfNotEmpty(string line, string url)
    {
        if (string.IsNullOrEmpty(line))
            return;

        WriteAt(LogLevel.Error, StringTable.zm(19761), url);
        WriteAt(LogLevel.Error, line);
    }
}
