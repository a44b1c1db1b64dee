/*
 * Lists URL zone kinds. None is zero, the default for an unset value.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers
{
    public enum UrlZoneType
    {
        None = 0,
        InternalZone = 1,
        ExternalZone = 2
    }
}
