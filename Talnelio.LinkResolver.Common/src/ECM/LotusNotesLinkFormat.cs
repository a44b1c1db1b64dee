/*
 * Result of parsing a Lotus Notes link: its kind, client or Domino origin, parsed parts, and
 * formatting flag.
 */
namespace Talnelio.LinkResolver.Common.ECM
{
    public class LotusNotesLinkFormat
    {
        public LotusNotesLinkType LinkType {get;set;} //Database,view or document

        public LotusNotesSourceType SourceType {get;set;} // Client or Domino

        public bool ExporterFormattedLink { get; set; }
    
        public NotesUri NotesUri { get; set; }
    }
}
