/*
 * Log severities ordered from Trace (0) up to Error (3).
 */
namespace Talnelio.LinkResolver.Common.Logging
{
    public enum LogLevel
    {
        Trace,
        Information,
        Warning,
        Error
    }

}
