/*
 * Owns the save devices and the active profile. Initialize must run first: it builds a local
 * device rooted at the user data path and a separate dev device under the content "Saves" folder.
 * loadDefault reads the last used profile name from a small file and falls back to Profile1.
 * loadProfile then reads the profile, makes it active, applies it to controls and config, resets
 * the app, loads progress and records the name as last loaded. In trial mode, with no device, or
 * with ConfigOptions.AllowSaveLoad off, loads return default profiles and saves return NOSAVE.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.GUI.Input;
using EasyStorage;

namespace FENRELIX.Code.Players
{
    public static class ProfileManager
    {
        #region Constants

        /// <summary>
        /// Valid profile names are PROFILE_BASE_NAME followed by a number from 1 through this
        /// value.
        /// </summary>
        public const int MAX_PROFILES = 5;

        public static readonly string ProfileContainer = "Profile";
        public static readonly string ProfileFileName = "profile.xml";

        public static readonly string PROFILE_BASE_NAME = "Profile";

        public static readonly string ACTIVE_PROFILE_FILE = "activeProfile";

        #endregion

        #region Variables

        private static Game m_game;

        private static ISaveDevice s_saveDevice;
        private static ISaveDevice s_remoteSaveDevice;

        /// <summary>
        /// Set to Disconnected and then to Connected once Initialize has built both devices; the
        /// other two values are not assigned in this class.
        /// </summary>
        private static SaveDeviceState m_state;
        private enum SaveDeviceState
        {
            Disconnected,
            OnDisconnected,
            OnConnected,
            Connected,
        }

        public static Profile ActiveProfile { get; private set; }
        /// <summary>
        /// SaveDevice and LocalSaveDevice return the same device; RemoteSaveDevice stays null after
        /// Initialize.
        /// </summary>
        public static ISaveDevice SaveDevice { get { return s_saveDevice; } }
        public static ISaveDevice LocalSaveDevice { get { return s_saveDevice; } }
        public static ISaveDevice RemoteSaveDevice { get { return s_remoteSaveDevice; } }
        public static ISaveDevice DevSaveDevice { get; private set; }
        public static PlayerIndex PlayerIndex { get; private set; }

        #endregion

        #region Initialization

        public static void Initialize(Game game)
        {
            m_game = game;

            m_state = SaveDeviceState.Disconnected;
            s_remoteSaveDevice = null;

            PCSaveDevice saveDevice = new PCSaveDevice("Bastion");
            {
                saveDevice.RootDirectory = App.getUserDataPath();
            }
            s_saveDevice = saveDevice;

            // A second device over the content root's Saves folder, exposed only as DevSaveDevice;
            // the loads and saves in this class use the local device.
            PCSaveDevice devSaveDevice = new PCSaveDevice("Bastion");
            {
                devSaveDevice.RootDirectory = Path.Combine(m_game.Content.RootDirectory, "Saves");
            }
            DevSaveDevice = devSaveDevice;

            m_state = SaveDeviceState.Connected;
        }

        #endregion

        #region Save Devices

        //-------------------------------------------

        public static bool shouldResetProgress()
        {
            // Progress is reset whenever saving is impossible (trial mode or no device) or the
            // config asks for a reset at the start screen.
            if (ConfigOptions.TrialMode)
            {
                return true;
            }

            if (SaveDevice == null)
            {
                return true;
            }

            if (ConfigOptions.ResetProgressAtStartScreen)
            {
                return true;
            }

            return false;
        }

        public static bool canSaveLoad()
        {
            // Gates every profile read and write below; the device check matters because
            // SaveDevice is null until Initialize runs.
            if (ConfigOptions.TrialMode)
            {
                return false;
            }

            if (SaveDevice == null)
            {
                return false;
            }

            return ConfigOptions.AllowSaveLoad;
        }

        public static Point getActiveProfileResolution()
        {
            // Returns Point.Zero when no profile is active, and the setter below ignores calls in
            // that state.
            if (ActiveProfile == null)
            {
                return Point.Zero;
            }

            return ActiveProfile.getResolution();
        }

        public static void setActiveProfileResolution(Point resolution)
        {
            if (ActiveProfile == null)
            {
                return;
            }

            ActiveProfile.setResolution(resolution);
        }

        #endregion

        #region Profiles

        public static LoadResult loadDefault()
        {
            string profileName;
            // The bool result is not used: on any failure the out name is already Profile1, so
            // loading carries on with that profile.
            getLastLoaded(out profileName);

            return loadProfile(profileName);
        }

        //-------------------------------------------

        private static bool isValidProfileName(string profileName)
        {
            // With MAX_PROFILES at 5 the loop checks Profile1 to Profile5, so "Profile3" passes
            // while "Profile0", "Profile6" and "profile1" fail.
            for (int i = 1; i <= MAX_PROFILES; ++i)
            {
                string candidateName = PROFILE_BASE_NAME + i;

                if (profileName == candidateName)
                {
                    return true;
                }
            }

            return false;
        }

        //-------------------------------------------

        private static bool getLastLoaded(out string profileName)
        {
            try
            {
                ISaveDevice saveDevice = LocalSaveDevice;

                BinaryLoadData loadData = new BinaryLoadData(false);
                // Any exception thrown while reading is swallowed and handled the same as a failed
                // load.
                if (saveDevice.Load(ProfileContainer, ACTIVE_PROFILE_FILE, loadData.fromStream))
                {
                    profileName = loadData.loadString();

                    if (!isValidProfileName(profileName))
                    {
                        profileName = PROFILE_BASE_NAME + "1";
                        return false;
                    }

                    return true;
                }
            }
            catch
            {
            }

            profileName = PROFILE_BASE_NAME + "1";
            return false;
        }

        //-------------------------------------------

        private static void markAsLastLoaded(Profile profile)
        {
            if (!canSaveLoad())
            {
                return;
            }            
            
            if (LocalSaveDevice == null)
            {
                return;
            }

            try
            {
                // Only the profile name is written into this 256-byte buffer, and any exception
                // during the write is swallowed.
                ISaveData saveData = new BinarySaveData(256, false);
                saveData.saveString(profile.Name);

                LocalSaveDevice.Save(ProfileContainer, ACTIVE_PROFILE_FILE, saveData.toStream);
            }
            catch
            {
            }
        }

        //-------------------------------------------

        public static LoadResult loadProfile(string profileName)
        {
            Profile profile;

            // The private overload assigns a profile on every path, even on failure, so
            // ActiveProfile is set to a non-null profile after this call.
            LoadResult result = loadProfile(profileName, LocalSaveDevice, out profile);
            ActiveProfile = profile;

            Controls.loadControls(profile);

            ConfigOptions.applyProfile(profile);
            // Scheme choice: mouse with WASD gives the keyboard scheme, mouse without WASD gives
            // the mouse scheme, and no mouse gives the keyboard scheme.
            if (ConfigOptions.UseMouse)
            {
                if (ConfigOptions.UseWASD)
                {
                    FENRELIX.Code.GUI.Input.Controls.setKeyboardScheme();
                }
                else
                {
                    FENRELIX.Code.GUI.Input.Controls.setMouseScheme();
                }
            }
            else
            {
                FENRELIX.Code.GUI.Input.Controls.setKeyboardScheme();
            }

            // Loading a profile always registers player index 0 with PlayerManager.
            PlayerIndex = (PlayerIndex)0;
            PlayerManager.addPlayer(PlayerIndex);

            // Copies the input settings that ConfigOptions took from the profile back onto it, so
            // a later saveProfile stores them.
            profile.Gamepad = !ConfigOptions.UseMouse;
            profile.WASD = ConfigOptions.UseWASD;
            // App.reset runs before progress is loaded for this profile, and the name is marked as
            // last loaded only after both.
            App.reset();
            ProgressManager.loadDefault(profile);

            markAsLastLoaded(profile);

            return result;
        }

        //-------------------------------------------

        public static SaveResult saveProfile(Profile profile)
        {
            if (!canSaveLoad())
            {
                return SaveResult.NOSAVE;
            }

            // Shows the autosave spinner animation; it is set before the device and write checks
            // below.
            App.SaveAnim.setAnimation("AutoSaveSpinner");

            ISaveData saveData = new BinarySaveData(Profile.PROFILE_SIZE, false);
            profile.save(saveData);

            string fileName = ProfileFileName;
            // Each profile is its own file named after the profile, so Profile2 is written as
            // Profile2.profile inside the Profile container.
            fileName = profile.Name + ".profile";

            if (LocalSaveDevice == null)
            {
                return SaveResult.NOSAVE;
            }

            try
            {
                // Save returning false and any exception both map to ERROR.
                if (!LocalSaveDevice.Save(ProfileContainer, fileName, saveData.toStream))
                {
                    return SaveResult.ERROR;
                }
            }
            catch (Exception)
            {
                return SaveResult.ERROR;
            }

            return SaveResult.SUCCESS;
        }

        public static bool hasProfile(string profileName)
        {
            string fileName = ProfileFileName;
            fileName = profileName + ".profile";

            ISaveDevice saveDevice = LocalSaveDevice;
            if (saveDevice == null)
            {
                return false;
            }

            try
            {
                return saveDevice.FileExists(ProfileContainer, fileName);
            }
            catch (Exception)
            {
                return true;
            }
        }

        //-------------------------------------------

        private static LoadResult loadProfile(string name, ISaveDevice saveDevice, out Profile profile)
        {
            string fileName = ProfileFileName;
            fileName = name + ".profile";

            int width = App.m_defaultScreenWidth;
            int height = App.m_defaultScreenHeight;

            try
            {
                // Without save/load support a default profile is returned as SUCCESS, so the
                // result alone does not show that nothing was read.
                if (!canSaveLoad() || saveDevice == null)
                {
                    profile = new Profile(name);
                    profile.setResolution(new Point(width, height));
                    return LoadResult.SUCCESS;
                }


                if (!saveDevice.FileExists(ProfileContainer, fileName))
                {
                    profile = new Profile(name);
                    profile.setResolution(new Point(width, height));
                    // NOFILE and CORRUPT both still hand back a default profile at the default
                    // screen size.
                    return LoadResult.NOFILE;
                }

                BinaryLoadData loadData = new BinaryLoadData(false);
                if (saveDevice.Load(ProfileContainer, fileName, loadData.fromStream))
                {
                    // SUCCESS here means the file was read; if its version differs from Profile's,
                    // the profile still holds defaults.
                    profile = new Profile(name, loadData);
                }
                else
                {
                    profile = new Profile(name);
                    profile.setResolution(new Point(width, height));
                    return LoadResult.CORRUPT;
                }
            }
            catch
            {
                profile = new Profile(name);
                profile.setResolution(new Point(width, height));
                return LoadResult.CORRUPT;
            }

            return LoadResult.SUCCESS;
        }

        #endregion

        //-------------------------------------------

        public static void update()
        {
        }
    }
}
