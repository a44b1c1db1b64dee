/*
 * Links an array of source Folder objects to one target SpItem and formats the link for display.
 */
using System.Linq;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporter.Mapping
{
    public class SourceTargetPair
    {
        private Folder[] _source;
        private SpItem _target;

        public SourceTargetPair(Folder[] folders, SpItem spItem)
        {
            Source = folders;
            Target = spItem;
        }

        public Folder[] Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public SpItem Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public override string ToString()
        {
            // Folders named "A" and "B" with a target Url of "u" give "A, B -> u"; a null Source
            // or Target throws.
            return string.Join(", ", Source.Select(e => e.Name).ToArray()) + " -> " + Target.Url;
        }
    }
}
