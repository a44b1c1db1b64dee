/*
 * LogHelper puts a "Migration Run: " prefix on every message it writes to the shared Log.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2019RH.SvcImp
{
    internal class LogHelper
   {
	      internal static void LogPermissionResult(CheckPermissionResult result, String message, params Object[] args)
      {
       // The message is recorded on the result as an error, but written to the log at the default
       // level.
       result.AddEntry(LogEntryType.Error, message, args); LogInfo(message, args);
      }

	        internal static void LogWithLevel(LogLevel level, String message, params Object[] args)
      {
      Log.WriteLine(level, "Migration Run: ", message, args);
      }

	        internal static void LogInfo(String message, params Object[] args)
      {
      Log.WriteLine("Migration Run: ", message, args);
      }
    }
}
