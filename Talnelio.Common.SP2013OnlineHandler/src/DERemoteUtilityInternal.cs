using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Term store reads the handler's managed-metadata code makes on the target site.
    /// </summary>
    internal static partial class DERemoteUtilityInternal
    {
        /// <summary>
        /// Labels of the terms a managed-metadata field offers: every term of the term set, or, when
        /// the field is anchored on a term, that term's descendants. The term store is the one named
        /// by sspId, else the site collection's default one.
        /// </summary>
        internal static List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            var result = new List<string>();
            Guid termSetGuid;
            if (!Guid.TryParse(termSetId, out termSetGuid)) return result;

            using (ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl))
            {
                var session = TaxonomySession.GetTaxonomySession(clientContext);
                Guid sspGuid;
                TermStore termStore = Guid.TryParse(sspId, out sspGuid)
                    ? session.TermStores.GetById(sspGuid)
                    : session.GetDefaultSiteCollectionTermStore();
                clientContext.Load(termStore);
                clientContext.ExecuteQueryWithIncrementalRetry();

                TermSet termSet = termStore.GetTermSet(termSetGuid);
                if (termSet == null) return result;

                Guid anchorGuid;
                IEnumerable<Term> terms = Guid.TryParse(anchorId, out anchorGuid) && anchorGuid != Guid.Empty
                    ? Descendants(termSet.GetTerm(anchorGuid))
                    : termSet.GetAllTerms();
                result.AddRange(terms.Where(t => !t.IsDeprecated).Select(t => t.Name));
            }
            return result;
        }

        private static IEnumerable<Term> Descendants(Term term)
        {
            if (term == null) yield break;
            foreach (var child in term.Terms)
            {
                yield return child;
                foreach (var grandChild in Descendants(child)) yield return grandChild;
            }
        }
    }
}
