/*
 * Holds the shared registry of performance timers and turns their numbers into per-frame
 * bookkeeping and reports. Each named static PerfTimer starts inactive. Timers holds only those
 * whose Active has been set to true, plus any created by start, and every pass below walks that
 * list. endFrame must run once per frame after that frame's timing so each timer can store its
 * frame total. resetTimers clears totals and sets StartFrame, the base for the averages. The text
 * reports show each timer as a share of MasterGameTimer, and Draw overlays the rolling averages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX
{
    public static class PerfTimerManager
    {
        /// <summary>
        /// Frame number set by resetTimers. Until the first reset it is 0, so averages are counted
        /// from World frame 0.
        /// </summary>
        public static int StartFrame { get; set; }

        /// <summary>
        /// Must stay above the timer fields: static initializers run in textual order, and each
        /// PerfTimer constructor touches this list.
        /// </summary>
        public static List<PerfTimer> Timers = new List<PerfTimer>();
        /// <summary>
        /// Reference point for every percentage in the reports and the source of the shared
        /// worst-frame flag in endFrame.
        /// </summary>
        public static PerfTimer MasterGameTimer = new PerfTimer("MasterGameTimer");

        public static PerfTimer GameLogicTimer = new PerfTimer("GameLogicTimer");
        public static PerfTimer ThingManagers = new PerfTimer("ThingManagers");
        public static PerfTimer ThingManager = new PerfTimer("ThingManager");
        public static PerfTimer PlayerUpdateTimer = new PerfTimer("PlayerUpdateTimer");
        public static PerfTimer UnitManager = new PerfTimer("UnitManager");
        public static PerfTimer LootManager = new PerfTimer("LootManager");
        public static PerfTimer ObstacleUpdateTimer = new PerfTimer("ObstacleUpdateTimer");
        public static PerfTimer ProjectileUpdateTimer = new PerfTimer("ProjectileUpdateTimer");
        public static PerfTimer AnimationUpdateTimer = new PerfTimer("AnimationUpdateTimer");
        public static PerfTimer MapUpdateTimer = new PerfTimer("MapUpdateTimer");
        public static PerfTimer RainComponent = new PerfTimer("RainComponent");
        public static PerfTimer SpawnTimer = new PerfTimer("SpawnTimer");
        public static PerfTimer SpawnThingTimer = new PerfTimer("SpawnThingTimer");
        public static PerfTimer FindValidLocation = new PerfTimer("FindValidLocation");
        public static PerfTimer ScriptManager = new PerfTimer("ScriptManager");
        public static PerfTimer GameEvents = new PerfTimer("GameEvents");
        public static PerfTimer InactiveUpdateTimer = new PerfTimer("InactiveUpdateTimer");
        public static PerfTimer QuestManager = new PerfTimer("QuestManager");
        public static PerfTimer UnitUpdate = new PerfTimer("UnitUpdate");
        public static PerfTimer UnitMovement = new PerfTimer("UnitMovement");
        public static PerfTimer CanMakeTurn = new PerfTimer("CanMakeTurn");
        public static PerfTimer UnitAnimation = new PerfTimer("UnitAnimation");
        public static PerfTimer WeaponArsenal = new PerfTimer("WeaponArsenal");
        public static PerfTimer GetWeapon = new PerfTimer("GetWeapon");
        public static PerfTimer UnitAI = new PerfTimer("UnitAI");
        public static PerfTimer TargetAI = new PerfTimer("TargetAI");
        public static PerfTimer MoveAI = new PerfTimer("MoveAI");
        public static PerfTimer AttackAI = new PerfTimer("AttackAI");
        public static PerfTimer ValidateTarget = new PerfTimer("ValidateTarget");
        public static PerfTimer FindTarget = new PerfTimer("FindTarget");
        public static PerfTimer FindPath = new PerfTimer("FindPath");
        public static PerfTimer ShouldMove = new PerfTimer("ShouldMove");
        public static PerfTimer ChangeTargetAI = new PerfTimer("ChangeTargetAI");
        public static PerfTimer ForceValidLocation = new PerfTimer("ForceValidLocation");
        public static PerfTimer ApplyShift = new PerfTimer("ApplyShift");
        public static PerfTimer CalcDestination = new PerfTimer("CalcDestination");
        public static PerfTimer UnitObstacleCollision = new PerfTimer("UnitObstacleCollision");
        public static PerfTimer UnitUnitCollision = new PerfTimer("UnitUnitCollision");
        public static PerfTimer Pathfinder = new PerfTimer("Pathfinder");
        public static PerfTimer IsInClosed = new PerfTimer("IsInClosed");
        public static PerfTimer DestinationValid = new PerfTimer("DestinationValid");
        public static PerfTimer Collision = new PerfTimer("Collision");
        public static PerfTimer UnitCollision = new PerfTimer("UnitCollision");
        public static PerfTimer ObstacleCollision = new PerfTimer("ObstacleCollision");
        public static PerfTimer GeneratorCollision = new PerfTimer("GeneratorCollision");
        public static PerfTimer LineOfSight = new PerfTimer("LineOfSight");
        public static PerfTimer LineOfMovement = new PerfTimer("LineOfMovement");
        public static PerfTimer MapAreaCheck = new PerfTimer("MapAreaCheck");
        public static PerfTimer GameGraphicTimer = new PerfTimer("GameGraphicTimer");
        public static PerfTimer TerrainDraw = new PerfTimer("TerrainDraw");
        public static PerfTimer ThingDrawTimer = new PerfTimer("ThingDrawTimer");
        public static PerfTimer DrawTiles = new PerfTimer("DrawTiles");
        public static PerfTimer Bloom = new PerfTimer("Bloom");
        public static PerfTimer AnimDrawTimer = new PerfTimer("AnimDrawTimer");
        public static PerfTimer GatherThings = new PerfTimer("GatherThings");
        public static PerfTimer UnitGather = new PerfTimer("UnitGatherThings");
        public static PerfTimer BgFlyer = new PerfTimer("BgFlyer");
        public static PerfTimer FgFlyer = new PerfTimer("FgFlyer");
        public static PerfTimer BgDecalGather = new PerfTimer("BgDecalGather");
        public static PerfTimer VfxGather = new PerfTimer("VfxGather");
        public static PerfTimer DecalDraw = new PerfTimer("DecalDraw");
        public static PerfTimer GroundDraw = new PerfTimer("GroundDraw");
        public static PerfTimer BackdropDraw = new PerfTimer("BackdropDraw");
        public static PerfTimer LightDraw = new PerfTimer("LightDraw");
        public static PerfTimer FlyingDraw = new PerfTimer("FlyingDraw");
        public static PerfTimer OverlayDraw = new PerfTimer("OverlayDraw");
        public static PerfTimer TextureLoadTimer = new PerfTimer("TextureLoadTimer");
        public static PerfTimer GUITimer = new PerfTimer("GUITimer");
        public static PerfTimer HelpTextTimer = new PerfTimer("HelpTextTimer");

        public static PerfTimer Audio = new PerfTimer("Audio");
        public static PerfTimer AudioEngine = new PerfTimer("AudioEngine");
        public static PerfTimer GamerServices = new PerfTimer("GamerServices");
        public static PerfTimer LoadTimer = new PerfTimer("LoadTimer");
        public static PerfTimer WobbleTimer = new PerfTimer("WobbleTime");
        public static PerfTimer AudioPrePlay = new PerfTimer("AudioPrePlay");
        static PerfTimerManager()
        {
            // Only GamerServices is activated here; the other timers join Timers only when their
            // Active is set to true.
            GamerServices.Active = true;
        }

        /// <summary>
        /// Compiled only under DEBUG. An unknown name gets a new timer placed straight into Timers,
        /// and its Active stays false.
        /// </summary>
        [Conditional("DEBUG")]
        public static void start(string timerName)
        {
            PerfTimer perfTimer = getTimer(timerName);
            if (perfTimer == null)
            {
                perfTimer = new PerfTimer(timerName);
                Timers.Add(perfTimer);
            }
        }

        [Conditional("DEBUG")]
        public static void end(string timerName)
        {
            PerfTimer perfTimer = getTimer(timerName);
        }

        [Conditional("PERFTIMER")]
        public static void resetTimers()
        {
            foreach (PerfTimer timer in Timers)
            {
                timer.reset();
            }
            StartFrame = World.getFrame();
        }

        public static int getNumFrames()
        {
            // Example: at frame 600 with StartFrame 480, averages divide by 120.
            return (World.getFrame() - StartFrame);
        }

        public static void endFrame()
        {
            // Read once before the loop. If MasterGameTimer is listed, it zeroes its own frame
            // time inside the loop, and a later read would never report a new worst.
            bool isMaster = MasterGameTimer.isWorst();
            foreach (PerfTimer timer in Timers)
            {
                timer.endFrame(isMaster);
            }
            // The pathfinder gets the same flag, so the worst frame is decided once for both.
            FENRELIX.Code.Things.Units.AI.Pathfinder.endFrame(isMaster);            
        }

        /// <summary>
        /// Returns the report as lines instead of writing it. Each column is left-padded to 24
        /// characters, so a longer value pushes the later columns right.
        /// </summary>
        public static List<string> displayTimerAverages()
        {
            List<string> output = new List<string>();
            string line;
            string name;
            string percent;
            string time;
            string numCalls;

            name = "Name";
            name = name.PadRight(24);

            percent = "Percent";
            percent = percent.PadRight(24);
            
            time = "Time";
            time = time.PadRight(24);

            numCalls = "Num Calls";
            numCalls = numCalls.PadRight(24);

            // The same header row is reused for the Worst table.
            line = name + percent + time + numCalls;
            output.Add("Average:");
            output.Add("");
            output.Add(line);

            // Every row is divided by the master's average, so the master itself, if listed, shows
            // 100%.
            float totalAverageTime = (float)MasterGameTimer.getAverageTime();
            foreach (PerfTimer timer in Timers)
            {
                // Whole percents, truncated: 1,234 µs against a 5,000 µs master gives 0.2468 ×
                // 10000 = 2468, then 2468 / 100 = 24.
                int p = (int)((float)timer.getAverageTime() / totalAverageTime * 10000) / 100;
                // Rows under 1% are left out here, unlike the file output.
                if (p > 00)
                {
                    name = timer.getName();
                    name = name.PadRight(24);
                    percent = p.ToString() + "%";
                    percent = percent.PadRight(24);
                    // Time is average microseconds per frame, cut to an integer. Calls are average
                    // calls per frame, also truncated, so 0.6 calls shows as 0.
                    time = ((int)timer.getAverageTime()).ToString();
                    time = time.PadRight(24);
                    numCalls = ((int)timer.getAverageNumCalls()).ToString();
                    numCalls = numCalls.PadRight(24);
                    output.Add(name + percent + time + numCalls);
                }
            }

            output.Add("");
            output.Add("Worst:");
            output.Add("");
            output.Add(line);

            // Worst values are the microsecond totals each timer recorded in the frame where the
            // master peaked, counting only frames after the first 60.
            float totalWorstTime = MasterGameTimer.getWorstTime();
            foreach (PerfTimer timer in Timers)
            {
                // The long worst time is divided by a float, giving the same truncated
                // whole-percent scale as above.
                int p = (int)(timer.getWorstTime() / totalWorstTime * 10000) / 100;
                if (p > 0)
                {
                    name = timer.getName();
                    name = name.PadRight(24);
                    percent = p.ToString() + "%";
                    percent = percent.PadRight(24);
                    time = timer.getWorstTime().ToString();
                    time = time.PadRight(24);
                    numCalls = timer.getWorstNumCalls().ToString();
                    numCalls = numCalls.PadRight(24);
                    output.Add(name + percent + time + numCalls);
                }
            }

            return output;
        }

        [Conditional("PERFTIMER")]
        public static void Draw(SpriteBatch spriteBatch)
        {
            // Immediate sort mode draws each string as it is submitted, in list order.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            
            DrawManager.StringDrawable sd = DrawManager.getStringDrawable();

            using (PooledStringBuilder sb = PooledStringBuilder.create())
            {
                SpriteFont font = AssetManager.getFont(Fonts.DEBUG);
                Vector2 pos = GUIConstants.SCREEN_UL_CORNER;

                sd.Color = Microsoft.Xna.Framework.Color.Cyan;
                sd.Font = font;
                // The drawable is bound once to the pooled builder. Each row clears and refills
                // that same builder before DrawString, so the drawable always shows the current
                // row.
                sd.Text = sb.Text;
                sd.Outline = true;
                sd.OutlineColor = Microsoft.Xna.Framework.Color.Black;

                foreach (PerfTimer timer in Timers)
                {
                    // Timers created by start(name) stay inactive and are skipped here.
                    if (timer.Active)
                    {
                        // Y advances before drawing, so the first row sits one line below
                        // SCREEN_UL_CORNER.
                        pos.Y += font.LineSpacing;
                        sb.Text.Length = 0;
                        sb.Text.Append(timer.getName());
                        sb.Text.Append(": ");
                        // The window average is in microseconds, so dividing by 1000 shows
                        // milliseconds; 16,667 µs reads as about 16.67.
                        sb.Text.Concat((float)timer.getWindowAverageTime()/1000.0f, 2);
                        sd.Location = pos;
                        DrawManager.DrawString(spriteBatch, sd);
                    }
                }
            }

            spriteBatch.End();
        }

        [Conditional("PERFTIMER")]
        public static void outputTimerAverages()
        {
            // A StreamWriter built from a path alone overwrites any existing file. The path is
            // relative to the current working directory.
            TextWriter file = new StreamWriter("PerfTimersOutput.txt");
            string name;
            string percent;
            string time;
            string numCalls;
            string line;
            name = "Name";
            name = name.PadRight(24);

            percent = "Percent";
            percent = percent.PadRight(24);

            time = "Time";
            time = time.PadRight(24);

            numCalls = "Num Calls";
            numCalls = numCalls.PadRight(24);

            line = name + percent + time + numCalls;
            file.WriteLine("Average:");
            file.WriteLine();
            file.WriteLine(line);

            float totalAverageTime = (float)MasterGameTimer.getAverageTime();
            // Unlike displayTimerAverages, every listed timer is written here, including those
            // under 1%.
            foreach (PerfTimer timer in Timers)
            {
                int p = (int)((float)timer.getAverageTime() / totalAverageTime * 10000) / 100;
                name = timer.getName();
                name = name.PadRight(24);
                percent = p.ToString() + "%";
                percent = percent.PadRight(24);
                time = ((int)timer.getAverageTime()).ToString();
                time = time.PadRight(24);
                numCalls = ((int)timer.getAverageNumCalls()).ToString();
                numCalls = numCalls.PadRight(24);
                file.WriteLine(name + percent + time + numCalls);
            }

            file.WriteLine();
            file.WriteLine("Worst:");
            file.WriteLine();
            file.WriteLine(line);

            // Same whole-percent scale against the master's worst frame.
            float totalWorstTime = MasterGameTimer.getWorstTime();
            foreach (PerfTimer timer in Timers)
            {
                int p = (int)(timer.getWorstTime() / totalWorstTime * 10000) / 100;
                name = timer.getName();
                name = name.PadRight(24);
                percent = p.ToString() + "%";
                percent = percent.PadRight(24);
                time = timer.getWorstTime().ToString();
                time = time.PadRight(24);
                numCalls = timer.getWorstNumCalls().ToString();
                numCalls = numCalls.PadRight(24);
                file.WriteLine(name + percent + time + numCalls);
            }
            // Close flushes the buffered text to disk.
            file.Close();
        }

        /// <summary>
        /// Linear, case-sensitive ordinal search over Timers only. It returns the first match, so a
        /// later duplicate name is never found. It returns null when no listed timer has the name,
        /// which includes inactive static timers.
        /// </summary>
        public static PerfTimer getTimer(string name)
        {
            foreach (PerfTimer timer in Timers)
            {
                if (timer.getName().Equals(name))
                {
                    return timer;
                }
            }
            return null;
        }
    }
}
