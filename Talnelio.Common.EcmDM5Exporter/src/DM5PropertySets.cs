/*
 * Groups DM5Properties definitions into the property sets used for folders, terms and documents.
 * InitializePropertySets must run before these fields are read, since they are null until then,
 * and it reads the DM5Properties fields at call time, so any setup that fills those must come
 * first. The folder set gets 12 properties, the term set 8 and the document set 16, each added in
 * the order written. Calling it again builds new sets, and earlier references keep the old ones.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    static class DM5PropertySets
    {
        #region Property Sets

        internal static PropertySet FolderPropertySet;
        internal static PropertySet TermPropertySet;
        internal static PropertySet DocumentPropertySet;
        internal static PropertySet DMFolderPropertySet;
        #endregion // Property Sets

        #region Method
        internal static void InitializePropertySets()
        {
            FolderPropertySet = new PropertySet("Folder Properties", "Properties of a folder", true);
            TermPropertySet = new PropertySet("Term Properties", "Properties of a term", true);
            DocumentPropertySet = new PropertySet("Document Properties", "Properties of a document", false);


            // The folder set is the only one with RelatedItems, and it shares DocNumber,
            // WorkspaceName, Author and Typist with the document set.
            FolderPropertySet.AddProperty(DM5Properties.DocNumberProperty);
            FolderPropertySet.AddProperty(DM5Properties.TypeProperty);
            FolderPropertySet.AddProperty(DM5Properties.IconProperty);
            FolderPropertySet.AddProperty(DM5Properties.ModifiedProperty);
            FolderPropertySet.AddProperty(DM5Properties.ModifiedByProperty);
            FolderPropertySet.AddProperty(DM5Properties.CreatedProperty);
            FolderPropertySet.AddProperty(DM5Properties.CreatedByProperty);
            FolderPropertySet.AddProperty(DM5Properties.DescriptionProperty);
            FolderPropertySet.AddProperty(DM5Properties.WorkspaceNameProperty);
            FolderPropertySet.AddProperty(DM5Properties.Author);
            FolderPropertySet.AddProperty(DM5Properties.Typist);
            FolderPropertySet.AddProperty(DM5Properties.RelatedItems);

            // The term set has no DocNumber, WorkspaceName, Author or Typist, and it is the only
            // set with TermProperty.
            TermPropertySet.AddProperty(DM5Properties.TypeProperty);
            TermPropertySet.AddProperty(DM5Properties.IconProperty);
            TermPropertySet.AddProperty(DM5Properties.ModifiedProperty);
            TermPropertySet.AddProperty(DM5Properties.ModifiedByProperty);
            TermPropertySet.AddProperty(DM5Properties.CreatedProperty);
            TermPropertySet.AddProperty(DM5Properties.CreatedByProperty);
            TermPropertySet.AddProperty(DM5Properties.DescriptionProperty);
            TermPropertySet.AddProperty(DM5Properties.TermProperty);

            // The document set is the only one with storage type, status, document type, parent
            // folder name, folder path and version status, and it has no Icon property.
            DocumentPropertySet.AddProperty(DM5Properties.DocNumberProperty);
            DocumentPropertySet.AddProperty(DM5Properties.ModifiedProperty);
            DocumentPropertySet.AddProperty(DM5Properties.ModifiedByProperty);
            DocumentPropertySet.AddProperty(DM5Properties.CreatedProperty);
            DocumentPropertySet.AddProperty(DM5Properties.CreatedByProperty);
            DocumentPropertySet.AddProperty(DM5Properties.DescriptionProperty);
            DocumentPropertySet.AddProperty(DM5Properties.StorageTypeProperty);
            DocumentPropertySet.AddProperty(DM5Properties.StatusProperty);
            DocumentPropertySet.AddProperty(DM5Properties.TypeProperty);
            DocumentPropertySet.AddProperty(DM5Properties.DocumentTypeProperty);
            DocumentPropertySet.AddProperty(DM5Properties.WorkspaceNameProperty);
            DocumentPropertySet.AddProperty(DM5Properties.ParentFolderNameProperty);
            DocumentPropertySet.AddProperty(DM5Properties.Author);
            DocumentPropertySet.AddProperty(DM5Properties.Typist);
            DocumentPropertySet.AddProperty(DM5Properties.FolderPathProperty);
            DocumentPropertySet.AddProperty(DM5Properties.VersionStatus);
        }

        #endregion // Method
    }

}
