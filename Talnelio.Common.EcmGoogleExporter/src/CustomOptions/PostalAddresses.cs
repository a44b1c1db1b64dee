/*
 * Choices for postal addresses; Skip is another name for Ignore.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public enum PostalAddresses
    {
        SeparateProperty,
        SeparatePrimaryOnly,
        NoSeparation,
        Ignore,
        Skip = Ignore,
    }
}
