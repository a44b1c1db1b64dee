/*
 * Resolves a list of group names through the People service in batches, retrying a failed batch
 * one name at a time, and then appends the resolved results of a search for 'Everyone'. Chunk and
 * GetChunk split the names into arrays by sharing a single enumerator.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.SP2013Online.Utils.PeopleWS;

namespace Talnelio.SP2013Online.Utils
{
    public static class PeopleExtensions
    {
        public static IEnumerable<PrincipalInfo> ResolveGroupsInChunks(this People people, IEnumerable<string> groupNames, int chunkSize, IExecutionReport report)
        {
            var loggedInGroups = new List<PrincipalInfo>();
            long counter = 0;
            // LongCount walks groupNames once and Chunk walks it again, so the sequence is
            // enumerated twice.
            var total = groupNames.LongCount();

            foreach (var chunk in groupNames.Chunk(chunkSize))
            {
                var status = true;
                try
                {
                    // The logged upper bound is counter + chunkSize even for a short last chunk: 7
                    // names in chunks of 5, all resolving, log (0-5)/7 then (5-10)/7.
                    report.ERDebug("Resolving groups '({0}-{1})/{2}'", counter, counter + chunkSize, total);
                    var resolved = people.ResolvePrincipals(chunk, SPPrincipalType.All, false);
                    loggedInGroups.AddRange(resolved);
                    // counter grows by principals returned, not by names sent.
                    counter += resolved.Length;
                }
                catch (System.Exception ex)
                {
                    report.ERError(ex, "Failed to resolve in groups");
                    status = false;
                }

                // A throwing bulk call adds nothing, so each name is retried alone; names that
                // fail alone are only logged and skipped.
                if (!status)
                {
                    report.ERDebug("Resolving one by one");
                    status = true;
                    foreach (var item in chunk)
                    {
                        try
                        {
                            report.ERDebug("Resolving group '{0}/{1}'", counter + 1, total);
                            var resolved = people.ResolvePrincipals(new[] { item }, SPPrincipalType.All, false);
                            loggedInGroups.AddRange(resolved);
                            counter += resolved.Length;
                        }
                        catch (System.Exception ex)
                        {
                            status = false;
                            Log.DebugWrite(ex, "Failed to resolve group: '" + item + "'");
                        }
                    }
                }
            }

            Log.DebugWrite("{0}/{1} groups resolved", counter, total);
            Log.DebugWrite("Resolving group 'Everyone'");
            // Up to 10 search hits, filtered to resolved ones, are appended whatever the input, so
            // even an empty groupNames returns them.
            var groups = people.SearchPrincipals("Everyone", 10, SPPrincipalType.SecurityGroup)
                .Where(group => group.IsResolved)
                .ToArray();
            loggedInGroups.AddRange(groups);
            Log.DebugWrite("{0} items resolved for group 'Everyone'",groups.Length);
            return loggedInGroups;
        }

        /// <summary>
        /// Yields arrays of at most chunkSize items, e.g. 7 items with size 3 give 3, 3, 1.
        /// MoveNext here positions on each chunk's first item and GetChunk consumes the rest, so
        /// ToArray must finish before the next MoveNext.
        /// </summary>
        public static IEnumerable<TValue[]> Chunk<TValue>(this IEnumerable<TValue> values, int chunkSize)
        {
            using (var enumerator = values.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    yield return GetChunk(enumerator, chunkSize).ToArray();
                }
            }
        }

        /// <summary>
        /// Yields Current, then advances at most chunkSize-1 more times; with chunkSize 0 or less
        /// it still yields one item, so chunks are never empty.
        /// </summary>
        private static IEnumerable<T> GetChunk<T>(IEnumerator<T> enumerator, int chunkSize)
        {
            do
            {
                yield return enumerator.Current;
            }
            while (--chunkSize > 0 && enumerator.MoveNext());
        }
    }
}
