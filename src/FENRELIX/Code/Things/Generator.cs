/*
 * Runs a placeable structure that can produce money over time, act as a build plot holding a
 * plant, or serve as a goal structure that accepts goal pieces. The constructor sets up the
 * generator's data, life and animation, and starts a build countdown. For goal-spending structures
 * it also registers a persistent event that keeps the ready animation current. buildTick counts
 * the build down to the ready state, and isUseable refuses use until the generator has phased in,
 * the build is done and a goal deposit is allowed. onUsed pays money for the time since the last
 * use and opens the seed or upgrade screen on build plots. save writes an int then a long, and
 * load must read them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class Generator : Obstacle
    {
        /// <summary>
        /// Starts at the data's BuildTicks and only buildTick lowers it; the generator is not
        /// usable while it is above zero.
        /// </summary>
        public int BuildTicksRemaining { get; set; }
        /// <summary>
        /// Set only by onGoalPieceBanked, and only on build plots; canDepositGoalPiece treats an
        /// energized goal upgrade plot as blocking deposits.
        /// </summary>
        public bool Energized { get; private set; }
        /// <summary>
        /// Start of the elapsed time that onUsed turns into a money payout; reset on every use.
        /// </summary>
        public DateTime LastDateTimeUsed { get; set; }

        private GeneratorData m_generatorData = null;
        /// <summary>
        /// Stays false for map-spawned generators, which makes isPhasedIn return true at once.
        /// </summary>
        private bool m_placedByPlayer = false;

        public Generator(GeneratorData data, ObstacleData obstacleData, MapThing mapThing, Vector2 location, double angle, Map map)
        {
            init(location, data.m_thingData, mapThing, map);

            m_generatorData = new GeneratorData(data);

            // The obstacle data keeps its own fields, but its thing and life data are rebuilt from
            // the generator data, so the generator's values win over those in obstacleData.
            Data = new ObstacleData(obstacleData);
            Data.m_thingData = new ThingData(m_generatorData.m_thingData);
            Data.m_lifeData = new LifeData(m_generatorData.m_lifeData);

            ObscureFade = new TransitionHelper(1.0f, 1.0f, 0.01f);

            initLife(m_generatorData.m_lifeData);
            setupAnimation(m_generatorData.m_thingData);
            
            BuildTicksRemaining = m_generatorData.BuildTicks;

            // The player starts here only when this generator names a previous map and that map is
            // the one just left.
            if ((m_generatorData.SpawnFromPreviousMap != null) && (m_generatorData.SpawnFromPreviousMap == m_map.PreviousMapName))
            {
                World.PlayerStartLocation = getLocation();
            }

            setupEvents();

            ScriptManager.onSpawn(this);

            LastDateTimeUsed = DateTime.Now;
        }

        private void setupEvents()
        {
            // update based on goal piece status
            if ((m_thingData.Interaction != null) && (m_thingData.Interaction.SpendGoalPiece == true))
            {
                // updateGoalProgress is registered as a persistent event, with isDead passed as
                // its end condition.
                World.addPersistentGameEvent(updateGoalProgress, isDead);
            }
        }

        public void save(ISaveData saveData)
        {
            // The field order here is the on-disk layout that load reads back.
            saveData.saveInt(BuildTicksRemaining);
            saveData.saveLong(LastDateTimeUsed.ToFileTimeUtc());
        }

        public void load(ILoadData loadData)
        {
            BuildTicksRemaining = loadData.loadInt();
            LastDateTimeUsed = DateTime.FromFileTime(loadData.loadLong());
        }

        private bool isPlant() 
        {
            // A thing counts as a plant only when its interaction upgrades a weapon or a unit.
            if (m_thingData.Interaction == null) { return false; }
            if ((m_thingData.Interaction.UpgradeWeapon != null) || 
                (m_thingData.Interaction.UpgradeUnit != null)) 
            {
                return true;
            }
            return false;
        }

        public void onPlacedByPlayer()
        {
            m_placedByPlayer = true;

            if (m_generatorData.FallOnPlaced)
            {
                // A player-placed generator with FallOnPlaced starts 1000 units up with a downward
                // velocity, and physics runs as a persistent event until isAtRest holds, which
                // leads to onTouchdown.
                m_upwardVelocity = -2800.0f;
                m_zLocation = 1000.0f;
                World.addPersistentGameEvent(updatePhysics, isAtRest);
            }

            if (m_generatorData.PlacementFx != null)
            {
                AnimationManager.create(m_generatorData.PlacementFx, getLocation(), 0.0);
            }
        }

        /**
         * @{override}
         **/
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            // update life
            LifeStatus status = updateLife();
            // A dead generator returns at once and skips animation and physics for this update.
            if (status == LifeStatus.DEAD)
            {
                return status;
            }

            // update anim
            updateAnimation(ticksPerSecond);

            // update physics
            if (needsPhysicsUpdate())
            {
                updatePhysics(ticksPerSecond);
            }

            return LifeStatus.ALIVE;
        }

        private void updateGoalProgress()
        {
            // Both goal structure kinds follow the same rule. While the bank-piece animation is
            // showing, nothing changes. Otherwise the ready animation is set once a deposit is
            // allowed, and it is never set back here.
            if (m_generatorData.m_name == "GoalStructure")
            {
                if ((m_animation == null) || (m_animation.Data.m_name == "Monument_BankPiece"))
                {
                    // do not update
                    return;
                }

                if (canDepositGoalPiece() == true)
                {
                    setAnimation("Monument_Ready");
                }
            }
            else if (m_generatorData.m_name == "GoalStructure_Upgrade")
            {
                if ((m_animation == null) || (m_animation.Data.m_name == "Monument_Upgrade_BankPiece"))
                {
                    // do not update
                    return;
                }

                if (canDepositGoalPiece() == true)
                {
                    setAnimation("Monument_Upgrade_Ready");
                }
            }
        }

        /**
         * returns true if the generator was placed using the placement system, and can be destroyed and respawned.
         * */
        public bool isPhasedIn()
        {
            if (m_placedByPlayer == false) 
            { 
                // was spawned by map, so not possible to respawn
                return true; 
            }

            // A player-placed generator becomes usable only after PhaseInTime has passed since it
            // was created.
            if (World.isTimePast(m_createdTime + m_generatorData.PhaseInTime))
            {
                return true;
            }

            return false;
        }

        private bool canDepositGoalPiece()
        {
            if (m_thingData.Interaction.SpendGoalPiece == false)
            {
                return false;
            }

            // Without a goal piece on the player there is nothing to deposit.
            if (ProgressHelper.getGoalPiecesOnPlayer() == 0)
            {
                return false;
            }

            // Every generator is scanned, and a single goal upgrade plot that holds a living plant
            // or is energized blocks deposits at every goal structure.
            List<Generator> generators = GeneratorManager.getAll();
            foreach (Generator generator in generators)
            {
                if ((generator.Interaction != null) && 
                    (generator.Interaction.Data.BuildPlot == true) && 
                    (generator.Interaction.Data.PlotType == InteractData.BuildPlotType.GOAL_UPGRADE))
                {
                    if (((generator.Interaction.Plant != null) && 
                        (generator.Interaction.Plant.LifeStatus == LifeStatus.ALIVE)) ||
                        (generator.Energized == true))
                    {
                        // found a goal upgrade plot with a plant. you can not deposit at this goal.
                        return false;
                    }
                }
            }

            return true;
        }

        /**
         * @{override}
         **/
        public override Boolean isUseable()
        {
            // Checks run from phase-in, to deposit availability, to build progress, and only then
            // to the base obstacle rules.
            if (isPhasedIn() == false)
            {
                return false;
            }

            if ((m_thingData.Interaction != null) && (m_thingData.Interaction.SpendGoalPiece == true) && (canDepositGoalPiece() == false))
            {
                return false;
            }

            if (BuildTicksRemaining > 0)
            {
                return false;
            }

            return base.isUseable();
        }

        /**
         * @{override}
         **/
        public override void onUsed(Unit user)
        {
            if (m_generatorData.ResourcesPerTick > 0)
            {
                // The elapsed seconds are divided by TickInterval and truncated before
                // multiplying, for example 25 s with an interval of 10 and 3 per tick gives 2 × 3
                // = 6. The leftover 5 s is lost when LastDateTimeUsed is reset below.
                LootManager.dropMoneyValue((int)((DateTime.Now - LastDateTimeUsed).TotalSeconds / m_generatorData.TickInterval) * m_generatorData.ResourcesPerTick, getLocation(), null);
            }

            if (isBuildPlot())
            {
                // Without an available upgrade the seed inventory opens for this plot. Otherwise
                // the upgrade screen opens, but only when the plot's plant is itself a Generator.
                if (GeneratorManager.UpgradeAvailable == false)
                {
                    App.getScreenManager().AddScreen(new SeedInventoryScreen(App.getScreenManager(), Interaction));
                }
                else
                {
                    Generator plant = getPlant() as Generator;
                    if (plant != null)
                    {
                        App.getScreenManager().AddScreen(new StructureUpgrdeScreen(App.getScreenManager(), this, plant));
                    }
                }
            }
            
            // Reset after the payout so the next use counts only the time from now.
            LastDateTimeUsed = DateTime.Now;

            base.onUsed(user);
        }

        /**
         * @{override}
         **/
        public override void destroy()
        {
            base.destroy();

            // The death is recorded under this generator's name after the base destruction runs.
            ProgressManager.setFlag(ProgressManager.FlagSet.THINGS_DEAD, getName());
        }

        /**
         * @{override}
         **/
        public override void delete()
        {
            // Taken out of the manager's list, which canDepositGoalPiece scans, before the base
            // deletion.
            GeneratorManager.delete(this);
            base.delete();
        }

        /**
         * Gets the name of this Thing.
         * */
        public override String getName()
        {
            return m_generatorData.m_name;
        }

        /**
         * @{override}
         * returns true if the player directly controls this.
         * */
        public override Boolean isPlayerControlled() 
        {
            return true;
        }

        public GeneratorData getGeneratorData()
        {
            return m_generatorData;
        }

        /**
         * @{override}
         **/
        public override bool isLocationValid(Vector2 location)
        {
            // The candidate area is the texture's rectangle at that point, and any overlap with
            // existing loot rejects the location before the base checks run.
            Rectangle area = Functions.getRectangle(Functions.getPoint(location), getTexture());
            foreach (Loot loot in LootManager.getAll())
            {
                if (loot.getArea().Intersects(area))
                {
                    // do not spawn here
                    return false;
                }
            }

            return base.isLocationValid(location);
        }

        public void buildTick()
        {
            if (BuildTicksRemaining > 0)
            {
                // The decrement that reaches zero plays the ready animation, effect and sound;
                // every earlier decrement plays the build-tick effect and sound instead.
                BuildTicksRemaining--;

                if (BuildTicksRemaining == 0)
                {
                    setAnimation(m_generatorData.ReadyAnimation);

                    AnimationManager.create(m_generatorData.ReadyFx, this, 0.0);
                    AudioManager.PlayCue3D(m_generatorData.ReadyAudio, this);
                }
                else
                {
                    AnimationManager.create(m_generatorData.BuildTickFx, this, 0.0);
                    AudioManager.PlayCue3D(m_generatorData.BuildTickAudio, this);
                }
            }
        }

        /**
         * @{override}
         * */
        public override void onTouchdown(float fallSpeed)
        {
            base.onTouchdown(fallSpeed);
            
            // The touchdown effect plays at the landing spot, and the camera shakes to mark the
            // impact.
            AnimationManager.create(m_thingData.OnTouchdownFxAnim, getLocation(), 0.0);

            Camera.shake(600, 30, 0.25f, Math.PI / 2.0);
        }

        /**
         * @ {override}
         * */
        public override void runScriptAction(ScriptAction script)
        {
            ScriptAction.Action action = script.m_action;

            switch(action)
            {
                case ScriptAction.Action.PlantSeed:
                {
                    // PlantSeed uses only the first target name as the seed, and the action is
                    // still passed on to the base class afterwards.
                    Interaction.plant(script.TargetNames[0]);
                    break;
                }
            }

            base.runScriptAction(script);
        }

        public void onGoalPieceBanked()
        {
            if (isBuildPlot() == true)
            {
                Energized = true;
            }
        }

        /**
         * Check if this is a build plot
         * */
        public bool isBuildPlot()
        {
            if ((m_thingData.Interaction != null) && (m_thingData.Interaction.BuildPlot == true))
            {
                return true;
            }

            return false;
        }

        public void plant(string seedName)
        {
            Interaction.plant(seedName);
        }

        public void upgradePlant()
        {
            // Nothing happens when the plot is empty or its plant is not a Generator.
            Generator plant = getPlant() as Generator;
            if (plant == null) { return; }
            
            GeneratorData plantData = plant.getGeneratorData();

            // rank the plant, unless it is initial loading.
            if (World.getFrame() > 2)
            {
                ProgressManager.changeCounter(ProgressManager.CounterSet.STRUCTURE_RANKS, plant.getName(), 1);
            }

            // graphical upgrade, if necessary
            if (plantData.RankGraphics.Count > 0)
            {
                // The rank selects entries with a zero-based index, for example rank 2 uses index
                // 1. The plot gets the decal and the plant gets the graphic, while a rank beyond
                // the RankGraphics count leaves both as they are.
                int rank = ProgressManager.getCounterValue(ProgressManager.CounterSet.STRUCTURE_RANKS, plant.getName());
                if (rank <= plantData.RankGraphics.Count)
                {
                    setAnimation(plantData.RankPlotDecals[rank - 1]);

                    plant.setAnimation(plantData.RankGraphics[rank - 1]);
                }
            }

            // Scripts are notified even when the rank or graphics did not change.
            ScriptManager.onPlotUpgraded(this);
        }

        public Thing getPlant()
        {
            // Returns null when there is no interaction or no plant in it.
            if (Interaction != null)
            {
                return Interaction.Plant;
            }
            return null;
        }
    }
}
