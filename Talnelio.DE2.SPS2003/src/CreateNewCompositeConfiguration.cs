/*
 * Gathers the inputs for creating a new composite item under a target item: title, description,
 * creation type, and a list template and a property set, each chosen by name. Setting TemplateName
 * or PropertySetName resolves the matching object at once. The constructor runs those setters last
 * because a struct constructor must assign every field first, and the setters read TargetItem and
 * InfoStore.
 */
using Talnelio.DE2.BusinessLogic;
using System;

namespace Talnelio.DE2.SPS2003
{
	public struct CreateNewCompositeConfiguration
	{
		public SPS2003InfoStore			InfoStore;
		public CompositeInfoItem		TargetItem;
		public string					Title;
		public string					Description;
		public CreateNewType			Type;
		private string					_templateName;
		private SPS2003ListTemplate		_template;
		private string					_propertySetName;
		private InfoItemPropertySet		_propertySet;
		
		public CreateNewCompositeConfiguration( CompositeInfoItem targetItem, string title, string description, string templateName, string propertySetName, CreateNewType type )
		{
			if ( targetItem == null )
			{
				throw new ArgumentNullException( "targetItem" );
			}

			InfoStore				= (SPS2003InfoStore)targetItem.InfoStore;
			TargetItem				= targetItem;
			Title					= title;
			Description				= description;
			this.Type				= type;

			// Starting from a known name and a null object lets the setters below do the first
			// lookup; an argument equal to this start value skips the lookup and leaves the object
			// null.
			_templateName			= "";
			_template				= null;

			_propertySetName		= "";
			_propertySet			= null;

			TemplateName			= templateName;
			PropertySetName			= propertySetName;
		}

		public SPS2003ListTemplate Template
		{
			get
			{
				return this._template;
			}
		}
		public string TemplateName
		{
			get
			{
				return this._templateName;
			}

			set
			{
				if ( this._templateName == value )
				{
					return;
				}
				this._templateName = value;

				if ( this._templateName != null )
				{
					// The search runs over the target's supported list templates, with the target
					// cast to SPS2003Site; if no name matches, or the name is null, the template
					// resolved earlier stays in place.
					foreach ( SPS2003ListTemplate listTemplate in ((SPS2003Site)TargetItem).SupportedListTemplates )
					{
						if ( listTemplate.Name == this._templateName )
						{
							this._template = listTemplate;
							return;
						}
					}
				}
			}
		}

		public InfoItemPropertySet PropertySet
		{
			get
			{
				return this._propertySet;
			}
		}
		public string PropertySetName
		{
			get
			{
				return this._propertySetName;
			}

			set
			{
				if ( this._propertySetName == value )
				{
					return;
				}

				this._propertySetName = value;

				// A null name keeps whatever property set was resolved before.
				if ( this._propertySetName == null )
				{
					return;
				}

				this._propertySet = this.InfoStore.PropertySets[ this._propertySetName ];
				// A hidden or template property set is not used directly: a duplicate of its
				// properties is registered as a new set, marked visible and non-template, and the
				// stored name switches to that new set's name.
				if ( this._propertySet != null && ( this._propertySet.IsHidden || this._propertySet.IsTemplate ) )
				{
					this._propertySet = this.InfoStore.CreatePropertySet( this._propertySet.DuplicatePropertySet().Properties, this._propertySet.CompositeType );

					this._propertySet.IsHidden = false;
					this._propertySet.IsTemplate = false;

					this._propertySetName = this._propertySet.Name;
				}
			}
		}
	}
}
