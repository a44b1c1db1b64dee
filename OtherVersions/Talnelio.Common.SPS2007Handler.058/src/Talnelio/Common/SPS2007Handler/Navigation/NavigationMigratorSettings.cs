/*
 * Options handed to the migrator's create methods: only the OverrideExisting flag, which is false
 * until set.
 */
namespace Talnelio.Common.SPS2007Handler.Navigation
{
    public sealed class NavigationMigratorSettings
    {
        private bool _overrideExisting;
        public bool OverrideExisting
        {
            get { return _overrideExisting; }
            set { _overrideExisting = value; }
        }
    }
}
