using System;

namespace Talnelio.Common
{
    /// <summary>
    /// Custom exception for ADServices implementation errors
    /// (this is the exception we will expect to be thrown when we write code for an error thatADServices handles)
    /// <remarks>
    /// See: http://stackoverflow.com/questions/1080369/what-are-the-best-practices-when-writing-custom-exceptions-in-net-c
    /// http://msdn.microsoft.com/en-us/library/system.exception(v=vs.110).aspx
    /// </remarks>
    /// </summary>
    [Serializable]
    public class ADServicesException : ApplicationException
    {
        /// <summary>
        /// Passes the text through unchanged, so braces in it are never read as format
        /// placeholders.
        /// </summary>
        public ADServicesException(String msg)
            : base(msg)
        {

        }
        /// <summary>
        /// The message goes through String.Format, so literal braces must be doubled and the
        /// placeholder count must match args or a FormatException is thrown.
        /// </summary>
        public ADServicesException(String msg,params object[] args)
            : base(String.Format(msg,args))
        {

        }
    }
}
