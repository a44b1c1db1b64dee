using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    #region Property

    /// <summary>
    /// Describes one metadata field of the export; identity is the Id alone, so two instances with
    /// the same Id compare equal even if title, type or choices differ.
    /// </summary>
    public class Property : IXmlWritable
    {
        #region private variables

        private string myId;
        private string myTitle;
        private bool myRequired;
        private bool myRestricted;
        private bool myAllowsGroups;
        private PropertyType myPropertyType;
        private ArrayList myChoices;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new optional <see cref="Property"/>
        /// </summary>
        /// <param name="id">The id of the property.</param>
        /// <param name="title">The title of the property.</param>
        /// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
        public Property(string id, string title, PropertyType propertyType) : this(id, title, propertyType, false) { }


		/// <summary>
		/// Creates a new <see cref="Property"/>
		/// </summary>
		/// <param name="id">The id of the property.</param>
		/// <param name="title">The title of the property.</param>
		/// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
		/// <param name="choices">The choices for the property.</param>
		public Property(string id, string title, PropertyType propertyType, params object[] choices) : this(id, title, propertyType, false, choices)
        {
        }


		/// <summary>
		/// Creates a new <see cref="Property"/>
		/// </summary>
		/// <param name="id">The id of the property.</param>
        /// <param name="title">The title of the property.</param>
        /// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
        /// <param name="required">Whether the property is required.</param>
        public Property(string id, string title, PropertyType propertyType, bool required) : this(id, title, propertyType, required, null)
        {
        }


		/// <summary>
		/// Creates a new <see cref="Property"/>
		/// </summary>
		/// <param name="id">The id of the property.</param>
		/// <param name="title">The title of the property.</param>
		/// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
		/// <param name="userMultiType">The <see cref="UserMultiType"/> of the property.</param>
		public Property(string id, string title, PropertyType propertyType, UserMultiType userMultiType) : this(id, title, propertyType, false, userMultiType, null)
		{
		}






		/// <summary>
		/// Creates a new <see cref="Property"/>
		/// </summary>
		/// <param name="id">The id of the property.</param>
		/// <param name="title">The title of the property.</param>
		/// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
		/// <param name="required">Whether the property is required.</param>
		/// <param name="choices">The choices for the property.</param>
		public Property(string id, string title, PropertyType propertyType, bool required, object[] choices) : this(id, title, propertyType, required, UserMultiType.UsersOnly, choices)
		{
		}


		/// <summary>
		/// Creates a new <see cref="Property"/>
		/// </summary>
		/// <param name="id">The id of the property.</param>
		/// <param name="title">The title of the property.</param>
		/// <param name="propertyType">The <see cref="PropertyType"/> of the property.</param>
		/// <param name="required">Whether the property is required.</param>
		/// <param name="userMultiType">The <see cref="UserMultiType"/> of the property.</param>
		/// <param name="choices">The choices for the property.</param>
		public Property(string id, string title, PropertyType propertyType, bool required, UserMultiType userMultiType, object[] choices)
		{
			#region Validation

			// Choices are accepted only for Choice and MultipleChoice types; a null array passes
			// for any type, and an empty array still fails this check for other types.
			if (choices != null)
			{
				if ((propertyType != PropertyType.Choice) && (propertyType != PropertyType.MultipleChoice))
					throw new ArgumentException(Res.Strings.NonChoiceWithChoices, Res.Strings.Choices);
			}

			#endregion

			Id = id;

			// Only UsersAndGroups turns AllowsGroups on; every other constructor passes UsersOnly,
			// so AllowsGroups stays false unless set later.
			if (userMultiType == UserMultiType.UsersAndGroups)
				AllowsGroups = true;

			Title = title;
			this.PropertyType = propertyType;
			Required = required;

            // Choices is never null after construction: a null or empty array gives an empty list.
            // The items are copied into a new list, so later changes to the caller's array do not
            // affect this property.
            if ((choices != null) && (choices.Length > 0))
            {
                Choices = new ArrayList(choices.Length);
                Choices.AddRange(choices);
            }
            else
                Choices = new ArrayList(0);
        }
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets the id of the property.
		/// </summary>
		public string Id
		{
			get { return myId; }
			private set { myId = value; }
		}


		/// <summary>
		/// Gets the title of the property.
		/// </summary>
		public string Title
		{
			get { return myTitle; }
			private set { myTitle = value; }
		}


		/// <summary>
		/// Gets whether the property is required.
		/// </summary>
		public bool Required
		{
			get { return myRequired; }
			private set { myRequired = value; }
		}


		/// <summary>
		/// Gets or sets whether the choices for a <see cref="PropertyType.Choice"/> or
		/// <see cref="PropertyType.MultipleChoice"/> property are restricted.
		/// <seealso cref="Choices"/>
		/// </summary>
		public bool Restricted
		{
			get { return myRestricted; }
			set { myRestricted = value; }
		}


        /// <summary>
        /// Gets or sets whether <see cref="PropertyType.User"/> or <see cref="PropertyType.UserMulti"/>
        /// properties allow groups to be selected.
        /// </summary>
        public bool AllowsGroups
        {
            get { return myAllowsGroups; }
            set { myAllowsGroups = value; }
        }


		/// <summary>
		/// Gets or sets the <see cref="PropertyType"/> of the property.
		/// </summary>
		public PropertyType PropertyType
		{
			get { return myPropertyType; }
            set { myPropertyType = value; }
		}


		/// <summary>
		/// Gets or sets the possible choices for this property.  This is only relevant if the <see cref="PropertyType"/> is
		/// <see cref="PropertyType.Choice"/> or <see cref="PropertyType.MultipleChoice"/>.
		/// <seealso cref="Restricted"/>
		/// </summary>
		public ArrayList Choices
		{
			get { return myChoices; }
            set { myChoices = value; }
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Writes the Xml representation of this item to the passed writer.
		/// </summary>
		/// <param name="writer">The <see cref="XmlTextWriter"/>.</param>
		public void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement(Res.Strings.PropertyXmlNode);
			writer.WriteAttributeString(Res.Strings.Id, Id);
			writer.WriteAttributeString(Res.Strings.Title, Title);
			writer.WriteAttributeString(Res.Strings.PropertyType, PropertyType.ToString());

			// Optional flags are written only when true, so an absent attribute means false to a
			// reader of the export.
			if (Required)
				writer.WriteAttributeString(Res.Strings.Required, Required.ToString());

			// Restricted is emitted only for choice types, so a Restricted flag set on any other
			// type is dropped from the XML.
			if ((this.PropertyType == PropertyType.Choice) || (this.PropertyType == PropertyType.MultipleChoice))
			{
				if (Restricted)
					writer.WriteAttributeString(Res.Strings.Restricted, Restricted.ToString());
			}

            // AllowsGroups is emitted only for User and UserMulti properties and only when true.
            if (((this.PropertyType == PropertyType.UserMulti) && (AllowsGroups)) || ((this.PropertyType == PropertyType.User) && (AllowsGroups)))
                writer.WriteAttributeString(Res.Strings.AllowsGroups, AllowsGroups.ToString());

            #region write choices

            // The Choices element is left out entirely when the list is null or empty, rather than
            // written as an empty element.
            if (Choices != null)
			{
                if (Choices.Count > 0)
                {
                    writer.WriteStartElement(Res.Strings.Choices);

                    foreach (object item in Choices)
                    {
                        // Dates use a fixed format without fractional seconds instead of the
                        // culture-dependent ToString, so the output does not depend on the
                        // machine's culture; a null item becomes an empty element.
                        if (item is DateTime)
                            writer.WriteElementString(Res.Strings.Item, ((DateTime)item).ToString(Res.Strings.XmlDateTimeFormatNoFraction));
                        else
                            writer.WriteElementString(Res.Strings.Item, (item == null) ? String.Empty : item.ToString());
                    }

                    writer.WriteEndElement();
                }
			}

			#endregion

			writer.WriteEndElement();
		}


		/// <summary>
		/// Returns the title of the property.
		/// </summary>
		/// <returns>The title of the property.</returns>
		public override string ToString()
		{
			return Title;
		}

		#endregion

        #region Equals and GetHashCode

        /// <summary>
        /// Returns the hashcode of the property using the id of the property.
        /// </summary>
        /// <returns>The hashcode of the property using the id of the property.</returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals, which also compares only Id; a null Id throws
            // here.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Determines whether two objects are equal by comparing the Id.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>Whether the two object instances are equal.</returns>
        public override bool Equals(object obj)
        {
            Property prop = obj as Property;

            if (prop != null)
            {
                // The comparison is ordinal and case-sensitive, while PropertySet keys ignore
                // case, so two properties can be unequal here yet collide in a set.
                return prop.Id.Equals(Id);
            }
            else
            {
                return false;
            }
        }

        #endregion
    }

    #endregion
}
