using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One pooled instance of a CachePool's prefab, with its renderer.
/// </summary>
public class CacheObject
{
	public Transform obj;
	public Renderer rder;
}

/// <summary>
/// A pool of instances of one prefab. Free instances are kept inactive; fetch hands one out
/// (callers activate it themselves), making a new instance when none is free, and free takes it
/// back.
/// </summary>
public class CachePool
{
	Transform mPrefab;
	Stack<CacheObject> mFree;

	public CachePool(int capacity, Transform prefab)
	{
		mPrefab = prefab;
		mFree = new Stack<CacheObject>(capacity);
	}

	public CacheObject fetch()
	{
		while (mFree.Count > 0)
		{
			CacheObject f = mFree.Pop();
			// An instance destroyed with its scene or a parent is dropped.
			if (f.obj != null)
				return f;
		}
		CacheObject co = new CacheObject();
		co.obj = Object.Instantiate(mPrefab);
		co.rder = co.obj.GetComponentInChildren<Renderer>();
		co.obj.gameObject.SetActive(false);
		return co;
	}

	public void free(CacheObject o)
	{
		if (o == null || o.obj == null || mFree.Contains(o))
			return;
		o.obj.gameObject.SetActive(false);
		mFree.Push(o);
	}
}
