using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    #region PropertySet

    /// <summary>
    /// A named group of properties for documents or folders, keyed by property id without regard to
    /// case.
    /// </summary>
    public class PropertySet : IXmlWritable, ICloneable
    {
        #region private variables

        /// <summary>
        /// Case-insensitive keys mean ids differing only in case count as the same property within
        /// a set.
        /// </summary>
        private Dictionary<string, Property> myProperties = new Dictionary<string, Property>(StringComparer.InvariantCultureIgnoreCase);

        private string myId;
        private string myDescription;
        private bool myForFolder;
        private Property myDisplayNameProperty;

        #endregion

		#region Constructors

        /// <summary>
        /// Creates a new <see cref="PropertySet"/> with the specified id.
        /// </summary>
        /// <param name="id">The Id property of the PropertySet.</param>
        /// <param name="description">The Description property of the PropertySet.</param>
        /// <param name="forFolder">The ForFolder property of the PropertySet.</param>
        public PropertySet(string id, string description, bool forFolder)
        {
            Id = id;
            Description = description;
            ForFolder = forFolder;
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a <see cref="Property"/> to the <see cref="PropertySet"/>.
        /// <seealso cref="AddProperties"/>
        /// </summary>
        /// <param name="property">The property to add.</param>
        public void AddProperty(Property property)
        {
            // A duplicate id is silently ignored; the first property added with that id is kept.
            if (myProperties.ContainsKey(property.Id))
                return;

            myProperties.Add(property.Id, property);
        }


        /// <summary>
        /// Removes a <see cref="Property"/> from the <see cref="PropertySet"/>.
        /// </summary>
        /// <param name="property">The Property to remove.</param>
        public void RemoveProperty(Property property)
        {
            // Removal goes by id, so any property with a matching id is removed, not only the same
            // instance.
            if (!myProperties.ContainsKey(property.Id))
                return;

            myProperties.Remove(property.Id);
        }


        /// <summary>
        /// Adds an array of <see cref="Property"/> objects to the <see cref="PropertySet"/>.
        /// <seealso cref="AddProperty"/>
        /// </summary>
        /// <param name="properties">An array of <see cref="Property"/> objects to add.</param>
        public void AddProperties(Property[] properties)
        {
            foreach (Property property in properties)
                AddProperty(property);
        }

        /// <summary>
        /// Determines if the <see cref="PropertySet"/> contains the given <see cref="Property"/>.
        /// <seealso cref="Contains(string)"/>
        /// </summary>
        /// <param name="property">The Property to check.</param>
        /// <returns>True if the property is contained; otherwise false.</returns>
        public bool Contains(Property property)
        {
            return myProperties.ContainsKey(property.Id);
        }


        /// <summary>
        /// Determines if the <see cref="PropertySet"/> contains a <see cref="Property"/> by id.
        /// <seealso cref="Contains(Property)"/>
        /// </summary>
        /// <param name="propertyId">The id of the property to check.</param>
        /// <returns>True if the property is contained; otherwise false.</returns>
        public bool Contains(string propertyId)
        {
            return myProperties.ContainsKey(propertyId);
        }

        /// <summary>
        /// Equal when both sets hold the same number of properties and every property of this set
        /// matches one of psA by id, title (case-insensitive), Required, type and choice text.
        /// </summary>
        internal bool IsEqualTo(PropertySet psA)
        {
            PropertySet psB = this;

            #region equality

            if (object.ReferenceEquals(psA, psB))
                return true;


            // With equal counts and unique keys, the one-way containment check below is enough to
            // prove both directions.
            if (this.Properties.Length != psA.Properties.Length)
                return false;

            #endregion

            return PSBHasPSAProperties(psA);
        }

        /// <summary>
        /// Called on the other set: "this" is the set being searched, and the argument comes from
        /// the set being compared.
        /// </summary>
        private bool PSBHasPropertyOfPSA(Property psaProp)
        {
            if (!myProperties.ContainsKey(psaProp.Id))
                return false;

            Property psbProp = myProperties[psaProp.Id];

            #region comparison
            
            if (string.Compare(psbProp.Title, psaProp.Title, true) != 0)
                return false;

            if (psbProp.Required != psaProp.Required)
                return false;

            if (psbProp.PropertyType != psaProp.PropertyType)
                return false;

            #endregion

            return PropertiesAreEqual(psbProp, psaProp);
        }

        /// <summary>
        /// Choices compare as sets of their ToString text, ignoring order; duplicates are not
        /// counted, so {a, a, b} matches {a, b, b} because the counts match.
        /// </summary>
        private bool PropertiesAreEqual(Property psbProperty, Property psaProperty)
        {
            ArrayList psbPropChoices = psbProperty.Choices;

            #region speed mods

            // Both null counts as equal. The constructor never leaves Choices null, but the setter
            // can.
            if (psbPropChoices == null)
            {
                ArrayList psaPropChoices = psaProperty.Choices;
                if (psaPropChoices == null)
                    return true;
            }

            #endregion

            #region choice check
            
            if (((psaProperty.Choices == null) && (psbProperty.Choices != null))
                || ((psbProperty.Choices == null) && (psaProperty.Choices != null))
                || (psaProperty.Choices.Count != psbProperty.Choices.Count))
                return false;

            #endregion

            // A null choice item would throw here when ToString is called on it.
            Dictionary<string, bool> cache = new Dictionary<string, bool>(psaProperty.Choices.Count);

            foreach (object o in psaProperty.Choices)
                cache[o.ToString()] = true;

            foreach (object co in psbProperty.Choices)
            {
                if (!cache.ContainsKey(co.ToString()))
                    return false;
            }

            return true;
        }

        internal bool PSBHasPSAProperties(PropertySet psA)
        {
            int pslaCount = this.Properties.Length;
            int pslbCount = psA.Properties.Length;

            #region speed mods

            // A larger set cannot be contained in a smaller one.
            if (pslaCount > pslbCount)
                return false;

            #endregion

            Property[] properties = this.Properties;
            Property psaProp;

            for (int pa = 0; pa < properties.Length; pa++)
            {
                psaProp = properties[pa];

                if (!psA.PSBHasPropertyOfPSA(psaProp))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the <see cref="Property"/> with the passed id if it exists in the <see cref="PropertySet"/>,
        /// otherwise <i>null</i> (<i>Nothing</i> in Visual Basic) is returned.
        /// </summary>
        /// <param name="propertyId">The id of the <see cref="Property"/> to return.</param>
        /// <returns>A <see cref="Property"/> with the passed id.</returns>
        public Property GetPropertyById(string propertyId)
        {
            Property prop;

            if (myProperties.TryGetValue(propertyId, out prop))
                return prop;

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="Property"/> which provides the display name for the <see cref="PropertySet"/>.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="value"/> is not contained in the <see cref="PropertySet"/>.</exception>
        public Property DisplayNameProperty
        {
            get { return myDisplayNameProperty; }
            // The display-name property must already belong to the set, matched by id; null clears
            // it.
            set
            {
                #region Validation
                if (value != null)
                {
					if (!myProperties.ContainsKey(value.Id))
                        throw new ArgumentException(Res.Strings.MissingDisplayNameProperty);
                }
                #endregion

                myDisplayNameProperty = value;
            }
        }


        /// <summary>
        /// Writes the Xml representation of this item to the passed writer.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write to.</param>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement(Res.Strings.PropertySetXmlNode);
            writer.WriteAttributeString(Res.Strings.Name, Id);
            writer.WriteAttributeString(Res.Strings.Description, Description);
            writer.WriteAttributeString(Res.Strings.ForFolder, ForFolder.ToString());

            writer.WriteStartElement(Res.Strings.Properties);

            // Only property ids are written here; the full property definitions are expected to be
            // written elsewhere.
            foreach (Property item in myProperties.Values)
            {
                writer.WriteStartElement(Res.Strings.PropertyXmlNode);
                writer.WriteAttributeString(Res.Strings.Id, item.Id);

                // This is a reference check, so a different instance with the same id is not
                // marked as the display name.
                if (item == this.myDisplayNameProperty)
                    writer.WriteAttributeString(Res.Strings.DisplayNameProperty, true.ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

		/// <summary>
		/// Gets the properties in the <see cref="PropertySet"/>.
		/// </summary>
	    public Property[] Properties
	    {
		    // Each call builds a new array, so callers in loops should read it once and keep the
		    // result.
		    get
		    {
			    // there is a new array instance returned
			    // every time, so that its contents are safe
			    return new List<Property>(myProperties.Values).ToArray();
		    }
	    }

	    /// <summary>
        /// Gets the id of the <see cref="PropertySet"/>.
        /// </summary>
        public string Id
        {
            get { return myId; }
            private set { myId = value; }
        }


        /// <summary>
        /// Gets the description for the <see cref="PropertySet"/>.
        /// </summary>
        public string Description
        {
            get { return myDescription; }
            private set { myDescription = value; }
        }


        /// <summary>
        /// Gets whether the <see cref="PropertySet"/> pertains to folders.
        /// </summary>
        public bool ForFolder
        {
            get { return myForFolder; }
            private set { myForFolder = value; }
        }

        #endregion

        /// <summary>
        /// True when the other set has the same id (compared without case).
        /// </summary>
        public bool EqualsById(PropertySet other)
        {
            return other != null && string.Equals(Id, other.Id, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True when the other set was cloned from the same set as this one: it is for the same
        /// kind of item and holds every property of this set (the same Property objects).
        /// </summary>
        public bool SameOrigin(PropertySet other)
        {
            if (other == null || other.ForFolder != ForFolder)
                return false;
            foreach (Property property in myProperties.Values)
            {
                Property otherProperty;
                if (!other.myProperties.TryGetValue(property.Id, out otherProperty) || !ReferenceEquals(property, otherProperty))
                    return false;
            }
            return true;
        }

        #region ICloneable Members

        /// <summary>
        /// Clone a new <see cref="PropertySet"/> from this one.  All properties are cloned by reference.
        /// </summary>
        /// <returns>A new <see cref="PropertySet"/>, cloned from the current one.</returns>
        public object Clone()
        {
            // This is a shallow copy: the Property objects are shared, so the display-name
            // reference stays valid against the new set's contents.
            PropertySet ps = new PropertySet(Id, Description, ForFolder);
            ps.AddProperties(Properties);
            ps.myDisplayNameProperty = this.myDisplayNameProperty;

            return ps;
        }


        /// <summary>
        /// Clone a new <see cref="PropertySet"/> from this one.  All properties are cloned by reference.
        /// </summary>
        /// <param name="newId">The Id for the new <see cref="PropertySet"/>.</param>
        /// <returns>A new <see cref="PropertySet"/>, cloned from the current one.</returns>
        public object Clone(string newId)
        {
            PropertySet ps = new PropertySet(newId, Description, ForFolder);
            ps.AddProperties(Properties);
            ps.myDisplayNameProperty = this.myDisplayNameProperty;

            return ps;
        }

        #endregion
    }

    #endregion
}
