/// <summary>
/// Both methods forward to Talnelio.Common.Log.WriteLine with the same fixed resource string as the
/// second argument; WriteLeveled also passes a log level.
/// </summary>
class LogWriter
{
	internal static void WriteLeveled(Talnelio.Common.LogLevel level, string format, params object[] args)
	{
		Talnelio.Common.Log.WriteLine(level, StringResources.ca(16255), format, args);
	}

	internal static void WriteMessage(string format, params object[] args)
	{
		Talnelio.Common.Log.WriteLine(StringResources.ca(16255), format, args);
	}

}
