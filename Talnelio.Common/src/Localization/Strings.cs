namespace Talnelio.Common.Localization
{
    /// <summary>
    /// Button texts of the wizards.
    /// </summary>
    internal static class Strings
    {
        internal static string Next { get { return "Next >"; } }
        internal static string NextHR { get { return "&Next >"; } }
        internal static string BackP { get { return "< Back"; } }
        internal static string BackHL { get { return "< &Back"; } }
        internal static string Cancel { get { return "Cancel"; } }
        internal static string Finish { get { return "Finish"; } }
    }
}
