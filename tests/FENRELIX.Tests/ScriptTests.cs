using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Xunit;

namespace FENRELIX.Tests
{
    [Collection("Graphics")]
    public class ScriptTests
    {
        /// <summary>
        /// ProgressManager is used through static calls, so its flags outlive each test; every test
        /// here works in the LOCAL_SCRIPTS set only.
        /// </summary>
        private const ProgressManager.FlagSet LOCAL = ProgressManager.FlagSet.LOCAL_SCRIPTS;

        private readonly GraphicsFixture m_graphics;

        public ScriptTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
            // Clearing the local flags and counters in the constructor gives each test a start
            // with none set, whatever an earlier test in the collection left behind.
            ProgressManager.clearFlagSet(LOCAL);
            ProgressManager.clearCounterSet(ProgressManager.CounterSet.LOCAL_SCRIPTS);
        }

        // ScriptManager.parseScripts turns a map's script lines into Scripts, but it names each one after
        // World's map, which only exists once App has made World; so the lines go through the same steps here.
        private static Script parse(string trigger, params string[] actions)
        {
            Script script = ScriptManager.parseScript(trigger);
            foreach (string line in actions)
            {
                ScriptAction action = new ScriptAction(line, script);
                action.parse(line);
                // A line the parser rejects fails here, not later as a flag that was never set.
                Assert.True(action.isValid());
                script.addAction(action);
            }
            script.startUpdates();
            return script;
        }

        // World.update moves World's clock each frame, but it can't run without App: the test sets the clock.
        private static void setWorldTime(float seconds)
        {
            // m_elapsedTime is a private static field, so the target is null; if it is renamed,
            // GetField returns null and this throws only at run time.
            typeof(World).GetField("m_elapsedTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, seconds);
        }

        // Job: a map script runs its actions when its trigger fires for one of its sources, as many times as its
        // FireCount allows (Script and ScriptAction over ProgressManager's flags; counters would need App's clock).
        [Fact]
        public void ScriptRunsItsActionsWhenItsTriggerFires()
        {
            Script script = parse("OnFlagTrue BridgeLowered ; FireCount = 2", "SetFlagTrue BridgeOpen", "SetFlagFalse BridgeRaised");
            // BridgeRaised is set first so the test can see SetFlagFalse clear it.
            ProgressManager.setFlag(LOCAL, "BridgeRaised");

            // A flag that is not the trigger's source must not run the actions.
            script.onFlagSetTrue(LOCAL, "Rain");
            Assert.False(ProgressManager.hasFlag(LOCAL, "BridgeOpen"));
            for (int fired = 1; fired <= 3; fired++)
            {
                // BridgeOpen is removed each round, so a flag seen after round 3 could only come
                // from a third firing; with FireCount = 2, rounds 1 and 2 set it and round 3
                // doesn't.
                ProgressManager.removeFlag(LOCAL, "BridgeOpen");
                script.onFlagSetTrue(LOCAL, "BridgeLowered");
                Assert.Equal(fired <= 2, ProgressManager.hasFlag(LOCAL, "BridgeOpen"));
                Assert.False(ProgressManager.hasFlag(LOCAL, "BridgeRaised"));
            }
        }

        // Rule: an action written on the trigger line may carry the script's options; a RequiredFlag holds the
        // script back until that flag is set. Lines that are no trigger (comments, unknown names) are no scripts.
        [Fact]
        public void RequiredFlagHoldsScriptBackAndNonTriggerLinesAreInvalid()
        {
            Script script = parse("OnFlagTrue Alarm SetFlagTrue GuardsCalled ; RequiredFlag = GateClosed");

            script.onFlagSetTrue(LOCAL, "Alarm");
            Assert.False(ProgressManager.hasFlag(LOCAL, "GuardsCalled"));
            ProgressManager.setFlag(LOCAL, "GateClosed");
            script.onFlagSetTrue(LOCAL, "Alarm");
            Assert.True(ProgressManager.hasFlag(LOCAL, "GuardsCalled"));
            // A line starting with "//" and a line with an unknown trigger name both parse to
            // invalid scripts.
            Assert.False(ScriptManager.parseScript("// OnLoad SetFlagTrue Note").isValid());
            Assert.False(ScriptManager.parseScript("OnDance SetFlagTrue Note").isValid());
        }

        // Job: a delayed event calls back once World's clock has passed its delay, and not before; a script action
        // with DelaySeconds is handed to World this way instead of running at once.
        [Fact]
        public void DelayedEventFiresAfterItsDelayAndNotBefore()
        {
            DelayedGameEvent.initPool();
            try
            {
                // The event takes its start from World's clock: made at 10 with a delay of 2, it
                // is due at 12, so 11.9 leaves it ALIVE and 12.1 makes it DEAD.
                setWorldTime(10f);
                int calls = 0;
                DelayedGameEvent evt = DelayedGameEvent.create(2f, delegate
                {
                    calls++;
                });
                Assert.Equal(LifeStatus.ALIVE, evt.update());
                setWorldTime(11.9f);
                Assert.Equal(LifeStatus.ALIVE, evt.update());
                Assert.Equal(0, calls);
                setWorldTime(12.1f);
                Assert.Equal(LifeStatus.DEAD, evt.update());
                Assert.Equal(1, calls);
                evt.Dispose();

                object passed = null;
                // The clock still reads 12.1 here, so a delay of 0.5 makes this event due at 12.6,
                // and 12.7 passes it; "Door" must reach the callback.
                evt = DelayedGameEvent.create(0.5f, delegate(object obj)
                {
                    passed = obj;
                }, "Door");
                setWorldTime(12.7f);
                Assert.Equal(LifeStatus.DEAD, evt.update());
                Assert.Equal("Door", passed);
                evt.Dispose();

                // No script owns this action; with DelaySeconds its run only hands an event to
                // World, so the flag isn't set yet.
                ScriptAction late = new ScriptAction("SetFlagTrue Late ; DelaySeconds = 2", null);
                late.parse("SetFlagTrue Late ; DelaySeconds = 2");
                late.run();
                Assert.False(ProgressManager.hasFlag(LOCAL, "Late"));
            }
            finally
            {
                // World's clock is static, so it is put back to 0 even if an assert fails, and
                // later tests don't start at 12.7.
                setWorldTime(0f);
            }
        }

        // Job: a sound played through AudioManager and stopped on its channel tells its listener it is done once
        // AudioManager's update releases the channel, and only once.
        [Fact]
        public void SoundReportsDoneOnceItsChannelIsReleased()
        {
            AudioManager.Initialize(m_graphics.Game, "Settings.xgs", "Waves.xwb", "Stream.xwb", "Sounds.xsb");
            // Each test calls Initialize on the shared Game, so Last() takes the most recently
            // added AudioManager.
            AudioManager audio = m_graphics.Game.Components.OfType<AudioManager>().Last();
            List<string> done = new List<string>();

            int id = AudioManager.PlayCue("DoorCreak", done.Add);
            // Stopping alone reports nothing; the listener is called only from Update, once the
            // channel is released.
            AudioManager.StopCue(id);
            Assert.Empty(done);
            audio.Update(new GameTime());
            Assert.Equal(new[] { "DoorCreak" }, done);
            // A second Update must not report the same cue again.
            audio.Update(new GameTime());
            Assert.Single(done);
        }

        // Job: with the Subtitles option on, a narration cue played through AudioManager shows its line from the shipped
        // Content/Subtitles/en/Subtitles.csv (wired as App wires it), and the line goes once AudioManager releases the cue's
        // channel; with the option off the same cue shows nothing.
        [Fact]
        public void NarrationShowsItsSubtitleOnlyWithSubtitlesOnUntilItsChannelIsReleased()
        {
            AudioManager.Initialize(m_graphics.Game, "Settings.xgs", "Waves.xwb", "Stream.xwb", "Sounds.xsb");
            AudioManager audio = m_graphics.Game.Components.OfType<AudioManager>().Last();
            AudioManager.ShowSubtitle = Subtitles.displaySubtitle;
            AudioManager.HideSubtitle = (string s) => { Subtitles.hideSubtitle(); };
            Subtitles.load(System.IO.Path.Combine(GameDataManager.ContentDirectory, "Subtitles", "en", "Subtitles.csv"));
            FieldInfo shown = typeof(Subtitles).GetField("m_subtitle", BindingFlags.Static | BindingFlags.NonPublic);
            // ConfigOptions.Subtitles is saved here and restored in the finally block, so the
            // shared option is left as it was found.
            bool subtitles = ConfigOptions.Subtitles;
            // the line is laid out in its font, on the graphics thread
            m_graphics.Run(delegate
            {
                try
                {
                    ConfigOptions.Subtitles = false;
                    AudioManager.StopCue(AudioManager.PlayCue("0-0NarrationRedux45"));
                    audio.Update(new GameTime());
                    Assert.Null(shown.GetValue(null));

                    ConfigOptions.Subtitles = true;
                    int id = AudioManager.PlayCue("0-0NarrationRedux45");
                    // The line is shown at PlayCue itself, before any Update.
                    TextAnimation line = (TextAnimation)shown.GetValue(null);
                    Assert.StartsWith("Every survivor", line.Text.getText());
                    audio.Update(new GameTime());
                    // An Update while the cue still plays keeps the same line up.
                    Assert.Same(line, shown.GetValue(null));
                    AudioManager.StopCue(id);
                    audio.Update(new GameTime());
                    Assert.Null(shown.GetValue(null));
                }
                finally
                {
                    ConfigOptions.Subtitles = subtitles;
                    // reset drops the loaded lines so they don't carry into other tests.
                    Subtitles.reset();
                }
            });
        }

        // Rule: a cue with an instance limit (FlameHit: one at a time) won't start again until AudioManager has
        // released its playing channel.
        [Fact]
        public void LimitedCueWaitsForItsChannelToBeReleased()
        {
            AudioManager.Initialize(m_graphics.Game, "Settings.xgs", "Waves.xwb", "Stream.xwb", "Sounds.xsb");
            AudioManager audio = m_graphics.Game.Components.OfType<AudioManager>().Last();

            int first = AudioManager.PlayCue("FlameHit");
            Assert.NotEqual(AudioManager.NOT_PLAYING_ID, first);
            Assert.Equal(AudioManager.NOT_PLAYING_ID, AudioManager.PlayCue("FlameHit"));
            AudioManager.StopCue(first);
            // Stopping isn't enough: the one allowed instance stays taken until Update releases
            // its channel.
            Assert.Equal(AudioManager.NOT_PLAYING_ID, AudioManager.PlayCue("FlameHit"));
            audio.Update(new GameTime());
            Assert.NotEqual(AudioManager.NOT_PLAYING_ID, AudioManager.PlayCue("FlameHit"));
        }
    }
}
