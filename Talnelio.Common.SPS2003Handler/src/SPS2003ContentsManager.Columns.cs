using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The 2003 manager's column edits (Lists.UpdateList): a field's display name and type, and a column
    /// set given to a list (its columns the list lacks are added, the ones it has changed).
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        /// <summary>The names the fields of a column set took on each list (by list url), from the set's names.</summary>
        private readonly Dictionary<string, Dictionary<string, string>> _updatedPropertyNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gives the list's field of the property's name the property's display name and type.</summary>
        public override bool UpdateProperty(SPList list, Property prop)
        {
            CheckForBadItemId(list);
            LogER("Updating property '{0}' in List '{1}'", prop.Name, list.Url);
            var xmlDoc = new XmlDocument();
            XmlElement updateFields = xmlDoc.CreateElement("Fields");
            XmlElement method = (XmlElement)updateFields.AppendChild(xmlDoc.CreateElement("Method"));
            method.SetAttribute("ID", "1");
            XmlElement field = (XmlElement)method.AppendChild(xmlDoc.CreateElement("Field"));
            field.SetAttribute("Name", prop.Name);
            field.SetAttribute("Type", prop.Type.ToString());
            field.SetAttribute("DisplayName", string.IsNullOrEmpty(prop.DisplayName) ? prop.Name : prop.DisplayName);
            XmlNode result = _listsWs.UpdateList(list.ParentSite.Url, list.Guid.ToString("B"), null, null, updateFields, null, null);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
            return true;
        }

        /// <summary>
        /// Gives the list the column set: a property it has no field of becomes a new field, one whose
        /// field it may change and differs in display name or type is updated. With isRemoveUnusedProperty
        /// the fields it may change that the set doesn't hold are removed.
        /// </summary>
        public override bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty)
        {
            CheckForBadItemId(list);
            LogER("Assigning a column set to List '{0}'", list.Url);
            var fields = GetListXml(list.ParentSite.Url, list.Guid.ToString("B")).SelectNodes("descendant::*[local-name()='Field']").Cast<XmlElement>().ToList();
            var names = new Dictionary<string, string>();
            foreach (Property prop in newPropSet)
            {
                string name = prop.Name;
                XmlElement field = fields.FirstOrDefault(f => f.GetAttribute("Name") == prop.Name);
                if (field == null)
                    CreateProperty(list, prop);
                else if (!SPSUtils.GetNodeAttrBool(field, "ReadOnly") && (field.GetAttribute("DisplayName") != (prop.DisplayName ?? prop.Name) || SPSUtils.GetPropertyType(field) != prop.Type))
                    UpdateProperty(list, prop);
                names[name] = prop.Name;
            }
            if (isRemoveUnusedProperty)
                foreach (XmlElement field in fields.Where(f => !SPSUtils.GetNodeAttrBool(f, "ReadOnly") && !SPSUtils.GetNodeAttrBool(f, "Hidden") && !SPSUtils.GetNodeAttrBool(f, "FromBaseType") && newPropSet.GetPropertyByName(f.GetAttribute("Name")) == null))
                    DeleteProperty(list, new Property(field.GetAttribute("Name"), field.GetAttribute("DisplayName"), SPSUtils.GetPropertyType(field), null));
            _updatedPropertyNames[list.Url] = names;
            return true;
        }

        /// <summary>The names the fields of the last column set given to the list took, by the set's names.</summary>
        public override Dictionary<string, string> GetUpdatedPropertyName(string listUrl)
        {
            Dictionary<string, string> names;
            return _updatedPropertyNames.TryGetValue(listUrl, out names) ? names : new Dictionary<string, string>();
        }
    }
}
