namespace Talnelio.Common.SPS2007Handler.Navigation
{
    /// <summary>
    /// Carries the choice that decides whether a site's existing navigation is replaced or left
    /// alone.
    /// </summary>
    public sealed class NavigationMigratorSettings
    {
        #region Feilds
        bool overrideExisting;
        #endregion
        #region Properties
        /// <summary>
        /// Indicates if the Site navigation should be overriden or skipped.
        /// </summary>
        public bool OverrideExisting
        {
            get { return overrideExisting; }
            set { overrideExisting = value; }
        }
        #endregion 

    }
}
