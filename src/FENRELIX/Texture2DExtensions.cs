/*
 * Estimates the bytes a texture takes across all its mip levels. DXT formats are counted by 4x4
 * block and every other format at 4 bytes per pixel. The total is capped at int.MaxValue.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    public static class Texture2DExtensions
    {
        public static int MemoryUsage(this Texture2D texture)
        {
            long total = 0;
            int width = texture.Width;
            int height = texture.Height;
            for (int level = 0; level < texture.LevelCount; level++)
            {
                // Partial blocks count as whole ones: a 6x2 level takes 2x1 blocks. A 64x64 DXT1
                // level is 16*16 = 256 blocks, or 2048 bytes.
                long blocks = (long)((width + 3) / 4) * ((height + 3) / 4);
                switch (texture.Format)
                {
                    case SurfaceFormat.Dxt1:
                        total += blocks * 8;
                        break;
                    case SurfaceFormat.Dxt3:
                    case SurfaceFormat.Dxt5:
                        total += blocks * 16;
                        break;
                    default:
                        total += (long)width * height * 4;
                        break;
                }
                // Each level halves, never below 1: 8x2, 4x1, 2x1, 1x1.
                width = Math.Max(1, width >> 1);
                height = Math.Max(1, height >> 1);
            }
            return (int)Math.Min(total, int.MaxValue);
        }
    }
}
