/*
 * Hands out copies of a prefab made under one parent, and takes them back for reuse while keeping
 * at most max idle ones. Get and Put activate and deactivate each copy, or let an IPoolable handle
 * that itself.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of a prefab under a parent, reused instead of destroyed: at most max are kept.
/// </summary>
public class GameObjectPool<T> where T : Component
{
    private readonly GameObject _prefab;
    private readonly GameObject _parent;
    private readonly int _max;
    private readonly Stack<T> _free = new Stack<T>();

    public GameObjectPool(GameObject prefab, GameObject parent, int initial, int max)
    {
        _prefab = prefab;
        _parent = parent;
        _max = max;
        // Initial copies beyond max are made and then destroyed at once by Put.
        for (int i = 0; i < initial; i++)
            Put(Create());
    }

    public T Get()
    {
        T item = null;
        // Null entries are skipped, and a new copy is made when the free stack runs out.
        while (item == null && _free.Count > 0)
            item = _free.Pop();
        if (item == null)
            item = Create();
        var poolable = item as IPoolable;
        if (poolable != null)
            poolable.OnGetFromPool();
        else
            item.gameObject.SetActive(true);
        return item;
    }

    public void Put(T item)
    {
        // Once max idle copies are kept, a returned one is destroyed instead of stored.
        if (_free.Count >= _max)
        {
            Object.Destroy(item.gameObject);
            return;
        }
        var poolable = item as IPoolable;
        if (poolable != null)
            poolable.OnPutToPool();
        else
            item.gameObject.SetActive(false);
        _free.Push(item);
    }

    private T Create()
    {
        return NGUITools.AddChild(_parent, _prefab).GetComponent<T>();
    }
}
