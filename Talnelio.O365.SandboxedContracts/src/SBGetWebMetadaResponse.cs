/*
 * Base result plus a web's template id and name, a short configuration id and an unsigned time
 * zone number.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBGetWebMetadaResponse : SBBaseResponse
    {
        public int WebTemplateId { get; set; }
        public string WebTemplateName { get; set; }
        public short ConfiguationId { get; set; }
        public ushort TimeZone { get; set; }
    }
}
