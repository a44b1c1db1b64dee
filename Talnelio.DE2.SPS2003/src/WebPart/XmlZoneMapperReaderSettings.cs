/*
 * Carries the path of the zone mapping XML file that the reader loads.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    public class XmlZoneMapperReaderSettings {
        public string FileName { get; set; }
    }
}
