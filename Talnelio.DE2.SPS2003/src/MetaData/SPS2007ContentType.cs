/*
 * Models a SharePoint content type: descriptive values copied from SPContentTypeData, plus a list
 * of field containers that pair a serialized column name and ID with a live property object that
 * is left out of serialization. Because that property is lost on serialization, a CalculateFields
 * overload rebinds it, either by searching site columns from a given site up through its parent
 * sites or by name in a list's child property set. AddField (when it appends), ClearFields and
 * both CalculateFields overloads raise Modified. Clone rebuilds the field list from cloned
 * properties, and the Is... methods classify the type by prefix-matching its ID against built-in
 * IDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic;
using Constants = Talnelio.Common.RemoteUtils.Constants;

namespace Talnelio.DE2.SPS2003.MetaData
{
    [Serializable]
    public class SPS2007ContentType : ICloneable
    {
        /// <summary>
        /// XML serialization uses this parameterless constructor; it leaves every scalar value at
        /// its default and starts with an empty field list.
        /// </summary>
        public SPS2007ContentType()
        {
            FieldsContainers = new List<FieldContainer>();
        }

        /// <summary>
        /// Copies the scalar values of contentTypeData one by one; no fields are taken over, so the
        /// field list starts empty.
        /// </summary>
        public SPS2007ContentType(SPContentTypeData contentTypeData)
        {
            Name = contentTypeData.Name;
            ParentContentTypeId = contentTypeData.ParentContentTypeId;
            Description = contentTypeData.Description;
            DisplayFormTemplateName = contentTypeData.DisplayFormTemplateName;
            DisplayFormUrl = contentTypeData.DisplayFormUrl;
            DocumentTemplate = contentTypeData.DocumentTemplate;
            DocumentTemplateUrl = contentTypeData.DocumentTemplateUrl;
            EditFormTemplateName = contentTypeData.EditFormTemplateName;
            EditFormUrl = contentTypeData.EditFormUrl;
            Group = contentTypeData.Group;
            Id = contentTypeData.Id;
            NewDocumentControl = contentTypeData.NewDocumentControl;
            NewFormTemplateName = contentTypeData.NewFormTemplateName;
            NewFormUrl = contentTypeData.NewFormUrl;
            ReadOnly = contentTypeData.ReadOnly;
            RequireClientRenderingOnNew = contentTypeData.RequireClientRenderingOnNew;
            SchemaXml = contentTypeData.SchemaXml;
            Scope = contentTypeData.Scope;
            Sealed = contentTypeData.Sealed;
            Version = contentTypeData.Version;
            FieldsContainers = new List<FieldContainer>();
        }

        /// <summary>
        /// Only each container's Name and Id reach the serialized form, inside an array element
        /// named Field; Property is ignored, so after deserialization every container's Property is
        /// null until a CalculateFields overload rebinds it.
        /// </summary>
        [XmlArray(ElementName = "Field")]
        public List<FieldContainer> FieldsContainers { get; set; }

        [XmlIgnore]
        public ReadOnlyCollection<SPS2003InfoItemProperty> Fields
        {
            // Builds a new read-only snapshot on each call, one entry per container in list order;
            // containers not yet rebound contribute null entries, and later changes to the field
            // list do not show up in a snapshot already taken.
            get
            {
                List<SPS2003InfoItemProperty> fields = new List<SPS2003InfoItemProperty>(FieldsContainers.Count);
                foreach (var fieldsContainer in FieldsContainers)
                {
                    fields.Add(fieldsContainer.Property);
                }
                return fields.AsReadOnly();
            }
        }

        public void AddField(SPS2003InfoItemProperty field)
        {
            // A null field is ignored and Modified is not raised.
            if (field == null)
            {
                return;
            }
            // A container that matches on both SPID and Name has its property replaced in place,
            // and the method returns without raising Modified; a field that matches on only one of
            // the two is appended as a new container.
            foreach (var fieldsContainer in FieldsContainers)
            {
                if (fieldsContainer.Id == field.SPID && fieldsContainer.Name == field.Name)
                {
                    fieldsContainer.Property = field;
                    return;
                }
            }
            // The new container takes its Id and Name from the field itself, so those are the
            // values that get serialized.
            FieldsContainers.Add(new FieldContainer()
            { Property = field, Id = field.SPID, Name = field.Name });
            RaiseContentTypeModified();
        }

        public void ClearFields()
        {
            // Raises Modified even when the list was already empty.
            FieldsContainers.Clear();
            RaiseContentTypeModified();
        }

        [Serializable]
        public class FieldContainer
        {
            /// <summary>
            /// Excluded from both binary and XML serialization, so it is null after either kind of
            /// deserialization; Name and Id are what CalculateFields uses to find it again.
            /// </summary>
            [NonSerialized]
            [XmlIgnore]
            public SPS2003InfoItemProperty Property;

            public string Name { get; set; }
            public string Id { get; set; }
        }

        /// <summary>
        /// Built-in content type IDs that the Is... methods use as prefixes; any ID that begins
        /// with one of these counts as a match.
        /// </summary>
        public sealed class SPBuiltInContentTypeId
        {
            public static readonly string AdminTask = "0x010802";
            public static readonly string Announcement = "0x0104";
            public static readonly string BasicPage = "0x010109";
            public static readonly string BlogComment = "0x0111";
            public static readonly string BlogPost = "0x0110";
            public static readonly string CallTracking = "0x0100807fbac5eb8a4653b8d24775195b5463";
            public static readonly string Contact = "0x0106";
            public static readonly string Discussion = "0x012002";
            public static readonly string Document = "0x0101";
            public static readonly string DocumentSet = "0x0120D520";
            public static readonly string DocumentWorkflowItem = "0x010107";
            public static readonly string DomainGroup = "0x010C";
            public static readonly string DublinCoreName = "0x01010B";
            public static readonly string Event = "0x0102";
            public static readonly string FarEastContact = "0x0116";
            public static readonly string Folder = "0x0120";
            public static readonly string GbwCirculationCTName = "0x01000f389e14c9ce4ce486270b9d4713a5d6";
            public static readonly string GbwOfficialNoticeCTName = "0x01007ce30dd1206047728bafd1c39a850120";
            public static readonly string HealthReport = "0x0100F95DB3A97E8046b58C6A54FB31F2BD46";
            public static readonly string HealthRuleDefinition = "0x01003A8AA7A4F53046158C5ABD98036A01D5";
            public static readonly string Holiday = "0x01009be2ab5291bf4c1a986910bd278e4f18";
            public static readonly string IMEDictionaryItem = "0x010018f21907ed4e401cb4f14422abc65304";
            public static readonly string Issue = "0x0103";
            public static readonly string Item = "0x01";
            public static readonly string Link = "0x0105";
            public static readonly string LinkToDocument = "0x01010A";
            public static readonly string MasterPage = "0x010105";
            public static readonly string Message = "0x0107";
            public static readonly string ODCDocument = "0x010100629D00608F814dd6AC8A86903AEE72AA";
            public static readonly string Person = "0x010A";
            public static readonly string Picture = "0x010102";
            public static readonly string Resource = "0x01004c9f4486fbf54864a7b0a33d02ad19b1";
            public static readonly string ResourceGroup = "0x0100ca13f2f8d61541b180952dfb25e3e8e4";
            public static readonly string ResourceReservation = "0x0102004f51efdea49c49668ef9c6744c8cf87d";
            public static readonly string RootOfList = "0x012001";
            public static readonly string Schedule = "0x0102007dbdc1392eaf4ebbbf99e41d8922b264";
            public static readonly string ScheduleAndResourceReservation = "0x01020072bb2a38f0db49c3a96cf4fa85529956";
            public static readonly string SharePointGroup = "0x010B";
            public static readonly string SummaryTask = "0x012004";
            public static readonly string System = "0x";
            public static readonly string Task = "0x0108";
            public static readonly string Timecard = "0x0100c30dda8edb2e434ea22d793d9ee42058";
            public static readonly string UDCDocument = "0x010100B4CBD48E029A4ad8B62CB0E41868F2B0";
            public static readonly string UntypedDocument = "0x010104";
            public static readonly string WebPartPage = "0x01010901";
            public static readonly string WhatsNew = "0x0100a2ca87ff01b442ad93f37cd7dd0943eb";
            public static readonly string Whereabouts = "0x0100fbeee6f0c500489b99cda6bb16c398f7";
            public static readonly string WikiDocument = "0x010108";
            public static readonly string WorkflowHistory = "0x0109";
            public static readonly string WorkflowTask = "0x010801";
            public static readonly string XMLDocument = "0x010101";
            public static readonly string XSLStyle = "0x010100734778F2B7DF462491FC91844AE431CF";
        }

        /// <summary>
        /// Rebinds each container's Property to a site column found by name or ID, searching
        /// itemContext first and then its ancestors, and applies the hidden and required settings
        /// read from nodeList. Only ancestors reachable as SPS2003Wss through Parent are searched;
        /// the chain ends at the first parent of another type. itemContext must not be null when
        /// there are containers, because the search starts with a lookup keyed by it.
        /// </summary>
        public void CalculateFields(SPS2003Wss itemContext, XmlNodeList nodeList)
        {
            // Builds two lookups per scope, one keyed by column name and one by SPID; only
            // SPS2003InfoItemProperty columns carry an SPID, so other column types can be found by
            // name alone.
            Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>> associatedGroupsSPIDCollection = new Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>>();
            Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>> associatedGroupsNameCollection = new Dictionary<SPS2003Wss, Dictionary<string, InfoItemProperty>>();
            for (SPS2003Wss parentSPS2003 = itemContext; parentSPS2003 != null; parentSPS2003 = parentSPS2003.Parent as SPS2003Wss)
            {
                associatedGroupsSPIDCollection[parentSPS2003] = new Dictionary<string, InfoItemProperty>(StringComparer.InvariantCulture);
                associatedGroupsNameCollection[parentSPS2003] = new Dictionary<string, InfoItemProperty>(StringComparer.InvariantCulture);
                foreach (InfoItemProperty infoItemProperty in parentSPS2003.SiteColumns)
                {
                    // Uses indexer assignment rather than Add, so a name or SPID repeated within
                    // one scope keeps the last column listed instead of throwing.
                    associatedGroupsNameCollection[parentSPS2003][infoItemProperty.Name] = infoItemProperty;

                    if (infoItemProperty is SPS2003InfoItemProperty)
                    {
                        var sps2003InfoItemProperty = infoItemProperty as SPS2003InfoItemProperty;
                        associatedGroupsSPIDCollection[parentSPS2003][sps2003InfoItemProperty.SPID] = sps2003InfoItemProperty;
                    }
                }

            }

            //now search the required Site-Columns from site-scope to the parent-scope

            foreach (var fieldsContainer in FieldsContainers)
            {
                InfoItemProperty property;

                SPS2003Wss lastSps2003 = itemContext;
                // Walks outward one scope per pass, trying the name before the SPID in each scope.
                // The loop stops at the first hit, so a column in a nearer scope shadows one with
                // the same name or ID further up: a column defined on both the current site and
                // its parent resolves to the current site's copy.
                do
                {
                    if (!associatedGroupsNameCollection[lastSps2003].TryGetValue(fieldsContainer.Name, out property))
                    {
                        associatedGroupsSPIDCollection[lastSps2003].TryGetValue(fieldsContainer.Id, out property);
                    }
                    lastSps2003 = lastSps2003.Parent as SPS2003Wss;
                }
                while (property == null && lastSps2003 != null);

                // A container whose column is found nowhere keeps its previous Property, which is
                // null after deserialization. When nodeList is empty, even a found column is not
                // assigned. Otherwise the adjusted clone replaces Property only if it is an
                // SPS2003InfoItemProperty; if not, the old value stays.
                if (property != null)
                {
                    // Set hidden and required properties
                    if (nodeList.Count > 0)
                        fieldsContainer.Property = SetHiddenRequiredProperty(nodeList, property) as SPS2003InfoItemProperty ?? fieldsContainer.Property;
                }
            }
            // Raised once after all containers are processed, whether or not any Property changed.
            RaiseContentTypeModified();
        }

        /// <summary>
        /// Returns a clone of property with IsHidden and CanBeEmpty taken from the first child of
        /// nodeList[0] whose Name attribute equals the property's original name. That name is the
        /// PropertyOrigNameEntry extra data when present, otherwise the property's Name. Only that
        /// first match is applied, and if nothing matches the clone is returned unchanged. Only the
        /// first node of nodeList is searched, so the list must hold at least one node.
        /// </summary>
        public InfoItemProperty SetHiddenRequiredProperty(XmlNodeList nodeList, InfoItemProperty property)
        {
            // All changes go to the clone, while the name checks below read from the original
            // property.
            InfoItemProperty propertyToAttached = property.Clone();
            foreach (XmlNode node in nodeList[0].ChildNodes)
            {
                XmlAttributeCollection nodeAttributes = node.Attributes;
                // Child nodes without a Name attribute, such as text or comment nodes, are
                // skipped.
                if (nodeAttributes != null && nodeAttributes["Name"] != null)
                {
                    if (property.ExtraDataCloned != null && property.ExtraDataCloned.ContainsKey("PropertyOrigNameEntry"))
                    {
                        if (!nodeAttributes["Name"].InnerText.Equals(property.ExtraDataCloned["PropertyOrigNameEntry"].ToString()))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!nodeAttributes["Name"].InnerText.Equals(property.Name))
                        {
                            continue;
                        }
                    }

                    //Hidden Attribute.
                    if (nodeAttributes["Hidden"] != null)
                    {
                        // Convert.ToBoolean accepts only True or False, in any letter case, and
                        // throws FormatException for anything else, such as 1.
                        bool isHidden = Convert.ToBoolean(nodeAttributes["Hidden"].InnerText);
                        if (propertyToAttached.IsHidden != isHidden)
                        {
                            propertyToAttached.IsHidden = isHidden;
                        }
                    }
                    else
                    {
                        // A missing Hidden attribute resets the clone to visible, overriding
                        // whatever the site column had.
                        propertyToAttached.IsHidden = false;
                    }
                    //Required Attribute.            
                    if (nodeAttributes["Required"] != null)
                    {
                        bool isRequired;

                        // The value computed here is CanBeEmpty, the inverse of required, so No
                        // gives true and Yes gives false. Any other text goes through
                        // Convert.ToBoolean and is negated: Required="TRUE" yields CanBeEmpty
                        // false, and text that is not a boolean throws FormatException.
                        if (nodeAttributes["Required"].InnerText.ToLower() == "no")
                        {
                            isRequired = true;
                        }
                        else if (nodeAttributes["Required"].InnerText.ToLower() == "yes")
                        {
                            isRequired = false;
                        }
                        else
                        {
                            isRequired = !Convert.ToBoolean(nodeAttributes["Required"].InnerText);
                        }

                        if (propertyToAttached.CanBeEmpty != isRequired)
                        {
                            propertyToAttached.CanBeEmpty = isRequired;
                        }
                    }
                    else
                    {
                        // A missing Required attribute makes the column optional.
                        propertyToAttached.CanBeEmpty = true;
                    }

                    //for columns we load existing Extra Attributes so we
                    //can modifie them and thus update icame transfer
                    if (propertyToAttached.GetExtraData("PropertyExtraAttributesEntry") != null)
                    {
                        // When the clone carries its column definition XML as
                        // PropertyExtraAttributesEntry, the new Hidden and Required values are
                        // written into the root element of that XML. They are also stored as
                        // separate Hidden and Required extra data, and the rewritten XML then
                        // replaces the entry. Values are written as True or False by
                        // bool.ToString.
                        XmlDocument columnTree;
                        XmlNode columnAttributes;

                        columnTree = new XmlDocument();
                        // LoadXml throws XmlException if the stored text is not well-formed XML.
                        columnTree.LoadXml(propertyToAttached.GetExtraData("PropertyExtraAttributesEntry"));

                        //get ref to column attributes node <Field .....> 
                        columnAttributes = columnTree.DocumentElement;

                        // Updates the attribute when it exists; otherwise a new attribute is
                        // appended to the Field element.
                        if (columnAttributes.Attributes["Hidden"] != null)
                            columnAttributes.Attributes["Hidden"].Value = propertyToAttached.IsHidden.ToString();
                        else
                        {
                            XmlAttribute attr = columnTree.CreateAttribute("Hidden");
                            attr.Value = propertyToAttached.IsHidden.ToString();
                            // SelectSingleNode("Field") finds only a root Field element that has
                            // no namespace. When the root has a namespace, the lookup is repeated
                            // with a prefix bound to the root's xmlns value, or to the default
                            // SharePoint namespace when there is no xmlns attribute.
                            if (columnTree.SelectSingleNode("Field") == null)
                            {
                                var nsmgr = new XmlNamespaceManager(columnTree.NameTable);
                                var column_ns = columnAttributes.Attributes["xmlns"] == null ? "http://schemas.microsoft.com/sharepoint/" : columnAttributes.Attributes["xmlns"].Value.ToString();
                                nsmgr.AddNamespace("ns", column_ns);
                                columnTree.SelectSingleNode("/ns:Field", nsmgr).Attributes.Append(attr);
                            }
                            else
                            {
                                columnTree.SelectSingleNode("Field").Attributes.Append(attr);
                            }
                        }
                        propertyToAttached.SetExtraData("Hidden", propertyToAttached.IsHidden.ToString());

                        // Required is written as the inverse of CanBeEmpty, using the same
                        // update-or-append steps as Hidden.
                        if (columnAttributes.Attributes["Required"] != null)
                            columnAttributes.Attributes["Required"].Value = (!propertyToAttached.CanBeEmpty).ToString();
                        else
                        {
                            XmlAttribute attr = columnTree.CreateAttribute("Required");
                            attr.Value = (!propertyToAttached.CanBeEmpty).ToString();
                            if (columnTree.SelectSingleNode("Field") == null)
                            {
                                var nsmgr = new XmlNamespaceManager(columnTree.NameTable);
                                var column_ns = columnAttributes.Attributes["xmlns"] == null ? "http://schemas.microsoft.com/sharepoint/" : columnAttributes.Attributes["xmlns"].Value.ToString();
                                nsmgr.AddNamespace("ns", column_ns);
                                columnTree.SelectSingleNode("/ns:Field", nsmgr).Attributes.Append(attr);
                            }
                            else
                            {
                                columnTree.SelectSingleNode("Field").Attributes.Append(attr);
                            }
                        }
                        propertyToAttached.SetExtraData("Required", (!propertyToAttached.CanBeEmpty).ToString());

                        // Writes the rewritten XML back, so later readers of the entry see the new
                        // values.
                        propertyToAttached.SetExtraData("PropertyExtraAttributesEntry", columnTree.InnerXml);
                    }
                    // Stops after the first matching node, so later nodes with the same Name are
                    // ignored.
                    break;
                }
            }
            return propertyToAttached;
        }

        /// <summary>
        /// Rebinds each container's Property by looking up its Name in the list's
        /// ChildrenPropertySet; the Id is not used here. The direct cast throws
        /// InvalidCastException if the property found is of another type. Modified is raised once
        /// at the end.
        /// </summary>
        public void CalculateFields(SPS2003BaseList itemContext)
        {
            foreach (var fieldsContainer in FieldsContainers)
            {
                InfoItemProperty ip = itemContext.ChildrenPropertySet[fieldsContainer.Name];
                fieldsContainer.Property = (SPS2003InfoItemProperty)ip;
            }
            RaiseContentTypeModified();
        }

        public string Name
        {
            get;
            set;
        }

        public string ParentContentTypeId
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string DisplayFormTemplateName
        {
            get;
            set;
        }

        public string DisplayFormUrl
        {
            get;
            set;
        }

        public string DocumentTemplate
        {
            get;
            set;
        }

        public string DocumentTemplateUrl
        {
            get;
            set;
        }

        public string EditFormTemplateName
        {
            get;
            set;
        }

        public string EditFormUrl
        {
            get;
            set;
        }

        public string Group
        {
            get;
            set;
        }

        /// <summary>
        /// When Id is set, it alone decides the Is... classifications; ParentContentTypeId is
        /// consulted only when Id is null.
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        public string NewDocumentControl
        {
            get;
            set;
        }

        public string NewFormTemplateName
        {
            get;
            set;
        }

        public string NewFormUrl
        {
            get;
            set;
        }

        public bool ReadOnly
        {
            get;
            set;
        }

        public bool RequireClientRenderingOnNew
        {
            get;
            set;
        }

        public string SchemaXml
        {
            get;
            set;
        }

        public string Scope
        {
            get;
            set;
        }

        public bool Sealed
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Passes this instance in the event arguments; with no subscribers, nothing happens.
        /// </summary>
        public void RaiseContentTypeModified()
        {
            if (Modified != null)
            {
                Modified(this, new SPS2007ContentTypeEventArgs(this));
            }
        }

        /// <summary>
        /// Prefix match against the Document ID, so longer IDs that begin with it also count: the
        /// built-in ODCDocument ID begins with 0x0101, so it returns true.
        /// </summary>
        public bool IsFileContentType()
        {
            if (Id != null)
            {
                return Id.StartsWith(SPBuiltInContentTypeId.Document);
            }
            return ParentContentTypeId != null && ParentContentTypeId.StartsWith(SPBuiltInContentTypeId.Document);
        }

        /// <summary>
        /// Compares Group with Constants.DeployerCreatedContentTypeGroup, ignoring case; Group must
        /// not be null, or the call throws NullReferenceException.
        /// </summary>
        public bool IsDeployerCreatedContentType()
        {
            return Group.Equals(Constants.DeployerCreatedContentTypeGroup, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Folder prefix also matches the built-in DocumentSet, Discussion, RootOfList and
        /// SummaryTask IDs, since all of them begin with 0x0120, so those count as folders here.
        /// </summary>
        public bool IsFolderContentType()
        {
            if (Id != null)
            {
                return Id.StartsWith(SPBuiltInContentTypeId.Folder);
            }
            return ParentContentTypeId != null && ParentContentTypeId.StartsWith(SPBuiltInContentTypeId.Folder);
        }

        public bool IsDiscussionContentType()
        {
            if (Id != null)
            {
                return Id.StartsWith(SPBuiltInContentTypeId.Discussion);
            }
            return ParentContentTypeId != null && ParentContentTypeId.StartsWith(SPBuiltInContentTypeId.Discussion);
        }

        /// <summary>
        /// Separates plain folders from discussions, which the folder prefix check also accepts: an
        /// Id of 0x012002 gives false here, while 0x0120 gives true.
        /// </summary>
        public bool IsNonDiscussionFolder()
        {
            if (!IsFolderContentType())
            {
                return false;
            }
            return !IsDiscussionContentType();
        }


        /// <summary>
        /// The event's backing field is not serialized, so a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event SPS2007ContentTypeEventHandler Modified;

        #region Custom Clone

        /// <summary>
        /// Typed wrapper over the explicit ICloneable implementation.
        /// </summary>
        public SPS2007ContentType Clone()
        {
            return (SPS2007ContentType)((ICloneable)this).Clone();
        }


        /// <summary>
        /// Copies every scalar value, then re-adds a clone of each bound property through AddField.
        /// Containers whose Property is null are dropped, and the new containers take Name and Id
        /// from the cloned properties. Modified fires only on the copy, which has no subscribers
        /// yet.
        /// </summary>
        object ICloneable.Clone()
        {
            SPS2007ContentType newContentType = new SPS2007ContentType
            {
                Name = Name,
                ParentContentTypeId = ParentContentTypeId,
                Description = Description,
                DisplayFormTemplateName = DisplayFormTemplateName,
                DisplayFormUrl = DisplayFormUrl,
                DocumentTemplate = DocumentTemplate,
                DocumentTemplateUrl = DocumentTemplateUrl,
                EditFormTemplateName = EditFormTemplateName,
                EditFormUrl = EditFormUrl,
                Group = Group,
                Id = Id,
                NewDocumentControl = NewDocumentControl,
                NewFormTemplateName = NewFormTemplateName,
                NewFormUrl = NewFormUrl,
                ReadOnly = ReadOnly,
                RequireClientRenderingOnNew = RequireClientRenderingOnNew,
                SchemaXml = SchemaXml,
                Scope = Scope,
                Sealed = Sealed,
                Version = Version
            };

            foreach (FieldContainer fieldsContainer in FieldsContainers)
            {
                if (fieldsContainer.Property != null)
                {
                    newContentType.AddField((SPS2003InfoItemProperty)fieldsContainer.Property.Clone());
                }
            }

            return newContentType;
        }

        #endregion Custom Clone

    }

    /// <summary>
    /// Event data for Modified, carrying the content type that changed.
    /// </summary>
    public class SPS2007ContentTypeEventArgs : EventArgs
    {
        public SPS2007ContentTypeEventArgs(SPS2007ContentType ct)
        {
            ContentType = ct;
        }

        public SPS2007ContentType ContentType
        {
            get;
            private set;
        }
    }
}
