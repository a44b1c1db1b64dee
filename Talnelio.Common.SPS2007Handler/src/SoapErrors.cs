using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

/// <summary>
/// Exception whose message is built with string.Format; the overloads taking args throw
/// FormatException if a placeholder index has no matching argument.
/// </summary>
internal class FormattedException : ApplicationException
{
    public FormattedException(string message) : base(message) { }
    public FormattedException(string message, params object[] args) : base(string.Format(message, args)) { }
    public FormattedException(Exception innerException, string message, params object[] args)
        : base(string.Format(message, args), innerException)
    { }

}

namespace Talnelio.Common.SPS2007Handler
{
    public class SoapErrors
    {
        #region Enums

        /// <summary>
        /// Each error code is this base plus the enum ordinal; for example, ListGone (6) gives
        /// -2113929216 + 6 = -2113929210.
        /// </summary>
        private const int ErrorCodeBase = -2113929216;

        /// <summary>
        /// The ordinals index ErrorResourceKeys and feed the error code, so new members must go at
        /// the end with a matching key added at the same position.
        /// </summary>
        public enum SoapErrorsEnum
        {
            SoapXmlArgumentError,
            SoapParameterError,
            SoapXmlArgumentTypeError,
            SoapMethodNoID,
            SoapMethodDuplicateID,
            ViewGone,
            ListGone,
            SoapFieldNotFound,
            SoapInvalidYear,
            CheckInWithMissingFields
        }

        #endregion

        /// <summary>
        /// This array must stay in step with SoapErrorsEnum, one key per member in the same order;
        /// a missing entry makes the lookup throw IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] ErrorResourceKeys = new string[]
                                                {
                                                    "ID_LISTS_ERR_PARSESCHEMA_GENERIC", "ID_ERR_GenericUpdateEvent",
                                                    "ID_ERR_INVALID_LISTITEM", "ID_LISTS_ERR_METHODMISSING_GENERIC",
                                                    "ID_ERR_DUPLICATE_BATCHMETHOD_ID", "ID_NOT_FOUND_VIEW",
                                                    "ID_NOT_FOUND_LIST", "ID_ERR_INVALID_FIELDREF",
                                                    "ID_ERR_INVALID_FIELDREF_INVALID_YEAR",
                                                    "CONTENT_TYPE_ERR_CHECKIN_DOCUMENT_MISSING_FIELDS"
                                                };

        /// <summary>
        /// Pairs the computed code with the localized resource text; the text is fetched
        /// unformatted, so its placeholders are still present.
        /// </summary>
        internal static ErrorCodeAndString CreateErrorCodeAndString(SoapErrorsEnum error)
        {
            return new ErrorCodeAndString(ErrorCodeBase + (int)error,
                                          SPResource.GetString(ErrorResourceKeys[((int)error)], new object[0]));
        }

        /// <summary>
        /// This method creates an initialized instance of 
        /// <see cref="System.Runtime.InteropServices.COMException"/> based on the requested 
        /// <paramref name="error"/> enum and the additional <paramref name="args"/> parameters.
        /// See remarks for complete list of error numbers and description.
        /// </summary>
        /// <param name="error">Enum that specifies what the exception is about</param>
        /// <param name="args">Optional parameters that may serve for the exception creation</param>
        /// <returns>Created <see cref="System.Runtime.InteropServices.COMException"/> instance</returns>
        /// <remarks>
        /// Here you have a short list of available errors (for the complete list please check 
        /// MS SharePoint documentation).
        /// SoapXmlArgumentError (0) - The XML argument contains parsing errors. The XML must contain a root element of Batch. 
        /// A valid schema is required.
        /// SoapParameterError (1) - The parameter argument is invalid.
        /// SoapXmlArgumentTypeError(2) - The handling of this XML argument has not been implemented yet.
        /// SoapMethodNoID (3) - Every method element must have an ID attribute.
        /// SoapMethodDuplicateID (4) - The batch specifies duplicate method IDs. 
        /// All the method elements in the batch must have unique IDs.
        /// ViewGone (5) - The specified view does not exist on the server because it was deleted.
        /// ListGone (6) - The specified list does not exist on the server because it was deleted.
        /// SoapFieldNotFound (7) - An element in the batch instance could not be processed.
        /// SoapInvalidYear (8) - An element in the batch instance could not be processed.
        /// CheckInWithMissingFields (9) - An attempt was made to check in a document that is missing the 
        /// fields specified in the required check out document content type for the library.
        /// </remarks>
        public static COMException MakeCOMException(SoapErrorsEnum error, params object[] args)
        {
            // The resource text is used as the format string, so args must supply every
            // placeholder it contains or string.Format throws.
            ErrorCodeAndString x = CreateErrorCodeAndString(error);
            return new COMException(string.Format(x.ErrorString, args), x.ErrorCode);
        }
    }

    /// <summary>
    /// Represents an error code and corresponding string.
    /// </summary>
    public class ErrorCodeAndString
    {
        #region Private members

        private readonly int _errorCode;
        private readonly string _errorString;

        #endregion

        #region Constructors

        /// <summary>
        /// Construction is internal so that instances come only from CreateErrorCodeAndString,
        /// which keeps code and text matched.
        /// </summary>
        internal ErrorCodeAndString(int errorCode, string errorString)
        {
            _errorCode = errorCode;
            _errorString = errorString;
        }

        #endregion

        #region Properties

        public int ErrorCode { get { return _errorCode; } }
        public string ErrorString { get { return _errorString; } }

        #endregion
    }
}
