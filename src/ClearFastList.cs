/*
 * Appends into a growable array and clears by zeroing the count only, so a list refilled every
 * frame reuses its buffer; ToArray copies just the live items.
 */
using System;

/// <summary>
/// A list whose Clear keeps its buffer, for mesh data rebuilt every frame.
/// </summary>
public class ClearFastList<T>
{
	T[] mItems;
	int mCount;

	public ClearFastList(int capacity)
	{
		mItems = new T[Math.Max(capacity, 4)];
	}

	public int Count
	{
		get { return mCount; }
	}

	void reserve(int n)
	{
		if (mCount + n <= mItems.Length)
			return;
		// Doubles, or grows straight to the need: 4 slots full plus AddRange of 10 gives 14, not
		// 8.
		Array.Resize(ref mItems, Math.Max(mItems.Length * 2, mCount + n));
	}

	public void Add(T item)
	{
		reserve(1);
		mItems[mCount++] = item;
	}

	public void AddRange(T[] items)
	{
		reserve(items.Length);
		Array.Copy(items, 0, mItems, mCount, items.Length);
		mCount += items.Length;
	}

	public void AddRange(ClearFastList<T> items)
	{
		reserve(items.mCount);
		Array.Copy(items.mItems, 0, mItems, mCount, items.mCount);
		mCount += items.mCount;
	}

	public void Clear()
	{
		mCount = 0;
	}

	public T[] ToArray()
	{
		T[] a = new T[mCount];
		Array.Copy(mItems, a, mCount);
		return a;
	}
}
