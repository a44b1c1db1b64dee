/*
 * Two uint-backed cabinet actions: iterate (0) or extract (1).
 */
namespace Talnelio.Common.CabinetFile
{
    public enum SetupIterateCabinetAction : uint
    {
        Iterate = 0,
        Extract = 1
    }
}
