namespace Talnelio.DE2.Main
{
    /// <summary>
    /// Names the project commands share.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The log categories (log file names) the project commands write to.
        /// </summary>
        public static class LogCategory
        {
            public const string Commands = "Commands";
        }
    }
}
