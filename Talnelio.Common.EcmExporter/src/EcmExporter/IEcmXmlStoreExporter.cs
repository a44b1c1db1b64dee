/*
 * Declares the contract an exporter meets to connect to a content source, walk its folders and
 * items, download items and attachments, and read access lists, roles and entities. Many bool
 * properties are capability flags that a caller can check before using the matching members, such
 * as pause and resume, filtering, counting and custom options. The interface only declares
 * members; Connect, Init and Close are listed together, but nothing here enforces an order between
 * them.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.ExecutionReport;
using System.Windows.Forms;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Takes no arguments and returns nothing, so a handler of pauseAndResumeEvent gets no state
    /// from the call itself.
    /// </summary>
    public delegate void PauseAndResumeDelegate();
    public interface IEcmXmlStoreExporter
    {
        event PauseAndResumeDelegate pauseAndResumeEvent;
        /// <summary>
        /// Shares its name with the delegate type; where a type is expected, the name still means
        /// the delegate, so the event's type is unaffected.
        /// </summary>
        void PauseAndResumeDelegate();
        string Name { get; }
        string Version { get; }
        bool IsConnected { get; }
        bool IsDBConnected { get; }
        bool IsFolderAnalyzable { get; }
        /// <summary>
        /// Gives its outcome twice: the bool result, and failure text through errorMessage.
        /// </summary>
        bool TestConnection(out string errorMessage);
        bool RequiresAuthentication { get; }
        bool SupportsPauseResume { get; }
        bool SuportsPartialMigration { get; }
        bool RequiresStaThreadModelExport { get; }
        bool RequiresOpenAuthentication { get; }
        bool SupportsRemoteAccess { get; }

        /// <summary>
        /// Callers that leave out runAsCommandLine pass false.
        /// </summary>
        bool Connect(string connection, string username, string password, bool runAsCommandLine = false);
        bool Init();
        void Close();

        //General
        Folder[] GetRootFolders();
        Folder[] GetSubFolders(Folder parent);
        Folder[] GetSubFoldersLite(Folder parent);
        void GetFolder(Folder folder);
        void GetFoldersize(Folder folder, AnalysisReport analysisReport);
        void IsAnalyzableFolder(Folder[] folder);
        PropertySet GetFilterFields();
        int GetItemCount(Folder parent);
        /// <summary>
        /// useORcondtion picks how the filters combine; SupportOrFilteringCondition reports whether
        /// an implementation offers that choice.
        /// </summary>
        Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems);   // Filters included
        PropertySet[] GetPropertiesSets();
        EcmView[] GetViews();

        // Downloading
        bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage);
        bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames);
        bool SupportLiteExport { get; }
        bool SupportFullExport { get; }
        bool SupportOrFilteringCondition { get; }
        /// <summary>
        /// Overload keyed by a unique id alone, with no Folder or Item; unlike the other overload
        /// it returns no error text.
        /// </summary>
        bool DownloadItem(string uniqueId, string destinationPath, string filename);
        bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename);
        string GetFilterXmlForItem(Item item);

        // Filtering
        bool SupportsFiltering { get; }
        bool SupplyFilters { get; }
        bool SupportsCounting { get; }

        // Execution reporting
        bool SupportsThreads { get; }
        IExecutionReport ExecutionReport { get; }
        /// <summary>
        /// Returns the same report type as the ExecutionReport property.
        /// </summary>
        IExecutionReport Stop();
        void Pause();
        void Resume();
        ImageList IconsImageList { get; }
        /// <summary>
        /// This overload and the next give an index into IconsImageList, one from an Item and one
        /// from a numeric item type.
        /// </summary>
        int GetImageListIconIndex(Item item);
        int GetImageListIconIndex(int itemType);

        AccessControlList GetFolderACL(Folder folder);
        AccessControlList GetItemACL(Item item);
        Permission[] GetPermissions();
        Role[] GetRoles();
        SecurityEntity GetEntityDetails(string id);

        /// <summary>
        /// Receives a System.Threading.ManualResetEvent from the caller.
        /// </summary>
        void SetMRE(System.Threading.ManualResetEvent mre);


        bool AppsRunning { get; }
        string[] RunningApps { get; }

        bool SupportsCustomOptions { get; }
        bool HasUniqueVersionComments { get; }
        /// <summary>
        /// Takes the options as a plain object, matching the object-typed CustomOptions property.
        /// </summary>
        Common.EcmExporterWizard.CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options);
        object CustomOptions { get; set; }

        string CustomOptionsData { get; set; }

        string ExportSpecData { get; set; }
        string TypePropertyName { get; }
        Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        Dictionary<string, int> GroupWithMaximumUsers { get; set; }
        string[] FoldersToExport { get; set; }
        string PreviousRePortLoacation { get; set; }
        bool IsPartialMigration { get; set; }
    }
}
