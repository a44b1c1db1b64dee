/*
 * Prefixes a pipe-separated taxonomy value with the term's WSS id, which is found by looking up
 * the term GUID in the site's TaxonomyHiddenList. GetResolvedTaxonomyFieldValue splits the input
 * and passes its second part to GetWssIdByTermId, which queries a clone of the given context.
 */
using PnP.Core.Auth;
using PnP.Core.Model.SharePoint;
using PnP.Core.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Talnelio.Common.OnlineCommonUtils;

namespace Talnelio.Common.PnPCoreHandler
{
    public static class TaxonomyUtils
    {
        public static string GetResolvedTaxonomyFieldValue(PnPContext pnpContext, string taxonomyFieldValue, string siteUrl)
        {
            string[] taxonomyFieldValues = taxonomyFieldValue.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
            // Only input with exactly two non-empty parts is resolved, and the second part must
            // parse as a GUID or the Guid constructor throws; any other input gives an empty
            // string.
            if (taxonomyFieldValues.Length == 2)
            {
                string wssIDStr = taxonomyFieldValues[1];
                Guid uuid = new Guid(wssIDStr);
                // Example: "Label|guid" whose term has WSS id 5 becomes "5;#Label|guid", while an
                // unmatched term gives "-1;#Label|guid".
                taxonomyFieldValue = GetWssIdByTermId(pnpContext, uuid, siteUrl) + ";#" + taxonomyFieldValue;
            }
            else
            {
                taxonomyFieldValue = string.Empty;
            }

            return taxonomyFieldValue;
        }


        public static int GetWssIdByTermId(PnPContext pnpContext1, System.Guid termId, string siteUrl)
        {
            PnPContext pnpContext = pnpContext1.Clone();
            int itemId = -1;
            var items = PnPCoreCommonUtils.GetListItems(pnpContext.Web.Lists.GetByTitle("TaxonomyHiddenList"), new List<string>() { "ID" }, null,
                new List<CAMLFilterParamter>()
            {
                new CAMLFilterParamter()
                {
                    Name = "IdForTerm",
                    Condition = Condition.Equal,
                    Type = FieldDataType.Text,
                    Value = termId.ToString()
                }
            }, Condition.None, ViewScope.FilesOnly).ToList();

            // A term with no matching row, or with several, leaves the result at -1.
            if (items.Count == 1)
            {
                itemId = int.Parse(items[0]["ID"].ToString());
            }

            return itemId;
        }
    }
}
