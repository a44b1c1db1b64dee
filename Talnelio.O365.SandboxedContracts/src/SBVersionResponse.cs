/*
 * Base result plus major and minor version numbers, as public fields.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBVersionResponse : SBBaseResponse
    {
        public int Version;
        public int MinorVersion;
    }
}
