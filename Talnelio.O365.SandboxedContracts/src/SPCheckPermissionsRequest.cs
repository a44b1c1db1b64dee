/*
 * Carries no data and has only an explicit empty constructor.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SPCheckPermissionsRequest
    {

        public SPCheckPermissionsRequest()
        {
        }
    }
}
