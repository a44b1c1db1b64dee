namespace Talnelio.Common
{
    /// <summary>
    /// Messages of the exceptions LinkResolverServiceClient throws; {0} is the source url or item id.
    /// </summary>
    internal static class LinkResolverExceptionMessages
    {
        internal const string RegisterItemFailed = "Failed to register the items of '{0}' with the link resolver service.";
        internal const string RegistrationFailed = "Failed to register or unregister items with the link resolver service.";
        internal const string GetRegisteredItemFailedLRIAlive = "Failed to get the registered item: the link resolver service cannot be reached.";
        internal const string GetRevisersUrlFailed = "Failed to get the target url of '{0}' from the link resolver service.";
        internal const string RegisterRecentlyOpenedProjectFailed = "Failed to register the recently opened project with the link resolver service.";
        internal const string RegisterCommitDetailsFailed = "Failed to register the commit details with the link resolver service.";
        internal const string GetRecentlyOpenedProjectsFailed = "Failed to get the recently opened projects from the link resolver service.";
        internal const string UnRegisterRecentlyOpenedProjectFailed = "Failed to unregister the recently opened project from the link resolver service.";
        internal const string UpdateIsLastOpenedProjectFailed = "Failed to update the recently opened project in the link resolver service.";
        internal const string CheckIfProjectExistsFailed = "Failed to check the project in the link resolver service.";
        internal const string GetCommitDetailsFailed = "Failed to get the commit details from the link resolver service.";
    }

    /// <summary>
    /// Item types the link resolver service resolves besides the LinkResolverSupportedInfoStoreType names.
    /// </summary>
    public static class MigrateEcmType
    {
        public const string PortalPage = "PortalPage";
        public const string WebPartGalleryPage = "WebPartGalleryPage";
    }
}
