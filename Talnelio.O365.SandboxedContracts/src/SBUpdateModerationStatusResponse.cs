/*
 * Only the inherited success, error and modified-date fields; nothing is added.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SBUpdateModerationStatusResponse : SBBaseResponse
    {
    }
}
