using System.Collections.Generic;
using Talnelio.Common.Commands;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic.Interfaces
{
	/// <summary>
	/// Rewrites the links between migrated items in the commands of a commit (registered by the
	/// program in the container).
	/// </summary>
	public interface IInternalLinkResolver
	{
		void ResolveInternalLinks(IEnumerable<Command> commands);
	}

	/// <summary>
	/// Splits the items of a list that passes the list threshold over several targets (registered
	/// by the program in the container).
	/// </summary>
	public interface ISplitForTargetExecutor
	{
		bool Execute(InfoItemCollection items, InfoItemCollection targetItems, IProgressStatusIndicator progressStatusIndicator);
		void Execute(InfoItemCollection items, int listThreshold);
	}
}
