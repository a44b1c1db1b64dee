/*
 * Growable int list over an array that starts with 16 slots and doubles when full, so the 17th Add
 * grows it to 32; ToArray copies exactly Count items.
 */
using System;

internal class IntList
{
    private int[] _items;
    private int _count;

    public int Count
    {
        get { return _count; }
    }

    public int this[int index]
    {
        get { return _items[index]; }
    }

    public IntList()
    {
        _items = new int[16];
    }

    public int Add(int value)
    {
        if (_count == _items.Length)
        {
            int[] grown = new int[_count * 2];
            Array.Copy(_items, 0, grown, 0, _count);
            _items = grown;
        }
        _items[_count] = value;
        // Post-increment returns the slot just written, so the first Add returns 0.
        return _count++;
    }

    public int[] ToArray()
    {
        int[] result = new int[_count];
        Array.Copy(_items, 0, result, 0, _count);
        return result;
    }
}
