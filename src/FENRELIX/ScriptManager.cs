using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    using Code.Combat;
    using Code.Helpers;
    using Code.Things;
    using Code.GUI;

    public static class ScriptManager
    {
        public class Timer
        {
            public float ElapsedTime { get; set; }
            public bool Running { get; set; }
            public bool Reverse { get; set; }

            public void update(float elapsedTime)
            {
                if (this.Running)
                {
                    if (this.Reverse)
                    {
                        this.ElapsedTime -= elapsedTime;
                    }
                    else
                    {
                        this.ElapsedTime += elapsedTime;
                    }
                }
            }
        }

        private static Dictionary<Script.Trigger, List<Script>> m_scripts = new Dictionary<Script.Trigger, List<Script>>(Script.TriggerEqualityComparer.Default);
        private static List<Script> s_toDelete = new List<Script>();

        private static Dictionary<String, Timer> m_timers = new Dictionary<string, Timer>();

        public static Unit WeaponHolder { get; private set; }

        public static void update(float elapsedSeconds)
        {
            cleanup();

            foreach(KeyValuePair<String, Timer> timer in m_timers)
            {
                timer.Value.update(elapsedSeconds);
            }
        }

        public static List<Script> getAllScripts()
        {
            var scripts = new List<Script>();

            foreach (var pair in m_scripts)
            {
                scripts.AddList(pair.Value);
            }

            return scripts;
        }

        public static List<ScriptAction> getScripts(ScriptAction.Action action)
        {
            var actions = new List<ScriptAction>();
            foreach(KeyValuePair<Script.Trigger, List<Script>> pair in m_scripts)
            {
                foreach(Script script in pair.Value)
                {
                    foreach(ScriptAction a in script.Actions)
                    {
                        if(a.m_action == action)
                        {
                            actions.Add(a);
                        }
                    }
                }
            }
            return actions;
        }

        public static void assignScripts(MapArea area)
        {
            //add OnEnter scripts
            List<Script> enterScripts;
            if(m_scripts.TryGetValue(Script.Trigger.OnEnter, out enterScripts))
            {
                foreach(Script script in enterScripts)
                {
                    if(script.isSource(area))
                    {
                        area.addScript(script);
                    }
                }
            }

            List<Script> groupScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnGroupEnter, out groupScripts))
            {
                foreach (Script script in groupScripts)
                {
                    if (script.isSource(area))
                    {
                        area.addScript(script);
                    }
                }
            }
        }

        public static void reset()
        {
            //clear input scripts
            m_scripts.Clear();

            m_timers.Clear();

            //clear progress flags
            ProgressManager.clearFlagSet(ProgressManager.FlagSet.LOCAL_SCRIPTS);

            //clear progress counters
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.LOCAL_SCRIPTS);

            var holderData = GameDataManager.getUnitData("1_PlayerTargeter");
            if(WeaponHolder != null)
            {
                UnitManager.unregisterUnit(WeaponHolder);
                WeaponHolder.Dispose();
            }
            WeaponHolder = new Unit();
            WeaponHolder.init(holderData, Vector2.Zero, UnitManager.getNextId(), World.getMap());
            UnitManager.registerUnit(WeaponHolder);
        }

        public static void remove(Script script)
        {
            s_toDelete.Add(script);
        }

        private static void cleanup()
        {
            foreach(Script script in s_toDelete)
            {
                List<Script> listToRemoveFrom;
                if (m_scripts.TryGetValue(script.m_trigger, out listToRemoveFrom))
                {
                    listToRemoveFrom.Remove(script);
                }
            }
            s_toDelete.Clear();
        }

        public static void onLoad(Map map)
        {
            List<Script> loadScripts;
            if(m_scripts.TryGetValue(Script.Trigger.OnLoad, out loadScripts))
            {
                foreach(Script script in loadScripts)
                {
                    script.onLoad(map);
                }
            }
        }

        public static void onAreaEntered(MapArea area, Thing thing)
        {
            //run OnEnter scripts
            List<Script> enterScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnEnter, out enterScripts))
            {
                foreach (Script script in enterScripts)
                {
                    script.onAreaEntered(area, thing);
                }
            }

            List<Script> groupScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnGroupEnter, out groupScripts))
            {
                foreach (Script script in groupScripts)
                {
                    script.onAreaEntered(area, thing);
                }
            }
        }

        public static void onSpawn(Thing thing)
        {
            List<Script> spawnScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnSpawn, out spawnScripts))
            {
                foreach (Script script in spawnScripts)
                {
                    script.onSpawn(thing);
                }
            }
        }

        public static void onPlotUpgraded(Thing thing)
        {
            List<Script> plotScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnPlotUpgraded, out plotScripts))
            {
                foreach (Script script in plotScripts)
                {
                    script.onPlotUpgraded(thing);
                }
            }
        }

        public static void onHit(LivingThing thing, Weapon source)
        {
            List<Script> hitScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnHit, out hitScripts))
            {
                foreach (Script script in hitScripts)
                {
                    script.onHit(thing, source);
                }
            }
        }

        public static void onDamaged(LivingThing thing)
        {
            List<Script> damagedScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnDamaged, out damagedScripts))
            {
                foreach (Script script in damagedScripts)
                {
                    script.onDamaged(thing);
                }
            }
        }

        public static void onHealed(LivingThing thing)
        {
            List<Script> healedScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnHealed, out healedScripts))
            {
                foreach (Script script in healedScripts)
                {
                    script.onHealed(thing);
                }
            }
        }

        public static void onFall(LivingThing thing)
        {
            List<Script> fallScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnFall, out fallScripts))
            {
                foreach (Script script in fallScripts)
                {
                    script.onFall(thing);
                }
            }
        }

        public static void onTouchdown(Thing thing)
        {
            List<Script> touchdownScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnTouchdown, out touchdownScripts))
            {
                foreach (Script script in touchdownScripts)
                {
                    script.onTouchdown(thing);
                }
            }
        }

        public static void onDeath(Thing thing, Weapon lastDamageSource)
        {
            List<Script> destroyScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnDestroy, out destroyScripts))
            {
                foreach (Script script in destroyScripts)
                {
                    script.onDeath(thing, lastDamageSource);
                }
            }

            List<Script> destroyAnyScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnDestroyAny, out destroyAnyScripts))
            {
                foreach (Script script in destroyAnyScripts)
                {
                    script.onDeath(thing, lastDamageSource);
                }
            }
        }

        public static void onPlayerDeath(Weapon lastDamageSource)
        {
            List<Script> deathScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnPlayerDeath, out deathScripts))
            {
                foreach (Script script in deathScripts)
                {
                    script.onPlayerDeath(lastDamageSource);
                }
            }
        }

        public static void onPlayerLifeLost(Weapon lastDamageSource)
        {
            List<Script> deathScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnPlayerLifeLost, out deathScripts))
            {
                foreach (Script script in deathScripts)
                {
                    script.onPlayerLifeLost(lastDamageSource);
                }
            }
        }

        public static void onUsed(Thing thing)
        {
            List<Script> usedScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnUsed, out usedScripts))
            {
                foreach (Script script in usedScripts)
                {
                    script.onUsed(thing);
                }
            }
        }

        public static void onConversationStart(ConversationData data)
        {
            List<Script> startedScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnConversationStart, out startedScripts))
            {
                foreach (Script script in startedScripts)
                {
                    script.onConversationStart(data);
                }
            }
        }

        public static void onNoConversations(String name)
        {
            List<Script> endScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnNoConversations, out endScripts))
            {
                foreach (Script script in endScripts)
                {
                    script.onNoConversations(name);
                }
            }
        }

        public static void onWeaponUnlocked(String name)
        {
            List<Script> unlockScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnWeaponUnlocked, out unlockScripts))
            {
                foreach (Script script in unlockScripts)
                {
                    script.onWeaponUnlocked(name);
                }
            }
        }

        public static void onUpgradeUnlocked(String name)
        {
            List<Script> unlockScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnUpgradeUnlocked, out unlockScripts))
            {
                foreach (Script script in unlockScripts)
                {
                    script.onUpgradeUnlocked(name);
                }
            }
        }

        public static void onWeaponEquipped(String name)
        {
            List<Script> equipScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnWeaponEquipped, out equipScripts))
            {
                foreach (Script script in equipScripts)
                {
                    script.onWeaponEquipped(name);
                }
            }
        }

        public static void onWeaponUnequipped(String name)
        {
            List<Script> equipScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnWeaponUnequipped, out equipScripts))
            {
                foreach (Script script in equipScripts)
                {
                    script.onWeaponUnequipped(name);
                }
            }
        }

        public static void onWeaponFired(String name)
        {
            List<Script> fireScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnWeaponFired, out fireScripts))
            {
                foreach (Script script in fireScripts)
                {
                    script.onWeaponFired(name);
                }
            }
        }

        public static void onPerfectChargeShot(String name)
        {
            List<Script> perfectScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnPerfectChargeShot, out perfectScripts))
            {
                foreach (Script script in perfectScripts)
                {
                    script.onPerfectChargeShot(name);
                }
            }
        }

        public static void onProjectileReflect(Thing blocker)
        {
            List<Script> blockScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnProjectileReflect, out blockScripts))
            {
                foreach (Script script in blockScripts)
                {
                    script.onProjectileReflect(blocker);
                }
            }
        }

        public static void onProjectileCounter(Thing blocker)
        {
            List<Script> counterScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnProjectileCounter, out counterScripts))
            {
                foreach (Script script in counterScripts)
                {
                    script.onProjectileCounter(blocker);
                }
            }
        }

        public static void onOutOfAmmo(String name)
        {
            List<Script> outOfAmmoScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnOutOfAmmo, out outOfAmmoScripts))
            {
                foreach (Script script in outOfAmmoScripts)
                {
                    script.onOutOfAmmo(name);
                }
            }
        }

        public static void onWaveComplete(int waveNum)
        {
            List<Script> completeScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnWaveComplete, out completeScripts))
            {
                foreach (Script script in completeScripts)
                {
                    script.onWaveComplete(waveNum);
                }
            }
        }

        public static void setRandomFlagTrue(List<String> names)
        {
            var index = RandomMath.RandomInt(names.Count);
            var name = names[index];
            ProgressManager.setFlag(ProgressManager.FlagSet.LOCAL_SCRIPTS, name);
        }

        public static void parseScripts(List<String> lines)
        {
            Script script = null;
            var parsingActions = false;
            foreach (String line in lines)
            {
#if DEBUG
                Console.WriteLine(line);
#endif
                if (line.StartsWithIgnoreWhitespace("{"))
                {
                    parsingActions = true;
                }
                else if (line.StartsWithIgnoreWhitespace("}"))
                {
                    parsingActions = false;
                }
                else if (parsingActions)
                {
                    var action = new ScriptAction(line, script);
                    action.parse(line);
                    if (action.isValid())
                    {
                        script.addAction(action);
                    }
                }
                else
                {
                    script = parseScript(line);
                    //don't attach old script triggers
                    if (script.isValid() && !ProgressManager.hasFlag(ProgressManager.FlagSet.SCRIPTS_FIRED, script.getSaveFlagName()))
                    {
                        if (!World.IN_EDITOR)
                        {
                            script.startUpdates();
                        }
                        List<Script> scripts;
                        if (m_scripts.TryGetValue(script.m_trigger, out scripts))
                        {
                            scripts.Add(script);
                        }
                        else
                        {
                            scripts = new List<Script>();
                            scripts.Add(script);
                            m_scripts.Add(script.m_trigger, scripts);
                        }
                    }
                }
            }
        }

        public static Script parseScript(String line)
        {
            return new Script(line);
        }

        public static void checkFlag(string name)
        {
            checkFlag(ProgressManager.FlagSet.LOCAL_SCRIPTS, name);
            checkFlag(ProgressManager.FlagSet.GLOBAL_SCRIPTS, name);
        }

        public static void checkFlag(ProgressManager.FlagSet set, string name)
        {
            if (ProgressManager.hasFlag(set, name))
            {
                List<Script> flagScripts;
                if (m_scripts.TryGetValue(Script.Trigger.OnFlagTrue, out flagScripts))
                {
                    foreach (Script script in flagScripts)
                    {
                        script.onFlagSetTrue(set, name);
                    }
                }
            }

        }

        public static void onFlagFalse(ProgressManager.FlagSet set, string name)
        {
            List<Script> flagScripts;
            if (m_scripts.TryGetValue(Script.Trigger.OnFlagFalse, out flagScripts))
            {
                foreach (Script script in flagScripts)
                {
                    script.onFlagSetFalse(set, name);
                }
            }
        }

        public static void checkCounter(string name)
        {
            checkCounter(ProgressManager.CounterSet.LOCAL_SCRIPTS, name);
            checkCounter(ProgressManager.CounterSet.GLOBAL_SCRIPTS, name);
        }

        public static void checkCounter(ProgressManager.CounterSet set, string name)
        {
            if (ProgressManager.hasCounter(set, name))
            {
                var value = ProgressManager.getCounterValue(set, name);
                List<Script> counterScripts;
                if (m_scripts.TryGetValue(Script.Trigger.OnCounter, out counterScripts))
                {
                    foreach (Script script in counterScripts)
                    {
                        script.onCounterChanged(set, name, value);
                    }
                }
            }
        }
            
        public static void startTimer(String name)
        {
            Timer timer;
            if(m_timers.TryGetValue(name, out timer))
            {
                timer.Running = true;
            }
            else
            {
                timer = new Timer();
                timer.Running = true;
                m_timers.Add(name, timer);
            }
           
        }

        public static void startTimerReverse(String name)
        {
            Timer timer;
            if (m_timers.TryGetValue(name, out timer))
            {
                timer.Running = true;
                timer.Reverse = true;
            }
            else
            {
                timer = new Timer();
                timer.Running = true;
                timer.Reverse = true;
                m_timers.Add(name, timer);
            }
        }

        public static void stopTimer(String name)
        {
            Timer timer;
            if(m_timers.TryGetValue(name, out timer))
            {
                timer.Running = false;
            }
        }

        public static void setTimer(String name, int value)
        {
            Timer timer;
            if (m_timers.TryGetValue(name, out timer))
            {
                timer.ElapsedTime = value;
            }
            else
            {
                timer = new Timer();
                timer.ElapsedTime = value;
                m_timers.Add(name, timer);
            }
        }

        public static float getTimerValue(String name)
        {
            Timer timer;
            if (m_timers.TryGetValue(name, out timer))
            {
                return timer.ElapsedTime;
            }
            else
            {
                return 0;
            }
        }

        public static void debugDraw(SpriteBatch spriteBatch)
        {
            //draw all progress counters
            using (PooledStringBuilder builder = PooledStringBuilder.create())
            {
                var stringDrawable = DrawManager.getStringDrawable();
                stringDrawable.Font = AssetManager.getFont(Fonts.DEBUG);
                stringDrawable.Color = Color.White;
                stringDrawable.Outline = true;
                stringDrawable.OutlineColor = Color.Black;
                stringDrawable.Location = new Vector2(50, 50);
                stringDrawable.Text = builder.Text;

                var initialY = stringDrawable.Location.Y;
                builder.Text.Assign("Counters:");
                DrawManager.DrawString(spriteBatch, stringDrawable);
                stringDrawable.Location.Y += 25;

                var localCounters = ProgressManager.getCounterSet(ProgressManager.CounterSet.LOCAL_SCRIPTS);
                if (localCounters != null)
                {
                    foreach (var pair in localCounters)
                    {
                        stringDrawable.Text.Assign(pair.Key);
                        stringDrawable.Text.Append(" = ");
                        stringDrawable.Text.Concat(pair.Value.Value);
                        DrawManager.DrawString(spriteBatch, stringDrawable);

                        //for next iteration
                        stringDrawable.Location.Y += 25;
                    }
                }

                //draw global counters
                stringDrawable.Location.Y = initialY;
                stringDrawable.Location.X += 350;
                builder.Text.Assign("Global Counters:");
                DrawManager.DrawString(spriteBatch, stringDrawable);
                stringDrawable.Location.Y += 25;
                var globalCounters = ProgressManager.getCounterSet(ProgressManager.CounterSet.GLOBAL_SCRIPTS);
                if (globalCounters != null)
                {
                    foreach (var pair in globalCounters)
                    {
                        stringDrawable.Text.Assign(pair.Key);
                        stringDrawable.Text.Append(" = ");
                        stringDrawable.Text.Concat(pair.Value.Value);
                        DrawManager.DrawString(spriteBatch, stringDrawable);

                        //for next iteration
                        stringDrawable.Location.Y += 25;
                    }
                }

                //draw flags
                stringDrawable.Location.Y = initialY;
                stringDrawable.Location.X += 350;
                builder.Text.Assign("True Flags:");
                DrawManager.DrawString(spriteBatch, stringDrawable);
                stringDrawable.Location.Y += 25;

                var localFlags = ProgressManager.getFlagSet(ProgressManager.FlagSet.LOCAL_SCRIPTS);
                if (localFlags != null)
                {
                    foreach (var flag in localFlags)
                    {
                        stringDrawable.Text.Assign(flag);
                        DrawManager.DrawString(spriteBatch, stringDrawable);

                        //for next iteration
                        stringDrawable.Location.Y += 25;
                    }
                }

                //draw global flags
                stringDrawable.Location.Y = initialY;
                stringDrawable.Location.X += 350;
                builder.Text.Assign("Global True Flags:");
                DrawManager.DrawString(spriteBatch, stringDrawable);
                stringDrawable.Location.Y += 25;

                var globalFlags = ProgressManager.getFlagSet(ProgressManager.FlagSet.GLOBAL_SCRIPTS);
                if (globalFlags != null)
                {
                    foreach (var flag in globalFlags)
                    {
                        stringDrawable.Text.Assign(flag);
                        DrawManager.DrawString(spriteBatch, stringDrawable);

                        //for next iteration
                        stringDrawable.Location.Y += 25;
                    }
                }

                //print timers
                stringDrawable.Location.Y = initialY;
                stringDrawable.Location.X += 350;
                builder.Text.Assign("Timers:");
                DrawManager.DrawString(spriteBatch, stringDrawable);
                stringDrawable.Location.Y += 25;
                foreach(var pair in m_timers)
                {
                    var timer = pair.Value;
                    stringDrawable.Text.Assign(pair.Key);
                    stringDrawable.Text.Append(" = ");
                    stringDrawable.Text.Concat(timer.ElapsedTime);
                    DrawManager.DrawString(spriteBatch, stringDrawable);

                    //for next iteration
                    stringDrawable.Location.Y += 25;
                }
            }
        }
    }
}
