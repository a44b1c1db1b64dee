/*
 * Writes permission-check messages to the log under the "CPR" category, and the context overload
 * also adds an Info entry to the given result.
 */
using System;

namespace Talnelio.Common.SPS2007Handler
{
	internal class CheckPermissionLog
	{
		internal static void CPLog(CheckPermissionResult context, String mes, params object[] args)
		{
			context.AddEntry(LogEntryType.Info, mes, args);
			DebugLog(mes, args);
		}

		internal static void CPLog(LogLevel level, String mes, params object[] args)
		{
			Log.WriteLine(level, "CPR", mes, args);
		}

		internal static void DebugLog(String mes, params object[] args)
		{
			Log.WriteLine("CPR", mes, args);
		}
	}
}
