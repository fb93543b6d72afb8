/*
 * Pauses the game on death and offers ways out: restart the area, optionally with or without the
 * enemy upgrades, and then either return to the hub or quit to the main menu. Buttons stack down
 * from Y = 366 in steps of 64. While the screen is shown, Update drives the menu audio filter from
 * the transition position, and onExit sets it back to 0.
 */
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI {
	public class DeathMenuScreen : MenuScreen {

		public DeathMenuScreen( ScreenManager screenManager ) : base( screenManager ) {
			m_location = GUIConstants.NATIVE_CENTER;
			m_size = new Vector2( GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT );

			m_drawBorder = false;
			setBackColor( Color.Black.setOpacity( 0.5f ) );

			GamePadButtonTextColor = Color.Black;
			DrawGamePadTextOutline = false;

			SelectionChangeSound = "MenuSelect";

			// Create an image to display behind the title.
			createBackgroundImage( "Screen_Menus" );
			m_titleText = createTitleText();
			m_titleText.setLocation( new Vector2(GUIConstants.NATIVE_CENTER_X, 172 ) );
			m_titleText.setText( GameDataManager.getDisplayName( "DeathMenuScreenTitle" ) );

			Vector2 flushVector = new Vector2(GUIConstants.NATIVE_CENTER_X,366);

			GUIComponentButton restartButton = new GUIComponentButton( flushVector );
			MainMenuScreen.setOptionButtonStyle( restartButton );
			restartButton.setText(GameDataManager.getDisplayName("Restart Area"));
			restartButton.setPressSound( null );
			restartButton.OnActivated = clearIdolsAndRestart;
			m_components.Add( restartButton );
			selectComponent( restartButton );
			// With any enemy upgrades active, the first button becomes "without Idols" and a
			// second restart button that keeps them is added below it.
			if( ProgressHelper.getNumEnemyUpgradesActive() > 0 ) {
				restartButton.setText( GameDataManager.getDisplayName( "Restart without Idols" ) );
				flushVector.Y += 64;
				GUIComponentButton restartWithButton = new GUIComponentButton( flushVector );
				MainMenuScreen.setOptionButtonStyle( restartWithButton );
				restartWithButton.setText( GameDataManager.getDisplayName( "Restart with Idols" ) );
				restartWithButton.setPressSound( null );
				restartWithButton.OnActivated = restart;
				m_components.Add( restartWithButton );
			}
			
			// Returning to the hub is offered only when saving is allowed and the current map
			// permits it; otherwise the last button exits to the main menu. Either way it sits 64
			// below the last restart button.
			if( ProgressManager.AllowSave && World.getMap().Data.CanReturnToHub ) {
				flushVector.Y += 64;
			
				GUIComponentButton townButton = new GUIComponentButton( flushVector );
				MainMenuScreen.setOptionButtonStyle( townButton );
				townButton.setText( GameDataManager.getDisplayName( "Back to the Bastion" ) );
				townButton.setPressSound( null );
				townButton.OnActivated = returnToTown;
				
				addComponent( townButton );
			}
			else {
				flushVector.Y += 64;

				GUIComponentButton menuButton = new GUIComponentButton( flushVector );
				MainMenuScreen.setOptionButtonStyle( menuButton );
				menuButton.setText( GameDataManager.getDisplayName( "Exit to Main Menu" ) );
				menuButton.setPressSound( null );
				menuButton.OnActivated = exitToMenu;
				
				addComponent( menuButton );
			}
			
			// Without a mouse, the cancel button is disabled and cleared, and a Confirm prompt is
			// added.
			if( !ConfigOptions.UseMouse ) {
				GUIComponentButton cancelButton = createCancelButton();
				cancelButton.disable();
				cancelButton.clear();

				GUIComponentButton confirmButton = createConfirmButton();
				confirmButton.setText(GameDataManager.getDisplayName("Confirm"));
				cancelButton.setPressSound( "MenuBack" );
			}

			scaleForResolution();

			// Pause the game
			World.stop();

			AudioManager.PlayCue( "MenuOpenNEW" );

			CursorManager.show();
		}

		private void clearIdolsAndRestart() {
			restart();
			// Ranks are zeroed after restart has requested the new begin; each upgrade listed on
			// the "1_BaseAttacker" unit data gets its UPGRADE_RANKS counter set to 0.
			foreach( UpgradeData upgradeData in GameDataManager.getUnitData("1_BaseAttacker").Upgrades ) {
				ProgressManager.setCounter( ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name, 0 );
			}
		}

		private void restart() {
			ExitScreen();

			AudioManager.PlayCue( "MenuCloseNEW" );
			//Run the game again.
			World.getMap().wipeProgress();
			World.end( false );
			World.requestBegin( Map.getFullName( World.getMap().getName() ), World.BeginRequest.NOLOAD );
		}

		private void returnToTown() {
			ExitScreen();

			AudioManager.PlayCue( "MenuCloseNEW" );
			//Run the game again.
			World.getMap().wipeProgress();
			World.end( false );
			// Same teardown as restart, but the hub map is requested instead of the current one.
			World.requestBegin( Map.getFullName( "ProtoTown03" ) );
		}

		protected override void onExit() {
			base.onExit();
			// Resets the filter that Update set while the screen was shown.
			AudioManager.SetMenuFilterIntensity( 0 );
		}

		public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen ) {
			base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

			// For example, a TransitionPosition of 0.25 gives an intensity of 0.75.
			AudioManager.SetMenuFilterIntensity( 1 - TransitionPosition );
		}

		private void exitToMenu() {
			// Unlike restart, the world is ended before the screen exits and no map is requested;
			// a GameStartScreen is pushed instead.
			World.getMap().wipeProgress();
			World.end( false );

			ExitScreen();
			
			GameStartScreen mainMenu = new GameStartScreen( this.ScreenManager );
			this.ScreenManager.AddScreen( mainMenu );

			AudioHelper.NeverQueue( null );
		}
	}
}
