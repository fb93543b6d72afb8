/*
 * Runs the credits over a running game and closes them when the scroll finishes, when no world is
 * in progress, or on a cancel command. Closing ends the world and shows the new-game-plus unlock
 * screen after the first story completion; otherwise it shows the start screen if none is open.
 */
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI {
	public class EndCreditsScreen : CreditsScreen {
		
		/// <summary>
		/// Set once Update has called closeScreen, so the finish check does not call it again every
		/// frame.
		/// </summary>
		private bool m_closedScreen;

		public EndCreditsScreen( ScreenManager screenManager ) : base( screenManager, true ) {

		}

		public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen ) {
			base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

			if( !m_closedScreen ) {
				if( isDone() || !World.isInProgress() ) {
					closeScreen();
					m_closedScreen = true;
				}
			}
		}

		protected override void handleCommands() {
			// Look for component commands.
			foreach( GUIComponent component in m_components ) {
				ComponentCommand command = component.getCommand();
				if( command != null && command.Activated ) {
					// Go back if at the main menu.
					if( command.m_type.Equals( "CANCEL" ) ) {
						closeScreen();
					}

					command.Activated = false;
					break;
				}
			}
		}

		private void closeScreen() {
			// IsExiting guards against a second close, since both Update and a cancel command can
			// call this.
			if( IsExiting ) return;

			ExitScreen();
			World.end();

			// Only a completion count of exactly 1 shows the unlock screen.
			if( ProgressManager.getCounterValue( ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS ) == 1 ) {
				NewGamePlusUnlockScreen unlockScreen = new NewGamePlusUnlockScreen( this.ScreenManager );
				this.ScreenManager.AddScreen( unlockScreen );
			}
			else {
				System.Type type = typeof( GameStartScreen );
				if( !this.ScreenManager.hasScreen( type.ToString() ) ) {
					GameStartScreen screen = new GameStartScreen( this.ScreenManager );
					this.ScreenManager.AddScreen( screen );
				}
			}
		}
	}
}
