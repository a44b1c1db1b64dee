namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The composite types of property sets are numbers each store chooses; 0 is the default set
	/// that every property set gets unless a store gives another.
	/// </summary>
	public static class PropertySetCompositeType
	{
		public const int Default = 0;
	}

	/// <summary>
	/// Marks the commands that deploy items; a delete run while one of them runs is recorded as
	/// run during deployment.
	/// </summary>
	public interface IDeployCommand
	{
	}

	/// <summary>
	/// Marks the commands shown in a context menu only while Shift is held.
	/// </summary>
	public interface IShiftPressedCommand
	{
	}

	/// <summary>
	/// Tells whether a target item has a structure problem (CheckStructure of its store finds
	/// one), so that the tree shows it in red.
	/// </summary>
	public static class TargetValidator
	{
		public static bool IsProblematic(InfoItem item)
		{
			if (item == null || item.InfoStore == null || !item.InfoStore.IsTarget)
				return false;
			return item.InfoStore.CheckStructure(item).ContainsKey(item);
		}
	}
}
