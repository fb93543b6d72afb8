/*
 * Shows a fixed controller diagram: a controller image with twelve localized labels, one for each
 * stick, bumper, trigger, Back, Start and face button. The labels sit at hand-set native
 * coordinates in small black text. Back exits the screen. With a controller, the confirm slot gets
 * a blank, disabled button.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
	public class ControlsScreen : MainMenuScreen
	{

		public ControlsScreen(ScreenManager screenManager)
			: base(screenManager)
		{
		}

		protected override void createComponents()
		{
			m_titleText = createTitleText(this);
			m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172f));
			m_titleText.setText(GameDataManager.getDisplayName("ControlsScreenTitle"));

			// The image is centered at (966, 612) in native coordinates. The label positions below
			// are absolute rather than relative to the image, so moving the image does not move
			// them.
			GUIComponentImage controllerImg = new GUIComponentImage(new Vector2(966, 612));
			controllerImg.setTexture("GUI\\XboxController\\xbox_controller");
			controllerImg.setJustification(Justification.CENTER);
			addComponent(controllerImg);

			// Every label uses the same font, color and 0.85 scale; only the position and text key
			// differ. inputText is reused, so each label must be added before the variable is
			// reassigned.
			GUIComponentText inputText = new GUIComponentText(new Vector2(678, 620));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_LS"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(900, 700));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_RS"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(681, 474));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_LB"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(709, 406));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_LT"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			// The Back and Start labels sit between the two sides, at x 861 and 968.
			inputText = new GUIComponentText(new Vector2(861, 437));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_Back"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(968, 466));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_Start"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			// The right-side labels match the left ones in height: both bumpers at y 474, and the
			// triggers at y 406 and 407.
			inputText = new GUIComponentText(new Vector2(1118, 474));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_RB"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(1061, 407));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_RT"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			// The four face-button labels are spread between x 1038 and 1188, to the right of the
			// image center.
			inputText = new GUIComponentText(new Vector2(1185, 689));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_A"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(1188, 615));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_B"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(1038, 722));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_X"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			inputText = new GUIComponentText(new Vector2(1178, 544));
			inputText.setText(GameDataManager.getDisplayName("HowToPlay_Y"));
			inputText.setFont(Fonts.TINY_LETTERS);
			inputText.setTextColor(Color.Black);
			inputText.setScale(.85f);
			addComponent(inputText);

			// Back leaves through ExitScreen and plays the menu back sound.
			GUIComponentButton cancelButton = createCancelButton(this);
			cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
			cancelButton.OnActivated = ExitScreen;
			cancelButton.setPressSound("MenuBack");

			// With a controller, a confirm button is still created, but it is given empty text and
			// disabled, so its slot shows no label.
			if (!ConfigOptions.UseMouse)
			{
				GUIComponentButton dummyControllerButton = createConfirmButton(this);
				dummyControllerButton.setText(String.Empty);
				dummyControllerButton.disable();
			}
		}
	}
}
