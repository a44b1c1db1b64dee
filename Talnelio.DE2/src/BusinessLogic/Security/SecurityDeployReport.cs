/*
 * Builds an XML report of which security entities were added to which groups on which items. Its
 * layout is Items, then Item, then Group (with Entities and Permissions children), then Entity.
 * AddEntityToGroup finds or creates the item node through a hashtable keyed by item, then finds or
 * creates the group node by display name. It then appends the entity unless one with the same text
 * is already present.
 */
using System;
using System.Collections;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.Reports;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class SecurityDeployReport : Report
    {
        private readonly XmlNode _itemsNode;
        private readonly Hashtable _itemToItemNodes = new Hashtable();

        /// <summary>
        /// The stylesheet instruction is prepended so it precedes the existing content. The Items
        /// element hangs under the base report's info node.
        /// </summary>
        public SecurityDeployReport()
        {
            //add XSL instruction
            var xsl = _report.CreateProcessingInstruction("xml-stylesheet", @"type='text/xsl' href='reportViewer.xsl'");
            _report.PrependChild(xsl);
            _itemsNode = _report.CreateNode(XmlNodeType.Element, "Items", string.Empty);
            _infoNode.AppendChild(_itemsNode);
        }

        public void AddEntityToGroup(InfoItem item, Group group, SecurityEntity entity, SecurityRole role) 
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // HasContent is set before anything is written, so it stays true even when the entity
            // is later skipped because both XPath lookups fail.
            HasContent = true;

            var itemNode = _itemToItemNodes[item] as XmlNode;
            if (itemNode == null)
            {
                itemNode = AddItemNode(item);
            }

            XmlNode groupNode = null;
            // Groups are matched by DisplayName alone, so two groups with the same display name on
            // one item share a single Group node and Entities list.
            foreach (XmlNode node in itemNode.SelectNodes("Group"))
            {
                var nameAttribute = node.Attributes["DisplayName"];
                if (nameAttribute != null && nameAttribute.Value == group.DisplayName)
                {
                    groupNode = node;
                    break;
                }
            }
            if (groupNode == null)
            {
                groupNode = AddGroupNode(itemNode, group);
            }

            var entitiesNode = groupNode.SelectSingleNode("Entities");

            AddEntityNode(entitiesNode, entity, role);
        }

        private XmlNode AddItemNode(InfoItem item)
        {
            var itemNode = _report.CreateNode(XmlNodeType.Element, "Item", string.Empty);
            var displayName = _report.CreateAttribute("DisplayName");
            // XmlConvert.EncodeName escapes characters not allowed in XML names, e.g. a space
            // becomes _x0020_. Group and entity names are written unencoded.
            displayName.Value = XmlConvert.EncodeName(item.DisplayName);
            itemNode.Attributes.Append(displayName);

            var itemUrl = _report.CreateAttribute("Url");
            itemUrl.Value = item.Url;
            itemNode.Attributes.Append(itemUrl);

            var type = _report.CreateAttribute("Type");
            type.Value = item.GetType().Name;
            itemNode.Attributes.Append(type);

            _itemsNode.AppendChild(itemNode);
            // Registering the node lets later calls for the same item reuse it. The lookup depends
            // on the item's equality and hash code.
            _itemToItemNodes.Add(item, itemNode);

            return itemNode;
        }

        private XmlNode AddGroupNode(XmlNode itemNode, Group group)
        {
            var groupNode = _report.CreateNode(XmlNodeType.Element, "Group", string.Empty);
            var displayName = _report.CreateAttribute("DisplayName");
            displayName.Value = group.DisplayName;
            groupNode.Attributes.Append(displayName);

            var entitiesNode = _report.CreateNode(XmlNodeType.Element, "Entities", string.Empty);
            var permissionsNode = _report.CreateNode(XmlNodeType.Element, "Permissions", string.Empty);

            groupNode.AppendChild(entitiesNode);
            groupNode.AppendChild(permissionsNode);

            itemNode.AppendChild(groupNode);

            return groupNode;
        }

        private void AddEntityNode(XmlNode entitiesNode, SecurityEntity entity, SecurityRole role)
        {
            try
            {
                // Duplicates are found by matching the display name against the element text. The
                // name is pasted into the XPath literal, so a name such as "Sales 'EU'" breaks the
                // single-quoted form and throws, which triggers the double-quoted retry.
                if (entitiesNode.SelectSingleNode("Entity[.='" + entity.DisplayName + "']") != null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(this, "XPath query failed, retrying...", ex);

                //there is some symbol in entity display name that can't be used in xpath apostrophes
                //retry with double quotes
                try
                {
                    if (entitiesNode.SelectSingleNode("Entity[.=\"" + entity.DisplayName + "\"]") != null)
                    {
                        return;
                    }
                }
                catch (Exception exx)
                {
                    //set of user names (~500) cause weird exceptions on InnerText
                    //parsers that occure randomly, especialy with localised chars
                    Log.WriteLine(this, "XPath query failed, entity {0} will not appear in security deployment report", 
                        entity.DisplayName, exx);
                    // If both forms fail, the entity is logged and left out instead of the
                    // exception propagating.
                    return;
                }
            }
            
            var entityNode = _report.CreateNode(XmlNodeType.Element, "Entity", string.Empty);

            entityNode.InnerText = entity.DisplayName;

            // A null role adds no MatchingRole attribute, leaving only the name in the element.
            if (role != null)
            {
                var roleAttribute = _report.CreateAttribute("MatchingRole");
                roleAttribute.Value = role.DisplayName;
                entityNode.Attributes.Append(roleAttribute);
            }

            entitiesNode.AppendChild(entityNode);

        }

        public bool HasContent { get; private set; }

    }
}
