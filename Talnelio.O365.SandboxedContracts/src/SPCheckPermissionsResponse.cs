/*
 * Adds no members beyond the inherited success and error fields.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SPCheckPermissionsResponse : SBBaseResponse
    {
    }
}
