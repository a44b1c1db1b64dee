/*
 * Base result plus one property dictionary per returned version, and a separate total version
 * count.
 */
using System.Collections.Generic;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetItemVersionsResponse : SBBaseResponse
    {
        public List<SBItemMetadata> ItemVersionsMetadata { get; set; }

        public int TotalVersion { get; set; }
    }
}
