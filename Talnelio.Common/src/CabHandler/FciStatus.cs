/*
 * Kinds passed as typeStatus to FciStatusDelegate, explicitly numbered 0 to 2.
 */
namespace Talnelio.Common.CabHandler
{
    public enum FciStatus
    {
        File = 0,
        Folder = 1,
        Cabinet = 2
    }
}
