/*
 * A confirmation dialog over a 90%-opaque black backdrop shows the uncashed-vigils warning text
 * before the quest progress screen is left. Confirm closes this dialog and then calls exit on the
 * QuestProgressScreen passed in. Cancel closes only the dialog, so the quest progress screen stays
 * open.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.GUI
{
    public class UncashedQuestConfirmDialog : MenuScreen
    {
        private QuestProgressScreen m_questProgressScreen;

        public UncashedQuestConfirmDialog(ScreenManager screenManager,
            QuestProgressScreen questProgressScreen)
            : base(screenManager)
        {
            m_questProgressScreen = questProgressScreen;
            m_drawBorder = false;
            setBackColor(Functions.setOpacity(Color.Black,0.9f));
            
            GUIComponentTextWithSymbols confirmationString = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            confirmationString.setText(GameDataManager.getDisplayName("UnCashedVigilsWarning"));
            confirmationString.setFont(Fonts.MENU_TITLE);
            confirmationString.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            confirmationString.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            confirmationString.setJustification(Justification.CENTER);
            confirmationString.centerVertically();
            // The warning's width is capped at the title-safe width times the resolution scale, so
            // the limit follows the current resolution.
            confirmationString.MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width*
                GUIConstants.getResolutionScale();
            addComponent(confirmationString);


            GUIComponentButton confirmButton = createConfirmButton(this);
            confirmButton.OnActivated = new System.Action(onConfirm);
            // In mouse mode the confirm button moves 75 units up from its default position.
            if (ConfigOptions.UseMouse)
                confirmButton.shiftLocation(new Vector2(0, -75));

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.OnActivated = new System.Action(onCancel);
            scaleForResolution();
        }
        private void onCancel()
        {
            ExitScreen();
        }

        private void onConfirm()
        {
            // The dialog closes itself first, then asks the quest screen to exit, so both leave in
            // the same step.
            ExitScreen();
            m_questProgressScreen.exit();
        }

    }
}
