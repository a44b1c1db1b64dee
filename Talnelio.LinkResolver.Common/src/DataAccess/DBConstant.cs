/*
 * Holds the column names used in link-resolver database tables and queries as compile-time string
 * constants. Because they are const, each value is copied into the assemblies that use it when
 * they compile, so a changed value only takes effect once those assemblies are rebuilt.
 */
namespace Talnelio.LinkResolver.Common.DataAccess
{
    public class DBConstant
    {
        /// <summary>
        /// The value, not the constant's name, is what reaches the database: this one names the
        /// SourceItemId column.
        /// </summary>
        public const string DB_COL_SOURCE_URL = "SourceItemId";
        public const string DB_COL_TARGET_URL = "TargetUrl";
        public const string DB_COL_ECM_TYPE = "EcmType";
        public const string DB_COL_TARGET_ITEM_ID = "TargetItemID";
        public const string DB_COL_TARGET_ITEM_UNIQUE_ID = "TargetItemUniqueID";
        public const string DB_COL_TARGET_ITEM_NAME = "TargetItemName";
        public const string DB_COL_TARGET_ITEM_PROPERTY_VALUE = "TargetItemPropertyValue";
        public const string DB_COL_TARGET_PARENT_GUID = "TargetParentGuid";
        public const string DB_TARGET_PARENT_URL = "TargetParentUrl";
        public const string DB_COLUMN1 = "Column1";
        public const string DB_COLUMN2 = "Column2";
        public const string DB_COLUMN3 = "Column3";
        public const string DB_COLUMN4 = "Column4";
        public const string DB_COLUMN5 = "Column5";
        public const string DB_EXTRA_DATA = "ExtraData";
        public const string DB_TARGET_PARENT_ID = "TargetParentId";
        public const string DB_IS_LEAF_ITEM = "IsLeafItem";
        public const string DB_CREATEDDATE = "CreatedDate";

        public const string DB_COLUMN6 = "Column6";
        public const string DB_COLUMN7 = "Column7";
        public const string DB_COLUMN8 = "Column8";
    }
}
