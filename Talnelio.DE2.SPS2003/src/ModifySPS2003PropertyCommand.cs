/*
 * Records a change to one property of an item as a commit step; ConcreteExecute does no local work
 * and returns true. CommandType tells the pipeline whether to update a lookup, create the list
 * first, or modify the property. GetProperties writes the property Id, the item Id and the item
 * type name, and SetProperties reads them back by index. GetParameters appends the property path
 * after the item details.
 */
using System;
using System.Collections;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class ModifySPS2003PropertyCommand : CommitItemCommand
	{
		#region Fields

		private InfoItemProperty _infoItemProperty;

		#endregion

		#region Constructors

		public ModifySPS2003PropertyCommand()
		{
		}

		public ModifySPS2003PropertyCommand(InfoItem item, InfoItemProperty property)
			: base(item)
		{
			_commitInfoItem = item;
			_infoItemProperty = property;
		}

		#endregion



		#region Public Members
		#region Overriden Methods

		public override bool CanExecuteAsync
		{
			get { return false; }
		}

		public override CommitCommandType CommandType
		{
			get
			{
				//if list was not yet committed we have to create it 
				if (FirstItem is SPS2003BaseList)
				{
					// The lookup test comes first, so an external lookup property on an
					// automatically created or not-yet-stored list still yields
					// UpdateLookupProperty.
					if (_infoItemProperty!=null &&  _infoItemProperty.IsLookupProperty && !_infoItemProperty.IsInternalLookupProperty)
					{
						return CommitCommandType.UpdateLookupProperty;
					}
					SPS2003BaseList firstCommitBaseList = (SPS2003BaseList)FirstItem;
					if (firstCommitBaseList.IsAutomaticallyCreated)
						return CommitCommandType.CreateNewItemWithDefaultProperties;
					if (!firstCommitBaseList.InfoStore.ItemExists(firstCommitBaseList))
						return CommitCommandType.CreateNewItemWithDefaultProperties;
				}
				// Items that are not lists always get ModifyProperty.
				return CommitCommandType.ModifyProperty;
			}
		}

		public override string Description
		{
			get { return "Modifying property"; }
		}

		public InfoItemProperty InfoItemProperty
		{
			get { return _infoItemProperty; }
		}

		protected override bool ConcreteExecute()
		{

			return true;
		}

		public override ArrayList GetProperties()
		{
			// Order matters: SetProperties reads the property Id at index 0, the item Id at 1 and
			// the type name at 2.
			return new ArrayList()
                   {
                       _infoItemProperty.Id,
                       _commitInfoItem.Id,
                       _commitInfoItem.GetType().ToString(),
                   };
		}
		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
		{
			int dbid = int.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[2].ToString());
			// The property is always reloaded as SPS2003InfoItemProperty, whatever its stored
			// type.
			_infoItemProperty = (InfoItemProperty)container.GetInfoItemByDbId(dbid, typeof(Talnelio.DE2.SPS2003.MetaData.SPS2003InfoItemProperty));
			InfoItem item = (InfoItem)container.GetInfoItemByDbId(int.Parse(properties[1].ToString()), type);
			_commitInfoItem = item;
			_infoItem = item;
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
			// Added whether or not _infoItem is set, as set name and property name joined by a
			// backslash, e.g. "Documents\Title"; it needs a property that belongs to a set.
			parameters.Add(_infoItemProperty.InfoItemPropertySet.Name + "\\" + _infoItemProperty.Name);

			return parameters;
		}

		#endregion

		#endregion
	}
}
