namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Xml names of the export file (the names the XmlStore's reader reads) and the messages of
    /// the exceptions the model throws.
    /// </summary>
    internal static class Res
    {
        internal static class Strings
        {
            internal const string Id = "id";
            internal const string Name = "name";
            internal const string Title = "title";
            internal const string Description = "description";
            internal const string PropertyType = "type";
            internal const string Required = "required";
            internal const string Restricted = "restricted";
            internal const string AllowsGroups = "allowsGroups";
            internal const string Choices = "choices";
            internal const string Item = "choice";
            internal const string PropertyXmlNode = "property";
            internal const string PropertySetXmlNode = "propertySet";
            internal const string Properties = "properties";
            internal const string ForFolder = "forFolder";
            internal const string DisplayNameProperty = "isDisplayName";
            internal const string RoleRef = "role";
            internal const string Permissions = "permissions";
            internal const string PermissionRef = "permissionRef";
            internal const string XmlDateTimeFormatNoFraction = "yyyy-MM-ddTHH:mm:ss";
            internal const string NonChoiceWithChoices = "Choices can only be given to a choice property.";
            internal const string MissingDisplayNameProperty = "The display name property is not in the property set.";
        }
    }
}
