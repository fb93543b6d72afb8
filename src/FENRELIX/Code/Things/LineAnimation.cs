/*
 * Draws one texture tiled end to end along a straight segment. The segment runs between two fixed
 * points or two Things that can move, and each end is shifted by its own offset. The endpoints and
 * the angle are worked out again on every Draw through getStartLocation, getEndLocation and
 * getCurrentAngle, so a segment bound to Things follows them. update advances nothing of its own:
 * it reports DEAD once isFinished is true, and otherwise drives and releases any child animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things

{
    public class LineAnimation : Animation
    {
        /// <summary>
        /// When set, the live location of this Thing replaces m_startLocation as the start of the
        /// line; m_endThing does the same for the end.
        /// </summary>
        private Thing m_startThing;
        private Thing m_endThing;
        
        /// <summary>
        /// Added to whichever start point is in use, fixed or Thing-based; EndOffset does the same
        /// for the end. The offsets move the drawn points but not the angle taken between two
        /// Things.
        /// </summary>
        public Vector2 StartOffset { get; set; }
        public Vector2 EndOffset { get; set; }

        /// <summary>
        /// Fixed endpoints, read only while the matching Thing field is null.
        /// </summary>
        private Vector2 m_startLocation = Vector2.Zero;
        private Vector2 m_endLocation = Vector2.Zero;

        public LineAnimation() : base() { }

        public LineAnimation(TextureHandle texture, Vector2 startLocation, Vector2 endLocation, AnimationData data)
            : base(data)
        {
            init(texture, startLocation, endLocation, data);
        }

        public LineAnimation(TextureHandle texture, Thing startThing, Thing endThing, AnimationData data)
            : base(data)
        {
            init(texture, startThing, endThing, data);
        }

        /// <summary>
        /// The base init runs first with a zero location and angle. The fixed endpoints, the angle
        /// from start to end and the texture are then stored.
        /// </summary>
        public virtual void init(TextureHandle texture, Vector2 startLocation, Vector2 endLocation, AnimationData data)
        {
            init(data, Vector2.Zero, 0);
            m_startLocation = startLocation;
            m_endLocation = endLocation;

            m_angle = Functions.getAngle(startLocation, endLocation);

            m_texture = texture;
        }

        /// <summary>
        /// Same as the fixed-point form, but stores the Things themselves. The angle computed here
        /// is only read if a Thing is later cleared, because getCurrentAngle recomputes it from
        /// both Things while both are set.
        /// </summary>
        public virtual void init(TextureHandle texture, Thing startThing, Thing endThing, AnimationData data)
        {
            init(data, Vector2.Zero, 0);
            m_startThing = startThing;
            m_endThing = endThing;

            m_angle = Functions.getAngle(m_startThing, m_endThing);

            m_texture = texture;
        }

        /// <summary>
        /// Clears both Things, both offsets and both fixed points, so a reused instance keeps no
        /// endpoint from an earlier line.
        /// </summary>
        protected override void defaults()
        {
            base.defaults();

            m_startThing = null;
            m_endThing = null;
	        StartOffset = Vector2.Zero;
            EndOffset = Vector2.Zero;

            m_startLocation = Vector2.Zero;
            m_endLocation = Vector2.Zero;
        }

        /// <summary>
        /// Returns DEAD only through isFinished. While alive, a child animation is updated and
        /// handed to AnimationManager.releaseCustom once it reports DEAD.
        /// </summary>
        public override LifeStatus update(float ticksPerSecond)
        {
            if (isFinished())
            {
                return LifeStatus.DEAD;
            }

            if (ChildAnimation != null)
            {
                if (ChildAnimation.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    AnimationManager.releaseCustom(ChildAnimation);
                    ChildAnimation = null;
                }
            }

            return LifeStatus.ALIVE;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (shouldDraw() == false) return;
            
            Rectangle sourceRect = new Rectangle();
            // Single-frame textures leave sourceRect empty and are drawn whole with a null source
            // below.
            if (m_numFrames > 1)
            {
                // If there is more than 1 frame, get the right source rectangle
                int frameColumns = m_texture.Width / m_frameWidth;
                // Frames are numbered row by row across the sheet. With a 256-wide texture and
                // 64-wide frames there are 4 columns, so frame 6 is row 1, column 2, read from
                // (128, 64).
                int row = (int)m_currentFrame / frameColumns;
                int column = (int)m_currentFrame % frameColumns;
                Vector2 sourceIndex = new Vector2(column * m_frameWidth, row * m_frameHeight);
                sourceRect = new Rectangle((int)sourceIndex.X, (int)sourceIndex.Y,
                                                            m_frameWidth, m_frameHeight);
            }

            // The angle is negated when passed to spriteBatch.Draw below.
            double angle = getCurrentAngle();

            Vector2 startLocation = getStartLocation();
            Vector2 endLocation = getEndLocation();
            Vector2 curLocation = new Vector2(startLocation.X, startLocation.Y);

            // Get The width of the whole sprite. 
            // We only want to render up to this new texture and then move onward.
            float textureWidth = System.Math.Min(m_texture.Width, m_texture.Height);

            // We want to render a new sprite at an offset of textureWidth
            // along the distance vector until we reach our final goal.
            // We need how many iterations of this it would take to cover the distance
            // with a texture of textureWidth width.
            double distanceToCover = Functions.distance(startLocation, endLocation);
            
            // This can be represented with a lerp fraction.
            double lerpFraction = textureWidth / distanceToCover;

            // We start with a lerp fraction of 0 and add incremementally until we've hit the end
            double curLerpFraction = 0;
            bool shouldCheckInBounds = false;
            // Each pass draws one copy centred on the current point, then advances by
            // lerpFraction. When the fraction reaches or passes 1 it is clamped, so one last copy
            // lands exactly on the end point. A copy whose rectangle lies wholly outside the map
            // also ends the loop right after it is drawn. Example: textureWidth 16 over a distance
            // of 100 gives steps of 0.16, so copies are drawn at 0, 0.16, … 0.96 and then 1, eight
            // in all. With zero distance the step is infinite, so the copy is drawn twice on the
            // same point.
            while (true)
            {
                // Get the current location that we should draw the texture.
                curLocation.X = MathHelper.Lerp(startLocation.X, endLocation.X, (float)curLerpFraction);
                curLocation.Y = MathHelper.Lerp(startLocation.Y, endLocation.Y, (float)curLerpFraction);

                RectangleF curLocationRect = Functions.getRectangle(curLocation, m_texture);
                // The whole texture's rectangle at the current point is tested, not just the
                // source frame.
                if (World.getMap().isAnyPartInBounds(curLocationRect) == false)
                {
                    // break after this render since we're outside the walls.
                    shouldCheckInBounds = true;
                }

                // render this texture.
                Vector2 renderScreenLocation = Functions.convertWorldToScreenLocation(ref curLocation);
                if (m_numFrames > 1)
                {
                    // The origin is the frame centre, so each copy is centred on its point on the
                    // line and rotated about it.
                    Vector2 spriteOrigin = new Vector2(m_frameWidth / 2f,
                       m_frameHeight / 2f);
                    spriteBatch.Draw(m_texture, renderScreenLocation, sourceRect, Color.White, -(float)angle, spriteOrigin, m_scale, SpriteEffects.None, 0);
                    if (shouldCheckInBounds == true)
                    {
                        break;
                    }
                }
                else
                {
                    Vector2 spriteOrigin = new Vector2(m_texture.Width / 2f,
                        m_texture.Height / 2f);
                    spriteBatch.Draw(m_texture, renderScreenLocation,
                        null, Color.White, -(float)angle, spriteOrigin, m_scale, SpriteEffects.None, 0);

                    if (shouldCheckInBounds == true)
                    {
                        break;
                    }
                }

                curLerpFraction += lerpFraction;
                if (curLerpFraction >= 1)
                {
                    curLerpFraction = 1;
                    shouldCheckInBounds = true;
                }
            }
        }

        /// <summary>
        /// With both Things set, the angle is recomputed on each call so the sprites follow them;
        /// otherwise the angle stored by init is used.
        /// </summary>
        private double getCurrentAngle()
        {
            if (m_startThing != null && m_endThing != null)
            {
                return Functions.getAngle(m_startThing, m_endThing);
            }

            return m_angle;
        }

        private Vector2 getStartLocation()
        {
            if (m_startThing != null)
            {
                return m_startThing.getLocation() + StartOffset;
            }

            return m_startLocation + StartOffset;
        }

        private Vector2 getEndLocation()
        {
            if (m_endThing != null)
            {
                return m_endThing.getLocation() + EndOffset;
            }

            return m_endLocation + EndOffset;
        }
    }
}
