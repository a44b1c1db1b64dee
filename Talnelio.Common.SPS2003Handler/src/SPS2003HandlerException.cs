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

        public SPS2003HandlerException(Exception innerException, string msg, params object[] args)
            : base(string.Format(msg, args), innerException)
        {
            Log.WriteLine(LogLevel.Error, "SPS2003Handler", msg, args);
        }
    }

    /// <summary>
    /// A handler failure the user can act on (wrong address, rights, a refused request).
    /// </summary>
    public class SPS2003HandlerUserException : SPS2003HandlerException
    {
        public SPS2003HandlerUserException(string msg)
            : base(msg)
        {
        }

        public SPS2003HandlerUserException(string msg, params object[] args)
            : base(msg, args)
        {
        }
    }
}
