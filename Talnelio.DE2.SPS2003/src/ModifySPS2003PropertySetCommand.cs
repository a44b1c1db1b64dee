/*
 * Adds properties to a list's children property set, either in place or by building a new set. If
 * every given name is already in the current set, execution does nothing. Otherwise the target is
 * either the current set or a new one created under the store's property-set writer lock and
 * seeded with clones of the current properties, minus four built-in ones. After the given
 * properties are added, a new set that equals another set already in the store is dropped: the
 * list takes the existing set and the property list is remapped to its members. Otherwise the list
 * takes the target set and the old set's mappings are cloned onto it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Talnelio.Common;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class ModifySPS2003PropertySetCommand : CommitItemCommand
	{
		#region Fields

		private readonly bool _createNewPropertySet;
		private SPS2003BaseList _list;
		private InfoItemPropertySet _newPropertySet;
		/// <summary>
		/// Starts empty so SetProperties can append to it on a command built with the parameterless
		/// constructor.
		/// </summary>
		private List<InfoItemProperty> _infoItemProperties = new List<InfoItemProperty>();

		#endregion

		#region Constructors
		
		public ModifySPS2003PropertySetCommand()
		{
		}

		public ModifySPS2003PropertySetCommand(SPS2003BaseList list, IEnumerable<InfoItemProperty> infoItemProperties, bool createNewPropertySet)
			: this(list, new List<InfoItemProperty>(infoItemProperties), createNewPropertySet)
		{
		}
		public ModifySPS2003PropertySetCommand(SPS2003BaseList list, List<InfoItemProperty> infoItemProperties, bool createNewPropertySet)
			: base(list)
		{
			_commitInfoItem = list;
			// This constructor keeps the caller's list as given; the IEnumerable overload passes a
			// new copy.
			_infoItemProperties = infoItemProperties;
			_list = list;
			_createNewPropertySet = createNewPropertySet;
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
				// Only the automatic-creation flag is checked here; the store is not asked whether
				// the list exists.
				if (!_list.IsAutomaticallyCreated)
					return CommitCommandType.ModifyProperty;
				return CommitCommandType.CreateNewItemWithDefaultProperties;
			}
		}

		public override string Description
		{
			get { return "Modifying property set"; }
		}

		public List<InfoItemProperty> InfoItemProperties
		{
			get { return _infoItemProperties; }
		}

		public SPS2003BaseList List
		{
			get { return _list; }
		}

		protected override bool ConcreteExecute()
		{
			bool hasNew = false;
			// A property counts as new when the current set has no entry under its name; with
			// Title present and Owner missing, hasNew is true and both are added below.
			foreach (InfoItemProperty property in _infoItemProperties)
			{
				if (_list.ChildrenPropertySet[property.Name] == null)
				{
					hasNew = true;
					break;
				}
			}
			if (hasNew == false)
				return true;

			if (!_createNewPropertySet)
				_newPropertySet = _list.ChildrenPropertySet;
			else
			{
				LockCookie lockCookie = new LockCookie();
				try
				{
					// The lock covers only choosing the set name and building the set, and the
					// finally block releases it with the returned cookie even if construction
					// throws.
					lockCookie = _list.InfoStore.PropertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);

					string propertySetName = _list.InfoStore.NewPropertySetName(_list.ServerTemplate);
					int propertySetCompositeType = SPS2003InfoStore.CreatePropertySetCompositeType(_list.BaseType, _list.ServerTemplate);
					// The new set is local only when this command's InfoStore location is Server.
					bool propertySetIsLocal = ( InfoStore.Location == InfoStoreLocation.Server );
					_newPropertySet = new InfoItemPropertySet(
						propertySetName,
						"",
						_list.InfoStore,
						propertySetIsLocal,
						false,
						propertySetCompositeType);
				}
				finally
				{
					_list.InfoStore.PropertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref lockCookie);
				}
				// Name, URL, version and open-URL properties are not cloned into the new set.
				foreach (InfoItemProperty newProperty in _list.ChildrenPropertySet)
				{
					if (!(
						newProperty.Name == InfoItemProperty.NamePropertyName ||
						newProperty.Name == InfoItemProperty.UrlPropertyName ||
						newProperty.Name == InfoItemProperty.VersionPropertyName ||
						newProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName))
					{
						_newPropertySet.Add(newProperty.Clone());
					}
				}
			}

			foreach (InfoItemProperty property in new ArrayList(_infoItemProperties))
			{
				_newPropertySet.Add(property);
			}

			InfoItemPropertySet propertySetToAssign = null;
			// Only a newly built set is compared with existing sets; the reference check keeps it
			// from matching itself.
			if (_createNewPropertySet)
			{
				foreach (InfoItemPropertySet ps in InfoStore.PropertySets)
				{
					if (_newPropertySet.Equals(ps) && (_newPropertySet != ps))
					{
						propertySetToAssign = ps;
						break;
					}
				}
			}
			if (propertySetToAssign == null)
			{
				// The old reference is kept because the mappers are looked up on the old set after
				// the list has been reassigned.
				InfoItemPropertySet oldPropertySet = _list.ChildrenPropertySet;
				_list.ChildrenPropertySet = _newPropertySet;


				// Mappers are looked up on the previous set, so they are cloned onto the new set.
				if (oldPropertySet != _newPropertySet)
				{
					foreach (PropertyMapping mapping in _list.InfoStore.GetPropertySetMappers(oldPropertySet))
					{
						_list.InfoStore.AddPropertiesMapper(mapping.CloneToNewTargetSet(_newPropertySet));
					}
				}
			}
			else
			{
				// The new set is discarded in favour of the equal set already held by the store.
				_list.InfoStore.RemovePropertySet(_newPropertySet);
				_list.ChildrenPropertySet = propertySetToAssign;
				List<InfoItemProperty> list = new List<InfoItemProperty>();

				foreach (InfoItemProperty property in _infoItemProperties)
				{
					InfoItemProperty newProperty = propertySetToAssign[property.Name];
					// Each added name must exist in the equal set; a missing one throws
					// DEUnexpectedException.
					if (newProperty == null)
						throw new DEUnexpectedException();
					list.Add(newProperty);
				}
				// From here the property list holds the matching set's members, so GetProperties
				// writes their Ids.
				_infoItemProperties = list;
			}
			return true;
		}
	  

		public override ArrayList GetProperties()
		{
			// Layout: list Id, list type name, then one Id per property; SetProperties reads
			// properties from index 2.
			ArrayList list = new ArrayList(2 + _infoItemProperties.Count);
			list.Add(_list.Id.ToString());
			list.Add(_list.GetType().ToString());
			foreach (InfoItemProperty property in _infoItemProperties)
				list.Add(property.Id);
			return list;
		}

		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
		{
			int dbid = int.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());
			_list = (SPS2003BaseList)container.GetInfoItemByDbId(dbid, type);
			base.Item = _list;
			_commitInfoItem = _list;
			for (int i = 2; i < properties.Count; i++)
			{
				dbid = int.Parse(properties[i].ToString());
				InfoItemProperty property = (InfoItemProperty)container.GetInfoItemByDbId(dbid, typeof(MetaData.SPS2003InfoItemProperty));
				_infoItemProperties.Add(property);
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
			foreach (InfoItemProperty property in _infoItemProperties)
			{
				parameters.Add(property.Name);
			}
			// The flag is the last parameter, after the property names.
			parameters.Add(_createNewPropertySet);
			return parameters;
		}

		#endregion

		#endregion

	}
}
