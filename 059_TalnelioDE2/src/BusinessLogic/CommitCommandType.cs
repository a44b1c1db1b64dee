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
		SecurityAcl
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
