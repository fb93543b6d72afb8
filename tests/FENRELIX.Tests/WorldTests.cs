using System;
using System.Collections.Generic;
using System.IO;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Xunit;

namespace FENRELIX.Tests
{
    // What World sets up when a map loads, without App: the map, the grid over it (1920x1080, squares of 256),
    // fresh obstacle and unit managers. Things come from their own XML readers; units take the idle animation
    // "Blob" (and players the "HeartBubbles" fx) from launch data the test writes.
    internal static class TestWorld
    {
        public static Map load()
        {
            Map map = new Map(new MapData(), new MapBackground(null, null), Vector2.Zero, Rectangle.Empty);
            GridManager.initPools();
            GridManager.onMapLoad(map);
            // The instance is dropped; only what the constructor sets up is used, through
            // ObstacleManager's static create.
            new ObstacleManager(map);
            // a disposed unit gives its light back to App's light component, which only the editor goes without
            World.IN_EDITOR = true;
            try
            {
                new UnitManager().reset();
            }
            finally
            {
                // Restored in finally so other tests don't run as if in the editor.
                World.IN_EDITOR = false;
            }
            return map;
        }

        // a square or other polygon of Thing points around the thing's location
        public static string thing(string attributes, params int[] xy)
        {
            string points = "";
            for (int i = 0; i < xy.Length; i += 2)
            {
                // xy holds x,y pairs; an odd count would index past the end.
                points += "<Point X=\"" + xy[i] + "\" Y=\"" + xy[i + 1] + "\"/>";
            }
            return "<Thing " + attributes + ">" + points + "</Thing>";
        }

        public static string box(string attributes, int halfWidth, int halfHeight)
        {
            // Example: halfWidth 32, halfHeight 32 give Width="64" Height="64" and points
            // (-32,-32), (32,-32), (32,32), (-32,32).
            return thing(attributes + " Width=\"" + halfWidth * 2 + "\" Height=\"" + halfHeight * 2 + "\"",
                -halfWidth, -halfHeight, halfWidth, -halfHeight, halfWidth, halfHeight, -halfWidth, halfHeight);
        }

        public static List<T> read<T>(string xml, Func<string, List<T>> reader)
        {
            // A fresh name per read, deleted in finally even if the reader throws.
            string file = Path.Combine(Path.GetTempPath(), "fenrelix-world-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            try
            {
                return reader(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static void loadAnimations()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fenrelix-world-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Game", "Animations"));
            Directory.CreateDirectory(Path.Combine(dir, "Game", "Text"));
            // Players and launch text are written empty; only the animation file carries entries,
            // Blob and HeartBubbles.
            File.WriteAllText(Path.Combine(dir, "Game", "Players.xml"), "<Players></Players>");
            File.WriteAllText(Path.Combine(dir, "Game", "Text", "LaunchText.xml"), "<Texts></Texts>");
            File.WriteAllText(Path.Combine(dir, "Game", "Animations", "LaunchAnimations.xml"),
                "<Animations><Animation Name=\"Blob\" Type=\"CONSTANT\"/><Animation Name=\"HeartBubbles\" Type=\"CONSTANT\"/></Animations>");
            try
            {
                GameDataManager.readInitGameData(dir);
            }
            finally
            {
                // The directory is removed right after reading, so readInitGameData must be done
                // with the files by then.
                Directory.Delete(dir, true);
            }
        }

        public static Unit spawn(UnitData data, float x, float y, Map map)
        {
            return UnitManager.createEnemyUnit(data, new Vector2(x, y), new LevelModifiers(), null, map);
        }
    }

    [Collection("Graphics")]
    public class WorldTests
    {
        private readonly GraphicsFixture m_graphics;

        public WorldTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        /// <summary>
        /// Tests take these by index: 0 Crate 64x64, 1 Grass (doesn't stop units), 2 Wall 64x256, 3
        /// Diamond 80x80.
        /// </summary>
        private static readonly string OBSTACLES = "<Obstacles>" +
            "<Obstacle Name=\"Crate\">" + TestWorld.box("", 32, 32) + "</Obstacle>" +
            "<Obstacle Name=\"Grass\" StopsUnits=\"false\">" + TestWorld.box("", 32, 32) + "</Obstacle>" +
            "<Obstacle Name=\"Wall\">" + TestWorld.box("", 32, 128) + "</Obstacle>" +
            "<Obstacle Name=\"Diamond\">" + TestWorld.thing("Width=\"80\" Height=\"80\"", 0, -40, 40, 0, 0, 40, -40, 0) + "</Obstacle>" +
            "</Obstacles>";

        // Job: movement and collision look things up by grid square, so an obstacle must be found in every square
        // its shape covers and in no other (Obstacle files itself through GridManager when it is placed).
        [Fact]
        public void ObstacleIsFoundInTheSquaresItCovers()
        {
            Map map = TestWorld.load();
            List<ObstacleData> data = TestWorld.read(OBSTACLES, ObstacleData.readObstacleXml);
            Obstacle crate = ObstacleManager.create(data[0], new Vector2(600, 300), map);
            // The wall spans x 480 to 544, across the square edge at 512, so both (500,700) and
            // (530,700) must list it. The crate spans x 568 to 632, inside the square from 512 to
            // 767, not the one holding (300,300).
            Obstacle wall = ObstacleManager.create(data[2], new Vector2(512, 700), map);

            Assert.Contains(crate, GridManager.getGridSquare(new Vector2(600, 300)).m_obstacles);
            Assert.DoesNotContain(crate, GridManager.getGridSquare(new Vector2(300, 300)).m_obstacles);
            Assert.Contains(wall, GridManager.getGridSquare(new Vector2(500, 700)).m_obstacles);
            Assert.Contains(wall, GridManager.getGridSquare(new Vector2(530, 700)).m_obstacles);
            // This rectangle lies in the crate's squares only. PooledSet is disposed by the using
            // block.
            using (PooledSet<Obstacle> near = GridManager.getObstacles(new Rectangle(550, 250, 20, 20)))
            {
                Assert.Equal(new[] { crate }, near);
            }
            // Far from everything placed, so the set is empty.
            using (PooledSet<Obstacle> far = GridManager.getObstacles(new Rectangle(1500, 900, 50, 50)))
            {
                Assert.Empty(far);
            }
        }

        // Rule: placing a thing collides by the polygons' shapes, not their bounding boxes, and only with things
        // that stop units (Obstacle.isLocationValid through GridManager.detectCollisions with POLYGON checks).
        [Fact]
        public void PlacementIsBlockedOnlyByOverlappingShapesThatStopUnits()
        {
            Map map = TestWorld.load();
            List<ObstacleData> data = TestWorld.read(OBSTACLES, ObstacleData.readObstacleXml);
            ObstacleManager.create(data[0], new Vector2(600, 300), map);
            ObstacleManager.create(data[1], new Vector2(900, 300), map);
            Obstacle diamond = ObstacleManager.create(data[3], new Vector2(1200, 300), map);

            // At x 620 the diamond spans 580 to 660 and overlaps the crate's 568 to 632.
            Assert.False(diamond.isLocationValid(new Vector2(620, 300)));
            // Only grass lies here, and it doesn't stop units.
            Assert.True(diamond.isLocationValid(new Vector2(900, 300)));
            // the boxes overlap at the crate's corner, the shapes don't
            Assert.True(diamond.isLocationValid(new Vector2(665, 365)));
        }

        // Rule: a walking unit may only move onto solid ground, a flying one anywhere an obstacle doesn't block
        // (Unit.isDestinationValid). Ground tiles are made, explored and phased in only by a map that World loads
        // (Terrain.load, World's state), which needs App; so no ground lies under these units.
        [Fact]
        public void WalkersNeedSolidGroundAndFlyersAClearWay()
        {
            m_graphics.Run(delegate
            {
                // Units take the Blob animation, so launch data must be read before spawning.
                TestWorld.loadAnimations();
                Map map = TestWorld.load();
                ObstacleManager.create(TestWorld.read(OBSTACLES, ObstacleData.readObstacleXml)[0], new Vector2(600, 300), map);
                List<UnitData> units = TestWorld.read("<Npcs>" +
                    "<Npc Name=\"Walker\">" + TestWorld.box("Graphic=\"Blob\"", 20, 20) + "</Npc>" +
                    "<Npc Name=\"Flyer\">" + TestWorld.box("Graphic=\"Blob\" Flying=\"true\"", 20, 20) + "</Npc>" +
                    "</Npcs>", UnitData.readUnitXml);
                Unit walker = TestWorld.spawn(units[0], 300, 300, map);
                Unit flyer = TestWorld.spawn(units[1], 300, 500, map);

                // With no ground tiles, a walker is refused even on a clear spot where the flyer
                // may go; the flyer is stopped only by the crate.
                Assert.Equal(DestinationStatus.INVALID_TERRAIN, walker.isDestinationValid(new Vector2(350, 300)));
                Assert.Equal(DestinationStatus.VALID, flyer.isDestinationValid(new Vector2(350, 300)));
                Assert.Equal(DestinationStatus.BLOCKED_BY_OBSTACLE, flyer.isDestinationValid(new Vector2(600, 300)));
            });
        }
    }
}
