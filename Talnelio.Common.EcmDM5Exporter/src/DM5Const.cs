using System;

// ReSharper disable CheckNamespace
namespace Talnelio.Common.EcmDM5Exporter
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Contains constant definitions used to communicate with the Hummingbird client
    /// </summary>
    static class DM5Const
    {
        /// <summary>
        /// Return code indicating a success
        /// </summary>
        public const int S_OK = 0;

        /// <summary>
        /// UIContext property name.
        /// HTML file name and query string that specifies the UDE page displayed by a UI type object.
        /// </summary>
        public const string DECUIContext = "UIContext";

        /// <summary>
        /// UIHierarchy property name.
        /// 0 or 1, indicating whether or not to display the explorer pane in the Default Explorer window.
        /// </summary>
        public const string DECUIHierarhy = "hierarchy";

        /// <summary>
        /// UIContents property name.
        /// 0 or 1, indicating whether or not to display the contents pane in the Default Explorer window.
        /// </summary>
        public const string DECUIContents = "contents";

        /// <summary>
        /// Refresh property name.
        /// </summary>
        public const string DECRefresh = "Refresh";

        /// <summary>
        /// Columns property name.
        /// Comma-delimited string of column names.
        /// </summary>
        public const string DECColumns = "Columns";

        /// <summary>
        /// Standard property names listed in DEC_HARDCODED_PROPS.
        /// </summary>
        public const string DECID = "ID";
        public const string DECDisplayName = "DisplayName";
        public const string DECCLASS = "Class";
        public const string DECDOCNAME = "DOCNAME";
        public const string DECDOCNUM = "DOCNUM";
        public const string ColumnSqlCreationData = "CREATION_DATE";
        public const string ColumnSqlAbstract = "ABSTRACT";
        public const string ColumnSqlStatus = "STATUS";
        /// <summary>
        /// Column values in the form "COLUMN;TABLE.KEY" pair a display column with the key column
        /// of the table it is looked up from.
        /// </summary>
        public const string ColumnSqlStorageType = "DOCUMENTTYPE.STORAGE_TYPE;DOCSADM.DOCUMENTTYPES.SYSTEM_ID";
        public const string ColumnSqlDocumentType = "DOCUMENTTYPE.TYPE_ID;DOCSADM.DOCUMENTTYPES.SYSTEM_ID";
        public const string ColumnSqlTypist = "TYPIST.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID";
        public const string ColumnSqlLastEditedBy = "LAST_EDITED_BY.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID";

        /// <summary>
        /// Same "COLUMN;TABLE.KEY" form as the SQL column names above.
        /// </summary>
        public const string ColumnNameApplicationId = "APPLICATION.APPLICATION;DOCSADM.APPS.SYSTEM_ID";
        public const string ColumnNameStorageType = "STORAGETYPE";

        public const string FSPAddApplications = "AddApplications";

        /// <summary>
        /// Class names of container objects, compared against an object's Class property.
        /// </summary>
        public const string BC_CLASS_WORKSPACES = "DOCSOPEN.Workspaces";
        public const string BC_CLASS_WORKSPACES16 = "DOCSOPEN.MyWorkspaces";
        public const string BC_CLASS_WORKSPACE = "DOCSOPEN.Workspace";
        public const string BC_CLASS_PROJECT = "DOCSOPEN.Project";
        public const string BC_CLASS_SEARCH = "DOCSOPEN.Search";
        public const string BC_CLASS_TEMPLATES = "DOCSOPEN.Templates";
        public const string BC_CLASS_APPLICATIONS = "DOCSOPEN.Applications";
        public const string BC_CLASS_LIBRARY = "DOCSOPEN.Library";
        public const string BC_CLASS_PROFILE = "DOCSOPEN.Profile";
        public const string BC_CLASS_QUICK_SEARCH = "DOCSOPEN.Quick Searches";
        public const string BC_CLASS_PUBLIC_FOLDERS = "DOCSOPEN.Public Folders";
        public const string BC_CLASS_DESKTOP_FOLDERS = "DOCSOPEN.Desktop Folders";
        public const string BC_CLASS_ALL_FOLDERS = "DOCSOPEN.All Folders";

        /// <summary>
        /// Array of property names that are standard in the model.  
        /// These shouldn't be copied into the property sets.
        /// </summary>
        public static readonly string[] DEC_HARDCODED_PROPS =
		{
			DECID,
			DECDisplayName,
			DECCLASS,
            DECDOCNUM,
            DECDOCNAME
		};
    }
}
