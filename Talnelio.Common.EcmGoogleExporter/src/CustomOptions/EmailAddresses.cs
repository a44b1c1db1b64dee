/*
 * Choices for email addresses; Skip is another name for Ignore.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public enum EmailAddresses {
        SeparateProperty,
        SeparatePrimaryOnly,
        NoSeparation,
        Ignore,
        Skip = Ignore,
    }
}
