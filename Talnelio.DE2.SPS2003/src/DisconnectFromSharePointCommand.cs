/*
 * Removes a SharePoint-backed info store from its project and, unless the store sits on a network
 * share, replaces it with a fresh store of the matching class at the same location. The store type
 * is captured when the command is built, while the location and the personal-storage, title and
 * on-premise flags are read from the manager's current store at execute time. Execution backs the
 * project up, then removes the old store, then adds the replacement. AddedInfoStore exposes the
 * result; it stays null before execution, for network-share stores, and for any store type the
 * selection chain does not cover.
 */
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
	public class DisconnectFromSharePointCommand : Command
	{
		private InfoStore _infoStore;
		private readonly InfoStoreVisualManager _manager;
		private readonly InfoStoreType _infoStoreType;

		public DisconnectFromSharePointCommand(InfoStoreVisualManager manager)
		{

			_manager = manager;
			// Captured once, so the replacement class follows the store type seen at construction
			// even if the manager's store changes later.
			_infoStoreType = manager.InfoStore.InfoStoreType;

		}
		public override bool CanExecuteAsync
		{
			get { return true; }
		}

		public override string Description
		{
			get
			{
				if (_manager == null || _manager.InfoStore == null)
					return "Removing share point data from project";
				return string.Format("Removing {0} from project", _manager.InfoStore.Title);
			}
		}

		protected override bool ConcreteExecute()
		{
			// These values are read before the old store is removed, because the replacement is
			// chosen from them and created at the same location afterwards.
			InfoStoreLocation newLocation = _manager.InfoStore.Location;
			bool isOneDrive = _manager.InfoStore.IsPersonalStorage;
			bool isMicrosoftTeams = _manager.InfoStore.Title == "Microsoft Teams";
			bool isOnPremiseAsOnline = _manager.InfoStore.IsOnPremiseAsOnline;
			
			// Network-share stores end here: nothing is backed up, removed or added.
			if (newLocation == InfoStoreLocation.NetworkShare)
				return true;

			
			InfoProject activityProject = _manager.InfoStore.InfoProject;

			// The backup runs before any removal, so it captures the project with the old store
			// still attached.
			activityProject.BackUpBeforeDisconnect();
			
			//Clear API off options on disconnect
			if (newLocation == InfoStoreLocation.MigrationApi)
			{
				//Clear API Is Using options
				Options.OptionMigrationApi_IsUsing = false;
			}


			// The old store is removed before the new one is added. The chain below picks the
			// class from the captured type; for the online type the title, personal-storage and
			// on-premise checks run in that order, so a store matching several gets the first. A
			// type the chain does not list leaves the project without a replacement store.
			if (_manager.InfoStore != null)
				activityProject.RemoveStore(_manager.InfoStore);

			//Add new 
			if (_infoStoreType == InfoStoreType.SPS2003) //2003
				_infoStore = activityProject.AddStore(typeof(SPS2003InfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2007) //2007
				_infoStore = activityProject.AddStore(typeof(SPS2007InfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2010) //2010
				_infoStore = activityProject.AddStore(typeof(SPS2010InfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2013) //2013
				_infoStore = activityProject.AddStore(typeof(SPS2013InfoStore), newLocation);
			else if(_infoStoreType == InfoStoreType.SPRemote) //Remote
				_infoStore = activityProject.AddStore(typeof(SPRemoteInfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2013Online) //Online
				if(isMicrosoftTeams)
					_infoStore = activityProject.AddStore(typeof(SPSMicrosoftTeamsInfoStore), newLocation);
				else if(isOneDrive)
					_infoStore = activityProject.AddStore(typeof(SPSOneDriveInfoStore), newLocation);
				else if (isOnPremiseAsOnline)
					_infoStore = activityProject.AddStore(typeof(SPSOnPremiseServerInfoStore), newLocation);
				else
					_infoStore = activityProject.AddStore(typeof(SPS2013OnlineInfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2016) //2016
				_infoStore = activityProject.AddStore(typeof(SPS2016InfoStore), newLocation);
			else if (_infoStoreType == InfoStoreType.SPS2019) //2019
				_infoStore = activityProject.AddStore(typeof(SPS2019InfoStore), newLocation);
			// Returns true on every path, including when no store was added.
			return true;

		}


		public InfoStore AddedInfoStore
		{
			get { return _infoStore; }
		}
	}
}
