/*
 * A List<T> drawn from a shared static pool by create; Dispose clears it and returns it to the
 * pool, so it must not be used after disposal.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    public class PooledList<T> : List<T>, IDisposable
    {
        private static Pool<PooledList<T>> s_pool = new Pool<PooledList<T>>((Pool<PooledList<T>> p) => { return new PooledList<T>(); });

        private PooledList()
        {
        }

        public static PooledList<T> create()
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
