/*
 * Runs an animated title screen. Three logo layers rise from below and settle near the top, a
 * full-screen box fades out, and a start prompt fades in after three seconds, while timed sounds
 * and dust bursts play. Any mouse click, gamepad button or key, or a set DirectLoad option, opens
 * the game start screen and closes this one. Foreground flyer effects are loaded in the
 * constructor, then updated and drawn alongside the screen.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;

namespace FENRELIX.Code.GUI
{
	public sealed class ControllerStartScreen : MainMenuScreen
	{
		private GUIComponentImage m_startPanel;
		private GUIComponentButton m_startButton;
		private GUIComponentBox m_box;
		/// <summary>
		/// Native-space point at the horizontal center with y 1480. The logo layers start here, and
		/// their rise is measured from it.
		/// </summary>
		Vector2 START_LOCATION = new Vector2(GUIConstants.NATIVE_CENTER_X, 1480);

		private GUIComponentImage m_woodPanel;
		private GUIComponentImage m_brickPanel;
		private GUIComponentImage m_textPanel;
		/// <summary>
		/// Counts the timeline events Update has already fired, so each of the four fires once and
		/// in order.
		/// </summary>
		private int m_eventCount;

		public ControllerStartScreen(ScreenManager screenManager)
			: base(screenManager, true)
		{
			createBackgroundImage(this, "Screen_Start");

			createComponents();

			scaleForResolution();

			App.getForegroundFlyers().LoadSettings("StartScreen");
			App.getForegroundFlyers().Active = true;
			CursorManager.Visible = false;
		}

		public override void LoadContent()
		{
			AudioManager.Reset();
			AudioManager.fadeIn(0.5f);
			AudioManager.playMusic("TownMusicRough");
		}

		protected override void createComponents()
		{
			m_woodPanel = new GUIComponentImage(START_LOCATION);
			m_woodPanel.setJustification(Justification.CENTER);
			m_woodPanel.setTexture("GUI\\Logo_Wood");
			makePulse(m_woodPanel);
			addComponent(m_woodPanel);

			m_brickPanel = new GUIComponentImage(START_LOCATION);
			m_brickPanel.setJustification(Justification.CENTER);
			m_brickPanel.setTexture("GUI\\Logo_Brick");
			makePulse(m_brickPanel);
			addComponent(m_brickPanel);

			m_textPanel = new GUIComponentImage(START_LOCATION);
			m_textPanel.setJustification(Justification.CENTER);
			m_textPanel.setTexture("GUI\\Logo_Text");
			makePulse(m_textPanel);
			addComponent(m_textPanel);

			m_box = new GUIComponentBox(Vector2.Zero);
			m_box.setColors(Color.Transparent, new Color(221, 237, 192));
			m_box.setSize(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);
			addComponent(m_box);

			// The prompt sits 200 units below the screen's own location. It and its panel start
			// fully faded out so that Update can fade them in.
			Vector2 pos = m_location + new Vector2(0f, 200f);

			m_startPanel = new GUIComponentImage(pos);
			m_startPanel.setJustification(Justification.CENTER);
			m_startPanel.setTexture("GUI\\Text_Highlight_03");
			m_startPanel.fadeOutOverDuration(0f);
			addComponent(m_startPanel);

			m_startButton = createOptionButton(GameDataManager.getDisplayName("Press START"), pos, pressStart);
			m_startButton.setSelectedTexture(null);
			m_startButton.setGamepadButton(Buttons.Start);
			m_startButton.setHotkey(Keys.Enter);
			m_startButton.setTextColor(Color.Black);
			m_startButton.setTextScale(1.2f);
			m_startButton.fadeOutOverDuration(0f);

			selectComponent(m_startButton);

			// In mouse mode the prompt text changes, because HandleInput accepts any key or click.
			if (ConfigOptions.UseMouse)
			{
				m_startButton.setText(GameDataManager.getDisplayName("Press Any Key"));
			}
		}

		private void makePulse(GUIComponent component)
		{
			component.WobbleDistance = 6f;
			component.WobbleSpeed = 0.014f;
		}

		public override void HandleInput(InputHandler input)
		{
			// A set DirectLoad skips the title entirely, even during the opening transition.
			// pressStart's IsExiting check stops later frames from adding a second start screen.
			if (ConfigOptions.DirectLoad != null)
			{
				pressStart();
				return;
			}

			// Otherwise, nothing is accepted until the opening transition ends.
			if (ScreenState == ScreenState.TransitionOn)
			{
				return;
			}
			if (input.wasMouseButtonPressed(MouseButtons.Left) || input.wasMouseButtonPressed(MouseButtons.Right))
			{
				pressStart();
				return;
			}

			if (input.wasButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
			{
				pressStart();
				return;
			}
			if (input.wasAnyButtonPressed())
			{
				pressStart();
				return;
			}
			if (input.wasAnyKeyPressed())
			{
				pressStart();
				return;
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			updateLocation(m_woodPanel, 0f, 3f);
			updateLocation(m_brickPanel, .5f, 3f);
			updateLocation(m_textPanel, 1f, 3f);

			// t is the number of seconds since the screen opened. The box fade is requested at
			// once, and the prompt and panel fades after 3 seconds.
			float t = ScreenManager.getElapsedTime() - OpenTime;

			if (t > 0f)
			{
				m_box.fadeOutOverDuration(4f);
			}
			if (t > 3f)
			{
				m_startButton.fadeInOverDuration(4f);
				m_startPanel.fadeInOverDuration(4f);
			}

			// The else-if chain lets at most one event fire per frame. A move cue plays after 0.25
			// s, then a clack with dust at each layer at 3, 3.5 and 4 s, half a second apart like
			// the layer start offsets.
			if (m_eventCount == 0 && t > .25f)
			{
				AudioManager.PlayCue("LogoMove");
				m_eventCount++;
			}
			else if (m_eventCount == 1 && t > 3f)
			{
				createDustFx(m_woodPanel.getLocation(), 10);
				AudioManager.PlayCue("LogoClack");
				m_eventCount++;
			}
			else if (m_eventCount == 2 && t > 3.5f)
			{
				createDustFx(m_brickPanel.getLocation(), 10);
				AudioManager.PlayCue("LogoClack");
				m_eventCount++;
			}
			else if (m_eventCount == 3 && t > 4f)
			{
				createDustFx(m_textPanel.getLocation(), 10);
				AudioManager.PlayCue("LogoClack");
				m_eventCount++;
			}
			App.getForegroundFlyers().Update(gameTime);
		}

		private void createDustFx(Vector2 location, int count)
		{
			for (int i = 0; i < count; i++)
			{
				GUIComponentAnimation anim = new GUIComponentAnimation(location);
				anim.setAnimation("StartScreenDust");
				// Dust is inserted ahead of the wood panel in the component list, which places it
				// before all three logo layers, since the wood panel was added first.
				insertComponentBefore(anim, m_woodPanel);
			}
		}

		private void updateLocation(GUIComponent component, float startTime, float endTime)
		{
			Vector2 LOGO_LOCATION = new Vector2(GUIConstants.NATIVE_CENTER_X, 350);
			// The layer's own time t drives a parabola: step = 1000t − (14.3t)². It peaks at about
			// 1222 near t ≈ 2.45 s, lifting y from 1480 to about 258. After endTime y is capped at
			// 350, so once the layer falls back to 350 (t ≈ 3.12) it stays there. Before its
			// startTime, t is negative and the layer sits below START_LOCATION.
			float t = ScreenManager.getElapsedTime() - OpenTime - startTime;
			component.resetResolutionScale();
			float step = 1000f * t - Functions.sqr(t * 14.3f);
			Vector2 pos = component.getLocation();
			pos.X = GUIConstants.NATIVE_CENTER_X;
			pos.Y = START_LOCATION.Y - step;

			if (t > endTime)
			{
				pos.Y = MathHelper.Min(pos.Y, LOGO_LOCATION.Y);
			}

			component.setScaledLocation(pos);
		}

		private void pressStart()
		{
			// Guards against repeat calls once exiting has begun, such as DirectLoad triggering on
			// every frame.
			if (IsExiting)
			{
				return;
			}
			ScreenManager.CheckSignOut = true;
			GameStartScreen screen = new GameStartScreen(ScreenManager);
			ScreenManager.AddScreen(screen);

			ExitScreen();
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			App.getForegroundFlyers().Draw(gameTime);
		}
	}
}
