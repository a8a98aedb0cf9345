/*
 * Wraps a List<T>; every change made through Add, RemoveAt or the indexer setter clears the cached
 * array. InternalArray rebuilds the array on the next read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// A list that also hands out its items as an array, built once and kept until the list
    /// changes.
    /// </summary>
    public class CachedList<T> : IEnumerable<T>
    {
        private readonly List<T> _List;
        private T[] _Array;

        public CachedList()
        {
            _List = new List<T>();
        }

        private CachedList(List<T> list)
        {
            _List = list;
        }

        /// <summary>
        /// Wraps the given list itself, not a copy.
        /// </summary>
        public static implicit operator CachedList<T>(List<T> list)
        {
            // Changes made directly to the wrapped list do not clear an array that was already
            // built.
            return new CachedList<T>(list);
        }

        public T[] InternalArray
        {
            get
            {
                // Callers get the cached array itself, so writing into it changes later reads of
                // InternalArray but not the list.
                if (_Array == null) _Array = _List.ToArray();
                return _Array;
            }
        }

        public int Count { get { return _List.Count; } }

        public int Length { get { return _List.Count; } }

        public T this[int index]
        {
            get { return _List[index]; }
            set
            {
                _List[index] = value;
                _Array = null;
            }
        }

        public void Add(T item)
        {
            _List.Add(item);
            _Array = null;
        }

        public void RemoveAt(int index)
        {
            _List.RemoveAt(index);
            _Array = null;
        }

        /// <summary>
        /// Count and Length give the same value. ForEach and enumeration read the list, not the
        /// cached array.
        /// </summary>
        public void ForEach(Action<T> action)
        {
            _List.ForEach(action);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
