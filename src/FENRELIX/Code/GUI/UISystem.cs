/*
 * Base for screen-space GUI groups: it owns a flat list of components and a list of child
 * UISystems, and forwards update, draw, input, click and reset calls down that tree. Update always
 * runs, subsystems first and then components, while Draw is skipped whenever either the internal
 * visible flag or UserVisible is false. Draw handles components before subsystems, and each
 * subsystem's own flags decide whether it draws.
 */
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
	public class UISystem
	{
		protected Vector2 m_location = Vector2.Zero;
		protected bool m_visible = true;
		protected List<GUIComponent> m_components = new List<GUIComponent>();
		// Subsystems are stacked GUI systems owned by this system.
		protected List<UISystem> m_subsystems = new List<UISystem>();

		// Tells us if we're currently displaying this UISystem (it will always be updated and drawn,
		// but based on whether this is true we will choose to show it to the world or not)
		public bool UserVisible { get; set; }

		public UISystem()
		{
			UserVisible = true;
		}

		public UISystem( Vector2 location )
		{
			UserVisible = true;
			// setLocation is virtual, so a derived override runs here before the derived
			// constructor body.
			setLocation( location );
		}

		public virtual void reset()
		{
			foreach ( UISystem component in m_subsystems )
			{
				component.reset();
			}
		}

		public virtual void setLocation( Vector2 location )
		{
			m_location = location;
		}

		public virtual void Update( GameTime gameTime )
		{
			foreach ( UISystem system in m_subsystems )
			{
				system.Update( gameTime );
			}
			foreach( GUIComponent component in m_components )
			{
				component.Update( gameTime );
			}
		}

		public virtual void Draw( SpriteBatch spriteBatch )
		{
			// Both flags must be true to draw; hiding stops drawing but not updating.
			if ( !m_visible || !UserVisible )
			{
				return;
			}

			foreach ( GUIComponent component in m_components )
			{
				component.Draw( spriteBatch );
			}
			foreach ( UISystem subsystem in m_subsystems )
			{
				subsystem.Draw( spriteBatch );
			}
		}

		protected void hideAllComponents()
		{
			foreach ( GUIComponent component in m_components )
			{
				component.hide();
			}
		}

		protected void showAllComponents()
		{
			foreach( GUIComponent component in m_components )
			{
				component.show();
			}
		}

		public virtual bool handleInput( InputHandler input )
		{
			// A press of A clicks this system's own components at the cursor; each subsystem then
			// checks the same input itself, and the result is always false.
			if ( input.wasButtonPressed( Buttons.A ) )
			{
				notifyOwnComponentsOfClick( input.getCursorLocation(), input.getPlayerIndex() );
			}
			foreach ( UISystem subsystem  in m_subsystems )
			{
				subsystem.handleInput( input );
			}
			return false;
		}

		private void notifyOwnComponentsOfClick( Vector2 clickLocation, PlayerIndex playerIndex )
		{
			foreach ( GUIComponent component in m_components )
			{
				// Every component containing the point is clicked, so overlapping components all
				// receive it.
				if ( component.contains( clickLocation ) )
				{
					component.onClicked( playerIndex );
				}
			}
		}

		protected virtual void handleCommands()
		{
			foreach ( UISystem subsystem in m_subsystems )
			{
				subsystem.handleCommands();
			}
		}

		public void notifyComponentsOfClick( Vector2 clickLocation, PlayerIndex playerIndex )
		{
			// Clicks own components first, then recurses through every subsystem regardless of
			// visibility.
			notifyOwnComponentsOfClick( clickLocation, playerIndex );
			foreach ( UISystem system in m_subsystems )
			{
				system.notifyComponentsOfClick( clickLocation, playerIndex );
			}
		}

		protected void clearComponents()
		{
			foreach ( GUIComponent component in m_components )
			{
				component.clear();
			}
		}

		public virtual void show()
		{
			m_visible = true;
		}

		public virtual void hide()
		{
			m_visible = false;
		}

		public void toggleVisible()
		{
			m_visible = !m_visible;
		}

		public void markComponentsInGame()
		{
			foreach ( GUIComponent component in m_components )
			{
				component.markInGame();
			}
		}
	}
}
