/*
 * Holds the exporter's fixed set of property definitions as static Property fields.
 * InitializeProperties fills them all in one pass, giving each a key, a display label and a
 * PropertyType, and a fixed, restricted value list for the status, storage type and item type.
 * DMPropType2DEPropType turns the source system's column types into the same PropertyType values.
 * It writes unknown column types to the log and then throws.
 */
using System;
using DOCSObjects;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    /// <summary>
    /// Property definitions are static fields that stay null until InitializeProperties runs.
    /// DM5PropertySets reads them, so this must run first.
    /// </summary>
    static class DM5Properties
    {
        #region Properties

        #region Basic properties

        /// <summary>
        /// The basic fields hold an item's number, icon, type and audit data. Each call to
        /// InitializeProperties assigns new Property objects to them, replacing the objects set by
        /// any earlier call.
        /// </summary>
        internal static Property DocNumberProperty;
        /// <summary>
        /// Keyed "iconIndex" and typed FloatingPoint, so the icon position is carried as a number
        /// rather than as a choice.
        /// </summary>
        internal static Property IconProperty;
        internal static Property TypeProperty;

        internal static Property ModifiedProperty;
        internal static Property ModifiedByProperty;

        internal static Property CreatedProperty;
        internal static Property CreatedByProperty;

        #endregion // Basic properties

        #region Document properties

        internal static Property StatusProperty;
        internal static Property StorageTypeProperty;
        internal static Property DocumentTypeProperty;
        internal static Property DescriptionProperty;
        internal static Property ApplicationProperty;
        /// <summary>
        /// Assigned with the key "fileSize" and the label "FileSize".
        /// </summary>
        internal static Property FileSize;

        #endregion // Document properties

        #region Term properties

        internal static Property TermProperty;

        #endregion // Term properties

        #region RM properties

        /// <summary>
        /// The RM field names differ from the keys given to them. ACTION_NAMEProperty uses
        /// "DisposalAction", AUTHORITY_NAMEProperty uses "DisposalAuthority" and
        /// ROLLOVER_NAMEProperty uses "RollOver".
        /// </summary>
        internal static Property SCHEDULE_NAMEProperty;
        internal static Property AUTHORITY_NAMEProperty;
        internal static Property ACTION_NAMEProperty;
        internal static Property ROLLOVER_NAMEProperty;
        internal static Property Storage_notesProperty;
        internal static Property Event_descProperty;
        internal static Property Generic_eventProperty;
        internal static Property Open_dateProperty;
        internal static Property SectionProperty;
        /// <summary>
        /// VitalRecord ("vitalRecord") and PDVitalRecordProperty ("PD_VITAL") are separate Boolean
        /// properties with different keys, so each carries its own value.
        /// </summary>
        internal static Property VitalRecord;

        internal static Property ProfileProperty;
        internal static Property LastAccessDateProperty;

        internal static Property PDObjectTypeProperty;
        internal static Property PDVitalRecordProperty;

        internal static Property WorkspaceNameProperty;
        internal static Property ParentFolderNameProperty;

        internal static Property Author;
        internal static Property Typist;
        internal static Property FolderPathProperty;
        internal static Property RelatedItems;

        internal static Property VersionStatus;
        #endregion // RM properties
               
        /// <summary>
        /// Used as the source name when DMPropType2DEPropType logs an unhandled column type.
        /// </summary>
        private const string LogName = "DM5 Exporter";
        #endregion // Properties

        #region Global Methods

        /// <summary>
        /// The first argument of each Property is the internal key and the second is the display
        /// label. Several keys differ from the field names, for example SCHEDULE_NAMEProperty uses
        /// the key "StorageAction" and the label "Storage Action". The mapping goes by the key
        /// string.
        /// </summary>
        internal static void InitializeProperties()
        {
            // The item number is typed FloatingPoint, like IconProperty and ProfileProperty, not
            // as text.
            DocNumberProperty = new Property("ITEMNUM", "Item #", PropertyType.FloatingPoint);
            // The list values are the type labels, and their order is not the same as the icon
            // order in DM5ImageList. "Document" and "Box" have no icon of their own there.
            // Restricted limits the property to the listed values.
            TypeProperty = 
                new Property(
                "type",
                "Type", 
                PropertyType.Choice, 
                new object[] 
                { 
                    "Workspaces", 
                    "Library", 
                    "Workspace", 
                    "Quick Searches", 
                    "Search", 
                    "Public Folders", 
                    "Folder", 
                    "Document", 
                    "FilePlan", 
                    "Term", 
                    "Box", 
                    "FilePart",
                    "Personal Workspaces"                    
                }) { Restricted = true };
            // Keys keep the exact spelling written here, including mixed case such as "Created"
            // beside "createdBy" and upper-case keys such as "ABSTRACT". Because the mapping goes
            // by the key string, changing a spelling changes the key.
            IconProperty = new Property("iconIndex", "Icon", PropertyType.FloatingPoint);
            ModifiedProperty = new Property("modified", "Modified", PropertyType.DateTime);
            ModifiedByProperty = new Property("modifiedBy", "Modified By", PropertyType.User);
            CreatedProperty = new Property("Created", "Created", PropertyType.DateTime);
            CreatedByProperty = new Property("createdBy", "Created By", PropertyType.User);
            DescriptionProperty = new Property("ABSTRACT", "Description", PropertyType.LongText);
            // FileSize is declared as a HyperLink rather than a Number, so its values are not
            // treated as numeric.
            FileSize = new Property("fileSize", "FileSize", PropertyType.HyperLink);

            // Document specific properties
            StatusProperty =
                new Property(
                "status",
                "Status",
                PropertyType.Choice,
                new object[]{
                    "Available",
                    "Document Edited",
                    "Profile Edited",
                    "Checkout",
                    "Not Available",
                    "Indexed",
                    "Archived",
                    "Being Archived",
                    "Deleted",
                    "Read Only",
                    "Unknown"
                })  { Restricted = true };

            // Restricted to six storage values, so a value outside "Archive" through "Paper" falls
            // outside the allowed list.
            StorageTypeProperty =
                new Property(
                    "storageType", 
                    "Storage Type",                    
                    PropertyType.Choice,
                    new object[] 
                    { 
                        "Archive", 
                        "Delete", 
                        "Keep", 
                        "Optical", 
                        "Template", 
                        "Paper" 
                    })  { Restricted = true };

            // Declared as a restricted list with no values given here.
            DocumentTypeProperty = new Property("documentType", "Document Type", PropertyType.Choice) { Restricted = true };

            // Term and most RM fields are plain ShortText with no value list. Only the date fields
            // and the two vital-record flags get typed values.
            TermProperty = new Property("term", "Term", PropertyType.ShortText);
            AUTHORITY_NAMEProperty = new Property("DisposalAuthority", "Disposal Authority", PropertyType.ShortText);
            SCHEDULE_NAMEProperty = new Property("StorageAction", "Storage Action", PropertyType.ShortText);
            ACTION_NAMEProperty = new Property("DisposalAction", "Disposal Action", PropertyType.ShortText);
            ROLLOVER_NAMEProperty = new Property("RollOver", "Roll Over", PropertyType.ShortText);
            Storage_notesProperty = new Property("storageNotes", "Storage Notes", PropertyType.ShortText);
            Event_descProperty = new Property("EventDesc", "Event Description", PropertyType.ShortText);
            // Generic_eventProperty is keyed "EventDate" and typed DateTime, while
            // Event_descProperty ("EventDesc") keeps the matching free-text description.
            Generic_eventProperty = new Property("EventDate", "Event Date", PropertyType.DateTime);
            Open_dateProperty = new Property("openDate", "Open Date", PropertyType.DateTime);
            SectionProperty = new Property("section", "Section", PropertyType.ShortText);
            VitalRecord = new Property("vitalRecord", "Vital Record", PropertyType.Boolean);
            // The profile is stored as a FloatingPoint number under the key "profile".
            ProfileProperty = new Property("profile", "Profile", PropertyType.FloatingPoint);
            LastAccessDateProperty = new Property("LAST_ACCESS_DATE", "Last Access Date", PropertyType.DateTime);
            // A Choice with no value list given here and, unlike DocumentTypeProperty, not marked
            // Restricted.
            PDObjectTypeProperty = new Property("PD_OBJ_TYPE", "Profile Document Object Type", PropertyType.Choice);
            PDVitalRecordProperty = new Property("PD_VITAL", "Profile Document Vital Record", PropertyType.Boolean);

            // The workspace and parent folder are kept as ShortText names under their own keys.
            WorkspaceNameProperty = new Property("workspaceName", "Workspace Name", PropertyType.ShortText);
            ParentFolderNameProperty = new Property("parentFolderName", "Parent Folder Name", PropertyType.ShortText);

            Typist = new Property("typist", "Typist", PropertyType.ShortText);
            Author = new Property("author", "Author", PropertyType.ShortText);
            // FolderPath is LongText, while the other name fields here are ShortText.
            FolderPathProperty = new Property("FolderPath", "Folder Path", PropertyType.LongText);
            RelatedItems = new Property("RELATEDITEMS", "Related Items", PropertyType.ShortText);
            
            // This is the last assignment. A field added to the declarations above stays null
            // until it gets an assignment in this method.
            VersionStatus = new Property("VersionStatus", "Version Status", PropertyType.ShortText);
        }
        #endregion // Global Methods

        #region Local Methods
     
        /// <summary>
        /// Maps the source system's column types onto the exporter's property types. Date and time
        /// columns both become DateTime. Any other column type is logged and throws
        /// ArgumentException, so a new column type needs its own case.
        /// </summary>
        internal static PropertyType DMPropType2DEPropType(ColumnTypes dmPropType)
        {
            // Each handled column type returns at once. Only an unlisted value reaches the default
            // branch.
            switch (dmPropType)
            {
                // A long column maps to FloatingPoint, the same type that ITEMNUM and iconIndex
                // use.
                case ColumnTypes.MPROP_COLUMN_LONG:
                    return PropertyType.FloatingPoint;
                case ColumnTypes.MPROP_COLUMN_DATE:
                    return PropertyType.DateTime;
                case ColumnTypes.MPROP_COLUMN_CHAR:
                    return PropertyType.ShortText;
                // Both MPROP_COLUMN_DATE and MPROP_COLUMN_TIME return DateTime, so after mapping
                // the two column types can no longer be told apart.
                case ColumnTypes.MPROP_COLUMN_TIME:                
                    return PropertyType.DateTime;
                case ColumnTypes.MPROP_COLUMN_MEMO:
                    return PropertyType.LongText;
                // A VUELIST column maps to LongText, the same as a MEMO column.
                case ColumnTypes.MPROP_COLUMN_VUELIST:
                    return PropertyType.LongText;
                default:
                    // The error is logged before the throw, so the unhandled type name reaches the
                    // "DM5 Exporter" log even when a caller catches the ArgumentException.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Unhandled DOCSObjects.ColumnTypes type: {0}", dmPropType.ToString());
                    throw new ArgumentException(string.Format("Unhandled DOCSObjects.ColumnTypes type: {0}", dmPropType));
            }
        }
        #endregion // #region Local Methods
    }
}
