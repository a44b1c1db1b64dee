/*
 * Models a role definition whose rights are held as one base-permission mask in the first element
 * of the value array, alongside a permission list derived from that mask through
 * SPS2007PermissionRepository. Instances come from the constructors or from XML: Xml writes a Role
 * element with the mask as a decimal number, and BuildSPRoleDefFromXml reads those attributes and
 * hands them to BuildSpRoleDefFromParameter, which tolerates unknown type and permission names.
 * IXmlSerializable is implemented by embedding that same Role XML as element text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    [Serializable]
    public class SPRoleDefinition : SecurityRole, ICloneable, IXmlSerializable
    {
        private bool _hidden;
        private int _roleId;
        private SPRoleType _roleType;

        public SPRoleDefinition()
        {
            // -1 marks a definition that has no SharePoint role ID yet; UniqueID returns it as is.
            _roleId = -1;
        }
        public SPRoleDefinition(string newRoleName)
            : base(newRoleName)
        {
            _roleId = -1;
        }

        /// <summary>
        /// Copies name, description, built-in flag, permission list, hidden flag and mask, but
        /// resets the SharePoint ID to -1.
        /// </summary>
        public SPRoleDefinition(SPRoleDefinition def)
            : base(def.Name, def.Description, def.BuiltIn, def.Permissions.ToArray())
        {
            _roleId = -1;
            _name = def.Name;
            _description = def.Description;
            _hidden = def.Hidden;
            // The mask is stored as a one-element array, which BasePermissions reads back.
            _value = new ulong[] { (ulong)def.BasePermissions };
        }

        /// <summary>
        /// The permission list is derived from the mask here, so the two agree from the start.
        /// </summary>
        public SPRoleDefinition(int id, string name, string description, int order, bool hidden, SPRoleType roleType, SPBasePermissions permissionMask)
            : base(name, description, SPS2007PermissionRepository.GetSPPermissionCollectionFromMask(permissionMask).ToArray())
        {
            _roleId = id;
            _name = name;
            _description = description;
            Order = order;
            _roleType = roleType;
            _hidden = hidden;
            _value = new ulong[] { (ulong)permissionMask };
        }
        /// <summary>
        /// Permissions and value are taken as given, without checking that they match each other.
        /// </summary>
        public SPRoleDefinition(int id, string name, string description, int order, bool hidden, SPRoleType roleType, IEnumerable<SecurityPermission> permissions, ulong[] value)
            : base(name, description, permissions)
        {
            _roleId = id;
            _name = name;
            _description = description;
            Order = order;
            _roleType = roleType;
            _hidden = hidden;
            _value = value;
        }

        public int SpsId
        {
            get { return _roleId; }
            set { _roleId = value; }
        }

        /// <summary>
        /// UniqueID follows SpsId, so it stays -1 until an ID is assigned.
        /// </summary>
        public override int UniqueID
        {
            get { return SpsId; }
        }

        public SPBasePermissions BasePermissions
        {
            // Only the first element of Value is read as the mask.
            get { return (SPBasePermissions)Value[0]; }
            set
            {
                // Rebuilds the permission list from the new mask and then replaces the mask array,
                // keeping both in step.
                Permissions.Clear();
                Permissions.AddRange(SPS2007PermissionRepository.GetSPPermissionCollectionFromMask(value).ToArray());
                _value = new ulong[] { (ulong)value };
            }
        }

        public bool Hidden
        {
            get { return _hidden; }
        }

        public int Order { get; private set; }

        public SPRoleType Type
        {
            get { return _roleType; }
        }

        public string Xml
        {
            get
            {
                var sb = new StringBuilder();
                // No Formatting is set on the writer, so the element is written on one line.
                var xmlDoc = new XmlTextWriter(new System.IO.StringWriter(sb, CultureInfo.InvariantCulture));

                xmlDoc.WriteStartElement("Role");
                xmlDoc.WriteAttributeString("ID", this.SpsId.ToString(CultureInfo.InvariantCulture));
                xmlDoc.WriteAttributeString("Name", this.Name);
                xmlDoc.WriteAttributeString("Description", this.Description);
                xmlDoc.WriteAttributeString("Order", this.Order.ToString(CultureInfo.InvariantCulture));
                xmlDoc.WriteAttributeString("Hidden", this.Hidden.ToString());
                // Type is written as the enum name, which BuildSpRoleDefFromParameter parses back
                // case-insensitively.
                xmlDoc.WriteAttributeString("Type", this.Type.ToString());
                xmlDoc.WriteAttributeString("Readonly", this.Readonly.ToString());
                xmlDoc.WriteAttributeString("Builtin", this.BuiltIn.ToString());
                // The "d" format writes the mask as a decimal number, which Enum.TryParse accepts
                // even when it combines several flags.
                xmlDoc.WriteAttributeString("BasePermissions", this.BasePermissions.ToString("d"));

                xmlDoc.WriteEndElement();
                xmlDoc.Close();

                return sb.ToString();
            }
        }

        /// <summary>
        /// Parses the text and passes its root element on without a report.
        /// </summary>
        public static SPRoleDefinition BuildSPRoleDefFromXml(string xml, SPWeb web)
        {
            var roleXmlDoc = new XmlDocument();
            roleXmlDoc.LoadXml(xml);
            return BuildSPRoleDefFromXml(roleXmlDoc.DocumentElement, web);
        }
        public static SPRoleDefinition BuildSPRoleDefFromXml(XmlNode xmlNode, SPWeb web, IExecutionReport report = null)
        {
            // -1 and false are passed as the fallback values for the numeric and boolean
            // attributes.
            var roleId = SPSUtils.GetNodeAttrInt(xmlNode, "ID", -1);
            var order = SPSUtils.GetNodeAttrInt(xmlNode, "Order", -1);
            var name = SPSUtils.GetNodeAttr(xmlNode, "Name");
            var description = SPSUtils.GetNodeAttr(xmlNode, "Description");
            var hidden = SPSUtils.GetNodeAttrBool(xmlNode, "Hidden", false);
            var type = SPSUtils.GetNodeAttr(xmlNode, "Type");
            var readOnly = SPSUtils.GetNodeAttrBool(xmlNode, "Readonly", false);
            var builtIn = SPSUtils.GetNodeAttrBool(xmlNode, "Builtin", false);
            var basePermissions = SPSUtils.GetNodeAttr(xmlNode, "BasePermissions");
            return BuildSpRoleDefFromParameter(report, roleId, order, name, description, hidden, type, readOnly, builtIn, basePermissions);
        }

        public static SPRoleDefinition BuildSpRoleDefFromParameter(IExecutionReport report, int id, int order, string name, string description, bool hidden, string type,
            bool readOnly, bool builtIn, string basePermissions)
        {
            SPRoleType roleType;
            // An unreadable or missing type is not fatal: it is logged, reported as a warning when
            // a report is given, and replaced by None.
            if (!Enum.TryParse(type, true, out roleType))
            {
                Log.DebugWrite("SPRoleDefinition", "Failed to parse role of type: {0}. Setting to None", type);
                if (report != null)
                {
                    report.ERWarning("Failed to read Role: {0}. Setting to RoleType None", type);
                }
                roleType = SPRoleType.None;
            }

            SPBasePermissions permissions;
            // The whole string is tried first, case-insensitively, which accepts a decimal number
            // or a comma-separated list of names.
            if (!Enum.TryParse(basePermissions, true, out permissions))
            {
                Log.DebugWrite("SPRoleDefinition", "Failed to parse base permission of type: {0}, RoleId: {1}. Parsing one by one", basePermissions, id);
                permissions = SPBasePermissions.EmptyMask;
                // As a fallback each comma-separated piece is parsed on its own, case-sensitively,
                // and the recognised flags are OR-ed onto EmptyMask; for "A,B,X" where X is no
                // member, A and B are kept and X is warned about.
                foreach (var item in basePermissions.Split(','))
                {
                    SPBasePermissions permission;
                    if (Enum.TryParse(item, out permission))
                    {
                        permissions = permissions | permission;
                        continue;
                    }
                    Log.DebugWrite("SPRoleDefinition", "Skipping unknown base permission: {0}", item);
                    if (report != null)
                    {
                        report.ERWarning("Skipping unknown base permission: {0}", item);
                    }
                }
            }

            // The object initializer runs the Readonly and BuiltIn setters, so each raises the
            // role-modified event once during construction.
            var result = new SPRoleDefinition(id, name, description, order, hidden, roleType, permissions)
            {
                Readonly = readOnly,
                BuiltIn = builtIn
            };
            return result;
        }

        #region PropertyChanged
        /// <summary>
        /// Reads go to the base property and writes set the base field; the modified event is
        /// raised on every set, even when the value does not change.
        /// </summary>
        public bool Readonly
        {
            get { return base.Readonly; }
            set
            {
                _readonly = value;
                RaiseSecurityRoleModified(this);
            }
        }

        public bool BuiltIn
        {
            get { return base.BuiltIn; }
            set
            {
                _builtIn = value;
                RaiseSecurityRoleModified(this);
            }
        }

        #endregion
        /// <summary>
        /// Creates a new object that is a copy of the current instance.</summary>
        /// <returns>
        /// A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: the copy's events are cleared and its Id reset
            // to 0, while reference-type fields such as the mask array still point at the source's
            // objects.
            var res = MemberwiseClone();
            ((SPRoleDefinition)res).ClearEvents();
            ((SPRoleDefinition)res).Id = 0;
            return res;
        }
        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public void ReadXml(XmlReader reader)
        {
            // Expects the Role XML as the text content of the current element, the form WriteXml
            // produces.
            var xmlStr = reader.ReadString();
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlStr);
            // No web and no report are supplied, so parse problems go only to the debug log.
            var def = BuildSPRoleDefFromXml(xmlDoc.DocumentElement, null);
            this.Id = def.Id;
            this._roleId = def.SpsId;
            this._name = def.Name;
            this._description = def.Description;
            this._hidden = def.Hidden;
            this._roleType = def.Type;
            // Assigned through the property so the permission list is rebuilt from the mask.
            BasePermissions = def.BasePermissions;
            // Advances the reader one more node after the text has been consumed.
            reader.Read();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
        public void WriteXml(XmlWriter writer)
        {
            // The Role XML is written as escaped text inside the element the serializer opened,
            // which is the form ReadXml reads back.
            writer.WriteString(Xml);
        }
    }
}
