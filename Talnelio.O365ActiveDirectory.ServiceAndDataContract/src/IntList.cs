/*
 * Growable int list: Add appends and returns the new item's slot, the indexer reads a slot, and
 * ToArray copies exactly Count items into a new array.
 */
using System;

internal class IntList
{
    private int[] items;
    private int count;

    public int Count
    {
        get
        {
            return count;
        }
    }

    [System.Runtime.CompilerServices.IndexerName("Item")]
    public
    int
        this[int index]
    {
        get
        {
            return items[index];
        }
    }

    public IntList()
    {
        items = new int[16];
    }

    public int Add(int value)
    {
        int result;

        if (count == items.Length)
        {
            // A full buffer doubles its capacity, for example from 16 to 32, keeping the existing
            // values.
            int[] newitems = new int[count * 2];
            Array.Copy(items, 0, newitems, 0, count);
            items = newitems;
        }

        items[count] = value;
        // Returns the slot before the increment, so the first Add returns 0.
        result = count++;

        return result;
    }

    public int[] ToArray()
    {
        int[] newitems;

        newitems = new int[count];
        Array.Copy(items, 0, newitems, 0, count);
        return newitems;
    }
}
