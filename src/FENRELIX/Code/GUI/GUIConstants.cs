/*
 * Holds shared layout, color, bloom, animation and scroll values for the menu screens. It mixes
 * fixed native 1920x1080 values, ratios to a 1280x720 scaled space, and current-screen positions.
 * The current-screen positions start from a 1024x768 default and are all derived from SCREEN_WIDTH
 * and SCREEN_HEIGHT. resize overwrites those two and recomputes each derived position, and
 * getResolutionScale turns the current width into a factor relative to the native width.
 */
using Microsoft.Xna.Framework;
using System;

/// <summary>
/// Defines several colors, positions, etc. for use in the menu system
/// </summary>
namespace FENRELIX.Code.GUI
{
    using Rendering;
    public static class GUIConstants
    {
        public const int TITLE_OFFSET_FROM_TOP = 100;
        public const int EXIT_BUTTON_OFFSET_FROM_BOTTOM = 100;

        public const int NATIVE_SCREEN_WIDTH = 1920;
        public const int NATIVE_SCREEN_HEIGHT = 1080;
        //this is based on the unscaled resolution
        public const int NATIVE_CENTER_X = 960;
        public const int NATIVE_CENTER_Y = 540;
        public static Vector2 NATIVE_CENTER = new Vector2(NATIVE_CENTER_X, NATIVE_CENTER_Y);
        /// <summary>
        /// Inset by 7.5% of each dimension, giving a 1632 x 918 rectangle at (144, 81), so Right is
        /// 1776 and Bottom is 999; the start screen anchors its build string at that corner.
        /// </summary>
        public static Rectangle NATIVE_TITLE_SAFE_AREA = new Rectangle((int)Math.Floor(NATIVE_SCREEN_WIDTH * 0.075), (int)Math.Floor(NATIVE_SCREEN_HEIGHT * 0.075), (int)Math.Floor(NATIVE_SCREEN_WIDTH * 0.85), (int)Math.Floor(NATIVE_SCREEN_HEIGHT * 0.85));

        /// <summary>
        /// Both axes give 1.5 because 1920x1080 and 1280x720 share a 16:9 shape; the next field is
        /// the exact inverse, about 0.667.
        /// </summary>
        public static Vector2 NATIVE_TO_SCALED_RATIO = new Vector2(1920f / 1280f, 1080f / 720f);
        public static Vector2 SCALED_TO_NATIVE_RATIO = new Vector2(1280f / 1920f, 720f / 1080f);

        public const int SCALED_SCREEN_WIDTH = 1280;
        public const int SCALED_SCREEN_HEIGHT = 720;

        /// <summary>
        /// Mutable, unlike the native values. Static initializers run in declaration order, so the
        /// derived fields below must stay after these two or they would be computed from zero.
        /// </summary>
        public static int SCREEN_WIDTH = 1024;
        public static int SCREEN_HEIGHT = 768;
        public static int SCREEN_CENTER_X = SCREEN_WIDTH / 2;
        public static int SCREEN_CENTER_Y = SCREEN_HEIGHT / 2;
        /// <summary>
        /// With the 1024x768 default this is (512, about 333.9), a little above the vertical center
        /// because the height is divided by 2.3.
        /// </summary>
        public static Vector2 MENU_SCREEN_LOCATION = new Vector2(SCREEN_WIDTH / 2f, SCREEN_HEIGHT / 2.3f);

        public static Vector2 SCREEN_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_CENTER_Y);
        public static Vector2 SCREEN_LOWER_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_HEIGHT * 2.0f / 3.0f);

        /// <summary>
        /// Corner anchors sit 8% in from each edge; at 1024x768 the upper-left is (81.92, 61.44)
        /// and the lower-right is (942.08, 706.56).
        /// </summary>
        private const float MARGIN_RATIO = 0.08f;
        private const float INVERSE_MARGIN_RATIO = 1.0f - MARGIN_RATIO;

        public static Vector2 SCREEN_UL_CORNER = new Vector2(SCREEN_WIDTH * MARGIN_RATIO, SCREEN_HEIGHT * MARGIN_RATIO);
        public static Vector2 SCREEN_UR_CORNER = new Vector2(SCREEN_WIDTH * INVERSE_MARGIN_RATIO, SCREEN_HEIGHT * MARGIN_RATIO);
        public static Vector2 SCREEN_LL_CORNER = new Vector2(SCREEN_WIDTH * MARGIN_RATIO, SCREEN_HEIGHT * INVERSE_MARGIN_RATIO);
        public static Vector2 SCREEN_LR_CORNER = new Vector2(SCREEN_WIDTH * INVERSE_MARGIN_RATIO, SCREEN_HEIGHT * INVERSE_MARGIN_RATIO);
        public static Vector2 SCREEN_TOP_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_HEIGHT * MARGIN_RATIO);
        /// <summary>
        /// Height is fixed at 300 and the width scales it by MenuScreen.GOLDEN_RATIO; resize does
        /// not recompute it.
        /// </summary>
        public static Vector2 DIALOG_SIZE = new Vector2(300f * MenuScreen.GOLDEN_RATIO, 300f);

        public static Color MENU_TITLE_COLOR = Color.White;
        public static Color MENU_TITLE_OUTLINE_COLOR = Color.Black;
        public static Color MENU_TEXT_COLOR = Color.Black;
        public static Color UNSELECTED_TEXT_COLOR = new Color(90, 90, 90);
        /// <summary>
        /// Color is a struct, so this copies the gray once at type initialization; reassigning
        /// UNSELECTED_TEXT_COLOR later does not change it.
        /// </summary>
        public static Color DISABLED_TEXT_COLOR = UNSELECTED_TEXT_COLOR;
        public static Color SELECTED_TEXT_COLOR = Color.Black;
        public static Color BUTTON_TEXT_OUTLINE_COLOR = new Color(252, 237, 151);
        public static Color UI_TEXT_COLOR = Color.White;
        public static Color UI_TEXT_OUTLINE_COLOR = Color.Black;

        public static Color MENU_BORDER_COLOR = Color.White;
        public static Color MENU_BACKGROUND_COLOR = Color.Black;
        public static Color BACKGROUND_COLOR = Color.Black;

        public static Color INSUFFICIENT_MONEY_COLOR = Color.Red;
        public static Color ENERGY_COLOR = Color.Purple;

        public static Color STAT_NAME_COLOR = Color.White;
        public static Color STAT_VALUE_COLOR = Color.Lime;

        public static Color DIM_COLOR = new Color(0.15f, 0.15f, 0.15f);

        // character creation color constants
        public static Color MONEY_COLOR = Color.Green;
        public static Color MONEY_DIM_COLOR = new Color(0.65f, 0.65f, 0.65f, 0.5f);

        //character profiles
        public static Vector2 NARROW_MENU_SCREEN_SIZE = new Vector2(288, 480);

        //data loading
        public static Vector2 LARGE_MENU_SCREEN_SIZE = new Vector2(704, 480);

        //fullscreen dialog
        public static Vector2 FULL_SCREEN = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);

        //default values of bloom settings
        public static BloomSettings DefaultBloom = BloomSettings.PresetSettings[7];
        public static BloomSettings MenuBloom = BloomSettings.PresetSettings[6];

        public const int TEXT_SPACING = 18;

        public const int INFO_BOX_WIDTH = 330;
        /// <summary>
        /// Left edge that centers the 330-wide box: 512 - 165 = 347 at the default width.
        /// </summary>
        public static int INFO_BOX_LOCATION_X = SCREEN_CENTER_X - (INFO_BOX_WIDTH / 2);

        /// <summary>
        /// Per the inline notes, speed is in cycles per second and the two bounds are fractions of
        /// full alpha, so a flash swings between 25% and 65% opacity.
        /// </summary>
        public const float STANDARD_FLASH_SPEED = 1.0f; //cycles per second
        public const float STANDARD_FLASH_LOW = 0.25f; //one quarter of the full alpha value
        public const float STANDARD_FLASH_HIGH = 0.65f;

        public const float STANDARD_REFRACT_RATE = 0.1f;
        public const float STANDARD_REFRACT_AMOUNT = 1.0f;

        public const float SCROLL_SPEED = 600f; //pixels per second

        public const string DEFAULT_LOGO_IMAGE = "GUI\\Shell\\Logo_small";

        /// <summary>
        /// Forces a resize (without causing the graphics device to actually resize).
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void resize(int width, int height)
        {
            // Uses the same formulas and order as the initializers above, so a new derived field
            // must be added here too or it keeps its old size. DIALOG_SIZE and the native fields
            // are left alone, and the two menu sizes are reset to their fixed values. Example:
            // resize(1280, 720) gives center (640, 360), UL corner (102.4, 57.6) and
            // INFO_BOX_LOCATION_X 475.
            SCREEN_WIDTH = width;
            SCREEN_HEIGHT = height;
            SCREEN_CENTER_X = SCREEN_WIDTH / 2;
            SCREEN_CENTER_Y = SCREEN_HEIGHT / 2;
            MENU_SCREEN_LOCATION = new Vector2(SCREEN_WIDTH / 2f, SCREEN_HEIGHT / 2.3f);

            SCREEN_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_CENTER_Y);
            SCREEN_LOWER_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_HEIGHT * 2.0f / 3.0f);

            SCREEN_UL_CORNER = new Vector2(SCREEN_WIDTH * MARGIN_RATIO, SCREEN_HEIGHT * MARGIN_RATIO);
            SCREEN_UR_CORNER = new Vector2(SCREEN_WIDTH * INVERSE_MARGIN_RATIO, SCREEN_HEIGHT * MARGIN_RATIO);
            SCREEN_LL_CORNER = new Vector2(SCREEN_WIDTH * MARGIN_RATIO, SCREEN_HEIGHT * INVERSE_MARGIN_RATIO);
            SCREEN_LR_CORNER = new Vector2(SCREEN_WIDTH * INVERSE_MARGIN_RATIO, SCREEN_HEIGHT * INVERSE_MARGIN_RATIO);
            SCREEN_TOP_CENTER = new Vector2(SCREEN_CENTER_X, SCREEN_HEIGHT * MARGIN_RATIO);
            NARROW_MENU_SCREEN_SIZE = new Vector2(288, 480);
            LARGE_MENU_SCREEN_SIZE = new Vector2(704, 480);
            FULL_SCREEN = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
            INFO_BOX_LOCATION_X = SCREEN_CENTER_X - (INFO_BOX_WIDTH / 2);
        }

        /// <summary>
        /// Uses width only: 1280 gives about 0.667 and the default 1024 about 0.533. The float cast
        /// avoids integer division, which would give 0 for any width below 1920.
        /// </summary>
        public static float getResolutionScale()
        {
            return SCREEN_WIDTH / (float)NATIVE_SCREEN_WIDTH;
        }
    }
}
