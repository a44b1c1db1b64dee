/*
 * Two choices for tags: FreeText is zero, MultiChoice is one.
 */
namespace Talnelio.Common.EcmGoogleExporter.CustomOptions {
    public enum Tags {
        FreeText,
        MultiChoice,
    }
}
