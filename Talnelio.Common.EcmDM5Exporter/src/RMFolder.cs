/*
 * A folder type with no state beyond the base Folder, told apart from other folders only by its
 * type.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    class RMFolder : Folder
    {
        public RMFolder(Folder parent, string name, string href, PropertySet propertySet)
            : base(parent, name, href, propertySet)
        {
        }
    }
}
