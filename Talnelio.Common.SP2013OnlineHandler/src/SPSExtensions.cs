/*
 * Extension helpers that read XML node attributes and property extra data, and that find content
 * types, field links and fields by name or id in SharePoint client object model collections. Each
 * collection lookup loads the whole collection through its own client context and runs the query
 * with incremental retry before scanning it, so every call makes a server round trip.
 * ContainsInCache is the exception: it keeps loaded field collections in a static dictionary keyed
 * by web id and reuses a cached non-empty collection on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public static class SPSExtensions
    {
        /// <summary>
        /// The attribute's value, or null when the node has no such attribute.
        /// </summary>
        public static string GetNodeAttrStr(this System.Xml.XmlNode node, string attrName)
        {
            var attr = node.Attributes == null ? null : node.Attributes[attrName];
            return attr == null ? null : attr.Value;
        }

        /// <summary>
        /// The property's extra data under the key (term store, group and set ids of a managed
        /// metadata column), or null when it has none.
        /// </summary>
        public static string GetExtraData(this Talnelio.Common.SPS2003Handler.Property property, string key)
        {
            string value;
            return property.ExtraData != null && property.ExtraData.TryGetValue(key, out value) ? value : null;
        }

        public static ContentType GetByName(this ContentTypeCollection cts, string name)
        {
            ClientRuntimeContext cc = cts.Context;
            cc.Load(cts);
            cc.ExecuteQueryWithIncrementalRetry();

            // Returns null when no content type has exactly this name; the == comparison is
            // case-sensitive and ordinal.
            return cts.FirstOrDefault(ct => ct.Name == name);
        }

        public static FieldLink GetByName(this FieldLinkCollection fls, string name)
        {
            ClientRuntimeContext cc = fls.Context;
            cc.Load(fls);
            cc.ExecuteQueryWithIncrementalRetry();

            return fls.FirstOrDefault(fl => fl.Name == name);
        }

        public static bool Contains(this FieldLinkCollection fls, string name)
        {
            ClientRuntimeContext cc = fls.Context;
            cc.Load(fls);
            cc.ExecuteQueryWithIncrementalRetry();

            foreach (FieldLink fl in fls)
                if (fl.Name == name)
                    return true;

            return false;
        }

        public static bool ContainsById(this FieldLinkCollection fls, Guid id)
        {
            ClientRuntimeContext cc = fls.Context;
            cc.Load(fls);
            cc.ExecuteQueryWithIncrementalRetry();

            foreach (FieldLink fl in fls)
                if (fl.Id == id)
                    return true;

            return false;
        }

        public static bool Contains(this FieldCollection fields, string name)
        {
            // Any exception while loading or scanning is swallowed and reported as false, so a
            // failed query looks the same as a missing field.
            try
            {
                ClientRuntimeContext cc = fields.Context;
                cc.Load(fields);
                cc.ExecuteQueryWithIncrementalRetry();

                foreach (Field f in fields)
                    if (f.InternalName == name || f.Title == name)
                        return true;
            }
            catch
            {
                return false;
            }

            return false;
        }
        /// <summary>
        /// Shared by all callers and threads for the life of the process. Entries are only added or
        /// replaced here, never removed.
        /// </summary>
        private static Dictionary<Guid, FieldCollection> webIdToFieldCollection = new Dictionary<Guid, FieldCollection>();
        public static bool ContainsInCache(this FieldCollection fields, string name, Guid webId)
        {
            try
            {
                FieldCollection cachedFC = null; 
                lock (webIdToFieldCollection) webIdToFieldCollection.TryGetValue(webId, out cachedFC);
                // On a hit, the stored collection for webId answers and the fields argument is
                // ignored. Fields added to that web after caching are not seen.
                if (cachedFC != null && cachedFC.Count > 0)
                {
                    foreach (Field f in cachedFC)
                    {
                        // Unlike Contains, this also matches StaticName.
                        if (f.InternalName == name || f.Title == name || f.StaticName == name)
                            return true;
                    }
                    return false;
                }

                ClientRuntimeContext cc = fields.Context;
                cc.Load(fields);
                cc.ExecuteQueryWithIncrementalRetry();
                // An empty result is not cached, so the next call for this web loads again.
                if (fields != null && fields.Count > 0)
                {
                    // A concurrent load for the same web replaces the entry under the lock.
                    lock (webIdToFieldCollection) webIdToFieldCollection[webId] = fields;
                }
                else
                {
                    return false;
                }

                foreach (Field f in fields)
                    if (f.InternalName == name || f.Title == name || f.StaticName == name)
                        return true;
            }
            catch
            {
                // A failed load returns false and leaves the cache unchanged.
                return false;
            }

            return false;
        }
    }
}
