/// <summary>
/// Growable list of ints: starts with 16 slots and doubles the backing array when full, so Add runs
/// in amortized constant time.
/// </summary>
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

    public IntList()
    {
        items = new int[16];
    }

    public int Add(int value)
    {
        if (count == items.Length)
        {
            int[] newItems = new int[count * 2];
            System.Array.Copy(items, 0, newItems, 0, count);
            items = newItems;
        }
        items[count] = value;
        // Returns the index where the value was stored, then advances count.
        return count++;
    }

    public int[] ToArray()
    {
        int[] result = new int[count];
        System.Array.Copy(items, 0, result, 0, count);
        return result;
    }

    public int this[int index] => items[index];
}
