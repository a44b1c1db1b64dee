using System;
using System.Linq;

namespace Talnelio.O365.SandboxedContracts
{
    /// <summary>
    /// Class for requesting resource string from O365 sites.
    /// </summary>
    public class SBGetResourceStringsRequest
    {
        /// <summary>
        /// Array of LCIDs for which resource strings are required
        /// http://msdn.microsoft.com/en-us/library/ee320323(office.14).aspx
        /// </summary>
        public int[] Languages { get; set; }
    }
}
