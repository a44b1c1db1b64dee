/*
 * Carries only the Guid of the web whose metadata is wanted.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetWebMetadataRequest
    {
        public Guid WebId { get; set; }
    }
}
