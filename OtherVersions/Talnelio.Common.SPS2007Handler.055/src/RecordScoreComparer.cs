/*
 * Ranks dictionary records in ascending order by a combined long score built from two entries
 * looked up by resolved key names, with the first entry dominating.
 */
using System;
using System.Collections.Generic;

internal class RecordScoreComparer : IComparer<Dictionary<string, object>>
{
    public int Compare(Dictionary<string, object> x, Dictionary<string, object> y)
    {
        return GetScore(x).CompareTo(GetScore(y));
    }

    private long GetScore(Dictionary<string, object> record)
    {
        // A missing key or unreadable value leaves the score at 0.
        int score = 0;
        if (!record.ContainsKey(StringResolver.GetString(2908)))
        {
            return score;
        }

        object primary = record[StringResolver.GetString(2908)];
        if (primary is string)
        {
            int.TryParse(primary as string, out score);
        }
        else if (primary is int)
        {
            score = (int)primary;
        }
        else
        {
            try
            {
                // If conversion throws, the empty catch keeps score at 0.
                score = Convert.ToInt32(primary);
            }
            catch
            {
            }
        }

        // The long literal makes the multiplication 64-bit so it cannot overflow int; primary 3
        // and secondary 5 give 600000005.
        long weighted = score * 200000000L;

        if (!record.ContainsKey(StringResolver.GetString(9326)))
        {
            return weighted;
        }

        object secondary = record[StringResolver.GetString(9326)];
        int secondaryValue = 0;
        // Only string or int secondary values count; other types add 0.
        if (secondary is string)
        {
            int.TryParse(secondary as string, out secondaryValue);
        }
        else if (secondary is int)
        {
            secondaryValue = (int)secondary;
        }

        weighted += secondaryValue;
        return weighted;
    }
}
