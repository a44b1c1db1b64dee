namespace Talnelio.Common.EcmExporter
{
    #region PropertyValuePair

    /// <summary>
    /// Holds a value for a property; the value is not checked against the property's type or
    /// choices.
    /// </summary>
    public class PropertyValuePair
    {
        #region private variables

        private object myValue;
        private Property myProperty;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="PropertyValuePair"/> for the specified <see cref="Property"/>
        /// and value.
        /// </summary>
        /// <param name="property">A <see cref="Property"/> object.</param>
        /// <param name="value">The value of the passed <see cref="Property"/>.</param>
        public PropertyValuePair(Property property, object value)
        {
            Property = property;
            Value = value;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value associated with the <see cref="PropertyValuePair.Property"/>.
        /// </summary>
        public virtual object Value
        {
            get { return myValue; }
            set { myValue = value; }
        }


        /// <summary>
        /// Gets the <see cref="Property"/> object which this object represents.
        /// </summary>
        public Property Property
        {
            get { return myProperty; }
            private set { myProperty = value; }
        }

        #endregion
    }

    #endregion
}
