using System;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A handler failure; the message is written to the error log as the exception is built.
    /// </summary>
    public class SPS2003HandlerException : ApplicationException
    {
        public SPS2003HandlerException(string msg)
            : base(msg)
        {
            Log.WriteLine(LogLevel.Error, "SPS2003Handler", msg);
        }

        public SPS2003HandlerException(string msg, params object[] args)
            : base(string.Format(msg, args))
        {
            Log.WriteLine(LogLevel.Error, "SPS2003Handler", msg, args);
        }
    }
}
