/*
 * Base result fields plus the Guid of the list that was created.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBCreateListResponse : SBBaseResponse
    {
        public Guid ListGuid { get; set; }
    }
}
