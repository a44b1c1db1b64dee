/*
 * Defines the application exception that carries an ErrorInfo, along with CreateAndLog factories
 * that format a message, write it to the log and optionally to an execution report, and return the
 * exception for the caller to throw. Every CreateAndLog overload ends in the one taking an
 * IExecutionReport, which does the formatting, logging and wrapping; the others only resolve the
 * source name, the ErrorInfo and the report. SOAP faults are unwrapped so that their detail text
 * becomes the inner message.
 */
using System;
using System.Web.Services.Protocols;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common
{
    [Serializable]
    public class TalnelioException : ApplicationException
    {
        private ErrorInfo _errorInfo;

        public ErrorInfo ErrorInfo { set { _errorInfo = value; } get { return _errorInfo; } }

        #region Constructors

        /// <summary>
        /// These constructors always supply a fresh ErrorInfo, so ErrorInfo is non-null unless a
        /// caller passes or sets null.
        /// </summary>
        public TalnelioException() : this(null, null, new ErrorInfo()) { }
        public TalnelioException(string message) : this(message, null, new ErrorInfo()) { }
        public TalnelioException(string message, Exception innerException) : this(message, innerException, new ErrorInfo()) { }

        /// <summary>
        /// Covers for ErrorCode and XML in ErrorInfo
        /// </summary>
        public TalnelioException(string message, Exception innerException, ErrorInfo errorInfo) : base(message, innerException)
        {
            _errorInfo = errorInfo;
        }

        /// <summary>
        /// Formats the message with string.Format and, unlike the other constructors, leaves
        /// ErrorInfo null and sets no inner exception.
        /// </summary>
        public TalnelioException(string message, params object[] args) : base(string.Format(message, args)) { }
        #endregion

        #region Creator Methods
        public static TalnelioException CreateAndLog(string source, Exception innerException, string message, params object[] args)
        {
            ErrorInfo ei = new ErrorInfo();

            // Reuses the ErrorInfo of an inner TalnelioException so the error code and XML carry
            // upward when the exception is wrapped again.
            if (innerException is TalnelioException)
                ei = ((TalnelioException)innerException).ErrorInfo;

            return CreateAndLog(source, innerException, ei, message, args);
        }

        public static TalnelioException CreateAndLog(string source, Exception innerException, ErrorInfo errorInfo, string message, params object[] args)
        {
            return (TalnelioException.CreateAndLog(null, source, innerException, errorInfo, message, args));
        }

        public static TalnelioException CreateAndLog(IExecutionReport er, string source, Exception innerException, ErrorInfo errorInfo, string message, params object[] args)
        {
            string mess = string.Format(message, args);
            if (innerException is SoapException)
            {
                SoapException se = innerException as SoapException;
                // The fault's detail text is preferred, and the exception's own message is used
                // when the detail is missing or empty.
                string detail = se.Detail != null ? se.Detail.InnerText : null;
                if (string.IsNullOrEmpty(detail))
                    detail = innerException.Message;
                Log.WriteLine(source, mess + "   {1}", detail, innerException);
                if (er != null)
                    er.AddEntry(ExecutionReportEntryType.Error, mess + "  {0}", innerException, detail);
                // The returned exception's inner exception is a new TalnelioException that holds
                // only the detail text, not the original SoapException.
                return (new TalnelioException(mess, new TalnelioException(detail), errorInfo));
            }
            else
            {
                Log.WriteLine(source, mess, innerException);
                if (er != null)
                    er.AddEntry(ExecutionReportEntryType.Error, mess, innerException);
            }

            return (new TalnelioException(mess, innerException, errorInfo));
        }


        public static TalnelioException CreateAndLog(object source, Exception innerException, string message, params object[] args)
        {
            // A string source is used as is; any other object logs under its full type name.
            return (TalnelioException.CreateAndLog(null, source as string ?? (source == null ? null : source.GetType().FullName), innerException, new ErrorInfo(), message, args));
        }

        public static TalnelioException CreateAndLog(IExecutionReport er, object source, Exception innerException, string message, params object[] args)
        {
            return (TalnelioException.CreateAndLog(er, source as string ?? (source == null ? null : source.GetType().FullName), innerException, new ErrorInfo(), message, args));
        }

        /// <summary>
        /// Unlike the overloads above, this one needs a non-null source, since it reads the type
        /// name directly.
        /// </summary>
        public static TalnelioException CreateAndLog(object source, Exception innerException, ErrorInfo errorInfo, string message, params object[] args)
        {
            return CreateAndLog(source.GetType().FullName, innerException, errorInfo, message, args);
        }
        #endregion
	}
}
