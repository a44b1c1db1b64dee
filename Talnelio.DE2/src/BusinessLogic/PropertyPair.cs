/*
 * Pairs a source property with a target property from a different property set, with a shared
 * sentinel pair for users. A pair's identity is a text key built from both set and property names,
 * and hashing and equality both rest on that key.
 */
using System;
using System.Diagnostics;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Defines a pair of properties which source/target each other
    /// </summary>
    [DebuggerDisplay("{Source.DisplayName} ({Source.Name}) : {Target.DisplayName} ({Target.Name})")]
    public class PropertyPair
    {
        /// <summary>
        /// Built by the private constructor, so its Source and Target stay null; ToString checks
        /// for it first so those nulls are never read.
        /// </summary>
        public static PropertyPair UserPropertyPair = new PropertyPair();
        public readonly InfoItemProperty Source;
        public readonly InfoItemProperty Target;

        /// <summary>
        /// This ctor is used to create the UserPropertyPair static member
        /// </summary>
        private PropertyPair()
        { }

        /// <summary>
        /// ctor
        /// </summary>
        public PropertyPair(InfoItemProperty sourceProperty, InfoItemProperty targetProperty)
        {
            if (sourceProperty == null)
            {
                throw new ArgumentNullException("sourceProperty");
            }
            if (targetProperty == null)
            {
                throw new ArgumentNullException("targetProperty");
            }
            // A property cannot be paired with another from its own set.
            if (sourceProperty.InfoItemPropertySet == targetProperty.InfoItemPropertySet)
            {
                throw new ArgumentException("Cannot map properties from the same property set", "targetProperty");
            }
            Source = sourceProperty;
            Target = targetProperty;
        }

        public override string ToString()
        {
            if (this == UserPropertyPair)
            {
                return "UserPropertyPair";
            }
            // Example: set "A" property "X" and set "B" property "Y" give "A/X_B/Y".
            return Source.InfoItemPropertySet.Name + "/" + Source.Name + "_" + Target.InfoItemPropertySet.Name + "/" + Target.Name;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Two pairs are equal when their key strings give the same hash code.
            return obj is PropertyPair && obj.GetHashCode() == GetHashCode();
        }
    }
}
