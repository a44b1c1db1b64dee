/*
 * A folder node that may carry the DM5Object it came from and exposes that object's ID and
 * document number. With no object attached, ID returns an empty string and DocNumber returns -1.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    class DM5Folder : Folder
    {
        private readonly DM5Object _dm5Object;

        public DM5Folder(Folder parent, string displayName, DM5Object dm5Object, string href, PropertySet propertySet)
            : base(parent, displayName, href, propertySet)
        {
            _dm5Object = dm5Object;
        }

        public string ID
        {
            get
            {
                if (_dm5Object == null)
                {
                    return string.Empty;
                }
                return _dm5Object.ID;
            }
        }

        public int DocNumber
        {
            get
            {
                if (_dm5Object == null)
                {
                    return -1;
                }
                return _dm5Object.DocNumber;
            }
        }
    }
}
