/*
 * Choices for phone numbers; Skip is another name for Ignore.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public enum PhoneNumbers
    {
        SeparateProperty,
        SeparatePrimaryOnly,
        NoSeparation,
        Ignore,
        Skip = Ignore,
    }
}
