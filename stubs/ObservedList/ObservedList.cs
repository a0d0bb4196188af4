// Stand-in for ObservedList<T> (Observed List package): a serializable list that raises Updated after every change.
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class ObservedList<T> : IList<T>, IReadOnlyList<T>
{
    [UnityEngine.SerializeField] protected List<T> _list = new List<T>();

    /// <summary>Raised after any change to the list.</summary>
    public event Action Updated;
    /// <summary>Raised after an element is set or added, with its index.</summary>
    public event Action<int> Changed;

    public ObservedList() { }
    public ObservedList(IEnumerable<T> items) { _list.AddRange(items); }

    void Notify() { Updated?.Invoke(); }

    public T this[int index]
    {
        get { return _list[index]; }
        set { _list[index] = value; Changed?.Invoke(index); Notify(); }
    }

    public int Count { get { return _list.Count; } }
    public bool IsReadOnly { get { return false; } }

    public void Add(T item) { _list.Add(item); Changed?.Invoke(_list.Count - 1); Notify(); }
    public void AddRange(IEnumerable<T> items) { _list.AddRange(items); Notify(); }
    public void Insert(int index, T item) { _list.Insert(index, item); Changed?.Invoke(index); Notify(); }
    public bool Remove(T item) { bool r = _list.Remove(item); if (r) Notify(); return r; }
    public void RemoveAt(int index) { _list.RemoveAt(index); Notify(); }
    public void RemoveRange(int index, int count) { _list.RemoveRange(index, count); Notify(); }
    public void Clear() { _list.Clear(); Notify(); }
    public bool Contains(T item) { return _list.Contains(item); }
    public int IndexOf(T item) { return _list.IndexOf(item); }
    public void CopyTo(T[] array, int arrayIndex) { _list.CopyTo(array, arrayIndex); }
    public void Sort(Comparison<T> comparison) { _list.Sort(comparison); Notify(); }
    public T[] ToArray() { return _list.ToArray(); }
    public List<T>.Enumerator GetEnumerator() { return _list.GetEnumerator(); }
    IEnumerator<T> IEnumerable<T>.GetEnumerator() { return _list.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
}
