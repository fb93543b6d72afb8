/*
 * Keeps the static registry of active generators, plus those held back until a named thing has
 * died, and steps them each frame. update runs each active generator, deletes the dead ones, then
 * moves inactive generators into the active list once their RequiresDeath flag is set or they have
 * none. recordPlotSates captures plot contents and last-use times, save writes them, load reads
 * them, and postLoad reapplies them once map things exist again. recordPlotSates must therefore
 * run before save, and postLoad after load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Active generators are held statically, so static helpers such as getAll and add reach them
    /// without an instance.
    /// </summary>
    public class GeneratorManager : ThingManager
    {
        /// <summary>
        /// Generator.onUsed reads this to choose the upgrade screen over the seed screen for plots.
        /// </summary>
        public static bool UpgradeAvailable { get; set; }
        /// <summary>
        /// getAll hands out this very list, so callers share the live active set.
        /// </summary>
        private static List<Generator> m_generators = new List<Generator>();
        /// <summary>
        /// Generators waiting on a RequiresDeath flag; they are not updated or drawn until moved to
        /// the active list.
        /// </summary>
        private static List<Generator> m_inactive = new List<Generator>();
        /// <summary>
        /// A scratch list reused in update, first for dead generators and then for reactivated
        /// ones.
        /// </summary>
        private List<Generator> m_toDelete = new List<Generator>();
        /// <summary>
        /// Parallel to m_plantNames: the plot id at index i holds the plant named at index i.
        /// </summary>
        private List<int> m_plotIds = new List<int>();
        private List<String> m_plantNames = new List<String>();
        /// <summary>
        /// Last-use times keyed by map thing id, applied back to generators in postLoad.
        /// </summary>
        private Dictionary<int, DateTime> m_lastDateTimeUsed = new Dictionary<int, DateTime>();

        /**
         * Constructor
         * */
        public GeneratorManager()
        {

        }

        /**
         * @{override}
         * */
        public override void update(float ticksPerSecond)
        {
            // deactivate, as needed
            m_toDelete.Clear();
            foreach (Generator generator in m_generators)
            {
                LifeStatus status = generator.update(ticksPerSecond);
                // Dead generators are gathered and deleted after the loop, because delete removes
                // from m_generators, which must not change during the foreach.
                if (status == LifeStatus.DEAD)
                {
                    // destroy this generator
                    m_toDelete.Add(generator);
                }
            }

            // delete dead generators
            foreach (Generator generator in m_toDelete)
            {
                delete(generator);
            }
            m_toDelete.Clear();

            // check if inactive plots need to be activated again
            foreach (Generator generator in m_inactive)
            {
                MapThing mapThing = generator.getMapThing();
                GeneratorData genData = generator.getGeneratorData();

                if (genData.m_thingData.RequiresDeath == null)
                {
                    // there is no reason to believe this should not now be active...
                    // ...meaning, this will likely occur on level reset...
                    add(generator);
                    m_toDelete.Add(generator);
                }
                else if(ProgressManager.hasFlag(ProgressManager.FlagSet.THINGS_DEAD, 
                                                genData.m_thingData.RequiresDeath) == true)
                {
                    add(generator);
                    m_toDelete.Add(generator);
                }
            }

            // clear all re-activated generators
            foreach (Generator generator in m_toDelete)
            {
                // Removal waits until after the loop for the same reason, since m_inactive is
                // being iterated above.
                m_inactive.Remove(generator);
            }
            m_toDelete.Clear();
        }

        /**
         * @{override}
         * */
        public override void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            foreach (Generator generator in m_generators)
            {
                if (generator.shouldDraw() == true)
                {
                    // The draw layer value indexes the matching draw list.
                    drawLists[(int)generator.DrawLayer].Add(generator);
                }
            }
        }

        public void recordPlotSates()
        {
            // Only generators with a MapThing are recorded, because its id is the lookup key in
            // postLoad.
            List<Generator> recorded = new List<Generator>();
            m_plotIds.Clear();
            m_plantNames.Clear();
            foreach (Generator generator in m_generators)
            {
                if (generator.getMapThing() != null)
                {
                    recorded.Add(generator);

                    Thing plant = generator.getPlant();
                    if (plant != null)
                    {
                        m_plotIds.Add(generator.getMapThing().getID());
                        m_plantNames.Add(plant.getName());
                    }
                }
            }

            foreach (Generator generator in recorded)
            {
                // Times are recorded for every map generator, planted or not, overwriting any
                // earlier entry for the same id.
                m_lastDateTimeUsed[generator.getMapThing().getID()] = generator.LastDateTimeUsed;
            }
        }

        public void save(ISaveData saveData)
        {
            // The write order must match load: plot ids, plant names, then the count and id/time
            // pairs.
            saveData.saveIntList(m_plotIds);
            saveData.saveStringList(m_plantNames);

            saveData.saveInt(m_lastDateTimeUsed.Count);
            foreach (var pair in m_lastDateTimeUsed)
            {
                saveData.saveInt(pair.Key);
                saveData.saveLong(pair.Value.ToFileTimeUtc());
            }
        }

        public void load(ILoadData loadData, Map map)
        {
            // Reset deletes every current generator before the saved plot data is read.
            reset();

            m_plotIds = loadData.loadIntList();
            m_plantNames = loadData.loadStringList();

            int dicSize = loadData.loadInt();
            for (int index = 0; index < dicSize; index++)
            {
                int key = loadData.loadInt();
                long dateValue = loadData.loadLong();
                // Each pair is assigned by id, so a repeated id keeps the later time.
                m_lastDateTimeUsed[key] = DateTime.FromFileTime(dateValue);
            }
        }

        public void postLoad()
        {
            // Each recorded plot is replanted by id, and ids that no longer resolve to an active
            // Generator are skipped.
            for (int thingIndex = 0; thingIndex < m_plotIds.Count; thingIndex++)
            {
                Generator plot = World.getActiveMapThing(m_plotIds[thingIndex]) as Generator;
                if (plot != null)
                {
                    plot.plant(m_plantNames[thingIndex]);

                    Thing plant = plot.getPlant();
                    if ((plant != null) && 
                        (ProgressManager.getCounterValue(ProgressManager.CounterSet.STRUCTURE_RANKS, plant.getName()) >= 2))
                    {
                        // A plant ranked 2 or more gets its rank graphics reapplied, because a
                        // newly planted plant shows its base graphics.
                        plot.upgradePlant();
                    }
                }
            }

            foreach (var pair in m_lastDateTimeUsed)
            {
                // Ids that no longer resolve to an active Generator are skipped.
                Generator generator = World.getActiveMapThing(pair.Key) as Generator;
                if (generator != null)
                {
                    generator.LastDateTimeUsed = pair.Value;
                }
            }
        }

        public static Generator create(MapThing mapThing, Map map)
        {
            // Map-placed generators take the data named by the map thing, its location and angle
            // 0.
            return create(GameDataManager.getGeneratorData(mapThing.getName()), mapThing, Functions.getVector2(mapThing.getLocation()), 0.0, map);
        }

        public static Generator create(String name, Vector2 location, double angle, Map map)
        {
            // Without a map thing, this generator is left out of plot recording and cannot be
            // reactivated by id.
            return create(GameDataManager.getGeneratorData(name), null, location, angle, map);
        }

        public static Generator create(GeneratorData data, MapThing mapThing, Vector2 location, double angle, Map map)
        {
            // Collision settings for projectiles and units come from the generator data.
            ObstacleData obstacleData = new ObstacleData("Generator");
            obstacleData.StopsProjectiles = data.StopsProjectiles;
            obstacleData.StopsUnits = data.StopsUnits;

            Generator generator = new Generator(data, obstacleData, mapThing, location, angle, map);

            // Generators that wait on a death start inactive, and update adds them once the flag
            // is set.
            if (data.m_thingData.RequiresDeath != null)
            {
                m_inactive.Add(generator);
            }
            else
            {
                add(generator);
            }

            return generator;
        }

        /**
         * Add the generator to this manager.
         **/
        public static void add(Generator generator)
        {
            // After onAdded, every active generator is checked for conversation progress, not just
            // the new one.
            m_generators.Add(generator);
            generator.onAdded();
            checkForNewConversations();
        }

        /**
         * Goes through each generator to check if it meets the next step criteria of a conversation and creates 
         * the next step automatically!
         */
        public static void checkForNewConversations()
        {
            foreach (Generator generator in m_generators)
            {
                generator.checkNextConversation();
            }
        }

        /**
         * Removes and disposes a generator.
         * */
        public static void delete(Generator generator)
        {
            // Removed from the active list first, then disposed.
            m_generators.Remove(generator);
            generator.Dispose();
        }

        /**
         * Removes all the generators.
         * */
        public override void reset()
        {
            // Deleting from a copy keeps m_generators unchanged while it is being iterated.
            List<Generator> activeCopy = new List<Generator>();
            activeCopy.AddList(m_generators);
            foreach (Generator generator in activeCopy)
            {
                GeneratorManager.delete(generator);
            }

            m_inactive.Clear();
            m_generators.Clear();
        }

        /**
         * Returns generators.
         * */
        public static List<Generator> getAll()
        {
            return m_generators;
        }

        /**
         * Returns true if a generator with the name exists.
         * */
        public static bool hasGenerator(String name)
        {
            foreach (Generator generator in m_generators)
            {
                // The comparison is an exact, case-sensitive string match against active
                // generators only.
                if (generator.getName().Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        /**
         * Returns the first generator with the name, or null.
         * */
        public static Generator getGenerator(String name)
        {
            Generator r_generator = null;
            foreach (Generator generator in m_generators)
            {
                if (generator.getName().Equals(name))
                {
                    r_generator = generator;
                    break;
                }
            }

            return r_generator;
        }

        /// <summary>
        /// Calls activate on matching inactive generators but leaves them in m_inactive; only
        /// update moves generators into the active list.
        /// </summary>
        public static void activateById(int id)
        {
            foreach (Generator generator in m_inactive)
            {
                MapThing mapThing = generator.getMapThing();
                if ((mapThing != null) && (mapThing.getID() == id))
                {
                    generator.activate();
                }
            }
        }

        public static void buildTick()
        {
            // Inactive generators get no build ticks, so their construction does not advance.
            foreach (Generator generator in m_generators)
            {
                generator.buildTick();
            }
        }
    }
}
