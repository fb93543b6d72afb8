/*
 * Shows one How to Play chapter: a localized title and a scrolling text body, with up and down
 * arrows shown when more text lies in that direction. The text box does not scroll by itself.
 * HandleInput moves it three units per call, either from up/down input or from the cursor resting
 * near an arrow. Update fades out each arrow when the text is at that end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    public sealed class HowToPlayChapterScreen : MainMenuScreen
    {
        private String m_titleId;
        private String m_textId;
        private GUIComponentTextBox m_textBox;
        private GUIComponentImage m_upArrow;
        private GUIComponentImage m_downArrow;

        /// <summary>
        /// titleId and textId are keys for GameDataManager.getDisplayName, not display text. The
        /// body uses m_titleText and m_textBox, which createComponents creates, so both must exist
        /// once the base constructor returns.
        /// </summary>
        public HowToPlayChapterScreen(ScreenManager screenManager, String titleId, String textId)
            : base(screenManager)
        {            
            m_titleId = titleId;
            m_textId = textId;                  
            m_titleText.setText(GameDataManager.getDisplayName(m_titleId).ToUpper());
            m_textBox.setText(GameDataManager.getDisplayName(m_textId));
        }

        protected override void createComponents()
        {
            m_titleText = MenuScreen.createTitleText(this);
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172));
            // Titles in any language other than the default are shrunk to 80% scale.
            if (Localization.isDefaultLang() == false)
            {
                m_titleText.modifyScale(0.8f);
            }

            m_textBox = new GUIComponentTextBox(new Vector2(690, 340));
            m_textBox.setSize(544, 430);
            m_textBox.setTextColor(Color.Black);
            m_textBox.DrawOutline = false;
            m_textBox.ScrollSpeed = 0f;
            addComponent(m_textBox);

            m_upArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 325));
            m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_upArrow.setJustification(Justification.CENTER);
            m_upArrow.setVerticalJustification(VerticalJustification.CENTER);
            // Both arrows use the same texture, turned by π/2 for up and 3π/2 for down. They start
            // fully transparent and are faded in from Update.
            m_upArrow.setAngle(Math.PI / 2);
            m_upArrow.FadeOpacity = 0f;
            m_upArrow.WobbleDistance = 8;
            m_upArrow.WobbleSpeed = 0.03f;
            addComponent(m_upArrow);

            m_downArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 798));
            m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            m_downArrow.setJustification(Justification.CENTER);
            m_downArrow.setVerticalJustification(VerticalJustification.CENTER);
            m_downArrow.setAngle((3*Math.PI) / 2);
            m_downArrow.FadeOpacity = 0f;
            m_downArrow.WobbleDistance = 8;
            m_downArrow.WobbleSpeed = 0.03f;
            m_downArrow.WobbleShift = 30;
            addComponent(m_downArrow);

            GUIComponentButton exitButton = createCancelButton(this);
            exitButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            exitButton.OnActivated = ExitScreen;
            exitButton.setPressSound("MenuBack");

            // Without the mouse, a blank disabled confirm button is created in the confirm slot.
            if (ConfigOptions.UseMouse == false)
            {
                GUIComponentButton empty = createConfirmButton(this);
                empty.setText(String.Empty);
                empty.disable();
            }
        }

        /// <summary>
        /// Each frame both arrows are told to fade in, and then the one at a limit is told to fade
        /// out, so the later call wins. Offset 0 is the top; the bottom is reached when the
        /// absolute offset meets getMaxScrollOffset. For example, an offset of 100 with a maximum
        /// of 100 hides the down arrow.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            
            m_upArrow.fadeInOverDuration(0.2f);
            m_downArrow.fadeInOverDuration(0.2f);
            if (m_textBox.getScrollOffset() == 0)
            {
                m_upArrow.fadeOutOverDuration(0.2f);
            }

            if (Math.Abs(m_textBox.getScrollOffset()) >= m_textBox.getMaxScrollOffset())
            {
                m_downArrow.fadeOutOverDuration(0.2f);
            }
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            // Down is checked before up, so it wins when both apply. In mouse mode the cursor only
            // needs to be within 25 units vertically of an arrow: with the down arrow at Y 798, a
            // cursor at Y 780 scrolls down on every call.
            if (input.isDownPressed() || (ConfigOptions.UseMouse && (Math.Abs(input.getCursorLocation().Y - m_downArrow.getLocation().Y)) < 25))
            {
                m_textBox.scrollDown(3);
            }
            else if (input.isUpPressed() || (ConfigOptions.UseMouse && (Math.Abs(input.getCursorLocation().Y - m_upArrow.getLocation().Y)) < 25))
            {
                m_textBox.scrollUp(3);
            }
        }
    }
}
