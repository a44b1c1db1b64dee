/*
 * Numbered error codes, with None as zero; each name has an explicit value, so reordering the
 * members does not change them.
 */
namespace Talnelio.Common.CabHandler
{
    #pragma warning disable 1591
    public enum FciError
    {
        None = 0,
        OpenSrc = 1,
        ReadSrc = 2,
        AllocFail = 3,
        TempFile = 4,
        BadCompressionType = 5,
        CabFile = 6,
        UserAbort = 7,
        MciFail = 8
    }
    #pragma warning restore 1591
}
