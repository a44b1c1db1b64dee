/*
 * A Folder subtype with no members of its own; each constructor passes its arguments to the
 * matching Folder constructor unchanged.
 */
namespace Talnelio.Common.EcmExporter
{
    public class DelayedFolder : Folder
    {
        public DelayedFolder(Folder parent, string name, string href, PropertySet propertySet) : base(parent, name, href, propertySet)
        {
        }

        public DelayedFolder(Folder parent, string name, string href, PropertySet propertySet, AccessControlList acl) : base(parent, name, href, propertySet, acl)
        {
        }
    }
}
