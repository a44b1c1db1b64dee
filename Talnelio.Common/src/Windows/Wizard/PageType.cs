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
        Final,
        // The names the exporter wizard's steps use for the same page types.
        Intro = Introduction,
        Interior = Standard,
        Inner = Standard,
        InternelPage = Standard,
        Extended = Standard,
        Progress = Standard,
        Report = Final
    }
    #pragma warning restore 1591
}
