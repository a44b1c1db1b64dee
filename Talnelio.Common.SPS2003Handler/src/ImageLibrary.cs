/*
 * A list built on the picture library template with the document library base type; both
 * constructors delegate to SPList.
 */
using System;

namespace Talnelio.Common.SPS2003Handler
{
    public class ImageLibrary : SPList
    {
        public ImageLibrary()
            : base()
        {
        }

        public ImageLibrary(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning
            , bool enableModeration, bool allowDeletion)
            : base(name, url, parentSite, guid, description, enableVersioning, enableModeration
            , allowDeletion, SPListTemplateType.PictureLibrary, SPBaseType.DocumentLibrary) { }
    }
}
