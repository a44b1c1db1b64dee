/*
 * Orders response items newest first by EntryDateTime and returns only their TargetId values; the
 * comparer on its own ranks items oldest first.
 */
using System;

namespace Talnelio.LinkResolver.Common
{
    public class ResponseItemHandler
    {
        /// <summary>
        /// Sorts the caller's list in place, then reverses it: items at 09:00 (A) and 10:00 (B)
        /// give ["B","A"]; items with equal times keep no fixed order.
        /// </summary>
        public static string[] GetSortedItems(System.Collections.Generic.List<ResponseItem> responseItems)
        {
            responseItems.Sort(new ResponseItemComparer());
            responseItems.Reverse();

            System.Collections.Generic.List<string> lstSortedItems = new System.Collections.Generic.List<string>(0);
            foreach (ResponseItem singleResponseItem in responseItems)
            {
                lstSortedItems.Add(singleResponseItem.TargetId);
            }

            return lstSortedItems.ToArray();
        }
    }

    public class ResponseItem
    {
        public string TargetId { get; set; }
        public DateTime EntryDateTime { get; set; }
    }

    public class ResponseItemComparer : System.Collections.Generic.IComparer<ResponseItem>
    {
        public int Compare(ResponseItem x, ResponseItem y)
        {
            return x.EntryDateTime.CompareTo(y.EntryDateTime);
        }
    }
}
