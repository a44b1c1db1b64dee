/*
 * Fixes integer codes 0 to 4 for five site property names.
 */
namespace Talnelio.Common.OnlineCommonUtils
{
    public enum PropertyTitle
    {
        Title = 0,
        ID = 1,
        URL = 2,
        LCID = 3,
        ServerRelativeUrl = 4
    }
}
