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
		AddQuickLaunch,
		AddQuickLaunchNavigation,
		AddSystem,
		AddViewsToList,
		AssignContentTypes,
		ChangeCheckOut,
		CheckoutItem,
		Commit,
		CommitVersion,
		CopyFile,
		CreateContentType,
		CreateDocument,
		CreateExplicitList,
		CreateInfoPathFormTemplates,
		CreateList,
		CreateLookupProperty,
		CreateOrUpdateEventReceiver,
		CreateSecurityGroup,
		CreateSite,
		CreateTenant,
		CustomDevelopmentPage,
		Delete,
		DeleteEventReceivers,
		EnableVersioning,
		ItemFiles,
		LookupUpdate,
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
		SetUri,
		StartMigrationJob,
		Update,
		UpdateItemsProperties,
		UpdateLinkTable,
		UpdateListContent,
		UpdateListVisibilityRoles,
		UpdateLookupProperty,
		UpdateProfilePage,
		UpdateState,
		UpdateUniquePermissions,
		ValidateCommit,
		VirtualServer,
		WebParts,
		// One kind under the name its commands report and the names the orderings of the SharePoint
		// 2003-2019 and Online stores and the commit's checks compare: the same value.
		CreateFolder = FolderCreate,
		CREATE_NEW_FILE = Upload,
		CreateFile = Upload,
		UploadItem = Upload,
		CreateItem = CreateSite,
		Create = CreateList,
		CREATE_NEW_ITEM = CreateList,
		ColumnSchema = CreateList,
		UpdateItem = ModifyProperty,
		CreateNewItemWithDefaultProperties = ModifyProperty,
		CreateView = AddViewsToList,
		CreateSiteColumn = CreateLookupProperty,
		SetLookupValues = UpdateLookupProperty,
		ChangeContents = AssignContentTypes,
		AddCTtoList = AssignContentTypes,
		GroupMember = SecurityEntity,
		CreateSecurityEntity = SecurityEntity,
		AddUserToSite = SecurityEntity,
		CreateGroupInRootSite = SecurityEntity,
		AddSecurityEntityMembers = SecurityPreUpload,
		ManageAccessControlList = SecurityAcl,
		BreakSecurityInheritance = SecurityInheritance,
		Enterprise = SecurityRoles,
		AddSecurityRoleToSite = SecurityRoles,
		AddWelcomePageWebParts = WebParts,
		AddWebPartsToFile = ItemFiles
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
