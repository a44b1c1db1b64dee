/*
 * Picks the list wrapper class for a server template: document and picture libraries get their own
 * subclasses, and any other template gets a plain SPList.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public class ListFactory
    {
        public static SPList BuildList(SPListTemplateType serverTemplate)
        {
            if (serverTemplate == SPListTemplateType.DocumentLibrary)
                return new DocumentLibrary();
            if (serverTemplate == SPListTemplateType.PictureLibrary)
                return new ImageLibrary();

            return new SPList();
        }
    }
}
