/*
 * Defines the contract for an item handler: connect with a username and password, list folders and
 * items under a parent folder, download a document to a file name, and read calendar or document
 * access rules and property sets.
 */
using Talnelio.Common.EcmExporter;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2.Data;
using Permission = Google.Apis.Drive.v2.Data.Permission;

namespace Talnelio.Common.EcmGoogleExporter.Handlers {

    public interface IItemHandler {
        bool Connect( string username, string password );
        void Close();
        IEnumerable<Item> GetItems( Folder parent );
        IEnumerable<Folder> GetFolders( Folder parent );
        void DownloadItem( Document document, string filename );
        IList<AclRule> GetCalendarAcl( Item item );
        IList<Permission> GetDocumentAcl( Item item );
        IEnumerable<PropertySet> PropertySets { get; }
    }

    public interface IItemHandler<T> : IItemHandler {
        Folder CreateFolder( Folder parent, T entry );
        /// <summary>
        /// A sequence comes back, so one entry may yield several items or none.
        /// </summary>
        IEnumerable<Item> CreateItem( Folder parent, T entry );
    }
}
