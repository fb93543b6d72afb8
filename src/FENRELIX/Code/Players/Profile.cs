/*
 * Holds one player profile's settings (volumes, brightness, subtitles, display options, control
 * choices, save presence and resolution) and writes or reads them as a fixed sequence of binary
 * values. Both constructors start from defaults(); the loading one then overwrites fields from the
 * data, so any field that is not read keeps its default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Players
{
    public class Profile
    {
        public string Name { get; private set; }

        #region Preferences

        public float Brightness { get; set; }
        public float MusicVolume { get; set; }
        public float FxVolume { get; set; }
        public float DialogueVolume { get; set; }
        public bool Subtitles { get; set; }
        public bool Rumble { get; set; }

        #endregion

        #region Data

        public bool HasSave { get; set; }

        #endregion

        #region Hardware

        public bool FullScreen { get; set; }
        public MultiSampleType AntiAlias { get; set; }
        public bool Vsync { get; set; }

        #endregion

        #region Controls

        public bool Gamepad { get; set; }

        #endregion

        #region Defaults

        public const float DEFAULT_BRIGHTNESS = 0.5f;
        public const float DEFAULT_MUSIC_VOLUME = 1.00f;
        public const float DEFAULT_FX_VOLUME = 1.00f;
        public const float DEFAULT_DIALOGUE_VOLUME = 1.00f;
        /// <summary>
        /// static readonly rather than const because it depends on Localization.Lang at run time:
        /// subtitles default to on for any language other than "en".
        /// </summary>
        public static readonly bool DEFAULT_SUBTITLES = (Localization.Lang != "en");
        public const bool DEFAULT_RUMBLE = true;

        public const bool DEFAULT_HAS_SAVE = false;

        public const bool DEFAULT_FULLSCREEN = true;
        public const MultiSampleType DEFAULT_ANTI_ALIAS = MultiSampleType.None;
        public const bool DEFAULT_VSYNC = true;

        public const bool DEFAULT_GAMEPAD = true;

        public bool WASD { get; set; }
        public const bool DEFAULT_WASD = true;

        #endregion
        /// <summary>
        /// Buffer size that ProfileManager.saveProfile passes to BinarySaveData when writing a
        /// profile.
        /// </summary>
        public const int PROFILE_SIZE = 4096;
        /// <summary>
        /// Written first by save; load reads the rest only when the stored number equals this one.
        /// </summary>
        private const int VERSION = 9;
        private const int RESERVE_VERSION = 0;

        /// <summary>
        /// Starts at Point.Zero, but defaults() replaces it with the App default screen size.
        /// </summary>
        private Point           m_resolution = Point.Zero;

        public Profile(string name, ILoadData loadData)
        {
            // defaults() runs first so that a version mismatch in load still leaves a fully set
            // profile; Name is assigned last and is never read from the data.
            defaults();
            load(loadData);
            Name = name;
        }

        public Profile(string name)
        {
            Name = name;
            defaults();
        }

        public void defaults()
        {
            Brightness = DEFAULT_BRIGHTNESS;
            MusicVolume = DEFAULT_MUSIC_VOLUME;
            FxVolume = DEFAULT_FX_VOLUME;
            DialogueVolume = DEFAULT_DIALOGUE_VOLUME;
            Subtitles = DEFAULT_SUBTITLES;
            Rumble = DEFAULT_RUMBLE;

            HasSave = DEFAULT_HAS_SAVE;

            FullScreen = DEFAULT_FULLSCREEN;
            AntiAlias = DEFAULT_ANTI_ALIAS;
            Vsync = DEFAULT_VSYNC;
            m_resolution.X = App.m_defaultScreenWidth;
            m_resolution.Y = App.m_defaultScreenHeight;

            Gamepad = DEFAULT_GAMEPAD;

            WASD = DEFAULT_WASD;
        }
        public Point getResolution()
        {
            return m_resolution;
        }

        public void setResolution(Point resolution)
        {
            m_resolution = resolution;
        }

        public void save(ISaveData saveData)
        {
            // Field order here must match load exactly, since values are written without names or
            // tags; AntiAlias is stored as its int value.
            saveData.saveInt(VERSION);
            
            saveData.saveInt(m_resolution.X);
            saveData.saveInt(m_resolution.Y);
            
            saveData.saveFloat(Brightness);
            saveData.saveFloat(MusicVolume);
            saveData.saveFloat(FxVolume);
            saveData.saveFloat(DialogueVolume);
            saveData.saveBool(Subtitles);
            saveData.saveBool(Rumble);

            saveData.saveBool(HasSave);

            saveData.saveBool(FullScreen);
            saveData.saveInt((int)AntiAlias);
            saveData.saveBool(Vsync);

            saveData.saveBool(Gamepad);

            saveData.saveBool(WASD);

        }

        private void load(ILoadData loadData)
        {
            int version = loadData.loadInt();
            if (version != VERSION)
            {
                // On a mismatch nothing more is read, and every field, resolution included, keeps
                // its default.
                return;
            }

            m_resolution.X = loadData.loadInt();
            m_resolution.Y = loadData.loadInt();

            Brightness = loadData.loadFloat();
            MusicVolume = loadData.loadFloat();
            FxVolume = loadData.loadFloat();
            DialogueVolume = loadData.loadFloat();
            Subtitles = loadData.loadBool();
            Rumble = loadData.loadBool();

            HasSave = loadData.loadBool();

            FullScreen = loadData.loadBool();
            AntiAlias = (MultiSampleType)loadData.loadInt();
            Vsync = loadData.loadBool();

            Gamepad = loadData.loadBool();

            WASD = loadData.loadBool();
        }
    }
}
