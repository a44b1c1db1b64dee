/*
 * Holds the Google exporter's settings as public properties and fields that the parser fills from
 * XML. Each of its three getters returns the whole object as XML through Utils.SerializeToXml.
 */
using Talnelio.Common.EcmExporter;
using Talnelio.Common;

namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public class CustomOptions : ICustomOptions
    {
        public bool ExportVersion { get; set; }
        /// <summary>
        /// Kept as text rather than a number; the parser stores an empty string when the setting is
        /// absent.
        /// </summary>
        public string MaxVersions { get; set; }
               
        public bool UseSSL;
        public bool IsDedicated;
        public string DedicatedDomain;
        public DocumentsFormat DocumentsFormat;
        public PresentationsFormat PresentationsFormat;
        public SpreadsheetsFormat SpreadsheetsFormat;
        public DrawingsFormat DrawingsFormat;
        public bool ExportSecurity;
        public bool ExportPhotoComment;
        public bool ExportGoogleContacts;
        public EmailAddresses ContactsEmails;
        public IMAddresses ContactsIMs;
        public PhoneNumbers ContactsPhoneNumbers;
        public PostalAddresses ContactsPostalAddresses;
        public bool ExportPhotoTags;
        public Tags PhotoTags;
        public bool AlbumsUniquePropertySet;
        public Locations EventLocations;
        public bool CalendarsUniquePropertySet;
        public bool ExportCalendarTask;
        public bool DomainLevelExport;

		/// <summary>
		/// All three getters hand this whole object to Utils.SerializeToXml and return its result
		/// unchanged, so none of them treats any member differently.
		/// </summary>
		public string GetPasswordFreeCustomOptions()
		{
			return Talnelio.Common.Utils.SerializeToXml(this);
		}

		public object GetPasswordEncryptedCustomOptions()
		{
			return Talnelio.Common.Utils.SerializeToXml(this);
		}

		public object GetPasswordDecryptedCustomOptions()
		{
			return Talnelio.Common.Utils.SerializeToXml(this);
		}
    }
}
