using System;

namespace Talnelio.O365.SandboxedContracts
{
    /// <summary>
    /// Breaks permission inheritance on the web with this ID, using the two flags below.
    /// </summary>
    public class SBBreakInheritanceRequest
    {
        public Guid WebID { get; set; }

        /// <summary>
        /// If true broken based off parent's role definitions.
        /// </summary>
        public bool CopyRoleDefinitions { get; set; }

        /// <summary>
        /// If true then parent's role assignments are copied.
        /// </summary>
        public bool KeepRoleAssignments { get; set; }
    }
}
