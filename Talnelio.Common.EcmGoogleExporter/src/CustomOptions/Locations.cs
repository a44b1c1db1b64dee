/*
 * Two choices for locations: FreeText is zero, MultiChoice is one.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions
{
    public enum Locations
    {
        FreeText,
        MultiChoice,
    }
}
