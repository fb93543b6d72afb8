using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.DataStructures;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
	//
	// This GameScreen is the thing that actually has all of the game world stuff on it.
	// We have other GameScreens like a main menu or pause menu that all will be checkpoints
	// in a stack of GameScreens.  THIS one's the guts that makes the game run, ultimately.
	//
	public class GameplayScreen : GameScreen, IDisposable
	{
		/// <summary>
		/// The world and HUD fields are static, so each new GameplayScreen replaces the objects
		/// that the static helpers below act on.
		/// </summary>
		public GameplayScreen(ScreenManager screenManager, InGameUI inGameUI, Map map, World world,
			BloomComponent fullscreenBloom,
			LightComponent lightComponent,
			RainComponent backgroundFlyers, RainComponent foregroundFlyers)
		{
			ScreenManager = screenManager;
			m_fullscreenBloom = fullscreenBloom;
			m_lightComponent = lightComponent;
			m_backgroundFlyers = backgroundFlyers;
			m_foregroundFlyers = foregroundFlyers;

			m_world = world;
			m_inGameUI = inGameUI;

			// Draw uses these half-second transitions to fade the back buffer in from black while
			// the screen is transitioning on.
			TransitionOnTime  = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
		}

		// Load graphics content.
		public override void LoadContent()
		{
			m_lowHealthTexture = AssetManager.getTexture("Backgrounds\\Berserk");
			m_lowHealthEffect = AssetManager.getEffect("Shroud");

			base.LoadContent();
		}

		// Unload graphics content.
		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		//
		// Update the world, primarily.  Also some other stuff.
		//
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// Should only move the world if the window is active... prevent things from going crazy if
			// you play an hour, pause the game, play for an hour, then pause it again.
			if (ScreenManager.Game.IsActive || (bool)ConfigOptions.RequireFocusToUpdate == false)
			{
				// The world cursor is used only while this screen has focus; any screen on top
				// gets the menu cursor instead.
				if (IsActive)
				{
					Cursor.setInWorld();
				}
				else
				{
					// Forces the UI cursor visible and hides the world cursor.
					Cursor.setInMenu();
				}

				// A pending begin is handled before the in-progress check, so a world that begins
				// now also gets its first update in this same call.
				if (World.IsBeginRequested)
				{
					World.begin();
				}

				if (World.isInProgress())
				{
					// The tutorial and HUD update before the world, so during this call they see
					// the state the world had before its update.
					TutorialManager.update();
					m_inGameUI.Update(gameTime);
					m_world.update(gameTime);
				}
			}
		}

		public override void HandleInput(InputHandler input)
		{
			base.HandleInput(input);

			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Input stops here while exiting, while another screen has focus, or before the world
			// has begun.
			if (IsExiting)
			{
				return;
			}

			if (!IsActive)
			{
				return;
			}

			if (!World.isInProgress())
			{
				// Nothing to control (yet).
				return;
			}

			m_inGameUI.handleInput(input);
			Debug.handleInput(input);

			// Debug keys work only when the config flag is set: F11 toggles camera tracking of
			// players and F12 toggles HUD visibility.
			if (m_world != null && (bool)ConfigOptions.DebugKeysEnabled)
			{
				if (input.wasKeyPressed(Keys.F11))
				{
					Camera.TrackPlayers = !Camera.TrackPlayers;
				}

				if (input.wasKeyPressed(Keys.F12))
				{
					m_inGameUI.UserVisible = !m_inGameUI.UserVisible;
				}
			}
		}

        public void applyHealthFx(SpriteBatch spriteBatch, GameTime gameTime)
        {
			if (!World.isInProgress())
			{
				// Nothing to control (yet).
				return;
			}

            Rectangle screenArea = App.getScreenArea();
			Unit player = PlayerManager.getFirstPlayerUnit();

			if (player != null)
			{
				float healthFraction = player.getHealthFraction();

				// low health fx
				float lowHealthThreshold = 1f - (float)ConfigOptions.ShroudHealthThreshold;
				if (healthFraction < lowHealthThreshold && healthFraction > 0f)
				{
					// This rescales health into 0..1 across the low band. For example, health 0.15
					// with threshold 0.3 gives a radius of 0.5.
					healthFraction /= lowHealthThreshold;

					// pulse it
					Color maskColor = Color.Red;
					// The pulse runs from 0 to 1 with period ShroudPulsePeriod in milliseconds; a
					// period of 1000 gives one pulse per second.
					float pulse = (float)(Math.Sin((gameTime.TotalGameTime.TotalMilliseconds * 2 * Math.PI) / (float)ConfigOptions.ShroudPulsePeriod) + 1) / 2;
					maskColor.A = (byte)(255 * MathHelper.Lerp((float)ConfigOptions.ShroudMinTransparency, (float)ConfigOptions.ShroudMaxTransparency, pulse));

					// apply shader
					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, m_lowHealthEffect);
					// With Deferred sorting nothing is drawn until End, so setting Radius after
					// Begin still applies to this draw.
					m_lowHealthEffect.Parameters["Radius"].SetValue(healthFraction);
					spriteBatch.Draw(m_lowHealthTexture, screenArea, maskColor);
					spriteBatch.End();
				}
			}
        }

		//
		// Draw our stuff - scene and objects under UI and then objects and UI on top of that.
		// Also the debug display and some other stuff.
		//
		public override void Draw(GameTime gameTime)
		{
			m_world.Draw(ScreenManager.SpriteBatch, gameTime);

			// The viewport is captured before the bloom pass and written back after it, so the
			// passes that follow draw to the same viewport.
			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			m_fullscreenBloom.Draw(null, null, new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height));
			ScreenManager.GraphicsDevice.Viewport = viewport;

			using (PerfMarker marker = new PerfMarker(PerfTimerManager.FgFlyer))
			{
				m_foregroundFlyers.Draw(gameTime);
			}

			// fullscreen fx
            applyHealthFx(ScreenManager.SpriteBatch, gameTime);
            // The vignette frame is drawn with the same effect as the low-health shroud.
            Camera.drawVignetteFrame(ScreenManager.SpriteBatch, m_lowHealthEffect);

			m_lightComponent.Draw(gameTime);
			
			// The HUD, debug text and camera overlay are drawn last, on top of the bloom, flyer,
			// shroud and lighting passes.
			ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			m_inGameUI.Draw(ScreenManager.SpriteBatch);
			Debug.Draw(ScreenManager.SpriteBatch);
			Camera.Draw(ScreenManager.SpriteBatch, gameTime);
			ScreenManager.SpriteBatch.End();

			// If the game is fading in, we don't want to draw the menus
			// until we're all the way faded in.  :)
			if (ScreenState == ScreenState.TransitionOn && TransitionPosition > 0f)
			{
				// TransitionAlpha rises as the screen fades in, so the black overlay goes from 255
				// down to 0.
				ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
			}

			base.Draw(gameTime);
		}

        #region Static methods

		/// <summary>
		/// Allow others to know immediately to hide everything, because
		/// the world has begun to change.
		/// </summary>
		public static void hideInGameUI()
		{
			// These helpers act on the HUD of the most recently constructed GameplayScreen.
			m_inGameUI.hide();
		}

		/// <summary>
		/// Allow others to instantly fade out the HUD
		/// </summary>
		public static void instantFadeOutUI()
		{
			m_inGameUI.instantFadeOut();
		}

		/// <summary>
		/// Allow others to know that they should be visible now.
		/// </summary>
		public static void showInGameUI()
		{
			m_inGameUI.show();
		}

		#endregion Static methods

        #region Getters

		//
		// Some methods to expose the game elements to any observers.
		//
		public static InGameUI getInGameUI()
		{
			return m_inGameUI;
		}

		#endregion Getters

		#region Freeze Detection

		~GameplayScreen()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this)
				{
				}
			}
		}

		#endregion
		#region Data members

		// Major screen functions.  Sub-objects to this screen.
		static World			m_world;
		static InGameUI			m_inGameUI;

		TextureHandle			m_lowHealthTexture;
		Effect                  m_lowHealthEffect;

		// BloomEffect must be read in Screen; this is just a reference
        private BloomComponent m_fullscreenBloom;
        private LightComponent m_lightComponent;
        private RainComponent m_backgroundFlyers;
        private RainComponent m_foregroundFlyers;

		#endregion
	}
}
