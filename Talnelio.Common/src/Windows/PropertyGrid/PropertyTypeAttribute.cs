namespace Talnelio.Common.Windows.PropertyGrid
{
    using System;

    /// <summary>
    /// The defined property types
    /// </summary>
    public sealed class PropertyTypeAttribute : Attribute
    {
        /// <summary>
        /// The property's type
        /// </summary>
        readonly PropertyType type;

        /// <summary>
        /// Initializes a new instance of the "PropertyTypeAttribute" class.
        /// </summary>
        /// <param name="type">
        /// type of the property
        /// </param>
        public PropertyTypeAttribute(PropertyType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Gets the "PropertyType" value
        /// </summary>
        public PropertyType PType
        {
            get { return this.type; }
        }

        /// <summary>
        /// The defined property types
        /// </summary>
        public enum PropertyType
        {
            /// <summary>
            /// Undefined is the default value of the enum, so an uninitialised PropertyType reads
            /// as Undefined.
            /// </summary>
            Undefined,
            Choice,
            MultipleChoice,

            /// <summary>
            /// The property needs to specify a user editor class
            /// </summary>
            User,

            /// <summary>
            /// One user or several, with the user editor
            /// </summary>
            UserOrMultiUser
        }
    }
}
