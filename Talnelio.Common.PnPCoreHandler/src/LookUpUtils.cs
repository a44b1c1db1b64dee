/*
 * Maps deployer lookup values to the IDs of items in a SharePoint target list. A deployer value
 * holds a source SpsId and a title. GetMatchingTargetItem finds the target item by scanning every
 * item's MetaInfo column. GetPropertyBagxml pulls an XML fragment out of that column, and
 * GetMatchingTargetItem reads its SpsId node. A hit yields the "ID;#title" form SharePoint lookups
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.OnlineCommonUtils;
using System.Xml;
using Talnelio.Common.ExecutionReport;
using PnP.Core.Services;
using PnP.Core.Model.SharePoint;
using PnP.Core.QueryModel;

namespace Talnelio.Common.PnPCoreHandler
{
    public static class LookUpUtils
    {
        /// <summary>
        /// Returns the value unchanged when it is already resolved or not in the two-part deployer
        /// form, and returns an empty string when no target item carries the source SpsId.
        /// </summary>
        internal static string GetResolvedLookupValue(PnPContext clientContext, string targetlst, string lookupValue)
        {
            // Values already in "id;#text" form are taken as resolved and skip the target-list
            // scan.
            if (lookupValue.Contains(";#"))
                return lookupValue;

            // RemoveEmptyEntries means a value with an empty part does not count as two parts and
            // is returned as it came.
            string[] arrData = lookupValue.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
            if (arrData.Length == 2)
            {
                string resultsSpsId = arrData[0];
                string lookupTitle = arrData[1];
                // Each call scans the whole target list, so resolving many lookups costs one full
                // list read apiece.
                IListItem matchingTargetItem = GetMatchingTargetItem(clientContext, targetlst, resultsSpsId);

                if (matchingTargetItem != null)
                {
                    // Example: source SpsId "42" titled "Budget" whose target item has ID 7
                    // resolves to "7;#Budget".
                    return matchingTargetItem["ID"] + ";#" + lookupTitle;
                }
                else
                {
                    // An empty string, not the original value, marks the lookup as unresolvable so
                    // the source ID is not written as if it were a target ID.
                    return String.Empty;
                }
            }
            else
            {
                return lookupValue;
            }
        }

        /// <summary>
        /// Scans the target list items and returns the first whose MetaInfo SpsId matches
        /// sourceItemId, ignoring case. Returns null when none matches; errors reading the list
        /// are passed to the caller.
        /// </summary>
        private static IListItem GetMatchingTargetItem(PnPContext clientContext1, string targetListUid, string sourceItemId)
        {
            // A clone of the context does the read, with an empty filter list, so all items come
            // back with only MetaInfo and FileRef.
            try
            {
                //lookupValue was not found in the lookup column values so we search the item in the target.
                //We searching only in 'MetaInfo' field to compare the spsId's*
                IEnumerable<IListItem> itemsFound = PnPCoreCommonUtils.GetListItems(clientContext1.Clone().Web.Lists.GetById(new Guid(targetListUid)),
                                                                                new List<string> { "MetaInfo", "FileRef" },
                                                                                null, new List<OnlineCommonUtils.CAMLFilterParamter> { }, OnlineCommonUtils.Condition.BeginsWith);
                // ToList here only counts for the log; the foreach below enumerates the same
                // sequence again.
                Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Found matching list - it has '{0}' items", itemsFound.ToList().Count);
                foreach (IListItem item in itemsFound)
                {
                    // Items whose MetaInfo is empty or lacks the marker give null and are skipped.
                    string propertyBag = LookUpUtils.GetPropertyBagxml(item);

                    if (propertyBag != null)
                    {
                        // A fragment that fails to parse is logged and passed over, so one bad
                        // item does not stop the scan.
                        try
                        {
                            XmlDocument inputmetainfoxmldoc = new XmlDocument();
                            inputmetainfoxmldoc.LoadXml(propertyBag);

                            // Only a direct SpsId child of the root element is checked.
                            XmlNode spsIdNode = inputmetainfoxmldoc.DocumentElement.SelectSingleNode("SpsId");

                            if (spsIdNode != null)
                            {
                                string metainfospsid = spsIdNode.InnerText;

                                //We found the matching item in Target
                                if (String.Compare(sourceItemId, metainfospsid, true) == 0)
                                {
                                    Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Looking for matching item, item '{0}' was found to match", item["FileRef"]);
                                    return item;
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Looking for matching item, item '{0}' - could not find source node", item["FileRef"]);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Looking for matching item '{0}', error in loading xml");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Failed finding matching target item", ex);
                // Failures in reading the list itself are rethrown after logging, unlike per-item
                // XML errors.
                throw;
            }

            //not found
            Log.WriteLine(LogLevel.Verbose, Const.PnPManagerLog, "Failed finding matching target item");
            // Reached after all items are checked without an SpsId match.
            return null;
        }

        /// <summary>
        /// Returns the text after the marker GUID and the first '|' that follows it, cut at the
        /// first CRLF, with literal "\r\n" escape text removed. Example:
        /// "…{marker}abc|&lt;M/&gt;\r\nrest" gives "&lt;M/&gt;". Null if MetaInfo is null, lacks
        /// the marker, or has no CRLF after it.
        /// </summary>
        public static string GetPropertyBagxml(IListItem ListItem)
        {
            try
            {
                string propertyBag = null;

                if (ListItem["MetaInfo"] != null)
                {
                    string strContent = ListItem["MetaInfo"].ToString();
                    int pos = strContent.IndexOf("{DFC8691F-2432-4741-B780-3CAE3235A612}");
                    if (pos != -1)
                    {
                        int valuePos = pos + "{DFC8691F-2432-4741-B780-3CAE3235A612}".Length;
                        strContent = strContent.Substring(valuePos);
                        // If no '|' follows, IndexOf gives -1 and the substring starts right after
                        // the marker.
                        strContent = strContent.Substring(strContent.IndexOf('|') + 1);
                        // With no CRLF left, IndexOf returns -1 and Substring throws, which the
                        // catch below turns into null.
                        propertyBag = strContent.Substring(0, strContent.IndexOf("\r\n")).Replace("\\r\\n", "");
                    }
                    return propertyBag;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
