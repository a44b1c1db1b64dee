/*
 * Holds XML-bound types for a permissions document made of member and role-definition id pairs. It
 * also holds string conversions for SharePoint client lookup, user and URL field values, in the
 * "id;#value" and "url, description" text forms.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;

[System.Xml.Serialization.XmlRoot(ElementName = "Permission")]
public class Permission
{
    [System.Xml.Serialization.XmlAttribute(AttributeName = "memberid")]
    public string MemberId { get; set; }
    [System.Xml.Serialization.XmlAttribute(AttributeName = "roledefinitionid")]
    public string RoleDefinitionId { get; set; }
}

[System.Xml.Serialization.XmlRoot(ElementName = "Permissions")]
public class PermissionsModel
{
    [System.Xml.Serialization.XmlElement(ElementName = "Permission")]
    public List<Permission> Permissions { get; set; }

    /// <summary>
    /// Deserializes the whole text as a Permissions root; each Permission element becomes one entry
    /// carrying its memberid and roledefinitionid attributes.
    /// </summary>
    public static PermissionsModel FromXml(string xmlDocumentText)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PermissionsModel));
        using (var reader = new StringReader(xmlDocumentText))
        {
            return (PermissionsModel)serializer.Deserialize(reader);
        }
    }
}

namespace Talnelio.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Id 0 means no value and gives null; otherwise id 5 with value "Tasks" gives "5;#Tasks".
        /// </summary>
        public static string ToString2(this FieldLookupValue val)
        {
            if (val.LookupId == 0)
            {
                return null;
            }
            return val.LookupId.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";#" + val.LookupValue;
        }
        /// <summary>
        /// Same "id;#value" form as the lookup version, with id 0 again giving null.
        /// </summary>
        public static string ToString2(this FieldUserValue val)
        {
            if (val.LookupId == 0)
            {
                return null;
            }
            return val.LookupId.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";#" + val.LookupValue;
        }
        public static string ToString2(this FieldUrlValue val)
        {
            if (string.IsNullOrEmpty(val.Url) && string.IsNullOrEmpty(val.Description))
            {
                // This function returns empty string as orginally it did 
                return string.Empty;
            }
            // A trailing comma is trimmed from the value's own Url, which changes the passed
            // object. The remaining commas are doubled so they can't be taken for the separator,
            // e.g. Url "a,b," with description "Home" gives "a,,b, Home".
            if (val.Url.EndsWith(","))
            {
                val.Url = val.Url.Substring(0, val.Url.Length - 1);
            }
            return val.Url.Replace(",", ",,") + ", " + val.Description;
        }
    }
}
