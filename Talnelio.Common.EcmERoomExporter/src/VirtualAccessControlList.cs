/*
 * Stands in for an item's access control list without holding any entries itself. Every read asks
 * the exporter for the item's list again through GeteRoomItemACL, and the add and clear operations
 * do nothing. Writing emits a permissions element with one permission per entry, or nothing at all
 * when the exporter has no entries for the item.
 */
using System.Collections.Generic;

using System.Xml;


namespace Talnelio.Common.EcmERoomExporter
{
    using Talnelio.Common.EcmExporter;

    internal class VirtualAccessControlList : AccessControlList
    {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualAccessControlList"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="exporter">The exporter.</param>
        public VirtualAccessControlList(Item item, ERoomExporter exporter)
        {
            _item = item;
            _exporter = exporter;
        } 
        #endregion

        /// <summary>
        /// Add entry
        /// </summary>
        /// <param name="entry">The entry.</param>
        public override void AddEntry(AccessControlEntry entry) 
        {
        }

        /// <summary>
        /// Writes to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            // The list is fetched on each call; Count, Entries and WriteXml each make their own
            // request to the exporter.
            AccessControlList acl = _exporter.GeteRoomItemACL(_item);

            // A null or empty list writes no element, not even an empty permissions element.
            if ((acl == null) || (acl.Count == 0))
            {
                return;
            }

            writer.WriteStartElement("permissions");

            foreach (AccessControlEntry entry in acl.Entries)
            {
                writer.WriteStartElement("permission");

                // Each entry becomes <permission entityType="group" entityRef="…"
                // permissionMask="…"/>, with "user" as the type for any entry that is not a group.
                writer.WriteAttributeString("entityType", entry.IsGroup ? "group" : "user");
                writer.WriteAttributeString("entityRef", entry.EntityId);
                writer.WriteAttributeString("permissionMask", entry.PermissionMask.ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public override int Count
        {
            get {

                AccessControlList acl = _exporter.GeteRoomItemACL(_item);

                if (acl == null)
                {
                    return 0;
                }

                return acl.Count;
            }
        }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        /// <value>The entries.</value>
        public override IEnumerable<AccessControlEntry> Entries
        {
            get {

                AccessControlList acl = _exporter.GeteRoomItemACL(_item);

                if (acl == null)
                {
                    // An empty array rather than null keeps foreach loops in callers working when
                    // the exporter has no list.
                    return new AccessControlEntry[0];
                }
                return acl.Entries;
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
        }

        #region Private members

        /// <summary>
        /// _exporter
        /// </summary>
        private readonly ERoomExporter _exporter;

        private readonly Item _item;

        #endregion
    }
    
}
