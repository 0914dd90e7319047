/*
 * Filters a list in place using two BetterList buffers. Items that pass are copied into swap, and
 * then both fields are passed by reference to Useful.Swap so the filtered list takes the place of
 * items. SetPredicate stores a predicate once for reuse by the parameterless Filter.
 */
using System;

public class SwapList<T>
{
    BetterList<T> items;
    BetterList<T> swap;
    Func<T, bool> constPredicate;

    public SwapList()
    {
        items = new BetterList<T>();
        swap = new BetterList<T>();
    }

    public SwapList(int capacity)
    {
        items = new BetterList<T>(capacity);
        swap = new BetterList<T>(capacity);
    }

    public BetterList<T> Items
    {
        get { return items; }
    }

    public void SetPredicate(Func<T, bool> predicate)
    {
        constPredicate = predicate;
    }

    public void Filter(Func<T, bool> predicate)
    {
        // After a previous Filter, swap still holds the old items, so it is emptied first.
        swap.Clear();
        for (int i = 0; i < Items.size; ++i) {
            T item = Items[i];
            if (predicate(item)) {
                swap.Add(item);
            }
        }
        Useful.Swap(ref items, ref swap);
    }

    public void Filter()
    {
        // The assert runs only in DEBUG builds; otherwise, with no predicate set, a non-empty list
        // fails when the null delegate is called.
        System.Diagnostics.Debug.Assert(constPredicate != null);
        Filter(constPredicate);
    }

}
