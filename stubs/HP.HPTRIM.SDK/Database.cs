// Stand-in for the HPE Content Manager SDK (HP.HPTRIM.SDK): no registry serves it. A dataset is a folder
// under the folder named by the setting HPTRIM.DatasetsFolder (appSetting) or HPTRIM_DATASETS_FOLDER
// (environment variable): <DatasetsFolder>\<dataset id>\. In a dataset folder each sub-folder is a container
// record (record type "Folder"), each file a document record (record type "Document"); "<name>.meta" beside
// a record holds its metadata as Key=Value lines (PropertyIds names such as RecordAuthor, Number=, RecordType=,
// Behaviour=, Field.<name>= user fields, CanSee=/CanView=/... location names separated by ';');
// "<file>.revisions\" holds its revisions (one file each, in name order); "Locations.txt" lists locations as
// Type;Name;Email lines. Sign-in: the credentials are kept, never checked (no account is signed in).
// Only the members the exporter calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace HP.HPTRIM.SDK
{
    public enum ClientAuthenticationMechanism { Windows, Workgroup }

    public class TrimException : Exception
    {
        public TrimException(string message) : base(message) { }
    }

    public static class TrimApplicationBase
    {
        public static string TrimBinariesLoadPath { get; set; }

        /// <summary>The stand-in has no native binaries to load.</summary>
        public static void Initialize()
        {
        }
    }

    public class Database : IDisposable
    {
        public const string DatasetsFolderSetting = "HPTRIM.DatasetsFolder";
        public const string DatasetsFolderVariable = "HPTRIM_DATASETS_FOLDER";

        private Dataset _dataset;

        public string Id { get; set; }
        public string WorkgroupServerName { get; set; }
        public int WorkgroupServerPort { get; set; }
        public ClientAuthenticationMechanism AuthenticationMethod { get; set; }
        public bool IsConnected { get { return _dataset != null; } }

        internal Dataset Dataset
        {
            get
            {
                if (_dataset == null) throw new TrimException("The database is not connected.");
                return _dataset;
            }
        }

        /// <summary>Sign-in is not served: no user name or password is checked and no account signs in.</summary>
        public void SetAuthenticationCredentials(string userName, string password)
        {
        }

        public void Connect()
        {
            if (string.IsNullOrEmpty(WorkgroupServerName))
                throw new TrimException("No workgroup server name was given.");
            if (string.IsNullOrEmpty(Id))
                throw new TrimException("No dataset id was given.");
            string root = ConfigurationManager.AppSettings[DatasetsFolderSetting];
            if (string.IsNullOrEmpty(root))
                root = Environment.GetEnvironmentVariable(DatasetsFolderVariable);
            if (string.IsNullOrEmpty(root))
                throw new TrimException("The datasets folder setting (" + DatasetsFolderSetting + " or " + DatasetsFolderVariable + ") is not set.");
            string folder = Path.Combine(root, Id);
            if (!Directory.Exists(folder))
                throw new TrimException("Dataset " + Id + " not found on " + WorkgroupServerName + ".");
            _dataset = Dataset.Open(folder);
        }

        public void Dispose()
        {
            _dataset = null;
        }
    }
}
