/*
 * Moderation states with fixed integer values: Unknown is -1, and the others count up from
 * Approved at 0.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public enum SBModerationStatusType
    {
        Unknown = -1,
        Approved = 0,
        Denied = 1,
        Pending = 2,
        Draft = 3,
        Scheduled = 4
    }
}
