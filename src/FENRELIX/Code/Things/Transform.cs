/*
 * Provides the shared base for pooled, chainable animations that act on an ITransformable target.
 * init resets the instance and sets the target, subclasses supply start, update and finished, and
 * chainTo collects follow-up transforms for whatever runs them. Disposing a transform disposes its
 * whole chain first, then lets the subclass release itself.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    public abstract class Transform : IDisposable
    {
        protected ITransformable m_target;
        protected List<Transform> m_transforms;

        public Transform()
        {
            m_transforms = new List<Transform>();
            // A freshly built instance counts as disposed, so disposing it before init does
            // nothing and cannot release it to a pool twice.
            IsDisposed = true;
        }

        public virtual void init(ITransformable target)
        {
            defaults();
            m_target = target;
        }

        /// <summary>
        /// Clears chains and flags left over from a previous pooled use. init sets the target only
        /// after this, because defaults sets it to null.
        /// </summary>
        protected virtual void defaults()
        {
            m_transforms.Clear();
            DestroyOwnerOnFinish = false;
            IsDisposed = false;
            m_target = null;
        }

        public bool DestroyOwnerOnFinish
        {
            get;
            set;
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public void chainTo(Transform transform)
        {
            m_transforms.Add(transform);
        }

        public List<Transform> getChains()
        {
            return m_transforms;
        }

        public abstract void start();
        public abstract void update(float elapsedSec);
        public abstract bool finished();

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Chained transforms are disposed first, recursively, then the subclass cleanup runs. The
        /// IsDisposed flag makes repeat calls do nothing until init is called again.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                foreach (Transform chain in m_transforms)
                {
                    chain.Dispose();
                }
                Dispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
