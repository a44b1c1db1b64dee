using System;
using System.Collections.Generic;

/// <summary>
/// Orders dictionaries by a numeric score built from two looked-up values, so sorting with this
/// comparer puts lower scores first.
/// </summary>
class ScoreComparer : IComparer<Dictionary<string, object>>
{
    public int Compare(Dictionary<string, object> x, Dictionary<string, object> y)
    {
        // Compares the long scores directly, so large level values cannot overflow as a
        // subtraction would.
        return GetScore(x).CompareTo(GetScore(y));
    }

    private long GetScore(Dictionary<string, object> o)
    {
        // A dictionary without the level key scores 0, and so does its comparator value, which is
        // never read.
        long result = 0;
        if (o.ContainsKey(StringTable.zm(2100)))
        {
            object oLevel = o[StringTable.zm(2100)];
            int nLevel = 0;
            if (oLevel is string)
                int.TryParse(oLevel as string, out nLevel);
            else if (oLevel is int)
                nLevel = (int) oLevel;
            else
            {
                try
                {
                    nLevel = Convert.ToInt32(oLevel);
                }
                catch
                {
                }
            }

            // The level outweighs the comparator: level 2 with comparator 5 gives 400000005, above
            // a level-1 entry whose comparator is under 200000000.
            result = nLevel*200000000L;
            // 46734 - 34307 is 12427, the same key read next.
            if (o.ContainsKey(StringTable.zm(46734 - 34307)))
            {
                object oComparator = o[StringTable.zm(12427)];
                int comparator;
                if (oComparator is string)
                {
                    int.TryParse(oComparator as string, out comparator);
                }
                else
                    if (oComparator is int)
                    comparator = (int) oComparator;
                else
                    comparator = 0;
                result += comparator;
            }
        }
        return result;
    }
}
