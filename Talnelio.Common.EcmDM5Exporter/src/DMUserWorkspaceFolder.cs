/*
 * A folder for a user's workspace that keeps the user id given at construction. UserId exposes it
 * read-only, and no other code in this class changes it.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    class DMUserWorkspaceFolder : Folder
    {
        private string _userId;

        public DMUserWorkspaceFolder(Folder parent, string name, string href, string userId, PropertySet propertySet)
            : base(parent, name, href, propertySet)
        {
            _userId = userId;
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
        }
    }
}
