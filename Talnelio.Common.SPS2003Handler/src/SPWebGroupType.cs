namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The association a site group gets on a site (ISPSContentsManager.SetSiteGroupAssociation's
    /// groupAssociation): the numbers the SharePoint-side handler reads.
    /// </summary>
    public static class SPWebGroupType
    {
        public const int Member = 0;
        public const int Owner = 1;
        public const int Visitor = 2;
        /// <summary>
        /// Any other group: no association is set.
        /// </summary>
        public const int Custom = 3;
    }
}
