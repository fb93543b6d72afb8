/*
 * Base for the screens a ScreenManager keeps: each Update moves TransitionPosition toward 0 when
 * the screen should show and toward 1 when it is covered or exiting, and sets ScreenState from
 * whether that transition is still running. ExitScreen marks the screen as exiting; removal, which
 * calls onExit and then ScreenManager.RemoveScreen, happens at once when there is no off time,
 * otherwise in Update once the off transition ends. Subclasses fill in content loading, input
 * handling and drawing through the empty virtual methods.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    public abstract class GameScreen
    {
        /// <summary>
        /// Kept from the last Update so IsActive can read it.
        /// </summary>
        private bool m_otherScreenHasFocus;

        public ScreenManager ScreenManager { get; internal set; }

        public TimeSpan TransitionOnTime { get; protected set; }

        public TimeSpan TransitionOffTime { get; protected set; }

        // 1 is fully off screen, 0 is fully on.
        public float TransitionPosition { get; protected set; }

        public byte TransitionAlpha
        {
            // Alpha falls as the screen moves off: a position of 0.25 gives 255 - 63.75, cast down
            // to 191.
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState { get; protected set; }

        public bool IsPopup { get; protected set; }

        public bool IsExiting { get; internal set; }

        public bool UseCustomTransition { get; protected set; }

        public bool IsActive
        {
            get
            {
                return !m_otherScreenHasFocus &&
                    (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        protected GameScreen()
        {
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
            // A new screen starts fully off with state TransitionOn, so its first Updates bring it
            // in.
            TransitionPosition = 1;
            ScreenState = ScreenState.TransitionOn;
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            m_otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!updateTransition(gameTime, TransitionOffTime, 1))
                {
                    remove();
                }
            }
            else if (coveredByOtherScreen)
            {
                // A covered screen moves off and becomes Hidden once the transition ends, but it
                // is not removed.
                ScreenState = updateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = updateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        // Returns true while the transition is still running.
        private bool updateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = 1;
            if (time != TimeSpan.Zero)
            {
                // Each call moves by the elapsed time over the duration: 16 ms of a 500 ms
                // transition is 0.032; a zero duration moves by 1 and finishes in one call.
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            }

            TransitionPosition += delta * direction;

            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                // The position is clamped only once the end is reached, so it never rests outside
                // 0 to 1.
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        public virtual void HandleInput(InputHandler input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        // Starts the transition off; the screen leaves the stack once it has finished.
        public virtual void ExitScreen()
        {
            // Remembering the earlier flag stops a second ExitScreen call from removing the screen
            // again when there is no off time.
            bool wasExiting = IsExiting;
            IsExiting = true;

            if (TransitionOffTime == TimeSpan.Zero && !wasExiting)
            {
                remove();
            }
        }

        private void remove()
        {
            onExit();
            // onExit runs before the screen is taken off the stack.
            ScreenManager.RemoveScreen(this);
        }

        public virtual void onControlSchemeChanged()
        {
        }

        // Called once, when the screen leaves the stack.
        protected virtual void onExit()
        {
        }
    }
}
