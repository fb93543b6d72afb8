using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FENRELIX.Tests
{
    // Saves, profiles and key maps go through ProfileManager's PCSaveDevice, rooted (as in App.Initialize) at
    // App.getUserDataPath(), which on Linux is $XDG_DATA_HOME/Bastion: each test points XDG_DATA_HOME at its own temp folder.
    [Collection("Graphics")]
    public class SaveTests : IDisposable
    {
        private readonly GraphicsFixture m_graphics;
        /// <summary>
        /// Holds both the game data written below and the user data folder; Dispose deletes the
        /// whole tree.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "fenrelix-save-" + Guid.NewGuid().ToString("N"));
        private readonly string m_userDir;

        public SaveTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
            m_userDir = Path.Combine(m_dir, "user", App.STORAGE_TITLE_NAME);
            // The least game data the profile and save code reads: the player, an empty launch
            // text list, the save spinner's animation, the Bow weapon and the player's unit.
            write("Game/Players.xml", "<Players>\n  <Player Name=\"Player\">\n  </Player>\n</Players>\n");
            write("Game/Text/LaunchText.xml", "<Texts>\n</Texts>\n");
            write("Game/Animations/LaunchAnimations.xml",
                "<Animations>\n  <Animation Name=\"AutoSaveSpinner\" Type=\"BOOK\" NumFrames=\"8\" Loop=\"false\"/>\n</Animations>\n");
            write("Bow.xml", "<Weapons>\n  <Weapon Name=\"Bow\" Type=\"GUN\" SlotType=\"secondary\"></Weapon>\n</Weapons>\n");
            write("Units.xml", "<Units>\n  <Npc Name=\"_PlayerUnit\"></Npc>\n  <Npc Name=\"1_BaseAttacker\"></Npc>\n</Units>\n");

            // What App does before ProfileManager.loadDefault: its clock (Counter times come from App.getTime), the launch
            // game data (the player and the save spinner), the pools, the save spinner itself, then ProfileManager.Initialize.
            // This App has no GraphicsDevice, so no cursor for the player's input to place (each ScreenManager other tests make adds one).
            App app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
            // The App's constructor never ran, so its finalizer must not run on the unset fields
            // either.
            GC.SuppressFinalize(app);
            App.SingletonApp = app;
            // A nonzero clock before any counter changes, so the counter times saved below can be
            // told apart and ordered.
            setTime(1000);
            // Set before ProfileManager.Initialize, which roots the save device at the user data
            // path this variable decides.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_dir, "user"));
            m_graphics.Run(delegate
            {
                // Other tests' ScreenManagers each add a cursor for player one, so all of them are
                // removed, not just one.
                while (CursorManager.getCursor(PlayerIndex.One) != null)
                {
                    CursorManager.removeCursor(PlayerIndex.One);
                }
                GameDataManager.readInitGameData(m_dir);
                // Appended after the launch data, so Weapon.createWeapon("Bow") and the
                // stored-weapon handover can find it.
                GameDataManager.getWeaponData().AddRange(WeaponData.readWeaponXml(Path.Combine(m_dir, "Bow.xml")));
                GameDataManager.getUnitData().AddRange(UnitData.readUnitXml(Path.Combine(m_dir, "Units.xml")));
                AnimationManager.initPool();
                GunWeapon.initPool();
                App.SaveAnim = new GUIComponentAnimation(Vector2.Zero);
                ProfileManager.Initialize(m_graphics.Game);
            });
        }

        public void Dispose()
        {
            App.SingletonApp = null;
            Directory.Delete(m_dir, true);
        }

        private void write(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void setTime(long time)
        {
            // Counters stamp changes with App.Time. The tests move it by reflection, as no game
            // loop advances it.
            typeof(App).GetProperty("Time").SetValue(App.SingletonApp, time);
        }

        // Job: World.beginWorld saves progress to <user data>/SaveGames/<profile>.sav, and the title screen (and a profile
        // switch) loads it back: flags, counters, and the stored weapons handed back to the player; Continue then starts the
        // map started last, which needs each counter's time to survive the load. A damaged file loads as CORRUPT.
        [Fact]
        public void ProgressSavedAtWorldStartLoadsBackForContinue()
        {
            m_graphics.Run(delegate
            {
                ProfileManager.loadProfile("Profile1");
                // Progress left by an earlier test in this process is cleared before this one's is
                // set.
                App.reset();
                ProgressManager.AllowSave = true;
                ProgressManager.setFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01");
                ProgressManager.setFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, "Bow");
                // ProtoIntro01 is started at time 1000 and ProtoRiver at 2000. The last map
                // started is the one with the later time, so it is ProtoRiver only if both times
                // survive the save.
                ProgressManager.changeCounter(ProgressManager.CounterSet.MAP_STARTS, "ProtoIntro01", 1);
                setTime(2000);
                ProgressManager.changeCounter(ProgressManager.CounterSet.MAP_STARTS, "ProtoRiver", 1);
                ProgressManager.changeCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY, 250);
                PlayerTechManager.storeWeapon(Weapon.createWeapon("Bow", null, null));

                Assert.Equal(SaveResult.SUCCESS, ProgressManager.save(ProgressHelper.getSaveGameFileName(ProfileManager.ActiveProfile)));
                string file = Path.Combine(m_userDir, ProgressManager.SaveContainer, "Profile1.sav");
                Assert.True(File.Exists(file));

                // next start: everything reset, then the title screen loads the default save
                setTime(5000);
                App.reset();
                Assert.False(ProgressManager.hasFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01"));
                Assert.Null(PlayerTechManager.inspectWeapon("Bow"));
                Assert.Equal(LoadResult.SUCCESS, ProgressManager.loadDefault(ProfileManager.ActiveProfile));

                Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01"));
                Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.WEAPONS_UNLOCKED, "Bow"));
                Assert.Equal(250, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY));
                Assert.Equal(2, ProgressManager.getCounterSetSize(ProgressManager.CounterSet.MAP_STARTS));
                Assert.Equal("ProtoRiver", ProgressHelper.getLastMapStarted());
                // Stored weapons come back to the player through this handover after the load, as
                // Continue does.
                PlayerTechManager.handOverSavedWeapons(null);
                Assert.NotNull(PlayerTechManager.inspectWeapon("Bow"));

                // a damaged save fails its checksum
                byte[] bytes = File.ReadAllBytes(file);
                // One byte of the saved file is inverted; the load must then report CORRUPT.
                bytes[8] ^= 0xFF;
                File.WriteAllBytes(file, bytes);
                App.reset();
                Assert.Equal(LoadResult.CORRUPT, ProgressManager.loadDefault(ProfileManager.ActiveProfile));
            });
        }

        // Job: a save that can't be written returns ERROR (World.beginWorld then shows MessageDialog); while saving is
        // not allowed (a new game until a map script enables it) nothing is written.
        [Fact]
        public void SaveThatCannotBeWrittenReportsError()
        {
            m_graphics.Run(delegate
            {
                ProfileManager.loadProfile("Profile1");
                App.reset();
                ProgressManager.AllowSave = false;
                // With saving off, save returns NOSAVE before even the save folder is created.
                Assert.Equal(SaveResult.NOSAVE, ProgressManager.save("Profile1"));
                Assert.False(Directory.Exists(Path.Combine(m_userDir, ProgressManager.SaveContainer)));

                ProgressManager.AllowSave = true;
                // A file sitting where the save folder should be means the folder can't be created
                // or written into, so save returns ERROR.
                File.WriteAllText(Path.Combine(m_userDir, ProgressManager.SaveContainer), "not a folder");
                Assert.Equal(SaveResult.ERROR, ProgressManager.save("Profile1"));
            });
        }

        // Job: finishing the story writes the New Game Plus file beside the save; loading the save then unlocks New Game
        // Plus, and starting it reads the file back with the story flags cleared and the money kept.
        [Fact]
        public void NewGamePlusFileUnlocksAndSeedsNewGamePlus()
        {
            m_graphics.Run(delegate
            {
                ProfileManager.loadProfile("Profile1");
                App.reset();
                ProgressManager.AllowSave = true;
                ProgressManager.setFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01");
                ProgressManager.changeCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY, 400);
                ProgressHelper.unlockNewGamePlus(ProfileManager.ActiveProfile);
                // Zeroed before saving, so the 1 read after the load comes from the New Game Plus
                // file beside the save, not from the saved counter.
                ProgressManager.setCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS, 0);
                Assert.Equal(SaveResult.SUCCESS, ProgressManager.save("Profile1"));
                Assert.True(File.Exists(Path.Combine(m_userDir, ProgressManager.SaveContainer, "Profile1_newGamePlus.sav")));

                App.reset();
                Assert.Equal(LoadResult.SUCCESS, ProgressManager.loadDefault(ProfileManager.ActiveProfile));
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.STORY_MODE_COMPLETIONS));

                App.reset();
                // Starts from a reset state, so the cleared flag and the kept 400 below can only
                // come from the file.
                ProgressHelper.setupNewGamePlus(ProfileManager.ActiveProfile);
                Assert.False(ProgressManager.hasFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01"));
                Assert.Equal(400, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MONEY));
            });
        }

        // Job: a profile keeps its resolution, full screen, anti-alias and volumes, and its key and mouse maps changed in
        // KeyMappingScreen (saved with Controls.saveControls and ProfileManager.saveProfile); switching back to it, or the
        // next start (loadDefault remembers the last profile), finds them again.
        [Fact]
        public void ProfileAndKeyMapsComeBackOnSwitchAndNextStart()
        {
            m_graphics.Run(delegate
            {
                ProfileManager.loadProfile("Profile2");
                Profile profile = ProfileManager.ActiveProfile;
                profile.setResolution(new Point(1600, 900));
                profile.FullScreen = false;
                profile.AntiAlias = MultiSampleType.FourSamples;
                profile.MusicVolume = 0.25f;
                profile.DialogueVolume = 0.5f;
                // Controls.Stop and Controls.Up are the buttons of the scheme last selected. Each
                // is changed while its scheme is active: Stop in the mouse map, Up in the keyboard
                // map.
                Controls.setMouseScheme();
                Controls.Stop.clear();
                Controls.Stop.useKey(Keys.K);
                Controls.setKeyboardScheme();
                Controls.Up.clear();
                Controls.Up.useKey(Keys.I);
                Assert.Equal(SaveResult.SUCCESS, Controls.saveControls(profile));
                Assert.Equal(SaveResult.SUCCESS, ProfileManager.saveProfile(profile));

                // Back to defaults in memory, so the checks after reloading prove the maps came
                // from the profile's files. Null slots are skipped.
                foreach (Controls.RemappableButton button in Controls.KeyboardScheme)
                {
                    button?.restoreDefaults();
                }
                foreach (Controls.RemappableButton button in Controls.MouseScheme)
                {
                    button?.restoreDefaults();
                }
                ProfileManager.loadProfile("Profile1");
                // Profile1's volume is back at 1, showing the switch replaced Profile2's settings.
                Assert.Equal(1f, (float)ConfigOptions.MusicVolume);

                Assert.Equal(LoadResult.SUCCESS, ProfileManager.loadProfile("Profile2"));
                // loadDefault, after Profile2 was loaded last, must open Profile2 again, as the
                // next start would.
                Assert.Equal(LoadResult.SUCCESS, ProfileManager.loadDefault());
                profile = ProfileManager.ActiveProfile;
                Assert.Equal("Profile2", profile.Name);
                Assert.Equal(new Point(1600, 900), ProfileManager.getActiveProfileResolution());
                Assert.False(profile.FullScreen);
                Assert.Equal(MultiSampleType.FourSamples, profile.AntiAlias);
                Assert.Equal(0.25f, (float)ConfigOptions.MusicVolume);
                Assert.Equal(0.5f, (float)ConfigOptions.DialogueVolume);
                Assert.Contains(Controls.KeyboardScheme, b => b != null && b.ControlName == "HowToPlay_Up" && b.Key == Keys.I);
                Assert.Contains(Controls.MouseScheme, b => b != null && b.ControlName == "HowToPlay_Stop" && b.Key == Keys.K);
            });
        }

        // Job: the developer keys on any main menu - Ctrl+S writes a dev save under Content/Saves, and LT+RT opens
        // LoadSaveScreen, which lists the saves in the user folder and loads the one confirmed.
        [Fact]
        public void DeveloperSaveAndLoadSaveScreen()
        {
            m_graphics.Run(delegate
            {
                ProfileManager.loadProfile("Profile1");
                App.reset();
                ProgressManager.AllowSave = true;
                ProgressManager.setFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01");
                Assert.Equal(SaveResult.SUCCESS, ProgressManager.save("Profile1"));
                App.reset();

                ScreenManager screens = new ScreenManager(m_graphics.Game, null, m_graphics.Content);
                screens.Initialize();
                HelpAndOptionsScreen menu = new HelpAndOptionsScreen(screens);
                screens.AddScreen(menu);
                // Dev saves go under the content root, not the user folder. The folder is removed
                // in finally so content is not left with saves.
                string devSaves = Path.Combine(m_graphics.Game.Content.RootDirectory, "Saves");
                try
                {
                    menu.HandleInput(input(new KeyboardState(Keys.LeftControl, Keys.S), new GamePadState()));
                    // Exactly one .sav file for one Ctrl+S press.
                    Assert.Single(Directory.GetFiles(Path.Combine(devSaves, ProgressManager.SaveContainer), "*.sav"));
                }
                finally
                {
                    Directory.Delete(devSaves, true);
                }

                // with a pad: the menu puts the cursor on the selected save, and A clicks there
                bool useMouse = ConfigOptions.UseMouse;
                ConfigOptions.UseMouse = false;
                try
                {
                    menu.HandleInput(input(new KeyboardState(),
                        new GamePadState(Vector2.Zero, Vector2.Zero, 1f, 1f, Buttons.LeftTrigger | Buttons.RightTrigger)));
                    // Only the pushed screen's type is checked; the test adds its own
                    // LoadSaveScreen to drive.
                    Assert.True(screens.hasScreen(typeof(LoadSaveScreen).ToString()));
                    LoadSaveScreen loadScreen = new LoadSaveScreen(screens);
                    screens.AddScreen(loadScreen);
                    loadScreen.HandleInput(input(new KeyboardState(), new GamePadState()));
                    loadScreen.HandleInput(input(new KeyboardState(), new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, Buttons.A)));
                    loadScreen.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.2)), false, false);
                    // App.reset above cleared this flag, so it can only be back from loading the
                    // confirmed save.
                    Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.MAPS_COMPLETE, "ProtoIntro01"));
                }
                finally
                {
                    ConfigOptions.UseMouse = useMouse;
                }
            });
        }

        // An InputHandler whose current frame holds the given state and whose last frame held nothing.
        private static InputHandler input(KeyboardState keyboard, GamePadState gamePad)
        {
            InputHandler handler = new InputHandler(PlayerIndex.One);
            // The field names must match InputHandler's private fields. If one is renamed,
            // GetField returns null and SetValue throws.
            typeof(InputHandler).GetField("m_keyboard", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, keyboard);
            typeof(InputHandler).GetField("m_gamePad", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, gamePad);
            return handler;
        }
    }
}
