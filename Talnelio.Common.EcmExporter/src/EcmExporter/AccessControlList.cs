/*
 * Collects access entries without repeats and writes them as XML permission elements. Entries go
 * in through a constructor or AddEntry, which drops any entry equal by mask and id to one already
 * held, and WriteXml then emits what is left.
 */
using System.Collections.Generic;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    public class AccessControlList : IXmlWritable
    {
        /// <summary>
        /// Used as a set: only the keys matter, and every value is false.
        /// </summary>
        private readonly Dictionary<AccessControlEntry, bool> entries;

        public AccessControlList()
        {
            entries = new Dictionary<AccessControlEntry, bool>();
        }
        public AccessControlList(int entriesCount)
        {
            entries = new Dictionary<AccessControlEntry, bool>(entriesCount);
        }
        public AccessControlList(AccessControlEntry[] entries)
        {
            // A null array yields an empty list rather than an exception.
            if(entries != null)
            {
                this.entries = new Dictionary<AccessControlEntry, bool>(entries.Length);

                for(int i = 0; i < entries.Length; i++)
                {
                    AddEntry(entries[i]);
                }
            }
            else
            {
                this.entries = new Dictionary<AccessControlEntry, bool>();
            }
        }
        public virtual void AddEntry(AccessControlEntry entry)
        {
            // The first entry added wins, so a later duplicate with a different group flag is
            // ignored. A null entry makes the dictionary throw ArgumentNullException.
            if(!entries.ContainsKey(entry))
            {
                entries.Add(entry, false);
            }
        }

        public virtual void WriteXml(XmlTextWriter writer)
        {
            // An empty list writes nothing, not even an empty wrapper element.
            if(entries.Count > 0)
            {

                writer.WriteStartElement(Res.Strings.Permissions);
                foreach(AccessControlEntry entry in entries.Keys)
                {
                    writer.WriteStartElement(TzTdxElement.RolePermission);

                    writer.WriteAttributeString("entityType", (entry.IsGroup ? "group" : "user"));
                    writer.WriteAttributeString("entityRef", entry.EntityId);
                    writer.WriteAttributeString("permissionMask", entry.PermissionMask.ToString());
                    
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        public virtual int Count
        {
            get { return entries.Count; }
        }
        
        public virtual IEnumerable<AccessControlEntry> Entries
        {
            // Returns the dictionary's live key collection, so it reflects later adds and Clear.
            get { return entries.Keys; }
        }

        public virtual void Clear()
        {
            entries.Clear();
        }
    }
}
