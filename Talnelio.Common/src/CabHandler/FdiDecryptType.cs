/*
 * Three decrypt request kinds, explicitly numbered 0 to 2.
 */
namespace Talnelio.Common.CabHandler
{
    #pragma warning disable 1591
    public enum FdiDecryptType
    {
        NewCabinet = 0,
        NewFolder = 1,
        Decrypt = 2
    }
    #pragma warning restore 1591
}
