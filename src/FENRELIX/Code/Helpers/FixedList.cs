/*
 * A list with a fixed maximum capacity that keeps its own element objects and fills them through
 * ICopyable.Copy instead of storing the caller's objects. Clear only resets Count, so the slots
 * survive and are refilled by later Add calls. The enumerator is a struct that records Count when
 * it is created and throws if Count changes while it iterates.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    public sealed class FixedList<T> : IEnumerable<T> where T : ICopyable<T>, new()
    {
        private T[] m_internal;

        public int Count { get; private set; }

        /// <summary>
        /// The indexer checks only the array bounds, not Count, so an index at or past Count
        /// reaches leftover or null slots.
        /// </summary>
        public T this[int i]
        {
            get { return m_internal[i]; }
            set { m_internal[i] = value; }
        }

        /// <summary>
        /// Creates a resizable array up to a specified length, then the length becomes fixed.
        /// Elements do not need to be explicitly allocated. The object can recycle itself
        /// by calling the Clear method.
        /// </summary>
        /// <param name="capacity">The maximum number of elements permitted</param>
        public FixedList( int capacity )
        {
            m_internal = new T[capacity];
            // Only the first capacity/2 slots are created up front; capacity 5 creates indexes 0
            // and 1.
            for (int i = 0; i < capacity / 2; ++i)
                m_internal[i] = new T();
            Count = 0;
        }

        public void Clear()
        {
            Count = 0;
        }

        public void Add( T item )
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (Count == m_internal.Length)
                throw new InvalidOperationException("capacity exceeded");
            // Slots past the pre-created half are made here the first time Count reaches them,
            // then reused after Clear.
            if (m_internal[Count] == null)
                m_internal[Count] = new T();
            // The slot stays owned by the list; item is handed to its Copy rather than stored.
            m_internal[Count].Copy(item);
            ++Count;
        }
        
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<T>
        {
            private FixedList<T> m_values;
            /// <summary>
            /// m_index starts at -1 so the first MoveNext moves to index 0.
            /// </summary>
            private int m_count, m_index;
            public Enumerator(FixedList<T> values)
            {
                m_values = values;
                m_count = values.Count;
                m_index = -1;
            }
            public T Current
            {
                get
                {
                    try
                    {
                        // Reading before MoveNext (index -1) turns the array's
                        // IndexOutOfRangeException into InvalidOperationException.
                        return m_values[m_index];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
            public void Dispose() { }
            object System.Collections.IEnumerator.Current { get { return Current; } }
            public bool MoveNext()
            {
                // An Add or Clear that changes Count after this enumerator was created makes
                // MoveNext throw.
                if (m_count != m_values.Count)
                    throw new InvalidOperationException();
                m_index++;
                return m_index < m_count;
            }
            public void Reset()
            {
                if (m_count != m_values.Count)
                    throw new InvalidOperationException();
                m_index = -1;
            }
        }
    }
}
