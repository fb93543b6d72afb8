using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;

/** @file MessageBoxScreen.cs
*  Message Box Screen
*  Uses the Menu Screen so this class just needs to implement the message box content and the message text justification
*/


namespace FENRELIX.Code.GUI 
{
    public class MessageBoxScreen : MenuScreen
    {                
        /// <summary>
        /// This is the text that gets displayed in the message box by our menu which is accepted from outside
        /// </summary>
        /// <param name="message">The message being displayed, a string</param>
        public MessageBoxScreen(ScreenManager screenManager, string message) : base(screenManager)
        {
            Vector2 screen = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);

            // Horizontally centred, and a little above vertical centre: for a 720-pixel-high
            // viewport, 720 / 2.2 ≈ 327.
            m_location = new Vector2(screen.X / 2, screen.Y / 2.2f);
            m_size = new Vector2(350, 150);
            
            // The 150-high box is centred on m_location, so its top is 75 above it. The message
            // then sits 80 below the top, 5 pixels under the box centre.
            float topOfBox = m_location.Y - m_size.Y / 2;
            Vector2 messageLocation = new Vector2(m_location.X, topOfBox + 80);

            m_titleText = new GUIComponentText(messageLocation);
            m_titleText.setText(message);
            m_titleText.setFont(Fonts.MENU_TITLE);
            m_titleText.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_titleText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_titleText.setJustification(Justification.CENTER);
            m_components.Add(m_titleText);

            // The OK button goes 160 below the message, which is 240 below the top of the box.
            messageLocation.Y += 160;
            GUIComponentButton okButton = new GUIComponentButton(messageLocation);
            okButton.setCommand("OK");
            okButton.setText(GameDataManager.getDisplayName("Ok"));
            // Escape triggers the OK command through this hotkey, so it closes the box the same
            // way as pressing OK.
            okButton.setHotkey(Keys.Escape);
            okButton.setJustification(Justification.CENTER);
            m_components.Add(okButton);
        }

        #region Handle Input
       
        /// <summary>
        /// Responds to the first activated command; the OK command closes the message box.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command != null && command.Activated)
                {
                    if (command.m_type.Equals("OK"))
                    {                        
                        ExitScreen();
                    }

                    command.Activated = false;
                    break;
                }
            }
        }

        #endregion Handle Input

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);            
        }

        /// <summary>
        /// Left empty, so this override does nothing on cancel. Escape reaches OK through the
        /// button hotkey instead.
        /// </summary>
        protected override void OnCancel()
        {
            
        }      
        #endregion Update and Draw

        #region Events

        /// <summary>
        /// Handler for a failed loading event.
        /// </summary>
        private void FailedMessageBox(object sender, EventArgs e)
        {            
        }

        #endregion
    }
}
