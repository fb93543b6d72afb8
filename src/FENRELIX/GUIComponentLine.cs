/*
 * Draws a straight GUI line between two stored endpoints. It is drawn either as one stretched
 * blank quad or as a row of width-sized squares or textured stamps that can be split into dashes.
 * Draw takes the stretched path only when no texture is set and the dash length is not positive.
 * Both paths can convert the endpoints from world to screen. When DrawTime is positive, both grow
 * the line from the start toward the end over that many units of elapsed time, counted from the
 * last frame it was hidden. Moving the component shifts both endpoints by the same offset, and
 * createLine builds a two-vertex buffer for a Shape.
 */
namespace FENRELIX {
    using Code.GUI;
    using FENRELIX.Rendering;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Runtime.CompilerServices;

    public class GUIComponentLine : GUIComponent {
        private Color m_color;
        private int m_dashLength;
        /// <summary>
        /// Written by both draw paths whenever the line is hidden; the grow-in animation measures
        /// its progress from this time.
        /// </summary>
        private float m_lastDrawStarTime;
        private double m_length;
        private Vector2 m_start;
        private Vector2 m_end;
        private TextureHandle m_texture;
        private int m_width;

        public GUIComponentLine(Vector2 start, Vector2 end)
            : base(Vector2.Zero) {
            // The component's own location stays at zero here; only the endpoints carry position.
            this.m_start = Vector2.Zero;
            this.m_end = Vector2.Zero;
            this.m_color = Color.White;
            this.m_width = 1;
            this.setVertices(start, end);
        }

        public GUIComponentLine(Vector2 location) : base(location) {
            this.m_start = Vector2.Zero;
            this.m_end = Vector2.Zero;
            this.m_color = Color.White;
            this.m_width = 1;
            // The endpoints stay at zero until setVertices or setWorldVertices is called.
            this.m_location = location;
        }

        private void DrawDashed(SpriteBatch spriteBatch) {
            if (!this.m_isVisible) {
                this.m_lastDrawStarTime = World.getElapsedTime();
                return;
            }
            Vector2 pointA = this.m_start;
            Vector2 pointB = this.m_end;
            if (this.UseWorldLocation) {
                pointA = Functions.convertWorldToScreenLocation(ref pointA);
                pointB = Functions.convertWorldToScreenLocation(ref pointB);
            }
            if (this.DrawTime > 0f) {
                // Progress is the fraction of DrawTime that has passed. Example: DrawTime 2 and 1
                // unit since the last hidden frame give 0.5, so the end point sits halfway along
                // the line.
                float amount = (World.getElapsedTime() - this.m_lastDrawStarTime) / this.DrawTime;
                amount = MathHelper.Clamp(amount, 0f, 1f);
                pointB = Vector2.Lerp(pointA, pointB, amount);
            }
            double angle = Functions.getAngle(pointA, pointB);
            double length = Functions.distance(pointA, pointB);
            bool dashOn = true;
            int stepIndex = 0;
            // The step is computed once from the angle and m_width by Functions.shift, then added
            // after each iteration.
            Vector2 step = Functions.shift(Vector2.Zero, angle, this.m_width);
            Vector2 location = pointA;
            // This rectangle is reused for every square; only its X and Y change inside the loop.
            Rectangle destinationRectangle = new Rectangle((int)location.X, (int)location.Y, this.m_width, this.m_width);
            Vector2 origin = Functions.getOrigin(destinationRectangle);
            double lengthSqrd = Functions.sqr(length);
            // Squared distances are compared, so no square root is needed. Reaching a point
            // outside the camera ends the whole remaining line, not just that segment.
            while ((Functions.distanceSqrd(pointA, location) < lengthSqrd) && !this.isOffCamera(location)) {
                // dashOn starts true and flips at step 0, so the first dash is off. With a dash
                // length of 3, steps 0–2 are off, 3–5 on and 6–8 off. A length of 0 never flips,
                // so every step is drawn.
                if ((this.m_dashLength > 0) && (stepIndex % this.m_dashLength) == 0) {
                    dashOn = !dashOn;
                }
                if (dashOn) {
                    // Blank squares are drawn axis-aligned around their centre. A texture is
                    // instead rotated to the line angle and centred on each step point.
                    if (this.m_texture.IsNull) {
                        destinationRectangle.X = (int)location.X;
                        destinationRectangle.Y = (int)location.Y;
                        spriteBatch.Draw(AssetManager.getBlankTexture(), destinationRectangle, null, this.m_color, 0f, origin, SpriteEffects.None, 1f);
                    } else {
                        spriteBatch.Draw(this.m_texture, location, null, this.m_color, (float)-angle, Functions.getCenter(this.m_texture), 1f, SpriteEffects.None, 1f);
                    }
                }
                location = Vector2.Add(location, step);
                stepIndex++;
            }
        }

        private void DrawStretched(SpriteBatch spriteBatch) {
            if (!this.m_isVisible) {
                this.m_lastDrawStarTime = World.getElapsedTime();
                return;
            }
            Vector2 start = this.m_start;
            Vector2 dest = this.m_end;
            if (this.UseWorldLocation) {
                start = Functions.convertWorldToScreenLocation(ref start);
                dest = Functions.convertWorldToScreenLocation(ref dest);
            }
            if (this.DrawTime > 0f) {
                float amount = (World.getElapsedTime() - this.m_lastDrawStarTime) / this.DrawTime;
                amount = MathHelper.Clamp(amount, 0f, 1f);
                dest = Vector2.Lerp(start, dest, amount);
            }
            double angle = Functions.getAngle(start, dest);
            double length = Functions.distance(start, dest);
            // The quad is length by width, with the length truncated to whole pixels.
            Rectangle destinationRectangle = new Rectangle((int)start.X, (int)start.Y, (int)length, this.m_width);
            // With this origin and rotation -angle, the quad pivots at its start point, so the
            // line runs from start toward dest.
            Vector2 origin = new Vector2(0f, this.m_width / 2f);
            spriteBatch.Draw(AssetManager.getBlankTexture(), destinationRectangle, null, this.m_color, (float)-angle, origin, SpriteEffects.None, 1f);
        }

        /// <summary>
        /// Uses the stored endpoints as they are, with no world conversion and no DrawTime growth.
        /// The buffer is created on the graphics device from ShapeDisplayManager.
        /// </summary>
        public Shape createLine() {
            VertexPositionColor[] data = new VertexPositionColor[] {
                new VertexPositionColor(new Vector3(this.m_start.X, this.m_start.Y, 0f), this.m_color),
                new VertexPositionColor(new Vector3(this.m_end.X, this.m_end.Y, 0f), this.m_color)
            };
            VertexBuffer vertices = new VertexBuffer(ShapeDisplayManager.getGraphicsDevice(), typeof(VertexPositionColor), 2, BufferUsage.WriteOnly);
            vertices.SetData<VertexPositionColor>(data);
            bool createOutline = false;
            return new Shape(vertices, 2, createOutline);
        }

        public override void Draw(SpriteBatch spriteBatch) {
            // Either a texture or a positive dash length sends drawing down the stepped path.
            if (this.m_texture.IsNull && (this.m_dashLength <= 0)) {
                this.DrawStretched(spriteBatch);
            } else {
                this.DrawDashed(spriteBatch);
            }
        }

        private bool isOffCamera(Vector2 location) {
            Point size = Camera.getSize();
            // Only points strictly outside [0, size] on either axis count as off camera; the edges
            // themselves are still on camera.
            return ((((location.X < 0f) || (location.Y < 0f)) || (location.X > size.X)) || (location.Y > size.Y));
        }

        public override void setLocation(Vector2 location) {
            // Moving by the delta keeps the line's shape. Example: going from (10,10) to (15,10)
            // adds 5 to the X of both endpoints.
            Vector2 offset = Vector2.Subtract(location, this.m_location);
            this.m_location = location;
            this.m_start += offset;
            this.m_end += offset;
        }

        /// <summary>
        /// The x and y arguments are not read. The base scaling runs on the start point, then on
        /// the end point, each result read back from m_location. Then the original location is
        /// restored and scaled itself.
        /// </summary>
        public override void setScaledLocation(float x, float y, GUIComponent.Flush flush) {
            Vector2 originalLocation = this.m_location;
            base.setScaledLocation(this.m_start.X, this.m_start.Y, flush);
            this.m_start = this.m_location;
            base.setScaledLocation(this.m_end.X, this.m_end.Y, flush);
            this.m_end = this.m_location;
            this.m_location = originalLocation;
            base.setScaledLocation(this.m_location.X, this.m_location.Y, flush);
        }

        public void setColor(Color color) {
            this.m_color = color;
        }

        public void setDashLength(int length) {
            this.m_dashLength = length;
        }

        public void setTexture(string textureName) {
            this.m_texture = AssetManager.getTexture(textureName);
        }

        public void setTexture(TextureHandle texture) {
            this.m_texture = texture;
        }

        public void setVertices(Vector2 start, Vector2 end) {
            this.m_start = start;
            this.m_end = end;
            // m_length is cached from the endpoints at the same time they are set.
            this.m_length = Functions.distance(start, end);
        }

        public void setWidth(int width) {
            this.m_width = width;
        }

        public void setWorldVertices(Vector2 start, Vector2 end) {
            // Conversion happens once, at call time, so the stored endpoints are screen
            // coordinates.
            this.setVertices(Functions.convertWorldToScreenLocation(ref start), Functions.convertWorldToScreenLocation(ref end));
        }

        public float DrawTime { get; set; }
    }
}
