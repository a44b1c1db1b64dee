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
		SP2013Online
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
		MicrosoftTeams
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
		Both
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
