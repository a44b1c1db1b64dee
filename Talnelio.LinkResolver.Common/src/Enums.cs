/*
 * Enumerations shared across the link resolver: content source types, dashboard and incremental
 * operations, and storage back ends. Several members are aliases declared with = to an earlier
 * member. An alias has the same number as its target, so the two compare equal, and only one of
 * them can appear as a case label in a switch.
 */
namespace Talnelio.LinkResolver.Common
{
    /// <summary>
    /// Values count up from 0 in declaration order (LotusNotes 0, Documentum 22, Unknown 26), so
    /// any stored or serialised number depends on this order.
    /// </summary>
    public enum EcmType
    {
        LotusNotes,
        SPS2003,
        SPS2007,
        SPS2010,
        SPS2013,
        O365,
        SPS2013Online,
        SPS2013Remote,
        SPRemote,
        LiveLink,
        Confluence,
        DocuShare,
        eRoom,
        AquaLogic,
        HCP,
        HPEContent,
        ContentServer,
        DocumentumCloud,
        FileNet,
        OracleWCI,
        Google,
        HummingbirdDM,
        Documentum,
        IncrementalMigration,
        Dashboard,
        ListReloadingImplementation,
        Unknown,
        // Names the link resolver's handlers and service use; appended so earlier numbers stay.
        NotSet = Unknown,
        Incremental = IncrementalMigration,
        /// <summary>
        /// A member without = takes the previous member's value plus one, so after Incremental (23)
        /// DashboardOperations becomes 24, the same value as Dashboard.
        /// </summary>
        DashboardOperations,
        DashboardDetails = DashboardOperations,
        /// <summary>
        /// Counting continues from DashboardDetails, so LN is 25 and each following name is one
        /// more than the one before it.
        /// </summary>
        LN,
        LL,
        LLWithNames,
        CS,
        ROOMS,
        ERoom,
        ConfluenceCloud,
        Sharepoint2007,
        SP2007,
        SP2007Sftp,
        SP2010,
        SP2010Sftp,
        SP2013,
        WSS3,
        SPS2016,
        SPS2019,
        FileShare,
        Generic,
        SPSWebPart,
        SPSNavigationTerm,
        SPSNavigationTermSet,
        SPSNavigationLink,
        SPSSitePage,
        SPSListJump,
        SPSListPage,
        SPSSiteServerRelative,
        SPSSite,
        SPSBlogHome
    }

    /// <summary>
    /// The base operations are numbered 0 to 6, and every later name is an alias of one of them, so
    /// both naming schemes map to the same values.
    /// </summary>
    public enum DashboardOperationType
    {
        GetRecentlyOpenedProjects,
        RegisterRecentlyOpenedProject,
        UpdateRecentlyOpenedProject,
        UnRegisterRecentlyOpenedProject,
        GetCommitDetails,
        RegisterCommitDetails,
        CheckIfProjectExists,
        // The names the dashboard query builder and the SQLite handler use for the same operations.
        GetProject = GetRecentlyOpenedProjects,
        GetRecentProjects = GetRecentlyOpenedProjects,
        InsertingProject = RegisterRecentlyOpenedProject,
        InsertRecentProject = RegisterRecentlyOpenedProject,
        UpdatingProject = UpdateRecentlyOpenedProject,
        UpdateRecentProject = UpdateRecentlyOpenedProject,
        DeletingProject = UnRegisterRecentlyOpenedProject,
        RemoveRecentProject = UnRegisterRecentlyOpenedProject,
        GetCommitedProject = GetCommitDetails,
        InsertCommitedProject = RegisterCommitDetails,
        InsertCommitDetails = RegisterCommitDetails,
        ValidatingCount = CheckIfProjectExists
    }

    /// <summary>
    /// Numbered 0 to 5; the two alias names listed for each operation share its number.
    /// </summary>
    public enum IncrementalOperationType
    {
        CheckIfListEntryExists,
        GetRegisteredItemId,
        RegisterListItems,
        RegisterNewList,
        UnRegisterIncrementalItem,
        UnRegisterIncrementalListInfo,
        // The names the incremental query builder and the SQLite handler use for the same operations.
        ValidatingListRegistryRecord = CheckIfListEntryExists,
        ListEntryCountFromIIQ = CheckIfListEntryExists,
        SelectingRegisteredItem = GetRegisteredItemId,
        GetIncrementalItemId = GetRegisteredItemId,
        InsertingItemRegistryRecord = RegisterListItems,
        InsertIncrementalItem = RegisterListItems,
        InsertingListRegistryRecord = RegisterNewList,
        InsertListInfo = RegisterNewList,
        SelectingDeletedItem = UnRegisterIncrementalItem,
        DeleteIncrementalListItem = UnRegisterIncrementalItem,
        DeletingListRecords = UnRegisterIncrementalListInfo,
        DeleteIncrementalListInfo = UnRegisterIncrementalListInfo
    }

    /// <summary>
    /// SqlCe is 0, Xml 1, SPList 2 and SQLite 3; the aliases reuse 0 and 3.
    /// </summary>
    public enum BackEndType
    {
        SqlCe,
        Xml,
        SPList,
        SQLite,
        // The names the query builders use.
        SqlServerCe = SqlCe,
        SqlLite = SQLite
    }

}
