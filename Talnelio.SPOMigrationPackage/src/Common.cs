namespace Talnelio.SPOMigrationPackage
{
    public static class Common
    {
        /// <summary>
        /// Claims form of a Windows account: {0} is the user name, {1} the domain.
        /// </summary>
        public const string ModernAccountFormat = @"i:0#.w|{1}\{0}";
    }

    /// <summary>
    /// Names in the migration job's queue messages and blob metadata.
    /// </summary>
    public static class LogConstants
    {
        public const string IVMetadataKeyName = "IV";
        public const string MessageTypePropertyName = "MessageType";
        public const string ObjectTypePropertyName = "ObjectType";
        public const string ObjectValuePropertyName = "ObjectValue";
        public const string PackageObjectTypeValue = "Package";
    }

    public static class SpPackagesConsts
    {
        /// <summary>
        /// Prefix of list field names in item properties ("ows_Title" is the field "Title").
        /// </summary>
        public const string OWSPrefix = "ows_";
    }
}
