/*
 * An application exception that writes an Error entry under SPRemoteHandler to the log as soon as
 * it is constructed, even if it is never thrown.
 */
using System;
using Talnelio.Common;

namespace Talnelio.Common.SP2013OnlineHandler
{
    internal class SPRemoteHandlerException : ApplicationException 
    {
        public SPRemoteHandlerException(string msg)
            : base(msg)
        {
            Log.WriteLine(LogLevel.Error, "SPRemoteHandler", msg);
        }

        public SPRemoteHandlerException(string msg, params object[] args)
            : base(string.Format(msg, args))
        {
            // Logs the raw format string and args, while the exception message uses the
            // string.Format result.
            Log.WriteLine(LogLevel.Error, "SPRemoteHandler", msg, args);
        }

        public SPRemoteHandlerException(Exception innerException, string msg, params object[] args)
            :base(string.Format(msg, args), innerException)
        {
            Log.WriteLine(LogLevel.Error, "SPRemoteHandler", string.Format(msg, args), innerException);
        }
    }
}
