/*
 * Reads a custom configuration section that lists named services, each with a required type
 * string. The section exposes the "services" collection, which creates its elements and keys them
 * by name. Its add, remove and clear tags let a config file build, trim or reset the list,
 * including entries inherited from parent files.
 */
namespace Talnelio.Common.RemoteServiceHost.Configuration
{
	using System.Configuration;

	public class ServiceConfigurationElement : ConfigurationElement
	{
		[ ConfigurationProperty( "name", IsRequired = true, IsKey = true ) ]
		public string Name
		{
			get { return (string)( this[ "name" ] ); }
			set { this[ "name" ] = value; }
		}

		[ ConfigurationProperty( "serviceType", IsRequired = true ) ]
		public string ServiceType
		{
			get { return (string)( this[ "serviceType" ] ); }
			set { this[ "serviceType" ] = value; }
		}
	}

	public class ServiceElementCollection : ConfigurationElementCollection
	{
		public ServiceConfigurationElement this[ int index ]
		{
			get
			{
				return (ServiceConfigurationElement)BaseGet( index );
			}
			set
			{
				// Replaces in place: the old entry at the index is removed first, so the new one
				// takes that slot instead of pushing the old one along.
				if( BaseGet( index ) != null )
					BaseRemoveAt( index );
				BaseAdd( index, value );
			}
		}

		public new ServiceConfigurationElement this[ string name ]
		{
			get
			{
				// Looking up by key returns null when no element has that name.
				return (ServiceConfigurationElement)BaseGet( name );
			}
		}

		public override ConfigurationElementCollectionType CollectionType
		{
			get
			{
				return ConfigurationElementCollectionType.AddRemoveClearMap;
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new ServiceConfigurationElement();
		}

		protected override object GetElementKey( ConfigurationElement element )
		{
			// The name is the key, so two entries with the same name refer to one service.
			return ( (ServiceConfigurationElement)element ).Name;
		}

		public int IndexOf( ServiceConfigurationElement element )
		{
			return BaseIndexOf( element );
		}

		public void Add( ServiceConfigurationElement element )
		{
			BaseAdd( element );
		}
		
		protected override void BaseAdd( ConfigurationElement element )
		{
			// Passing false means that adding an element whose name already exists raises no
			// error, and the new element takes the place of the earlier one.
			base.BaseAdd( element, false );
		}

		public void Remove( ServiceConfigurationElement element )
		{
			// An element that is not in the collection is ignored, and removal itself goes by
			// name.
			if( BaseIndexOf( element ) >= 0 )
				BaseRemove( element.Name );
		}

		public void RemoveAt( int index )
		{
			BaseRemoveAt( index );
		}

		public void Remove( string name )
		{
			BaseRemove( name );
		}

		public void Clear()
		{
			BaseClear();
		}
	}

	public class ServicesConfigurationSection : ConfigurationSection
	{
		[ ConfigurationProperty( "services", IsDefaultCollection = false ) ]
		[ ConfigurationCollection( typeof( ServiceElementCollection ), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove" ) ]
		public ServiceElementCollection Services
		{
			get
			{
				return (ServiceElementCollection)( this[ "services" ] );
			}
		}
	}
}
