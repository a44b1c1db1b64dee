/*
 * Kinds passed as notificationType to FdiNotifyDelegate, explicitly numbered 0 to 5.
 */
namespace Talnelio.Common.CabHandler
{
    public enum FdiNotificationType
    {
        CabinetInfo = 0,
        PartialFile = 1,
        CopyFile = 2,
        CloseFileInfo = 3,
        NextCabinet = 4,
        Enumerate = 5
    }
}
