// Stand-in for TNet's List<T>: a growable array with a public size, as TNet's code and the game use it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TNet
{
public class List<T> : IEnumerable<T>
{
	public T[] buffer = new T[0];
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add (T item)
	{
		if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, buffer.Length * 2));
		buffer[size++] = item;
	}

	public void Insert (int index, T item)
	{
		// An index outside 0..size throws here, whereas TNet's list appends the item with Add
		// instead.
		if (index < 0 || index > size) throw new ArgumentOutOfRangeException("index");
		Add(item);
		Array.Copy(buffer, index, buffer, index + 1, size - 1 - index);
		buffer[index] = item;
	}

	public bool Contains (T item) { return IndexOf(item) >= 0; }

	public int IndexOf (T item)
	{
		EqualityComparer<T> c = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i) if (c.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Remove (T item)
	{
		int i = IndexOf(item);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	public void RemoveAt (int index)
	{
		if (index < 0 || index >= size) return;
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	public void Clear ()
	{
		Array.Clear(buffer, 0, buffer.Length);
		size = 0;
	}

	public T[] ToArray ()
	{
		T[] a = new T[size];
		Array.Copy(buffer, a, size);
		return a;
	}

	public void Sort (Comparison<T> comparer) { Array.Sort(buffer, 0, size, Comparer<T>.Create(comparer)); }

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }
}
}
