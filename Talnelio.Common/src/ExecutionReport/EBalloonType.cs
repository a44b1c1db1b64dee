/*
 * Two balloon kinds; the capitalized names are aliases that share the same values, 0 and 1.
 */
namespace Talnelio.Common.ExecutionReport
{
    #pragma warning disable 1591
    public enum EBalloonType
    {
        warning,
        error,
        Warning = warning,
        Error = error
    }
    #pragma warning restore 1591
}
