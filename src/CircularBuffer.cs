using System;

/// <summary>
/// A ring of items in the order they were put, oldest first (index 0 and PeekFirst) to newest
/// (index Count - 1 and PeekLast). When it is full, Put drops the oldest item if overwrite is
/// set, and otherwise doubles the capacity.
/// </summary>
public class CircularBuffer<T>
{
    private T[] items;
    private int start;
    private readonly bool overwrite;

    public CircularBuffer(int capacity, bool overwrite)
    {
        items = new T[capacity];
        this.overwrite = overwrite;
    }

    public int Count { get; private set; }

    public T this[int index]
    {
        get { return items[(start + index) % items.Length]; }
        set { items[(start + index) % items.Length] = value; }
    }

    public void Put(T item)
    {
        if (Count == items.Length)
        {
            if (overwrite)
            {
                RemoveFirst();
            }
            else
            {
                var grown = new T[items.Length * 2];
                for (int i = 0; i < Count; i++)
                    grown[i] = this[i];
                items = grown;
                start = 0;
            }
        }
        items[(start + Count) % items.Length] = item;
        Count++;
    }

    public T PeekFirst()
    {
        if (Count == 0)
            throw new InvalidOperationException("The buffer is empty.");
        return items[start];
    }

    public T PeekLast()
    {
        if (Count == 0)
            throw new InvalidOperationException("The buffer is empty.");
        return this[Count - 1];
    }

    public T RemoveFirst()
    {
        T item = PeekFirst();
        items[start] = default(T);
        start = (start + 1) % items.Length;
        Count--;
        return item;
    }

    /// <summary>
    /// Replaces every item by what modify returns for it.
    /// </summary>
    public void ModifyEach(Func<T, T> modify)
    {
        for (int i = 0; i < Count; i++)
            this[i] = modify(this[i]);
    }
}
