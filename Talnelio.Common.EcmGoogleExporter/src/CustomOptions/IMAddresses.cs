/*
 * Choices for IM addresses; Skip is another name for Ignore.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public enum IMAddresses {
        SeparateProperty,
        SeparatePrimaryOnly,
        NoSeparation,
        Ignore,
        Skip = Ignore,
    }
}
