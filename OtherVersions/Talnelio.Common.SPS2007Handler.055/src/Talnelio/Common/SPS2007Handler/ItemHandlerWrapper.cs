using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Talnelio.Common.SPS2007Handler
{
    public class SoapErrors
    {
        /// <summary>
        /// Every code is this base plus the enum value, so reordering enum members changes the
        /// codes callers see.
        /// </summary>
        private const int _CHECKIN_ERROR_CODE_START = -2113929216;   // 0x82000000 base for the error codes
        /// <summary>
        /// GetErrorInfo takes an error, and creates the ErrorCode/ErrorString pair for the error.
        /// Errors can be customized by adding additional overloads of GetErrorInfo and
        /// MakeCOMException. Please make sure to choose an unregistered ErrorCode
        /// </summary>
        internal static ErrorCodeAndString GetErrorInfo(SoapErrorsEnum error)
        {
            // The enum value indexes the string table, so every enum member needs an entry at the
            // same position in the table.
            string error_string = SPResource.GetString(_default_error_strings[(int)error]);

            // Codes count up from the base by enum position; for example ListGone (6) gives
            // -2113929216 + 6 = -2113929210.
            return new ErrorCodeAndString(_CHECKIN_ERROR_CODE_START + (int)error, error_string);
        }

        public static System.Runtime.InteropServices.COMException
            MakeCOMException(SoapErrorsEnum error, object[] args)
        {
            ErrorCodeAndString eca = GetErrorInfo(error);

            // The stored string is a format pattern, so args must supply every placeholder it uses
            // or string.Format throws.
            return new System.Runtime.InteropServices.COMException(
                string.Format(eca.ErrorString, args), eca.ErrorCode);
        }

        // enums to differentiate error messages
        public enum SoapErrorsEnum
        {
            SoapXmlArgumentError = 0,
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

        /// <summary>
        /// The order here must match SoapErrorsEnum exactly; inserting or removing an entry shifts
        /// every later message.
        /// </summary>
        private static readonly String[] _default_error_strings =
        {
            StringResolver.GetString(3924),
            StringResolver.GetString(4015),
            StringResolver.GetString(4028),
            StringResolver.GetString(3987),
            StringResolver.GetString(4068),
            StringResolver.GetString(4094),
            StringResolver.GetString(4037),
            StringResolver.GetString(4044),
            StringResolver.GetString(4058),
            StringResolver.GetString(3114)
        };
    }


    /// <summary>
    /// ErrorCodeAndString is the structure that returns an error
    /// </summary>
    public class ErrorCodeAndString
    {
        private readonly int _error_code;
        private readonly string _error_string;

        internal ErrorCodeAndString(int error, string error_str)
        {
            _error_code = error;
            _error_string = error_str;
        }

        public  int ErrorCode { get { return _error_code; } }
        public string ErrorString { get { return _error_string; } }
    }

}
