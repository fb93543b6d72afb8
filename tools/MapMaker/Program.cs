// Writes Content/Maps/ProtoIntro01.map (and its .prop) through the game's own MapData/MapThing classes,
// saved with MapData.save and BinarySaveData, the form MapData.loadBinary reads.
// Usage: dotnet run --project tools/MapMaker [output.map]
using System.IO;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

static class Program
{
   const int TILE = 256;   // TerrainTiles.xml "IntroGround" drawn at Scale 4 (64 px placeholder)

   static MapThing thing(GameData.Type type, string name, int x, int y, bool requiresGround)
   {
      MapThing mapThing = new MapThing(type, name, new Point(x, y), "Intro");
      mapThing.m_requiresSolidGround = requiresGround;
      return mapThing;
   }

   static int Main(string[] args)
   {
      string output = args.Length > 0 ? args[0] : Path.Combine("Content", "Maps", "ProtoIntro01.map");

      MapData map = new MapData();
      map.m_name = "ProtoIntro01";
      map.TitleId = "ProtoIntro01";
      map.UseHintText = false;
      map.ShowCharacterLoad = false;
      map.CanReturnToHub = false;   // no hub before the intro is done
      map.m_size = new Point(7 * TILE, 4 * TILE);

      // terrain: 7 x 4 walkable tiles, explored from the start
      TerrainLayerData ground = map.m_terrainLayerData[0];
      for (int row = 0; row < 4; row++)
      {
         for (int column = 0; column < 7; column++)
         {
            MapThing tile = thing(GameData.Type.TERRAIN_TILE, "IntroGround", column * TILE + TILE / 2, row * TILE + TILE / 2, false);
            tile.Scale = 4f;
            tile.Color = (row + column) % 2 == 0 ? new Color(120, 150, 90) : new Color(105, 135, 80);
            tile.Wobble = false;
            ground.add(tile);
         }
      }

      MapThingGroup group = new MapThingGroup("Intro");
      group.add(thing(GameData.Type.UNIT, "_PlayerUnit", 256, 512, false));
      group.add(thing(GameData.Type.OBSTACLE, "Crate", 560, 300, false));
      group.add(thing(GameData.Type.LOOT, "IntroFragments", 560, 760, false));
      group.add(thing(GameData.Type.UNIT, "Squirt", 1000, 380, true));
      group.add(thing(GameData.Type.UNIT, "Squirt", 1050, 660, true));
      group.add(thing(GameData.Type.UNIT, "Windbag", 1400, 520, true));
      group.add(thing(GameData.Type.OBSTACLE, "SkywayExit", 1664, 512, false));
      map.ThingGroups.Add(group);

      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
      World.IN_EDITOR = true;   // MapData.save reads the Camera; keep its static setup away from the asset loader
      if (!map.save(output, new BinarySaveData(1 << 16, false)))
      {
         System.Console.Error.WriteLine("could not write " + output);
         return 1;
      }
      System.Console.WriteLine("wrote " + output);
      return 0;
   }
}
