/*
 * Holds one rule for a built-in property: its name, a list base type as an int, and four
 * BoolIgnore settings for value changes, modification, deletion and hiding. Every field is
 * readonly and set once by the constructor.
 */
namespace Talnelio.DE2.SPS2003
{
    internal class SPSBuiltInPropertyRule
    {
        public readonly string PropertyName;
        public readonly int BaseType;
        public readonly BoolIgnore CanChangeValue;
        public readonly BoolIgnore CanBeModified;
        public readonly BoolIgnore CanBeDeleted;
        public readonly BoolIgnore IsHidden;
        public SPSBuiltInPropertyRule(string propertyName, int baseType, BoolIgnore canChangeValue, BoolIgnore canBeModified, BoolIgnore canBeDeleted, BoolIgnore isHidden)
        {
            PropertyName = propertyName;
            BaseType = baseType;
            CanChangeValue = canChangeValue;
            CanBeModified = canBeModified;
            CanBeDeleted = canBeDeleted;
            IsHidden = isHidden;
        }
    }
}
