using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws its entries in random order, each once, then refills and draws them all again. An entity
/// added with a weight is held that many times, so it comes up that often in each round.
/// </summary>
public class ShuffleBag<T>
{
    private readonly List<T> _entities;

    /// <summary>
    /// Entries up to this index are still to be drawn in the current round; the ones after it were
    /// drawn already.
    /// </summary>
    private int _cursor = -1;

    public ShuffleBag()
    {
        _entities = new List<T>();
    }

    public ShuffleBag(int capacity)
    {
        _entities = new List<T>(capacity);
    }

    public ShuffleBag(IEnumerable<T> entities)
    {
        _entities = new List<T>(entities);
        _cursor = _entities.Count - 1;
    }

    public int Size
    {
        get { return _entities.Count; }
    }

    public void Add(T entity)
    {
        AddEntity(entity, 1);
    }

    /// <summary>
    /// Adding starts a new round that holds every entry.
    /// </summary>
    public void AddEntity(T entity, int weight)
    {
        for (int i = 0; i < weight; i++)
        {
            _entities.Add(entity);
        }
        _cursor = _entities.Count - 1;
    }

    /// <summary>
    /// Shuffles all entries and starts a new round.
    /// </summary>
    public void ShuffleEntities()
    {
        for (int i = _entities.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = _entities[i];
            _entities[i] = _entities[j];
            _entities[j] = temp;
        }
        _cursor = _entities.Count - 1;
    }

    /// <summary>
    /// Picks at random among the entries not yet drawn this round and moves it behind the cursor.
    /// An empty bag gives default(T).
    /// </summary>
    public T Next()
    {
        if (_entities.Count == 0)
            return default(T);

        if (_cursor < 0)
            _cursor = _entities.Count - 1;

        int index = Random.Range(0, _cursor + 1);
        T entity = _entities[index];
        _entities[index] = _entities[_cursor];
        _entities[_cursor] = entity;
        _cursor--;
        return entity;
    }
}
