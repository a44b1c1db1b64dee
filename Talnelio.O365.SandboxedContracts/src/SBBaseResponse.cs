/*
 * Success flag, error details and the modified date as text, shared by the response contracts
 * through inheritance.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SBBaseResponse
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string ModifiedDate { get; set; }
    }
}
