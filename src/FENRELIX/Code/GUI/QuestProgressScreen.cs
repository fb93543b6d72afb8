/*
 * Shows a grid of the unlocked quests as icons, with the selected quest's name, description,
 * reward and progress in a side panel, and lets a completed quest be turned in. The constructor
 * builds the detail widgets, lays out the grid, pauses the world and starts the opening cues.
 * HandleInput moves the gamepad selection through the grid. Update syncs each quest's highlight,
 * enabled state and the detail panel with the selection every frame. Draw and updateMouseOver both
 * use the draw list, whose last entry is the selected quest, for stacking order. The shared
 * m_cuePlaying flag keeps a quest from being turned in while a cue is still playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
	/// <summary>
	/// Memorial quest progress menu.
	/// </summary>
	public class QuestProgressScreen : MenuScreen
	{
		#region Instance Variables
		
		private MenuScreen m_originScreen;
		
		private GUIComponentText m_selectionName;
		private GUIComponentTextBox m_selectionDescription;
		private GUIComponentText m_rewardText;
		private GUIComponentImage m_rewardImage;
		private GUIComponentText m_progressText;
		
		/// <summary>
		/// Set while the opening cue or a turn-in cue plays and cleared by that cue's callback;
		/// while it is true, Update will not enable the selected quest or the confirm button.
		/// </summary>
		private bool m_cuePlaying;
		/// <summary>
		/// Makes the turned-in info panel appear only once for each instance of this screen.
		/// </summary>
		private bool m_questTurnedInPlayed;
		
		/// <summary>
		/// Grid order, used to turn a row and column into a quest index.
		/// </summary>
		private List<QuestComponent> m_questButtons = new List<QuestComponent>();
		/// <summary>
		/// Holds the same quests as m_questButtons, but Update moves the selected one to the end so
		/// it is drawn last, on top of its neighbours; updateMouseOver uses the index here as a
		/// depth.
		/// </summary>
		private List<QuestComponent> m_questButtonsDrawList = new List<QuestComponent>();
		
		#endregion
		#region Initialization
		
		public QuestProgressScreen(ScreenManager screenManager, MenuScreen originScreen) : base(screenManager)
		{
			m_originScreen = originScreen;

			m_buttonArrangement = ButtonArrangement.GRID;
			m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;
			
			MenuScreen.createBackgroundImage(this, "Screen_Memorial");
			Vector2 location = Vector2.Zero;
			
			// Detail Info
			location.X = 1550f;
			location.Y = 130f;
			m_selectionName = new GUIComponentText(location);
			m_selectionName.setFont(Fonts.MEDIUM_LETTERS);
			m_selectionName.setTextColor(Color.Black);
			m_selectionName.setJustification(Justification.CENTER);
			addComponent(m_selectionName);
			
			location.Y += 100f;
			int width = 420;
			// Shifted left by half its width so the description box is centred under the name at x
			// 1550.
			m_selectionDescription = new GUIComponentTextBox(location - new Vector2(width / 2f, 0));
			m_selectionDescription.setSize(width, 500);
			m_selectionDescription.setTextColor(Color.Black);
			m_selectionDescription.DrawOutline = false;
			addComponent(m_selectionDescription);
			
			location.X -= 200f;
			location.Y += 470f;
			m_rewardText = new GUIComponentText(location);
			m_rewardText.setFont(Fonts.MEDIUM_LETTERS);
			m_rewardText.setTextColor(Color.Black);
			m_rewardText.setJustification(Justification.LEFT);
			m_rewardText.setScale(0.75f);
			addComponent(m_rewardText);
			
			// This is only a starting position; showInfo moves the icon to sit just after the
			// measured width of the reward text.
			m_rewardImage = new GUIComponentImage(location + new Vector2(200f, 0));
			m_rewardImage.setTexture("GUI\\Icons\\Icon_Fragment");
			m_rewardImage.setJustification(Justification.LEFT);
			m_rewardImage.setVerticalJustification(VerticalJustification.TOP);
			m_rewardImage.hide();
			addComponent(m_rewardImage);
			
			location.Y += 60f;
			m_progressText = new GUIComponentText(location);
			m_progressText.setFont(Fonts.MEDIUM_LETTERS);
			m_progressText.setTextColor(Color.Black);
			m_progressText.setJustification(Justification.LEFT);
			m_progressText.setScale(0.75f);
			addComponent(m_progressText);
			
			// Settle with Menu Exit
			GUIComponentButton cancelButton = createCancelButton(this);
			cancelButton.setText(GameDataManager.getDisplayName("Exit"));
			// With the mouse, this constructor creates no confirm button and moves Exit up. With a
			// gamepad, the confirm button starts blank and unusable, and Update labels and enables
			// it only while a completed quest is selected.
			if (ConfigOptions.UseMouse)
			{
				cancelButton.shiftLocation(new Vector2(0, -78));
			}else
			{
				m_confirmButton = createConfirmButton(this);
				m_confirmButton.clear();
				m_confirmButton.setUseable(false);
			}
			
			// Info Text
			setupInfoPanel();
			displayInfoPanelOnce(GameDataManager.getDisplayName("Memorial_Info_Complete"));
			
			// init menu locations
			scaleForResolution();
			setupItemButtons();
			// The guard is needed because a player may have no unlocked quests yet.
			if (m_questButtons.Count > 0)
			{
				selectComponent(m_questButtons[0]);
			}
			// Paused until exit() calls World.resume.
			World.stop();
			
			AudioManager.PlayCue("MemorialOpen");
			// m_cuePlaying stays true until the callback passed to playCueOnce clears it, so
			// turning in is blocked during the opening sound.
			m_cuePlaying = true;
			ProgressManager.playCueOnce("Menu_53", (audioCue) => {m_cuePlaying = false;});
			
			// Halts the player's unit and weapon activity so it does not keep acting behind the
			// paused menu.
			PlayerUnit player = PlayerManager.getFirstPlayerUnit();
			player.cancelWeaponActivity();
			player.stop();
		}
		#endregion
		#region Gameplay
		
		/// <summary>
		/// Lays out unlocked quests in rows of six, starting at (200,200), 193 px apart across and
		/// 200 px apart down, and counts the entries in each column for navigation. With eight
		/// quests, the first row adds a column entry after each of items 1 to 5, and items 7 and 8
		/// land in columns 0 and 1, which gives column lengths [2,2,1,1,1,1].
		/// </summary>
		private void setupItemButtons()
		{
			m_questButtons.Clear();
			m_questButtonsDrawList.Clear();
			
			Vector2 location = new Vector2(200f, 200f);
			int itemNumber = 0;
			int column = 0;
			// With no unlocked quests, the list is left as [0].
			m_columnLengths.Clear();
			m_columnLengths.Add(0);
			float xStart = location.X;
			foreach (Quest quest in QuestManager.getAllQuests())
			{
				if (ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_UNLOCKED, quest.Name))
				{
					QuestComponent questButton = new QuestComponent(quest, location);
					// For a quest that is complete but not turned in, the constructor has already
					// assigned its own turn-in handler, so that runs first and this cue follows.
					questButton.OnActivated += playTurnInCue;
					questButton.hide();
					m_questButtons.Add(questButton);
					m_questButtonsDrawList.Add(questButton);
					addComponent(questButton);
					questButton.setScaledLocation(questButton.getLocation(), GUIComponent.Flush.CENTER);
					questButton.modifyScale(GUIConstants.getResolutionScale());
					
					itemNumber++;
					m_columnLengths[column]++;
					
					if (itemNumber % 6 == 0)
					{
						location.Y += 200f;
						location.X = xStart;
						column = 0;
					}else
					{
						location.X += 193f;
						column++;
						if (itemNumber <= 6)
						{
							m_columnLengths.Add(0);
						}
					}
				}
			}
			
			cleanupGrid();
		}
		
		/// <summary>
		/// Activation comes from the selected quest, so the cue is taken from m_selectedComponent;
		/// the flag blocks a second turn-in until the cue's callback clears it.
		/// </summary>
		private void playTurnInCue()
		{
			QuestComponent comp = m_selectedComponent as QuestComponent;
			if (comp != null)
			{
				m_cuePlaying = true;
				comp.playTurnInCue((audioCue) => {m_cuePlaying = false;});
			}
		}
		
		public override void Draw(GameTime gameTime)
		{
			// The info panel is hidden during base.Draw and drawn afterwards, so it appears above
			// the quest icons.
			if (m_infoPanel != null)
			{
				m_infoPanel.hide();
				m_infoText.hide();
			}
			
			base.Draw(gameTime);
			
			ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			// Quest buttons stay hidden except for this moment, so they are drawn only here, in
			// draw-list order, with the selected one last and on top.
			foreach (QuestComponent comp in m_questButtonsDrawList)
			{
				comp.show();
				comp.Draw(ScreenManager.SpriteBatch);
				comp.hide();
			}
			
			if (m_infoPanel != null)
			{
				m_infoPanel.show();
				m_infoText.show();
				m_infoPanel.Draw(ScreenManager.SpriteBatch);
				m_infoText.Draw(ScreenManager.SpriteBatch);
			}
			
			ScreenManager.SpriteBatch.End();
		}
		
		public override void HandleInput(InputHandler input)
		{
			// Unlocks every quest in the quest manager; the buttons already on screen are not
			// rebuilt by this.
			if (ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.wasKeyPressed(Keys.U))
			{
				foreach (Quest quest in QuestManager.getAllQuests())
				{
					QuestManager.unlockQuest(quest.Name);
				}
			}
			
			// clear out inputs before InfoCrawl is finished
			if (m_infoText != null && m_infoText.FadeOpacity > 0)
			{
				return;
			}
			
			GUIComponent prev = m_selectedComponent;
			//Update Button Selections
			if (!ConfigOptions.UseMouse && m_questButtons.Count > 0 && ScreenManager.isTimePast(m_lastSelectionTime + 0.1f))
			{
				if (input.wasDownPressed())
				{
					m_currentRow++;
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				}else if (input.wasUpPressed())
				{
					m_currentRow--;
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				}else if (input.wasRightPressed())
				{
					m_currentColumn++;
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				}else if (input.wasLeftPressed())
				{
					m_currentColumn--;
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				}
				
				// The column is bounded by the number of column entries. The row is then bounded
				// by the length of that column, so a move into a shorter column is kept inside it.
				m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
				m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);

				if (m_questButtons.Count > 0)
				{
					int select = calcComponentNumRowFirst();
					// Keeps the index inside the list whatever calcComponentNumRowFirst returns.
					select = Functions.clamp(select, 0, m_questButtons.Count - 1);
					selectComponent(m_questButtons[select]);
					if (m_selectedComponent != prev)
					{
						AudioManager.PlayCue("MemorialSelect");
					}
				}
			}
			
			base.HandleInput(input);
		}								

		public void exit()
		{
			ExitScreen();
			// Undoes the World.stop from the constructor.
			World.resume();
			AudioManager.PlayCue("MenuClose");
		}

		protected override void onExit()
		{
			base.onExit();
			// Clears the menu audio filter that Update sets during the screen's lifetime.
			AudioManager.SetMenuFilterIntensity(0f);
		}
		
		/// <summary>
		/// Handles the first activated command it finds, then stops. Cancel either opens a
		/// confirmation dialog, when a completed quest is still not turned in and loadout warnings
		/// are enabled, or exits directly; the command's own onActivated then runs in both cases.
		/// </summary>
		protected override void handleCommands()
		{
			foreach (GUIComponent component in m_components)
			{
				ComponentCommand comp = component.getCommand();
				if (comp != null && comp.Activated)
				{
					if (comp.m_type.Equals("CANCEL"))
					{
						if (hasUncashedQuest() && ConfigOptions.LoadoutWarnings)
						{
							UncashedQuestConfirmDialog dialog = new UncashedQuestConfirmDialog(ScreenManager, this);
							ScreenManager.AddScreen(dialog);
						}else
						{
							exit();
						}
					}
					
					comp.onActivated();
					break;
				}
			}
		}
		
		/// <summary>
		/// Reads the state from the quest components' highlight visibility, not from the progress
		/// flags.
		/// </summary>
		private bool hasUncashedQuest()
		{
			foreach (QuestComponent questComp in m_questButtons)
			{
				if (questComp.isComplete() && !questComp.isTurnedIn())
				{
					return true;
				}
			}
			return false;
		}
		
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// The filter reaches full strength when TransitionPosition is 0 and fades as the
			// screen transitions.
			AudioManager.SetMenuFilterIntensity(1f - TransitionPosition);
			
			QuestComponent highlightedComp = null;
			int count = 0;
			foreach (QuestComponent questComp in m_questButtons)
			{
				questComp.Update(gameTime);
				// Every quest is disabled each frame, and only the selected, completed quest is
				// enabled again, and only when no cue is playing. This leaves at most one quest
				// that can be activated.
				questComp.disable();
				if (questComp == m_selectedComponent)
				{
					questComp.Highlight = true;
					highlightedComp = questComp;
					// The detail panel is rewritten every frame from the selected quest, so it
					// changes to the turned-in text as soon as the quest is turned in.
					showInfo(questComp.Quest, questComp.isTurnedIn());
					if (questComp.isComplete() && !m_cuePlaying)
					{
						if (m_confirmButton != null)
						{
							m_confirmButton.setText(GameDataManager.getDisplayName("Complete"));
							m_confirmButton.setUseable(true);
						}
						questComp.enable();
					}else if (m_confirmButton != null)
					{
						m_confirmButton.clear();
						m_confirmButton.setUseable(false);
					}
				}else
				{
					questComp.Highlight = false;
				}
				
				// This also fires for quests marked as turned in from saved flags, so the panel
				// can appear as soon as the screen opens.
				if (!m_questTurnedInPlayed && questComp.isTurnedIn())
				{
					displayInfoPanelOnce(GameDataManager.getDisplayName("Memorial_Info_TurnedIn"));
					m_questTurnedInPlayed = true;
				}
				
				count++;
			}
			
			// move selectd item to the front
			if (highlightedComp != null)
			{
				m_questButtonsDrawList.Remove(highlightedComp);
				m_questButtonsDrawList.Add(highlightedComp);
			}
		}

		/// <summary>
		/// Among the hovered quest icons, picks the one with the highest draw-list index, which is
		/// the one drawn on top where icons overlap. A hovered non-quest component resets that
		/// choice and takes the selection, unless a quest icon later in the loop is also hovered.
		/// </summary>
		protected override void updateMouseOver(Vector2 cursortLocation)
		{
			bool found = false;
			int maxDepth = -1;
			
			foreach (GUIComponent component in m_components)
			{
				if (component.isSelectable() && component.contains(cursortLocation))
				{
					QuestComponent qc = component as QuestComponent;
					if (qc != null)
					{
						int depth = m_questButtonsDrawList.IndexOf(qc);
						maxDepth = Math.Max(maxDepth, depth);
					}else
					{
						maxDepth = -1;
						found = true;
						if (component != m_selectedComponent)
						{
							selectComponent(component);
							component.onMouseOver();
							AudioManager.PlayCue("MenuSelect");
							break;
						}
					}
				}
			}
			
			if (maxDepth >= 0)
			{
				GUIComponent component = m_questButtonsDrawList[maxDepth];
				found = true;
				if (component != m_selectedComponent)
				{
					selectComponent(component);
					component.onMouseOver();
					AudioManager.PlayCue("MenuSelect");
				}
			}
			
			if (!found)
			{
				// With nothing hovered, no quest is highlighted or enabled in Update.
				m_selectedComponent = null;
			}
		}
		
		/// <summary>
		/// A turned-in quest looks up its name and description through TurnedInTextId and shows no
		/// reward. Otherwise the reward amount is shown, with the fragment icon right after it.
		/// When ShowProgress is set, progress reads, for example, "Progress: 3 / 10".
		/// </summary>
		private void showInfo(Quest quest, bool turnedIn)
		{
			string textName = quest.Name;
			if (turnedIn)
			{
				textName = quest.TurnedInTextId;
				
				m_rewardText.clear();
				m_rewardImage.hide();
			}else
			{
				m_rewardText.setText(GameDataManager.getDisplayName("Reward") + ": ");
				m_rewardText.addNumber(quest.RewardMoney);
				m_rewardImage.setLocation(m_rewardText.getLocation() + new Vector2(m_rewardText.getArea().Width, 0));
				m_rewardImage.show();
			}
			
			m_selectionName.setText(GameDataManager.getDisplayName(textName));
			m_selectionDescription.setText(GameDataManager.getDescription(textName));
			int progress = quest.getCurrentValue();
			if (quest.ShowProgress)
			{
				m_progressText.setText(GameDataManager.getDisplayName("Progress") + ": ");
				m_progressText.addNumber(progress);
				m_progressText.addText(" / ");
				m_progressText.addNumber(quest.GoalValue);
			}else
			{
				m_progressText.clear();
			}
		}
		
		private void showUnkonwnInfo()
		{
			m_selectionName.setText(GameDataManager.getDisplayName("? ? ?"));
			m_selectionDescription.setText(GameDataManager.getDisplayName("Locked") + ".");
		}
		
		#endregion
		#region InnerClasses
		
		/// <summary>
		/// A composite of an icon, a completion star, a turned-in mark, a selection ring and a
		/// turn-in animation. Completion and turn-in state live only in which highlight images are
		/// visible, and the turned-in flag takes priority over the complete flag.
		/// </summary>
		private class QuestComponent : GUIComponent
		{
			public Quest Quest
			{
				get;
				private set;
			}
			
			public bool Highlight
			{
				get;
				set;
			}
			
			private GUIComponentImage Icon;
			private GUIComponentImage CompleteHighlight;
			private GUIComponentImage TurnedInHighlight;
			private GUIComponentImage SelectionHighlight;
			
			private GUIComponentAnimation TurnInAnim;
			
			public QuestComponent(Quest quest, Vector2 location) : base(location)
			{
				Quest = quest;
				// The icon offset moves only the sub-images; the component's own location stays on
				// the grid point that getArea uses in gamepad mode.
				location += Quest.IconOffset;
				
				Icon = new GUIComponentImage(location);
				Icon.setJustification(Justification.CENTER);
				Icon.setTexture(quest.Icon);
				
				CompleteHighlight = new GUIComponentImage(location + new Vector2(0, -26f));
				CompleteHighlight.setJustification(Justification.CENTER);
				CompleteHighlight.setTexture("GUI\\Shell\\memorial_completed_star");
				CompleteHighlight.Pulse = true;
				CompleteHighlight.PulseMin = 0.9f;
				CompleteHighlight.PulseMax = 1.1f;
				CompleteHighlight.PulseSpeed = 0.03f;
				CompleteHighlight.hide();
				
				TurnedInHighlight = new GUIComponentImage(location + new Vector2(3, -29f));
				TurnedInHighlight.setJustification(Justification.CENTER);
				TurnedInHighlight.setTexture("GUI\\Shell\\memorial_cashed");
				TurnedInHighlight.hide();
				
				TurnInAnim = new GUIComponentAnimation(TurnedInHighlight.getLocation());
				
				SelectionHighlight = new GUIComponentImage(location + new Vector2(0, -26f));
				SelectionHighlight.setJustification(Justification.CENTER);
				SelectionHighlight.setTexture("GUI\\Shell\\memorial_selected");
				
				if (ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_TURNED_IN, quest.Name))
				{
					setTurnedIn();
				}else if (ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_COMPLETE, quest.Name))
				{
					setComplete();
					// Only a quest that is complete but not yet turned in gets the turn-in
					// handler.
					OnActivated = new Action(onActivated);
				}
			}
			
			public override void Update(float ticksPerSecond)
			{
				base.Update(ticksPerSecond);
				TurnInAnim.Update(ticksPerSecond);
			}
			
			/// <summary>
			/// Marking the quest turned in hides the completion star, so isComplete turns false and
			/// Update no longer enables it, which blocks a second turn-in.
			/// </summary>
			private void onActivated()
			{
				Quest.turnIn();
				setTurnedIn();
				TurnInAnim.setAnimation("MemorialTurnIn");
			}
			
			private void setComplete()
			{
				CompleteHighlight.show();
			}
			
			public void setTurnedIn()
			{
				CompleteHighlight.hide();
				TurnedInHighlight.show();
			}
			
			public bool isTurnedIn()
			{
				if (TurnedInHighlight.isVisible())
				{
					return true;
				}
				return false;
			}
			
			public bool isComplete()
			{
				if (CompleteHighlight.isVisible())
				{
					return true;
				}
				return false;
			}
			
			public void playTurnInCue(Action<string> onDone)
			{
				// When NeverQueue returns false, the callback is called at once with the cue name,
				// so the caller's flag is still cleared.
				if (!AudioHelper.NeverQueue(Quest.TurnInAudioCue, onDone) && onDone != null)
				{
					onDone(Quest.TurnInAudioCue);
				}
			}
			
			public override void Draw(SpriteBatch spriteBatch)
			{
				if (!m_isVisible)
				{
					return;
				}
				
				if (Pulse)
				{
					// Pulsing scales the icon between 1 and 1.25.
					float intensity = GUIFlasher.getCurrentValue(1f, 1.25f, 0.025f);
					Icon.setScale(intensity);
				}
				
				// The selection ring is drawn before the icon so it appears behind it, and the
				// star, turned-in mark and animation are drawn on top.
				if (Highlight)
				{
					SelectionHighlight.Draw(spriteBatch);
				}
				
				Icon.Draw(spriteBatch);
				CompleteHighlight.Draw(spriteBatch);
				TurnedInHighlight.Draw(spriteBatch);
				TurnInAnim.Draw(spriteBatch);
				base.Draw(spriteBatch);
			}
			
			public override bool isSelectable()
			{
				return true;
			}
			
			public override Rectangle getArea()
			{
				Rectangle area;
				if (ConfigOptions.UseMouse)
				{
					area = Icon.getArea();
					// In mouse mode, the hit area is the icon shrunk by 28 px on each side, 56 px
					// less in width and height, so overlapping icons give smaller hit areas. In
					// gamepad mode, the area is a 10x10 rectangle at the grid point.
					area.Inflate(-28, -28);
				}else
				{
					area = Functions.getRectangle(m_location, new Point(10, 10));
				}
				return area;
			}
			
			/// <summary>
			/// The sub-images are not added to the screen, so scaling and location changes must be
			/// passed on to each of them by hand.
			/// </summary>
			public override void modifyScale(float modifier)
			{
				base.modifyScale(modifier);
				
				Icon.modifyScale(modifier);
				CompleteHighlight.modifyScale(modifier);
				TurnedInHighlight.modifyScale(modifier);
				SelectionHighlight.modifyScale(modifier);
				TurnInAnim.modifyScale(modifier);
			}

			public override void setScaledLocation(float x, float y, Flush flush)
			{
				base.setScaledLocation(x, y, flush);
				Icon.scaleLocation(flush);
				CompleteHighlight.scaleLocation(flush);
				TurnedInHighlight.scaleLocation(flush);
				SelectionHighlight.scaleLocation(flush);
				TurnInAnim.scaleLocation(flush);
			}
		}
		
		#endregion
	}
}
