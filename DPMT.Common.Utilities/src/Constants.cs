/*
 * Four GUID-formatted string constants on an abstract class, so code reads them through the type
 * name and never needs an instance.
 */
namespace DPMT.Common.Utilities
{
    public abstract class Constants
    {
        public const string DefaultSource = "{D3A98B62-323C-4130-AA18-2CA791C9E57D}";
        public const string EmptySource = "{D3A98B62-323C-4130-AA18-2CA791C9E57C}";
        public const string MappedToEmpty = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";
        public const string MappedToOriginal = "{D3A98B62-323C-4130-AA18-2CA791C9E57B}";
    }
}
