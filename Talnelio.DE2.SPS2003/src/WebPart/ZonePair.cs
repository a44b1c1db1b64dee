/*
 * Maps one source zone name to a target zone name, with a single-web-part flag.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    public class ZonePair {

        public string SourceZone { get; set; }

        public string TargetZone { get; set; }

        public bool IsSingleWebPartZone { get; set; }
    }
}
