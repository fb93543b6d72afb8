using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FENRELIX.Tests
{
    // A new game plays and the hub's screens work: the shipped maps Content/Maps/ProtoIntro01.map and
    // ProtoTown03.map (made by tools/MapMaker) and the shipped Content/Game data, begun through the gameplay screen and World (begin, postLoad, createMapThings, beginWorld) and
    // played with the keyboard, one frame at a time.
    [Collection("Graphics")]
    public class GameplayTests
    {
        private const BindingFlags PRIVATE = BindingFlags.Instance | BindingFlags.NonPublic;

        private static readonly MethodInfo s_setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);

        // App's constructor opens a second window and device and replaces the asset manager, so no App can stand beside the
        // fixture's Game. App.SingletonApp is an App whose constructor did not run, given what that constructor makes
        // (graphics, screen manager, light, flyers, fullscreen bloom, level and weapon content managers) on the fixture's
        // Game, after the steps of App.Initialize the world needs; App.createGameplayScreen then makes World and the
        // gameplay screen. Made once, as the game makes it: World adds its managers to a static list.
        private static App s_app;

        private readonly GraphicsFixture m_graphics;
        private TimeSpan m_total;

        public GameplayTests(GraphicsFixture graphics)
        {
            m_graphics = graphics;
        }

        private static void set(object app, Type type, string name, object value)
        {
            PropertyInfo property = type.GetProperty(name, PRIVATE | BindingFlags.Public);
            if (property != null)
            {
                property.SetValue(app, value);
                return;
            }
            type.GetField(name, PRIVATE).SetValue(app, value);
        }

        private App makeApp()
        {
            Game game = m_graphics.Game;
            App app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
            GC.SuppressFinalize(app);
            RenderTargetManager targets = new RenderTargetManager();
            ScreenManager screens = new ScreenManager(game, targets, m_graphics.Content);
            screens.Initialize();
            set(app, typeof(Game), "_services", game.Services);
            set(app, typeof(App), "m_graphics", game.Services.GetService(typeof(IGraphicsDeviceManager)));
            set(app, typeof(App), "RenderTargetManager", targets);
            set(app, typeof(App), "ScreenManager", screens);
            set(app, typeof(App), "LightComponent", new LightComponent(game, targets));
            set(app, typeof(App), "BackgroundFlyers", new RainComponent(game));
            set(app, typeof(App), "ForegroundFlyers", new RainComponent(game));
            set(app, typeof(App), "m_bloomComponents", new Dictionary<App.BloomLayer, BloomComponent>
            {
                { App.BloomLayer.Fullscreen, new BloomComponent(game, GUIConstants.DefaultBloom, targets) }
            });
            m_graphics.Assets.setContentManager(new CustomContentManager(game.Services, "Content", ""), CMID.LEVEL);
            m_graphics.Assets.setContentManager(new CustomContentManager(game.Services, "Content", ""), CMID.WEAPON_LOADOUT);
            App.SingletonApp = app;
            DrawManager.Initialize(game.GraphicsDevice);
            Terrain.Initialize(game.GraphicsDevice);
            GameDataManager.readGameData();
            PlayerTechManager.init();
            App.SaveAnim = new GUIComponentAnimation(Vector2.Zero);
            app.createGameplayScreen();
            return app;
        }

        private static void setActive(Game game, bool active)
        {
            object platform = typeof(Game).GetField("Platform", PRIVATE).GetValue(game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, active);
        }

        // A fresh profile saved under a temp XDG_DATA_HOME (ProfileManager.Initialize as App.Initialize calls it), the
        // keyboard scheme with the sword also on K, and the intro map begun: by Story > New Game through the load screen,
        // or as the death menu's Restart Area begins it (NOLOAD, no load screen to draw), played until the player's unit
        // has phased in.
        private void play(bool newGame, Action<ScreenManager> test, string map = "ProtoIntro01")
        {
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string userDir = Path.Combine(Path.GetTempPath(), "fenrelix-gameplay-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userDir);
            m_graphics.Run(delegate
            {
                bool useMouse = ConfigOptions.UseMouse;
                setActive(m_graphics.Game, true);
                try
                {
                    if (s_app == null)
                    {
                        s_app = makeApp();
                    }
                    App.SingletonApp = s_app;
                    ScreenManager screens = s_app.ScreenManager;
                    GameDataManager.readGameData();
                    if (CursorManager.getCursor(PlayerIndex.One) == null)
                    {
                        CursorManager.addCursor(new Cursor(PlayerIndex.One));
                    }
                    ProfileManager.Initialize(m_graphics.Game);
                    ProfileManager.loadProfile(ProfileManager.PROFILE_BASE_NAME + "1");
                    ConfigOptions.UseMouse = false;
                    restoreDefaultControls();
                    Controls.PrimaryAttack.Key = Keys.K;
                    Controls.PrimaryAttack.UseKey = true;

                    // the Story menu the player comes through (the first menu made sets up the menus' background)
                    StoryStartScreen story = new StoryStartScreen(screens, null);
                    if (newGame)
                    {
                        story.startGame();
                    }
                    else
                    {
                        World.requestBegin(Map.getFullName(map), World.BeginRequest.NOLOAD);
                    }
                    Assert.True(until(screens, 300, () => World.isRunning() && UnitManager.getAll().Contains(PlayerManager.getFirstPlayerUnit())));
                    test(screens);
                }
                finally
                {
                    if (World.isInProgress())
                    {
                        // the game left as Exit to Main Menu leaves it
                        World.end(false);
                    }
                    s_setKeys.Invoke(null, new object[] { new List<Keys>() });
                    ConfigOptions.UseMouse = useMouse;
                    restoreDefaultControls();
                    m_graphics.Assets.setCurrentContentManager(CMID.BASE);
                    setActive(m_graphics.Game, false);
                    App.SingletonApp = null;
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                    if (Directory.Exists(userDir))
                    {
                        Directory.Delete(userDir, true);
                    }
                }
            });
        }

        // a new profile keeps the key maps another profile loaded (Controls.loadControls only copies saved ones in)
        private static void restoreDefaultControls()
        {
            foreach (Controls.RemappableButton button in Controls.KeyboardScheme.Concat(Controls.MouseScheme))
            {
                button?.restoreDefaults();
            }
            Controls.setKeyboardScheme();
        }

        private static List<GameScreen> getScreens(ScreenManager screens)
        {
            return (List<GameScreen>)typeof(ScreenManager).GetField("m_screens", PRIVATE).GetValue(screens);
        }

        // Frames of 1/30 s as App's loop updates the screens, with the keys held. The load screen's bar fills as it is
        // drawn, so it (and nothing else: the software renderer is slow) is drawn until the world runs.
        private void frames(ScreenManager screens, int count, params Keys[] held)
        {
            s_setKeys.Invoke(null, new object[] { new List<Keys>(held) });
            for (int i = 0; i < count; i++)
            {
                TimeSpan elapsed = TimeSpan.FromSeconds(1.0 / 30);
                m_total += elapsed;
                GameTime time = new GameTime(m_total, elapsed);
                screens.Update(time);
                foreach (LoadScreen load in getScreens(screens).OfType<LoadScreen>().ToList())
                {
                    load.Draw(time);
                }
            }
        }

        private bool until(ScreenManager screens, int maxFrames, Func<bool> done, params Keys[] held)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                frames(screens, 1, held);
            }
            return done();
        }

        // D and W together walk straight right in the isometric view, until both Squirts have woken.
        private void walkUntilSquirtsWake(ScreenManager screens)
        {
            Assert.True(until(screens, 150, () => UnitManager.getEnemyUnits().Count == 2, Keys.D, Keys.W));
        }

        // swings the sword (press, release) until the condition holds
        private bool fightUntil(ScreenManager screens, Func<bool> done)
        {
            for (int i = 0; i < 120 && !done(); i++)
            {
                frames(screens, 2, Keys.K);
                frames(screens, 3);
            }
            return done();
        }

        // Job: Story > New Game loads the intro map (load screen, postLoad, loadWeaponPackage, beginWorld) with its 28 ground
        // tiles, all explored, the player's unit at its start, the crate, the loot and the exit; the player walks on that
        // ground, and the enemies wait off the map until the player comes within their 600 units, and only those within it
        // wake.
        [Fact]
        public void NewGameLoadsTheIntroMapAndEnemiesWakeAsThePlayerNears()
        {
            play(true, delegate(ScreenManager screens)
            {
                PlayerUnit hero = PlayerManager.getFirstPlayerUnit();
                List<Thing> intro = World.getActiveMapThingGroup("Intro");

                Assert.Equal("ProtoIntro01", World.getMap().getName());
                Assert.Equal(28, intro.Count(thing => thing.getName() == "IntroGround"));
                Assert.Equal(1f, World.getMap().getTileFractionExplored());
                Assert.Equal(new[] { "Core {X:580 Y:512}", "Crate {X:560 Y:300}", "Fragment {X:560 Y:760}", "Fragment {X:560 Y:760}",
                    "Fragment {X:560 Y:760}", "Idol_Damage {X:740 Y:512}", "Idol_Health {X:660 Y:512}", "SkywayExit {X:1664 Y:512}", "Spirit_Armor {X:1600 Y:900}",
                    "Spirit_Health {X:340 Y:512}", "SwordPlot {X:420 Y:512}", "Watchtower {X:500 Y:512}", "_PlayerUnit {X:256 Y:512}" },
                    intro.Where(thing => thing.getName() != "IntroGround").Select(thing => thing.getName() + " " + thing.getLocation())
                        .OrderBy(name => name, StringComparer.Ordinal));
                Assert.Same(hero, intro.Single(thing => thing.getName() == "_PlayerUnit"));
                Assert.Empty(UnitManager.getEnemyUnits());
                Assert.True(World.hasInactiveEnemyUnit());

                walkUntilSquirtsWake(screens);
                Assert.True(hero.getLocation().X > 600 && hero.getLocation().Y == 512);
                Assert.Equal(1, ProgressHelper.getGoalPiecesOnPlayer());   // the core on the way, for the hub's monument
                Assert.Equal(new[] { "Squirt", "Squirt" }, UnitManager.getEnemyUnits().Select(unit => unit.getName()));
                Assert.True(World.hasInactiveEnemyUnit());
            });
        }

        // Job: the sword's swing (PlayerUnit.handleUseAndWeaponInput -> fireWeapon -> Projectile -> takeDamage) kills the
        // Squirts that come at the player; each death scores its 10 XP to the player and drops its Fragment (LivingThing.onDeath
        // -> Player.scoreKill, LootManager.create). The core on the way scores 10 XP too; each reaches the next level's 10 XP,
        // which levels up and counts again from 0.
        [Fact]
        public void SwordKillsGrantExperienceAndLootAndLevelUp()
        {
            play(false, delegate(ScreenManager screens)
            {
                // the Fragments so far: on the ground, or picked up (AutoPickup) as 5 money each
                Func<int> fragments = () => LootManager.getAll().Count(loot => loot.getName() == "Fragment") + ProgressHelper.getMoney() / 5;
                walkUntilSquirtsWake(screens);
                Assert.Equal(3, fragments());
                Assert.Equal(2, ProgressHelper.getExperienceLevel());

                Assert.True(fightUntil(screens, () => UnitManager.getEnemyUnits().Count < 2));
                Assert.Equal(0, ProgressHelper.getExperience());
                Assert.Equal(3, ProgressHelper.getExperienceLevel());
                Assert.Equal(4, fragments());

                Assert.True(fightUntil(screens, () => UnitManager.getEnemyUnits().Count == 0));
                Assert.Equal(0, ProgressHelper.getExperience());
                Assert.Equal(4, ProgressHelper.getExperienceLevel());
                Assert.Equal(5, fragments());
                Assert.True(PlayerManager.getFirstPlayerUnit().isAlive());
            });
        }

        // Job: when the player's unit dies (PlayerUnit.onDeath -> Player.onUnitDeath), 1.5 s later the revive message shows
        // and the world pauses; Escape revives, and the revived unit can't be hurt for 3 s. A new game revives without end;
        // once the hub ProtoTown03 is unlocked each death costs a life, and a death with none left opens the death menu,
        // whose Restart Area begins the map again with full lives.
        [Fact]
        public void PlayerDeathRevivesUntilNoLivesAreLeftThenOpensTheDeathMenu()
        {
            play(false, delegate(ScreenManager screens)
            {
                Player player = PlayerManager.getPlayer();
                PlayerUnit hero = player.getUnit();
                Action die = delegate
                {
                    hero.takeDamage(hero.getHealth());
                    Assert.False(hero.isAlive());
                    frames(screens, 40);
                    Assert.False(World.isPaused());
                    frames(screens, 10);
                };
                Action revive = delegate
                {
                    Assert.True(World.isPaused());
                    frames(screens, 1, Keys.Escape);
                    frames(screens, 1);
                    Assert.True(hero.isAlive());
                    Assert.False(World.isPaused());
                    hero.takeDamage(hero.getHealth());
                    Assert.True(hero.isAlive());
                    frames(screens, 90);
                };

                Assert.Equal(2, player.Lives);
                die();
                Assert.Equal(GameDataManager.getDisplayName("ReviveUnlimitedLives"), InGameUI.m_infoText.getText());
                Assert.Equal(2, player.Lives);
                revive();

                ProgressHelper.unlockMap("ProtoTown03");
                die();
                Assert.Equal(1, player.Lives);
                Assert.EndsWith("(1 " + GameDataManager.getDisplayName("Chance Left") + ")", InGameUI.m_infoText.getText());
                Assert.Empty(getScreens(screens).OfType<DeathMenuScreen>());
                revive();

                die();
                Assert.Equal(0, player.Lives);
                DeathMenuScreen menu = getScreens(screens).OfType<DeathMenuScreen>().Single();
                Assert.False(World.isRunning());

                // the keyboard has no Select: the pad's A on the selected Restart Area, pressed as GuiTests presses it
                frames(screens, 20);
                pressA(menu);
                Assert.True(until(screens, 60, () => World.isRunning() && !getScreens(screens).Contains(menu)));
                Assert.True(player.getUnit().isAlive());
                Assert.Equal(new Vector2(256, 512), player.getUnit().getLocation());
                Assert.Equal(2, player.Lives);
            });
        }

        // the pad's A, as the keyboard has no Select (GuiTests presses it the same way)
        private static void pressA(GameScreen screen)
        {
            InputHandler input = new InputHandler(PlayerIndex.One);
            typeof(InputHandler).GetField("m_gamePad", PRIVATE).SetValue(input, new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, Buttons.A));
            screen.HandleInput(input);
        }

        // Job: in the hub, Use on the empty plot opens the Pack on it (Generator.onUsed -> SeedInventoryScreen); choosing the
        // Watchtower with too little money is refused, with enough it is bought, raised on the landing point (Interact.plant)
        // and counted at rank 1. The plot is then closed until a core is banked at the monument (Interact.use,
        // AllowStructureUpgrade); then Use opens StructureUpgrdeScreen, whose choice ranks the structure up once, to its last
        // rank, after which the plot stays closed.
        [Fact]
        public void HubPlotRaisesAStructureAndABankedCoreUpgradesIt()
        {
            play(false, delegate(ScreenManager screens)
            {
                PlayerUnit hero = PlayerManager.getFirstPlayerUnit();
                Generator plot = GeneratorManager.getGenerator("StructurePlot");
                Generator monument = GeneratorManager.getGenerator("GoalStructure");
                PlayerTechManager.pickupSchematic("Watchtower");
                ProgressHelper.depositMoney(4);

                Assert.True(plot.isUseableBy(hero));
                hero.use(plot);
                SeedInventoryScreen pack = getScreens(screens).OfType<SeedInventoryScreen>().Single();
                frames(screens, 20);
                pressA(pack);
                Assert.False(GeneratorManager.hasGenerator("Watchtower"));
                Assert.Equal(4, ProgressHelper.getMoney());

                ProgressHelper.depositMoney(1);
                pressA(pack);
                Generator tower = GeneratorManager.getGenerator("Watchtower");
                Assert.Equal(new Vector2(1330, 1130), tower.getLocation());
                Assert.Equal(0, ProgressHelper.getMoney());
                Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, "Watchtower"));
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.STRUCTURE_RANKS, "Watchtower"));
                frames(screens, 20);
                Assert.False(plot.isUseableBy(hero));

                Assert.False(monument.isUseableBy(hero));
                ProgressHelper.pickUpGoalPiece();
                Assert.True(monument.isUseableBy(hero));
                hero.use(monument);
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.GOAL_PIECES_BANKED));
                frames(screens, 240);   // 3 s on, the banked core's orbs fly to the plot (Interact.createOrbEffect)
                Assert.True(plot.Energized);
                Assert.True(plot.isUseableBy(hero));

                hero.use(plot);
                StructureUpgrdeScreen upgrade = getScreens(screens).OfType<StructureUpgrdeScreen>().Single();
                frames(screens, 20);
                pressA(upgrade);
                Assert.Equal(2, ProgressManager.getCounterValue(ProgressManager.CounterSet.STRUCTURE_RANKS, "Watchtower"));
                Assert.Equal("WatchtowerUpgraded", tower.getAnimationName());
                frames(screens, 20);
                ProgressHelper.pickUpGoalPiece();
                hero.use(monument);
                Assert.False(plot.isUseableBy(hero));

                // the hub's plots are kept when the world leaves it (World.State, GeneratorManager.recordPlotSates/postLoad)
                World.requestBegin(Map.getFullName("ProtoIntro01"), World.BeginRequest.NOLOAD);
                Assert.True(until(screens, 300, () => World.isRunning() && World.getMap().getName() == "ProtoIntro01"));
                World.requestBegin(Map.getFullName("ProtoTown03"), World.BeginRequest.NOLOAD);
                Assert.True(until(screens, 300, () => World.isRunning() && World.getMap().getName() == "ProtoTown03"));
                Assert.Equal("WatchtowerUpgraded", GeneratorManager.getGenerator("Watchtower").getAnimationName());
                Assert.Equal(new Vector2(1330, 1130), GeneratorManager.getGenerator("Watchtower").getLocation());
            }, "ProtoTown03");
        }

        // Job: the Forge's level-up (WeaponLevelUpScreen, as WeaponUpgradeScreen opens it for the sword and its plot): with
        // one fragment too few the first rank's upgrade is refused and nothing is taken; with its cost it is bought: the
        // fragments and the plot are taken, and the upgrade is counted and raises the sword's damage.
        [Fact]
        public void ForgeBuysASwordUpgradeOnlyWithItsCost()
        {
            play(false, delegate(ScreenManager screens)
            {
                FENRELIX.Code.Combat.Weapon sword = PlayerManager.getFirstPlayerUnit().getEquippedWeapon(FENRELIX.Code.Combat.Weapon.SlotType.PRIMARY);
                int damage = sword.getProjectileData().Damage;
                PlayerTechManager.pickupSchematic("SwordPlot");
                ProgressHelper.depositMoney(9);
                WeaponLevelUpScreen forge = new WeaponLevelUpScreen(screens, sword, "SwordPlot", null);
                screens.AddScreen(forge);
                frames(screens, 90);   // the first info panel fades out
                pressA(forge);   // selects the first rank's left upgrade, Sword_Edge (10 fragments)
                frames(screens, 2);
                pressA(forge);
                Assert.Equal(9, ProgressHelper.getMoney());
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, "SwordPlot"));
                Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Sword_Edge"));

                ProgressHelper.depositMoney(1);
                frames(screens, 90);
                pressA(forge);
                Assert.Equal(0, ProgressHelper.getMoney());
                Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.SEEDS, "SwordPlot"));
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Sword_Edge"));
                Assert.Equal(damage + 5, sword.getProjectileData().Damage);
                screens.RemoveScreen(forge);
            });
        }

        // Job: the Lost and Found (ItemPurchaseScreen) lists what was left behind on a map, as Map.sendItemsToStore counts
        // it: here the Watchtower and then the armor spirit. Down chooses the second row; with a fragment too few the spirit
        // is refused, with its 10 the confirm dialog buys it: it is unlocked for the Distillery and leaves the list.
        [Fact]
        public void LostAndFoundSellsTheSecondItemOfItsList()
        {
            play(false, delegate(ScreenManager screens)
            {
                ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_SEEDS, "Watchtower", 1);
                ProgressManager.changeCounter(ProgressManager.CounterSet.STORE_UPGRADES, "Spirit_Armor", 1);
                ProgressHelper.depositMoney(9);
                ItemPurchaseScreen store = new ItemPurchaseScreen(screens, null);
                screens.AddScreen(store);
                frames(screens, 90);   // the first info panel fades out
                frames(screens, 2, Keys.Down);
                frames(screens, 2);
                pressA(store);
                Assert.Empty(getScreens(screens).OfType<ExitConfirmDialog>());

                ProgressHelper.depositMoney(1);
                frames(screens, 90);
                pressA(store);
                ExitConfirmDialog dialog = getScreens(screens).OfType<ExitConfirmDialog>().Single();
                frames(screens, 20);
                pressA(dialog);
                Assert.Equal(0, ProgressHelper.getMoney());
                Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Spirit_Armor"));
                Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.STORE_UPGRADES, "Spirit_Armor"));
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.STORE_SEEDS, "Watchtower"));
                screens.RemoveScreen(store);
            }, "ProtoTown03");
        }

        // Job: the idols on the intro's way out (UPGRADE loot) unlock them at the Shrine (EnemyUpgradeScreen): A turns the
        // first on, leaving sets its UPGRADE_RANKS to 1 and leaves the other off, and the Shrine opens with it on again.
        [Fact]
        public void ShrineIdolPickedUpOnTheWayIsTurnedOnAndStaysOn()
        {
            play(false, delegate(ScreenManager screens)
            {
                Assert.True(until(screens, 150, () => ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Idol_Damage"), Keys.D, Keys.W));
                Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, "Idol_Health"));
                EnemyUpgradeScreen shrine = new EnemyUpgradeScreen(screens, null);
                screens.AddScreen(shrine);
                frames(screens, 90);   // the first info panel fades out
                pressA(shrine);
                frames(screens, 90);
                frames(screens, 2, Keys.Escape);
                frames(screens, 20);
                Assert.DoesNotContain(shrine, getScreens(screens));
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Idol_Health"));
                Assert.Equal(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Idol_Damage"));
                Assert.Equal(1, ProgressHelper.getNumEnemyUpgradesActive());

                shrine = new EnemyUpgradeScreen(screens, null);
                screens.AddScreen(shrine);
                frames(screens, 2);
                frames(screens, 2, Keys.Escape);
                frames(screens, 2);
                Assert.Equal(1, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Idol_Health"));
            });
        }

        // Job: the intro's vigil, Vigil of the Self (ExperienceLevelQuest, unlocked by the intro's script), asks for level 5:
        // the core on the way and the XP of the intro's three foes level the player up once each (Player.grantExperience),
        // and the vigil completes (QuestManager.update). At the Memorial (QuestProgressScreen) leaving with it uncashed
        // raises UncashedQuestConfirmDialog; A on the vigil cashes its 1500 fragments, and then leaving asks nothing.
        [Fact]
        public void IntroVigilCompletesAndIsCashedAtTheMemorial()
        {
            play(false, delegate(ScreenManager screens)
            {
                walkUntilSquirtsWake(screens);
                foreach (string foe in new[] { "Squirt", "Squirt", "Windbag" })
                {
                    PlayerManager.getPlayer().grantExperience(GameDataManager.getUnitData(foe).ScoreValue);
                }
                frames(screens, 2);
                Assert.Equal(5, ProgressHelper.getExperienceLevel());
                Assert.True(ProgressManager.hasFlag(ProgressManager.FlagSet.QUESTS_COMPLETE, "ExperienceLevelQuest"));
                int money = ProgressHelper.getMoney();

                // the Memorial's greeting is heard on the first visit only; the vigils wait for it to end
                ProgressManager.setFlag(ProgressManager.FlagSet.AUDIO_CUES_PLAYED, "Menu_53");
                QuestProgressScreen memorial = new QuestProgressScreen(screens, null);
                screens.AddScreen(memorial);
                frames(screens, 90);   // the first info panel fades out
                frames(screens, 2, Keys.Escape);
                frames(screens, 2);
                UncashedQuestConfirmDialog dialog = getScreens(screens).OfType<UncashedQuestConfirmDialog>().Single();
                frames(screens, 20);
                frames(screens, 2, Keys.Escape);
                frames(screens, 20);
                Assert.DoesNotContain(dialog, getScreens(screens));
                Assert.Contains(memorial, getScreens(screens));

                pressA(memorial);
                Assert.Equal(money + 1500, ProgressHelper.getMoney());
                frames(screens, 90);
                frames(screens, 2, Keys.Escape);
                frames(screens, 20);
                Assert.Empty(getScreens(screens).OfType<UncashedQuestConfirmDialog>());
                Assert.DoesNotContain(memorial, getScreens(screens));
            });
        }

        // Job: Continue: progress saved during play (ProgressManager.save, with the player unit's weapons and their slots) is
        // loaded back with the profile as the title screen loads it (ProfileManager.loadProfile), and Story starts again
        // (StoryStartScreen.startGame); the new player unit is handed the saved sword and bow (Player ->
        // PlayerTechManager.handOverSavedWeapons), each in its own slot.
        [Fact]
        public void ContinueHandsTheSavedSwordAndBowBackToTheirSlots()
        {
            play(false, delegate(ScreenManager screens)
            {
                ProgressManager.AllowSave = true;
                Assert.Equal(SaveResult.SUCCESS, ProgressManager.save(ProgressHelper.getSaveGameFileName(ProfileManager.ActiveProfile)));
                World.end(false);
                Assert.Equal(LoadResult.SUCCESS, ProfileManager.loadProfile(ProfileManager.PROFILE_BASE_NAME + "1"));
                new StoryStartScreen(screens, null).startGame();
                Assert.True(until(screens, 300, () => World.isRunning() && UnitManager.getAll().Contains(PlayerManager.getFirstPlayerUnit())));
                PlayerUnit hero = PlayerManager.getFirstPlayerUnit();
                Assert.Equal("PlayerSword", hero.getEquippedWeapon(FENRELIX.Code.Combat.Weapon.SlotType.PRIMARY).getName());
                Assert.Equal("PlayerBow", hero.getEquippedWeapon(FENRELIX.Code.Combat.Weapon.SlotType.SECONDARY).getName());
            });
        }

        // Job: F11 during play (GameplayScreen.HandleInput, with the debug keys on) stops the camera following the player,
        // who walks on while the camera stays, shaken or not; a second F11 follows again. One press toggles once.
        [Fact]
        public void F11FreezesTheCameraAndASecondF11FollowsAgain()
        {
            play(false, delegate(ScreenManager screens)
            {
                frames(screens, 1, Keys.F11);
                frames(screens, 1);
                Assert.False(Camera.TrackPlayers);
                Vector2 camera = Camera.getLocation();
                Vector2 hero = PlayerManager.getFirstPlayerUnit().getLocation();
                frames(screens, 20, Keys.D, Keys.W);
                Assert.True(PlayerManager.getFirstPlayerUnit().getLocation().X > hero.X + 100);
                Assert.Equal(camera, Camera.getLocation());

                // a shake while frozen jitters around the frozen point and leaves the camera there
                Camera.shake(600, 30, 0.1f);
                frames(screens, 10);
                Assert.True(Vector2.Distance(camera, Camera.getLocation()) < 0.01f);

                frames(screens, 1, Keys.F11);
                frames(screens, 1);
                Assert.True(Camera.TrackPlayers);
            });
        }

        // Job: the hub's Skyway, walked up to, opens the overmap (Interact OpenOvermap -> MapLayoutScreen) on the hub's node;
        // the pad's stick (here D) moves the selection along a connection to the intro's node, and A there flies to that map.
        [Fact]
        public void OvermapFliesToTheNodeChosenAlongItsConnections()
        {
            play(false, delegate(ScreenManager screens)
            {
                PlayerUnit hero = PlayerManager.getFirstPlayerUnit();
                Obstacle skyway = World.getActiveMapThingGroup("Town").OfType<Obstacle>().Single(thing => thing.getName() == "Skyway");

                // walking up to it shows its use icon, at full size while the player stands there
                PlayerUI ui = InGameUI.getPlayerUI(PlayerIndex.One);
                Assert.True(until(screens, 150, () => ui.UseableThing == skyway, Keys.A, Keys.S));
                frames(screens, 10);
                Assert.True(((GUIComponent)typeof(PlayerUI).GetField("m_useIcon", PRIVATE).GetValue(ui)).ScaleModifier > 0.9f);
                hero.use(skyway);
                Assert.True(until(screens, 30, () => getScreens(screens).OfType<MapLayoutScreen>().Any()));
                MapLayoutScreen overmap = getScreens(screens).OfType<MapLayoutScreen>().Single();
                frames(screens, 30);
                frames(screens, 2, Keys.D);
                frames(screens, 2);
                pressA(overmap);
                Assert.True(until(screens, 300, () => World.isRunning() && World.getMap().getName() == "ProtoIntro01"));
                Assert.DoesNotContain(overmap, getScreens(screens));
            }, "ProtoTown03");
        }
    }
}