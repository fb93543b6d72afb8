/*
 * Tracks every unit in the game through one lifecycle kept in static lists shared by all callers.
 * A unit is created from a pool (or as a new PlayerUnit), registered by id, and either waits in
 * the phasing-in list or goes straight to the pending-add list. Each frame's update moves units
 * onward: phased-in units become pending, pending units become active and join the player or enemy
 * side, and dead units are removed. Deletions and allegiance switches are only queued by callers
 * and applied inside update, so the lists are never changed while being iterated. UnitHandle looks
 * units up by id, so a handle to a removed unit resolves to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class UnitManager : ThingManager
    {
        /// <summary>
        /// Scratch list that updateBuffer fills with the pending units it activated this frame, so
        /// they can be taken out of m_unitsToAdd after that loop ends.
        /// </summary>
        private List<Unit> m_unitsAdded = new List<Unit>();
        /// <summary>
        /// Id-to-unit registry that UnitHandle resolves through; it also holds units that are still
        /// phasing in or pending.
        /// </summary>
        private static Dictionary<int, Unit> m_units;
        private static Pool<Unit> s_unitPool;
        private static int m_nextId;
        private static List<Unit> m_allUnits;
        private static List<PlayerUnit> m_playerControlled;
        private static List<Unit> m_playerUnits;
        private static List<Unit> m_enemyUnits;
        private static List<Unit> m_phasingIn;
        private static List<Unit> m_unitsToAdd;
        /// <summary>
        /// Units queued for removal; update also reuses it as a scratch list for units leaving
        /// m_phasingIn.
        /// </summary>
        private static List<Unit> s_toDelete;
        private static List<Unit> s_toSwitchAllegiance;
        private static List<InactiveThing> m_inactive;

        static UnitManager()
        {
            m_allUnits = new List<Unit>();
            m_playerControlled = new List<PlayerUnit>();
            m_playerUnits = new List<Unit>();
            m_enemyUnits = new List<Unit>();
            m_phasingIn = new List<Unit>();
            m_unitsToAdd = new List<Unit>();
            s_toDelete = new List<Unit>();
            s_toSwitchAllegiance = new List<Unit>();
            m_inactive = new List<InactiveThing>();
            m_units = new Dictionary<int, Unit>(80);
            m_nextId = 1;
            s_unitPool = new Pool<Unit>(80, pool => new Unit(pool));
            PoolManager.add(s_unitPool);
        }

        /// <summary>
        /// Increments before returning, so the first id handed out is 2. If the counter wraps past
        /// int.MaxValue and reaches 0, that value is skipped, so no unit shares the id 0 held by
        /// UnitHandle.NO_UNIT.
        /// </summary>
        public static int getNextId()
        {
            m_nextId++;
            if (m_nextId == 0) m_nextId++;
            return m_nextId;
        }

        public UnitManager() : base()
        { 
        }

        public override void update(float ticksPerSecond)
        {
            // Applies deletions queued by delete() or deleteSpawns() since the last frame.
            foreach (Unit u in s_toDelete)
                remove(u);
            s_toDelete.Clear();

            // A phased-in unit leaves this list only once it stands on a valid location or can be
            // forced onto one; otherwise it is checked again next frame.
            foreach (Unit u in m_phasingIn)
            {
                u.updateAnimation(ticksPerSecond);
                if (u.isPhasedIn())
                {
                    if (u.isLocationValid())
                    {
                        add(u);
                        // Collected here and removed after the loop, because removing from
                        // m_phasingIn inside its own foreach would throw.
                        s_toDelete.Add(u);
                    }
                    else if (u.attemptForceToValidLocation())
                    {
                        add(u);
                        s_toDelete.Add(u);
                    }
                }
            }
            foreach (Unit u in s_toDelete)
                m_phasingIn.Remove(u);
            s_toDelete.Clear();

            // Allegiance switches requested by scripts take effect here, before any unit updates
            // this frame.
            foreach (Unit u in s_toSwitchAllegiance)
                switchAllegiance(u);
            s_toSwitchAllegiance.Clear();

            updateBuffer(); 

            // Units that report DEAD are removed after the loop for the same reason, so they leave
            // the lists in the frame they die.
            foreach (Unit u in m_allUnits)
            {
                LifeStatus lifeStatus = u.update(ticksPerSecond);
                if (lifeStatus == LifeStatus.DEAD)
                {
                    s_toDelete.Add(u);
                }
            }
            foreach (Unit u in s_toDelete)
                remove(u);
            s_toDelete.Clear();
        }

        /// <summary>
        /// Activates pending units. A unit whose map thing is flagged m_activateWhenSeen stays
        /// pending until it is on camera, unless it has no map thing or is player controlled.
        /// Activation runs the spawn script and puts the unit in m_allUnits and on the side that
        /// matches its ownership.
        /// </summary>
        public void updateBuffer()
        {
            m_unitsAdded.Clear();
            foreach (Unit u in m_unitsToAdd)
            {
                DataStructures.MapThing p = u.getMapThing();
                if (p == null || u.isPlayerControlled() || !p.m_activateWhenSeen || u.isOnCamera())
                {
                    ScriptManager.onSpawn(u);
                    m_allUnits.Add(u);
                    if (u.isPlayerOwned())
                    {
                        m_playerUnits.Add(u);
                        u.onFriendlyToPlayer();
                    }
                    else
                    {
                        m_enemyUnits.Add(u);
                        u.onUnfriendlyToPlayer();
                    }
                    m_unitsAdded.Add(u);
                }
            }
            foreach (Unit u in m_unitsAdded)
                m_unitsToAdd.Remove(u);
        }

        /// <summary>
        /// Phasing-in units and inactive things are added without any camera test. Active units
        /// come from a grid query over the camera area, which can return units whose own area lies
        /// outside the view, so each one is checked with an exact Intersects test. The draw list
        /// used is indexed by the thing's DrawLayer.
        /// </summary>
        public override void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            using (new PerfMarker(PerfTimerManager.UnitGather))
            {
                foreach (Unit u in m_phasingIn)
                    if (u.shouldDraw())
                        drawLists[(int)u.DrawLayer].Add(u);

                Rectangle area = Camera.getArea();
                using (PooledSet<Unit> units = GridManager.getUnits(area))
                {
                    foreach (Unit u in units)
                        if (area.Intersects(u.getArea()) && u.shouldDraw())
                            drawLists[(int)u.DrawLayer].Add(u);
                }

                foreach (InactiveThing it in m_inactive)
                    if (it.shouldDraw())
                        drawLists[(int)it.DrawLayer].Add(it);
            }
        }

        /// <summary>
        /// Only the m_playerControlled entry is guarded against duplicates. The unit is queued for
        /// activation at once rather than waiting in m_phasingIn.
        /// </summary>
        public static void addPlayerUnit(PlayerUnit playerUnit)
        {
            if (!m_playerControlled.Contains(playerUnit))
                m_playerControlled.Add(playerUnit);
            playerUnit.beginPhaseIn();
            add(playerUnit);
        }

        /// <summary>
        /// Dictionary.Add throws if a unit with the same id is already registered.
        /// </summary>
        public static void registerUnit(Unit unit)
        {
            m_units.Add(unit.Id, unit);
        }

        public static void unregisterUnit(Unit unit)
        {
            m_units.Remove(unit.Id);
        }

        /// <summary>
        /// Ignores a unit that is already pending, so onPhasedIn runs once per pending stay.
        /// </summary>
        public static void add(Unit unit)
        {
            if (m_unitsToAdd.Contains(unit))
                return;

            m_unitsToAdd.Add(unit);
            unit.onPhasedIn();
        }

        /// <summary>
        /// Looks only at active and pending units; a unit still phasing in gives false.
        /// </summary>
        public static bool hasUnit(Unit unit)
        {
            foreach (Unit u in m_allUnits)
                if (unit == u)
                    return true;
            foreach (Unit u in m_unitsToAdd)
                if (unit == u)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it change the manager's
        /// state. The same holds for the other list getters below.
        /// </summary>
        public static List<Unit> getAll()
        {
            return m_allUnits;
        }

        public static PlayerUnit getAvailablePlayerUnit()
        {
            foreach (PlayerUnit p in m_playerControlled)
                if (p.getPlayer() == null)
                    return p;
            return null;
        }

        public static List<Unit> getPlayerUnits()
        {
            return m_playerUnits;
        }

        public static List<Unit> getEnemyUnits()
        {
            return m_enemyUnits;
        }

        public static List<PlayerUnit> getPlayerControlled()
        {
            return m_playerControlled;
        }

        public static List<Unit> getByAllegiance(Unit unit, DataStructures.Allegiance allegiance)
        {
            if (allegiance == DataStructures.Allegiance.FRIENDS)
                return getFriendlyUnits(unit);
            else
                return getUnfriendlyUnits(unit);
        }

        /// <summary>
        /// Any unit not in the player list counts as enemy-side, including units that are still
        /// pending or phasing in, which are in neither list.
        /// </summary>
        public static List<Unit> getFriendlyUnits(Unit unit)
        {
            if (m_playerUnits.Contains(unit))
                return m_playerUnits;
            else
                return m_enemyUnits;
        }

        public static List<Unit> getUnfriendlyUnits(Unit unit)
        {
            if (m_playerUnits.Contains(unit))
                return m_enemyUnits;
            else
                return m_playerUnits;
        }

        public static List<Unit> getUnfriendlyUnits(UnitHandle handle)
        {
            return getUnfriendlyUnits(handle.Unit);
        }

        public static List<Unit> getFriendlyUnits(UnitHandle handle)
        {
            return getFriendlyUnits(handle.Unit);
        }


        /// <summary>
        /// Only queues the matching units; the switch happens at the start of the next update.
        /// </summary>
        public static void switchAllegiance(List<string> groupNames, List<int> ids)
        {
            using (PooledList<Unit> units = getScriptableUnits(groupNames, ids))
            {
                foreach (Unit u in units)
                    s_toSwitchAllegiance.Add(u);
            }
        }

        /// <summary>
        /// Moves the unit to the other side's list and then drops all targeting to and from it, so
        /// no unit keeps attacking or chasing across the new allegiance.
        /// </summary>
        private static void switchAllegiance(Unit unit)
        {
            if (m_playerUnits.Contains(unit))
            {
                m_playerUnits.Remove(unit);
                m_enemyUnits.Add(unit);
                unit.onUnfriendlyToPlayer();
            }
            else
            {
                m_enemyUnits.Remove(unit);
                m_playerUnits.Add(unit);
                unit.onFriendlyToPlayer();
            }
            unit.clearTargeters();
            unit.AI.clearTarget();
        }

        public static void delete(Unit unit)
        {
            s_toDelete.Add(unit);
        }

        /// <summary>
        /// Searches the spawner's own side and the phasing-in list; units that are still pending
        /// are not looked at.
        /// </summary>
        public static void deleteSpawns(Unit spawner)
        {
            foreach (Unit u in getFriendlyUnits(spawner))
                if (u.SpawnedBy == spawner.Id)
                    delete(u);

            foreach (Unit u in m_phasingIn)
                if (u.SpawnedBy == spawner.Id)
                    delete(u);
        }

        /// <summary>
        /// Player-controlled units keep their registry entry and are not disposed, so they can come
        /// back later. All other units are unregistered and disposed.
        /// </summary>
        private static void remove(Unit unit)
        {
            m_allUnits.Remove(unit);
            m_phasingIn.Remove(unit);
            if (m_playerUnits.Contains(unit))
                m_playerUnits.Remove(unit);
            else
                m_enemyUnits.Remove(unit);
            
            if (!unit.isPlayerControlled())
            {
                m_units.Remove(unit.Id);
                unit.Dispose();
            }
        }

        /// <summary>
        /// Gathers units from every stage, disposes those that are not player controlled, and then
        /// empties every list, including m_playerControlled. Inactive things are all disposed.
        /// </summary>
        public override void reset()
        {
            s_toDelete.AddList(m_allUnits);
            s_toDelete.AddList(m_phasingIn);
            s_toDelete.AddList(m_unitsToAdd);
            s_toDelete.AddList(m_unitsAdded);
            foreach (Unit u in s_toDelete)
            {
                if (!u.isPlayerControlled())
                {
                    m_units.Remove(u.Id);
                    u.Dispose();
                }
            }
            s_toDelete.Clear();

            m_allUnits.Clear();
            m_playerControlled.Clear();
            m_playerUnits.Clear();
            m_enemyUnits.Clear();
            m_unitsToAdd.Clear();
            m_unitsAdded.Clear();
            m_phasingIn.Clear();
            s_toSwitchAllegiance.Clear();

            foreach (InactiveThing it in m_inactive)
                it.Dispose();
            m_inactive.Clear();
        }

        public static int getEnemyCount()
        {
            return m_enemyUnits.Count;
        }

        /// <summary>
        /// Counts pending and phasing-in player-owned units along with the active ones. For
        /// example, 2 active player units plus 1 still phasing in gives 3.
        /// </summary>
        public static int getPlayerCount()
        {
            int count = m_playerUnits.Count;
            foreach (Unit u in m_unitsToAdd)
                if (u.isPlayerOwned())
                    count++;
            foreach (Unit u in m_phasingIn)
                if (u.isPlayerOwned())
                    count++;

            return count;
        }

        public static bool playerUnitExists()
        {
            if (m_playerUnits.Count > 0)
                return true;
            foreach (Unit u in m_unitsToAdd)
                if (u.isPlayerOwned())
                    return true;
            foreach (Unit u in m_phasingIn)
                if (u.isPlayerOwned())
                    return true;
            return false;
        }

        /// <summary>
        /// Active enemies count only while alive, but any pending or phasing-in unit that is not
        /// player owned counts whatever its state.
        /// </summary>
        public static bool enemyUnitExists()
        {
            foreach (Unit u in m_enemyUnits)
                if (u.isAlive())
                    return true;
            foreach (Unit u in m_unitsToAdd)
                if (!u.isPlayerOwned())
                    return true;
            foreach (Unit u in m_phasingIn)
                if (!u.isPlayerOwned())
                    return true;
            return false;
        }

        /// <summary>
        /// A null teamMate makes the new unit player-side; an enemy teamMate gives an enemy with
        /// default LevelModifiers.
        /// </summary>
        public static Unit createUnit(string name, Vector2 location, Unit teamMate, Map map)
        {
            if (teamMate == null || teamMate.isPlayerOwned())
                return createPlayerUnit(name, location, map);
            else
                return createEnemyUnit(name, location, new LevelModifiers(), map);
        }

        public static Unit createEnemyUnit(string name, Vector2 location, LevelModifiers modifiers, Map map)
        {
            return createEnemyUnit(GameDataManager.getUnitData(name), location, modifiers, null, map);
        }

        /// <summary>
        /// When PhaseInTimeMin is above 0 the unit waits in m_phasingIn until update sees it phased
        /// in. Otherwise it is queued for activation at once.
        /// </summary>
        public static Unit createEnemyUnit(UnitData unitData, Vector2 location, LevelModifiers modifiers, DataStructures.MapThing mapThing, Map map)
        {
            Unit u = s_unitPool.Fetch();
            u.init(unitData, mapThing, location, false, modifiers, getNextId(), map);
            m_units.Add(u.Id, u);
            if (unitData.PhaseInTimeMin > 0f)
            {
                m_phasingIn.Add(u);
                u.beginPhaseIn();
            }
            else 
                add(u);

            return u;
        }

        public static Unit createPlayerUnit(string name, Vector2 location, Map map)
        {
            UnitData unitData = GameDataManager.getUnitData(name);
            // Returns null for an unknown unit name instead of creating anything.
            if (unitData == null)
                return null;
            return createPlayerUnit(unitData, null, location, map);
        }

        public static Unit createPlayerUnit(UnitData unitData, DataStructures.MapThing mapThing, Map map)
        {
            return createPlayerUnit(unitData, mapThing, Functions.getVector2(mapThing.getLocation()), map);
        }

        public static Unit createPlayerUnit(UnitData unitData, DataStructures.MapThing mapThing, Vector2 location, Map map)
        {
            // Refuses to create a unit with the same name as the current player's own unit and
            // returns null.
            Unit playerUnit = Code.Players.PlayerManager.getPlayer().getUnit();
            if (playerUnit != null && playerUnit.getName() == unitData.m_name)
                return null;

            Unit unit = null;
            // Player-controlled units are built new rather than fetched from the pool, and are
            // tracked in m_playerControlled so getAvailablePlayerUnit can hand them to players.
            if (unitData.PlayerControlled)
            {
                PlayerUnit pu = new PlayerUnit(unitData, mapThing, location, getNextId(), map);
                m_units.Add(pu.Id, pu);
                m_playerControlled.Add(pu);
                unit = pu;
            }
            else
            {
                unit = s_unitPool.Fetch();
                unit.init(unitData, mapThing, location, getNextId(), map);
                m_units.Add(unit.Id, unit);
            }
            if (unitData.PhaseInTimeMin > 0f)
            {
                m_phasingIn.Add(unit);
                unit.beginPhaseIn();
            }
            else
                add(unit);
            return unit;
        }

        /// <summary>
        /// Combines the active, pending and phasing-in units so scripts can reach a unit at any
        /// stage. The returned pooled list must be disposed by the caller.
        /// </summary>
        private static PooledList<Unit> getScriptableUnits()
        {
            var units = PooledList<Unit>.create();
            units.AddList(m_allUnits);
            units.AddList(m_unitsToAdd);
            units.AddList(m_phasingIn);
            return units;
        }

        private static PooledList<Unit> getScriptableUnits(List<string> groupNames, List<int> ids)
        {
            var units = PooledList<Unit>.create();
            using (var allUnits = getScriptableUnits())
            {
                foreach (var u in allUnits)
                {
                    // A unit matching both a group name and an id is added only once because of
                    // the else.
                    if (u.hasGroupName(groupNames))
                        units.Add(u);
                    else if (ids.Contains(u.getID()))
                        units.Add(u);
                }
            }

            return units;
        }

        /// <summary>
        /// The named units are both the attackers and candidate targets, joined by any living map
        /// things that match the same names or ids. The target list is shuffled so attackers queue
        /// their targets in a random order. An attacker already fighting one of the targets keeps
        /// it. Otherwise it queues every target except itself and units whose group names it
        /// shares, so a named group never attacks its own members.
        /// </summary>
        public static void orderAttack(List<string> names, List<int> ids)
        {
            using (var orderedUnits = PooledList<Unit>.create())
            using (var things = PooledSet<Thing>.create())
            using (var targets = PooledList<LivingThing>.create())
            {
                using (PooledList<Unit> units = getScriptableUnits(names, ids))
                {
                    foreach (Unit unit in units)
                    {
                        orderedUnits.Add(unit);
                        targets.Add(unit);
                    }
                }

                World.getActiveMapThings(names, ids, things);
                foreach (var thing in things)
                {
                    LivingThing lt = thing as LivingThing;
                    if (lt != null && !targets.Contains(lt))
                        targets.Add(lt);
                }

                targets.Shuffle();

                foreach (var unit in orderedUnits)
                {
                    var ai = unit.AI.getTargetAI();
                    if (ai == null)
                        continue;

                    var current = unit.getTargetThing();
                    if (current != null && targets.Contains(current))
                        continue;

                    ai.clearTarget();
                    foreach (var other in targets)
                    {
                        if (unit == other)
                            continue;
                        if (unit.hasGroupName(other.getGroupNames()))
                            continue;
                        ai.queueTarget(other);
                    }
                }
            }
        }

        public static void enableExploreTerrain(List<string> groupNames, List<int> ids)
        {
            using (var units = getScriptableUnits(groupNames, ids))
            {
                foreach (var unit in units)
                    unit.ExploreTiles = true;
            }
        }

        public static bool hasMemberOfGroup(string groupName)
        {
            if (groupName == null)
                return false;

            using (var units = getScriptableUnits())
            {
                foreach (var unit in units)
                    if (unit.isAlive() && unit.hasGroupName(groupName))
                        return true;
            }

            return false;
        }

        public static void addInactive(InactiveThing inactiveThing)
        {
            m_inactive.Add(inactiveThing);
        }

        /// <summary>
        /// Returns right after removing, because carrying on with the foreach after the list has
        /// changed would throw. The removed thing is not disposed.
        /// </summary>
        public static void removeInactive(int id)
        {
            foreach (var inactiveThing in m_inactive)
            {
                if (inactiveThing.getId() == id)
                {
                    m_inactive.Remove(inactiveThing);
                    return;
                }
            }
        }

        public static int getNumActive(string name)
        {
            int count = 0;
            foreach (var unit in m_allUnits)
                if (unit.getName() == name)
                    count++;
            return count;
        }

        /// <summary>
        /// Matches on the id of the unit's map thing, not the unit's own id, and looks only at
        /// active units.
        /// </summary>
        public static Unit getActive(int id)
        {
            foreach (var unit in m_allUnits)
            {
                var mapThing = unit.getMapThing();
                if (mapThing != null && mapThing.getID() == id)
                    return unit;
            }
            return null;
        }

        /// <summary>
        /// Keeps the group's formation: each unit goes to the destination plus its offset from the
        /// group's center. For example, units at (0,0) and (10,0) have center (5,0), so a
        /// destination of (100,100) sends them to (95,100) and (105,100). The unit with excludeID
        /// is left out both of the center and of the orders.
        /// </summary>
        public static void moveTo(List<string> groupNames, List<int> ids, Vector2 destination, int excludeID)
        {
            var center = Vector2.Zero;
            using (var units = getScriptableUnits(groupNames, ids))
            {
                int count = 0;
                foreach (var unit in units)
                {
                    if (unit.getID() != excludeID)
                    {
                        center = Vector2.Add(center, unit.getLocation());
                        count++;
                    }
                }

                // With no included units, count is 0 and the center becomes non-finite, but the
                // loop below then has nothing to move.
                center = Vector2.Divide(center, count);
                foreach (var unit in units)
                {
                    if (unit.getID() != excludeID)
                    {
                        var offset = Vector2.Subtract(unit.getLocation(), center);
                        var target = Vector2.Add(destination, offset);

                        var ai = unit.AI.getTargetAI();
                        if (ai != null)
                        {
                            ai.clearTarget();
                            ai.setTarget(target);
                            // The unit's target is cleared once it reaches range, and it is
                            // tethered to the shared destination, not to its own offset target.
                            World.addTriggeredGameEvent(unit.isInRangeOfTarget, ai.clearTarget);
                            unit.TetherLocation = destination;
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// Gives null for any id not in the registry, including NO_UNIT's id of 0.
        /// </summary>
        private static Unit getUnit(int id)
        {
            Unit unit;
            m_units.TryGetValue(id, out unit);
            return unit;
        }

        /// <summary>
        /// A copyable reference to a unit that holds only its id. The unit is looked up again on
        /// each access, so a handle outlives its unit and then resolves to null. Equality and
        /// hashing use the id alone.
        /// </summary>
        public struct UnitHandle : IEquatable<UnitHandle>
        {
            public static UnitHandle NO_UNIT = new UnitHandle();
            private int m_id;

            public int Id { get { return m_id; } }
            public Unit Unit { get { return UnitManager.getUnit(m_id); } }

            public UnitHandle(int id)
            {
                m_id = id;
            }

            public override bool Equals(object obj)
            {
                return obj is UnitHandle && Equals((UnitHandle)obj);
            }

            public bool Equals(UnitHandle other)
            {
                return m_id == other.m_id;
            }

            public override int GetHashCode()
            {
                return m_id;
            }

            public static bool operator==(UnitHandle a, UnitHandle b)
            {
                return a.Equals(b);
            }

            public static bool operator!=(UnitHandle a, UnitHandle b)
            {
                return !(a.Equals(b));
            }
        }
    }
}
