namespace Talnelio.O365.SandboxedContracts
{
    /// <summary>
    /// The base success and error fields, and the created date that was stored.
    /// </summary>
    public class SBUpdateSystemPropsResponse : SBBaseResponse
    {
        /// <summary>
        /// The created date the helper stored, in the web's local time, as text like ModifiedDate.
        /// </summary>
        public string CreatedDate { get; set; }
    }
}
