/*
 * Fixed-size object pool. The constructor calls the factory capacity times, and objects then move
 * between an available list and an in-use list as GetObject and ReleaseObject are called.
 * GetObject throws when nothing is available instead of growing the pool. List moves lock on the
 * available list, and the accessors return the live lists themselves.
 */
using System;
using System.Collections.Generic;

public class Pool<T>
{
    List<T> _available = new List<T>();
    List<T> _inUse = new List<T>();
    List<T> _all = new List<T>();

    public Pool(int capacity, System.Func<T> alloc, bool enableAllReference = true)
    {
        for (int i = 0; i < capacity; ++i)
        {

            _available.Add(alloc());
        }

        // All() keeps the initial objects only when enableAllReference is true; otherwise it stays
        // an empty list.
        if (enableAllReference)
        {
            _all.AddRange(_available);
        }

    } 
    
    public List<T> Available()
    {
        return _available;
    }

    public List<T> InUse()
    {
        return _inUse;
    }

    public List<T> All()
    {
        return _all;
    }
    
    public T GetObject()
    {
        lock (_available)
        {
            if (_available.Count > 0)
            {
                // Objects are handed out from the front, so a fresh pool of capacity 3 gives them
                // out in allocation order.
                T obj = _available[0];
                _inUse.Add(obj);

                _available.RemoveAt(0);
                return obj;
            }
            else
            {
                throw new Exception("pool out of available capacity");
            }
        }
    }

    public void ReleaseObject(T candidate, Action<T> cleanUp = null)
    {
        if (cleanUp != null)
        {
            cleanUp(candidate);
        }

        lock (_available)
        {
            _available.Add(candidate);
            _inUse.Remove(candidate);
        }
    }

    public void ReleaseAll(Action<T> cleanUp = null)
    {
        if (cleanUp != null)
        {
            // Cleanup runs on each in-use object before they all return to the available list
            // together.
            _inUse.ForEach((c) =>
            {
                cleanUp(c);
            });
        }
        lock (_available)
        {
            _available.AddRange(_inUse);
            _inUse.Clear();
        }
    }


}
