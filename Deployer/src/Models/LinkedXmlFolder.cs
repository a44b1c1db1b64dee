/*
 * Links an XmlFolderModel to the previous entry, forming a backward chain.
 */
using Talnelio.DE2.XmlStore.Models;

namespace Talnelio.DE2.Models
{
    public class LinkedXmlFolder
    {
        public LinkedXmlFolder Previous { get; set; }

        public XmlFolderModel Current { get; set; }

    }
}
