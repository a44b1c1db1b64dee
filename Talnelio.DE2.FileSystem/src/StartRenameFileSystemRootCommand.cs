/*
 * Starts renaming one selected root in one of two ways. Without a new name, it hands the first
 * item to the visual manager's BeginRenameItem for the user to edit and reports success. With a
 * name, it runs RenameFileSystemRootCommand synchronously and returns that command's result.
 */
#region Using Directives

using System.Collections;
using System.Windows.Forms;

using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Command for editing the name of a root
	/// </summary>
	public class StartRenameFileSystemRootCommand : InfoStoreVisualManagerCommandBase
	{
		private readonly string _newName;
		
		public StartRenameFileSystemRootCommand()
		{}

		public StartRenameFileSystemRootCommand(InfoStoreVisualManager manager, InfoItem infoItem)
			: this(manager, infoItem, null)
		{
		}

		public StartRenameFileSystemRootCommand(InfoStoreVisualManager manager, InfoItem infoItem, string newName )
			:base(manager, infoItem)
		{
			_newName = newName;
		}

		public override bool SupportsMultipleItems
		{
			get{return false;}
		}

		protected override bool ConcreteEnabled
		{
			get
			{			
				if (!base.ConcreteEnabled)
					return false;

				return (_infoItem != null &&
						(this.FirstItem != null &&
						this.FirstItem is FileSystemRootFolder) && 
						this.FirstItem.InfoStore.IsReady);
			}
		}

		protected override bool ConcreteExecute()
		{   
			// The two-argument constructor passes null here, so that constructor always leads to
			// the interactive rename.
			if (_newName == null)
			{
				_manager.BeginRenameItem(this.FirstItem);
				return true;
			}

			if (!(this.FirstItem is FileSystemRootFolder))
				return false;

			Command cmd = new RenameFileSystemRootCommand((FileSystemRootFolder)this.FirstItem, _newName);

			// Launch the rename Command
			return cmd.Execute();
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			// The new name is appended after the base parameters, even when it is null.
			parameters.AddRange(base.GetParameters());
			
			parameters.Add(_newName);

			return parameters;
		}

	}
}
