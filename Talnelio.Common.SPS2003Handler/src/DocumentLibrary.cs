/*
 * A document library list whose constructors all delegate to SPList and differ only in which list
 * settings they pass.
 */
using System;

namespace Talnelio.Common.SPS2003Handler
{
    public class DocumentLibrary : SPList
    {
        public DocumentLibrary()
            : base()
        {
        }

        /// <summary>
        /// Passes false for both trailing flags and supplies no description, versioning or template
        /// settings.
        /// </summary>
        public DocumentLibrary(string name, string url, Site parentSite, Guid guid)
            : base(name, url, parentSite, guid, false, false)
        {
        }

        /// <summary>
        /// Fixes the template and base type to the document library values.
        /// </summary>
        public DocumentLibrary(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning
            , bool enableModeration, bool allowDeletion)
            : base(name, url, parentSite, guid, description, enableVersioning, enableModeration
            , allowDeletion, SPListTemplateType.DocumentLibrary, SPBaseType.DocumentLibrary) { }

        /// <summary>
        /// Lets the caller supply raw template and base type numbers for libraries built on other
        /// templates.
        /// </summary>
        public DocumentLibrary(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning
            , bool enableModeration, bool allowDeletion, int serverTemplate, int baseType) : 
            base(name, url, parentSite, guid, description, enableVersioning, enableModeration, allowDeletion, serverTemplate, baseType) { }
    }
}
