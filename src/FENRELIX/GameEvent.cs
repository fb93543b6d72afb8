using System;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    // A pooled event that World updates once per frame until it reports DEAD, then disposes.
    public abstract class GameEvent : IDisposable
    {
        public bool IsDisposed { get; private set; }

        protected void init()
        {
            IsDisposed = false;
        }

        public abstract LifeStatus update();

        public void Dispose()
        {
            Dispose(true);
            IsDisposed = true;
        }

        // subclasses send themselves back to their pool here, once
        protected abstract void Dispose(bool disposing);
    }
}
