namespace Talnelio.Common.Windows.Wizard
{
    #pragma warning disable 1591
    /// <summary>
    /// Only Introduction is pinned to 0; Standard and Final follow as 1 and 2.
    /// </summary>
    public enum PageType
    {
        Introduction = 0,
        Standard,
        Final
    }
    #pragma warning restore 1591
}
