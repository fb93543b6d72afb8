using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units.AI;
using Microsoft.Xna.Framework;
using Xunit;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class CombatTests
    {
        private readonly GraphicsFixture m_graphics;

        public CombatTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        /// <summary>
        /// Builds one Npc element: a 20 by 20 box with the Blob graphic and any extra box
        /// attributes, then its Life element with the given health, then the inner elements (such
        /// as TargetAI or MoveAI).
        /// </summary>
        private static string npc(string name, string attributes, int health, string inner, string thing = "")
        {
            return "<Npc Name=\"" + name + "\" RequireLoS=\"false\" " + attributes + ">" + TestWorld.box("Graphic=\"Blob\" " + thing, 20, 20) +
                "<Life Health=\"" + health + "\"></Life>" + inner + "</Npc>";
        }

        // units spawned as the map does and taken into play by UnitManager, players on one side, enemies on the other
        private static Dictionary<string, Unit> spawn(Map map, string npcs, params object[] placements)
        {
            Dictionary<string, UnitData> data = new Dictionary<string, UnitData>();
            foreach (UnitData unitData in TestWorld.read("<Npcs>" + npcs + "</Npcs>", UnitData.readUnitXml))
            {
                // A later Npc with the same name replaces the earlier one's data.
                data[unitData.m_name] = unitData;
            }
            Dictionary<string, Unit> units = new Dictionary<string, Unit>();
            // Placements come in threes: name, x, y. A count that is not a multiple of three
            // throws on the cast or the index, and a name with no Npc throws KeyNotFoundException.
            // A repeated name spawns twice, but only the last unit is kept in the result.
            for (int i = 0; i < placements.Length; i += 3)
            {
                string name = (string)placements[i];
                units[name] = TestWorld.spawn(data[name], (int)placements[i + 1], (int)placements[i + 2], map);
            }
            // Runs after every unit is spawned, so the target searches below see all of them.
            new UnitManager().updateBuffer();
            return units;
        }

        private static string targetName(Unit unit)
        {
            // pickTarget has to run first, because getTarget only reads what it chose. A search
            // that finds no candidate gives null here.
            unit.AI.pickTarget(unit);
            LivingThing target = unit.AI.getTarget().getTargetThing();
            return target == null ? null : target.getName();
        }

        // Job: an enemy picks its target among the other side's units by the sort order its data gives, however far
        // (UnitAI -> TargetAIUnits -> TargetHeuristic), and picks again by a new sort type when it is changed.
        [Fact]
        public void EnemyTargetsTheOtherSideBySortOrder()
        {
            m_graphics.Run(delegate
            {
                TestWorld.loadAnimations();
                Dictionary<string, Unit> units = spawn(TestWorld.load(),
                    npc("Hero", "PlayerOwned=\"true\"", 100, "") +
                    npc("Ally", "PlayerOwned=\"true\"", 10, "") +
                    npc("Grunt", "", 1, "") +
                    npc("Hunter", "", 100, "<TargetAI ThingSet=\"UNITS\" Allegiance=\"ENEMIES\"><SortType Heuristic=\"LOWEST_HEALTH\"/></TargetAI>"),
                    "Hunter", 600, 300, "Grunt", 610, 300, "Hero", 660, 300, "Ally", 1500, 300);
                Unit hunter = units["Hunter"];

                // LOWEST_HEALTH: Grunt (health 1) is on the Hunter's own side, so it is skipped.
                // Ally (10) beats Hero (100), although Ally is 900 units away and Hero only 60.
                Assert.Equal("Ally", targetName(hunter));
                hunter.AI.setTargetType(SortType.CLOSEST);
                // CLOSEST: Grunt, 10 away, is still skipped, so Hero at 60 wins over Ally at 900.
                Assert.Equal("Hero", targetName(hunter));
            });
        }

        // Rule: the target data's allegiance chooses the side searched (FRIENDS: its own, never itself), and only
        // units within the unit's vision range are candidates.
        [Fact]
        public void TargetSearchFollowsAllegianceAndVisionRange()
        {
            m_graphics.Run(delegate
            {
                TestWorld.loadAnimations();
                Dictionary<string, Unit> units = spawn(TestWorld.load(),
                    npc("Hero", "PlayerOwned=\"true\"", 100, "") +
                    npc("Grunt", "", 100, "") +
                    npc("Medic", "", 100, "<TargetAI ThingSet=\"UNITS\" Allegiance=\"FRIENDS\"/>") +
                    npc("Scout", "VisionRange=\"200\"", 100, "<TargetAI ThingSet=\"UNITS\" Allegiance=\"ENEMIES\"/>"),
                    "Medic", 600, 300, "Hero", 620, 300, "Grunt", 900, 300, "Scout", 300, 900);

                // Grunt is 300 away and Hero only 20, but FRIENDS searches the Medic's own side,
                // and the Medic itself is excluded.
                Assert.Equal("Grunt", targetName(units["Medic"]));
                // The nearest enemy is Hero: from (300, 900) to (620, 300) is sqrt(320² + 600²) =
                // 680, beyond the Scout's vision range of 200, so the Scout gets no target.
                Assert.Null(targetName(units["Scout"]));
            });
        }

        // Job: a unit's path to its goal goes around a wall in between (Pathfinder over Unit.isDestinationValid), and
        // a goal inside the wall gives no path. The unit flies: walking needs ground tiles, which only World loads.
        [Fact]
        public void PathGoesAroundAWall()
        {
            m_graphics.Run(delegate
            {
                TestWorld.loadAnimations();
                Map map = TestWorld.load();
                // A 32 by 128 wall centred at (500, 500), straight across the line from the start
                // (300, 500) to the goal (700, 500).
                ObstacleManager.create(TestWorld.read("<Obstacles><Obstacle Name=\"Wall\">" + TestWorld.box("", 32, 128) + "</Obstacle></Obstacles>",
                    ObstacleData.readObstacleXml)[0], new Vector2(500, 500), map);
                Unit bird = spawn(map, npc("Bird", "", 100,
                    "<MoveAI Algorithm=\"PATHFIND\" NodeDistance=\"32\" LookAheadDistance=\"400\" LookBehindDistance=\"200\"/>", "Flying=\"true\""),
                    "Bird", 300, 500)["Bird"];
                MoveAIData moveData = bird.AI.getMoveAI().getData();
                Vector2 start = bird.getLocation(), goal = new Vector2(700, 500);
                List<PathfinderNode> path = new List<PathfinderNode>();

                Pathfinder.endFrame(true);
                Pathfinder.calcPath(bird, goal, 0, moveData, new List<Vector2>(), path);
                Assert.False(bird.hasLineOfMovement(start, goal, null));
                Assert.NotEmpty(path);
                // The path is stored goal first, so the loop below walks it from the last node
                // back to the goal. Each leg must be open, and each node must be a valid
                // destination.
                Assert.Equal(goal, path[0].position);
                Vector2 from = start;
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    Assert.True(bird.hasLineOfMovement(from, path[i].position, null));
                    Assert.Equal(DestinationStatus.VALID, bird.isDestinationValid(path[i].position));
                    from = path[i].position;
                }

                // The same list is passed in again while it still holds the last path. It must end
                // empty, so calcPath replaces its contents rather than adding to them. The goal
                // here is the wall's centre.
                Pathfinder.calcPath(bird, new Vector2(500, 500), 0, moveData, new List<Vector2>(), path);
                Assert.Empty(path);
            });
        }
    }
}
