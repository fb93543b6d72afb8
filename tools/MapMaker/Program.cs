// Writes Content/Maps/ProtoIntro01.map and ProtoTown03.map (the hub; each with its .prop) through the game's
// own MapData/MapThing classes, saved with MapData.save and BinarySaveData, the form MapData.loadBinary reads.
// Usage: dotnet run --project tools/MapMaker [output folder]
using System.IO;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

static class Program
{
    const int TILE = 256;   // TerrainTiles.xml "IntroGround" drawn at Scale 4 (64 px placeholder)

    static MapThing thing(GameData.Type type, string name, int x, int y, bool requiresGround, string group = "Intro")
    {
        MapThing mapThing = new MapThing(type, name, new Point(x, y), group);
        mapThing.m_requiresSolidGround = requiresGround;
        return mapThing;
    }

    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : Path.Combine("Content", "Maps");
        Directory.CreateDirectory(Path.GetFullPath(folder));
        MapData introMap = intro(), hubMap = hub();
        World.IN_EDITOR = true;   // MapData.save reads the Camera; keep its static setup away from the asset loader
        if (!write(introMap, Path.Combine(folder, "ProtoIntro01.map")) || !write(hubMap, Path.Combine(folder, "ProtoTown03.map")))
            return 1;
        return 0;
    }

    static void ground(MapData map, int columns, int rows, string group)
    {
        TerrainLayerData ground = map.m_terrainLayerData[0];
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                MapThing tile = thing(GameData.Type.TERRAIN_TILE, "IntroGround", column * TILE + TILE / 2, row * TILE + TILE / 2, false, group);
                tile.Scale = 4f;
                tile.Color = (row + column) % 2 == 0 ? new Color(120, 150, 90) : new Color(105, 135, 80);
                tile.Wobble = false;
                ground.add(tile);
            }
        }
    }

    static bool write(MapData map, string output)
    {
        if (!map.save(output, new BinarySaveData(1 << 16, false)))
        {
            System.Console.Error.WriteLine("could not write " + output);
            return false;
        }
        System.Console.WriteLine("wrote " + output);
        return true;
    }

    // The hub (Map.HUB_MAP_NAME): the buildings whose Interact opens the hub screens (Obstacles/Hub.xml), round the player.
    static MapData hub()
    {
        MapData map = new MapData();
        map.m_name = "ProtoTown03";
        map.TitleId = "ProtoTown03";
        map.UseHintText = false;
        map.ShowCharacterLoad = false;
        map.m_size = new Point(7 * TILE, 5 * TILE);
        ground(map, 7, 5, "Town");
        map.m_scripts.Add("OnLoad EnableSave");
        map.m_scripts.Add("OnConversationStart HubEnding PlayEndCredits");   // the story's end: credits, then the NG+ unlock

        MapThingGroup group = new MapThingGroup("Town");
        group.add(thing(GameData.Type.UNIT, "_PlayerUnit", 896, 640, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Arsenal", 896, 400, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Distillery", 1176, 500, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Shrine", 1176, 780, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Forge", 896, 880, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "LostAndFound", 616, 780, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Memorial", 616, 500, false, "Town"));
        // a speaker (Interact with conversations, Conversations.xml) and the skyway (Interact OpenOvermap, MapLayouts.xml)
        group.add(thing(GameData.Type.OBSTACLE, "Storyteller", 1330, 640, false, "Town"));
        group.add(thing(GameData.Type.OBSTACLE, "Skyway", 460, 640, false, "Town"));
        // an empty plot with its landing point (Generators.xml), and the monument where a core is banked
        group.add(thing(GameData.Type.GENERATOR, "StructurePlot", 1330, 1000, false, "Town"));
        group.add(thing(GameData.Type.GENERATOR, "StructureLandPoint", 1330, 1130, false, "Town"));
        group.add(thing(GameData.Type.GENERATOR, "GoalStructure", 460, 1000, false, "Town"));
        map.ThingGroups.Add(group);
        return map;
    }

    static MapData intro()
    {
        MapData map = new MapData();
        map.m_name = "ProtoIntro01";
        map.TitleId = "ProtoIntro01";
        map.UseHintText = false;
        map.ShowCharacterLoad = false;
        map.CanReturnToHub = false;   // no hub before the intro is done
        map.m_scripts.Add("OnLoad EnableSave");   // New Game turns saving off until a map turns it on
        map.m_scripts.Add("OnLoad UnlockQuest ExperienceLevelQuest");   // a Memorial vigil (QuestManager)
        map.m_size = new Point(7 * TILE, 4 * TILE);

        // terrain: 7 x 4 walkable tiles, explored from the start
        ground(map, 7, 4, "Intro");

        MapThingGroup group = new MapThingGroup("Intro");
        group.add(thing(GameData.Type.UNIT, "_PlayerUnit", 256, 512, false));
        group.add(thing(GameData.Type.OBSTACLE, "Crate", 560, 300, false));
        group.add(thing(GameData.Type.LOOT, "IntroFragments", 560, 760, false));
        // on the way out: a spirit for the Distillery and a weapon plot for the Forge (Loot/UpgradeLoot.xml, Loot/WeaponSeeds.xml)
        group.add(thing(GameData.Type.LOOT, "IntroSpiritHealth", 340, 512, false));
        group.add(thing(GameData.Type.LOOT, "IntroSwordPlot", 420, 512, false));
        // a structure for the hub's plot (Loot/StructureSeeds.xml) and a core for the monument (Loot/MiscLoot.xml)
        group.add(thing(GameData.Type.LOOT, "IntroWatchtower", 500, 512, false));
        group.add(thing(GameData.Type.LOOT, "IntroCore", 580, 512, false));
        // two idols for the Shrine (Loot/UpgradeLoot.xml)
        group.add(thing(GameData.Type.LOOT, "IntroIdolHealth", 660, 512, false));
        group.add(thing(GameData.Type.LOOT, "IntroIdolDamage", 740, 512, false));
        // out of the way: left behind, it goes to the Lost and Found when the map is done (Map.sendItemsToStore)
        group.add(thing(GameData.Type.LOOT, "IntroSpiritArmor", 1600, 900, false));
        group.add(thing(GameData.Type.UNIT, "Squirt", 1000, 380, true));
        group.add(thing(GameData.Type.UNIT, "Squirt", 1050, 660, true));
        group.add(thing(GameData.Type.UNIT, "Windbag", 1400, 520, true));
        group.add(thing(GameData.Type.OBSTACLE, "SkywayExit", 1664, 512, false));
        map.ThingGroups.Add(group);
        return map;
    }
}
