/*
 * Builds a grid of buttons, one per map file found in the default map folder, plus a Cancel button
 * and a "Last Modified" button that Start on a gamepad presses. The constructor fills m_mapButtons
 * and m_columnLengths. HandleInput uses them to turn row and column moves into a selected button.
 * Each map button carries a LOAD_MAP command whose value is the file's full path. handleCommands
 * acts on the first activated command: it closes the screen and asks World to begin that map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
	public class LoadMapScreen : MenuScreen 
	{
		/// <summary>
		/// Loads whichever file returned by GetFiles has the newest write time; its command value
		/// is null when the folder has no map files.
		/// </summary>
		private GUIComponentButton  m_lastModifiedMap;
        private MainMenuScreen      m_originScreen;          
		/// <summary>
		/// Holds only the map buttons, in the order they were laid out column by column;
		/// HandleInput indexes this list by grid position.
		/// </summary>
		private List<GUIComponentButton> m_mapButtons = new List<GUIComponentButton>();
		// Constructor
		public LoadMapScreen(ScreenManager screenManager, 
                             MainMenuScreen origin) : base(screenManager) 
		{
            m_originScreen  				= origin;
            TransitionOnTime 				= TimeSpan.Zero;
            TransitionOffTime 				= TimeSpan.Zero;
			m_buttonArrangement 		    = ButtonArrangement.GRID;
            Vector2 buttonPos 				= m_location;
            buttonPos.X 					= GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 25f;
            buttonPos.Y 					= GUIConstants.NATIVE_TITLE_SAFE_AREA.Top;
			// Tracks the newest file seen so far; starting at DateTime.MinValue lets the first
			// file win the comparison.
			string                      lastModifiedMapName = null;
			DateTime                    lastModifiedDate    = DateTime.MinValue;
			int                         numButtons          = 0;
			float                       ogY                 = buttonPos.Y;
			string                      mapTestDir 		    = MapData.getDefaultMapPath();
			string[]                    maps                = Directory.GetFiles(mapTestDir, "*.map");
			int                         columnNo            = 0;
			m_columnLengths.Add(0);
			for(int i = 0; i < maps.Length; ++i)
			{
				string        name          = maps[i];
				string        mapName       = Path.GetFileName(name);
				DateTime      lastWriteTime = File.GetLastWriteTime(name);
				// This comparison runs before the extension check, so the newest file is picked
				// from everything GetFiles returned.
				if ((lastWriteTime > lastModifiedDate))
				{
					lastModifiedMapName = name;
					lastModifiedDate    = lastWriteTime;
				}
				if(mapName.Contains(".map"))
				{
					// Drops the last four characters for the label only, e.g. "ProtoTown03.map"
					// (15 chars) becomes "ProtoTown03", while the command value keeps the full
					// path.
					int length = mapName.Length;
					int trimLength = 4;
					mapName = mapName.Substring(0, length - trimLength);

					GUIComponentButton mapButton = new GUIComponentButton(buttonPos);
					mapButton.setTextColor(Color.White);
					mapButton.setTextOutlineColor(Color.Black);
            		mapButton.setCommand("LOAD_MAP");
            		mapButton.setCommandValue(name);
					mapButton.setText(mapName);
					mapButton.setJustification(Justification.CENTER);
					mapButton.setScale(0.36f);
                	m_mapButtons.Add(mapButton);  
            		m_components.Add(mapButton);
					numButtons++;

					// Counts this button in its column. Every 12th button then starts a new column
					// 275 units to the right at the top row, and other buttons step down 72 units.
					// For example, 14 maps leave m_columnLengths as [12, 2].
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
			}

			// Selection starts at the first grid cell, and the guard avoids indexing an empty list
			// when no maps exist.
			m_currentRow    = 0;
			m_currentColumn = 0;
			if(m_mapButtons.Count > 0)
			{
				int index 			  = calcComponentNum();
				selectComponent(m_mapButtons[index]);
			}

            GUIComponentButton cancelButton = createCancelButton(this);
			cancelButton.setText(GameDataManager.getDisplayName("Cancel")); 
            cancelButton.setPressSound("MenuBack");
			// Also add a "Last Modified" button which will load the most recently edited map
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
			if(!ConfigOptions.UseMouse && m_mapButtons.Count > 0)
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
				// The column is bounded first because the row's upper bound depends on that
				// column's length. For example, moving right from row 10 of a 12-row column into a
				// 2-row column limits the row to 0..1.
				m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
				m_currentRow 	= Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
				int num 				= calcComponentNum();

				// This clamp keeps the list index between 0 and the last map button before it is
				// used.
				num = Functions.clamp(num, 0, m_mapButtons.Count - 1);

				m_selectedComponent = m_mapButtons[num];
			}

			base.HandleInput(input);
			
			// Holding Y closes this screen and starts the map named ProtoTown03, whatever is
			// selected.
			if(input.isButtonDown(Buttons.Y))
			{
				ExitScreen();
				World.requestBegin(Map.getFullName("ProtoTown03"));
			}
		}

		/// <summary>
		/// Handles the commands issued by the visual components.  Addresses the command and takes the associated action.
		/// </summary>
		protected override void handleCommands()
		{
			// Only the first activated command found is acted on; its flag is reset and the method
			// returns, so one press triggers one action.
			foreach (GUIComponent component in m_components)
			{
				ComponentCommand command = component.getCommand();

				if (command != null && command.Activated == true)
				{
					if(command.m_type.Equals("LOAD_MAP"))
					{
						ExitScreen();
						string map                  = command.m_value;
						// The unlock receives the bare file name, while World receives the full
						// path.
						ProgressHelper.unlockMap(Path.GetFileNameWithoutExtension(map));
						World.requestBegin(map);
					}
					else if (command.m_type.Equals("CANCEL"))
					{
                        // CANCEL and MAIN_MENU both close this screen and open a new
                        // GameStartScreen.
                        ExitScreen();
                        GameStartScreen gameStartScreen = new GameStartScreen(ScreenManager);
                        ScreenManager.AddScreen(gameStartScreen);                    
					}
					else if(command.m_type.Equals("MAIN_MENU"))
					{
                        ExitScreen();
                        GameStartScreen gameStartScreen = new GameStartScreen(ScreenManager);
                        ScreenManager.AddScreen(gameStartScreen);          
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

		/// <summary>
		/// The empty override keeps the base class's cancel handling from running for this screen.
		/// </summary>
		protected override void OnCancel()
		{
		}
	} // class
} // namespace
