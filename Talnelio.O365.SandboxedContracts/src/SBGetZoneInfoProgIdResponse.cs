/*
 * Base result plus the array of strings returned in retString.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetZoneInfoProgIdResponse : SBBaseResponse
    {
        public string[] retString { get; set; }
    }
}
