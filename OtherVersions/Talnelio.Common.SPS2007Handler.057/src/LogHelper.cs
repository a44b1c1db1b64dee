/*
 * Thin wrappers over Log.WriteLine that prefix each message with the product name and version;
 * LogPermissionEntry also records the message as an error entry on a permission-check result.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Resources;

class LogHelper
{
    public static void LogPermissionEntry(CheckPermissionResult result, String msg, params Object[] parms)
    {
        result.AddEntry(LogEntryType.Error, msg, parms);
        LogInfo(msg, parms);
    }

    public static void LogAtLevel(LogLevel level, String msg, params Object[] parms)
    {
        Talnelio.Common.Log.WriteLine(level, LanguageStrings.ProductNameAndVer, msg, parms);
    }

    public static void LogInfo(String msg, params Object[] parms)
    {
        Talnelio.Common.Log.WriteLine(LanguageStrings.ProductNameAndVer, msg, parms);
    }
}
