// Stands in for the NGUI library: BetterList<T>, a growable list that exposes its buffer and size.
using System;
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer;
	public int size = 0;

	public BetterList() { }

	public BetterList(int capacity)
	{
		buffer = new T[capacity > 0 ? capacity : 0];
	}

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	void Grow()
	{
		// The first growth allocates 8 slots here; NGUI's BetterList starts at 32.
		int capacity = (buffer == null || buffer.Length == 0) ? 8 : buffer.Length * 2;
		T[] grown = new T[capacity];
		if (buffer != null && size > 0) Array.Copy(buffer, grown, size);
		buffer = grown;
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		if (index < 0 || index > size) { Add(item); return; }
		Array.Copy(buffer, index, buffer, index + 1, size - index);
		buffer[index] = item;
		++size;
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	public int IndexOf(T item)
	{
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0) return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	public T Pop()
	{
		if (size == 0) return default(T);
		T item = buffer[--size];
		buffer[size] = default(T);
		return item;
	}

	public void Clear()
	{
		// Zeroes the whole buffer as well as the count; NGUI's BetterList.Clear only resets size
		// and keeps the old references.
		if (buffer != null) Array.Clear(buffer, 0, buffer.Length);
		size = 0;
	}

	public void Release()
	{
		size = 0;
		buffer = null;
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0) Array.Copy(buffer, result, size);
		return result;
	}

	public void Sort(Comparison<T> comparer)
	{
		if (size > 1) Array.Sort(buffer, 0, size, Comparer<T>.Create(comparer));
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
