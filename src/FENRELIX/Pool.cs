/*
 * Generic object pool backed by a stack, plus a static registry that prepares or empties every
 * registered pool at once. Fetch pops a stored object or calls the factory when none are left, and
 * Release pushes an object back, so the pool grows to fit peak use. Init clears the stack and
 * prefills it with the configured number of objects, and PoolManager.init runs Init on each pool
 * added through add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace FENRELIX
{
    public class Pool<T> : IPool
    {
        private Stack<T> stack;
        /// <summary>
        /// Receives the pool itself so created objects can keep a reference back to it for
        /// releasing.
        /// </summary>
        private Func<Pool<T>, T> factory;

        private int initialCapacity;
        private const int DEFAULT_SIZE = 32;
        private int fetchCount;
        private int highWatermark;

        public Pool(Func<Pool<T>, T> factory) : this(DEFAULT_SIZE, factory)
        {
            
        }

        public Pool(int size, Func<Pool<T>, T> factory)
        {
            this.initialCapacity = size;
            stack = new Stack<T>(size);
            this.factory = factory;
        }

        public void Init()
        {
            // Clearing first means a repeated Init leaves exactly initialCapacity objects rather
            // than adding to those already stored.
            Clear();

            for (int i = 0; i < initialCapacity; ++i)
            {
                stack.Push(factory(this));
            }
        }

        public void Clear()
        {
            stack.Clear();
        }

        public T Fetch()
        {
            T pooledObject;
            if (stack.Count > 0)
            {
                pooledObject = stack.Pop();
            }
            else
            {
                pooledObject = factory(this);
            }

            return pooledObject;
        }

        /// <summary>
        /// Pushes without checking whether the item is already stored, so callers must release each
        /// object only once.
        /// </summary>
        public void Release(T item)
        {
            stack.Push(item);
            DecrementFetchCount();
        }

        /// <summary>
        /// Calls to these DEBUG-conditional methods are removed from other builds, so the counters
        /// change only in debug builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void IncrementFetchCount()
        {
            fetchCount++;
            highWatermark = Math.Max(fetchCount, highWatermark);
        }

        [Conditional("DEBUG")]
        private void DecrementFetchCount()
        {
            fetchCount--;
        }

        [Conditional("DEBUG")]
        public void LogStats(string name)
        {
        }

    }

    public static class PoolManager
    {
        private static List<IPool> s_pools = new List<IPool>();

        public static void add(IPool pool)
        {
            s_pools.Add(pool);
        }

        public static void init()
        {
            var sw = Stopwatch.StartNew();
            for (int i = 0; i < s_pools.Count; ++i)
            {
                s_pools[i].Init();
            }
            sw.Stop();
        }

        public static void clear()
        {
            for (int i = 0; i < s_pools.Count; ++i)
            {
                s_pools[i].Clear();
            }
        }
    }
}
