/*
 * Runs the in-game HUD. The constructor builds the money readout, info panel, message icon, timer
 * and counter text, plus player, weapon, health and score sub-UIs, then places them all through
 * resize. Each Update fades the weapon and health HUD when idle, counts the shown money toward the
 * real total, hides the info panel when its time runs out, starts the next queued text message,
 * promotes one due delayed message, and refreshes the timer and counter text. All state is static,
 * so the static event hooks reach the one instance, but only after the constructor has run.
 * onWorldReset clears the queues, fades and counters for a fresh world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;
using FENRELIX.Code.Combat;

namespace FENRELIX
{
    /**
     * The hud to draw while in world mode (in game)
     */
    public class InGameUI : UISystem
    {
        /// <summary>
        /// Static map reference, set by the constructor. Draw reads it to decide whether the score
        /// is drawn, and getMap returns it.
        /// </summary>
        private static Map m_map = null;
        private const float FADE_IN_DURATION = 0.75f;
        private const float FADE_OUT_DURATION = 0.75f;
        private static PlayerUI m_playerUI = null;
        private static WeaponUI m_weaponUI = null;
        private static HealthUI m_healthUI = null;
        private static ScoreUI m_scoreUI = null;
        /// <summary>
        /// World time the weapon and health HUD was last asked to show. Update keeps them shown
        /// until 5 seconds past this mark. The -999 written on reset and instantFadeOut puts the
        /// mark far in the past.
        /// </summary>
        private static float m_lastHudShowTime = 0.0f;

        public static GUIComponentImage m_moneyImage = null;
        public static GUIComponentText m_moneyText = null;
        public static GUIComponentText m_moneyAdditionText = null;

        private static GUIComponentText m_timerText = null;
        private static GUIComponentText m_counterText = null;

        private static TextAnimation m_message = null;
        private static GUIComponentImage m_messageIcon = null;
        public static GUIComponentImage m_infoPanel          = null;
        public static GUIComponentTextWithSymbols m_infoText = null;

        /// <summary>
        /// Time of the last money pickup, which starts a 4-second hold before the count-up.
        /// float.MaxValue means no pickup is pending; adding a few seconds to it leaves it
        /// unchanged in float arithmetic.
        /// </summary>
        private static float m_lastTimeMoneyPickedUp = float.MaxValue;
        /// <summary>
        /// Time of the last frame the shown money moved. float.MinValue makes the 1-second hide
        /// check see the last tick as long past.
        /// </summary>
        private static float m_lastTimeMoneyTick = float.MinValue;

        /// <summary>
        /// Amount the money text currently shows. It trails the real total and catches up a step at
        /// a time in Update.
        /// </summary>
        private static int m_bankedMoney = 0;
        /// <summary>
        /// Real money minus banked money, recomputed every Update. It is negative after spending.
        /// </summary>
        private static int m_additionalMoney = 0;

        /// <summary>
        /// Start time of the current info panel message. It is set to float.MaxValue once the panel
        /// is hidden, so the hide check fires once per message.
        /// </summary>
        private static float m_lastInfoMessageTime = 0.0f;
        /// <summary>
        /// Seconds the info panel stays up after its last message. A value of zero makes the next
        /// Update hide it.
        /// </summary>
        private static float InfoPanelHideTime { get; set; }


        /// <summary>
        /// One HUD text line waiting to be shown by the animated message display. For some types,
        /// the text is generated when it is read.
        /// </summary>
        public class Message
        {
            public enum Priority { UNIMPORTANT, IMPORTANT, CRITICAL }
            public enum Type { TEXT, TERRAIN_EXPLORED, EXPERIENCE }

            private Type   m_type;
            private string m_text;
            private TextureHandle m_iconTexture;
            private float  m_scale = 1.0f;
            private Color  m_color = Color.White;

            /// <summary>
            /// World time at which a delayed message may move to the main queue. Only
            /// createDelayedMessage sets it.
            /// </summary>
            public float   QueueTime { get; set; }

            public Message (string text, Color color)
                : this (Type.TEXT, text, color, TextureHandle.NULL, 1.0f)
            {
            }

            public Message (Type type, Color color)
                : this (type, null, color, TextureHandle.NULL, 1.0f)
            {
            }

            public Message(Type type, string text, Color color , TextureHandle iconTexture, float scale)
            {
                m_type   = type;
                m_text   = text;
                m_color  = color;
                m_iconTexture = iconTexture;
                m_scale       = scale;
            }

            public Type getType ()
            {
                return m_type;
            }

            /// <summary>
            /// TERRAIN_EXPLORED text is built each time it is read from the map's explored
            /// fraction. For example, 0.437 becomes (int)43.7 = 43, giving "43% Explored". Other
            /// types return the stored text, which may be null.
            /// </summary>
            public string getText ()
            {
                switch (m_type) 
                {
                    case Type.TERRAIN_EXPLORED:
                        return ((int) (World.getMap().getTileFractionExplored() * 100.0f)) + 
                            "% Explored";
                }

                return m_text;
            }

            public Color getColor ()
            {
                return m_color;
            }

            public float getScale()
            {
                return m_scale;
            }

            public TextureHandle getIconTexture()
            {
                return m_iconTexture;
            }

            /// <summary>
            /// Only TERRAIN_EXPLORED is unique. createMessage uses this to keep at most one such
            /// entry in the queue.
            /// </summary>
            public bool isUnique ()
            {
                switch (m_type)
                {
                    case Type.TERRAIN_EXPLORED:
                        return true;
                }

                return false;
            }
        }

        private struct DelayedMessage 
        {
            public float Message { get; set; }
            public float DisplayTime { get; set; }
        }

        /// <summary>
        /// First-in, first-out list of messages waiting for the current text animation to end.
        /// Update takes index 0 only when no animation is running.
        /// </summary>
        private static List<Message> m_messageQueue = new List<Message>();

        /// <summary>
        /// Messages held until their QueueTime. Update moves at most one per frame into
        /// m_messageQueue.
        /// </summary>
        private static List<Message> m_delayedMessagQueue = new List<Message>();

        /// <summary>
        /// Progress counter to show each frame, with null meaning none. It is read from
        /// m_displayCounterSet, which stays LOCAL_SCRIPTS until displayCounter changes it.
        /// </summary>
        private static string                 m_displayCounterName = null;
        private static ProgressManager.CounterSet m_displayCounterSet = ProgressManager.CounterSet.LOCAL_SCRIPTS;
        /// <summary>
        /// Script timer to show each frame, with null meaning none.
        /// </summary>
        private static string                 m_displayTimerName   = null;

        /// <summary>
        /// Components in m_components are drawn by Draw in the order they are added, and sub-UIs go
        /// to m_subsystems. The static fields are overwritten, so the latest instance is the one
        /// all static hooks act on.
        /// </summary>
        public InGameUI (Map map)
        {
            m_map = map;

            m_moneyImage = new GUIComponentImage(Vector2.Zero);
            m_moneyImage.setTexture("GUI\\HUD\\fragments");
            m_moneyImage.setJustification(Justification.RIGHT);
            m_moneyImage.setVerticalJustification(VerticalJustification.CENTER);
            // A zero-length fade-out starts the money readout hidden. It stays hidden until a
            // pickup or showMoneyImmediately fades it in.
            m_moneyImage.fadeOutOverDuration(0.0f);
            m_moneyImage.DoNotClearOnMenuExit = true;
            m_components.Add(m_moneyImage);


            m_moneyText = new GUIComponentText(Vector2.Zero);
            m_moneyText.setFont(Fonts.MEDIUM_LETTERS);
            m_moneyText.centerVertically();
            m_moneyText.setTextColor(GUIConstants.UI_TEXT_COLOR);
            m_moneyText.setOutlineColor(GUIConstants.UI_TEXT_OUTLINE_COLOR);
            m_moneyText.setJustification(Justification.RIGHT);
            m_moneyText.fadeOutOverDuration(0.0f);
            m_moneyText.DoNotClearOnMenuExit = true;
            m_components.Add(m_moneyText);

            m_moneyAdditionText = new GUIComponentText(Vector2.Zero);
            m_moneyAdditionText.setFont(Fonts.MEDIUM_LETTERS);
            m_moneyAdditionText.centerVertically();
            m_moneyAdditionText.setTextColor(GUIConstants.UI_TEXT_COLOR);
            m_moneyAdditionText.setOutlineColor(GUIConstants.UI_TEXT_OUTLINE_COLOR);
            m_moneyAdditionText.setJustification(Justification.RIGHT);
            m_moneyAdditionText.fadeOutOverDuration(0.0f);
            m_components.Add(m_moneyAdditionText);

            // Info panel.
            m_infoPanel = new GUIComponentImage(Vector2.Zero);
            m_infoPanel.setJustification(Justification.CENTER);
            m_infoPanel.fadeOutOverDuration(0.0f);
            m_components.Add  (m_infoPanel);

            m_infoText = new GUIComponentTextWithSymbols(Vector2.Zero);
            m_infoText.setFont(Fonts.UI_TEXT);
            m_infoText.setJustification(Justification.CENTER);
            m_infoText.centerVertically();
            m_infoText.setTextColor(Color.Black);
            m_infoText.fadeOutOverDuration(0.0f);
            m_components.Add  (m_infoText);

            m_playerUI = new PlayerUI(Vector2.Zero, map);
            m_subsystems.Add(m_playerUI);

            // The player UI binds to the first non-null player. addPlayer and removePlayer change
            // it later.
            foreach (Player player in PlayerManager.getPlayers())
            {
                if (player != null)
                {
                    m_playerUI.setPlayer(player);
                    break;
                }
            }

            m_weaponUI = new WeaponUI(new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT));
            m_subsystems.Add(m_weaponUI);

            m_healthUI = new HealthUI(new Vector2(0, 0));
            m_subsystems.Add(m_healthUI);

            m_scoreUI = new ScoreUI(Vector2.Zero);
            m_subsystems.Add(m_scoreUI);

            // The message icon is in m_components, but Draw skips it. It is drawn only when
            // drawMessageIcon is called, so the caller chooses its layer.
            m_messageIcon = new GUIComponentImage(Vector2.Zero);
            m_messageIcon.setJustification(Justification.RIGHT);
            m_messageIcon.setVerticalJustification(VerticalJustification.CENTER);
            m_components.Add(m_messageIcon);

            m_timerText = new GUIComponentText(Vector2.Zero);
            m_timerText.setFont(Fonts.MEDIUM_LETTERS);
            m_timerText.setTextColor(Color.White);
            m_timerText.setOutlineColor(Color.Black);
            m_timerText.centerVertically();
            m_timerText.setJustification(Justification.LEFT);
            // The timer and counter start hidden until displayTimer or displayCounter names what
            // to show.
            m_timerText.hide();
            m_components.Add(m_timerText);

            m_counterText = new GUIComponentText(Vector2.Zero);
            m_counterText.setFont(Fonts.MEDIUM_LETTERS);
            m_counterText.setTextColor(Color.White);
            m_counterText.setOutlineColor(Color.Black);
            m_counterText.centerVertically();
            m_counterText.setJustification(Justification.LEFT);
            m_counterText.hide();
            m_components.Add(m_counterText);

            markComponentsInGame ();

            // Layout is computed once here. Later screen changes need another resize call.
            resize(GUIConstants.SCREEN_WIDTH, GUIConstants.SCREEN_HEIGHT);
        }

        public static void init ()
        {
        }
        
        /// <summary>
        /// The width and height arguments are not read. Every element is placed in native
        /// coordinates, then multiplied by the current resolution scale. Scales are reset to 1 and
        /// the resolution scale is cleared first, so a repeated call starts from the same base.
        /// </summary>
        public void resize(int width, int height)
        {
            float scale = GUIConstants.getResolutionScale();

            m_moneyImage.setScale(1.0f);
            m_moneyText.setScale(1.0f);
            m_moneyAdditionText.setScale(1.0f);

            m_infoPanel.setScale(1.0f);
            m_infoText.setScale(1.0f);

            m_timerText.setScale(1.0f);
            m_counterText.setScale(1.0f);

            m_weaponUI.setScale(1.0f);
            m_healthUI.setScale(1.0f);
            m_scoreUI.setScale(1.0f);

            m_moneyImage.resetResolutionScale();
            m_moneyText.resetResolutionScale();
            m_moneyAdditionText.resetResolutionScale();
            
            m_infoPanel.resetResolutionScale();
            m_infoText.resetResolutionScale();
            
            m_timerText.resetResolutionScale();
            m_counterText.resetResolutionScale();

            m_weaponUI.resetResolutionScale();
            m_healthUI.resetResolutionScale();
            m_scoreUI.resetResolutionScale();

            // Money.
            Vector2 moneyPos = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, 128);
            m_moneyImage.setScaledLocation(moneyPos); 
            m_moneyImage.modifyScale(scale);

            Vector2 moneyTextOffset = new Vector2(-246, 8);
            m_moneyText.setScaledLocation(moneyPos + moneyTextOffset);
            m_moneyText.modifyScale(scale);

            Vector2 moneyAdditionTextOffset = new Vector2(-246, 50);
            m_moneyAdditionText.setScaledLocation(moneyPos + moneyAdditionTextOffset);
            m_moneyAdditionText.modifyScale(scale);

            // Info panel.
            Vector2 infoPanelPos = Vector2.Zero;
            infoPanelPos.X       = GUIConstants.NATIVE_CENTER_X;
            infoPanelPos.Y       = GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom - 250;
            m_infoPanel.setScaledLocation(infoPanelPos, GUIComponent.Flush.BOTTOM);
            m_infoText. setScaledLocation(infoPanelPos, GUIComponent.Flush.BOTTOM);

            m_infoPanel.modifyScale(scale);
            m_infoText.modifyScale(scale);

            // Counter & Timer.
            Vector2 timerPos = new Vector2(128, 473 + 32f);
            m_timerText.setScaledLocation(timerPos, GUIComponent.Flush.BOTTOM);
            m_timerText.modifyScale(scale);

            Vector2 counterPos = timerPos + new Vector2 (0, 50);
            m_counterText.setScaledLocation(counterPos, GUIComponent.Flush.BOTTOM);
            m_counterText.modifyScale(scale);

            // The weapon HUD is at the bottom-right, at native y 1020. The score is at the left
            // edge, 48 units higher at y 972. Health is at the top-left, at y 60.
            Vector2 weaponPos = new Vector2(GUIConstants.NATIVE_SCREEN_WIDTH, 1020);
            m_weaponUI.setScaledLocation(weaponPos);
            m_weaponUI.modifyScale(scale);

            Vector2 healthPos = new Vector2(0, 60);
            m_healthUI.setScaledLocation(healthPos);
            m_healthUI.modifyScale(scale);

            Vector2 scorePos = new Vector2(0, 1020 - 48);
            m_scoreUI.setScaledLocation(scorePos);
            m_scoreUI.modifyScale(scale);

            m_playerUI.resetScale();
            m_playerUI.setScaledLocation();
            m_playerUI.modifyScale(scale);
        }

        /// <summary>
        /// Binds the shared player UI to this player and makes it visible.
        /// </summary>
        public void addPlayer(Player player)
        {
            m_playerUI.setPlayer(player);
            m_playerUI.show();
        }

        /// <summary>
        /// Unbinds whoever is bound, not just the given player, and hides the player UI.
        /// </summary>
        public void removePlayer(Player player)
        {
            m_playerUI.setPlayer(null);
            m_playerUI.hide();
        }

        /// <summary>
        /// There is a single shared PlayerUI, so every index returns the same object.
        /// </summary>
        public static PlayerUI getPlayerUI(PlayerIndex index)
        {
            return m_playerUI;
        }

        /**
         * Decals go over the unit images, but under any HUD elements (that arent part of the decals)
         */
        public static void drawDecals (SpriteBatch spriteBatch)
        {
            m_playerUI.drawDecals(spriteBatch);
        }

        public static void drawMessageIcon (SpriteBatch spriteBatch)
        {
            m_messageIcon.Draw(spriteBatch);
        }

        /// <summary>
        /// Sets the banked total to the real total and zeroes the difference, so no count-up runs.
        /// It shows the money instantly and stamps the pickup time, which starts the hold and hide
        /// timing from now.
        /// </summary>
        public static void showMoneyImmediately ()
        {
            m_bankedMoney = ProgressHelper.getMoney();
            m_additionalMoney = 0;
            m_lastTimeMoneyPickedUp = World.getElapsedTime();
            m_moneyImage.fadeInOverDuration(0.0f);
            m_moneyText.fadeInOverDuration(0.0f);
            m_moneyText.stopFlashing();
            m_moneyAdditionText.fadeOutOverDuration(0.0f);
            m_moneyAdditionText.stopFlashing();
        }

        /// <summary>
        /// Shows the current panel text at once and restarts its hide timer from now.
        /// </summary>
        public static void showInfoPanelImmediately()
        {
            m_lastInfoMessageTime = World.getElapsedTime();
            m_infoPanel.fadeInOverDuration(0.0f);
            m_infoText.fadeInOverDuration(0.0f);
        }

        /// <summary>
        /// Runs every frame. The order matters: the money difference is computed before it is
        /// counted, and the message queue is served before a delayed message is promoted, so a
        /// promoted message waits at least one frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Player player = PlayerManager.getPlayer();
            PlayerUnit unit = player.getUnit();

            // With no live unit accepting input, the weapon and health HUD are hidden outright
            // instead of faded.
            if (unit == null ||
                !player.AllowInput ||
                !unit.isAlive())
            {
                m_weaponUI.hide();
                m_healthUI.hide();
            }
            else
            {
                // While the unit is below max health, the mark refreshes every frame. The HUD
                // therefore stays up while wounded and fades 5 seconds after full health or after
                // the last pickup or attack refresh.
                if (!unit.isAtMaxHealth())
                {
                    m_lastHudShowTime = World.getElapsedTime();
                }

                if (World.isTimePast(m_lastHudShowTime + 5.0f))
                {
                    m_weaponUI.fadeOut();
                    m_healthUI.fadeOut();
                }
                else 
                {
                    m_weaponUI.show();
                    m_healthUI.show();
                }
            }

            // The difference is recomputed from the real total each frame. Pickups during a
            // count-up simply enlarge the remaining gap.
            m_additionalMoney = ProgressHelper.getMoney() - m_bankedMoney;

            // Gains wait until 4 seconds after the last pickup before counting. A zero or negative
            // gap, such as after spending, is handled at once.
            if (m_additionalMoney <= 0 ||
                World.isTimePast(m_lastTimeMoneyPickedUp + 4.0f))
            {
                m_moneyAdditionText.fadeInOverDuration(0.15f);
                // Each step is a thirtieth of the remaining gap, at least 1, applied on even
                // frames only. A gap of 300 moves by 10, then 9 at 290, and so on; the last 29
                // units go one at a time. The step never exceeds the gap, so the count never
                // passes the target.
                int increment = Math.Max (1, (Math.Abs (m_additionalMoney) / 30));

                if (m_additionalMoney > 0)
                {
                    if (ScreenManager.getFrame () % 2 == 0)
                    {
                        m_bankedMoney     += increment;
                        m_additionalMoney -= increment;
                    }

                    // The amount flashes while it counts. The tick time is refreshed so the hide
                    // delay starts after the last step.
                    m_moneyText.flashForDuration(Color.White, 4.0f, 0.5f);
                    m_moneyText.setFlashRange(0.9f, 1.0f);

                    m_lastTimeMoneyTick = World.getElapsedTime();
                }
                else if (m_additionalMoney < 0)
                {
                    if (ScreenManager.getFrame () % 2 == 0)
                    {
                        m_bankedMoney     -= increment;
                        m_additionalMoney += increment;
                    }

                    m_moneyText.flashForDuration(Color.White, 4.0f, 0.5f);
                    m_moneyText.setFlashRange(0.9f, 1.0f);

                    m_lastTimeMoneyTick = World.getElapsedTime();
                }
                else if (World.isRunning())
                {
                    if (World.isTimePast(m_lastTimeMoneyTick + 1.0f))
                    {
                        m_moneyImage.fadeOutOverDuration(0.25f);
                        m_moneyText.fadeOutOverDuration(0.15f);
                        m_moneyAdditionText.fadeOutOverDuration(0.15f);
                        m_lastTimeMoneyPickedUp = float.MaxValue;
                    }
                }
                else
                {
                    // When the world is not running, only the addition line fades, and the total
                    // stays on screen.
                    m_moneyAdditionText.fadeOutOverDuration(0.15f);
                }
            }

            m_moneyText.setNumber (m_bankedMoney);

            // A non-negative difference is prefixed with "+", and a negative one gets no prefix
            // before the number is appended.
            if (m_additionalMoney >= 0)
            {
                m_moneyAdditionText.setText ("+");
            }
            else
            {
                m_moneyAdditionText.setText ("");
            }

            m_moneyAdditionText.addNumber (m_additionalMoney);

            // When the hide time passes, the panel and text fade. The time mark becomes MaxValue
            // so this runs once until the next displayMessage.
            if (World.isTimePast(m_lastInfoMessageTime + InfoPanelHideTime))
            {
                m_infoPanel.fadeOutOverDuration(0.25f);
                m_infoText.fadeOutOverDuration(0.15f);
                m_lastInfoMessageTime = float.MaxValue;
            }

            // The next queued message starts only when no text animation is active. UNIMPORTANT is
            // passed because the animation is finished, so displayMessage takes its new-animation
            // branch and the priority is never consulted. With an empty queue, the icon fades.
            if (m_message == null ||
                m_message.isFinished())
            {
                if (m_messageQueue.Count > 0)
                {
                    Message message = m_messageQueue[0];
                    displayMessage(
                        message.getType(), 
                        message.getText(), 
                        message.getColor(), 
                        Message.Priority.UNIMPORTANT, 
                        message.getIconTexture(),
                        message.getScale());
                    m_messageQueue.RemoveAt(0);
                }
                else
                {
                    m_messageIcon.fadeOutOverDuration(0.75f);
                }
            }

			// At most one due message is promoted per frame. The break right after Remove stops
			// the foreach from continuing over the changed list.
			foreach (Message delayedMessage in m_delayedMessagQueue)
			{
				if (World.isTimePast(delayedMessage.QueueTime))
				{
					m_messageQueue.Add(delayedMessage);
					m_delayedMessagQueue.Remove(delayedMessage);
					break;
				}
			}

            updateCounterAndTimerDisplay();

            base.Update(gameTime);
        }
        /// <summary>
        /// Drawing needs both the system's own visibility flag and the user visibility setting.
        /// </summary>
        public bool isVisible()
        {
            if (!m_visible)
            {
                return false;
            }

            if (!UserVisible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Layer order is the player UI, then the components (without the message icon), then
        /// health and weapon on top. The score is not drawn on hub or challenge maps.
        /// </summary>
        public override void Draw (SpriteBatch spriteBatch)
        {
            if (!isVisible ())
            {
                return;
            }

            m_playerUI.Draw(spriteBatch);

            foreach (GUIComponent component in m_components)
            {
                if (component != m_messageIcon)
                {
                    component.Draw(spriteBatch);
                }
            }

            m_healthUI.Draw(spriteBatch);
            m_weaponUI.Draw(spriteBatch);

            if (!m_map.isHub() && !m_map.isChallenge())
            {
                m_scoreUI.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Passes the weapon to the weapon HUD and restarts the 5-second show window.
        /// </summary>
        public static void onWeaponPickedUp (string weaponName)
        {
            m_weaponUI.onWeaponPickedUp(weaponName);
            m_lastHudShowTime = World.getElapsedTime();
        }

        public static void showHud ()
        {
            m_lastHudShowTime = World.getElapsedTime();
        }

        /// <summary>
        /// A null weapon leaves the HUD timer unchanged. Any real attack restarts the 5-second show
        /// window.
        /// </summary>
        public static void onAttackInput (Weapon weapon)
        {
            if (weapon == null)
            {
                return;
            }

            m_lastHudShowTime = World.getElapsedTime ();
        }

        public static void onAmmoPickedUp ()
        {
            m_lastHudShowTime = World.getElapsedTime ();
        }

        /// <summary>
        /// Shows the money readout and starts the 4-second hold. Update counts the new amount in
        /// after the hold.
        /// </summary>
        public static void onMoneyPickedUp ()
        {
            m_moneyImage.fadeInOverDuration (0.25f);
            m_moneyText.fadeInOverDuration (0.25f);
            m_moneyAdditionText.fadeInOverDuration (0.25f);
            m_lastTimeMoneyPickedUp = World.getElapsedTime ();
        }

        public static void onPointsPickedUp ()
        {
            m_scoreUI.onPointsPickedUp();
        }

        public static void onScoreMultiplierIncreased ()
        {
            m_scoreUI.onScoreMultiplierIncreased();
        }

        /// <summary>
        /// The message is dropped while the info panel is visible at any opacity, so it never
        /// replaces one already showing.
        /// </summary>
        public static void displayLowPiorityInfoMessage (string message)
        {
            if (m_infoPanel.FadeOpacity > 0.0f)
            {
                return;
            }

            displayMessage (message);
        }

        public static void displayMessage (string message)
        {
            displayMessage(message, 3.5f);
        }

        /// <summary>
        /// The text is wrapped at 560 before countLines. More than one line selects the large panel
        /// texture, and a single line selects the standard one. Stamping the time restarts the hide
        /// countdown for the given duration in seconds.
        /// </summary>
        public static void displayMessage(string message, float duration)
        {
            AudioManager.PlayCue ("InfoPanel");
            InfoPanelHideTime = duration;
            m_infoText.setText(message);
            m_infoText.fadeInOverDuration(0.15f);
            m_infoText.MaxWidth = 560;

            if (m_infoText.countLines() > 1)
            {
                m_infoPanel.setTexture ("GUI\\HUD\\HUD_Info_Panel_Gold_LRG");
            }
            else
            {
                m_infoPanel.setTexture("GUI\\HUD\\HUD_Info_Panel_Gold");
            }
            m_infoPanel.fadeInOverDuration(0.1f);
            m_lastInfoMessageTime = World.getElapsedTime();
        }

        /// <summary>
        /// Zero seconds makes the next Update's hide check pass and fade the panel.
        /// </summary>
        public static void hideInfoPanel()
        {
            InfoPanelHideTime = 0;
        }

        /// <summary>
        /// Positive messages are IMPORTANT, so they queue instead of being lost if another message
        /// is playing.
        /// </summary>
        public static void displayPositiveMessage (string message)
        {
            displayMessage (Message.Type.TEXT, message, Color.White, Message.Priority.IMPORTANT, TextureHandle.NULL, 1.0f);
        }

        public static void displayPositiveMessage(string message, TextureHandle iconTexture, float scale)
        {
            displayMessage(Message.Type.TEXT, message, Color.White, Message.Priority.IMPORTANT, iconTexture, scale);
        }

        public static void displayPositiveMessage(Message.Type type, TextureHandle iconTexture )
        {
            displayMessage(type, null, Color.White, Message.Priority.IMPORTANT, iconTexture, 1.0f);
        }

        /// <summary>
        /// Error messages are red and UNIMPORTANT, so they are dropped while a different message is
        /// playing.
        /// </summary>
        public static void displayErrorMessage(string message)
        {
            displayMessage(message, Color.Red, Message.Priority.UNIMPORTANT);
        }

        /// <summary>
        /// Schedules a text message by world time. For example, a delay of 2 at time 10 gives
        /// QueueTime 12. Update moves it to the main queue on the first frame past 12, and it shows
        /// once the display is free.
        /// </summary>
        public static void createDelayedMessage (string message, TextureHandle iconTexture, float scale, float delay)
        {
            Message messageObj = new Message (Message.Type.TEXT, message, Color.White, iconTexture, scale);
            messageObj.QueueTime = World.getElapsedTime () + delay;
            m_delayedMessagQueue.Add(messageObj);
        }

        /// <summary>
        /// Restores the HUD to a fresh-world state. It shows the HUD, discards the current and
        /// queued messages, zeroes every fade state, and clears the timer and counter names. It
        /// rebanks money at the current total so nothing counts up, pushes the HUD show mark into
        /// the past, and removes upgrade images.
        /// </summary>
        public void onWorldReset()
        {
            show();

            m_message = null;

            // Zeroing the opacity and all fade timings makes the icon invisible immediately, with
            // no pending fade to bring it back.
            m_messageIcon.FadeOpacity = 0.0f;
            m_messageIcon.FadeInDuration = 0.0f;
            m_messageIcon.FadeInDelay = 0.0f;
            m_messageIcon.FadeOutDelay = 0.0f;
            m_messageIcon.FadeOutDuration = 0.0f;

            m_messageQueue.Clear();
            m_delayedMessagQueue.Clear();

            m_displayCounterName = null;
            m_displayTimerName = null;

            m_timerText.hide();
            m_counterText.hide();

            m_moneyImage.FadeOpacity                    = 0.0f;
            m_moneyAdditionText.FadeOpacity             = 0.0f;
            m_moneyText.FadeOpacity                     = 0.0f;
            
            // These are the same "nothing pending" markers the field initialisers use.
            m_lastTimeMoneyPickedUp                     = float.MaxValue;
            m_lastTimeMoneyTick                         = float.MinValue;

            m_lastInfoMessageTime = float.MaxValue;
            m_infoPanel.FadeSpeed      = 0.0f;
            m_infoPanel.FadeOpacity    = 0.0f;
            m_infoPanel.FadeInDuration = 0.0f;
            m_infoPanel.FadeInDelay    = 0.0f;
            m_infoPanel.FadeOutDelay   = 0.0f;
            m_infoPanel.FadeOutDuration= 0.0f;

            m_infoText.FadeSpeed       = 0.0f;
            m_infoText.FadeOpacity     = 0.0f;
            m_infoText.FadeInDuration  = 0.0f;
            m_infoText.FadeInDelay     = 0.0f;
            m_infoText.FadeOutDelay    = 0.0f;
            m_infoText.FadeOutDuration = 0.0f;
            InfoPanelHideTime = 0;

            m_bankedMoney = ProgressHelper.getMoney ();
            m_additionalMoney = 0;

            m_playerUI.reset ();
            m_weaponUI.instantHide();
            m_healthUI.onWorldReset();
            m_scoreUI.onWorldReset();

            m_lastHudShowTime = -999;

            foreach (GUIComponentImage image in m_idolImages)
            {
                m_components.Remove(image);
            }
            m_idolImages.Clear();
        }

        public void onWorldBegin ()
        {
        }

        /// <summary>
        /// Upgrade images added to m_components by showCurrentEnemyUpgrades. They are tracked so
        /// the next call or a world reset can remove them.
        /// </summary>
        private List<GUIComponentImage> m_idolImages = new List<GUIComponentImage>();
        /// <summary>
        /// Rebuilds the row of images for each upgrade of the "1_BaseAttacker" unit data whose rank
        /// counter is above zero. It returns silently if there are none. Otherwise it plays a cue,
        /// centres the row below screen centre, scales the images in, and schedules a fade 1.5
        /// seconds later.
        /// </summary>
        public void showCurrentEnemyUpgrades ()
        {
            foreach (GUIComponentImage image in m_idolImages)
            {
                m_components.Remove(image);
            }

            m_idolImages.Clear();

            List <UpgradeData> upgrades = GameDataManager.getUnitData("1_BaseAttacker").Upgrades;

            foreach (UpgradeData data in upgrades)
            {
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, data.m_name) > 0)
                {
                    GUIComponentImage image = new GUIComponentImage(Vector2.Zero);
                    image.setTexture(data.Graphic);
                    image.setJustification(Justification.CENTER);
                    image.modifyScale(GUIConstants.getResolutionScale());

                    m_components.Add(image);
                    m_idolImages.Add(image);
                }
            }

            if (m_idolImages.Count <= 0)
            {
                return;
            }

            AudioManager.PlayCue ("ShrineOpen");

            // Images are spaced 100 native units apart and the row is centred. For example, three
            // images at scale 1 start at centre-100, then sit at the centre and at centre+100.
            float xOffset = 100 * GUIConstants.getResolutionScale();
            Vector2 imagePos = GUIConstants.SCREEN_LOWER_CENTER;
            imagePos.X -= xOffset * (m_idolImages.Count - 1) * 0.5f;

            foreach (GUIComponentImage image in m_idolImages)
            {
                image.setLocation(imagePos);
                image.setScale(GUIConstants.getResolutionScale());
                image.scaleInOverDuration(9, 0.25f);
                imagePos.X += xOffset;
            }

            World.addDelayedGameEvent(1.5f, new DelayedGameEvent.Callback (fadeOutIdols));
        }

        /// <summary>
        /// Fades the images only. They stay in m_components until the next showCurrentEnemyUpgrades
        /// or world reset removes them.
        /// </summary>
        private void fadeOutIdols ()
        {
            foreach (GUIComponentImage image in m_idolImages)
            {
                image.fadeOutOverDuration(0.5f);
            }
        }

        public static void displayMessage (string text, Color color, Message.Priority priority)
        {
            displayMessage (Message.Type.TEXT, text, color, priority, TextureHandle.NULL, 1.0f);
        }

        private static void fadeOutIcon ()
        {
            m_messageIcon.fadeOutOverDuration (0.75f);
        }

        /// <summary>
        /// Central message entry point. A non-TEXT type with null text gets generated text, and
        /// CRITICAL cancels a different running message. Empty text is ignored. If the display is
        /// free, a new 5-second animation starts. If it is busy with different text, IMPORTANT is
        /// queued and UNIMPORTANT is dropped. A CRITICAL message that reaches that branch is
        /// neither queued nor shown. Text equal to the running message is ignored.
        /// </summary>
        public static void displayMessage (Message.Type type, string text, Color color, Message.Priority priority, TextureHandle iconTexture, float scale)
        {
            if (text == null && type != Message.Type.TEXT)
            {
                text = new Message (type, color).getText ();
            }

            if (m_message != null)
            {
                if (priority == Message.Priority.CRITICAL &&
                    text != m_message.getText ())
                {
                    m_message.cancel ();
                }
            }

            if (String.IsNullOrEmpty (text))
            {
                return;
            }

            if (m_message == null ||
                m_message.isFinished ())
            {
                // Native position (195, 656), flush to the bottom, shared by the text and the
                // icon, which sits 8 units to its left.
                Vector2 position = new Vector2 (195, 473 + 183);

                m_message = AnimationManager.createTextAnimation (GUIComponent.getScaledLocation (position.X, position.Y, GUIComponent.Flush.BOTTOM));
                m_message.setDuration (5.0f);
                m_message.setText (text);
                m_message.setFont (Fonts.BIG_LETTERS);
                m_message.setColor (color);
                m_message.setOutlineColor (Color.Black);
                m_message.setJustification (Justification.LEFT);
                m_message.useScreenLocation ();
                m_message.Text.CharacterFadeTime     = 1.5f;
                m_message.Text.CharacterFadeInterval = 0.08f;

                m_message.setFadeInDuration (0.75f);
                m_message.setFadeOutDuration (0.75f);
                m_message.setScale (1.0f);

                // The icon begins fading when the text begins fading, so they leave together.
                m_message.OnFadeOutStart = fadeOutIcon;

                // With no icon given, a default flourish texture is loaded. The icon is faded out
                // instead only if that lookup also returns a null handle.
                if (iconTexture.IsNull)
                {
                    iconTexture = AssetManager.getTexture("GUI\\Shell\\flourish_02");
                }

                if (!iconTexture.IsNull)
                {
                    Vector2 iconPosition = position;
                    iconPosition.X -= 8;

                    iconPosition = GUIComponent.getScaledLocation(iconPosition.X, iconPosition.Y, GUIComponent.Flush.BOTTOM);
                    m_messageIcon.setLocation (iconPosition);
                    m_messageIcon.setTexture (iconTexture);

                    // The icon fades in over 2.625 seconds, and its scale combines the caller's
                    // value with the resolution scale.
                    m_messageIcon.fadeInOverDuration (2.625f);
                    m_messageIcon.setScale (scale * GUIConstants.getResolutionScale ());
                }
                else
                {
                    m_messageIcon.fadeOutOverDuration (0.75f);
                }

                AudioManager.PlayCue ("InfoPanel");
            }
            else if (m_message.getText () != text)
            {
                if (priority == Message.Priority.UNIMPORTANT)
                {
                    return;
                }
                else if (priority == Message.Priority.IMPORTANT)
                {
                    createMessage (type, text, color, iconTexture, scale);
                }
            }
        }

        /// <summary>
        /// Unique types are skipped when one is already queued. The stored text does not matter for
        /// TERRAIN_EXPLORED, because getText rebuilds the percentage when the message is finally
        /// shown.
        /// </summary>
        private static void createMessage (Message.Type type, string text, Color color, TextureHandle iconTexture, float scale)
        {
            Message message = new Message (type, text, color, iconTexture, scale);

            if (message.isUnique ())
            {
                if (hasMessageOfType (type))
                {
                    return;
                }
            }
            
            m_messageQueue.Add (message);
        }

        /// <summary>
        /// Queues the message as given, without the uniqueness check in createMessage.
        /// </summary>
        public static void addMessage (Message message)
        {
            m_messageQueue.Add(message);
        }

        private static bool hasMessageOfType (Message.Type type)
        {
            foreach (Message message in m_messageQueue)
            {
                if (message.getType () == type)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The counter is read from the given set under the given name every Update until hidden.
        /// The zero-length fade-out before the fade-in restarts the fade on each call.
        /// </summary>
        public static void displayCounter (ProgressManager.CounterSet set, string name)
        {
            m_displayCounterSet = set;
            m_displayCounterName = name;
            m_counterText.show ();
            m_counterText.fadeOutOverDuration (0.0f);
            m_counterText.fadeInOverDuration  (0.25f);
        }

        public static void displayTimer (string name)
        {
            m_displayTimerName = name;
            m_timerText.show ();
            m_timerText.fadeOutOverDuration (0.0f);
            m_timerText.fadeInOverDuration  (0.25f);
        }

        /// <summary>
        /// The timer reads as display name, then whole minutes and seconds with 2 as the digit
        /// argument. For example, 125.7 seconds gives TotalMinutes 2.095, cast to 2, and Seconds 5.
        /// Minutes are not wrapped into hours, so 75 minutes shows as 75. The counter shows its
        /// display name and current value.
        /// </summary>
        private static void updateCounterAndTimerDisplay ()
        {
            if (m_displayTimerName != null) 
            {
                float time = ScriptManager.getTimerValue (m_displayTimerName);
                string displayName = GameDataManager.getDisplayName (m_displayTimerName);
                TimeSpan displayTime = TimeSpan.FromSeconds (time);

                m_timerText.setText  (displayName);
                m_timerText.addText  (" ");
                m_timerText.addNumber((int)displayTime.TotalMinutes, 2);
                m_timerText.addText  (":");
                m_timerText.addNumber(displayTime.Seconds, 2);
            }

            if (m_displayCounterName != null)
            {
                int value = ProgressManager.getCounterValue (m_displayCounterSet, m_displayCounterName);
                string displayName = GameDataManager.getDisplayName (m_displayCounterName);

                m_counterText.setText   (displayName);
                m_counterText.addText   (" ");
                m_counterText.addNumber (value);
            }
        }

        /// <summary>
        /// Only fades the text. The timer name stays set, so its text keeps updating until
        /// onWorldReset clears it.
        /// </summary>
        public static void hideTimer ()
        {
            m_timerText.fadeOutOverDuration (0.25f);
        }

        public static void hideCounter ()
        {
            m_counterText.fadeOutOverDuration (0.25f);
        }

        /// <summary>
        /// Also hides the weapon, health and score sub-UIs.
        /// </summary>
        public override void hide ()
        {
            base.hide ();
            m_weaponUI. hide();
            m_healthUI. hide();
            m_scoreUI.  hide();
        }

        /// <summary>
        /// Fades the sub-UIs instantly and pushes the show mark into the past. Update then keeps
        /// weapon and health faded until something refreshes the mark.
        /// </summary>
        public void instantFadeOut ()
        {
            m_healthUI.   instantFadeOut();
            m_weaponUI.   instantFadeOut();
            m_scoreUI.    instantFadeOut();
            m_lastHudShowTime = -999;
        }

        /// <summary>
        /// Shows the sub-UIs and restarts the 5-second show window from now.
        /// </summary>
        public override void show()
        {
            base.show();
            m_lastHudShowTime = World.getElapsedTime();
            m_weaponUI.  show();
            m_healthUI.  show();
            m_scoreUI.   show();
        }
        
        public Map getMap ()
        {
            return m_map;
        }

        public static void onControlSchemeChanged ()
        {
            m_weaponUI.onControlSchemeChanged();
        }
    }
}
