/*
 * Pairs a page address with the Guid of its web.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetZoneInfoProgIdRequest
    {
        public string PageUrl { get; set; }
        public Guid WebId { get; set; }
    }
}
