namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The kind of system an info store stands for. RuleSetConverter parses the names
	/// case-insensitively, so a rename breaks stored rule sets.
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
		UnknownFileSystemType,
		AquaLogic,
		SPS2010,
		Confluence,
		OracleWCI,
		SPS2013,
		SPRemote,
		SPS2013Online,
		SPS2016,
		SPS2019,
		Google,
		FileNet,
		HCP,
		HPEContent,
		ContentServer,
		DocumentumCloud,
		Onedrive,
		MicrosoftTeams,
		Files,
		Clipboards,
		Transformation,
		Synchronization,
		Copy,
		SPS2007Online,
		SPS2010Online,
		SPS2015Online,
		SPS2016Online,
		SPO,
		SPO_CSOM,
		SPO_Local,
		SP2013Online,
		Blog,
		Contents,
		DesignLibraries,
		DiskContentSource,
		DocumentumFileSystem,
		ECMWorkspace,
		Fx2DaSite,
		Fx3DaSite,
		Group,
		InternalGroup,
		Microsoft2010FileSystem,
		MsDriveFileSystem,
		NewDa,
		O365Directory,
		O365ExchangeOnline,
		OfficeSPage,
		OfficeSPage4,
		PLATFORM,
		PortalSite,
		ProjectServer,
		Repository2010,
		RepositoryOnline,
		SPOMigrationManager,
		SPRemoteWeb,
		SPRemoteWebApp,
		SPS2003FileSystem,
		SPS2003Xml,
		SPS2007FileSystem,
		SPS2007Xml,
		SPS2010FileSystem,
		SPS2010Xml,
		SPS2013Xml,
		SPS2016Xml,
		SPSArea,
		SPSAreaList,
		SPSList,
		SPSTargetStore,
		SPSWSS,
		SPScript,
		SPSite,
		SPWSS,
		SPWeb,
		SPWebApp,
		SharePoint,
		SharePoint2007Migration,
		SharePoint2010Migration,
		SharePoint2013Migration,
		SharePoint2016Migration,
		SharePointFileSystem,
		SharePointListSystem,
		SharePointOnlineTenant,
		Sp2007NativeHandler,
		Sp2013ProfilesSite,
		Sp2013TaxonomySite,
		TEAMSITE,
		TfsServerVersionControlFileSystem,
		TzGateway,
		WSSSOURCE,
		WebApplication,
		WxrXml
	}

	/// <summary>
	/// The families InfoStoreUtility groups the info store types into.
	/// </summary>
	public enum InfoStoreGenericType
	{
		Unknown,
		FileSystem,
		Xml,
		SharePoint,
		Onedrive,
		MicrosoftTeams,
		NTFS_LIBRARY,
		MIGRATION,
		LiveLink,
		CSV_File,
		Listitem,
		DocumentClass,
		DiscussionClass,
		ProductionKey,
		SPRow,
		WelcomPageIStore,
		Offline,
		Sql
	}

	/// <summary>
	/// The side of the project an info store is opened on.
	/// </summary>
	public enum InfoStoreLocation
	{
		Source,
		Target,
		Repository,
		Unknown,
		Both,
		Server,
		FileSystem,
		Disconnected,
		Local,
		Remote,
		NetworkShare,
		MigrationApi
	}

	/// <summary>
	/// The SharePoint server version a store talks to (see InfoStore.SharepointType).
	/// </summary>
	public enum SharePointServer
	{
		SPOther,
		SP13,
		SP16,
		SP19,
		SPOnline
	}
}
