/*
 * Draws a terrain tile that rises into place when it is revealed. When it is marked explored after
 * the first two frames, it starts a float animation on the subterrain layer and, outside the
 * editor, sets its transition scale to zero. Each update while it is phasing in then eases it up
 * from 300 pixels below and from zero to full size. DrawSelf applies those values and keeps the
 * animation on the tile until the animation finishes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things
{
    public sealed class FloatInTerrainTile : TerrainTile
    {
        public static readonly string FLOAT_ANIM_NAME = "TileRise";

        public FloatInTerrainTile(DataStructures.MapThing mapThing, Map map, string floatAnimName, Terrain.Layer layer) :
            base(mapThing, map, layer)
        {
            m_floatAnimName = floatAnimName;
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            State state = this.TileState;

            if (state == TerrainTile.State.PHASINGIN)
            {
                updatePhaseIn();
            }
 
            return base.updateSelf(ticksPerSecond);
        }

        public override void markExplored()
        {
            base.markExplored();
            // Tiles explored by frame 2 get no float animation and keep their current transition
            // scale, so they show at once.
            if (World.getFrame() > 2)
            {
                m_floatAnim = AnimationManager.create(m_floatAnimName, getLocation(), 0);
                m_floatAnim.DrawLayer = DrawLayer.SUBTERRAIN;
                if (!World.IN_EDITOR)
                {
                    m_transitionScale = 0; // So the Float animation can take over
                }
            }
        }

        private void updatePhaseIn()
        {
            float fraction = getFractionPhasedIn();
            if (fraction < 1)
            {
                // At fraction 0.5, SmoothStep gives 150 pixels of drop and half scale. Once the
                // fraction reaches 1 nothing is written here, so the values from the last partial
                // step remain.
                m_transitionOffsetY = MathHelper.SmoothStep(300, 0, fraction);
                m_transitionScale = MathHelper.SmoothStep(0, 1, fraction);
            }
        }

        public override void DrawSelf(SpriteBatch spriteBatch)
        {
            if (World.IN_EDITOR)
            {
                base.DrawSelf(spriteBatch, m_color);
                return;
            }

            if (!isExplored())
            {
                return;
            }

            if (Scale <= 0)
            {
                return;
            }

            // Wobble is added in world space, before the conversion, and the rise offset is added
            // in screen pixels after it.
            Vector2 drawLoc = Vector2.Add(getLocation(), getWobbleOffset());
            drawLoc = Functions.convertWorldToScreenLocation(ref drawLoc);
            drawLoc.Y += m_transitionOffsetY;
            float drawScale = this.Scale * m_transitionScale * Camera.Zoom;

            if (m_floatAnim != null)
            {
                if (m_floatAnim.isFinished())
                {
                    m_floatAnim = null;
                }
                else
                {
                    // The drawn screen spot, rise offset included, is turned back into world space
                    // so the animation follows the tile as it climbs.
                    m_floatAnim.setLocation(Functions.screenToWorldLocation(drawLoc));
                }
            }

            m_drawable.Texture = m_texture;
            m_drawable.Location = drawLoc;
            m_drawable.Origin = m_origin;
            m_drawable.Color = m_color;
            m_drawable.Scale = drawScale;
            m_drawable.Rotation = (float)-m_angle;
            m_drawable.SpriteEffect = m_spriteEffects;
            m_drawable.Flasher = m_flasher;
            m_drawable.Refracter = m_refracter;
            m_drawable.Dissolver = m_dissolver;

            DrawManager.Draw(spriteBatch, ref m_drawable);
        }

        string m_floatAnimName;

        Animation m_floatAnim = null;
    }
}
