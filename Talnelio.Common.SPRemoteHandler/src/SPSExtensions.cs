/*
 * Extension methods that find content types, field links and fields on SharePoint client
 * collections by name or id. Each one loads the whole collection on a retrying query, then scans
 * it for an exact, case-sensitive match. ContainsInCache keeps loaded field collections in a
 * static dictionary keyed by web id and shared across threads, so a later call for the same web
 * skips the server. Nothing in this class removes or refreshes a cached entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Talnelio.O365.Utils;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SPRemoteHandler
{
    public static class SPSExtensions
    {
        /// <summary>
        /// Holds only non-empty collections; the lock covers reads and writes of the dictionary,
        /// not enumeration of a stored collection.
        /// </summary>
        private static Dictionary<Guid, FieldCollection> webIdToFieldCollection = new Dictionary<Guid, FieldCollection>();

        /// <summary>
        /// Returns the first content type whose Name equals name, or null when none does.
        /// </summary>
        public static Microsoft.SharePoint.Client.ContentType GetByName(this ContentTypeCollection cts, string name)
        {
            ClientRuntimeContext ctxLocal = cts.Context;
            ctxLocal.Load(cts);
            ctxLocal.ExecuteQueryWithIncrementalRetry();

            return cts.FirstOrDefault(ct => ct.Name == name);
        }

        /// <summary>
        /// Same lookup as for content types, over field links.
        /// </summary>
        public static Microsoft.SharePoint.Client.FieldLink GetByName(this Microsoft.SharePoint.Client.FieldLinkCollection fls, string name)
        {
            ClientRuntimeContext ctxLocal = fls.Context;
            ctxLocal.Load(fls);
            ctxLocal.ExecuteQueryWithIncrementalRetry();

            return fls.FirstOrDefault(fl => fl.Name == name);
        }

        /// <summary>
        /// Compares Name only; duplicates do not matter, since the first hit returns true.
        /// </summary>
        public static bool Contains(this Microsoft.SharePoint.Client.FieldLinkCollection fls, string name)
        {
            ClientRuntimeContext ctxLocal = fls.Context;
            ctxLocal.Load(fls);
            ctxLocal.ExecuteQueryWithIncrementalRetry();

            foreach (var fl in fls)
            {
                if (fl.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares Id instead of Name.
        /// </summary>
        public static bool ContainsById(this Microsoft.SharePoint.Client.FieldLinkCollection fls, Guid id)
        {
            ClientRuntimeContext ctxLocal = fls.Context;
            ctxLocal.Load(fls);
            ctxLocal.ExecuteQueryWithIncrementalRetry();

            foreach (var fl in fls)
            {
                if (fl.Id == id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches either InternalName or Title. A failed load is swallowed, so false can mean
        /// either no match or no lookup.
        /// </summary>
        public static bool Contains(this FieldCollection fields, string name)
        {
            try
            {
                var ctx = fields.Context;
                ctx.Load(fields);
                ctx.ExecuteQueryWithIncrementalRetry();

                foreach (var f in fields)
                {
                    if (f.InternalName == name || f.Title == name)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Adds StaticName to the name checks. The first call for a webId stores this fields
        /// collection; later calls with that webId scan the stored one, even if a different
        /// collection is passed.
        /// </summary>
        public static bool ContainsInCache(this FieldCollection fields, string name, Guid webId)
        {
            try
            {
                FieldCollection fieldsCollection = null;
                lock (webIdToFieldCollection) webIdToFieldCollection.TryGetValue(webId, out fieldsCollection);
                if (fieldsCollection != null && fieldsCollection.Count > 0)
                {
                    foreach (var f in fieldsCollection)
                    {
                        if (f.InternalName == name || f.Title == name || f.StaticName == name)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    var ctx = fields.Context;
                    ctx.Load(fields);
                    ctx.ExecuteQueryWithIncrementalRetry();

                    // An empty collection is not cached, so the next call for that web queries the
                    // server again.
                    if (fields != null && fields.Count > 0)
                    {
                        lock (webIdToFieldCollection) webIdToFieldCollection[webId] = fields;
                    }
                    else
                    {
                        return false;
                    }

                    foreach (var f in fields)
                    {
                        if (f.InternalName == name || f.Title == name || f.StaticName == name)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }

}
