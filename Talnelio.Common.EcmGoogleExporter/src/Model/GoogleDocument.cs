using Google.Apis.Requests;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using IO = System.IO;

namespace Talnelio.Common.EcmGoogleExporter.Model
{
    /// <summary>
    /// Document that also keeps the source Drive file and a download link for a specific version.
    /// </summary>
    public class GoogleDocument : Document
    {
        public GoogleDocument(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft)
            : base(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft) { }
        public GoogleDocument(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type)
            : base(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, type) { }
        public GoogleDocument(Folder parent, string name, string href, PropertySet propertySet, string physicalPath, string version, string versionComments, bool isCheckedOut, bool isDraft, DocumentType type, AccessControlList acl)
            : base(parent, name, href, propertySet, physicalPath, version, versionComments, isCheckedOut, isDraft, type, acl) { }

        /// <summary>
        /// Holds the Drive API response this document was built from, kept as the response-schema
        /// type so any Drive resource can be carried.
        /// </summary>
        /// <summary>
        /// A revision of a Drive file: no local path, not checked out, not a draft.
        /// </summary>
        public GoogleDocument(Folder parent, string name, string href, PropertySet propertySet, string versionString)
            : base(parent, name, href, propertySet, string.Empty, versionString, string.Empty, false, false) { }

        public IDirectResponseSchema DriveFile { get; set; }
        public string VersionDownloadUrl { get; set; }
        
    }
}
