/*
 * Holds one shared read-only string, PnPManagerLog, set to PnPCoreHandler.
 */
namespace Talnelio.Common.OnlineCommonUtils
{
    public static class Const
    {
        public static readonly string PnPManagerLog = "PnPCoreHandler";
    }
}
