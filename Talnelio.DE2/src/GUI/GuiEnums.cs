namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// What a drop does; the values are those of System.Windows.Forms.DragDropEffects, which the
	/// visual manager casts to it.
	/// </summary>
	public enum DragDropAction
	{
		None = 0,
		Copy = 1,
		Move = 2
	}

	/// <summary>
	/// The parts an info store panel shows.
	/// </summary>
	public enum InfoStorePanelType
	{
		Full,
		Catalog,
		Properties,
		TargetTreeview
	}

	/// <summary>
	/// Which stores a search looks in.
	/// </summary>
	public enum FindLookIn
	{
		All,
		OnlySources,
		OnlyTarget,
		CurrentlySelectSource
	}

	/// <summary>
	/// How the text searched for is read.
	/// </summary>
	public enum FindUse
	{
		None,
		Wildcards,
		RegularExpresions
	}

	/// <summary>
	/// Which items a search returns.
	/// </summary>
	public enum FindItemTypes
	{
		All,
		Containers,
		Items
	}
}

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// The order a grid column is sorted in; the values match System.Windows.Forms.SortOrder.
	/// </summary>
	public enum SortOrder
	{
		Unknown,
		Ascending,
		Descending
	}
}
