using System;
using System.Collections.Generic;
using System.IO;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Xunit;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder. Dispose
        /// deletes it with everything inside.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "fenrelix-data-" + Guid.NewGuid().ToString("N"));

        public DataTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private string write(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Job: GameDataManager reads the weapons from XML through WeaponData.readWeaponXml: attributes set properties,
        // arcs are given in degrees, child elements add spawns, and InheritFrom copies an earlier weapon.
        [Fact]
        public void WeaponXmlIsReadIntoWeaponData()
        {
            string file = write("Weapons.xml",
                "<Weapons>\n" +
                "  <Weapon Name=\"Bow\" Type=\"Ranged\" Cooldown=\"0.5\" ClipSize=\"3\" FiringArc=\"90\" SlotType=\"secondary\" Projectile=\"Arrow\">\n" +
                "    <Spawn Name=\"Imp\" Amount=\"2\" />\n" +
                "  </Weapon>\n" +
                "  <Weapon Name=\"BigBow\" InheritFrom=\"Bow\" ClipSize=\"6\"></Weapon>\n" +
                "</Weapons>\n");

            // BigBow can inherit from Bow only because Bow comes before it in the file.
            List<WeaponData> weapons = WeaponData.readWeaponXml(file);

            Assert.Equal(2, weapons.Count);
            WeaponData bow = weapons[0];
            Assert.Equal("Bow", bow.m_name);
            Assert.Equal("Ranged", bow.m_type);
            Assert.Equal(0.5f, bow.Cooldown);
            Assert.Equal(3, bow.ClipSize);
            // 90 degrees is read as π/2 radians; the comparison is to 6 decimal places.
            Assert.Equal(Math.PI / 2, bow.FiringArc, 6);
            Assert.Equal(Weapon.SlotType.SECONDARY, bow.SlotType);
            Assert.Equal("Arrow", bow.Projectile);
            Assert.Equal("Imp", Assert.Single(bow.m_spawns).Name);

            // Only ClipSize is overridden (3 to 6). Cooldown, Projectile and the one spawn of
            // Amount 2 come from Bow.
            WeaponData big = weapons[1];
            Assert.Equal("BigBow", big.m_name);
            Assert.Equal(6, big.ClipSize);
            Assert.Equal(0.5f, big.Cooldown);
            Assert.Equal("Arrow", big.Projectile);
            Assert.Equal(2, Assert.Single(big.m_spawns).Amount);
        }

        // Job: a map the editor saves (MapData.save through BinarySaveData, with World.IN_EDITOR set as in the editor)
        // loads back the same in the game through MapData.loadBinary and BinaryLoadData, over every value kind: int,
        // float, bool, string (and null), enum, Color, Vector2, string and int lists (the int list rides in a MapThing).
        [Fact]
        public void MapSavedThroughBinarySaveDataLoadsBackTheSame()
        {
            MapData map = new MapData();
            map.m_name = "Arena";
            map.StartingCash = 150;
            map.m_lootTableName = null;
            map.BackdropFlyerSpeedMin = 12.25f;
            // The non-ASCII é checks that strings keep their characters through the binary round
            // trip.
            map.TerrainLightTexture = "Light\u00e9";
            map.TerrainType = TerrainTile.TerrainTileType.HUE;
            map.BackdropColor = new Color(10, 20, 30, 40);
            map.TerrainLightVelocity = new Vector2(1.5f, -2f);
            // A null entry and an empty entry must both come back as they went in, not merged into
            // one.
            map.m_scripts = new List<string> { "OnStart", null, "" };
            map.KeepWeapons = true;
            MapThing flyer = new MapThing(GameData.Type.BACKDROP_FLYER, "Bird", new Point(3, -4), null);
            flyer.m_flipHorizontal = true;
            // -1 and int.MaxValue check the extremes of the int list, not just small positive IDs.
            flyer.m_activateOnEnterIDs.AddRange(new[] { 7, -1, int.MaxValue });
            map.PreplacedBackdropFlyers.Add(flyer);
            string file = Path.Combine(m_dir, "Arena" + MapData.MAP_EXTENSION);

            // IN_EDITOR is a static shared with the other tests. The finally puts it back to false
            // even if save throws, and the load below runs in game mode.
            World.IN_EDITOR = true;
            try
            {
                Assert.True(map.save(file, new BinarySaveData(1024, false)));
            }
            finally
            {
                World.IN_EDITOR = false;
            }
            MapData loaded = new MapData();
            loaded.loadBinary(file);

            Assert.Equal("Arena", loaded.m_name);
            Assert.Equal(150, loaded.StartingCash);
            Assert.Null(loaded.m_lootTableName);
            Assert.Equal(12.25f, loaded.BackdropFlyerSpeedMin);
            Assert.Equal("Light\u00e9", loaded.TerrainLightTexture);
            Assert.Equal(TerrainTile.TerrainTileType.HUE, loaded.TerrainType);
            Assert.Equal(new Color(10, 20, 30, 40), loaded.BackdropColor);
            Assert.Equal(new Vector2(1.5f, -2f), loaded.TerrainLightVelocity);
            Assert.Equal(new List<string> { "OnStart", null, "" }, loaded.m_scripts);
            Assert.True(loaded.KeepWeapons);
            MapThing loadedFlyer = Assert.Single(loaded.PreplacedBackdropFlyers);
            Assert.Equal(GameData.Type.BACKDROP_FLYER, loadedFlyer.DataType);
            Assert.Equal("Bird", loadedFlyer.getName());
            Assert.True(loadedFlyer.m_flipHorizontal);
            Assert.Equal(new List<int> { 7, -1, int.MaxValue }, loadedFlyer.m_activateOnEnterIDs);
        }

        // Job: the subtitle lines are read from CSV by Subtitles.load; a quoted Line keeps its commas and doubled
        // quotes, extra columns are ignored, and a row with no Line field adds nothing.
        [Fact]
        public void SubtitleCsvKeepsQuotedCommas()
        {
            // Row 1 quotes its Line to keep the comma and the doubled quotes. The blank line and
            // the row with only two fields (no Line) must add nothing, and Sub_Test_02 must still
            // be read after them.
            string file = write("Lines.csv",
                "ID,Speaker,Line\r\n" +
                "Sub_Test_01,Kid,\"Well, that's \"\"fine\"\".\"\r\n" +
                "\r\n" +
                "Sub_Test_02,Stranger,Plain line\r\n" +
                "Sub_Test_03,Kid\r\n");

            // Subtitles is static: lines loaded here stay loaded for later tests.
            Subtitles.load(file);

            Assert.Equal("Well, that's \"fine\".", Subtitles.getLine("Sub_Test_01"));
            Assert.Equal("Plain line", Subtitles.getLine("Sub_Test_02"));
            Assert.Null(Subtitles.getLine("Sub_Test_03"));
        }
    }
}
