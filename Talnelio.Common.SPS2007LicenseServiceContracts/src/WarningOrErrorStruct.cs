/*
 * DataContract that reports an error code, a warning code and a message text.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007LicenseService
{
    [DataContract]
    public class WarningOrErrorStruct
    {
        /// <summary>
        /// Sets both codes to their no-error and no-warning values, so an untouched instance reads
        /// as success. DataContractSerializer does not run this constructor when it deserializes,
        /// so absent members get the enums' zero values instead.
        /// </summary>
        public WarningOrErrorStruct()
        {
            error = EErrors.NoError;
            warning = EWarnings.NoWarning;

        }
        
        private EErrors error;
        [DataMember]
        public EErrors Error
        {
            get { return error; }
            set { error = value; }
        }

        private EWarnings warning;
        [DataMember]
        public EWarnings Warning
        {
            get { return warning; }
            set { warning = value; }
        }

        private string message;
        [DataMember]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
