/*
 * Holds the game's global settings as static properties, most wrapped in Tweakable<T>, and assigns
 * their defaults in the static constructor, which also registers four debug-key toggles. Later
 * calls layer overrides on those defaults: build-specific methods marked Conditional for RELEASE,
 * SHIP and DEMO, per-machine overrides chosen by a name string, trial-mode save/load switching,
 * and applyProfile for player preferences. Each of these only assigns properties, so for any
 * setting two of them share, the one called last decides the value. Several float settings clamp
 * in their setters, so an out-of-range value is stored as the nearest bound.
 */
#region Using Statements
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace FENRELIX
{
    /// <summary>
    /// Static class, so the static constructor runs once before any member is first used, and the
    /// defaults are in place before any override method can change them.
    /// </summary>
    public static class ConfigOptions
    {
        //Multiplayer's Max Player Setting
        public const int MAX_PLAYERS = 2;

        #region Properties

        #region General

        public static Tweakable<bool> FullScreen { get; set; }

		/// <summary>
		/// The setter is private; the constructor, setReleaseOptions, setShipOptions and one
		/// setMachineOptions branch all set this to false.
		/// </summary>
		public static Tweakable<bool> ExpirationSecurity { get; private set; }

        #endregion

        #region Debug

        public static Tweakable<bool> DebugKeysEnabled { get; set; }
        public static Tweakable<bool> EasyDebugKeys { get; set; }
        public static Tweakable<bool> DebugMessages { get; set; }
        public static Tweakable<bool> DefaultDebugText { get; set; }
        public static Tweakable<bool> ScriptDebugText { get; set; }
        public static Tweakable<bool> AudioDebugText { get; set; }
        public static Tweakable<bool> PerfTimerDebugText { get; set; }
        public static Tweakable<bool> DebugDraw { get; set; }
        public static Tweakable<bool> DebugDrawCollision { get; set; }
        /// <summary>
        /// Holds a gamepad button rather than a bool; the constructor sets RightTrigger and nothing
        /// else in this class changes it.
        /// </summary>
        public static Tweakable<Buttons> DebugKey { get; private set; }
        public static Tweakable<bool> Logging { get; set; }
        public static Tweakable<bool> DrawExtents { get; set; }

        #endregion

        #region Graphics

        public static Tweakable<bool> Bloom { get; set; }
        public static Tweakable<bool> PerformanceMode { get; set; }
        public static Tweakable<bool> NetworkEnabled { get; private set; }
        public static Tweakable<bool> RequireFocusToUpdate { get; private set; }
        public static Tweakable<bool> UseMouse { get; set; }
        public static Tweakable<bool> UseWASD { get; set; }
        public static Tweakable<bool> StartupLoad { get; private set; }
        public static Tweakable<bool> UseAnimations { get; set; }
        public static Tweakable<bool> MirrorAnimations { get; private set; }
		
		/// <summary>
		/// Backing field so the setter can clamp; the period has a lower bound of 1 and no useful
		/// upper bound, e.g. assigning 0.5 stores 1.0, while the default 3000 passes unchanged.
		/// </summary>
		private static Tweakable<float> m_shroudPulsePeriod;
		public static Tweakable<float> ShroudPulsePeriod
		{
			get
			{
				return m_shroudPulsePeriod;
			}
			set
			{
				// MathHelper.Clamp takes floats, so the assigned Tweakable<float> is implicitly
				// converted to float here and the clamped result converted back on store.
				m_shroudPulsePeriod = MathHelper.Clamp(value, 1.0f, float.MaxValue);
			}
		}

		private static Tweakable<float> m_shroudMinTransparency;
		public static Tweakable<float> ShroudMinTransparency
		{
			get
			{
				return m_shroudMinTransparency;
			}
			set
			{
				// Clamped to 0..1 on its own; this setter does not look at ShroudMaxTransparency,
				// so the two bounds are kept apart only by the values callers assign.
				m_shroudMinTransparency = MathHelper.Clamp(value, 0.0f, 1.0f);
			}
		}
		
		private static Tweakable<float> m_shroudMaxTransparency;
		public static Tweakable<float> ShroudMaxTransparency
		{
			get
			{
				return m_shroudMaxTransparency;
			}
			set
			{
				m_shroudMaxTransparency = MathHelper.Clamp(value, 0.0f, 1.0f);
			}
		}

		private static Tweakable<float> m_shroudHealthThreshold;
		public static Tweakable<float> ShroudHealthThreshold
		{
			get
			{
				return m_shroudHealthThreshold;
			}
			set
			{
				// Clamped to 0..1, e.g. 1.2 stores 1.0; the default is 0.175.
				m_shroudHealthThreshold = MathHelper.Clamp(value, 0.0f, 1.0f);
			}
		}
        
		#endregion

		public static Tweakable<bool> Music { get; set; }
		public static Tweakable<bool> SoundFX { get; set; }
        public static Tweakable<bool> LoadVideo { get; set; }
        public static Tweakable<bool> SkipLockout { get; set; }
        public static Tweakable<bool> PlaySplashSequence { get; set; }
        public static Tweakable<bool> TutorialsOn { get; set; }
        public static Tweakable<bool> TutorialsAlwaysOn { get; set; }
        public static Tweakable<bool> FlashUnspentMoney { get; set; }
        public static Tweakable<bool> MenuTutorials { get; set; }
        public static Tweakable<bool> LoadoutWarnings { get; set; }

        public static Tweakable<bool> ResetProgress { get; set; }
        /// <summary>
        /// A plain bool, not Tweakable; after the constructor only enableSaveLoad, disableSaveLoad,
        /// setDemoOptions and one setMachineOptions branch change it.
        /// </summary>
        public static bool ResetProgressAtStartScreen { get; set; }
        public static Tweakable<bool> UnlockAllTech { get; set; }
        public static Tweakable<bool> UnlockAllMaps { get; set; }
        public static Tweakable<bool> DropLoot { get; set; }
        public static Tweakable<bool> UseOcclusion { get; set; }
		public static Tweakable<bool> AutoLock { get; set; }
		
        #region Cheats
        public static Tweakable<bool> GodMode { get; set; }
        public static Tweakable<bool> Invincibility { get; set; }
        public static Tweakable<bool> GuranteeCrit { get; set; }
        public static Tweakable<float> DamageMultiplier { get; set; }
        public static Tweakable<bool> CreatePartner { get; set; }
        public static Tweakable<bool> LinkHealth { get; set; }
        public static Tweakable<bool> FishEye { get; set; }
        #endregion

        public static Tweakable<bool> BinaryMapFiles { get; private set; }
        
        #region Tweakable Floats

        private static Tweakable<float> m_nearbyTilesScale;
        public static Tweakable<float> NearbyTilesScale
        {
            get
            {
                return m_nearbyTilesScale;
            }
            set
            {
                // The lower bound keeps the scale above zero, e.g. assigning 0 stores 0.01 and
                // assigning 12 stores 10.
                m_nearbyTilesScale = MathHelper.Clamp(value, 0.01f, 10.0f);
            }
        }
        
        private static Tweakable<float> m_footSize;
        public static Tweakable<float> FootSize
        {
            get
            {
                return m_footSize;
            }
            set
            {
                // Same idea with a smaller ceiling: 0.01..2, so the default 0.7 is stored
                // unchanged and 3 becomes 2.
                m_footSize = MathHelper.Clamp(value, 0.01f, 2.0f);
            }
        }

        

        #endregion

        public static Tweakable<bool> ShowUIAnimations { get; set; }

        private static Tweakable<float> m_narrationFadeTime;
        public static Tweakable<float> NarrationFadeTime
        {
            get
            {
                return m_narrationFadeTime;
            }
            set
            {
                // A negative fade time becomes 0; values above 1000 become 1000.
                m_narrationFadeTime = MathHelper.Clamp(value, 0.0f, 1000.0f);
            }
        }

        private static Tweakable<float> m_autoContinueThreshold;
        public static Tweakable<float> AutoContinueThreshold
        {
            get
            {
                return m_autoContinueThreshold;
            }
            set
            {
                // Only the lower bound matters: negatives become 0. The default is 0, and the
                // release, ship and one machine branch raise it to 4.
                m_autoContinueThreshold = MathHelper.Clamp(value, 0.0f, float.MaxValue);
            }
        }

        public static Tweakable<bool> ShowFPS { get; set; }

        private static Tweakable<float> m_backdropSaturation;
        public static Tweakable<float> BackdropSaturation
        {
            get
            {
                return m_backdropSaturation;
            }
            set
            {
                // 0..1 range, e.g. 1.5 stores 1.0; the default is 0.5.
                m_backdropSaturation = MathHelper.Clamp(value, 0.0f, 1.0f);
            }
        }
        public static Tweakable<bool> UseBackdropSaturationTweaks { get; set; }

		public static Tweakable<bool> Subtitles { get; set; }
        public static Tweakable<bool> Rumble { get; set; }
        public static Tweakable<float> MusicVolume { get; set; }
        public static Tweakable<float> FxVolume { get; set; }
        public static Tweakable<float> DialogueVolume { get; set; }
        public static Tweakable<float> Brightness { get; set; }
		/// <summary>
		/// Plain bool read by setTrialModeOptions; setDemoOptions forces it to true.
		/// </summary>
		public static bool TrialMode { get; set; }
		public static Tweakable<bool> KioskMode { get; set; }
        public static bool AllowSaveLoad { get; set; }
        public static Tweakable<bool> ZTesting { get; set; }
		public static Tweakable<bool> XpValueDisplay { get; set; }
		public static Tweakable<bool> IsometricMovement { get; set; }
        /// <summary>
        /// Never assigned in this class, so it stays null until other code sets it.
        /// </summary>
        public static string DirectLoad { get; set; }
        #endregion

        

        /// <summary>
        /// Most assignments below convert plain bool or float literals to Tweakable&lt;T&gt;
        /// implicitly; assignments to clamped properties go through their setters.
        /// </summary>
        static ConfigOptions()
        {
            #region Default Optons 
            FullScreen = false;
			ExpirationSecurity = false;

            DebugKeysEnabled = true;
            DebugDraw = true;
            DebugDrawCollision = false;
            EasyDebugKeys = false;
            DebugMessages = true;
            DefaultDebugText = false;
            ScriptDebugText = true;
            AudioDebugText = false;
            PerfTimerDebugText = false;
            DebugKey = Buttons.RightTrigger;
            Logging = true;
            DrawExtents = false;
            Bloom = true;
            PerformanceMode = false;
            NetworkEnabled = false;
            RequireFocusToUpdate = true;
            UseMouse = true;
            UseWASD = true;
            StartupLoad = true;
            UseAnimations = true;
            MirrorAnimations = false;

		    Music = true;
            SoundFX = true;
            LoadVideo = true;
            SkipLockout = false;
            PlaySplashSequence = false;
            TutorialsOn = true;
            TutorialsAlwaysOn = true;
            FlashUnspentMoney = false;

            MenuTutorials = true;
            LoadoutWarnings = true;
            ResetProgress = false;
            ResetProgressAtStartScreen = false;
            UnlockAllTech = false;
            UnlockAllMaps = false;
            DropLoot = true;
            UseOcclusion = true;
			AutoLock = false;

            GodMode = false;
            GuranteeCrit = false;
            Invincibility = false;
            DamageMultiplier = 1.0f;
            CreatePartner = false;
            LinkHealth = false;
            FishEye = false;

            BinaryMapFiles = true;

            // These go through the clamping setters; each default here already lies inside its
            // setter's range, so it is stored unchanged.
            NearbyTilesScale = 0.825f;
            FootSize = 0.7f; 

            // 3000 is well above the setter's floor of 1, so it is kept as written.
            ShroudPulsePeriod = 3000.0f;
			ShroudMinTransparency = 0.9f;
			ShroudMaxTransparency = 1f;
			ShroudHealthThreshold = 0.175f;
            ShowUIAnimations = true;
            NarrationFadeTime = 0.5f;
            AutoContinueThreshold = 0.0f;

            ShowFPS = true;
            BackdropSaturation = 0.5f;
            UseBackdropSaturationTweaks = false;

			Subtitles = true;
            Rumble = true; 
            MusicVolume = 1.0f;
            FxVolume = 1.0f;
            DialogueVolume = 1.0f;
            Brightness = 0.5f;
			TrialMode = false;
			KioskMode = false;
            AllowSaveLoad = true;
            ZTesting = false;
            XpValueDisplay = true;
			IsometricMovement = true;
            #endregion

            #region Debug Key Setup

            // Registers Control+P with a delegate that flips PerformanceMode; the delegate reads
            // the property's value when it is invoked, not when it is registered.
            Debug.registerDebugKey(Debug.KeyModifier.Control, Keys.P, delegate()
            {
                PerformanceMode = !PerformanceMode;
            });

            Debug.registerDebugKey(Debug.KeyModifier.ControlShift, Keys.R, delegate()
            {
                // Toggles by reading and writing the Enabled flag on whatever
                // App.getForegroundFlyers() returns at the time the delegate runs.
                App.getForegroundFlyers().Enabled = !App.getForegroundFlyers().Enabled;
            });
            Debug.registerDebugKey(Debug.KeyModifier.Control, Keys.F, delegate()
            {
                ShowFPS = !ShowFPS;
                // Copies the new ShowFPS value to the counter's Visible flag so the setting and
                // the on-screen counter stay in step.
                App.getCounter().Visible = ShowFPS;
            });

            //Keyboard Tiled-Probing 
            Debug.registerDebugKey(Debug.KeyModifier.Control, Keys.Z, delegate()
            {
                ZTesting = !ZTesting;
            });
            #endregion
        }

        #region Build Configuartions
        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are removed from any
        /// caller compiled without RELEASE defined; the method itself still exists.
        /// </summary>
        [Conditional("RELEASE")]
        public static void setReleaseOptions()
        {
            FullScreen = false;
            Music = true;
            SoundFX = true;
            DebugDraw = false;
            DebugMessages = false;
            DebugKeysEnabled = true;
            Logging = false;
            MenuTutorials = true;
            LoadoutWarnings = true;
            ResetProgress = false;
            ShowFPS = true;
            SkipLockout = false;
            PlaySplashSequence = true;
            LoadVideo = true;
            // Raises the auto-continue threshold from the default 0 to 4.
            AutoContinueThreshold = 4.0f;
            ExpirationSecurity = false;
        }

        /// <summary>
        /// Same pattern with SHIP; compared with setReleaseOptions it also turns debug keys off,
        /// hides the FPS counter and hides XP values.
        /// </summary>
        [Conditional("SHIP")]
        public static void setShipOptions()
        {
            FullScreen = false;
            Music = true;
            SoundFX = true;
            DebugDraw = false;
            DebugMessages = false;
            DebugKeysEnabled = false;
            Logging = false;
            MenuTutorials = true;
            LoadoutWarnings = true;
            ResetProgress = false;
            ShowFPS = false;
            SkipLockout = false;
            PlaySplashSequence = true;
            LoadVideo = true;
            AutoContinueThreshold = 4.0f;
            ExpirationSecurity = false;
            XpValueDisplay = false; 
        }

        public static void enableSaveLoad()
        {
            AllowSaveLoad = true;
            // Paired with disableSaveLoad: the two flags are always set to opposite values.
            ResetProgressAtStartScreen = false;
        }
        
        public static void disableSaveLoad()
        {
            AllowSaveLoad = false;
            ResetProgressAtStartScreen = true;
        }

        /// <summary>
        /// Reads TrialMode, so TrialMode must be set before this is called: true routes to
        /// disableSaveLoad, false to enableSaveLoad.
        /// </summary>
        public static void setTrialModeOptions()
        {
            if (TrialMode)
            {
                disableSaveLoad();
            }
            else
            {
                enableSaveLoad();
            }
        }

        [Conditional("DEMO")]
        //Overrides Save/Load setting for DEMO_MODE builds
        public static void setDemoOptions(bool kioskMode)
        {
            // Kiosk mode comes from the argument; the lines after it leave the same save/load
            // state that setTrialModeOptions would give once TrialMode is true.
            KioskMode = kioskMode;
            TrialMode = true;
            AllowSaveLoad = false;
            ResetProgressAtStartScreen = true; 
            ShowFPS = false;
        }

        /// <summary>
        /// Uses exact, case-sensitive string equality; a name that matches no branch, or null,
        /// leaves every setting as it was. Because it assigns over current values, calling it after
        /// a build-options method lets the per-machine values win.
        /// </summary>
        public static void setMachineOptions(string machineName)
        {
            if (machineName == "DEVSTATIONAWORK" || machineName == "DEVSTATIONA")
            {
                Music = false;
                SoundFX = false;
                LoadVideo = true;
                SkipLockout = false;
                PlaySplashSequence = true;
                FullScreen = false;
                Rumble = false; 
                PerformanceMode = false; 
                PerfTimerDebugText = true;
                MenuTutorials = true; 
                LoadoutWarnings = true;
                ShowFPS = false;
                RequireFocusToUpdate = true;
            }
			else if (machineName == "DEVSTATIONBWORK" || machineName == "DEVSTATIONCWORK")
            {
            }
            else if (machineName == "DEVSTATIONDWORK")
            {
                FullScreen = true;
                ShowFPS = false;
                PlaySplashSequence = true; 
            }
            else if (machineName == "DEVLAPTOPE")
            {
                LoadVideo = false;
                ResetProgressAtStartScreen = false; 
            }
            else if (machineName == "DEVSTATIONF-PC")
            {
                FullScreen = true;
                Music = true;
                SoundFX = true;
                DebugDraw = false;
                DebugMessages = false;
                DebugKeysEnabled = false;
                Logging = false;
                MenuTutorials = true;
                LoadoutWarnings = true;
                ResetProgress = false;
                ShowFPS = false;
                SkipLockout = false;
                PlaySplashSequence = true;
                LoadVideo = true;
                AutoContinueThreshold = 4.0f;
                ExpirationSecurity = false;
                XpValueDisplay = false;
            }
        }

        /// <summary>
        /// Case-sensitive substring tests against three renderer markers; any single match returns
        /// true, e.g. a string containing "X1900" returns at the second check. A null renderer
        /// throws NullReferenceException at the first Contains.
        /// </summary>
        public static bool isBlacklistedGPU(string renderer)
        {
            if (renderer.Contains("X1600"))
            {
                return true;
            }
            if (renderer.Contains("X1900"))
            {
                return true;
            }
            if (renderer.Contains("GMA 950"))
            {
                return true;
            }
            return false;
        }
        

        public static void detectGraphicsCaps()
        {
            // Set to true without any test; until this method runs, the auto-property holds its
            // default of false.
            UseRenderTargets = true;
        }

        #endregion

        /// <summary>
        /// Copies player preferences from the profile into the settings, and also writes back to
        /// the profile when its gamepad is not connected.
        /// </summary>
        public static void applyProfile(Profile profile)
        {
            Subtitles = profile.Subtitles;
            Rumble = profile.Rumble;
            MusicVolume = profile.MusicVolume;
            FxVolume = profile.FxVolume;
            DialogueVolume = profile.DialogueVolume;
            // Brightness goes through clampBrightness; the other values are copied as they are.
            Brightness = clampBrightness(profile.Brightness);
            // Checks only player one's pad; if it is not connected, the profile's Gamepad flag is
            // cleared, so the next assignment turns mouse input on.
            if (profile.Gamepad)
            {
                GamePadState state = GamePad.GetState(PlayerIndex.One);
                if (!state.IsConnected)
                {
                    profile.Gamepad = false;
                }
            }
            // Mouse and gamepad exclude each other: UseMouse is always the opposite of the Gamepad
            // flag as corrected above.
            UseMouse = !profile.Gamepad;
            UseWASD = profile.WASD;
        }

        public static float clampBrightness(float sliderFraction)
        {
            // Lerp(0, 1, t) computes 0 + (1 - 0) * t, so the fraction is returned as it is: 0.3
            // gives 0.3, and 1.4 gives 1.4.
            return MathHelper.Lerp(0.0f, 1f, sliderFraction);
        }

        /// <summary>
        /// A plain bool whose setter is private; in this class only detectGraphicsCaps assigns it.
        /// </summary>
        public static bool UseRenderTargets
        {
            get;
            private set;
        }
    }
}
