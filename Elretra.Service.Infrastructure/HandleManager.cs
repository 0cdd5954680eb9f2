using System;
using System.Collections.Generic;
using System.Linq;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// Keeps objects by the int handles it hands out, counting up from the first handle it was
  /// given; a handle is never handed out twice.
  /// <remarks>
  /// Thread safe. <see cref="CallForEach"/> and <see cref="Find"/> work on a copy, so the action
  /// may add or delete objects.
  /// </remarks>
  /// </summary>
  public class HandleManager<T> where T : class
  {
    private readonly Dictionary<int, T> _objects = new Dictionary<int, T>();
    private int _nextHandle;

    public HandleManager(int firstHandle)
    {
      _nextHandle = firstHandle;
    }

    /// <summary> The number of objects kept. </summary>
    public int Count
    {
      get { lock (_objects) { return _objects.Count; } }
    }

    /// <summary> Keeps <paramref name="obj"/> and returns its new handle. </summary>
    public int Add(T obj)
    {
      lock (_objects)
      {
        var handle = _nextHandle++;
        _objects.Add(handle, obj);
        return handle;
      }
    }

    /// <summary> The object of the handle, or null when the handle is unknown. </summary>
    public T Get(int handle)
    {
      lock (_objects)
      {
        return _objects.TryGetValue(handle, out var obj) ? obj : null;
      }
    }

    /// <summary> The first object, in handle order, that matches; null when none does. </summary>
    public T Find(Func<T, bool> match) => Snapshot().FirstOrDefault(match);

    /// <summary> Forgets the handle; false when it was unknown. </summary>
    public bool Delete(int handle)
    {
      lock (_objects)
      {
        return _objects.Remove(handle);
      }
    }

    public void DeleteAll()
    {
      lock (_objects)
      {
        _objects.Clear();
      }
    }

    /// <summary> Calls <paramref name="action"/> on each object, in handle order. </summary>
    public void CallForEach(Action<T> action)
    {
      foreach (var obj in Snapshot())
      {
        action(obj);
      }
    }

    private List<T> Snapshot()
    {
      lock (_objects)
      {
        return _objects.OrderBy(o => o.Key).Select(o => o.Value).ToList();
      }
    }
  }
}
