namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The kind of work a commit command does.
	/// </summary>
	public enum CommitCommandType
	{
		Structure,
		FolderCreate,
		Upload,
		SecurityRoles,
		SecurityEntity,
		SecurityPreUpload,
		SecurityInheritance,
		SecurityAcl,
		// One name per commit command of the SharePoint stores and the program; the stores
		// dispatch on them one by one.
		Add,
		AddAdditionalInfo,
		AddAttachments,
		AddCTtoList,
		AddQuickLaunch,
		AddQuickLaunchNavigation,
		AddSecurityEntityMembers,
		AddSecurityRoleToSite,
		AddSystem,
		AddUserToSite,
		AddViewsToList,
		AddWebPartsToFile,
		AddWelcomePageWebParts,
		AssignContentTypes,
		BreakSecurityInheritance,
		CREATE_NEW_FILE,
		CREATE_NEW_ITEM,
		ChangeCheckOut,
		ChangeContents,
		CheckoutItem,
		ColumnSchema,
		Commit,
		CommitVersion,
		CopyFile,
		Create,
		CreateContentType,
		CreateDocument,
		CreateExplicitList,
		CreateFile,
		CreateFolder,
		CreateGroupInRootSite,
		CreateInfoPathFormTemplates,
		CreateItem,
		CreateList,
		CreateLookupProperty,
		CreateNewItemWithDefaultProperties,
		CreateOrUpdateEventReceiver,
		CreateSecurityEntity,
		CreateSecurityGroup,
		CreateSite,
		CreateSiteColumn,
		CreateTenant,
		CreateView,
		CustomDevelopmentPage,
		Delete,
		DeleteEventReceivers,
		EnableVersioning,
		Enterprise,
		GroupMember,
		ItemFiles,
		LookupUpdate,
		ManageAccessControlList,
		ModifyFileProperties,
		ModifyFolder,
		ModifyFolderProperties,
		ModifyItem,
		ModifyList,
		ModifyProperty,
		ModifySite,
		PublishVersioningItem,
		RemoveProperty,
		Rename,
		RenameItem,
		SetEventReceiverData,
		SetLookupValues,
		SetUri,
		StartMigrationJob,
		Update,
		UpdateItem,
		UpdateItemsProperties,
		UpdateLinkTable,
		UpdateListContent,
		UpdateListVisibilityRoles,
		UpdateLookupProperty,
		UpdateProfilePage,
		UpdateState,
		UpdateUniquePermissions,
		UploadItem,
		ValidateCommit,
		VirtualServer,
		WebParts
	}

	/// <summary>
	/// Where the security of a target item is taken from when it is deployed.
	/// </summary>
	public enum SecurityDeployOptions
	{
		None,
		SourceItem,
		CompositeHierarchy,
		DirectItems
	}

	/// <summary>
	/// Why an automatic migration stopped; null while none did.
	/// </summary>
	public enum MigrationErrorType
	{
		None
	}

	/// <summary>
	/// What the user asked for when picking a deployment target.
	/// </summary>
	public enum ActionType
	{
		Copy,
		CopyOrMove,
		Deploy
	}
}
