/*
 * Adds nothing to the inherited success, error and modified-date fields.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SBBreakInheritanceResponse : SBBaseResponse
    {
    }
}
