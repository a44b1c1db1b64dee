/*
 * Option flags that can be combined, each carrying the display text shown for it.
 */
using System;
using Talnelio.Common;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
	/// <summary>
	/// The values are distinct powers of two, so any set of options fits into one value; for
	/// example 1|2 = 3 means consider folders and look recursively.
	/// </summary>
	[Flags]
	public enum AllChildrenPropertyValueFlags
	{
		[EnumDisplayName(DisplayName="Consider folders")]
		ConsiderFolders = 1,
		[EnumDisplayName(DisplayName="Look recursive")]
		LookRecursive = 2,
		[EnumDisplayName(DisplayName="Accept empty containers")]
		AcceptEmptyContainers = 4,
		[EnumDisplayName(DisplayName="Ignore already deployed items")]
		IgnoreDeployedItems = 8,
	}
}
