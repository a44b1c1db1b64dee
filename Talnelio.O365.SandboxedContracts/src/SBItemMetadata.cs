/*
 * Holds one item's properties as string-keyed values of any type.
 */
using System.Collections.Generic;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBItemMetadata
    {
        public Dictionary<string, object> Properties { get; set; }
    }
}
