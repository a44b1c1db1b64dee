/*
 * Shared enums for client side, info store location and kind, farm size, solution loading, report
 * kind and save kind. Utils parses InfoStoreType and InfoStoreLocation from strings and maps
 * InfoStoreType values to database table names. Renaming a member therefore changes which strings
 * parse to it.
 */
namespace DPMT.Common.Utilities
{
    public enum ClientSide
    {
        Deployer,
        ManagementTool
    }

    public enum InfoStoreLocation
    {
        Source,
        Target,
        Unknown
    }

    public enum InfoStoreModificationType
    {
        CommandRemoved,
        CommandAdded,
        CommandExecuted,
        RootAdded,
        RootRemoved
    }

    /// <summary>
    /// GetMatchingInfoStoreType matches these names case-insensitively against type names with
    /// their suffixes removed. Unknown is the fallback when nothing matches. Members get numbers in
    /// declaration order, so inserting one shifts the values of every member after it.
    /// </summary>
    public enum InfoStoreType
    {
        Documentum,
        eRoom,
        Exchange,
        FileSystem,
        LiveLink,
        LotusNotes,
        SPS2001,
        SPS2003,
        SPS2007,
        HummingbirdDM,
        HyperWave,
        DocuShare,
        Unknown,
        AquaLogic,
        SPS2010,
        Confluence,
        OracleWCI
    }

    public enum FarmType
    {
        SingleServer,
        SmallFarm,
        MediumOrLargeFarm,
        Unknown
    }

    /// <summary>
    /// LoadEnterpriseSolution
    /// </summary>
    public enum LoadEnterpriseSolution
    {
        FromFile,
        FromService,
        Unknown
    }

    public enum ReportType
    {
        CommitReport,
        DeployReport,
        AllReport,
        GlobalLog,
        CommandLog,
        AllLog,
        All
    }

    public enum SaveType
    {
        Solution,
        Normal
    }

    public enum SPS2003FarmType
    {
        SingleComputer,
        SmallFarm,
        MediumLargeFarm
    }
}
