/*
 * Lists the *.sav files in the save container of the profile's save device as a grid of buttons
 * and loads the chosen one. The constructor lays the buttons out 12 per column and records each
 * column's size in m_columnLengths. HandleInput moves a row and column cursor over that grid and
 * selects the matching button. When a LOAD_SAVE button is activated, handleCommands closes the
 * screen, resets the app and loads progress from that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EasyStorage;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
	public class LoadSaveScreen : MenuScreen 
	{
		private GUIComponentButton m_lastModifiedMap;
		private List<GUIComponentButton> m_mapButtons = new List<GUIComponentButton>();
		// Constructor
		public LoadSaveScreen(ScreenManager screenManager) : base(screenManager) 
		{
            TransitionOnTime 				= TimeSpan.Zero;
            TransitionOffTime 				= TimeSpan.Zero;
			m_buttonArrangement 		    = ButtonArrangement.GRID;
            Vector2 buttonPos 				= m_location;
            // Columns start 150 units in from the title-safe left edge.
            buttonPos.X 					= GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 150f;
            buttonPos.Y 					= GUIConstants.NATIVE_TITLE_SAFE_AREA.Top;

			string                      lastModifiedMapName = null;
			DateTime                    lastModifiedDate    = DateTime.MinValue;
			int                         numButtons          = 0;
			float                       ogY                 = buttonPos.Y;
			ISaveDevice                 sd                  = ProfileManager.SaveDevice;
			string                      saveDir             = ProgressManager.SaveContainer;
			// The files come from the EasyStorage save device, inside the same container that
			// ProgressManager.load reads from below.
			string[]                    saves               = sd.GetFiles(saveDir, null, "*.sav");
			int                         columnNo            = 0;
			m_columnLengths.Add(0);
			for(int i = 0; i < saves.Length; ++i)
			{
				string        name              = saves[i];
				string        nameOnly          = Path.GetFileNameWithoutExtension(name);

				GUIComponentButton mapButton    = new GUIComponentButton(buttonPos);
				mapButton.setTextColor(Color.White);
				mapButton.setTextOutlineColor(Color.Black);
				mapButton.setCommand("LOAD_SAVE");
				mapButton.setCommandValue(name);
				mapButton.setText(nameOnly);
				mapButton.setJustification(Justification.CENTER);
				mapButton.setScale(0.36f);
				m_mapButtons.Add(mapButton);  
				m_components.Add(mapButton);
				numButtons++;

				// Uses the same layout as the map screen: every 12th button opens a new column 275
				// units to the right. For example, 25 saves give column lengths [12, 12, 1].
				m_columnLengths[columnNo]++;
				if((numButtons) % 12== 0)
				{
					buttonPos.X 	+= 275f;
					buttonPos.Y 	 = ogY;
					columnNo++;
					m_columnLengths.Add(0);
				}
				else
				{
					buttonPos.Y 	+= 72f;
				}
			}

			m_currentRow    = 0;
			m_currentColumn = 0;
			// The guard leaves nothing selected when there are no saves, instead of indexing an
			// empty list.
			if(m_mapButtons.Count > 0)
			{
				int index 			  = calcComponentNum();
				selectComponent(m_mapButtons[index]);
			}
			
            GUIComponentButton cancelButton = createCancelButton(this);
			cancelButton.setText(GameDataManager.getDisplayName("Cancel")); 
			// Cancel closes this screen through cancel instead of through a command.
			cancelButton.OnActivated        = cancel;
			cancelButton.setPressSound("MenuBack");
			buttonPos = getConfirmButtonLocation();
			m_lastModifiedMap = new GUIComponentButton(buttonPos);
			m_lastModifiedMap.setCommand("LOAD_MAP");
			m_lastModifiedMap.setCommandValue(lastModifiedMapName);
			m_lastModifiedMap.setText("Last Modified");
			m_lastModifiedMap.setGamepadButton(Buttons.Start);
			m_lastModifiedMap.setJustification(Justification.CENTER);
			m_components.Add(m_lastModifiedMap);
            scaleForResolution();
		}

		public override void HandleInput(InputHandler input)
		{
			// DPAD updating
			if(m_mapButtons.Count > 0)
			{
				if (input.wasDownPressed())
				{
					m_currentRow++;
					AudioManager.PlayCue("MenuCycling");
				}
				else if (input.wasUpPressed())
				{
					m_currentRow--;
					AudioManager.PlayCue("MenuCycling");
				}
				else if(input.wasRightPressed())
				{
					m_currentColumn++;
					AudioManager.PlayCue("MenuCycling");
				}
				else if(input.wasLeftPressed())
				{
					m_currentColumn--;
					AudioManager.PlayCue("MenuCycling");
				}
				// The column is fixed before the row, so the row is bounded by the new column's
				// length.
				m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
				m_currentRow 	= Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
				int index 			= calcComponentNum();

				// This clamp keeps the index inside m_mapButtons before it is used.
				index = Functions.clamp(index, 0, m_mapButtons.Count - 1);

				selectComponent(m_mapButtons[index]);
			}

			base.HandleInput(input);
		}

		private void cancel()
		{
			ExitScreen();
		}

		/// <summary>
		/// Handles the commands issued by the visual components.  Addresses the command and takes the associated action.
		/// </summary>
		protected override void handleCommands()
		{
			foreach (GUIComponent component in m_components)
			{
				ComponentCommand command = component.getCommand();
				// The first activated command is handled and cleared, then the loop stops; any
				// other command type is only cleared.
				if (command != null && command.Activated == true)
				{
					if(command.m_type.Equals("LOAD_SAVE"))
					{
						ExitScreen();
						string saveFilePath = command.m_value;

						// The reset runs before the load, so the state read from the save is not
						// wiped afterwards.
						App.reset();
						ProgressManager.load(ProgressManager.SaveContainer, saveFilePath, false);
					}
					command.Activated = false;
					return;
				}
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {                    
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}
	} // class
} // namespace
