/*
 * Removes the selected root items from their info store as an asynchronous command, enabled only
 * while the given FileSystemInfoStore is ready.
 */
#region Using Directives


using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;

#endregion

namespace Talnelio.DE2.FileSystem
{
	public class RemoveFileSystemRootCommand : Command
	{
		#region Private Memebers

		private readonly FileSystemInfoStore _infoStore;
		private readonly InfoItemCollection _infoItems;

		#endregion Private Members

		#region Constructors

		public RemoveFileSystemRootCommand(FileSystemInfoStore infoStore, InfoItemCollection infoItems)
		{
			_infoStore = infoStore;
			_infoItems = infoItems;
		}

		#endregion Constructors
		#region Command Overrides

		#region Properties
		public override bool CanExecuteAsync
		{
			get{return true;}
		}

		public override string Description
		{
			get{return "Remove file system root";}
		}

		protected override bool ConcreteEnabled
		{
			get
			{		
				return _infoStore.IsReady;
			}
		}

		#endregion Properties

		#region Methods
		/// <summary>
		/// The removal goes to the info store of the first item and takes the whole collection. A
		/// null or empty collection removes nothing and still returns true.
		/// </summary>
		protected override bool ConcreteExecute()
		{
			// Remove Root
			if (_infoItems != null && _infoItems.Count > 0)
				_infoItems[0].InfoStore.RemoveItem(_infoItems);

			return true;
		}
		#endregion Methods

		#endregion Command Overrides
	}
}
