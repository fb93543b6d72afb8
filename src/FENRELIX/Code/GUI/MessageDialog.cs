/*
 * Shows a full-screen message with one OK button and keeps the game world stopped while the dialog
 * is up. The constructor builds the centered message text and the confirm button, then stops the
 * world and shows the cursor. Update applies or lifts that stop each frame depending on the screen
 * state, and onExit resumes the world. The dialog closes through the confirm button or, when no
 * profile is active, through the A button on any connected gamepad.
 */
using System;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A message dialog class based on MenuScreen.
    /// </summary>
    /// It displays a simple message which the user can hit A to get rid of.
    public sealed class MessageDialog : MenuScreen
    {
        /// <summary>
        /// Reading returns the confirm button's current delegate. Assigning appends with +=, so a
        /// caller's handler runs alongside the ExitScreen handler set in the constructor and does
        /// not replace it.
        /// </summary>
        public Action OnConfirmButton
        {
            get { return m_confirmButton.OnActivated; }
            set { m_confirmButton.OnActivated += value; }
        }

        /// <summary>
        /// Chains to the opacity overload with 1 (fully opaque) first. Only this overload then sets
        /// a 0.5-second transition off.
        /// </summary>
        public MessageDialog(ScreenManager screenManager, string message)
            : this(screenManager, message, 1f)
        {
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public MessageDialog(ScreenManager screenManager, string message, float opacity)
            : base(screenManager)
        {
            m_drawBorder = false;
            setBackColor(Color.Black.setOpacity(opacity));

            m_titleText = createTitleText(this);
           
            GUIComponentTextWithSymbols messageText = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            messageText.setText(message);
            messageText.setFont(Fonts.MENU_TITLE);
            messageText.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            messageText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            messageText.setJustification(Justification.CENTER);
            messageText.centerVertically();
            addComponent(messageText);

            m_confirmButton = createConfirmButtonOnly(this);
            m_confirmButton.setText(GameDataManager.getDisplayName("Ok"));
            // Plain assignment here drops any earlier handlers. Handlers added later through
            // OnConfirmButton are combined with this one.
            m_confirmButton.OnActivated = ()=>ExitScreen();

            scaleForResolution();

            // Stopped here and resumed in onExit.
            World.stop();
            CursorManager.show();
        }

        protected override void onExit()
        {
            World.resume();

            base.onExit();
        }

        #region Update and Draw

        #region Handle Input

        /// <summary>
        /// Update the message dialog screen. Without an active profile, any connected gamepad's A button closes it.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Applied again every frame while Active. In any other screen state the world is
            // resumed.
            if (ScreenState == ScreenState.Active)
            {
                World.stop();
                CursorManager.show();
            }
            else
            {
                World.resume();
            }

            if (ProfileManager.ActiveProfile == null)
            {
                PlayerIndex playerID = PlayerIndex.One;
                // Steps PlayerIndex from One through Four by incrementing the enum on each pass.
                // Any connected pad holding A closes the dialog.
                for (int i = 0; i < 4; i++)
                {
                    GamePadState gamePadState = GamePad.GetState(playerID);
                    if (gamePadState.IsConnected)
                    {
                        if (gamePadState.Buttons.A == ButtonState.Pressed)
                        {
                            ExitScreen();
                        }
                    }
                    playerID = (PlayerIndex)(((int)playerID) + 1);
                }
            }
        }
        #endregion
        #endregion
    }
}
