using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    public class GUIComponentImageStack : GUIComponentImage
    {
        #region Properties
        public int NumImages { get; set; }
        public Direction StackDirection { get; set; }
        public float Spacing { get; set; }
        public int ColorSplitIndex { get; set; }
        public Color SecondColor { get; set; }
        public int ImagesPerRow { get; set; }
        public float RowHeight { get; set; }
        public TextureHandle SplitIndexUnderlay { get; set; }
        #endregion

        public GUIComponentImageStack(Vector2 location)
            : base(location)
        {
            Spacing = 20.0f;
            ColorSplitIndex = Int32.MaxValue;
            ImagesPerRow = Int32.MaxValue;
            RowHeight = 20;
        }

        #region Draw
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible)
                return; //if this is not visible, don't draw



            // This is only for images not texts and votebars
            if (NormalTexture.IsNull)
            {
                return; //don't draw anything if there's no image to draw
            }

            // The passed in location will be the center of the image
            Vector2 savedImageLocation = m_location;
            if (UseWorldLocation)
            {
                savedImageLocation = Functions.convertWorldToScreenLocation(ref m_location);
            }
            float xSave = savedImageLocation.X;

            if (m_justification == Justification.CENTER)
            {
                savedImageLocation.X -= this.getWidth() / 2.0f;
            }

            Color color = this.getFlashedColor(m_color);
            
            int numImagesThisRow = 0;

            for (int x = 0; x < NumImages; ++x)
            {
                if (x == ColorSplitIndex - 1)
                {
                    // If we are drawing the image that should be colored differently, make sure we handle textures
                    doDraw(spriteBatch, savedImageLocation, color, SplitIndexUnderlay);
                }

                //change the draw color if the index to change is at the split index
                if (x >= ColorSplitIndex)
                {
                    color = this.getFlashedColor(SecondColor);
                }

                doDraw(spriteBatch, savedImageLocation, color, NormalTexture);

                //adjust offsets
                if (StackDirection == Direction.Horizontal)
                {
                    savedImageLocation.X += Spacing * GUIConstants.getResolutionScale();
                }
                else
                {
                    savedImageLocation.Y -= Spacing * GUIConstants.getResolutionScale();
                }

                if (numImagesThisRow == ImagesPerRow - 1)
                {
                    // Drop to the next row and proceed
                    savedImageLocation.Y += -1.0f * (NormalTexture.Height + 4) * GUIConstants.getResolutionScale();

                    savedImageLocation.X = xSave;
                    numImagesThisRow = 0;
                }
                else
                {
                    numImagesThisRow++;
                }
            }
        }

        public float getWidth()
        {
            return (NumImages - 1) * Math.Abs(Spacing * GUIConstants.getResolutionScale());
        }
        #endregion

        #region Flashing
        public void simpleFlashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            if (m_simpleFlasher == null)
            {
                m_simpleFlasher = new GUIFlasher(color);
            }
            m_simpleFlasher.setDuration(seconds);
            m_simpleFlasher.setModulationRate(cyclesPerSecond / 30.0f);
        }

        /*
         * A simple flash is only used for certain effects such as quick blips of color
         * and does not affect the other animations that may be occuring on the component.
         */
        private Color getFlashedColor(Color color)
        {
            Color drawColor = color;
            if (m_simpleFlasher != null)
            {
                if (!m_simpleFlasher.hasExpired())
                {
                    drawColor = m_simpleFlasher.getCurrentColor();
                    drawColor = Functions.setOpacity(drawColor, color.A / 255.0f);
                }
            }

            return drawColor;
        }
        #endregion

        public override Rectangle getArea()
        {
            // The passed in location will be the center of the image
            Vector2 savedImageLocation = m_location;
            if (UseWorldLocation)
            {
                savedImageLocation = Functions.convertWorldToScreenLocation(ref m_location);
            }
            float xSave = savedImageLocation.X;

            if (m_justification == Justification.CENTER)
            {
                savedImageLocation.X -= this.getWidth() / 2.0f;
            }

            Rectangle area = new Rectangle((int)savedImageLocation.X, (int)savedImageLocation.Y, 1, 1);

            int numImagesThisRow = 0;

            for (int x = 0; x < NumImages; ++x)
            {
                Rectangle newRect = new Rectangle();
                newRect.Width = (int)(NormalTexture.Width * Scale);
                newRect.Height = (int)(NormalTexture.Height * Scale);

                Vector2 imageLocation = savedImageLocation - getOrigin() * Scale;
                newRect.Location = Functions.getPoint(imageLocation);
                area = Rectangle.Union(area, newRect);

                //adjust offsets
                if (StackDirection == Direction.Horizontal)
                {
                    savedImageLocation.X += Spacing * GUIConstants.getResolutionScale();
                }
                else
                {
                    savedImageLocation.Y -= Spacing * GUIConstants.getResolutionScale();
                }

                if (numImagesThisRow == ImagesPerRow - 1)
                {
                    // Drop to the next row and proceed
                    savedImageLocation.Y += -1.0f * (NormalTexture.Height + 4) * GUIConstants.getResolutionScale();

                    savedImageLocation.X = xSave;
                    numImagesThisRow = 0;
                }
                else
                {
                    numImagesThisRow++;
                }
            }

            return area;
        }

        #region Nested Types
        public enum Direction
        {
            Horizontal,
            Vertical
        }
        #endregion
    }
}
