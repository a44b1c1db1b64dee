/*
 * Picks one list item by web, list and item number, with an authentication flag and a start index
 * for paging.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetItemVersionsRequest
    {
        public Guid WebID { get; set; }
        public Guid ListID { get; set; }
        public int ItemID { get; set; }
        public bool IsNTMLAuthentication { get; set; }
        public int StartIndex { get; set; }
    }
}
