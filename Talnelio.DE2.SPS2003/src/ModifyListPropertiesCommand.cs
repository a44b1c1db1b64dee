/*
 * Records a change to a list's properties as a commit step; ConcreteExecute does no local work and
 * returns true. CommandType decides whether the pipeline must create the list or only modify its
 * properties. GetProperties writes the list's Id and type name, and SetProperties reads them back
 * to reload the list from an item container. The command runs synchronously only.
 */
using System;
using System.Collections;
using System.Globalization;
using Talnelio.DE2.Common;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class ModifyListPropertiesCommand : CommitItemCommand
	{
		#region Constructors

		public ModifyListPropertiesCommand()
		{
		}
		public ModifyListPropertiesCommand(SPS2003BaseList list)
			: base(list)
		{
			CommitInfoItem = Item;
		}

		#endregion

		#region Public Members
		#region Overriden Methods

		public override bool CanExecuteAsync
		{
			get { return false; }
		}

		public override string Description
		{
			get { return "Modifying List's properties"; }
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}

		public override ArrayList GetProperties()
		{
			return new ArrayList(2)
                   {
                       List.Id.ToString(CultureInfo.InvariantCulture),
                       List.GetType().ToString()
                   };
		}

		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
		{
			int dbid = int.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());
			SPS2003BaseList list = (SPS2003BaseList)container.GetInfoItemByDbId(dbid, type);
			_infoItem = list;
			_commitInfoItem = _infoItem;
		}

		#endregion

		public SPS2003BaseList List
		{
			get
			{
				if (!(Item is SPS2003BaseList))
					throw new DEUnexpectedException("Item is not a list");
				return (SPS2003BaseList)Item;
			}
		}

		public override CommitCommandType CommandType
		{
			get
			{
				//if list was not yet committed we have to create it 
				SPS2003BaseList firstCommitBaseList = (SPS2003BaseList)FirstItem;
				// FirstItem is cast, so anything other than SPS2003BaseList throws
				// InvalidCastException. An automatically created list yields
				// CreateNewItemWithDefaultProperties without asking the store; otherwise
				// ItemExists is queried, and false also means creation while true gives
				// ModifyProperty.
				if (firstCommitBaseList.IsAutomaticallyCreated ||
					!(firstCommitBaseList.InfoStore.ItemExists(firstCommitBaseList)))
					return CommitCommandType.CreateNewItemWithDefaultProperties;
				return CommitCommandType.ModifyProperty;
			}
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			if (_infoItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			return parameters;
		}
		#endregion
	}
}
