/*
 * Sorts dictionaries by a score built from two keyed entries, the first weighted by 200,000,000
 * and the second added unweighted; unparsable values count as zero.
 */
using System;
using System.Collections.Generic;

class ScoreComparer : IComparer<Dictionary<string, object>>
{
	public int Compare(Dictionary<string, object> x, Dictionary<string, object> y)
	{
		return GetScore(x).CompareTo(GetScore(y));
	}

	private long GetScore(Dictionary<string, object> o)
	{
		int num = 0;
		if (o.ContainsKey(ResourceStrings.zm(3657)))
		{
			object obj = o[ResourceStrings.zm(3657)];
			if (obj is string)
			{
				int.TryParse(obj as string, out num);
			}
			else if (obj is int)
			{
				num = (int)obj;
			}
			else
			{
				try
				{
					num = Convert.ToInt32(obj);
				}
				catch
				{
				}
			}
		}
		else
		{
			// Without the first key the score is zero, whatever the second entry holds.
			return num;
		}

		// The long literal makes this multiplication 64-bit; for example, values 3 and "5" give
		// 600,000,005.
		long score = num * 200000000L;
		if (o.ContainsKey(ResourceStrings.zm(14000)))
		{
			object obj2 = o[ResourceStrings.zm(14000)];
			int num2 = 0;
			if (obj2 is string)
			{
				int.TryParse(obj2 as string, out num2);
			}
			else if (obj2 is int)
			{
				num2 = (int)obj2;
			}

			// Only strings and ints are read here, so other types add zero.
			score += num2;
		}

		return score;
	}
}
