/*
 * Logging helpers that tag every line with one fixed source string; LogPermissionResult also
 * records the message as an error entry on the given result.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

internal class LogHelper
{
    internal static void LogPermissionResult(CheckPermissionResult Validationresult, string Message, params object[] Parameters)
    {
        Validationresult.AddEntry(LogEntryType.Error, Message, Parameters);

        WriteInfoLog(Message, Parameters);
    }

    /// <summary>
    /// Same source string as WriteInfoLog, plus an explicit level.
    /// </summary>
    internal static void WriteLevelLog(LogLevel levell, string Message, params object[] Parameters)
    {
        Log.WriteLine(levell, "SPS2010RH.SvcImp.SPS2007DeployerRH", Message, Parameters);
    }

    internal static void WriteInfoLog(string Message, params object[] Parameters)
    {
        Log.WriteLine("SPS2010RH.SvcImp.SPS2007DeployerRH", Message, Parameters);
    }
}
