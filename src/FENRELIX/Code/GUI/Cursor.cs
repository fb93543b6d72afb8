/*
 * Keeps one player's pointer location, answers hit tests against it, and draws it. A static flag
 * shared by every cursor says whether menus or the world are showing, and it picks the texture in
 * Draw and whether DrawDecal draws at all. checkType rereads ConfigOptions.UseMouse; the
 * constructor, reset and the input handler's per-frame update call it, so a change of control
 * scheme shows on the next frame. flashForDuration tints the drawn cursor through a GUIFlasher
 * until it expires, after which it is drawn white again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    // One player's pointer. With the mouse it follows the mouse and is drawn: an arrow over menus,
    // a reticle over a decal in the world. With a gamepad it is not drawn; the menus place it on
    // their selected component, so a press of A is a click there.
    public class Cursor
    {
        private enum Type
        {
            MOUSE,
            GAMEPAD,
        }

        private const string MENU_TEXTURE = "GUI\\Cursor";
        private const string WORLD_TEXTURE = "GUI\\HUD\\Cursor";
        private const string DECAL_TEXTURE = "GUI\\HUD\\Cursor_Decal";
        /// <summary>
        /// isOver compares squared distances, so a point is over the cursor only when strictly
        /// closer than 16: offsets of 10 and 12 give 100 + 144 = 244, under 256, so it counts.
        /// </summary>
        private const float OVER_DISTANCE = 16f;

        /// <summary>
        /// Static and starting true, so all cursors switch together and a new cursor begins in menu
        /// mode.
        /// </summary>
        private static bool s_inMenu = true;

        private PlayerIndex m_playerIndex;
        private Vector2 m_location;
        private Type m_type;
        private GUIFlasher m_flasher;

        public Cursor(PlayerIndex playerIndex)
        {
            m_playerIndex = playerIndex;
            checkType();
        }

        public static void setInMenu()
        {
            s_inMenu = true;
        }

        public static void setInWorld()
        {
            s_inMenu = false;
        }

        public static bool isInMenu()
        {
            return s_inMenu;
        }

        public void checkType()
        {
            m_type = ConfigOptions.UseMouse ? Type.MOUSE : Type.GAMEPAD;
        }

        public void reset()
        {
            m_location = Vector2.Zero;
            m_flasher = null;
            checkType();
        }

        public PlayerIndex getPlayerIndex()
        {
            return m_playerIndex;
        }

        public Vector2 getLocation()
        {
            return m_location;
        }

        public void setLocation(Vector2 location)
        {
            m_location = location;
        }

        public bool isOver(Vector2 location)
        {
            return Vector2.DistanceSquared(m_location, location) < OVER_DISTANCE * OVER_DISTANCE;
        }

        public bool isTouchingScreenArea(Rectangle area)
        {
            return area.Contains(m_location);
        }

        public bool isTouchingWorldArea(Rectangle area)
        {
            // World areas are tested against the cursor's screen location converted to world
            // coordinates; screen areas use it unconverted.
            return area.Contains(Functions.convertScreenToWorldLocation(m_location));
        }

        public void flashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            m_flasher = new GUIFlasher(color);
            m_flasher.setDuration(seconds);
            // The rate passed on is cyclesPerSecond / 30, so 3 cycles per second gives 0.1.
            m_flasher.setModulationRate(cyclesPerSecond / 30.0f);
        }

        private Color getColor()
        {
            // Once the flasher expires the colour falls back to white even though m_flasher stays
            // set; only reset or a new flash replaces it.
            if (m_flasher != null && !m_flasher.hasExpired())
            {
                return m_flasher.getCurrentColor();
            }

            return Color.White;
        }

        public void DrawDecal(SpriteBatch spriteBatch)
        {
            // The decal appears only for a mouse cursor while the world is showing.
            if (m_type != Type.MOUSE || s_inMenu)
            {
                return;
            }

            TextureHandle decal = AssetManager.getTexture(DECAL_TEXTURE);
            spriteBatch.Draw(decal, m_location, null, getColor(), 0f, decal.getCenter(), GUIConstants.getResolutionScale(), SpriteEffects.None, 0f);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (m_type != Type.MOUSE)
            {
                return;
            }

            if (s_inMenu)
            {
                TextureHandle arrow = AssetManager.getTexture(MENU_TEXTURE);
                // The arrow is drawn with a zero origin so its top-left corner sits on the
                // location, while the reticle is centred on it.
                spriteBatch.Draw(arrow, m_location, null, getColor(), 0f, Vector2.Zero, GUIConstants.getResolutionScale(), SpriteEffects.None, 0f);
            }
            else
            {
                TextureHandle reticle = AssetManager.getTexture(WORLD_TEXTURE);
                spriteBatch.Draw(reticle, m_location, null, getColor(), 0f, reticle.getCenter(), GUIConstants.getResolutionScale(), SpriteEffects.None, 0f);
            }
        }
    }
}
