/*
 * A HashSet<T> drawn from a shared static pool by create; Dispose clears it and puts it back, so
 * it must not be used afterwards.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    public class PooledSet<T> : HashSet<T>, IDisposable
    {
        private static Pool<PooledSet<T>> s_pool = new Pool<PooledSet<T>>((Pool<PooledSet<T>> p) => { return new PooledSet<T>(); });

        private PooledSet()
        {
        }

        public static PooledSet<T> create()
        {
            return s_pool.Fetch();
        }

        public void Dispose()
        {
            Clear();
            s_pool.Release(this);
        }
    }
}
