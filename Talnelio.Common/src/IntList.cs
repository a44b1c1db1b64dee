/*
 * Growable list of ints that is only appended to and read. Add doubles the array when it is full
 * (16, 32, 64…) and returns the new item's index, and ToArray copies just the Count used items.
 */
using System;

internal class IntList
{
	public int Count{ get{ return count;}}	
	public int[] ToArray()
	{
		int[] result = new int[count];
		Array.Copy(items, 0, result, 0, count);
		return result;
	}
	public int this[int index]{
		get{
			return items[index];
		}
	}
	public IntList()
	{
		items = new int[16];
	}

	public int Add(int value)
	{
		if (count == items.Length) {
			int[] grown = new int[count * 2];
			Array.Copy(items, 0, grown, 0, count);
			items = grown;
		}
		items[count] = value;
		return count++;
	}

	int[] items;

	int count;
}
