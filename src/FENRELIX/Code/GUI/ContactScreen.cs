/*
 * Builds a submenu of five stacked option buttons, with the first one selected. Credits pushes a
 * credits screen on top of this one; the other buttons open external web pages through
 * App.OpenUrl. Every button first makes a click-count call. Back exits the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;

using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
	public sealed class ContactScreen : MainMenuScreen
	{
		public ContactScreen(ScreenManager screenManager)
			: base(screenManager)
		{
		}
		protected override void createComponents()
		{
			m_titleText = createTitleText(this);
			m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172f));
			m_titleText.setText(GameDataManager.getDisplayName("ValvanixAlt"));
			m_titleText.toUpperAlways();

			// Each button is placed one OPTION_BUTTON_SPACING below the previous one, starting at
			// the base menu's option start location.
			Vector2 textPos = getOptionStartLocation();

			GUIComponentButton firstButton = createOptionButton(GameDataManager.getDisplayName("Credits"), textPos, pressCredits);
			selectComponent(firstButton);
			textPos.Y += OPTION_BUTTON_SPACING;

			createOptionButton(GameDataManager.getDisplayName("Soundtrack"), textPos, pressSoundtrack);
			textPos.Y += OPTION_BUTTON_SPACING;

			createOptionButton(GameDataManager.getDisplayName("Website"), textPos, pressWebsite);
			textPos.Y += OPTION_BUTTON_SPACING;

			createOptionButton(GameDataManager.getDisplayName("ValvanixEmail"), textPos, pressEmail);
			textPos.Y += OPTION_BUTTON_SPACING;

			createOptionButton(GameDataManager.getDisplayName("Twitter"), textPos, pressTwitter);

			setupControls();
		}

		protected override void setupControls()
		{
			base.setupControls();
			m_cancelButton = createCancelButton(this);
			m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
			m_cancelButton.setPressSound("MenuBack");
			m_cancelButton.OnActivated = ExitScreen;

			// A confirm button is created only when the mouse is not in use.
			if (!ConfigOptions.UseMouse)
			{
				m_confirmButton = createConfirmButton(this);
			}
		}

		private void pressCredits()
		{
			trackClick("COUNT_Menu_Credits");
			// This screen is not exited, so it stays beneath the credits screen.
			CreditsScreen screen = new CreditsScreen(ScreenManager, false);
			ScreenManager.AddScreen(screen);
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are dropped, along with the
		/// evaluation of their arguments, unless the compilation symbol named in the attribute is
		/// defined. The body is empty either way.
		/// </summary>
		[System.Diagnostics.Conditional("STEAM")] private void trackClick(String statName)
		{
		}

		private void pressSoundtrack()
		{
			trackClick("COUNT_Menu_Soundtrack");
			App.OpenUrl("http://store.studio.example/");
		}

		private void pressWebsite()
		{
			trackClick("COUNT_Menu_Website");
			App.OpenUrl("http://studio.example/site/");
		}

		private void pressEmail()
		{
			trackClick("COUNT_Menu_Mail");
			App.OpenUrl("http://studio.example/join");
		}

		private void pressTwitter()
		{
			trackClick("COUNT_Menu_Twitter");
			App.OpenUrl("http://twitter.com/#!/examplestudio/");
		}

		private void pressFacebook()
		{
			trackClick("COUNT_Menu_Facebook");
			App.OpenUrl("http://www.facebook.com/examplestudio/");
		}
	}
}
