/*
 * Two-value enum that picks between running as a service and running as a file watcher.
 */
namespace DPMT.Common.Utilities
{
    public enum DPMTOperatingMode
    {
        Service,
        FileWatcher
    }
}
