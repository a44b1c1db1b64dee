/*
 * Renames one file system root by asking the root's own info store to rename it. The command is
 * enabled while the command's InfoStore is ready and a root was given.
 */
#region Using Directives

using System.Collections;

using Talnelio.DE2.BusinessLogic;

#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Represents a command to rename a file system root.
	/// </summary>
	public class RenameFileSystemRootCommand : InfoItemCommand
	{
		#region Private Members

		private readonly FileSystemRootFolder _root;
		private readonly string _newName;
		private string _oldName;

		#endregion Private Members

		#region Constructor

		public RenameFileSystemRootCommand(FileSystemRootFolder root, string newName)
			: base(root)
		{
			_root = root;
			_newName = newName;
		}

		#endregion Constructor

		#region InfoItemCommand Overrides

		protected override bool ConcreteEnabled
		{
			get
			{			
				return (this.InfoStore.IsReady && _root != null);
			}
		}

		protected override bool ConcreteExecute()
		{
			// The name is read before RenameItem runs, while it still holds the old value.
			_oldName = _root.Name;

			// Rename the root in its info store
			_root.InfoStore.RenameItem(_root, _newName);

			return true;
		}

		/// <summary>
		/// Gives the store type name, store location, item url and new name, in that order. With no
		/// first item, the list holds only the new name.
		/// </summary>
		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			if (FirstItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}

			parameters.Add(_newName);
			return parameters;
		}

		#endregion InfoItemCommand Overrides
	}
}
