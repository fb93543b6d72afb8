/*
 * Builds a ten-slot grid of upgrades for the first player unit, pausing the world while it is open
 * and resuming it on exit. The constructor lays out the slots with setupItemButtons, adds a side
 * panel that Update refills through showInfo for the highlighted slot, and adds buttons that
 * differ when mouse input is on. HandleInput moves the selection by row and column and opens an
 * UpgradeInventoryScreen for an open slot, while handleCommands sends the cancel command to a
 * warning dialog or to exit. onExit compares the final slot names with those recorded at setup to
 * queue notices for new upgrades, then may play equip cues, limited to one per town visit outside
 * debug mode.
 */
using System;
using System.Collections.Generic;
using FENRELIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI {
	public class UpgradeLoadoutScreen : MenuScreen {

		/// <summary>
		/// Shared by every instance: holds the ProtoTown03 MAP_STARTS count from when an equip cue
		/// last played, so later openings during the same visit skip the cues. It starts at 0, so
		/// any visit count above 0 qualifies the first time.
		/// </summary>
		private static int			UPGRADE_LOADOUT_PER_TOWN_VISIT;

		private const float			SLOT_START_X	= 540f;
		private const float			AVAILABLE_Y		= 380f;
		private const float			UPGRADE_SPACING	= 160f;

		private MenuScreen			m_originScreen;
		private GUIComponentText	m_currentStateText;

		private GUIComponentText					m_selectionName;
		private GUIComponentImage					m_selectionImage;
		private GUIComponentTextBox					m_selectionDescription;
		/// <summary>
		/// Filled once by setupItemButtons with exactly ten slots in creation order; slot index i
		/// is the one unlocked at experience level i+1.
		/// </summary>
		private List<UpgradeComponent>				m_upgradeSlots = new List<UpgradeComponent>();
		/// <summary>
		/// Names of the upgrades that were slotted when the screen opened; onExit treats any slot
		/// name not in here as newly equipped.
		/// </summary>
		private List<string>						m_previousUpgrades = new List<string>();
		private bool								m_debug;

		public bool IsLoadoutAudioActive {
			get;
			set;
		}

		/// <summary>
		/// With debug set, onExit ignores the per-visit limit and does not stop after the first
		/// equip cue that plays.
		/// </summary>
		public UpgradeLoadoutScreen( ScreenManager screenManager, MenuScreen originScreen, bool debug ) : this( screenManager, originScreen ) {
			m_debug = debug;
		}
		
		public UpgradeLoadoutScreen( ScreenManager screenManager, MenuScreen originScreen ) : base( screenManager ) {
			m_originScreen = originScreen;
			IsLoadoutAudioActive = true;
			m_buttonArrangement = MenuScreen.ButtonArrangement.GRID;

			Vector2 location = m_location;
			float titleHeight = m_size.Y / 2.0f;
			createBackgroundImage( this, "Screen_Distillery" );

			m_titleText = MenuScreen.createTitleText( this );
			m_titleText.shiftLocation( new Vector2( 0.0f, -100.0f ) );
			m_titleText.setText( "" );
			
			Vector2 center = Vector2.Zero;
			center.X += 500f;
			center.Y += 250f;

			// These two counts decide later whether to show the "new upgrades available" panel.
			int unlockedCount = ProgressManager.getFlagSetCount( ProgressManager.FlagSet.UPGRADES_UNLOCKED );
			int viewedCount = ProgressManager.getFlagSetCount( ProgressManager.FlagSet.UPGRADES_VIEWED );

			// Also resets m_columnLengths, which HandleInput needs for grid navigation.
			setupItemButtons();

			// text shown on the right when an upgrade slot is highlighted 
			center.X = 0.8333f * m_size.X - 165;
			center.Y = getTitleLocation().Y;
			m_selectionName = new GUIComponentText( center );
			m_selectionName.setFont( Fonts.MEDIUM_LETTERS );
			m_selectionName.setTextColor( Color.Black );
			m_selectionName.setJustification( Justification.CENTER );
			if ( !Localization.isDefaultLang() ) {
				m_selectionName.modifyScale( 0.82f );
			}
			addComponent( m_selectionName );

			center.Y += 172;
			m_selectionImage = new GUIComponentImage( center );
			m_selectionImage.setJustification( Justification.CENTER );
			addComponent( m_selectionImage );

			center.Y += 110;
			
			int boxWidth = 420;
			m_selectionDescription = new GUIComponentTextBox( center - new Vector2( boxWidth / 2, 0 ) );
			m_selectionDescription.setTextColor( Color.Black );
			m_selectionDescription.DrawOutline = false;
			m_selectionDescription.setSize( boxWidth, 450 );
			addComponent( m_selectionDescription );

			Color stateColor = Color.White;
			m_currentStateText	= new GUIComponentText( new Vector2( 870 + 208, 265 - 170 ));
			m_currentStateText.setFont( Fonts.SMALL_LETTERS );
			m_currentStateText.setTextColor( stateColor );
			m_currentStateText.setOutlineColor( Color.Black );
			m_currentStateText.setJustification( Justification.RIGHT );
			addComponent( m_currentStateText );

			GUIComponentImage foreground = new GUIComponentImage(new Vector2(0, GUIConstants.NATIVE_SCREEN_HEIGHT));
			foreground.setTexture( "GUI\\Shell\\distillery_foreground_bottles" );
			foreground.setJustification( Justification.LEFT );
			foreground.setVerticalJustification( VerticalJustification.BOTTOM );
			addComponent( foreground );

			GUIComponentImage bald = new GUIComponentImage(new Vector2(-10, GUIConstants.NATIVE_SCREEN_HEIGHT));
			bald.setTexture( "GUI\\Shell\\distillery_character" );
			bald.setJustification( Justification.LEFT );
			bald.setVerticalJustification( VerticalJustification.BOTTOM );
			addComponent( bald );

			m_cancelButton = createCancelButton( this );
			m_cancelButton.setText( GameDataManager.getDisplayName( "Exit" ) );

			// In mouse mode the cancel button is moved and relabelled Confirm, and no confirm
			// button is created, so m_confirmButton stays null; showInfo checks for that.
			if ( ConfigOptions.UseMouse ) {
				m_cancelButton.shiftLocation( new Vector2( 474, -54 ) );
				m_cancelButton.setText( GameDataManager.getDisplayName( "Confirm" ) );
				m_cancelButton.setNormalTexture( "GUI\\Shell\\button_backing01" );
				m_cancelButton.setSelectedTexture( "GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero );
				SelectionChangeSound = "DistillerySelect";
			} else {
				m_confirmButton = createConfirmButton( this );
				m_confirmButton.setText( GameDataManager.getDisplayName( "Select" ) );
				m_confirmButton.setSelectedTexture( "GUI\\Shell\\Text_Highlight", GUIComponentButton.SelectionTextureType.UNDERLAY, new Vector2( -125, 0 ) );
			}

			setupInfoPanel();
			
			// The "new available" panel and cue are attempted only when the initial-info call
			// returns false and more upgrades are unlocked than have been viewed.
			if ( !displayInfoPanelOnce( GameDataManager.getDisplayName( "Distillery_Info_Initial" ) ) && unlockedCount > viewedCount ) {
				displayInfoPanelOnce( GameDataManager.getDisplayName( "Distillery_Info_NewAvailable" ) );
				ProgressManager.playCueOnce( "ProtoTown03_28" );
			}
			
			scaleForResolution();
			// Paired with World.resume in onExit.
			World.stop();
			AudioManager.PlayCue( "DistilleryOpen" );
			ProgressManager.playCueOnce( null );
			PlayerUnit unit = PlayerManager.getFirstPlayerUnit();
			// The first player unit's weapon activity is cancelled and the unit halted while the
			// menu is up.
			unit.cancelWeaponActivity();
			unit.stop();

		}

		/// <summary>
		/// An upgrade qualifies if it has a graphic, its unlocked flag is set and its rank counter
		/// is above 0; qualifying upgrades fill the first slots in list order, and any beyond ten
		/// are dropped. Slots at or above the experience level are closed; at level 3, slots 0-2
		/// stay open and slots 3-9 show "Level 4" to "Level 10". The slots form two rows of five at
		/// x = 460, 610 … 1060, with rows at y = 405 and 675.
		/// </summary>
		private void setupItemButtons() {
			List<UpgradeData> upgradeDatas = new List<UpgradeData>();
			foreach ( UpgradeData data in PlayerManager.getFirstPlayerUnit().getData().Upgrades ) {
				if ( data.Graphic != null && 
					ProgressManager.hasFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, data.m_name ) &&
					ProgressManager.getCounterValue( ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name ) > 0 ) {
					upgradeDatas.Add( data );
				}
			}

			// Tracing m_columnLengths: the first five items grow it from [0] to [1,1,1,1,1],
			// adding a column after each of the first four. The second five add one to each
			// existing column, ending at [2,2,2,2,2], five columns of two rows.
			int itemNumber = 0;
			int column = 0;
			m_columnLengths.Clear();
			m_columnLengths.Add( 0 );
			float stackX = 460;
			Vector2 stackLoc = new Vector2( stackX, 405 );
			int level = ProgressHelper.getExperienceLevel();
			for ( int i = 0; i < 10; ++i ) {
				UpgradeComponent btn = null;
				if ( i < upgradeDatas.Count ) {
					UpgradeData data = upgradeDatas[i];
					btn = new UpgradeComponent( data.m_name, data.Graphic, stackLoc );

					// Only real upgrades are recorded; empty slots have no name.
					m_previousUpgrades.Add( data.m_name );
				} else {
					btn = new UpgradeComponent( null, "Fx\\LightColumnA\\LightColumnA0050", stackLoc );
					btn.empty();
				}
				if ( i >= level ) {
					btn.close( GameDataManager.getDisplayName("Level") + " " + (i+1) );
				}
				addComponent( btn );	
				m_upgradeSlots.Add( btn );

				itemNumber++;
				m_columnLengths[column]++;
				if ( ( itemNumber % 5 ) == 0 ) {
					stackLoc.Y += 270;
					stackLoc.X = stackX;
					column = 0;
				} else {
					stackLoc.X += 150;
					column++;
					if ( itemNumber <= 5 ) {
						m_columnLengths.Add( 0 );
					}
				}
			}
		}

		/// <summary>
		/// Linear search of the first player unit's upgrade list by name; returns null when nothing
		/// matches.
		/// </summary>
		private UpgradeData getUpgradeData( string name ) {
			foreach ( UpgradeData upgrade in PlayerManager.getFirstPlayerUnit().getData().Upgrades ) {
				if( upgrade.m_name == name ) {
					return upgrade;
				}
			}
			return null;
		}

		public override void HandleInput( InputHandler input ) {
			// Ctrl+U with debug keys on sets the unlocked flag for every upgrade. Slots are built
			// only in the constructor, so the grid changes only on the next opening.
			if ( ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.isKeyDown( Keys.U ) ) {
				foreach ( UpgradeData upgradeData in PlayerManager.getFirstPlayerUnit().getData().Upgrades ) {
					ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, upgradeData.m_name );
				}
			}
			// All input, including the base handling, is ignored while the info panel is still
			// visible.
			if ( m_infoText != null && m_infoText.FadeOpacity > 0 ) {
				return;
			}
			// Select on any slot that is not closed, whether filled or empty, opens the inventory
			// submenu for that slot. The return skips the base handling for this frame.
			if ( input.wasSelectPressed() ) {
				UpgradeComponent component = m_selectedComponent as UpgradeComponent;
				if ( component != null && !component.isClosed() ) {
					UpgradeInventoryScreen submenu = new UpgradeInventoryScreen( this.ScreenManager, this, component );
					this.ScreenManager.AddScreen( submenu );
					return;
				}
			}
			// Keyboard and gamepad navigation is throttled to one move per 0.08 seconds. After
			// that delay the clamp-and-select steps below run every frame, even with no direction
			// pressed.
			if ( !ConfigOptions.UseMouse && m_upgradeSlots.Count > 0 && ScreenManager.isTimePast( m_lastSelectionTime + 0.08f ) ) {
				if ( input.wasDownPressed() ) {
					m_currentRow++;
					AudioManager.PlayCue( "DistillerySelect" );
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if ( input.wasUpPressed() ) {
					m_currentRow--;
					AudioManager.PlayCue( "DistillerySelect" );
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if ( input.wasRightPressed() ){
					m_currentColumn++;
					AudioManager.PlayCue( "DistillerySelect" );
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				} else if (input.wasLeftPressed()) {
					m_currentColumn--;
					AudioManager.PlayCue( "DistillerySelect" );
					m_lastSelectionTime = ScreenManager.getElapsedTime();
				}

				// The column is kept within 0 to 4 and the row within that column's length, 0 to
				// 1, before they are turned into a slot index.
				m_currentColumn = Functions.wrap( m_currentColumn, 0, m_columnLengths.Count - 1 );
				m_currentRow = Functions.wrap( m_currentRow, 0, m_columnLengths[m_currentColumn] - 1 );
				if ( m_upgradeSlots.Count > 0 ) {
					int componentNum = calcComponentNumRowFirst();
					// The clamp keeps the index within the ten slots.
					componentNum = Functions.clamp( componentNum, 0, m_upgradeSlots.Count - 1 );
					selectComponent( m_upgradeSlots[componentNum] );
				}
			}
			base.HandleInput(input);
		}

		/// <summary>
		/// The chosen loadout is applied to the player with rebuildUpgrades before the screen
		/// closes. The closing cue depends on whether any slot is filled.
		/// </summary>
		public void exit() {
			PlayerManager.getPlayer().rebuildUpgrades();
			ExitScreen();

			if ( hasFilledSlot() ) {
				AudioManager.PlayCue( "DistilleryConfirm" );
			} else {
				AudioManager.PlayCue( "MenuClose" );
			}
		}

		/// <summary>
		/// Clears the unit's thought bubble, then queues one entry, in green with a white outline,
		/// for each slot whose name was not slotted at open. An upgrade that was only moved to
		/// another slot is not announced.
		/// </summary>
		protected override void onExit() {
			base.onExit();
			World.resume();
			AudioManager.SetMenuFilterIntensity( 0.0f );
			
			PlayerUnit unit = PlayerManager.getFirstPlayerUnit();
			unit.ThoughtBubble.clear();
			foreach ( UpgradeComponent comp in m_upgradeSlots ) {
				if ( comp.Name != null && !m_previousUpgrades.Contains( comp.Name ) ) {
					UnitThoughtBubble.StatusFx fx = unit.ThoughtBubble.queue( comp.IconName, GameDataManager.getDisplayName( comp.Name ), 0.4f );
					if ( fx != null ) {
						fx.TextColor = new Color( 32, 145, 31 );
						fx.TextOutlineColor = Color.White;
					}
				}
			}

			// With loadout audio off, the notices above are still queued but no equip cue plays.
			if ( !IsLoadoutAudioActive ) {
				return;
			}
			// Example: if the stored value is 0 and the map counter is 2, the cues proceed. When a
			// cue plays the stored value becomes 2, so reopening during that same visit returns
			// here.
			int visits = ProgressManager.getCounterValue(ProgressManager.CounterSet.MAP_STARTS, "ProtoTown03");
			if ( visits <= UPGRADE_LOADOUT_PER_TOWN_VISIT && !m_debug ) {
				return;
			}

			// Slots are scanned from last to first, so later slots win. Empty slots, and names
			// without an entry in the equip-cue table, are skipped. The loop stops only once
			// playCueOnce reports that a cue played, and never stops early in debug mode.
			for ( int i = m_upgradeSlots.Count - 1; i >= 0; --i ) {
				UpgradeComponent comp = m_upgradeSlots[i];
				if ( comp.Name == null ) {
					continue;
				}
				string cue;
				if ( !AudioCues.UPGRADE_LOADOUT_SCREEN_EQUIP_ONCE.TryGetValue( comp.Name, out cue ) ) {
					continue;
				}
				if ( ProgressManager.playCueOnce( cue ) ) {
					if ( !m_debug ) {
						UPGRADE_LOADOUT_PER_TOWN_VISIT = visits;
						break;
					}
				}
			}
		}

		/// <summary>
		/// When a submenu closes and at least one slot is filled, the "equipped" info panel is
		/// shown once.
		/// </summary>
		public override void onChildExited() {
			if ( hasFilledSlot() ) {
				displayInfoPanelOnce( GameDataManager.getDisplayName( "Distillery_Info_Equipped" ) );
			}
			base.onChildExited ();
		}

		/// <summary>
		/// The first activated command found is consumed (Activated reset) and ends the scan,
		/// whatever its type; only CANCEL triggers anything.
		/// </summary>
		protected override void handleCommands() {
			foreach( GUIComponent component in m_components ) {
				int characterLevel = ProgressHelper.getExperienceLevel();
				ComponentCommand command = component.getCommand();
				if ( command != null && command.Activated ) {
					if( command.m_type.Equals("CANCEL") ) {
						// The warning dialog appears only if an open slot is still empty and
						// loadout warnings are enabled; closed empty slots do not count.
						if ( hasEmptySlot() && ConfigOptions.LoadoutWarnings ) {
							UnmaxedUpgradesConfirmDialog dialog = new UnmaxedUpgradesConfirmDialog( this.ScreenManager, this );
							this.ScreenManager.AddScreen( dialog );
						} else {
							exit();
						}
					}
					command.Activated = false;
					return;
				}
			}
		}

		private bool hasEmptySlot() {
			foreach ( UpgradeComponent slot in m_upgradeSlots ) {
				if ( slot.Name == null && !slot.isClosed() ) {
					return true;
				}
			}
			return false;
		}

		private bool hasFilledSlot() {
			foreach( UpgradeComponent slot in m_upgradeSlots ) {
				if ( slot.Name != null ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The menu audio filter follows the screen transition (1 - TransitionPosition). Only the
		/// selected slot is highlighted, and its info is rewritten every frame.
		/// </summary>
		public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen ) {
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			AudioManager.SetMenuFilterIntensity( 1.0f - TransitionPosition );
			
			foreach ( UpgradeComponent component in m_upgradeSlots ) {
				if ( component == m_selectedComponent ) {
					component.Highlight = true;
					showInfo( component );
				} else {
					component.Highlight = false;
				}
			}
		}

		/// <summary>
		/// Closed slots show the locked text and disable the confirm button. Other slots re-enable
		/// it, then show either the empty text or the matching upgrade's name, graphic, stats and
		/// description.
		/// </summary>
		private void showInfo( UpgradeComponent upgradeButton ) {
			if ( upgradeButton.isClosed() ) {
				showLockedInfo( m_upgradeSlots.IndexOf( upgradeButton ) );
				if ( m_confirmButton != null ) {
					m_confirmButton.disable();
				}
				return;
			}
			else if ( m_confirmButton != null ) {
				m_confirmButton.enable();
			}
			string upgradeName = upgradeButton.Name;
			if ( upgradeName == null ) {
				showEmptyInfo();
				return;
			}
			PlayerUnit unit = PlayerManager.getPlayer().getUnit();
			UpgradeData data = null;
			foreach ( UpgradeData upgrade in unit.getData().Upgrades ) {
				if ( upgrade.m_name == upgradeName ) {
					data = upgrade; break;
				}
			}

			m_selectionName.setText( GameDataManager.getDisplayName( upgradeName ) );
			m_selectionImage.setTexture( data.Graphic );
			m_selectionDescription.setStatSource( data );
			m_selectionDescription.setText( GameDataManager.getDescription( upgradeName ) );
			Vector2 dimensions = m_location;
			dimensions.X = 0.83333333333333f * m_size.X - 40;
			dimensions.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Y + 300;
		}

		private void showEmptyInfo() {
			m_selectionName.setText( GameDataManager.getDisplayName( "Empty" ) );
			m_selectionImage.clear();
			m_selectionDescription.setText( GameDataManager.getDisplayName( "EmptySpiritSlotInfo" ) );
		}
		private void showLockedInfo( int index ) {
			m_selectionName.setText( GameDataManager.getDisplayName( "Locked" ) );
			m_selectionImage.clear();
			// Example: index 3 reads "... 4 ...", matching the "Level 4" label that
			// setupItemButtons put on the same slot.
			m_selectionDescription.setText( GameDataManager.getDisplayName( "LockedSpiritInfoA" ) + " " + (index+1) + " " + GameDataManager.getDisplayName( "LockedSpiritInfoB" ) );
		}

		/// <summary>
		/// One grid slot, drawn from an icon, an empty-slot light animation, a highlight image, a
		/// door panel and its label. A null Name means the slot is empty, and the slot counts as
		/// closed exactly when the door panel is visible.
		/// </summary>
		public class UpgradeComponent : GUIComponent {
			public string Name {
				get;
				private set;
			}
			public string IconName {
				get;
				private set;
			}
			GUIComponentAnimation EmptySlotFx; //empty
			GUIComponentImage Icon; //equipped
			GUIComponentImage IconHighlight; //highlight
			GUIComponentImage ClosedPanel; //closed
			GUIComponentText ClosedText;
			public bool Highlight {
				get;
				set;
			}
			public bool Dim {
				get;
				set;
			}
			public bool Selected;


			public UpgradeComponent( string name, string icon, Vector2 location ) : base(location) {
				// Worked example for a slot at (460, 405): the icon is bottom-justified at (458,
				// 353), the highlight is at (458, 247), the door is at (459, 247) and the label is
				// at (430, 247).
				location.Y -= 52;

				//base ghost
				Icon = new GUIComponentImage( location + new Vector2(-2, 0) );
				Icon.setJustification( Justification.CENTER );
				Icon.setVerticalJustification( VerticalJustification.BOTTOM );
				Icon.setScale( 0.8f );

				//base: empty
				EmptySlotFx = new GUIComponentAnimation( Icon.getLocation() );
				EmptySlotFx.setAnimation( "DistilleryLight" );
				EmptySlotFx.hide();

				location.Y -= 106;
				location.X -= 5;
				IconHighlight = new GUIComponentImage( location + new Vector2(3, 0) );
				IconHighlight.setJustification( Justification.CENTER );
				IconHighlight.setVerticalJustification( VerticalJustification.CENTER );
				IconHighlight.setTexture( "GUI\\Shell\\distillery_highlight" );

				ClosedPanel = new GUIComponentImage( location + new Vector2(4, 0) );
				ClosedPanel.setJustification( Justification.CENTER );
				ClosedPanel.setVerticalJustification( VerticalJustification.CENTER );
				ClosedPanel.setTexture( "GUI\\Shell\\distillery_cubby_door" );
				ClosedPanel.hide();

				location.X -= 25;
				ClosedText = new GUIComponentText( location );
				ClosedText.setFont( Fonts.MEDIUM_LETTERS );
				ClosedText.setTextColor( GUIConstants.MENU_TITLE_COLOR );
				ClosedText.setOutlineColor( GUIConstants.MENU_TITLE_OUTLINE_COLOR );
				ClosedText.setJustification( Justification.CENTER );
				ClosedText.Angle = 1.134464f;
				ClosedText.setScale( 0.8f );
				ClosedText.hide();

				setCommand( "SELECT_UPGRADE" );

				slot( name, icon );
			}

			/// <summary>
			/// Every child is moved to the given point itself, without the offsets the constructor
			/// applied.
			/// </summary>
			public override void setLocation(Vector2 location) {
				base.setLocation(location);
				IconHighlight.setLocation(location);
				Icon.setLocation(location);
				ClosedPanel.setLocation(location);
				ClosedText.setLocation(location);
			}

			public override void postActivated() {
				Highlight = false;
			}

			/// <summary>
			/// The icon is hidden and the light animation shown in its place.
			/// </summary>
			public void empty() {
				Icon.hide();
				EmptySlotFx.show();
			}
			/// <summary>
			/// The icon is not hidden, so a closed slot's icon is drawn beneath the door, which
			/// Draw renders after it.
			/// </summary>
			public void close(string text) {
				ClosedPanel.show();
				ClosedText.setText( text );
				ClosedText.show();
				EmptySlotFx.hide();
			}
			public bool isClosed() {
				return ClosedPanel.isVisible();
			}
			/// <summary>
			/// A null icon leaves the current icon and animation visibility as they are. The
			/// command value follows the name, so an empty slot carries null.
			/// </summary>
			public void slot( string name, string icon ) {
				Name = name;
				IconName = icon;
				if ( icon != null ) {
					Icon.show();
					Icon.setTexture( icon );
					EmptySlotFx.hide();
				}

				setCommandValue( name );
			}

			public override void clear() {
				base.clear();
			}

			/// <summary>
			/// The slot is dimmed, shows the unknown icon and loses its command.
			/// </summary>
			public void setLocked() {
				Dim = true;
				Icon.setTexture( "GUI\\Icons\\Icon_Unknown" );
				clearCommand();
			}

			public override void Update( GameTime gameTime ) {
				EmptySlotFx.Update( gameTime );
				base.Update( gameTime );
			}

			/// <summary>
			/// The draw order puts the door and label over the icon and animation, and the
			/// highlight over everything.
			/// </summary>
			public override void Draw( SpriteBatch spriteBatch ) {
				Icon.Draw( spriteBatch );
				EmptySlotFx.Draw( spriteBatch );
				ClosedPanel.Draw( spriteBatch );
				ClosedText.Draw( spriteBatch );

				if ( Highlight ) {
					IconHighlight.Draw( spriteBatch );
				}

				base.Draw( spriteBatch );
			}

			public override bool isSelectable() {
				return true;
			}

			/// <summary>
			/// The highlight image's rectangle is the slot's hit area.
			/// </summary>
			public override Rectangle getArea() {
				return IconHighlight.getArea();
			}

			public override void modifyScale( float modifier ) {
				base.modifyScale( modifier );
				Icon.modifyScale( modifier );
				EmptySlotFx.modifyScale( modifier );
				IconHighlight.modifyScale( modifier );
				ClosedPanel.modifyScale( modifier );
				ClosedText.modifyScale( modifier );
			}

			public override void setScaledLocation( float x, float y, GUIComponent.Flush flush ) {
				base.setScaledLocation(x, y, flush);
				Icon.scaleLocation( flush );
				EmptySlotFx.scaleLocation( flush );
				IconHighlight.scaleLocation( flush );
				ClosedPanel.scaleLocation( flush );
				ClosedText.scaleLocation( flush );
			}
		}
	}
}
