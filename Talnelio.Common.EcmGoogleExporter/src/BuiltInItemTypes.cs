/*
 * Declares a fixed set of shared GoogleItemType instances, one for each kind of item the Google
 * exporter deals with, from the server root through container kinds to the single items inside
 * them. Each is a static readonly field, so it is built once when the class is first used and
 * every caller refers to that same instance.
 */
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Talnelio.Common.EcmGoogleExporter;
using System.Security.Cryptography.X509Certificates;
using Google.Apis.Auth.OAuth2.Requests;
using System.Net.Http;
using System.Net.Http.Headers;
using Talnelio.Common.EcmExporter;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Download;
using Google.Apis.Calendar.v3;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using File = Google.Apis.Drive.v2.Data.File;


namespace Talnelio.Common.EcmGoogleExporter
{
    public sealed class BuiltInItemTypes
    {
        /// <summary>
        /// Plural names such as Calendars pair with singular ones such as Calendar. The string
        /// passed to each constructor is the only thing that tells the instances apart here.
        /// </summary>
        public static readonly GoogleItemType Server = new GoogleItemType("Server");
        public static readonly GoogleItemType Documens = new GoogleItemType("Documens");
        public static readonly GoogleItemType Document = new GoogleItemType("Document");
        public static readonly GoogleItemType Contacts = new GoogleItemType("Contacts");
        public static readonly GoogleItemType Contact = new GoogleItemType("Contact");
        public static readonly GoogleItemType Calendars = new GoogleItemType("Calendars");
        public static readonly GoogleItemType Calendar = new GoogleItemType("Calendar");
        public static readonly GoogleItemType Event = new GoogleItemType("Event");
        public static readonly GoogleItemType Albums = new GoogleItemType("Albums");
        public static readonly GoogleItemType Album = new GoogleItemType("Album");
        public static readonly GoogleItemType Photo = new GoogleItemType("Photo");



    }
}
