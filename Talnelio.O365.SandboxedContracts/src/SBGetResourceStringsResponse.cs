using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.O365.SandboxedContracts
{
    /// <summary>
    /// Class for resource strings response from the O365 sites.
    /// </summary>
    public class SBGetResourceStringsResponse : SBBaseResponse
    {
        /// <summary>
        /// Resource will have the following form
        /// Lanuage Id (as a string): <Resource Id, Resource String>
        /// i.e. 1033: <toolbar.com_139009, New>
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Resources { get; set; }
    }
}
