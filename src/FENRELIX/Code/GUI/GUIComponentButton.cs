/*
 * Implements a clickable menu button that draws a normal texture, an optional selection texture, a
 * text label and an optional cost label. Draw works out each frame whether the button counts as
 * selected (selectable, forced or under the cursor, and a selection texture is present), then
 * draws underlay, button texture and overlay in that order before the label. getOrigin sets each
 * texture's draw origin from the justification and, for centred buttons, also places the cost
 * label left of the texture. Clicks, the hotkey and the assigned gamepad button all go through
 * onClicked, which only acts while the button is useable. getArea and contains give the hit box,
 * sized from a custom size or a texture and scaled by Scale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class GUIComponentButton : GUIComponent
    {
        #region Members
        /// <summary>
        /// Label shared by Draw and the text setters; Draw overwrites its location, colour, opacity
        /// and scale modifier every frame.
        /// </summary>
        protected GUIComponentText m_text;
        /// <summary>
        /// Right-justified price label; getOrigin moves it for centred buttons and Draw colours it
        /// against the player's money.
        /// </summary>
        private GUIComponentText m_costText;
        protected int m_cost;
        public bool m_displayCost;
        /// <summary>
        /// Either texture may be TextureHandle.NULL; Draw, getArea and contains test IsNull before
        /// using them.
        /// </summary>
        protected TextureHandle m_normalTexture;
        protected TextureHandle m_selectedTexture;
        /// <summary>
        /// Set by forceSelected; counts as if the cursor were over the button, but Draw still
        /// requires isSelectable and a selection texture.
        /// </summary>
        protected bool m_forceSelected;
        private Keys m_hotkey;
        /// <summary>
        /// Becomes true only through setGamepadButton, so onButtonPress ignores the default button
        /// until one is assigned.
        /// </summary>
        private bool m_hasGamepadButton;

        private float m_moveSpeed;

        private string m_pressSoundName;
        #endregion

        #region Properties
        public Color SelectedColor { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color UnuseableColor { get; set; }
        /// <summary>
        /// Zero or less leaves the label at normal size when selected; Draw only applies values
        /// above zero.
        /// </summary>
        public float SelectedTextScale { get; set; }
        public bool FadeSelectionTexture { get; set; }
        public bool AlwaysUpperCase { get; set; }
        #endregion

        #region Protected Members
        protected bool m_displayText = true;
        protected Vector2 m_textOffset = Vector2.Zero;
        /// <summary>
        /// This is the colour Draw gives the label each frame, so the default black wins over the
        /// white set on m_text in the constructor unless setTextColor is called.
        /// </summary>
        protected Color m_textColor = Color.Black;
        protected Color m_buttonColor = Color.White;
        #endregion

        #region Private Members
        private Buttons m_gamepadButton = Buttons.A;
        private Vector2 m_goalLocation = Vector2.Zero;
        /// <summary>
        /// REPLACE swaps the button texture, UNDERLAY draws the selection texture beneath it,
        /// OVERLAY draws it above.
        /// </summary>
        private SelectionTextureType m_selectionTextureType = SelectionTextureType.OVERLAY;
        /// <summary>
        /// Scaled along with the button in modifyScale, but not in setScale.
        /// </summary>
        private Vector2 m_selectionTextureOffset = Vector2.Zero;

        // Whether or not you can land on a selection
        private bool m_selectable = true;
        #endregion

        public GUIComponentButton(Vector2 location)
            : base(location)
        {
            SelectedColor = Color.White;
            UnuseableColor = Color.White;
            // Transparent means no selected text colour; Draw only switches colour when this
            // differs from Transparent.
            SelectedTextColor = Color.Transparent;

            setNormalTexture(null);
            // Buttons start with no normal texture and the highlight drawn beneath them, so a
            // fresh button is mostly text plus its highlight when selected.
            setSelectedTexture("GUI\\Text_Highlight_03", SelectionTextureType.UNDERLAY, new Vector2(0.0f, -0.0f));

            m_costText = new GUIComponentText(location);
            m_costText.setJustification(Justification.RIGHT);
            m_costText.centerVertically();
            m_costText.setFont(Fonts.BUTTON);

            // Set after the cost label is built, so only the main label takes the centred
            // justification.
            m_justification = Justification.CENTER;
            m_text = new GUIComponentText(m_location);
            m_text.setJustification(m_justification);
            m_text.centerVertically();
            m_text.setTextColor(Color.White);
            m_text.setFont(Fonts.BUTTON);

            m_pressSoundName = "MenuConfirmHammer";

            FadeSelectionTexture = true;
        }

        public override void clear()
        {
            m_text.clear();
        }

        public void setText(string text)
        {
            m_text.setText(text);
        }

        public void setColor(Color color)
        {
            m_buttonColor = color;
        }
        /// <summary>
        /// Keeps the colour for Draw as well as pushing it to the label, because Draw reapplies
        /// m_textColor every frame and a colour set only on the label would be lost.
        /// </summary>
        public void setTextColor(Color color)
        {
            m_textColor = color;
            m_text.setTextColor(color);
        }

        public void toUpper()
        {
            m_text.toUpper();
        }

        public void toUpperAlways()
        {
            m_text.toUpperAlways();
        }

        public void setTextOutlineColor(Color color)
        {
            m_text.setOutlineColor(color);
        }
        /// <summary>
        /// Updates the button and its label but not the cost label, which stays right-justified.
        /// </summary>
        public override void setJustification(Justification justification)
        {
            base.setJustification(justification);
            m_text.setJustification(justification);
        }

        public void setTextJustification(Justification justification)
        {
            m_text.setJustification(justification);
        }

        public void setTextOffset(float x, float y)
        {
            m_textOffset = new Vector2(x, y);
        }

        public void setFont(string fontName)
        {
            m_text.setFont(fontName);
        }

        public string getText()
        {
            return m_text.getText();
        }

        public void setDisplayText(bool displayText)
        {
            m_displayText = displayText;
        }

        /// <summary>
        /// A null name clears the texture instead of looking one up.
        /// </summary>
        public void setNormalTexture(string textureName)
        {
            if (textureName == null)
            {
                m_normalTexture = TextureHandle.NULL;
                return;
            }

            m_normalTexture = AssetManager.getTexture(textureName);
        }
        /// <summary>
        /// Same as setNormalTexture but loads through AssetManager.getHotTexture.
        /// </summary>
        public void setNormalHotTexture(string textureName)
        {
            if (textureName == null)
            {
                m_normalTexture = TextureHandle.NULL;
                return;
            }

            m_normalTexture = AssetManager.getHotTexture(textureName);
        }

        public override void setScale(float scale)
        {
            base.setScale(scale);
            m_text.setScale(scale);
            m_costText.setScale(scale);
        }

        /// <summary>
        /// Unlike setScale, this also scales the text and selection offsets, so repeated calls
        /// compound: an offset of (10, 0) becomes (15, 0) after a 1.5 modifier and (22.5, 0) after
        /// another.
        /// </summary>
        public override void modifyScale(float modifier)
        {
            base.modifyScale(modifier);
            m_text.modifyScale(modifier);
            m_textOffset = Vector2.Multiply(m_textOffset, modifier);
            m_costText.modifyScale(modifier);
            m_selectionTextureOffset = Vector2.Multiply(m_selectionTextureOffset, modifier);
        }

        public void setTextScale(float scale)
        {
            m_text.setScale(scale);
        }

        public void setSelectedTexture(string textureName)
        {
            setSelectedTexture(textureName, SelectionTextureType.REPLACE);
        }

        public void setSelectedTexture(string textureName, SelectionTextureType selectionTextureType)
        {
            setSelectedTexture(textureName, selectionTextureType, Vector2.Zero);
        }

        /// <summary>
        /// A null name clears the selection texture but leaves the previous type and offset in
        /// place; otherwise all three are replaced together.
        /// </summary>
        public void setSelectedTexture(string textureName, SelectionTextureType selectionTextureType, Vector2 offset)
        {
            if (textureName == null)
            {
                m_selectedTexture = TextureHandle.NULL;
                return;
            }

            m_selectedTexture = AssetManager.getTexture(textureName);
            m_selectionTextureType = selectionTextureType;
            m_selectionTextureOffset = offset;
        }

        public void forceSelected()
        {
            m_forceSelected = true;
        }

        public void unforceSelected()
        {
            m_forceSelected = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible)
                return; //if this is not visible, don't draw

            Color color = m_buttonColor;
            TextureHandle texture = m_normalTexture;

            // Determine coloration and texture
            bool isSelected = this.isSelectable() && (m_forceSelected || isUnderCursor()) && !m_selectedTexture.IsNull;
            if (isSelected && m_selectionTextureType == SelectionTextureType.REPLACE)
            {
                texture = m_selectedTexture;
            }

            if (isSelected)
            {
                color = SelectedColor;
            }

            // Checked after the selection colour so an unusable button always shows
            // UnuseableColor.
            if (!m_useable)
            {
                color = UnuseableColor;
            }

            Color drawColor = color;
            Color selectionColor = color;
            // The button texture always fades with FadeOpacity; the selection texture fades only
            // when FadeSelectionTexture is set, otherwise it keeps full opacity.
            if (FadeOpacity < 1.0f)
            {
                drawColor = Functions.setOpacity(color, FadeOpacity);
                if (FadeSelectionTexture)
                {
                    selectionColor = Functions.setOpacity(color, FadeOpacity);
                }
            }

            // Pulse multiplies the scale by the flasher's current value between PulseMin and
            // PulseMax; for example Scale 1, ScaleModifier 1 and a value of 1.1 draw at 1.1.
            float scaleModifier = Scale * ScaleModifier;
            if (Pulse)
            {
                scaleModifier *= GUIFlasher.getCurrentValue(PulseMin, PulseMax, PulseSpeed);
            }

            // One drawable is reused for every layer; Color, Location, Texture and Origin are
            // reset before each draw so layers don't leak into each other.
            DrawManager.Drawable d;
            DrawManager.getDrawable(out d);
            d.Color = color;
            d.Scale = scaleModifier;
            d.Flasher = m_flasher;

            // Draw the selection
            if (isSelected && m_selectionTextureType == SelectionTextureType.UNDERLAY)
            {
                d.Color = selectionColor;
                d.Location = m_location + m_selectionTextureOffset;
                d.Texture = m_selectedTexture;
                d.Origin = getOrigin(d.Texture);
                DrawManager.Draw(spriteBatch, ref d);
            }

            // Draw the button
            if (!texture.IsNull)
            {
                d.Color = drawColor;
                d.Location = m_location;
                d.Texture = texture;
                d.Origin = getOrigin(d.Texture);
                DrawManager.Draw(spriteBatch, ref d);
            }

            // Draw the overlay
            if (isSelected && m_selectionTextureType == SelectionTextureType.OVERLAY)
            {
                d.Color = selectionColor;
                d.Location = m_location + m_selectionTextureOffset;
                d.Texture = m_selectedTexture;
                d.Origin = getOrigin(d.Texture);
                DrawManager.Draw(spriteBatch, ref d);
            }

            // The label's scale uses ScaleModifier and the selected scale only, so it does not
            // follow the Pulse effect.
            if (m_displayText)
            {
                // Draw the text
                if (m_text != null)
                {
                    Color textColor = m_textColor;
                    float textScaleModifier = 1.0f;
                    // Selected text colour and size apply only while useable; since isSelected
                    // already needs a useable button, this only repeats that rule.
                    if (isSelected && m_useable)
                    {
                        if (SelectedTextColor != Color.Transparent)
                            textColor = SelectedTextColor;
                        if (SelectedTextScale > 0.0f)
                            textScaleModifier = SelectedTextScale;
                    }

                    m_text.FadeOpacity = FadeOpacity;
                    Vector2 textLocation = Vector2.Add(m_location, m_textOffset);
                    m_text.setLocation(textLocation);
                    m_text.setTextColor(textColor);
                    m_text.ScaleModifier = ScaleModifier * textScaleModifier;
                    m_text.Draw(spriteBatch);
                }

                if (m_displayCost)
                {
                    Color costColor = GUIConstants.MONEY_COLOR;
                    // The price turns to the insufficient colour as soon as it exceeds the
                    // player's money; an equal amount still shows the normal colour.
                    if (m_cost > ProgressHelper.getMoney())
                    {
                        costColor = GUIConstants.INSUFFICIENT_MONEY_COLOR;
                    }
                    m_costText.setTextColor(costColor);
                    m_costText.Draw(spriteBatch);
                }
            }
        }

        /// <summary>
        /// The origin is always vertically centred; horizontally it is the centre for CENTER, the
        /// right edge for RIGHT and the left edge otherwise. For CENTER it also places the cost
        /// label 8 pixels left of the texture's left edge, so for a 200-wide texture at X 500 the
        /// cost sits at X 392. Without a drawn texture the cost label keeps its previous location.
        /// </summary>
        private Vector2 getOrigin(TextureHandle texture)
        {
            Vector2 origin = Vector2.Zero;
            origin.Y = (texture.Height / 2.0f);
            if (m_justification == Justification.CENTER)
            {
                origin.X = (texture.Width / 2.0f);

                Vector2 costLocation = m_location;
                costLocation.X -= ((texture.Width / 2.0f) + 8);
                m_costText.setLocation(costLocation);
            }
            else if (m_justification == Justification.RIGHT)
            {
                origin.X = texture.Width;
            }

            return origin;
        }

        public override void onMouseOver()
        {
            //don't need to do anything
        }

        /// <summary>
        /// Does nothing while unusable, including the sound; otherwise it flags the command, raises
        /// OnActivated and plays the press sound, in that order.
        /// </summary>
        public override void onClicked(PlayerIndex playerIndex)
        {
            if (m_useable)
            {
                if (m_command != null)
                {
                    m_command.Activated = true;
                }

                if (OnActivated != null)
                {
                    OnActivated();
                }

                AudioManager.PlayCue(m_pressSoundName);
            }
        }

        /// <summary>
        /// Routes a fresh press of the hotkey through onClicked, so the same useable check and
        /// sound apply.
        /// </summary>
        public override void onKeyPress(InputHandler input)
        {
            if (input.wasKeyPressed(m_hotkey))
            {
                onClicked(input.getPlayerIndex());
            }
        }

        public override void onButtonPress(InputHandler input)
        {
            if (m_hasGamepadButton && input.wasButtonPressed(m_gamepadButton))
            {
                onClicked(input.getPlayerIndex());
            }
        }

        public void setPressSound(string name)
        {
            m_pressSoundName = name;
        }

        public void moveToLocation(Vector2 location, float speed)
        {
            m_goalLocation = location;
            m_moveSpeed = speed;
        }

        /// <summary>
        /// With both textures null the area would be empty, so this returns false straight away.
        /// </summary>
        public override bool contains(Vector2 location)
        {
            // Only allow clicking on selected texts' bounds if there is no normal texture. This is used by our tabs
            if (m_normalTexture.IsNull && m_selectedTexture.IsNull)
            {
                return false;
            }

            return getArea().Contains(new Point((int)location.X, (int)location.Y));
        }

        /// <summary>
        /// With the mouse enabled a non-zero custom width or height takes priority, otherwise the
        /// normal texture is used and the selection texture as a fallback. Size is multiplied by
        /// Scale only. Centred buttons are centred on m_location: 100 wide at Scale 1.5 and X 400
        /// gives width 150 and X 325. Other justifications place the top-left corner at m_location.
        /// </summary>
        public override Rectangle getArea()
        {
            Rectangle area = Rectangle.Empty;
            if (ConfigOptions.UseMouse)
            {
                if (CustomWidth != 0 || CustomHeight !=0)
                {
                    area.Width = CustomWidth;
                    area.Height = CustomHeight;
                }
                else
                {
                    TextureHandle texture = m_normalTexture;
                    if (texture.IsNull)
                    {
                        texture = m_selectedTexture;
                    }
                    area.Width = texture.Width;
                    area.Height = texture.Height;
                }
            }
            else
            {
                TextureHandle texture = m_normalTexture;
                if (texture.IsNull)
                {
                    texture = m_selectedTexture;
                }
                area.Width = texture.Width;
                area.Height = texture.Height;
            }
            area.Width = (int)(area.Width * Scale);
            area.Height = (int)(area.Height * Scale);
            if (m_justification == Justification.CENTER)
            {
                area.X = (int)(m_location.X - (area.Width / 2.0f));
                area.Y = (int)(m_location.Y - (area.Height / 2.0f));
            }
            else
            {
                area.X = (int)m_location.X;
                area.Y = (int)m_location.Y;
            }

            return area;
        }

        public void setHotkey(Keys hotkey)
        {
            m_hotkey = hotkey;
        }

        /// <summary>
        /// Assigning a button also turns on gamepad handling; nothing here turns it off.
        /// </summary>
        public void setGamepadButton(Buttons button)
        {
            m_hasGamepadButton = true;
            m_gamepadButton = button;
        }

        public void setUseable(bool useable)
        {
            m_useable = useable;
        }

        /// <summary>
        /// Clears the label before appending the number so repeated calls don't concatenate prices,
        /// and turns the cost display on.
        /// </summary>
        public void setCost(int cost)
        {
            m_displayCost = true;
            m_cost = cost;
            m_costText.setText("");
            m_costText.addNumber(cost);
        }

        public void clearCost()
        {
            m_displayCost = false;
        }

        /// <summary>
        /// In game, an open menu under the cursor stops the button counting as hovered.
        /// </summary>
        public override bool isUnderCursor()
        {
            if (m_inGame && Cursor.isInMenu())
            {
                return false;
            }

            return base.isUnderCursor();
        }

        /// <summary>
        /// Usability takes priority: an unusable button is never selectable, whatever m_selectable
        /// holds.
        /// </summary>
        public override bool isSelectable()
        {
            if (m_useable == false)
            {
                return false;
            }

            return m_selectable;
        }

        public void setUnselectable()
        {
            m_selectable = false;
        }

        #region Nested Types
        public enum SelectionTextureType
        {
            REPLACE,
            OVERLAY,
            UNDERLAY,
        }
        #endregion
    }
}
