/*
 * Queue-based pool: AddObject returns objects, and GetCachedObject takes them back in first-in,
 * first-out order, creating a new T with its parameterless constructor when the queue is empty.
 * Clear dequeues every pooled object and passes each to an optional callback.
 */
using System;
using System.Collections.Generic;

public class UICache<T>
{
  public delegate void ClearObjectDelegate(T obj);

  private Queue<T> cachedObjects = new Queue<T>();

  public int CachedObjectsCount
  {
    get
    {
      return cachedObjects.Count;
    }
  }

  public T GetCachedObject()
  {
    T obj = cachedObjects.Count == 0 ? (T)Activator.CreateInstance(typeof(T)) : cachedObjects.Dequeue();
    return obj;
  }

  public void AddObject(T obj)
  {
    cachedObjects.Enqueue(obj);
  }

  public void Preload(int count)
  {
    for(int i = 0; i < count; ++i)
    {
      var obj = GetCachedObject();
      AddObject(obj);
    }
  }

  public void Clear(ClearObjectDelegate functor)
  {
    // The count is read once before the loop, so exactly the objects present at the start are
    // dequeued.
    var limit = cachedObjects.Count - 1;
    for (int i = limit; i >= 0; i--)
    {
      var obj = cachedObjects.Dequeue();
      if (functor != null)
        functor(obj);
    }
  }

  public IEnumerable<T> AsEnumerable()
  {
    return cachedObjects;
  }
}
