/*
 * A library-level folder that passes no DM5Object, so its ID is empty and its DocNumber is -1.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    class DMLibraryFolder : DM5Folder
    {
        public DMLibraryFolder(Folder parent, string name, string href, PropertySet propertySet) : base(parent, name, null, href, propertySet)
        {
        }
    }
}
