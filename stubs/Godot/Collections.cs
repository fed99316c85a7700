// Stand-in for the Godot engine's C# API (GodotSharp): Godot.Collections, kept as .NET lists and
// dictionaries.
using System.Collections;
using System.Collections.Generic;

namespace Godot.Collections
{
    public class Array : List<object>
    {
        public Array() { }
    }

    public class Array<T> : IList<T>, IList
    {
        private readonly List<T> items;

        public Array() { items = new List<T>(); }
        public Array(IEnumerable<T> collection) { items = new List<T>(collection); }

        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Count => items.Count;
        /// <summary>
        /// This is always false here, whereas Godot's Array&lt;T&gt; reports true once MakeReadOnly
        /// has been called, a method this stub lacks.
        /// </summary>
        public bool IsReadOnly => false;
        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        object IList.this[int index] { get => items[index]; set => items[index] = (T)value; }
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        int IList.Add(object value) { items.Add((T)value); return items.Count - 1; }
        bool IList.Contains(object value) => value is T t && items.Contains(t);
        int IList.IndexOf(object value) => value is T t ? items.IndexOf(t) : -1;
        void IList.Insert(int index, object value) => items.Insert(index, (T)value);
        void IList.Remove(object value) { if (value is T t) items.Remove(t); }
        void ICollection.CopyTo(System.Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    /// <summary>
    /// The .NET dictionary's order is not guaranteed once keys are removed, whereas Godot's
    /// dictionaries keep insertion order.
    /// </summary>
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public Dictionary() { }
    }
}
