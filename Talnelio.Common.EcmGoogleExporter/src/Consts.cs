/*
 * Collects the fixed values the Google exporter shares: log and store names, client identity
 * strings, URL templates for downloading documents, path segments and Google MIME types, a list of
 * file types, and a lookup from file extension to MIME type. All of them are compile-time
 * constants except the extension lookup, a static dictionary built when the class is first used.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmGoogleExporter
{
    internal static class Consts
    {
        internal const string GoogleFolderId = "-1";

        internal const string LogName = "GoogleExporter";
        
        internal const string GoogleFileStoreLocation = "Talnelio.Google.Store";

        internal const string GoogleFileStoreAdminLocation = "Talnelio.Google.Store.Admin";

        internal const string UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0)";

        internal const int GoogleDriveTimeout = 300000;

        internal const string ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";

        internal const string ClientSecret = "YOUR_CLIENT_SECRET";

        internal const string ServiceAccount = "YOUR_SERVICE_ACCOUNT@YOUR_PROJECT.iam.gserviceaccount.com";

        /// <summary>
        /// The download templates are composite format strings with no scheme. Argument order
        /// differs between them, so each caller must pass its values in the order of that
        /// template's numbered placeholders.
        /// </summary>
        internal const string SpreadsheetsDownloadUrl = "spreadsheets.google.com/fm?key={0}&fmcmd={1}&hl=en";

        internal const string PresentationsDownloadUrl = "docs.google.com/MiscCommands?command=saveasdoc&exportformat={0}&docID={1}";

        internal const string DocumentsDownloadUrl = "docs.google.com/MiscCommands?command=saveasdoc&exportformat={0}&docID={1}";

        internal const string DocumentsZipDownloadUrl = "docs.google.com/UserMiscCommands?command=saveaszip&docID={0}";

        /// <summary>
        /// In the domain templates, {0} is the part of the domain before .com, which the template
        /// adds itself. For example, passing example yields docs.google.com/a/example.com/...
        /// followed by the rest of the path.
        /// </summary>
        internal const string DedicatedDocumentsDownloadUrl = "docs.google.com/a/{0}.com/MiscCommands?command=saveasdoc&exportformat={1}&docID={2}";

        internal const string DedicatedSpreadsheetsDownloadUrl = "spreadsheets.google.com/a/{0}.com/pub?key={1}&output={2}";

        internal const string DedicatedDocumentsZipDownloadUrl = "docs.google.com/a/{0}.com/UserMiscCommands?command=saveaszip&docID={1}";

        internal const string DedicatedPresentationsDownloadUrl = "docs.google.com/a/{0}.com/MiscCommands?command=saveasdoc&exportformat={1}&docID={2}";

        /// <summary>
        /// Path segments, one constant for each kind of Google file, including maps, which has no
        /// MIME type below.
        /// </summary>
        internal class EmbedLinkFilePart
        {
            internal const string Document = "document";

            internal const string SpreadSheet = "spreadsheets";

            internal const string Drawing = "drawings";

            internal const string Form = "forms";

            internal const string Presentation = "presentation";

            internal const string Map = "maps";
        }

        /// <summary>
        /// MIME types of Google's own native formats, as opposed to the export formats listed in
        /// ExtensionMimeMapper.
        /// </summary>
        internal class GoogleMimeType
        {
            internal const string Document = "application/vnd.google-apps.document";

            internal const string SpreadSheet = "application/vnd.google-apps.spreadsheet";

            internal const string Drawing = "application/vnd.google-apps.drawing";

            internal const string Form = "application/vnd.google-apps.form";

            internal const string Presentation = "application/vnd.google-apps.presentation";
        }

        /// <summary>
        /// No explicit values are given, so members are numbered in declaration order from Document
        /// = 0 to Rtf = 11. Inserting or reordering members changes any number already stored.
        /// </summary>
        internal enum FileType
        {
            Document,

            SpreadSheet,

            Drawing,

            Form,

            Presentation,

            Map,

            Pdf,

            TextFile,

            OpenOffice,

            OpenDocument,

            Html,

            Rtf
        }

        /// <summary>
        /// Keys are lower-case extensions with a leading dot, and the default comparer is
        /// case-sensitive, so .PDF does not match .pdf. The indexer throws KeyNotFoundException for
        /// a missing key, while TryGetValue returns false.
        /// </summary>
        internal static Dictionary<string, string> ExtensionMimeMapper = new Dictionary<string, string>
        {
            {".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document"},
            {".odt", "application/vnd.oasis.opendocument.text"},
            {".ods", "application/x-vnd.oasis.opendocument.spreadsheet"},
            {".rtf", "application/rtf"},
            {".html", "text/html"},
            {".txt", "text/plain"},
            {".pdf","application/pdf"},
            {".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation"},
            {".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"},
            {".csv", "text/csv"},
            {".svg", "image/svg+xml"},
            {".jpg", "image/jpeg"},
            {".png", "image/png"},
            {".zip", "application/zip"}
        };
      }
}
