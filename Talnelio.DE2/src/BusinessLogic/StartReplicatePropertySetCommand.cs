#region

using System;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The start command of the duplication of a property set. Descriptions, enabled status, restore/save etc is handled in this
	/// class.
	/// </summary>
	public class StartReplicatePropertySetCommand : InfoStoreVisualManagerCommandBase
	{
		#region Constructors
		/// <summary>
		/// Just instances a <see cref="StartReplicatePropertySetCommand"/>.
		/// </summary>
		public StartReplicatePropertySetCommand()
		{
		}

		/// <summary>
		/// Just instances a <see cref="StartReplicatePropertySetCommand"/>.
		/// </summary>
		/// <param name="manager"><see cref="InfoStoreVisualManager"/>
		/// of the item (<see cref="_manager"/>)</param>
		/// <param name="infoItem"> <see cref="InfoItem"/> from where the store is
		/// extracted (<see cref="_infoItem"/>)</param>
		public StartReplicatePropertySetCommand(InfoStoreVisualManager manager, InfoItem infoItem)
			: base(manager, infoItem)
		{
		}
		#endregion
		#region Properties
		/// <summary>
		/// Short description of the results of the 
		/// command ( Duplicate PropertySet )
		/// </summary>
		public override string Description
		{
			get
			{
				return "Duplicate PropertySet";
			}
		}

		/// <summary>
		/// The property <see cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/> of 
		/// <see cref="InfoStoreVisualManagerCommandBase.Item"/> have to be true, and the store
		/// have to support modifications (<see cref="InfoStore.AllowsModifications"/>) 
		/// The composite type of the property set must not
		/// be 'Default'.
		/// </summary>
		protected override bool ConcreteEnabled
		{
			get
			{
				if (!base.ConcreteEnabled)
				{
					return false;
				}
				// Default composite sets cannot be duplicated. ConcreteExecute also throws for
				// them.
				return _manager.InfoStore.AllowsModifications 
                    && FirstItem is PropertySetItem 
                    && ((PropertySetItem) FirstItem).BaseInfoItemPropertySet.CompositeType != PropertySetCompositeType.Default;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Creates a new <see cref="InfoItemPropertySet"/> with all the same properties
		/// that the property set that wants to be duplicated.
		/// A name of the form {original name} (Copy {n}) is computed, where
		/// n is a number that will be incremented until no
		/// <see cref="InfoItemPropertySet">PropertySet</see> with the same name exists in the store.
		/// </summary>
		/// <returns>True if no problems, false otherwise</returns>
		protected override bool ConcreteExecute()
		{
			InfoItemPropertySet infoItemPropertySetOriginal = ((PropertySetItem) FirstItem).BaseInfoItemPropertySet;

			int compositeType = infoItemPropertySetOriginal.CompositeType;
			InfoStore infoStore = ((PropertiesInfoStore) _manager.InfoStore).BaseInfoStore;

			string name = infoStore.NewPropertySetName(compositeType);
			string infoType = " ";

			if(compositeType == PropertySetCompositeType.Default)
			{
				throw new NullReferenceException("listType");
			}

			// The copy keeps the original's composite items set and composite type.
			InfoItemPropertySet newInfoItemPropertySet = new InfoItemPropertySet(
				name,infoType, infoStore, 
				false, 
				infoItemPropertySetOriginal.CompositeItemsPropertySet, 
				compositeType);

			foreach (InfoItemProperty originalProperty in infoItemPropertySetOriginal)
			{
				// Names that already exist in the new set are skipped, so duplicate property names
				// copy only once.
				if( newInfoItemPropertySet[originalProperty.Name] == null )
				{
					InfoItemProperty newProperty = originalProperty.Clone();
					newInfoItemPropertySet.Add(newProperty);
				}
			}
			System.Collections.Hashtable infoItemPropertySetNames = new System.Collections.Hashtable();
			foreach( InfoItemPropertySet set in infoItemPropertySetOriginal.InfoStore.PropertySets)
			{
				// Hashtable.Add throws if two sets in the store share a name.
				infoItemPropertySetNames.Add(set.Name, set);
			}
			int i =1;
			bool inStore;
			do
			{
				inStore = false;
				// The sequence runs "X (Copy)", "X (Copy 2)", "X (Copy 3)" and so on. The first
				// unused name is kept.
				name = infoItemPropertySetOriginal.Name + " (Copy" + (i==1?")": " "+ i + ")");
				i++;
				if( infoItemPropertySetNames[name] != null)
					inStore = true;
			}
			while(inStore);
			newInfoItemPropertySet.Name = name;

            foreach(PropertySetItem psi in FirstItem.InfoStore.Roots)
			{
				if(psi.BaseInfoItemPropertySet == newInfoItemPropertySet)
				{
					psi.Name = name;
					_manager.SelectCreatedInfoItem(psi);
					break;
				}

			}

			return true;
		}
		#endregion
	}
}
