/*
 * Shows a modal menu that offers up to two of a speaker's available conversations as cards to the
 * left and right of a central node. Activating a card starts that conversation on the speaker and
 * closes the menu. The constructor stops the world, hides the in-game UI and halts the first
 * player unit, and exit reverses the world and UI changes, so every way out must go through exit.
 * Each frame, Update reads the base menu's m_selectedComponent to set the card highlights, retire
 * the center node and relabel the confirm button.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Things;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;


namespace FENRELIX.Code.GUI
{
	public class ChoiceScreen : MenuScreen
	{
		/// <summary>
		/// A selectable conversation card made of a panel, an icon with a spinning highlight ring,
		/// a name line and a description box, all offset from the card's location. The overrides
		/// below pass scale and position changes on to every child, so the parts move together.
		/// </summary>
		private class ChoiceComponent : GUIComponent
		{
			private String m_name;
			private FENRELIX.Code.Things.Interact m_speaker;
			private GUIComponentImage Panel { get; set; }
			private GUIComponentImage Icon { get; set; }
			private GUIComponentImage IconHighlight { get; set; }
			private GUIComponentText NameText { get; set; }
			private GUIComponentTextBox DescriptionText { get; set; }
			public bool Highlight { get; set; }
			public bool Dim { get; set; }

			private ChoiceScreen m_owner;

			/// <summary>
			/// The name and description are looked up from the conversation name. A null iconName
			/// leaves the icon without a texture. Activation is wired to speak.
			/// </summary>
			public ChoiceComponent(String name, String iconName, Vector2 location, FENRELIX.Code.Things.Interact speaker, ChoiceScreen owner)
				: base(location)
			{
				m_name = name;
				m_speaker = speaker;
				m_owner = owner;

				Panel = new GUIComponentImage(location);
				Panel.setJustification(Justification.CENTER);
				Panel.setTexture("Backgrounds\\Screen_Map_Infopanel");

				// Offsets are in native screen units from the card location: the icon is 380 above
				// it and the name 200 above. The description box starts 230 to the left and 160
				// above, with a size of 470 by 950.
				Icon = new GUIComponentImage(location + new Vector2(0f, -380f));
				Icon.setJustification(Justification.CENTER);
				if (iconName != null)
				{
					Icon.setTexture(iconName);
				}

				IconHighlight = new GUIComponentImage(Icon.getLocation());
				IconHighlight.setTexture("GUI\\Shell\\Arsenal_Highlight");
				IconHighlight.setJustification(Justification.CENTER);
				IconHighlight.setVerticalJustification(VerticalJustification.CENTER);
				IconHighlight.RotationSpeed = MathHelper.ToRadians(60f);
				IconHighlight.setScale(0.85f);


				NameText = new GUIComponentText(location + new Vector2(0f, -200f));
				NameText.setJustification(Justification.CENTER);
				NameText.centerVertically();
				NameText.setFont(Fonts.MEDIUM_LETTERS);
				NameText.setText(GameDataManager.getDisplayName(name));

				DescriptionText = new GUIComponentTextBox(location + new Vector2(-230f, -160f));
				DescriptionText.setSize(470, 950);
				DescriptionText.setTextColor(Color.Black);
				DescriptionText.DrawOutline = false;
				DescriptionText.setText(GameDataManager.getDescription(name));
				OnActivated = speak;
				enable();
			}

			public override bool isSelectable()
			{
				return true;
			}

			public override void Update(float ticksPerSecond)
			{
				IconHighlight.Update(ticksPerSecond);
				DescriptionText.Update(ticksPerSecond);
				base.Update(ticksPerSecond);
			}

			/// <summary>
			/// The conversation is started first, and only then does exit resume the world and
			/// restore the in-game UI.
			/// </summary>
			private void speak()
			{
				m_speaker.startConversation(m_name);
				m_owner.exit();
			}

			public String getName()
			{
				return m_name;
			}
			
			/// <summary>
			/// In mouse mode the reported area is just the icon's rectangle. With keyboard or
			/// gamepad it is the union of the icon and panel rectangles.
			/// </summary>
			public override Rectangle getArea()
			{
				Rectangle ret = Icon.getArea();
				if (!ConfigOptions.UseMouse)
				{
					ret = Rectangle.Union(ret, Panel.getArea());
				}
				return ret;
			}

			/// <summary>
			/// Colors are reapplied on every draw from Highlight. Unhighlighted cards draw the icon
			/// and panel at 65% grey; highlighted cards draw them in white and also draw the ring.
			/// </summary>
			public override void Draw(SpriteBatch spriteBatch)
			{
				Color dimColor = new Color(.65f, .65f, .65f, 1);
				if (!Highlight)
				{
					Icon.setColor(dimColor);
					Panel.setColor(dimColor);
				}
				else
				{
					Icon.setColor(Color.White);
					Panel.setColor(Color.White);
				}

				Panel.Draw(spriteBatch);
				Icon.Draw(spriteBatch);
				if (Highlight)
				{
					IconHighlight.Draw(spriteBatch);
				}
				NameText.Draw(spriteBatch);
				DescriptionText.Draw(spriteBatch);

				base.Draw(spriteBatch);
			}

			public override void modifyScale(float modifier)
			{
				base.modifyScale(modifier);
				Panel.modifyScale(modifier);
				Icon.modifyScale(modifier);
				IconHighlight.modifyScale(modifier);
				NameText.modifyScale(modifier);
				DescriptionText.modifyScale(modifier);
			}
			/// <summary>
			/// The shift must be computed before base.setLocation updates m_location. Calling the
			/// base first would make the shift zero and leave the children where they were.
			/// </summary>
			public override void setLocation(Vector2 location)
			{
				Vector2 shift = location - m_location;
				base.setLocation(location);

				Panel.shiftLocation(shift);
				Icon.shiftLocation(shift);
				IconHighlight.shiftLocation(shift);
				NameText.shiftLocation(shift);
				DescriptionText.shiftLocation(shift);
			}
			public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
			{
				base.setScaledLocation(x, y, flush);
				Panel.scaleLocation(flush);
				Icon.scaleLocation(flush);
				IconHighlight.scaleLocation(flush);
				NameText.scaleLocation(flush);
				DescriptionText.scaleLocation(flush);
			}

		}

		private GUIComponentImage m_leftArrow;
		private GUIComponentImage m_rightArrow;
		private ChoiceComponent m_leftChoice;
		private GUIComponentButton m_centerNode;
		private GUIComponentImage m_centerNodeHighlight;
		private ChoiceComponent m_rightChoice;
		private FENRELIX.Code.Things.Interact m_speaker;

		public ChoiceScreen(ScreenManager screenManager, FENRELIX.Code.Things.Interact speaker) : base(screenManager)
		{
			m_drawBorder = false;
			setBackColor(Functions.setOpacity(Color.Black, .5f));
			m_buttonArrangement = ButtonArrangement.HORIZONTAL;
			SelectionChangeSound = "MenuSelect";
			m_speaker = speaker;

			GUIComponentImage titleImage = new GUIComponentImage(Vector2.Zero);
			titleImage.setTexture("GUI\\Shell\\leaderboard_header");
			titleImage.setJustification(Justification.CENTER);
			titleImage.setVerticalJustification(VerticalJustification.CENTER);
			addComponent(titleImage);
				
			m_titleText = createTitleText(this);
			m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 150f));
			m_titleText.setText(GameDataManager.getDisplayName("ChoiceScreenTitle"));
			titleImage.setLocation(m_titleText.getLocation());

			// Only the first two conversations are used. The first fills the left card and creates
			// the center node, the second fills the right card, and a third ends the loop. With no
			// conversations, no cards, node or arrows are made.
			foreach (String convoName in speaker.getAvailableConversations())
			{
				ConversationData convoData = GameDataManager.getConversationData(convoName);
				if (m_leftChoice == null)
				{
					m_leftChoice = new ChoiceComponent(convoData.m_name, convoData.IconGraphic, GUIConstants.NATIVE_CENTER + (new Vector2(-500f, 150f)), m_speaker, this);
					addComponent(m_leftChoice);

					m_centerNode = new GUIComponentButton(new Vector2(GUIConstants.NATIVE_CENTER_X, 356f));
					m_centerNode.setNormalTexture("GUI\\Grey_Node");
					m_centerNode.setSelectedTexture(null);
					m_centerNode.setJustification(Justification.CENTER);
					addComponent(m_centerNode);
					// The center node starts selected, so neither card is highlighted until the
					// player moves off it.
					selectComponent(m_centerNode);

					m_centerNodeHighlight = new GUIComponentImage(m_centerNode.getLocation());
					m_centerNodeHighlight.setTexture("GUI\\Shell\\Arsenal_Highlight");
					m_centerNodeHighlight.setJustification(Justification.CENTER);
					m_centerNodeHighlight.setVerticalJustification(VerticalJustification.CENTER);
					m_centerNodeHighlight.RotationSpeed = MathHelper.ToRadians(60f);
					m_centerNodeHighlight.setScale(0.32f);
					addComponent(m_centerNodeHighlight);

					// With a mouse, nothing starts selected, and the node is made unselectable
					// with its ring hidden.
					if (ConfigOptions.UseMouse)
					{
						m_selectedComponent = null;
						m_centerNode.setUnselectable();
						m_centerNodeHighlight.hide();
					}
				}
				else if (m_rightChoice == null)
				{
					m_rightChoice = new ChoiceComponent(convoData.m_name, convoData.IconGraphic, GUIConstants.NATIVE_CENTER + (new Vector2(500f, 150f)), m_speaker, this);
					addComponent(m_rightChoice);
				}
				else
				{
					break;
				}
							
			}

			if (m_centerNode != null)
			{
				m_leftArrow = new GUIComponentImage(m_centerNode.getLocation() + (new Vector2(-80f, 0f)));
				m_leftArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
				m_leftArrow.setJustification(Justification.CENTER);
				m_leftArrow.setVerticalJustification(VerticalJustification.CENTER);
				// The left arrow is turned by pi radians, so the shared texture points the
				// opposite way.
				m_leftArrow.setAngle(Math.PI);
				m_leftArrow.WobbleDistance = 8f;
				m_leftArrow.WobbleSpeed = 0.03f;
				m_leftArrow.WobbleHorizontal = true;
				addComponent(m_leftArrow);

				m_rightArrow = new GUIComponentImage(m_centerNode.getLocation() + (new Vector2(80f, 0f)));
				m_rightArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
				m_rightArrow.setJustification(Justification.CENTER);
				m_rightArrow.setVerticalJustification(VerticalJustification.CENTER);
				m_rightArrow.setAngle(0);
				m_rightArrow.WobbleDistance = 8f;
				m_rightArrow.WobbleSpeed = 0.03f;
				m_rightArrow.WobbleHorizontal = true;
				m_rightArrow.WobbleShift = 28;
				addComponent(m_rightArrow);
			}


			GUIComponentButton cancelButton = createCancelButton(this);
			cancelButton.setText(GameDataManager.getDisplayName("Cancel"));
			cancelButton.OnActivated = exit;
			cancelButton.setPressSound("MenuBack");

			if (!ConfigOptions.UseMouse)
			{
				m_confirmButton = createConfirmButton(this);
				m_confirmButton.setPressSound("MenuConfirmHammer");
			}

			// World.stop and hideInGameUI are reversed only in exit.
			scaleForResolution();
			World.stop();
			GameplayScreen.hideInGameUI();
			AudioManager.PlayCue("MenuOpenNEW");
			PlayerUnit unit = PlayerManager.getFirstPlayerUnit();
			unit.cancelWeaponActivity();
			unit.stop();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			if (m_centerNode != null)
			{
				// While the center node holds the selection, its ring shows and the confirm label
				// is blank. Once the selection is anywhere else, the node is set unselectable on
				// every frame and the label reads Select. Nothing here makes the node selectable
				// again.
				if (m_selectedComponent == m_centerNode)
				{
					m_centerNodeHighlight.show();
					if (m_confirmButton != null)
					{
						m_confirmButton.setText("");
					}
				}
				else
				{
					m_centerNode.setUnselectable();
					m_centerNodeHighlight.hide();
					if (m_confirmButton != null)
					{
						m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
					}
				}
			}

			// Highlights are managed only when both cards exist; with a single conversation this
			// block is skipped. Example: with the selection on the right card, right is true and
			// left is false.
			if (m_leftChoice != null && m_rightChoice != null)
			{
				m_leftChoice.Highlight = false;
				m_rightChoice.Highlight = false;
				if (m_selectedComponent == m_leftChoice)
				{
					m_leftChoice.Highlight = true;
					m_rightChoice.Highlight = false;
				}
				else if (m_selectedComponent == m_rightChoice)
				{
					m_rightChoice.Highlight = true;
					m_leftChoice.Highlight = false;
				}
			}

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void HandleInput(InputHandler input)
		{
			// All input, including cancel, is ignored until 0.35 seconds after OpenTime. Cancel,
			// Start or Back call exit, and the base menu still handles the same input afterwards.
			if (ScreenManager.isTimePast(OpenTime + 0.35f))
			{
				if (input.wasCancelPressed() || input.wasButtonPressed(Buttons.Start) || input.wasButtonPressed(Buttons.Back))
				{
					exit();
				}
				base.HandleInput(input);
			}
		}

		/// <summary>
		/// The cancel button, the back inputs and a chosen card all end here. This pairs with the
		/// constructor's World.stop and hideInGameUI.
		/// </summary>
		public void exit()
		{
			ExitScreen();
			World.resume();
			GameplayScreen.showInGameUI();
		}
	}
}
