/*
 * Deletes a list of security entities from one item's store, handing each entity to its own
 * RemoveItemSecurityEntityCommand. It records which deletions succeeded and which failed. The
 * command is enabled only if the store's security reports every entity as deletable. The whole run
 * is bracketed by StartManagingSecurity and EndManagingSecurity on the first item's store.
 * Afterwards, FailedToDelete and SucceedToDelete expose read-only views of the outcome.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.BusinessLogic.Security.Commands;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class StartRemoveItemSecurityEntityCommand : InfoItemCommand, ISecurityEntityVisualCommand, ISecurityEntityRemove
	{
		private readonly List<SecurityEntity> _entities;
		private List<SecurityEntity> _failedToDelete;
		private List<SecurityEntity> _succeedToDelete;
		private bool _forAcl;


		public StartRemoveItemSecurityEntityCommand()
		{
		}

		public StartRemoveItemSecurityEntityCommand(InfoItem item, List<SecurityEntity> entities)
			: base(item)
		{
			_entities = entities;
			_failedToDelete = new List<SecurityEntity>();
			_succeedToDelete = new List<SecurityEntity>();
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				InfoStoreSecurity security = FirstItem.InfoStore.InfoStoreSecurity;
				// One entity that cannot be deleted disables the command. An empty list passes the
				// loop and leaves it enabled.
				foreach (SecurityEntity entity in _entities)
				{
					if (!security.CanBeDeleted(entity))
						return false;
				}
				return true;
			}
		}

		protected override bool ConcreteExecute()
		{
			try
			{
				// The finally block pairs this call with EndManagingSecurity, even when a deletion
				// throws or the user declines.
				FirstItem.InfoStore.StartManagingSecurity();

				bool returnValue = true;
				// A single confirmation covers all entities, and the entity count is passed to the
				// message. A No answer makes the first loop pass return false before any deletion
				// is attempted.
				var res = MessageBoxManager.Instance.Show(null, "DeleteSecurityEntity", _entities.Count);
				foreach (SecurityEntity entity in _entities)
				{
					if (res == System.Windows.Forms.DialogResult.No)
						return false;
					bool deleted = new RemoveItemSecurityEntityCommand(FirstItem,entity).Execute();
					// A failure sets the overall result to false, but the loop continues. For
					// example, with three entities where only the second fails, all three are
					// attempted, the failed list holds one, and the method returns false.
					if (!deleted)
					{
						returnValue = deleted;
						_failedToDelete.Add(entity);
					}
					else
						_succeedToDelete.Add(entity);
				}
				return returnValue;
			}
			finally
			{
				FirstItem.InfoStore.EndManagingSecurity();
			}
		}
		#region ISecurityEntityCommand
		public override System.Collections.ArrayList GetParameters()
		{
			System.Collections.ArrayList parameters = new System.Collections.ArrayList();
			if (FirstItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			if (_entities != null) 
				parameters.Add(_entities.Count);
			return parameters;
		}

		public override string Description
		{
			get
			{
				// With three entities this reads "Deleting (3) entities".
				return string.Format("Deleting ({0}) entities", _entities.Count );				
			}
		}

		public SecurityEntity SecurityEntity
		{
			get
			{
				// Only the first entity is returned. An empty list makes the list indexer throw
				// ArgumentOutOfRangeException.
				return _entities[0];
			}
		}

		public bool ForAcl
		{
			get 
			{
				return _forAcl;
			}
			set
			{
				_forAcl = value;
			}
		}

		public IEnumerable<SecurityEntity> FailedToDelete
		{
			get
			{
				return _failedToDelete.AsReadOnly();
			}
		}

		public IEnumerable<SecurityEntity> SucceedToDelete
		{
			get
			{
				return _succeedToDelete.AsReadOnly();
			}
		}
		#endregion ISecurityEntityCommand
	}
}
