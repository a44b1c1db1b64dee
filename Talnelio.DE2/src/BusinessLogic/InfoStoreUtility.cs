namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Provides a mechanism to determine how to handle various info store types as they are combined into a generic type. This allows us to avoid putting this logic in the UI.
	/// </summary>
	public static class InfoStoreUtility
	{
		/// <summary>
		/// Provides the generic type of a given info store.
		/// </summary>
		/// <param name="infoStore">Info store to evaluate.</param>
		/// <returns>The generic type of the given info store.</returns>
		public static InfoStoreGenericType GetInfoStoreGenericType(InfoStore infoStore)
		{
			return GetInfoStoreGenericType(infoStore.InfoStoreType);
		}

		/// <summary>
		/// Provides the generic type of the given info store type.
		/// </summary>
		/// <param name="type">Type of the info store to evaluate.</param>
		/// <returns>The generic type of the type.</returns>
		public static InfoStoreGenericType GetInfoStoreGenericType(InfoStoreType type)
		{
			// Any type not listed, including enum values added later, maps to Unknown.
			switch (type)
			{
				case InfoStoreType.FileSystem:
				case InfoStoreType.HyperWave:
				case InfoStoreType.UnknownFileSystemType:
					return InfoStoreGenericType.FileSystem;

				case InfoStoreType.Documentum:
				case InfoStoreType.eRoom:
				case InfoStoreType.Exchange:
				case InfoStoreType.LiveLink:
				case InfoStoreType.LotusNotes:
				case InfoStoreType.SPS2001:
				case InfoStoreType.DocuShare:
				case InfoStoreType.HummingbirdDM:
				case InfoStoreType.AquaLogic:
				case InfoStoreType.Confluence:
                case InfoStoreType.OracleWCI:
                case InfoStoreType.Google:
                case InfoStoreType.FileNet:
                case InfoStoreType.HCP:
				case InfoStoreType.HPEContent:
				case InfoStoreType.ContentServer:
				case InfoStoreType.DocumentumCloud:
					return InfoStoreGenericType.Xml;

				case InfoStoreType.SPS2003:
				case InfoStoreType.SPS2007:
				case InfoStoreType.SPS2010:
				case InfoStoreType.SPS2013:
				case InfoStoreType.SPRemote:
				case InfoStoreType.SPS2013Online:
				case InfoStoreType.SPS2016:
				case InfoStoreType.SPS2019:
					return InfoStoreGenericType.SharePoint;

				case InfoStoreType.Onedrive:
					return InfoStoreGenericType.Onedrive;

				case InfoStoreType.MicrosoftTeams:
					return InfoStoreGenericType.MicrosoftTeams;

				case InfoStoreType.Files:
				case InfoStoreType.Clipboards:
				case InfoStoreType.Transformation:
				case InfoStoreType.Synchronization:
				case InfoStoreType.Copy:
				default:
					return InfoStoreGenericType.Unknown;
			}
		}

		/// <summary>
		/// Does the given info store use a remote service?
		/// </summary>
		/// <param name="infoStore">Info store to check.</param>
		/// <returns>True if the info store uses a remote service, False otherwise.</returns>
		public static bool IsUsingRemoteService(InfoStore infoStore)
		{
			return IsUsingRemoteService(infoStore.InfoStoreType);
		}

		/// <summary>
		/// Does the given type use a remote service?
		/// </summary>
		/// <param name="type">Type to check.</param>
		/// <returns>True if the type uses a remote service, False otherwise.</returns>
		public static bool IsUsingRemoteService(InfoStoreType type)
		{
			// SPS2013, SPRemote and every unlisted type, including SPS2019, return false.
			switch (type)
			{
				case InfoStoreType.SPS2007:
				case InfoStoreType.SPS2010:
				case InfoStoreType.SPS2016:
				case InfoStoreType.SPS2013Online:
					return true;
				case InfoStoreType.SPS2013:
				case InfoStoreType.SPRemote:
				default:
					return false;
			}
		}

		/// <summary>
		/// Get the version number based on the Info Store.
		/// MOSSver = "15" for InfoStoreType.SPS2013.
		/// MOSSver = "16" for InfoStoreType.SPS2013Online, InfoStoreType.SPS2016 and InfoStoreType.SPS2019.
		/// MOSSver = "14" for InfoStoreType.SPRemote and InfoStoreType.SPS2010.
		/// MOSSver = "12" for InfoStoreType.SPS2007.
		/// else MOSSver = "11"
		/// </summary>
		public static string GetSPInfoStoreVersion(InfoStoreType type)
		{
			// Example: SPS2010 and SPRemote both give "14". SPS2003 and every non-SharePoint type
			// fall through to "11".
			if (type == InfoStoreType.SPS2013)
				return "15";
			if (type == InfoStoreType.SPS2013Online)
				return "16";
			if (type == InfoStoreType.SPRemote)
				return "14";
			if (type == InfoStoreType.SPS2010)
				return "14";
			if (type == InfoStoreType.SPS2007)
				return "12";
			if (type == InfoStoreType.SPS2016)
				return "16";
			if (type == InfoStoreType.SPS2019)
				return "16";
			return "11";
		}

		/// <summary>
		/// Is the type SPS2013Online or SPS2016?
		/// </summary>
		/// <param name="type"></param>
		/// <returns>bool</returns>
		public static bool IsInfoStoreTypeOnlineOr2016(InfoStoreType type)
		{
			// SPS2019 is not included and returns false.
			return (type == InfoStoreType.SPS2013Online || type == InfoStoreType.SPS2016);
		}

		/// <summary>
		/// Is info store an SPS 2007 or above?
		/// </summary>
		/// <param name="isType">The type</param>
		/// <returns></returns>
		public static bool IsInfoStoreTypeSps2007Plus(InfoStoreType isType)
		{
			// SPS2003 and every non-SharePoint type return false.
			return (isType == InfoStoreType.SPS2007 ||
					isType == InfoStoreType.SPS2010 ||
					isType == InfoStoreType.SPS2013 ||
					isType == InfoStoreType.SPRemote ||
					isType == InfoStoreType.SPS2013Online ||
					isType == InfoStoreType.SPS2016 ||
                    isType == InfoStoreType.SPS2019);
		}

		/// <summary>
		/// Does the info store type support quick launch?
		/// </summary>
        /// <param name="infoStoreType">The type</param>
		/// <returns></returns>
		public static bool IsInfoStoreSupportsQuickLaunch(InfoStoreType infoStoreType)
		{
            // Only SPRemote and SPS2013Online are excluded. Every other type, including
            // non-SharePoint ones, returns true.
            if (infoStoreType == InfoStoreType.SPRemote || infoStoreType == InfoStoreType.SPS2013Online)
                return false;
            return true;
		}

		/// <summary>
		/// Does the info store type support top navigation?
		/// </summary>
		/// <param name="infoStoreType"></param>
		/// <returns></returns>
		public static bool IsInfoStoreSupportsTopNavigation(InfoStoreType infoStoreType)
		{
			// This has the same exclusions as quick launch: only SPRemote and SPS2013Online return
			// false.
			if (infoStoreType == InfoStoreType.SPRemote || infoStoreType == InfoStoreType.SPS2013Online)
				return false;
			return true;
		}
	}
}
