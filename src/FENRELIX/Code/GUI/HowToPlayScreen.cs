/*
 * Lists the eight How to Play chapters as buttons that all share one handler, loadChapter. The
 * handler works out which chapter was picked by comparing the selected button's text with each
 * chapter header's localized name. It then opens a HowToPlayChapterScreen with the matching title
 * and text keys. Back closes the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public sealed class HowToPlayScreen : MainMenuScreen
    {
        public HowToPlayScreen(ScreenManager screenManager)
            : base(screenManager)
        {            
        }

        /// <summary>
        /// Chapter buttons are placed from getOptionStartLocation downward in steps of
        /// OPTION_BUTTON_SPACING, and the first one starts selected. Without the mouse, a blank
        /// disabled confirm button fills the confirm slot.
        /// </summary>
        protected override void createComponents()
        {
            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            m_titleText.setText(GameDataManager.getDisplayName("HowToPlayScreenTitle"));
            
            Vector2 pos = getOptionStartLocation();
            GUIComponentButton button;

            button = createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter1Header"), pos, loadChapter);
            selectComponent(button);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter2Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter3Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter4Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter5Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter6Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter7Header"), pos, loadChapter);
            pos.Y += OPTION_BUTTON_SPACING;

            createOptionButton(GameDataManager.getDisplayName("HowToPlayChapter8Header"), pos, loadChapter);

            GUIComponentButton exitButton = createCancelButton(this);
            exitButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            exitButton.OnActivated = ExitScreen;

            if (ConfigOptions.UseMouse == false)
            {
                GUIComponentButton empty = createConfirmButton(this);
                empty.setText(String.Empty);
                empty.disable();
            }
        }

        /// <summary>
        /// Reads the chapter from m_selectedComponent, so that component must be the button just
        /// activated and must be a GUIComponentButton. Picking the third button, whose text is the
        /// display name of HowToPlayChapter3Header, gives title HowToPlayChapter3Header and text
        /// HowToPlayChapter3. The checks run in order, so if two headers localize to the same text
        /// the earlier chapter is chosen; if none match, both keys stay null.
        /// </summary>
        private void loadChapter()
        {
            String title = null;
            String textId = null;
            GUIComponentButton button = m_selectedComponent as GUIComponentButton;
            if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter1Header"))
            {
                title = "HowToPlayChapter1Header";
                textId = "HowToPlayChapter1";          
            }
            else if(button.getText() == GameDataManager.getDisplayName("HowToPlayChapter2Header"))
            {
                title = "HowToPlayChapter2Header";
                textId = "HowToPlayChapter2";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter3Header"))
            {
                title = "HowToPlayChapter3Header";
                textId = "HowToPlayChapter3";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter4Header"))
            {
                title = "HowToPlayChapter4Header";
                textId = "HowToPlayChapter4";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter5Header"))
            {
                title = "HowToPlayChapter5Header";
                textId = "HowToPlayChapter5";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter6Header"))
            {
                title = "HowToPlayChapter6Header";
                textId = "HowToPlayChapter6";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter7Header"))
            {
                title = "HowToPlayChapter7Header";
                textId = "HowToPlayChapter7";
            }
            else if (button.getText() == GameDataManager.getDisplayName("HowToPlayChapter8Header"))
            {
                title = "HowToPlayChapter8Header";
                textId = "HowToPlayChapter8";
            }

            // The chapter screen receives keys, not text, and looks up the display strings itself.
            HowToPlayChapterScreen chapterScreen = new HowToPlayChapterScreen(ScreenManager, title, textId);
            ScreenManager.AddScreen(chapterScreen);
        }
    }
}
