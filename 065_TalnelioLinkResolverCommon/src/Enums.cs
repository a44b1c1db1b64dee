namespace Talnelio.LinkResolver.Common
{
    /// <summary>
    /// Names each content source. IncrementalMigration, Dashboard and ListReloadingImplementation
    /// also appear as values here. The values are implicit starting at 0, so inserting a member
    /// shifts every later number.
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
        Unknown
    }

    /// <summary>
    /// One value for each dashboard operation in IDBHandler.
    /// </summary>
    public enum DashboardOperationType
    {
        GetRecentlyOpenedProjects,
        RegisterRecentlyOpenedProject,
        UpdateRecentlyOpenedProject,
        UnRegisterRecentlyOpenedProject,
        GetCommitDetails,
        RegisterCommitDetails,
        CheckIfProjectExists
    }

    /// <summary>
    /// One value for each incremental operation in IDBHandler.
    /// </summary>
    public enum IncrementalOperationType
    {
        CheckIfListEntryExists,
        GetRegisteredItemId,
        RegisterListItems,
        RegisterNewList,
        UnRegisterIncrementalItem,
        UnRegisterIncrementalListInfo
    }

    /// <summary>
    /// Storage back ends that a handler can use.
    /// </summary>
    public enum BackEndType
    {
        SqlCe,
        Xml,
        SPList,
        SQLite
    }

}
