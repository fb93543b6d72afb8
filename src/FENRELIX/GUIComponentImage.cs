/*
 * Draws one textured sprite for the GUI, anchored to its location by horizontal and vertical
 * justification. Draw picks screen or world coordinates, adds a wobble offset on one axis and
 * hands off to doDraw. doDraw can stamp four outline copies at diagonal offsets, then queues the
 * main sprite through DrawManager with scale, stretch, pulse, rotation, cropping and flasher.
 * getOrigin is shared by getArea and doDraw, so hit-testing and drawing use the same anchor point.
 * Each texture setter writes both the normal and the selected texture fields.
 */
namespace FENRELIX {
    using FENRELIX.Code;
    using FENRELIX.Code.GUI;
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Runtime.CompilerServices;

    public class GUIComponentImage : GUIComponent {
        protected Color m_color;
        protected bool m_drawOutline;
        protected Color m_outlineColor;
        protected TextureHandle m_selectedTexture;
        /// <summary>
        /// Null means the whole texture is drawn; setWidthFraction sets a rectangle that crops from
        /// the left edge.
        /// </summary>
        protected System.Nullable<Rectangle> m_sourceRectangle;

        public GUIComponentImage(Vector2 location) : base(location) {
            this.m_color = Color.White;
            this.m_outlineColor = Color.White;
            // Stretch multiplies the per-axis scale in doDraw, so 1 on both axes keeps the
            // texture's proportions.
            this.StretchX = 1f;
            this.StretchY = 1f;
        }

        public override bool contains(Vector2 location) {
            // A point can only hit when a texture is set; its coordinates are truncated to
            // integers before the test against getArea.
            return (!this.NormalTexture.IsNull && this.getArea().Contains(new Point((int)location.X, (int)location.Y)));
        }

        public override void clear() {
            this.NormalTexture = TextureHandle.NULL;
            this.m_selectedTexture = TextureHandle.NULL;
            base.clear();
        }

        public override void Draw(SpriteBatch spriteBatch) {
            // While hidden, each call records the current elapsed time, so LastDrawStartTime holds
            // the time of the most recent hidden frame.
            if (!this.m_isVisible) {
                this.LastDrawStartTime = World.getElapsedTime();
            } else if (!this.NormalTexture.IsNull) {
                Vector2 drawLocation = this.m_location;
                if (this.UseWorldLocation) {
                    drawLocation = Functions.convertWorldToScreenLocation(ref this.m_location);
                }
                // Wobble moves only one axis, and the offset is multiplied by the resolution scale
                // so it matches the scaled layout.
                if (this.WobbleHorizontal) {
                    drawLocation.X += this.getWobbleOffset() * GUIConstants.getResolutionScale();
                } else {
                    drawLocation.Y += this.getWobbleOffset() * GUIConstants.getResolutionScale();
                }
                // Only NormalTexture is drawn here, tinted with m_color.
                this.doDraw(spriteBatch, drawLocation, this.m_color, this.NormalTexture);
            }
        }

        /// <summary>
        /// The size uses Scale alone, without the ScaleModifier, stretch or pulse that doDraw
        /// applies. Example: a 100x40 texture at Scale 2, CENTER/CENTER, at location (300,200)
        /// gives origin (50,20), top-left (200,160) and size 200x80.
        /// </summary>
        public override Rectangle getArea() {
            Rectangle rectangle = new Rectangle();
            rectangle.Width = (int)(this.NormalTexture.Width * this.Scale);
            rectangle.Height = (int)(this.NormalTexture.Height * this.Scale);
            Vector2 topLeft = this.m_location - (this.getOrigin() * this.Scale);
            rectangle.Location = Functions.getPoint(topLeft);
            return rectangle;
        }

        /// <summary>
        /// Returns the anchor in unscaled texture pixels. LEFT and TOP, and any other enum value,
        /// leave that axis at zero.
        /// </summary>
        protected Vector2 getOrigin() {
            Vector2 origin = Vector2.Zero;
            switch (this.m_justification) {
                case Justification.LEFT:
                    break;

                case Justification.CENTER:
                    origin.X = ((float)this.NormalTexture.Width) / 2f;
                    break;

                case Justification.RIGHT:
                    origin.X = (float)this.NormalTexture.Width;
                    break;
            }
            switch (this.m_verticalJustification) {
                case VerticalJustification.TOP:
                    // Returning early for TOP gives the same result as falling through with Y
                    // still zero.
                    return origin;

                case VerticalJustification.CENTER:
                    origin.Y = ((float)this.NormalTexture.Height) / 2f;
                    break;

                case VerticalJustification.BOTTOM:
                    origin.Y = (float)this.NormalTexture.Height;
                    break;
            }
            return origin;
        }

        protected void doDraw(SpriteBatch spriteBatch, Vector2 drawLocation, Color color, TextureHandle texture) {
            if (!texture.IsNull) {
                Vector2 origin = this.getOrigin();
                // The fade multiplies the colour's existing alpha. For example, alpha 255 with
                // FadeOpacity 0.5 gives opacity 0.5.
                if (this.FadeOpacity < 1f) {
                    color = Functions.setOpacity(color, ((color.A / 255f) * this.FadeOpacity));
                }
                // The outline is four copies at (3,3), (3,-3), (-3,3) and (-3,-3), sent straight
                // to the SpriteBatch before the main sprite. They use Scale only, with no source
                // rectangle, fade, stretch or pulse.
                if (this.m_drawOutline) {
                    Vector2 outlineOffset = Vector2.Zero;
                    for (int i = 0; i < 4; i++) {
                        if (i == 0) {
                            outlineOffset.X = 3f;
                            outlineOffset.Y = 3f;
                        } else if (i == 1) {
                            outlineOffset.X = 3f;
                            outlineOffset.Y = -3f;
                        } else if (i == 2) {
                            outlineOffset.X = -3f;
                            outlineOffset.Y = 3f;
                        } else if (i == 3) {
                            outlineOffset.X = -3f;
                            outlineOffset.Y = -3f;
                        }
                        Vector2 position = drawLocation + outlineOffset;
                        spriteBatch.Draw(texture, position, null, this.m_outlineColor, -this.Angle, origin, this.Scale, SpriteEffects.None, 0f);
                    }
                }
                // The drawn scale combines Scale and ScaleModifier. A pulse then multiplies it by
                // the flasher's current value between PulseMin and PulseMax.
                float scale = this.Scale * this.ScaleModifier;
                if (this.Pulse) {
                    scale *= GUIFlasher.getCurrentValue(this.PulseMin, this.PulseMax, this.PulseSpeed);
                }
                DrawManager.Drawable item;
                // The drawable comes from DrawManager, and every field it needs is filled in
                // before DrawManager.Draw.
                DrawManager.getDrawable(out item);
                item.Texture = texture;
                item.Location = drawLocation;
                item.Origin = origin;
                item.Color = color;
                item.Scale = scale;
                // Stretch is applied per axis on ScaleVector after Scale has been assigned.
                item.ScaleVector.X *= this.StretchX;
                item.ScaleVector.Y *= this.StretchY;
                // The angle is negated, just as for the outline copies, so both rotate the same
                // way.
                item.Rotation = -this.Angle;
                item.SourceRectangle = this.m_sourceRectangle;
                item.SpriteEffect = this.SpriteEffects;
                item.Flasher = this.m_flasher;
                DrawManager.Draw(spriteBatch, ref item);
            }
        }

        /// <summary>
        /// Images do nothing when clicked or hovered.
        /// </summary>
        public override void onClicked(PlayerIndex playerIndex) {
        }

        public override void onMouseOver() {
        }

        public void setAngle(double angle) {
            this.Angle = (float)angle;
        }

        public void setColor(Color color) {
            this.m_color = color;
        }

        /// <summary>
        /// Saturation is applied once, when the colour is set, not at every draw.
        /// </summary>
        public void setColor(Color color, float saturation) {
            this.m_color = Functions.saturateColor(color, saturation);
        }

        /// <summary>
        /// Setting an outline colour also turns the outline on; hideOutline turns it off but keeps
        /// the colour.
        /// </summary>
        public void setOutlineColor(Color color) {
            this.m_outlineColor = color;
            this.m_drawOutline = true;
        }

        public void hideOutline() {
            this.m_drawOutline = false;
        }

        public void setTexture(string textureName) {
            // A null name is ignored and leaves the current textures unchanged.
            if (textureName != null) {
                this.NormalTexture = AssetManager.getTexture(textureName);
                this.m_selectedTexture = this.NormalTexture;
            }
        }

        public void setWidthFraction(float fraction) {
            // The crop is computed from the current texture, so call this after the texture is
            // set. Example: a 200x64 texture with fraction 0.25 gives a rectangle (0,0,50,64).
            this.m_sourceRectangle = new System.Nullable<Rectangle>(new Rectangle(0, 0, (int)(fraction * this.NormalTexture.Width), this.NormalTexture.Height));
        }

        public void setTexture(TextureHandle texture) {
            this.NormalTexture = texture;
            this.m_selectedTexture = texture;
        }

        public void setHotTexture(string textureName) {
            if (textureName != null) {
                // Same as setTexture(string), but the texture comes from
                // AssetManager.getHotTexture.
                this.NormalTexture = AssetManager.getHotTexture(textureName);
                this.m_selectedTexture = this.NormalTexture;
            }
        }

        public TextureHandle NormalTexture { get; protected set; }

        public SpriteEffects SpriteEffects { get; set; }

        public float LastDrawStartTime { get; protected set; }

        public float StretchX { get; set; }

        public float StretchY { get; set; }
    }
}
