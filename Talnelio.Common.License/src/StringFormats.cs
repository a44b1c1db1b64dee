namespace Talnelio.Common.Global
{
    /// <summary>
    /// Format strings shared by the licence classes.
    /// </summary>
    public static class StringFormats
    {
        /// <summary>
        /// A store's id: its type, a space, then its name ("Source File System"), the form
        /// InfoStoreDetails.GetStoreDetails(string) reads back.
        /// </summary>
        public const string StoreIdString = "{0} {1}";
    }
}
