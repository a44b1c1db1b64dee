using System;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// A command executed, removed or modified in an info store.
	/// </summary>
	public class InfoStoreCommandEventArgs : EventArgs
	{
		public readonly InfoItemCommand Command;

		public InfoStoreCommandEventArgs(InfoItemCommand command)
		{
			Command = command;
		}
	}

	/// <summary>
	/// A property mapping added, modified or removed in an info store.
	/// </summary>
	public class InfoStoreMappingEventArgs : EventArgs
	{
		public readonly PropertyMapping Mapper;

		public InfoStoreMappingEventArgs(PropertyMapping mapper)
		{
			Mapper = mapper;
		}
	}

	/// <summary>
	/// A delete command run during deployment.
	/// </summary>
	public class DeploymentItemComamndEventArgs : EventArgs
	{
		public readonly DeleteItemCommand Command;

		public DeploymentItemComamndEventArgs(DeleteItemCommand command)
		{
			Command = command;
		}
	}
}
