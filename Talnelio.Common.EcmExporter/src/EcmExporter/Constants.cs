namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Property ids, names and wildcards the item filters use.
    /// </summary>
    internal static class Constants
    {
        /// <summary>Id of the property holding an item's numeric id (the sources name it "Id").</summary>
        internal const string ItemID = "Id";
        /// <summary>Name of the root folder and of its property set.</summary>
        internal const string Root = "Root";
        /// <summary>
        /// Wildcards of a Like filter (any run of characters, one character) as they stand in the
        /// pattern after its regex characters, '*' and '?' among them, have been escaped.
        /// </summary>
        internal const string FilterMultiSearchChar = @"\*";
        internal const string FilterSinglSearchhChar = @"\?";
        /// <summary>The destination step's path parts: the separator, the re-export folder's suffix, the export file's extension.</summary>
        internal const string Slash = @"\";
        internal const string ReportFolderFormat = "_ReExport";
        internal const string ReportFileFormat = ".xml";
        /// <summary>The custom options' element naming the server's time zone.</summary>
        internal const string DtEp = "TimeZoneInfoId";
    }

    /// <summary>
    /// Ids of properties the filters treat specially.
    /// </summary>
    internal static class ECMProperties
    {
        /// <summary>A ';' separated list of property names, compared literally.</summary>
        internal const string PropertyName = "PropertyName";
    }

    /// <summary>
    /// Messages of the argument checks of the item model.
    /// </summary>
    internal static class Resource
    {
        internal static class GlobalConst
        {
            internal const string ArgumentForFolder = "A folder needs a property set made for folders.";
            internal const string PropertyNotFound = "The property is not in the item's property set.";
        }
    }

    /// <summary>
    /// Xml names and formats of the item elements of the export file.
    /// </summary>
    internal static class TzTdxElement
    {
        internal const string Properties = "properties";
        internal const string Val = "val";
        internal const string RolePermission = "permission";
    }

    internal static class TzTdxAttribute
    {
        internal const string PropId = "ref";
        internal const string Description = "description";
        internal const string Mask = "mask";
    }

    internal static class TzTdxProperty
    {
        internal const string Href = "href";
        internal const string FolderPath = "folderPath";
        internal const string IsSecurityInherited = "inheritSecurity";
    }

    internal static class TzTdxDataFormat
    {
        internal const string DateTime = "yyyy-MM-ddTHH:mm:ss";
    }
}
