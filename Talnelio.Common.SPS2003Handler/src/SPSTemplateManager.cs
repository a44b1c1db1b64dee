using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The template manager a contents manager hands out through ISPSContentsManager.TemplateManager.
    /// SPS2007TemplateManager implements it, and the 2010 and remote managers derive from that one.
    /// </summary>
    public abstract class SPSTemplateManager
    {
        /// <summary>The log the template managers write to.</summary>
        public const string MANAGERLOG = "TEMPLATE";

        /// <summary>
        /// Fills the site and list configurations of the named template of the collection.
        /// </summary>
        public abstract void AssignTemplateListsAndConfigurations(SPWebTemplateCollection templates, string templateName, uint lcid, bool featureBased);

        /// <summary>
        /// Reads a Field element of a schema or element manifest into a Field.
        /// </summary>
        public abstract object FieldNodeToField(XmlNode fieldNode, uint lcid, bool fromFeature);

        /// <summary>
        /// Reads a Field element into the given property (the SharePoint 2013 manager's site columns).
        /// </summary>
        public abstract Property FieldNodeToProperty(XmlNode fieldNode, Property property, uint lcid, bool isFromTemplate, string siteUrl);

        /// <summary>
        /// Sets the quick launch choice of the site's list templates from the features that define them.
        /// </summary>
        public abstract void HandleQuickLaunch(uint lcid, ListTemplateCollection listTemplates, SPSFeatureManager featureManager);

        /// <summary>
        /// The schema of a list template file (.stp/.cab) saved at cabFileName, extracted under tempPath.
        /// </summary>
        public abstract XmlNode GetXmlNodeOfCabFile(string fileName, string fileUrl, string tempPath, string cabFileName);

        /// <summary>
        /// A list template of the site built from a template file's schema.
        /// </summary>
        public abstract ListTemplate BuildListTemplateFromCabFile(Site site, uint lcid, string fileUrl, string templateTitle, XmlNode schemaNode);
    }
}
