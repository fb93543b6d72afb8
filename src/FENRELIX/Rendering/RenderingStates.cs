/*
 * Shared, ready-made blend and rasterizer states for draws that need multiplicative blending or
 * scissor clipping.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Rendering
{
    public static class RenderingStates
    {
        // result = 2 * source * destination: a grey of 0.5 leaves the destination unchanged
        public static readonly BlendState Multiplicative2x = new BlendState
        {
            Name = "Multiplicative2x",
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.SourceColor,
            ColorBlendFunction = BlendFunction.Add,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.Add
        };

        /// <summary>
        /// Scissor testing clips every draw to the device's ScissorRectangle, while
        /// counterclockwise faces are culled as in the default rasterizer state.
        /// </summary>
        public static readonly RasterizerState ScissorTest = new RasterizerState
        {
            Name = "ScissorTest",
            CullMode = CullMode.CullCounterClockwiseFace,
            ScissorTestEnable = true
        };
    }
}
