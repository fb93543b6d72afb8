/*
 * Draws a button as a single texture, choosing between the normal and selected textures and a tint
 * based on whether the button is usable and whether the cursor is over it. The button's command is
 * built from the string passed to the constructor.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Input;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
    public class GUIComponentButtonBuild : GUIComponentButton
    {
        /*======================================================================
		|| Constructor
		======================================================================*/
        public GUIComponentButtonBuild(Vector2 location, String commandType) : base(location)
        {
            m_command = new ComponentCommand(commandType);
            m_location = location;
            m_useable = true;
        }

        //=======================================================================================================
        public override void    Draw(SpriteBatch spriteBatch)
        {
            // Nothing at all is drawn while m_text is null, even though this Draw never renders
            // the text itself.
            if(null == m_text)
            {
                return;
            }

            Color color         = m_buttonColor;
            TextureHandle tex   = m_normalTexture;
            // Precedence matters here: an unusable button gets gray with the selected texture even
            // while hovered, and a flasher color, when present, overrides either tint but leaves
            // the chosen texture in place.
            if(!m_useable)
            {
                color   = Color.Gray;
                tex     = m_selectedTexture;
            }
            else if(this.isUnderCursor())
            {
                tex     = m_selectedTexture;
                color   = Color.Yellow;
            }

            if (m_flasher != null)
                color = m_flasher.getCurrentColor();

            spriteBatch.Draw(tex, m_location, color);
        }



    }// End of class GUIComponentButtonBuild
}// End of namespace FENRELIX.Code.GUI
