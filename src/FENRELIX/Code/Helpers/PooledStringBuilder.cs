/*
 * Hands out StringBuilders of initial capacity 256 from a pool built with POOL_SIZE: create takes
 * one and Dispose returns it, and both empty its text. It counts the builders out at once and the
 * highest such count, and logPoolStats writes both to the debug log.
 */
using System;
using System.Text;

namespace FENRELIX.Code.Helpers
{
    public class PooledStringBuilder : IDisposable
    {
        private const int POOL_SIZE = 64;
        private const int DEFAULT_CAPACITY = 256;

        private static Pool<PooledStringBuilder> s_pool = new Pool<PooledStringBuilder>(POOL_SIZE, (Pool<PooledStringBuilder> p) => { return new PooledStringBuilder(); });
        private static int s_inUse = 0;
        private static int s_highWatermark = 0;

        public StringBuilder Text { get; private set; }

        private PooledStringBuilder()
        {
            Text = new StringBuilder(DEFAULT_CAPACITY);
        }

        public static PooledStringBuilder create()
        {
            PooledStringBuilder builder = s_pool.Fetch();
            builder.Text.Length = 0;
            s_inUse++;
            // For example, three builders out at the same time set the watermark to 3, and it
            // stays 3 after all are disposed.
            s_highWatermark = Math.Max(s_highWatermark, s_inUse);
            return builder;
        }

        public void Dispose()
        {
            Text.Length = 0;
            s_inUse--;
            s_pool.Release(this);
        }

        public static void logPoolStats()
        {
            Debug.logMessage("PooledStringBuilder: {0} in use, high watermark {1}", s_inUse, s_highWatermark);
        }
    }
}
