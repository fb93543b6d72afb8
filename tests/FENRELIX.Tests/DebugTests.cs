// Debug.registerDebugKey is [Conditional("WINDOWS")], a symbol the game project defines: calls to it from this file
// are compiled only with it defined here too.
#define WINDOWS

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class DebugTests
    {
        // As in ScreenTests: MonoGame's keyboard state is the key list its SDL loop hands to Keyboard.SetKeys.
        private static readonly MethodInfo s_setKeys =
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);

        private readonly GraphicsFixture m_graphics;

        public DebugTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        // One frame as GameplayScreen.HandleInput gives it: the input of the frame, then Debug.handleInput.
        private static void frame(InputHandler input, bool debugKeys, params Keys[] held)
        {
            // Set before the keys and the input for the frame, as Debug.handleInput checks it on
            // that frame.
            ConfigOptions.DebugKeysEnabled = debugKeys;
            // The list replaces every held key: any key not given counts as released this frame.
            s_setKeys.Invoke(null, new object[] { new List<Keys>(held) });
            input.handleInput();
            Debug.handleInput(input);
        }

        // Job: a registered debug key (App's Ctrl+B bloom cycle, Ctrl+Shift+S script dump, ~ console; Debug's own
        // Ctrl+Shift+P perf screen...) fires on the frame it is pressed, only with exactly its modifiers (Ctrl+Shift is
        // not Ctrl, Ctrl is not none), and nothing fires while ConfigOptions.DebugKeysEnabled is off.
        [Fact]
        public void DebugKeyFiresWithExactlyItsModifiersWhileDebugKeysAreEnabled()
        {
            m_graphics.Run(delegate
            {
                // DebugKeysEnabled and UseMouse are statics shared by the tests in the collection,
                // so they are saved here and put back in the finally.
                Tweakable<bool> enabled = ConfigOptions.DebugKeysEnabled;
                bool useMouse = ConfigOptions.UseMouse;
                List<string> fired = new List<string>();
                ConfigOptions.UseMouse = false;
                Debug.registerDebugKey(Debug.KeyModifier.Control, Keys.F9, () => fired.Add("Ctrl"));
                Debug.registerDebugKey(Debug.KeyModifier.ControlShift, Keys.F9, () => fired.Add("CtrlShift"));
                Debug.registerDebugKey(Debug.KeyModifier.None, Keys.F9, () => fired.Add("None"));
                try
                {
                    InputHandler input = new InputHandler(PlayerIndex.One);

                    // Left Ctrl with F9 fires the Ctrl binding only: neither the one with no
                    // modifiers nor Ctrl+Shift.
                    frame(input, true, Keys.LeftControl, Keys.F9);
                    Assert.Equal(new[] { "Ctrl" }, fired);

                    // With the keys off, a frame that presses nothing bound ends in handleInput before it asks for the
                    // player (the game has one from the start, this test none).
                    frame(input, false);
                    // The empty frame before it released F9, so this is a new press; with the keys
                    // off it must still fire nothing. The empty frame after it releases F9 again.
                    frame(input, false, Keys.LeftControl, Keys.F9);
                    frame(input, false);
                    Assert.Equal(new[] { "Ctrl" }, fired);

                    // Right Ctrl counts as Ctrl. With Shift added, only the Ctrl+Shift binding
                    // fires, not the Ctrl one.
                    frame(input, true, Keys.RightControl, Keys.LeftShift, Keys.F9);
                    frame(input, false);
                    // F9 alone fires only the binding with no modifier. The empty frame before it
                    // makes this a new press.
                    frame(input, true, Keys.F9);
                    Assert.Equal(new[] { "Ctrl", "CtrlShift", "None" }, fired);
                }
                finally
                {
                    // The F9 bindings are removed so that later tests pressing F9 fire nothing
                    // from here.
                    Debug.unregisterDebugKey(Debug.KeyModifier.Control, Keys.F9);
                    Debug.unregisterDebugKey(Debug.KeyModifier.ControlShift, Keys.F9);
                    Debug.unregisterDebugKey(Debug.KeyModifier.None, Keys.F9);
                    ConfigOptions.DebugKeysEnabled = enabled;
                    ConfigOptions.UseMouse = useMouse;
                    // An empty key list, so that no key stays held into the next test.
                    s_setKeys.Invoke(null, new object[] { new List<Keys>() });
                }
            });
        }

        private static void write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // The game data folder GameDataManager.readGameData reads, every table empty but one weapon.
        private static void writeGameData(string game, float cooldown)
        {
            // Every table file readGameData opens is written, each with an empty root. Only
            // Weapons.xml holds a weapon.
            foreach (string table in new[] { "TerrainTiles", "FlyerSettings", "MapLayouts", "Generators", "Conversations",
                "Leaderboards", "Weapons/RangedWeapons", "Weapons/MeleeWeapons", "Weapons/MoveWeapons",
                "Weapons/EnemyWeapons", "Weapons/SpecialWeapons", "Loot/MiscLoot", "Loot/EnemyLoot", "Loot/MoneyLoot",
                "Loot/StructureSeeds", "Loot/UpgradeLoot", "Loot/WeaponKits", "Loot/WeaponSeeds" })
            {
                write(Path.Combine(game, table + ".xml"), "<Root></Root>");
            }
            write(Path.Combine(game, "Players.xml"), "<Players><Player Name=\"Player\"></Player></Players>");
            write(Path.Combine(game, "Units", "Units.xml"), "<Units></Units>");
            write(Path.Combine(game, "Obstacles", "Props.xml"), "<Obstacles></Obstacles>");
            write(Path.Combine(game, "Animations", "Misc.xml"), "<Animations></Animations>");
            write(Path.Combine(game, "Text", "MenuText.xml"), "<Texts></Texts>");
            write(Path.Combine(game, "Weapons", "Weapons.xml"),
                "<Weapons><Weapon Name=\"HotBow\" Cooldown=\"" + cooldown.ToString(CultureInfo.InvariantCulture) + "\"></Weapon></Weapons>");
        }

        // Job: the console runs a line as the command Debug binds: HotLoad copies the edited game data from the
        // folder two above the content root (<root>/../../Content/Game) over the running one and reads the game data
        // again, so the edit shows in game; the data files read before are closed.
        [Fact]
        public void HotLoadCopiesTheEditedGameDataInAndReadsItAgain()
        {
            // Two trees under one root. <root>/Content/Game holds the edited data (Cooldown 2.5),
            // and <root>/run/Content/Game the running data (Cooldown 1). Two above
            // <root>/run/Content is <root>, so HotLoad copies from <root>/Content/Game.
            string root = Path.Combine(Path.GetTempPath(), "fenrelix-hotload-" + Guid.NewGuid().ToString("N"));
            string content = Path.Combine(root, "run", "Content");
            string contentDirectory = GameDataManager.ContentDirectory;
            string current = Directory.GetCurrentDirectory();
            try
            {
                writeGameData(Path.Combine(root, "Content", "Game"), 2.5f);
                writeGameData(Path.Combine(content, "Game"), 1f);

                m_graphics.Run(delegate
                {
                    // The fixture's content manager is shared with the other tests, so its root is
                    // put back in the finally.
                    string rootDirectory = m_graphics.Content.RootDirectory;
                    m_graphics.Content.RootDirectory = content;
                    GameDataManager.ContentDirectory = content;
                    try
                    {
                        GameDataManager.readGameData();
                        Assert.Equal(1f, GameDataManager.getWeaponData("HotBow").Cooldown);

                        GameConsole console = new GameConsole(m_graphics.Game);
                        Debug.AddConsoleCommands(console);
                        console.execute("HotLoad");

                        Assert.Equal(2.5f, GameDataManager.getWeaponData("HotBow").Cooldown);
                        // The running data file itself must now hold the edited value, not just
                        // the data in memory.
                        Assert.Contains("Cooldown=\"2.5\"", File.ReadAllText(Path.Combine(content, "Game", "Weapons", "Weapons.xml")));
                    }
                    finally
                    {
                        m_graphics.Content.RootDirectory = rootDirectory;
                    }
                });
            }
            finally
            {
                GameDataManager.ContentDirectory = contentDirectory;
                // The working directory is put back as the test found it, whatever the run did to
                // it.
                Directory.SetCurrentDirectory(current);
                Directory.Delete(root, true);
            }
        }
    }
}
