namespace Talnelio.DE2.Common
{
    /// <summary>
    /// Names the program's own commands look info stores up by.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The name the SharePoint Online stores go by: their title without the leading
        /// "Source"/"Target" word (see InfoStoreManager.FindBySecurityTrimmedName).
        /// </summary>
        public const string SharePointOnlineMessageCatalog = "SharePoint Online";
    }
}
