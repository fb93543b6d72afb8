/*
 * Draws a terrain tile that fades from an unexplored look to its layer's look. Unexplored tiles
 * use a fixed tint with the map's unexplored contrast and saturation. While the tile phases in,
 * the tint, contrast and saturation are blended toward the layer's values by the phase-in
 * fraction. Both paths call checkShaderSwap, which restarts the terrain shader only when the
 * wanted values differ from the ones last applied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things
{
    public sealed class HueTerrainTile : TerrainTile
    {
        public HueTerrainTile(DataStructures.MapThing mapThing, Map map, Color unexploredColor, Terrain.Layer layer) :
            base(mapThing, map, layer)
        {
            m_unexploredColor = unexploredColor;
        }

        public override void DrawSelf(SpriteBatch spriteBatch, Color color)
        {
            if (World.IN_EDITOR)
            {
                base.DrawSelf(spriteBatch, color);
                return;
            }

            if (!isExplored())
            {
                checkShaderSwap(spriteBatch, m_map.Data.UnexploredContrast, m_map.Data.UnexploredSaturation);
                base.DrawSelf(spriteBatch, m_unexploredColor);
                return;
            }

            float drawScale = this.Scale * Camera.Zoom;
            Vector2 drawLoc = getLocation();
            drawLoc = Functions.convertWorldToScreenLocation(ref drawLoc);
            // Here wobble is added in screen space, after the conversion.
            drawLoc = Vector2.Add(drawLoc, getWobbleOffset());
            float fraction = getFractionPhasedIn();
            // Clamping keeps the lerps below from overshooting. At fraction 0.25, with unexplored
            // contrast 0.5 and layer contrast 1.0, the contrast is 0.625.
            fraction = MathHelper.Clamp(fraction, 0, 1);
            if (fraction < 1)
            {
                // At full phase-in the caller's color is used unchanged.
                color = Color.Lerp(m_unexploredColor, color, fraction);
            }
            float contrast = MathHelper.Lerp(m_map.Data.UnexploredContrast, Layer.Data.Contrast, fraction);
            float saturation = MathHelper.Lerp(m_map.Data.UnexploredSaturation, Layer.Data.Saturation, fraction);
            checkShaderSwap(spriteBatch, contrast, saturation);

            m_drawable.Texture = m_texture;
            m_drawable.Location = drawLoc;
            m_drawable.Origin = Functions.getCenter(m_texture);
            m_drawable.Color = color;
            m_drawable.Scale = drawScale;
            m_drawable.Rotation = (float)-m_angle;
            m_drawable.SpriteEffect = m_spriteEffects;
            m_drawable.Flasher = m_flasher;
            m_drawable.Refracter = m_refracter;
            m_drawable.Dissolver = m_dissolver;

            DrawManager.Draw(spriteBatch, ref m_drawable);
        }

        private void checkShaderSwap(SpriteBatch spriteBatch, float contrast, float saturation)
        {
            // Ending and restarting the shader splits the batch, so tiles drawn in a row with
            // equal values share one batch.
            if (contrast != DrawManager.LastContrastValue || saturation != DrawManager.LastSaturationValue)
            {
                DrawManager.endShader(DrawManager.Shader.TERRAIN, spriteBatch);
                DrawManager.beginShader(DrawManager.Shader.TERRAIN, spriteBatch, contrast, saturation);
            }
        }

        private Color m_unexploredColor;
    }
}
