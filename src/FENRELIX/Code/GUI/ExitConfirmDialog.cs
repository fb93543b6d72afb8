/*
 * Shows a modal confirm/cancel prompt with a centred message over a black backdrop whose opacity
 * is set by the caller, pausing the world until onExit. Callers attach handlers through the
 * On*Button properties, whose setters add to each button's OnActivated delegate rather than
 * replacing it. The cancel button already carries ExitAction, so it closes the dialog before any
 * handlers added later run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace FENRELIX.Code.GUI
{
    public sealed class ExitConfirmDialog : MenuScreen
    {
        private GUIComponentButton m_optionButton;

        public Action OnConfirmButton
        {
            // The setter uses +=, so assigning twice chains both handlers, and the getter returns
            // the combined delegate.
            get { return m_confirmButton.OnActivated; }
            set { m_confirmButton.OnActivated += value; }
        }

        public Action OnCancelButton
        {
            get { return m_cancelButton.OnActivated; }
            set { m_cancelButton.OnActivated += value; }
        }

        public Action OnOptionButton
        {
            // In mouse mode there is no option button, so handlers assigned here are dropped and
            // the getter returns null.
            get { return m_optionButton != null ? m_optionButton.OnActivated : null; }
            set { if (m_optionButton != null) m_optionButton.OnActivated += value; }
        }

        public Action ExitAction { get; private set; }

        public ExitConfirmDialog(ScreenManager screenManager, string message) : this(screenManager, message, 1.0f)
        {
        }

        public ExitConfirmDialog(ScreenManager screenManager, string message, float opacity) : base(screenManager)
        {
            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black, opacity));

            m_titleText = createTitleText(this);
            GUIComponentTextWithSymbols component = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            component.setText(message);
            component.setFont(Fonts.MENU_TITLE);
            component.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            component.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            component.setJustification(Justification.CENTER);
            component.centerVertically();
            // The safe-area width is multiplied by the resolution scale so long messages wrap
            // inside the title area at any resolution.
            component.MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width * GUIConstants.getResolutionScale();
            this.addComponent(component);

            ExitAction = ExitScreen;

            m_confirmButton = createConfirmButtonOnly(this);
            m_cancelButton = createCancelButton(this);
            // ExitAction is subscribed before any caller handler, so closing runs first.
            m_cancelButton.OnActivated += ExitAction;

            if (ConfigOptions.UseMouse)
            {
                m_confirmButton.shiftLocation(new Vector2(0, -75));
            }
            else
            {
                m_optionButton = createButtonX(this);

                createButtonY(this);
            }

            scaleForResolution();

            World.pause();
            AudioManager.PlayCue("MenuOpenNEW");
        }

        /// <summary>
        /// Does nothing in mouse mode; otherwise it sets the label and also enables the option
        /// button.
        /// </summary>
        public void setOptionText(string text)
        {
            if (m_optionButton == null)
            {
                return;
            }
            m_optionButton.setText(text);
            m_optionButton.enable();
        }

        public void setCancelText(string text)
        {
            m_cancelButton.setText(text);
        }

        public void disableCancelButton()
        {
            m_cancelButton.disable();
            m_cancelButton.clear();
        }

        public void setConfirmText(string text)
        {
            m_confirmButton.setText(text);
        }

        protected override void onExit()
        {
            World.unpause();

            base.onExit();
        }
    }
}
