using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;

namespace Talnelio.Common.SPS2007Handler.Navigation
{
    /// <summary>
    /// Passed to the Create methods of a migrator to control whether navigation already on the
    /// target is replaced.
    /// </summary>
    public sealed class NavigationMigratorSettings
    {
        private bool _OverrideExisting;

        /// <summary>
        /// Gets or sets a value indicating whether to override any existing Navigation.
        /// </summary>
        public bool OverrideExisting { get { return _OverrideExisting; } set { _OverrideExisting = value; } }
    }
}
