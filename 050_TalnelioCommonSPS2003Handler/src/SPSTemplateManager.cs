using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The template manager a contents manager hands out through ISPSContentsManager.TemplateManager.
    /// The version-specific managers that implement it (SPS2003/SPS2007 template managers) are in no
    /// file; only the members the feature manager calls are declared.
    /// </summary>
    public abstract class SPSTemplateManager
    {
        /// <summary>
        /// Fills the site and list configurations of the named template of the collection.
        /// </summary>
        public abstract void AssignTemplateListsAndConfigurations(SPWebTemplateCollection templates, string templateName, uint lcid, bool featureBased);

        /// <summary>
        /// Reads a Field element of a schema or element manifest into a Field.
        /// </summary>
        public abstract object FieldNodeToField(XmlNode fieldNode, uint lcid, bool fromFeature);
    }
}
