using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    // Owns the render targets App creates for each graphics device (indexed as App fills them):
    // 0, 1 quarter size (bloom, light map), 2 full size (the faux back buffer every screen draws to),
    // 3 full size (scratch copy of the scene), resolve 0 full size.
    public class RenderTargetManager
    {
        public const int QUARTER_A = 0;
        public const int QUARTER_B = 1;
        public const int FULL = 2;
        public const int FULL_SCRATCH = 3;

        List<RenderTarget2D> m_renderTargets = new List<RenderTarget2D>();
        List<Texture2D> m_resolveTargets = new List<Texture2D>();

        public RenderTarget2D FauxBackBuffer
        {
            get { return getRenderTarget(FULL); }
        }

        public void addRenderTarget(RenderTarget2D target, int index)
        {
            set(m_renderTargets, target, index);
        }

        public void addResolveTarget(Texture2D target, int index)
        {
            set(m_resolveTargets, target, index);
        }

        public RenderTarget2D getRenderTarget(int index)
        {
            return index < m_renderTargets.Count ? m_renderTargets[index] : null;
        }

        // disposes every target: called before the targets are made again for a new device state
        public void clearAll()
        {
            foreach (RenderTarget2D target in m_renderTargets)
            {
                if (target != null)
                {
                    target.Dispose();
                }
            }
            foreach (Texture2D target in m_resolveTargets)
            {
                if (target != null)
                {
                    target.Dispose();
                }
            }
            m_renderTargets.Clear();
            m_resolveTargets.Clear();
        }

        static void set<T>(List<T> list, T target, int index) where T : Texture2D
        {
            while (list.Count <= index)
            {
                list.Add(null);
            }
            if (list[index] != null && list[index] != target)
            {
                list[index].Dispose();
            }
            list[index] = target;
        }
    }
}
