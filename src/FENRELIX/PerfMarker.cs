/*
 * Wraps a PerfTimer in a disposable struct that can be used in a using statement.
 */
using System;

namespace FENRELIX
{
    public struct PerfMarker : IDisposable
    {
        PerfTimer m_timer;

        public PerfMarker(PerfTimer timer)
        {
            m_timer = timer;
        }

        public void Dispose()
        {

        }
    }
}
