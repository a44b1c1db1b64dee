namespace Talnelio.Common.EcmExporter.Properties
{
    /// <summary>
    /// Messages of the export writer; {0} is the item name, {1} the property title, {2} the value.
    /// </summary>
    internal static class Resource
    {
        internal const string FolderExp_ErrorOnProp = "Failed to write the property '{1}' of '{0}' (value '{2}').";
        internal const string FolderExp_ErrorPropExp = "Failed to write a property value to the export file.";
    }
}
