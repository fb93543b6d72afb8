/*
 * Runs a loading screen: it starts asset packages, advances them a step per update, and shows a
 * smoothed progress bar and rotating hint text. For the boot splash it also plays a timed sequence
 * of rating, notice and logo fades. LoadContent queues the packages and resets progress for the
 * tracked content managers. Update advances the asset manager only while the screen is active and
 * m_dontLoad is false; during the splash it reads game data first, and the splash sequence toggles
 * m_dontLoad so loading pauses during fades. Draw eases the bar toward reported progress and
 * stores it in m_prevFillRatio, which isDoneLoading also needs at 1 before the screen may exit.
 * Exit comes by auto-continue after a time threshold, by any button once loading is done, or by a
 * CONTINUE command; the first exit from Update or HandleInput runs OnExit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using FENRELIX.Code.Helpers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    public class LoadScreen : MenuScreen
    {
        GUIComponentBar m_progressBar;
        GUIComponentImage m_progressBarMarker;
        GUIComponentText m_pressButtonText;
        GUIComponentImage m_character;
        /// <summary>
        /// True while the boot splash runs: it hides the progress bar, suppresses hints,
        /// auto-continue and button exit, and makes Update read game data before assets.
        /// splashSequence clears it after its last step.
        /// </summary>
        bool m_splashSequence;
        GUIComponentImage m_ratingLogo;
        GUIComponentTextWithSymbols m_autoSaveAlertText;
        GUIComponentAnimation m_autoSaveAlertAnim;
        
        GUIComponentText m_legalText;
        GUIComponentText m_legalText2;
        GUIComponentText m_legalText3;
        GUIComponentImage m_wbLegalImage;
        GUIComponentBox m_box;
        GUIComponentImage m_wbLogo;
        GUIComponentImage m_sgLogo;
        /// <summary>
        /// Accumulated in Update and compared with AutoContinueThreshold; it counts from the first
        /// Update, including time before loading finishes.
        /// </summary>
        TimeSpan m_loadTime;
        TimeSpan m_drawTime;
        /// <summary>
        /// Countdown to the next hint, restarted at CYCLE_HINT_TIME after each hint, so the first
        /// hint appears about 9 seconds after hints start counting.
        /// </summary>
        TimeSpan m_nextHintTime;
        /// <summary>
        /// Loaded lazily by cycleHint the first time a hint is due, then reused; if loading returns
        /// null it stays null and is retried on the next cycle.
        /// </summary>
        DataStructures.MapData m_townMapData;
        /// <summary>
        /// Content managers whose progress drives the bar; set by trackProgress.
        /// </summary>
        CMID[] m_cmToTrack;
        PackageLoadParams[] m_packagesToLoad;

        IAssetManager m_assman;

        Thread m_backgroundThread;
        /// <summary>
        /// Setting this ends backgroundWorkerThread's loop; it starts unset.
        /// </summary>
        EventWaitHandle m_backgroundThreadExit;

        /// <summary>
        /// Captured at construction for drawLoadAnimation; set to null if drawing there throws,
        /// which stops further attempts.
        /// </summary>
        GraphicsDevice graphicsDevice;

        /// <summary>
        /// Names of textures to draw once in the next Draw; filled by LoadContent, handed to the
        /// asset manager on each update, and emptied by Draw.
        /// </summary>
        List<string> m_prefetchTextures;

        const float CYCLE_HINT_TIME = 9.0f;
        /// <summary>
        /// Index of the next splash event; splashSequence handles at most one event per frame and
        /// stops matching after reaching 12.
        /// </summary>
        int m_eventCount;
        /// <summary>
        /// Splash-relative time in seconds after which the next event may fire; it starts at 0, so
        /// event 0 fires on the first frame with positive time.
        /// </summary>
        float m_nextEventTime;
        /// <summary>
        /// Last fill shown on the bar, kept in 0..1; Draw eases it toward progress and
        /// isDoneLoading requires it to reach 1.
        /// </summary>
        float m_prevFillRatio;

        /// <summary>
        /// Minimum time on screen before auto-continue, read from ConfigOptions in the constructor.
        /// </summary>
        public TimeSpan AutoContinueThreshold { get; set; }
        public bool AutoContinue { get; set; }
        public static string HINT_TEXT_FONT = Fonts.MEDIUM_LETTERS;
        public bool WaitForVideo { get; set; }
        public bool ShowCharacter { get; set; }
        public bool UseHintText { get; set; }

        /// <summary>
        /// Reads and writes the hint component's text directly; cycleHint sets it to a localized
        /// hint.
        /// </summary>
        public string HintText
        {
            get
            {
                return this.m_infoText.getText();
            }

            set
            {
                this.m_infoText.setText(value);
            }
        }

        /// <summary>
        /// Invoked when Update or HandleInput first starts the exit; the CONTINUE command in
        /// handleCommands exits without calling it.
        /// </summary>
        public Action OnExit { get; set; }


        /// <summary>
        /// Builds the boot splash: five packages loaded into CMID.BASE, progress tracked on that
        /// manager, no character or hints, and an instant transition in. On exit it creates the
        /// gameplay screen and adds either the game start screen or the controller start screen,
        /// chosen by ConfigOptions.SkipLockout.
        /// </summary>
        public static LoadScreen splashScreen(ScreenManager screenManager)
        {
            IAssetManager assman = AssetManager.Instance;

            PackageLoadParams[] toLoad = 
            {
                new PackageLoadParams("GUI", CMID.BASE),
                new PackageLoadParams("Fx", CMID.BASE),
                new PackageLoadParams("PlayerBase", CMID.BASE),
                new PackageLoadParams("Shield_SummonSquirt", CMID.BASE),
                new PackageLoadParams("Backgrounds", CMID.BASE),
            };

            // No video name and isSplash true, which turns on the timed splash sequence.
            LoadScreen val = new LoadScreen(screenManager, null, true, assman, toLoad);

            val.TransitionOnTime = TimeSpan.FromSeconds(0);
            val.OnExit += delegate()
            {
                App.CreateGameplayScreen();

                if ((bool)ConfigOptions.SkipLockout)
                {
                    GameStartScreen startScreen = new GameStartScreen(screenManager);
                    screenManager.AddScreen(startScreen);
                }
                else
                {
                    ControllerStartScreen startScreen = new ControllerStartScreen(screenManager);
                    screenManager.AddScreen(startScreen);
                }
            };

            val.trackProgress(CMID.BASE);
            val.WaitForVideo = true;
            val.ShowCharacter = false;
            val.UseHintText = false;
            val.Title = "";

            return val;
        }

        /// <summary>
        /// Starts true so the first Update advances nothing; splashSequence, run at the end of each
        /// Update, clears it for normal screens, so loading begins on the second active frame.
        /// During the splash it is toggled per event.
        /// </summary>
        bool m_dontLoad = true;

        /// <summary>
        /// Normal loading screen: no video and no splash sequence.
        /// </summary>
        public LoadScreen(ScreenManager screenManager, IAssetManager assman, params PackageLoadParams[] toLoad)
            : this(screenManager, null, false, assman, toLoad) { }

        /// <summary>
        /// Builds every component up front, with splash elements at zero fade opacity, then scales
        /// them all at once. Positions are in native screen units.
        /// </summary>
        public LoadScreen(ScreenManager screenManager, string loadVideo, bool isSplash, IAssetManager assman, params PackageLoadParams[] toLoad)
            : base(screenManager)
        {
            CursorManager.Visible = false;

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            ShowCharacter = true;
            UseHintText = true;

            m_drawBorder = false;

            m_prefetchTextures = new List<string>(256);

            m_splashSequence = isSplash;

            // title
            Vector2 titleLocation = getTitleLocation();
            // Raised 100 units above the usual menu title position.
            titleLocation.Y -= 100f;

            m_titleText = new GUIComponentText(titleLocation);
            m_titleText.setFont(Fonts.MENU_TITLE);
            m_titleText.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_titleText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_titleText.setJustification(Justification.CENTER);
            m_titleText.hide();
            m_components.Add(m_titleText);

            // press a button text
            Vector2 pressButtonTextLocation = m_location;
            // Sits 10 units above the bottom of the title-safe area, at the screen's x location.
            pressButtonTextLocation.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom - 10;

            m_pressButtonText = new GUIComponentText(pressButtonTextLocation);
            m_pressButtonText.setText(GameDataManager.getDisplayName("Press Any Button"));
            m_pressButtonText.setFont(Fonts.MENU_TITLE);
            m_pressButtonText.setOutlineColor(GUIConstants.MENU_TITLE_OUTLINE_COLOR);
            m_pressButtonText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_pressButtonText.setJustification(Justification.CENTER);
            m_pressButtonText.hide();
            m_components.Add(m_pressButtonText);

            // character
            m_character = new GUIComponentImage(new Vector2(50f, 910f));
            m_character.setScale(0.8f);
            m_character.setTexture("Launch\\map_character");
            m_character.setJustification(Justification.LEFT);
            m_character.setVerticalJustification(VerticalJustification.BOTTOM);
            m_character.hide();
            addComponent(m_character);

            // info text
            m_infoText = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER - new Vector2(0, 90));
            m_infoText.setFont(HINT_TEXT_FONT);
            m_infoText.setJustification(Justification.CENTER);
            m_infoText.centerVertically();
            m_infoText.setTextColor(GUIConstants.MENU_TITLE_COLOR);
            m_infoText.setJustification(Justification.CENTER);
            // Hints wrap at the title-safe width times the resolution scale.
            m_infoText.MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width * GUIConstants.getResolutionScale();
            addComponent(m_infoText);

            // progress bar
            Vector2 pbLocation = pressButtonTextLocation;

            pbLocation.X = GUIConstants.NATIVE_CENTER_X;
            // Bar is centered horizontally at a fixed height near the bottom.
            pbLocation.Y = 950.4f;

            m_progressBar = new GUIComponentBar(pbLocation);
            m_progressBar.setJustification(Justification.CENTER);
            m_progressBar.setBackingTexture("Launch\\load_bar");
            m_progressBar.setBackColor(Color.Transparent);
            m_progressBar.setFillTexture("Launch\\load_bar");
            m_progressBar.setFillRatio(0f);
            addComponent(m_progressBar);

            // progress bar marker
            m_progressBarMarker = new GUIComponentImage(new Vector2(m_progressBar.getArea().Left, m_progressBar.getArea().Top - 40));
            m_progressBarMarker.setTexture("Launch\\\\flourish_03");
            m_progressBarMarker.setJustification(Justification.RIGHT);
            m_progressBarMarker.setVerticalJustification(VerticalJustification.CENTER);
            addComponent(m_progressBarMarker);

            // rating
            string ratingImage = Localization.RatingsImage;
            m_ratingLogo = new GUIComponentImage(GUIConstants.NATIVE_CENTER);
            m_ratingLogo.setTexture(ratingImage);
            m_ratingLogo.setJustification(Justification.CENTER);
            m_ratingLogo.setVerticalJustification(VerticalJustification.CENTER);
            // Splash elements start fully faded out; splashSequence fades them in and out.
            m_ratingLogo.FadeOpacity = 0;
            addComponent(m_ratingLogo);

            // autosave alert
            m_autoSaveAlertText = new GUIComponentTextWithSymbols(GUIConstants.NATIVE_CENTER);
            m_autoSaveAlertText.setText(GameDataManager.getDisplayName("AutoSaveAlert"));
            m_autoSaveAlertText.setFont(Fonts.MENU_TITLE);
            m_autoSaveAlertText.setTextColor(Color.White);
            m_autoSaveAlertText.setJustification(Justification.CENTER);
            m_autoSaveAlertText.centerVertically();
            m_autoSaveAlertText.FadeOpacity = 0;
            addComponent(m_autoSaveAlertText);

            m_autoSaveAlertAnim = new GUIComponentAnimation(GUIConstants.NATIVE_CENTER + new Vector2(0, 200));
            addComponent(m_autoSaveAlertAnim);

            // more legal stuffs
            m_legalText = new GUIComponentText(GUIConstants.NATIVE_CENTER + new Vector2(0, 325));
            m_legalText.setText(GameDataManager.getDisplayName("ValvanixGamesShortCopyright"));
            m_legalText.setFont(Fonts.SMALL_LETTERS);
            m_legalText.setTextColor(Color.White);
            m_legalText.setJustification(Justification.CENTER);
            m_legalText.FadeOpacity = 0;
            m_components.Add(m_legalText);

            m_legalText2 = new GUIComponentText(GUIConstants.NATIVE_CENTER + new Vector2(32, 375));
            m_legalText2.setText(GameDataManager.getDisplayName("CaldeZoCopyright"));
            m_legalText2.setFont(Fonts.SMALL_LETTERS);
            m_legalText2.setTextColor(Color.White);
            m_legalText2.setJustification(Justification.CENTER);
            m_legalText2.FadeOpacity = 0;
            m_components.Add(m_legalText2);

            // Aligned to m_legalText2's left edge, so m_legalText2's text and font must already be
            // set when this runs.
            m_legalText3 = new GUIComponentText(new Vector2(m_legalText2.getArea().Left, 948));
            m_legalText3.setText("(s11)");
            m_legalText3.setFont(Fonts.SMALL_LETTERS);
            m_legalText3.setTextColor(Color.White);
            m_legalText3.setJustification(Justification.LEFT);
            m_legalText3.FadeOpacity = 0;
            m_components.Add(m_legalText3);

            // Right-justified 4 units left of m_legalText2 and top-aligned with it, so the image
            // sits just before that line.
            Vector2 wbLocation = new Vector2(m_legalText2.getArea().Left - 4, m_legalText2.getLocation().Y);
            m_wbLegalImage = new GUIComponentImage(wbLocation);
            m_wbLegalImage.setTexture("Launch\\\\WB_Legal_SHIELD");
            m_wbLegalImage.setJustification(Justification.RIGHT);
            m_wbLegalImage.setVerticalJustification(VerticalJustification.TOP);
            m_wbLegalImage.FadeOpacity = 0;
            m_wbLegalImage.setScale(.76f);
            addComponent(m_wbLegalImage);

            // backdrop for the logos
            m_box = new GUIComponentBox(Vector2.Zero);
            m_box.setColors(Color.Transparent, new Color(221, 237, 192));
            m_box.setSize(GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT);
            m_box.FadeOpacity = 0;
            addComponent(m_box);

            m_wbLogo = new GUIComponentImage(GUIConstants.NATIVE_CENTER);
            m_wbLogo.setTexture("Launch\\\\WBG_Bastion_Logo_Color_RGB_01");
            m_wbLogo.setJustification(Justification.CENTER);
            m_wbLogo.setVerticalJustification(VerticalJustification.CENTER);
            m_wbLogo.FadeOpacity = 0;
            addComponent(m_wbLogo);

            m_sgLogo = new GUIComponentImage(GUIConstants.NATIVE_CENTER);
            m_sgLogo.setTexture("Launch\\\\SGLogo_04");
            m_sgLogo.setJustification(Justification.CENTER);
            m_sgLogo.setVerticalJustification(VerticalJustification.CENTER);
            m_sgLogo.FadeOpacity = 0;
            addComponent(m_sgLogo);



            // Called after all components exist so each is adjusted for the current resolution.
            scaleForResolution();

            // other data
            m_loadTime = TimeSpan.Zero;
            m_drawTime = TimeSpan.Zero;
            m_nextHintTime = TimeSpan.FromSeconds(CYCLE_HINT_TIME);
            m_townMapData = null;
            m_assman = assman;
            m_packagesToLoad = toLoad;

            AutoContinueThreshold = TimeSpan.FromSeconds(ConfigOptions.AutoContinueThreshold);
            AutoContinue = true;

            // Manual reset: once set it stays set, so every later WaitOne returns true at once and
            // the worker loop cannot resume.
            m_backgroundThreadExit = new ManualResetEvent(false);

            graphicsDevice = screenManager.GraphicsDevice;
        }

        /// <summary>
        /// Call before LoadContent: LoadContent resets progress for this set, and Draw reads
        /// progress from the same set.
        /// </summary>
        public void trackProgress(params CMID[] contentManagers)
        {
            m_cmToTrack = contentManagers;
        }

        /// <summary>
        /// Starts every package before resetting progress for the tracked managers, then seeds the
        /// prefetch list with the textures the asset manager reports as loaded; base.LoadContent
        /// runs last.
        /// </summary>
        public override void LoadContent()
        {
            foreach (PackageLoadParams p in m_packagesToLoad)
            {
                m_assman.startLoadingPackage(p.Name, p.Cmid, true, p.Callback);
            }

            m_assman.resetProgress(m_cmToTrack);

            m_prefetchTextures.AddList(m_assman.loadedTextures());

            base.LoadContent();
        }

        /// <summary>
        /// Done only when no package is loading and the bar has been animated to a full 1, so exits
        /// wait for the bar even after loading ends. m_prevFillRatio changes only in Draw, so this
        /// can't turn true without drawing.
        /// </summary>
        bool isDoneLoading()
        {
            if (m_assman.isLoadingAnyPackage())
                return false;
            if (m_prevFillRatio < 1)
                return false;

            return true;
        }

        
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Captured before base.Update so OnExit fires only on the frame that starts the exit;
            // on later frames IsExiting is already true.
            bool wasExiting = IsExiting;

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Assets advance only while the screen is active and the splash hasn't paused loading.
            if (ScreenState == ScreenState.Active && 
                !m_dontLoad)
            {
                if (m_splashSequence)
                {
                    // During the splash, game data is read first; asset packages advance only
                    // after continueReadingGameData returns false and the reflection cache is
                    // cleared.
                    if (!GameDataManager.continueReadingGameData(gameTime, GameDataManager.ContentDirectory))
                    {
                        GameDataManager.clearReflectionCache();
                        
                        m_assman.update(gameTime, m_prefetchTextures);
                    }

                    // Resets the game's elapsed time every splash frame so a long loading frame
                    // isn't followed by catch-up updates.
                    ScreenManager.Game.ResetElapsedTime();
                }
                else
                {
                    m_assman.update(gameTime, m_prefetchTextures);
                }
            }

            // Auto-continue needs loading and the bar complete, the splash over, AutoContinue on
            // and m_loadTime past the threshold. Example: with a 2 s threshold and loading done at
            // 0.5 s, the exit comes on the first frame after 2 s, provided the bar has reached 1.
            if (isDoneLoading() && 
                !m_splashSequence && 
                AutoContinue && 
                m_loadTime > AutoContinueThreshold)
            {
                ExitScreen();
                if (!wasExiting && OnExit != null)
                {
                    OnExit();
                }
            }
            
            // The bar stays invisible during the splash; afterwards a one-second fade-in is
            // requested every frame.
            if (m_splashSequence)
            {
                m_progressBar.FadeOpacity = 0;
                m_progressBarMarker.FadeOpacity = 0;
            }
            else
            {
                m_progressBar.fadeInOverDuration(1);
                m_progressBarMarker.fadeInOverDuration(1);
            }
            // Added after the auto-continue check, so that check sees the time up to the previous
            // frame.
            m_loadTime += gameTime.ElapsedGameTime;

            if (ShowCharacter)
                m_character.show();

            m_infoText.show();
            cycleHint(gameTime);

            // Run last; for non-splash screens it only clears m_dontLoad.
            splashSequence(gameTime);
        }

        /// <summary>
        /// Steps through 12 timed events, at most one per frame. Each fires when the seconds since
        /// OpenTime pass m_nextEventTime, then schedules the next one. Loading is allowed only in
        /// the hold after events 1, 6 and 9, and after the splash ends; it is paused during fades.
        /// </summary>
        void splashSequence(GameTime gameTime)
        {
            // Non-splash screens, and the splash once finished, allow loading on every frame.
            if (!m_splashSequence)
            {
                m_dontLoad = false;
                return;
            }

            // Seconds since the screen opened; OpenTime is a base screen member.
            float currentTime = (float)gameTime.TotalGameTime.TotalSeconds - OpenTime;

            // The rating image fades in over 0.35 s while loading is held off.
            if (m_eventCount == 0 && currentTime > m_nextEventTime)
            {
                m_ratingLogo.fadeInOverDuration(.35f);
                m_eventCount++;
                m_dontLoad = true;
                m_nextEventTime = currentTime + .35f;
            }
            else if (m_eventCount == 1 && currentTime > m_nextEventTime)
            {
                m_dontLoad = false;
                // The rating then holds for 4 s while loading runs.
                m_nextEventTime = currentTime + 4;

                AudioManager.Initialize(ScreenManager.Game, "Content\\Audio\\BastionAudio.xgs", "Content\\Audio\\BastionWaveBank.xwb", "Content\\Audio\\StreamingWaveBank.xwb", "Content\\Audio\\BastionSoundBank.xsb");
                // Elapsed time is reset after audio initialization so the time it took isn't
                // counted as one frame.
                ScreenManager.Game.ResetElapsedTime();

                m_eventCount++;
            }
            else if (m_eventCount == 2 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_ratingLogo.fadeOutOverDuration(.6f);
                m_eventCount++;
                m_nextEventTime = currentTime + .6f;
            }
            else if (m_eventCount == 3 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_autoSaveAlertText.fadeInOverDuration(.35f);
                m_autoSaveAlertAnim.setAnimation("AutoSaveSpinnerInfinite");
                
                m_legalText.fadeInOverDuration(.35f);
                m_legalText2.fadeInOverDuration(.35f);
                m_legalText3.fadeInOverDuration(.35f);
                m_wbLegalImage.fadeInOverDuration(.35f);
                m_eventCount++;
                // Notices hold 3.4 s, which is 4 minus the 0.6 s fade-out that follows.
                m_nextEventTime = currentTime + 4 - .6f;
            }
            else if (m_eventCount == 4 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_autoSaveAlertText.fadeOutOverDuration(.6f);
                m_autoSaveAlertAnim.fadeOutOverDuration(.6f);
                
                m_legalText.fadeOutOverDuration(.6f);
                m_legalText2.fadeOutOverDuration(.6f);
                m_legalText3.fadeOutOverDuration(.6f);
                m_wbLegalImage.fadeOutOverDuration(.6f);
                // The backdrop fades in over 0.4 s behind the outgoing notices, ready for the
                // first logo.
                m_box.fadeInOverDuration(.4f);

                m_eventCount++;
                m_nextEventTime = currentTime + .6f;
            }
            else if (m_eventCount == 5 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_wbLogo.fadeInOverDuration(.35f);
                m_eventCount++;
                m_nextEventTime = currentTime + .35f;
            }
            else if (m_eventCount == 6 && currentTime > m_nextEventTime)
            {
                m_dontLoad = false;
                m_eventCount++;
                // Hold 3.05 s, so fade-in, hold and fade-out add up to 4 s (0.35 + 3.05 + 0.6);
                // the second logo repeats this timing.
                m_nextEventTime = currentTime + 4 - .35f - .6f;
            }
            else if (m_eventCount == 7 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_wbLogo.fadeOutOverDuration(.6f);
                m_eventCount++;
                m_nextEventTime = currentTime + .6f;
            }
            else if (m_eventCount == 8 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_sgLogo.fadeInOverDuration(.35f);
                m_eventCount++;
                m_nextEventTime = currentTime + .35f;
            }
            else if (m_eventCount == 9 && currentTime > m_nextEventTime)
            {
                m_dontLoad = false;
                m_eventCount++;
                m_nextEventTime = currentTime + 4 - .35f - .6f;
            }
            else if (m_eventCount == 10 && currentTime > m_nextEventTime)
            {
                m_dontLoad = true;
                m_sgLogo.fadeOutOverDuration(.6f);
                m_eventCount++;
                m_nextEventTime = currentTime + .6f;
            }
            else if (m_eventCount == 11 && currentTime > m_nextEventTime)
            {
                // Final step: resets the storage strings and ends the splash. The counter moves to
                // 12, which no branch matches, so the sequence never repeats.
                EasyStorage.EasyStorageSettings.ResetSaveDeviceStrings();
                m_splashSequence = false;
                m_eventCount++;
            }

        }

        /// <summary>
        /// Counts m_nextHintTime down by frame time. When it drops below zero, it picks a hint from
        /// the town map data, loaded on first need, stores it as the HINT_TEXT flag and shows its
        /// localized text. The 9 s countdown then restarts even if no hint was found.
        /// </summary>
        void cycleHint(GameTime gameTime)
        {
            // The countdown doesn't advance during the splash or while UseHintText is off.
            if (m_splashSequence)
                return;

            if (!UseHintText)
                return;

            m_nextHintTime = m_nextHintTime - gameTime.ElapsedGameTime;
            if (m_nextHintTime < TimeSpan.FromSeconds(0))
            {
                if (m_townMapData == null)
                {
                    m_townMapData = World.loadMapData(Map.getFullName("ProtoTown03"));
                }

                if (m_townMapData != null)
                {
                    string hint = World.getHint(m_townMapData);
                    if (hint != null)
                    {
                        ProgressManager.setFlag(ProgressManager.FlagSet.HINT_TEXT, hint);
                        this.HintText = GameDataManager.getDisplayName(hint);
                    }
                }

                m_nextHintTime = TimeSpan.FromSeconds(CYCLE_HINT_TIME);
            }
        }

        /// <summary>
        /// Calls finishLoading on the asset manager first when isDoneLoading is false, as on the
        /// CONTINUE command. Update and HandleInput only exit once it is true, so they skip that
        /// call.
        /// </summary>
        public override void ExitScreen()
        {
            if (!isDoneLoading())
                m_assman.finishLoading();

            base.ExitScreen();
        }

        /// <summary>
        /// Maps a sine wave onto [min, max]: seconds become 60 fps frame counts, and
        /// sin(2·rate·frames) is shifted into 0..1 and scaled. Example: min 1, max 1.05 and seconds
        /// 0 give sin 0 = 0, so 1 + 0.5·0.05 = 1.025.
        /// </summary>
        float getScale(float min, float max, float rate, float seconds)
        {
            int frames = (int)(seconds * 60);
            double val = (0.5 * Math.Sin((2 * rate) * frames) + 0.5) * (max - min);
            return (float)(min + val);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!this.ShowCharacter)
                getScale(1f, 1.05f, 0.01f, (float)m_drawTime.TotalSeconds);
            m_drawTime += gameTime.ElapsedGameTime;

            // Reported progress for the tracked managers, eased below rather than shown directly.
            float fillRatio = m_assman.getProgress(m_cmToTrack);
            // Once loading has finished or reports 1, the bar steps 0.02 per draw, clamped to 1,
            // so it fills from 0 in 50 draws.
            if (fillRatio >= 1 || !m_assman.isLoadingAnyPackage())
            {
                fillRatio = m_prevFillRatio + 0.02f;
                fillRatio = MathHelper.Clamp(fillRatio, 0, 1);
            }
            else if (fillRatio > m_prevFillRatio)
            {
                // Progress is ahead of the bar, so the bar moves 10% of the gap; for example, bar
                // 0.2 and progress 0.6 give 0.24.
                fillRatio = MathHelper.Lerp(m_prevFillRatio, fillRatio, 0.1f);
            }
            else
            {
                // Progress isn't ahead, so the bar creeps 1% toward full to keep moving; for
                // example, 0.5 becomes 0.505. This can put the bar ahead of reported progress.
                fillRatio = MathHelper.Lerp(m_prevFillRatio, 1, 0.01f);
            }

            m_progressBar.setFillRatio(fillRatio);
            // Saved for the next frame's easing and for isDoneLoading.
            m_prevFillRatio = fillRatio;

            // Marker x is the filled edge plus 72 units scaled by resolution; because the marker
            // is right-justified, its right side sits that far past the fill.
            float destX = m_progressBar.getArea().X + (m_progressBar.getArea().Width * fillRatio);
            destX += 72 * GUIConstants.getResolutionScale();
            m_progressBarMarker.setLocation(destX, m_progressBarMarker.getLocation().Y);

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Rectangle area = getArea();

            Rectangle fetchR = new Rectangle(0, 0, 1, 1);

            // Each prefetch texture is drawn once into a 1×1 rectangle at the top-left, then the
            // list is emptied, so each name is drawn in one frame only.
            foreach (string s in m_prefetchTextures)
            {
                ScreenManager.SpriteBatch.Draw(m_assman.getTexture(s).Texture, fetchR, Color.White);
            }
            m_prefetchTextures.Clear();

            if (m_drawBorder)
            {
                Rectangle r = new Rectangle(area.X - 1, area.Y - 1, area.Width + 2, area.Height + 2);
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, r, m_borderColor);
            }

            if (m_drawBack)
            {
                DrawManager.drawRectangle(ScreenManager.SpriteBatch, area, m_backColor);
            }

            // Components draw in list order inside the single sprite batch opened above.
            foreach (GUIComponent component in m_components)
            {
                component.Draw(ScreenManager.SpriteBatch);
            }

            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Handles at most one activated command per call: the first component with an activated
        /// command wins, its flag is cleared and the loop stops. CONTINUE exits and requests the
        /// intro map; other command types are only cleared.
        /// </summary>
        protected override void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command == null)
                    continue;

                if (command.Activated == false)
                    continue;

                if (command.m_type.Equals("CONTINUE"))
                {
                    ExitScreen();
                    World.requestBegin(DataStructures.MapData.getDefaultMapPath() + "ProtoIntro01.map");
                }

                command.Activated = false;

                break;
            }
        }


        public override void HandleInput(InputHandler input)
        {
            // Same once-only OnExit guard as in Update.
            bool wasExiting = IsExiting;

            base.HandleInput(input);

            // Any button skips ahead, but only once loading and the bar are complete and the
            // splash is over.
            if (input.wasAnyButtonPressed() && isDoneLoading() && !m_splashSequence)
            {
                ExitScreen();
                if (!wasExiting && OnExit != null)
                {
                    OnExit();
                }
            }
        }

        /// <summary>
        /// Empty override, so cancel input does nothing on this screen.
        /// </summary>
        protected override void OnCancel()
        {
        }

        /// <summary>
        /// Draws about every 33 ms until m_backgroundThreadExit is set; WaitOne returns false on
        /// timeout, which keeps the loop running.
        /// </summary>
        void backgroundWorkerThread()
        {
            long lastTime = Stopwatch.GetTimestamp();
            while (!m_backgroundThreadExit.WaitOne(33, false))
            {
                GameTime gameTime = getGameTime(ref lastTime);
                drawLoadAnimation(gameTime);
            }
        }

        /// <summary>
        /// Converts the Stopwatch tick delta since lastTime into TimeSpan ticks and advances
        /// lastTime. Example: with Frequency 10,000,000, a delta of 330,000 gives 330,000 ×
        /// 10,000,000 / 10,000,000 = 330,000 ticks, or 33 ms; the result serves as both elapsed and
        /// total time.
        /// </summary>
        GameTime getGameTime(ref long lastTime)
        {
            long ltime = Stopwatch.GetTimestamp();
            long deltaTime = ltime - lastTime;
            lastTime = ltime;

            TimeSpan elapsed = TimeSpan.FromTicks((deltaTime * TimeSpan.TicksPerSecond) / Stopwatch.Frequency);
            return new GameTime(elapsed, elapsed);
        }

        /// <summary>
        /// Clears the device, draws this screen and presents directly; any exception sets
        /// graphicsDevice to null so later calls return early.
        /// </summary>
        void drawLoadAnimation(GameTime gameTime)
        {
            // Skip drawing if the GraphicsDevice is gone or has been disposed
            if (graphicsDevice == null || graphicsDevice.IsDisposed)
                return;

            try
            {
                graphicsDevice.Clear(Color.Black);
                this.Draw(gameTime);
                graphicsDevice.Present();
            }
            catch
            {
                graphicsDevice = null;
            }
        }
    }
}
