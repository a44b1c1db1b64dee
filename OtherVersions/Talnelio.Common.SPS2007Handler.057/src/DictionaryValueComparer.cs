/*
 * Orders string-keyed dictionaries by a long weight: the primary entry's integer value times
 * 200000000, plus the secondary entry's integer value, so the primary decides the order whenever
 * the secondary lies between zero and 199999999.
 */
using System;
using System.Collections.Generic;

internal class DictionaryValueComparer : System.Collections.Generic.IComparer<System.Collections.Generic.Dictionary<string, object>>
{
	public  int Compare(System.Collections.Generic.Dictionary<string, object> x, System.Collections.Generic.Dictionary<string, object> y)
	{
		return GetSortWeight(x).CompareTo(GetSortWeight(y));
	}
	private  long GetSortWeight(System.Collections.Generic.Dictionary<string, object> values)
	{
		int weight = 0;
		// Without the primary entry the weight is zero and the secondary entry is ignored.
		if (!values.ContainsKey(StringTable.zm(16840)))
		{
			return weight;
		}
		object primary = values[StringTable.zm(16840)];
		if (primary is string)
		{
			// A failed parse leaves the weight at zero.
			int.TryParse(primary as string, out weight);
		}
		else if (primary is int)
		{
			weight = (int)primary;
		}
		else
		{
			try
			{
				// Conversion failures are swallowed, leaving the weight at zero.
				weight = System.Convert.ToInt32(primary);
			}
			catch
			{
			}
		}
		// Main value 2 with secondary 5 gives 400000005.
		long sortWeight = weight * 200000000L;
		if (!values.ContainsKey(StringTable.zm(31153)))
		{
			return sortWeight;
		}
		object secondary = values[StringTable.zm(31153)];
		int secondaryWeight = 0;
		if (secondary is string)
		{
			// Secondary values that are neither string nor int count as zero.
			int.TryParse(secondary as string, out secondaryWeight);
		}
		else if (secondary is int)
		{
			secondaryWeight = (int)secondary;
		}
		sortWeight += secondaryWeight;
		return sortWeight;
	}
}
