/*
 * Carries the path of the web part mapping XML file that the reader loads.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    internal class XmlWebPartMapperReaderSettings {
        public string FileName { get; set; }
    }
}
