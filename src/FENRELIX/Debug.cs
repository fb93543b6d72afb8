/*
 * Provides developer-only shortcuts, on-screen debug text and a few diagnostic helpers for the
 * game. A static constructor fills a two-level table keyed first by an exact modifier combination
 * and then by a key. handleInput, called with the frame's InputHandler, tries that table from most
 * to fewest modifiers, then falls through to a chain of hard-coded keyboard, mouse-wheel and
 * gamepad shortcuts. Text passed to addOnScreenText is kept per DebugText category in a shared
 * dictionary, and m_messageTypeDisplayIndex, cycled by Ctrl+D, selects which category Draw lists.
 * Many helpers carry Conditional attributes, so calls to them vanish from builds that lack the
 * DEBUG, TRACE or WINDOWS symbol.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units.AI;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public static class Debug
    {
        /// <summary>
        /// Bit flags, so handleInputForMod can test the Control and Shift bits of a combination
        /// separately.
        /// </summary>
        [Flags]
        public enum KeyModifier
        {
            None = 0x0,
            Control = 0x1,
            Shift = 0x2,
            /// <summary>
            /// The bitwise OR of Control (0x1) and Shift (0x2), so it has both bits set.
            /// </summary>
            ControlShift = 0x3,
        }

        /// <summary>
        /// Member order matters: drawRecentMessages maps display index n to the category with value
        /// n-1, so index 1 shows Scripts and index 2 shows ScriptVariables. Adding or reordering
        /// members changes what each Ctrl+D press shows and how long the cycle is.
        /// </summary>
        public enum DebugText
        {
            /// <summary>
            /// The explicit zero start keeps the n-1 mapping used by drawRecentMessages aligned
            /// with display indexes 1 and up.
            /// </summary>
            Scripts = 0,
            ScriptVariables,
            Default,

            Audio,
            PerfTimer
        }

        /// <summary>
        /// Compares modifiers by value and hashes them by their integer value; the debugKeys
        /// dictionary uses it for its outer keys.
        /// </summary>
        public class KeyModifierEqualityComparer : IEqualityComparer<KeyModifier>
        {
            private static KeyModifierEqualityComparer defaultInstance = null;

            /// <summary>
            /// Creates one shared instance lazily on first access and returns the same instance
            /// afterwards.
            /// </summary>
            public static KeyModifierEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null)
                    {
                        defaultInstance = new KeyModifierEqualityComparer();
                    }

                    return defaultInstance;
                }
            }

            public bool Equals( KeyModifier x, KeyModifier y )
            {
                return x == y;
            }

            public int GetHashCode( KeyModifier obj )
            {
                // Each defined combination gets its own hash: None 0, Control 1, Shift 2,
                // ControlShift 3.
                return (int)obj;
            }
        }

        /// <summary>
        /// Parameterless action run when its registered modifier and key combination is pressed.
        /// </summary>
        public delegate void DebugKeyCallback();
        /// <summary>
        /// Outer map: exact modifier combination to an inner map; inner map: key to callback.
        /// Static field initializers run before the static constructor body, so this exists when
        /// the constructor registers keys.
        /// </summary>
        private static Dictionary<KeyModifier, Dictionary<Keys, DebugKeyCallback>> debugKeys = new Dictionary<KeyModifier, Dictionary<Keys, DebugKeyCallback>>( KeyModifierEqualityComparer.Default );

        /// <summary>
        /// Runs once, before Debug is first used. registerDebugKey is Conditional on WINDOWS, so
        /// without that symbol these calls are removed and the table stays empty, leaving only the
        /// hard-coded shortcuts in handleInput.
        /// </summary>
        static Debug()
        {
            // Ctrl+T hides the in-game UI, sets both shroud transparency limits to zero, and turns
            // off debug messages, UI animations, occlusion and loot drops. It also turns on debug
            // drawing and invincibility, fully heals the first player unit and deposits money.
            registerDebugKey( KeyModifier.Control, Keys.T, delegate
            {
                GameplayScreen.getInGameUI().UserVisible = false;
                ConfigOptions.ShroudMinTransparency = 0f;
                ConfigOptions.ShroudMaxTransparency = 0f;
                ConfigOptions.DebugMessages = false;
                ConfigOptions.DebugDraw = true;
                AnimationManager.hideTextAnimations();
                ConfigOptions.ShowUIAnimations = false;
                ConfigOptions.UseOcclusion = false;
                ConfigOptions.DropLoot = false;
                ConfigOptions.Invincibility = true;

                PlayerManager.getFirstPlayerUnit().healFraction( 1 );
                ProgressHelper.depositMoney( 872 );

                // Turns on the gamepad shortcut block at the end of handleInput from later frames
                // onward.
                ConfigOptions.EasyDebugKeys = true;
            } );

            // The None entries match only when both Ctrl and Shift are up, so P alone toggles
            // pause while Ctrl+Shift+P opens the perf timer screen instead.
            registerDebugKey( KeyModifier.None, Keys.P, new DebugKeyCallback( World.togglePause ) );
            registerDebugKey( KeyModifier.None, Keys.OemCloseBrackets, new DebugKeyCallback( World.stepFrame ) );

            registerDebugKey( KeyModifier.Control, Keys.Delete, delegate
            {
                // Index 0 hides the message list in drawRecentMessages and lets addOnScreenText
                // send Default and PerfTimer text to the live message again.
                m_messageTypeDisplayIndex = 0;
            } );

            registerDebugKey( KeyModifier.Control, Keys.L, delegate
            {
                HotLoad();
            } );

            // Each press pushes a new PerfTimerScreen onto the screen manager.
            registerDebugKey( KeyModifier.ControlShift, Keys.P, delegate
            {
                PerfTimerScreen screen = new PerfTimerScreen( App.getScreenManager() );
                App.getScreenManager().AddScreen( screen );
            } );
        }

        /// <summary>
        /// Frames since the last held-button step in the EasyDebugKeys block; it throttles repeated
        /// stepping.
        /// </summary>
        private static int s_framesSinceLastStep = 0;

        /// <summary>
        /// Toggled by Shift+W and read by drawWeaponOrganization.
        /// </summary>
        private static bool m_drawWeaponOrganization = false;
        /// <summary>
        /// Messages per category. Lists only grow until onWorldReset clears them all.
        /// </summary>
        private static Dictionary<DebugText, List<String>> m_logMessages = new Dictionary<DebugText, List<String>>();
        /// <summary>
        /// 0 means no category list is drawn; a value n above 0 draws category n-1.
        /// </summary>
        private static int m_messageTypeDisplayIndex = 0;
        /// <summary>
        /// The current live message animation, reused by displayLiveMessage while it has not
        /// finished.
        /// </summary>
        private static TextAnimation m_debugText = null;

        /// <summary>
        /// Conditional on DEBUG: without that symbol, calls to these asserts are removed together
        /// with the evaluation of their arguments.
        /// </summary>
        [Conditional( "DEBUG" )]
        static public void assert( bool condition )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void assert( bool condition, String message )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void assert( bool condition, String message, String detailMessage )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void assertIndex( int i, int max )
        {
        }
        //--------------------------------------------------------------------------------

        [Conditional( "WINDOWS" )]
        public static void unregisterDebugKey( KeyModifier mod, Keys key )
        {
            // Removing a key from a modifier that was never registered does nothing.
            Dictionary<Keys, DebugKeyCallback> modKeys;

            // An inner map left empty by removals stays in debugKeys, so handleInputForMod still
            // checks its modifiers but finds no keys.
            if (debugKeys.TryGetValue( mod, out modKeys ))
            {
                modKeys.Remove( key );
            }
        }

        /// <summary>
        /// Registering the same modifier and key again replaces the earlier callback, because the
        /// indexer assignment overwrites it.
        /// </summary>
        [Conditional( "WINDOWS" )]
        public static void registerDebugKey( KeyModifier mod, Keys key, DebugKeyCallback callback )
        {
            Dictionary<Keys, DebugKeyCallback> modKeys;

            // The first registration for a modifier creates its inner map.
            if (!debugKeys.TryGetValue( mod, out modKeys ))
            {
                modKeys = new Dictionary<Keys, DebugKeyCallback>();
                debugKeys[mod] = modKeys;
            }

            modKeys[key] = callback;
        }

        /// <summary>
        /// Returns true only when the held modifiers exactly match mod and one of its registered
        /// keys was pressed this frame. Runs at most one callback.
        /// </summary>
        public static bool handleInputForMod( KeyModifier mod, InputHandler input )
        {
            Dictionary<Keys, DebugKeyCallback> modKeys;
            if (!debugKeys.TryGetValue( mod, out modKeys ))
            {
                return false;
            }

            // Each bit must match exactly. A set bit requires that key to be down, and a clear bit
            // requires it to be up. For example, mod = Control with Ctrl and Shift both held fails
            // the Shift test, so Ctrl+Shift+P never triggers a Ctrl-only entry.
            bool bModMatched = true;

            if ((mod & KeyModifier.Control) == KeyModifier.Control)
            {
                bModMatched &= input.isCtrlDown();
            }
            else
            {
                bModMatched &= !input.isCtrlDown();
            }

            if ((mod & KeyModifier.Shift) == KeyModifier.Shift)
            {
                bModMatched &= input.isShiftDown();
            }
            else
            {
                bModMatched &= !input.isShiftDown();
            }

            if (!bModMatched)
            {
                return false;
            }

            // If several registered keys are pressed in the same frame, only the first one reached
            // in dictionary enumeration runs.
            foreach (KeyValuePair<Keys, DebugKeyCallback> keyCallback in modKeys)
            {
                if (input.wasKeyPressed( keyCallback.Key ))
                {
                    keyCallback.Value.Invoke();
                    // Returning right after the callback means the loop never advances after a
                    // callback that changed this map. Advancing would make the enumerator throw.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless DebugKeysEnabled. Order: registered table, then an exclusive
        /// keyboard chain, then independent brightness, zoom, camera, function-key and gamepad
        /// handling.
        /// </summary>
        public static void handleInput(InputHandler input)
        {
            if (!ConfigOptions.DebugKeysEnabled)
            {
                return;
            }

            // Matching is exact, so at most one of these four calls can succeed in a frame. A hit
            // skips everything below it for this frame, including camera panning and the gamepad
            // block.
            if (handleInputForMod( KeyModifier.ControlShift, input ) ||
                handleInputForMod( KeyModifier.Control, input ) ||
                handleInputForMod( KeyModifier.Shift, input ) ||
                handleInputForMod( KeyModifier.None, input ))
            {
                return;
            }

            // playerUnit may be null; only the two U branches test it before use.
            Player player = PlayerManager.getPlayer();
            PlayerUnit playerUnit = player.getUnit();

            // Only the first matching branch in this else-if chain runs. These checks test Ctrl or
            // Shift loosely, so Ctrl+Shift+D matches this Ctrl+D branch first.
            if (input.isCtrlDown() && input.wasKeyPressed( Keys.D ))
            {
                ++m_messageTypeDisplayIndex;
                // Functions.wrap bounds the incremented index by the number of DebugText members,
                // so repeated presses cycle back instead of growing without limit.
                m_messageTypeDisplayIndex = Functions.wrap( m_messageTypeDisplayIndex, 0, Enum.GetValues( typeof( DebugText ) ).Length );
            }
            else if (input.isShiftDown() && input.wasKeyPressed( Keys.D ))
            {
                ConfigOptions.DebugMessages = !ConfigOptions.DebugMessages;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.A ))
            {
                // Ctrl+A flips music and mute together and makes SoundFX follow. Holding Shift as
                // well changes music only, leaving SoundFX unchanged.
                ConfigOptions.Music = !ConfigOptions.Music;

                if (ConfigOptions.Music)
                {
                    AudioManager.unmute();
                }
                else
                {
                    AudioManager.mute();
                }

                if (!input.isShiftDown())
                {
                    ConfigOptions.SoundFX = ConfigOptions.Music;
                }
            }
                // add money
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.M ))
            {
                // Ctrl+M deposits a fixed sum, stops the unspent-money flashing and grants a goal
                // piece.
                ProgressHelper.depositMoney( 9999 );
                ConfigOptions.FlashUnspentMoney = false;

                ProgressHelper.pickUpGoalPiece();
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.N ))
            {
                // Ctrl+N asks the current map to end its wave; Ctrl+W asks it to register a win.
                World.getMap().debugEndWave();
            }
                // win
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.W ))
            {
                World.getMap().debugWin();
            }
                // show weapon iventory for debugging thingie
            else if (input.isShiftDown() && input.wasKeyPressed( Keys.W ))
            {
                // Only flips the flag; the list itself appears when drawWeaponOrganization runs.
                m_drawWeaponOrganization = !m_drawWeaponOrganization;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.R ))
            {
            }
            else if (input.isShiftDown() && input.wasKeyPressed( Keys.R ))
            {
                playerUnit.refillAllWeaponAmmo();
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.OemPlus ))
            {
                // Ctrl+= and Ctrl+- step the BookAnimation angle count forwards or backwards.
                BookAnimation.cycleNumAnglesForwards();
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.OemMinus ))
            {
                BookAnimation.cycleNumAnglesBackwards();
            }
                // god mode 
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.G ))
            {
                // Turning god mode on heals the first player unit fully and sets the damage
                // multiplier to 100; turning it off sets the multiplier back to 1. Invincibility
                // follows god mode either way, so turning it off also clears invincibility set by
                // Ctrl+T.
                ConfigOptions.GodMode = !ConfigOptions.GodMode;
                if (ConfigOptions.GodMode)
                {
                    PlayerManager.getFirstPlayerUnit().healFraction( 1f );
                    ConfigOptions.DamageMultiplier = 100;
                }
                else
                {
                    ConfigOptions.DamageMultiplier = 1;
                }
                ConfigOptions.Invincibility = ConfigOptions.GodMode;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.K ))
            {
                // Ctrl+K toggles guaranteed critical hits.
                ConfigOptions.GuranteeCrit = !ConfigOptions.GuranteeCrit;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.O ))
            {
                // Ctrl+O toggles tutorials; Ctrl+E toggles extent drawing, which drawCircle
                // depends on.
                ConfigOptions.TutorialsOn = !ConfigOptions.TutorialsOn;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.A ))
            {
                ConfigOptions.UseAnimations = !ConfigOptions.UseAnimations;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.E ))
            {
                ConfigOptions.DrawExtents = !ConfigOptions.DrawExtents;
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.X ))
            {
            }
                // add some xp at the player's current location
                // shift+e
            else if (input.isShiftDown() && input.isKeyDown( Keys.E ))
            {
                // Uses isKeyDown rather than wasKeyPressed, so 200 experience is granted at the
                // player unit's location on every frame Shift+E is held.
                player.grantExperience( 200, playerUnit.getLocation() );
            }
                // add basic upgrades
            else if (input.isShiftDown() && input.wasKeyPressed( Keys.N ))
            {
                // Shift+N runs one generator build tick and marks an upgrade as available.
                GeneratorManager.buildTick();
                GeneratorManager.UpgradeAvailable = true;
            }
                // equip a random loadout
            else if (playerUnit != null && input.isCtrlDown() && input.wasKeyPressed( Keys.U ))
            {
                // Ctrl+U replaces guesswork with a random set from equipRandomLoadout; the null
                // test keeps it from running without a player unit.
                equipRandomLoadout();
            }
            else if (playerUnit != null && input.isShiftDown() && input.wasKeyPressed( Keys.U ))
            {
                // Shift+U grants a fixed kit: weapons with their loadout packages, two unlocked
                // techs, schematics, money, two large experience grants, a goal piece and three
                // unlocked upgrades.
                playerUnit.pickupWeapon( "Hammer" );
                playerUnit.pickupWeapon( "Roll" );
                playerUnit.pickupWeapon( "Repeater" );
                playerUnit.pickupWeapon( "HealthPotion" );
                playerUnit.pickupWeapon( "ShieldBash" );
                playerUnit.pickupWeapon( "Longbow" );

                // Each weapon picked up above has its loadout package loaded under the same name.
                IAssetManager assetManager = AssetManager.Instance;
                assetManager.loadPackage( "Hammer", CMID.WEAPON_LOADOUT );
                assetManager.loadPackage( "Roll", CMID.WEAPON_LOADOUT );
                assetManager.loadPackage( "Repeater", CMID.WEAPON_LOADOUT );
                assetManager.loadPackage( "HealthPotion", CMID.WEAPON_LOADOUT );
                assetManager.loadPackage( "ShieldBash", CMID.WEAPON_LOADOUT );
                assetManager.loadPackage( "Longbow", CMID.WEAPON_LOADOUT );

                PlayerTechManager.unlockWeapon( "Hammer_Whirlwind" );
                PlayerTechManager.unlockWeapon( "Longbow_BouncingShot" );
                playerUnit.pickupWeapon( "Repeater_TwirlShot" );

                PlayerTechManager.pickupSchematic( "Hammer_Seed" );
                PlayerTechManager.pickupSchematic( "Repeater_Seed" );
                PlayerTechManager.pickupSchematic( "Longbow_Seed" );
                PlayerTechManager.pickupSchematic( "City_Plant01" );

                ProgressHelper.depositMoney( 400 );

                player.grantExperience( 99999999, playerUnit.getLocation() );
                player.grantExperience( 99999999, playerUnit.getLocation() );

                // grant a goal piece
                ProgressHelper.pickUpGoalPiece();

                // Upgrades are unlocked by setting their names in the UPGRADES_UNLOCKED flag set.
                ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "LifeSteal" );
                ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "PlusHealth" );
                ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, "PlusAllCritMinusHealth" );

            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.H ))
            {
                // Ctrl+H calls the player unit's max-health debug toggle with 0.5.
                playerUnit.debugToggleMaxHealth( 0.5f );
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.Q ))
            {
                // Ctrl+Q restarts the current map with NOLOAD after erasing its saved progress;
                // see resetMap.
                resetMap( World.BeginRequest.NOLOAD );
            }
            else if (input.isCtrlDown() && input.wasKeyPressed( Keys.J ))
            {
                ConfigOptions.FishEye = !ConfigOptions.FishEye;
            }

            // This and the blocks below sit outside the else-if chain, so they run in the same
            // frame as any branch above. Brightness changes by 0.002 per frame while held, so 60
            // held frames shift it by 0.12.
            if (input.isShiftDown() && input.isKeyDown( Keys.OemPlus ))
            {
                App.getLightComponent().adjustBrightness( 0.002f );
            }
            else if (input.isShiftDown() && input.isKeyDown( Keys.OemMinus ))
            {
                App.getLightComponent().adjustBrightness( -0.002f );
            }

            // Ctrl plus the wheel zooms by a fixed factor per frame, 0.9 for a negative change or
            // 1.1 for a positive one, whatever the size of the change. A middle click resets zoom
            // only in a frame with no wheel movement.
            if (input.isCtrlDown())
            {
                int change = input.getScrollWheelChange();
                if (change < 0)
                {
                    Camera.zoom( 0.9f );
                }
                else if (change > 0)
                {
                    Camera.zoom( 1.1f );
                }
                else if (input.wasMouseButtonPressed( MouseButtons.Middle ))
                {
                    Camera.resetZoom();
                }
            }

            // Shift plus an arrow pans the camera by one unit per frame. Only one direction
            // applies per frame, in the order Left, Right, Up, Down.
            if (input.isShiftDown())
            {
                if (input.isKeyDown( Keys.Left ))
                {
                    Camera.move( new Vector2( -1, 0 ) );
                }
                else if (input.isKeyDown( Keys.Right ))
                {
                    Camera.move( new Vector2( 1, 0 ) );
                }
                else if (input.isKeyDown( Keys.Up ))
                {
                    Camera.move( new Vector2( 0, -1 ) );
                }
                else if (input.isKeyDown( Keys.Down ))
                {
                    Camera.move( new Vector2( 0, 1 ) );
                }
            }

            // F1 to F6 need no modifier. Each opens one debug screen, and only one per frame.
            if (input.wasKeyPressed( Keys.F1 ))
            {
                debugOpenArsenal();
            }
            else if (input.wasKeyPressed( Keys.F2 ))
            {
                debugOpenDistillery();
            }
            else if (input.wasKeyPressed( Keys.F3 ))
            {
                debugOpenForge();
            }
            else if (input.wasKeyPressed( Keys.F4 ))
            {
                debugOpenShrine();
            }
            else if (input.wasKeyPressed( Keys.F5 ))
            {
                debugOpenMemorial();
            }
            else if (input.wasKeyPressed( Keys.F6 ))
            {
                debugOpenLostAndFound();
            }

            // The configured debug button, cast from its stored value to Buttons, must be held
            // while a D-pad direction is pressed.
            if (input.isButtonDown( (Buttons)ConfigOptions.DebugKey ))
            {
                if (input.wasButtonPressed( Buttons.DPadDown ))
                {
                    debugOpenShrine();
                }
                else if (input.wasButtonPressed( Buttons.DPadLeft ))
                {
                    debugOpenArsenal();
                }
                else if (input.wasButtonPressed( Buttons.DPadRight ))
                {
                    debugOpenDistillery();
                }
                else if (input.wasButtonPressed( Buttons.DPadUp ))
                {
                    debugOpenForge();
                }
            }

            // Enabled by Ctrl+T. If the debug button is also held, a D-pad press both opens a
            // screen above and pans the camera here.
            if (ConfigOptions.EasyDebugKeys)
            {
                if (input.wasButtonPressed( Buttons.RightShoulder ))
                {
                    World.togglePause();
                }

                // The counter rises every frame this block runs. A LeftShoulder press steps once
                // and resets it to 0. While held, the counter must exceed 4 again, reaching 5 on
                // the fifth frame, so stepping repeats every five frames.
                ++s_framesSinceLastStep;
                if (input.wasButtonPressed( Buttons.LeftShoulder ) ||
                    ( input.isButtonDown( Buttons.LeftShoulder ) && ( s_framesSinceLastStep > 4 ) ))
                {
                    World.stepFrame();
                    s_framesSinceLastStep = 0;
                }

                // LeftStick toggles camera tracking of players; RightStick takes a screenshot.
                if (input.wasButtonPressed( Buttons.LeftStick ))
                {
                    Camera.toggleTrackPlayers();
                }

                if (input.wasButtonPressed( Buttons.RightStick ))
                {
                    App.TakeScreenshot();
                }

                // D-pad pans continuously while held, with one direction per frame.
                if (input.isButtonDown( Buttons.DPadLeft ))
                {
                    Camera.move( new Vector2( -1, 0 ) );
                }
                else if (input.isButtonDown( Buttons.DPadRight ))
                {
                    Camera.move( new Vector2( 1, 0 ) );
                }
                else if (input.isButtonDown( Buttons.DPadUp ))
                {
                    Camera.move( new Vector2( 0, -1 ) );
                }
                else if (input.isButtonDown( Buttons.DPadDown ))
                {
                    Camera.move( new Vector2( 0, 1 ) );
                }
            }
        }

        /// <summary>
        /// Unlocks all tech before opening the loadout screen, so the screen is built after
        /// everything is unlocked. InGameLoad is set before the screen is added.
        /// </summary>
        private static void debugOpenArsenal()
        {
            PlayerTechManager.unlockAllTech();
            WeaponLoadoutScreen screen = new WeaponLoadoutScreen( App.getScreenManager(), null );
            screen.InGameLoad = true;
            App.getScreenManager().AddScreen( screen );
        }
        /// <summary>
        /// Marks every upgrade in the first player unit's data as unlocked, then opens the upgrade
        /// loadout screen with true as its third argument.
        /// </summary>
        private static void debugOpenDistillery()
        {
            foreach (UpgradeData data in PlayerManager.getFirstPlayerUnit().getData().Upgrades)
            {
                ProgressManager.setFlag( ProgressManager.FlagSet.UPGRADES_UNLOCKED, data.m_name );
            }
            App.getScreenManager().AddScreen( new UpgradeLoadoutScreen( App.getScreenManager(), null, true ) );
        }
        /// <summary>
        /// Each of these helpers pushes a new screen onto the screen manager, passing null as the
        /// second constructor argument.
        /// </summary>
        private static void debugOpenShrine()
        {
            App.getScreenManager().AddScreen( new EnemyUpgradeScreen( App.getScreenManager(), null ) );
        }
        private static void debugOpenForge()
        {
            App.getScreenManager().AddScreen( new WeaponUpgradeScreen( App.getScreenManager(), null ) );
        }
        private static void debugOpenMemorial()
        {
            App.getScreenManager().AddScreen( new QuestProgressScreen( App.getScreenManager(), null ) );
        }

        private static void debugOpenLostAndFound()
        {
            App.getScreenManager().AddScreen( new ItemPurchaseScreen( App.getScreenManager(), null ) );
        }

        /// <summary>
        /// Ends the world, then reads the map before World.clearState. The map's name is used both
        /// to erase its saved progress and to build the full name for the restart request, which
        /// uses the given BeginRequest.
        /// </summary>
        public static void resetMap( World.BeginRequest request )
        {
            World.end( false );
            Map map = World.getMap();
            World.clearState();

            ProgressHelper.eraseMapProgress( map.getName() );

            World.requestBegin( Map.getFullName( map.getName() ), request );
        }

        /// <summary>
        /// Equips the first player unit with three fixed items, then one random ranged weapon, one
        /// random melee weapon and one random super. Each pickupWeapon call is paired with a
        /// loadPackage call on the same name.
        /// </summary>
        public static void equipRandomLoadout()
        {
            IAssetManager assetManager = AssetManager.Instance;
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            // Roll
            playerUnit.pickupWeapon( "Roll" );
            assetManager.loadPackage( "Roll", CMID.WEAPON_LOADOUT );
            // Health
            playerUnit.pickupWeapon( "HealthPotion" );
            assetManager.loadPackage( "HealthPotion", CMID.WEAPON_LOADOUT );

            playerUnit.pickupWeapon( "ShieldBash" );
            assetManager.loadPackage( "ShieldBash", CMID.WEAPON_LOADOUT );

            // Random ranged weapon
            List<String> RangedOptions = new List<string>(
            new String[]{
                "Repeater",
                "Longbow",
                "Rifle",
                "Shotgun",
                "Revolvers",
                "Mortar",
                "Cannon"
            } );

            // The chosen ranged name is reused later to decide which weapon-specific supers join
            // the super pool.
            String rangedString = RandomMath.RandomString( RangedOptions );
            playerUnit.pickupWeapon( rangedString );
            assetManager.loadPackage( rangedString, CMID.WEAPON_LOADOUT );
            // Random melee weapon
            List<String> meleeOptions = new List<string>(
            new String[]{
                "Hammer",
                "Machete",
                "Spear",
                "Flamethrower"
            } );

            // The chosen melee name likewise adds its own pair of supers to the pool.
            String meleeString = RandomMath.RandomString( meleeOptions );
            playerUnit.pickupWeapon( meleeString );
            assetManager.loadPackage( meleeString, CMID.WEAPON_LOADOUT );

            // Random super

            List<String> superOptions = new List<string>(
            new String[]{
                "Mine",
                "Grenade",
                "Shield_SummonSquirt",
                "PlayerStealth",
                "PlayerDopplewalk",
                "PlayerDopplewalk"
            } );
            // The loop adds the pair matching the chosen ranged weapon and the pair matching the
            // chosen melee weapon four times each. For Longbow and Hammer the pool becomes 6 + 4×4
            // = 22 entries, 16 of them specific to those weapons, which makes a specific super
            // likely if RandomString picks entries evenly.
            for (int i = 0; i < 4; i++)
            {
                if (rangedString.Equals( "Repeater" ))
                {
                    superOptions.Add( "Repeater_TwirlShot" );
                    superOptions.Add( "Repeater_TranqDart" );
                }
                else if (rangedString.Equals( "Longbow" ))
                {
                    superOptions.Add( "Longbow_BouncingShot" );
                    superOptions.Add( "Longbow_ArrowStorm" );
                }
                else if (rangedString.Equals( "Rifle" ))
                {
                    superOptions.Add( "Rifle_LaserShot" );
                    superOptions.Add( "Rifle_StickyBomb" );
                }
                else if (rangedString.Equals( "Shotgun" ))
                {
                    superOptions.Add( "Shotgun_FullAuto" );
                    superOptions.Add( "Shotgun_BulletRain" );
                }
                else if (rangedString.Equals( "Revolvers" ))
                {
                    superOptions.Add( "Revolvers_MagnumShot" );
                    superOptions.Add( "Revolvers_FullAuto" );
                }
                else if (rangedString.Equals( "Mortar" ))
                {
                    superOptions.Add( "Mortar_SummonTurret" );
                    superOptions.Add( "Mortar_MultiShot" );
                }
                else if (rangedString.Equals( "Cannon" ))
                {
                    superOptions.Add( "Cannon_RocketStorm" );
                    superOptions.Add( "Cannon_Bomblettes" );
                }

                if (meleeString.Equals( "Hammer" ))
                {
                    superOptions.Add( "Hammer_Whirlwind" );
                    superOptions.Add( "Hammer_GroundPound" );
                }
                else if (meleeString.Equals( "Machete" ))
                {
                    superOptions.Add( "Machete_BladeStorm" );
                    superOptions.Add( "Machete_GhostBlade" );
                }
                else if (meleeString.Equals( "Spear" ))
                {
                    superOptions.Add( "Spear_Spin" );
                    superOptions.Add( "Spear_Jump" );
                }
                else if (meleeString.Equals( "Flamethrower" ))
                {
                    superOptions.Add( "Flamethrower_Whirlwind" );
                    superOptions.Add( "Flamethrower_Nova" );
                }
            }

            // The super is picked up and its package loaded the same way as the other weapons.
            String superString = RandomMath.RandomString( superOptions );
            playerUnit.pickupWeapon( superString );
            assetManager.loadPackage( superString, CMID.WEAPON_LOADOUT );
        }

        /// <summary>
        /// Returns at once unless DebugDraw is on. Otherwise draws the selected message list, then
        /// each unit's movement AI overlay, then the grid overlay.
        /// </summary>
        public static void Draw( SpriteBatch spriteBatch )
        {
            if (!ConfigOptions.DebugDraw)
            {
                return;
            }

            drawRecentMessages( spriteBatch );

            foreach (Unit unit in UnitManager.getAll())
            {
                // Units whose move AI is null are skipped.
                MoveAI moveAI = unit.AI.getMoveAI();
                if (moveAI != null)
                {
                    moveAI.DebugDraw( spriteBatch );
                }
            }

            GridManager.DebugDraw( spriteBatch );
        }

        /// <summary>
        /// Draws two columns: stored weapons under a header at (100, 100), and the first player
        /// unit's weapons under a header 200 pixels to the right. Names sit 50 pixels apart below
        /// each header.
        /// </summary>
        private static void drawWeaponOrganization( SpriteBatch spriteBatch )
        {
            if (!m_drawWeaponOrganization)
            {
                return;
            }

            Vector2 pos = new Vector2( 100, 100 );

            GUIComponentText raw = new GUIComponentText( pos );
            raw.setText( "Weapon Store" );
            raw.Draw( spriteBatch );

            foreach (Weapon w in PlayerTechManager.getStoredWeapons())
            {
                pos.Y += 50;

                raw = new GUIComponentText( pos );
                raw.setText( w.getName() );
                raw.Draw( spriteBatch );
            }

            // Moves to the second column and back to the header row.
            pos.X += 200;
            pos.Y = 100;
            raw = new GUIComponentText( pos );
            raw.setText( "Weapon Arsenal" );
            raw.Draw( spriteBatch );

            foreach (Weapon w in PlayerManager.getFirstPlayerUnit().getWeapons())
            {
                pos.Y += 50;

                raw = new GUIComponentText( pos );
                raw.setText( w.getName() );
                raw.Draw( spriteBatch );
            }
        }

        /// <summary>
        /// These validators are Conditional on DEBUG, so calls to them and their argument
        /// expressions are removed in other builds.
        /// </summary>
        [Conditional( "DEBUG" )]
        static public void validateObject( String name, Object obj )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateFloat( float value )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateFloat( String name, float value )
        {
            if (!float.IsInfinity( value ) &&
                !float.IsNegativeInfinity( value ))
            {
            }
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateDouble( double value )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateDouble( String name, double value )
        {
            if (!double.IsInfinity( value ) &&
                !double.IsNegativeInfinity( value ))
            {
            }
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateVector2( Vector2 vector )
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void validateVector2( String name, Vector2 vector )
        {
            if (!float.IsInfinity( vector.X ) &&
                !float.IsInfinity( vector.Y ) &&
                !float.IsNegativeInfinity( vector.X ) &&
                !float.IsNegativeInfinity( vector.Y ) &&
                !float.IsNaN( vector.X ) &&
                !float.IsNaN( vector.Y ))
            {
            }
        }
        //--------------------------------------------------------------------------------
        [Conditional( "TRACE" )]
        static public void initLog( string logFile, IGameConsole gameConsole )
        {
            // FileMode.Create creates the log file or truncates an existing one. With AutoFlush
            // on, each trace write is flushed to the file immediately.
            TextWriterTraceListener twtl = new TextWriterTraceListener( new FileStream( logFile, FileMode.Create ) );

            Trace.AutoFlush = true;
            Trace.Listeners.Add( twtl );

            // The game console listener is optional and is added only when a console is supplied.
            if (gameConsole != null)
            {
                Trace.Listeners.Add( new GameConsoleTraceListener( gameConsole ) );
            }
        }

        //--------------------------------------------------------------------------------
        [Conditional( "TRACE" )]
        static public void logMessage( String format, params object[] args )
        {
            // When Logging is off, the method returns before the format string is used.
            if (!ConfigOptions.Logging)
            {
                return;
            }

            string.Format( format, args );
        }
        //--------------------------------------------------------------------------------
        [Conditional( "TRACE" )]
        static public void logError( String format, params object[] args )
        {
            if (!ConfigOptions.Logging)
            {
                return;
            }

            string.Format( format, args );
        }
        //--------------------------------------------------------------------------------
        [Conditional( "TRACE" )]
        static public void shutdownLog()
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional( "DEBUG" )]
        static public void addOnScreenText( String format, params object[] args )
        {
            string.Format( format, args );
        }

        /// <summary>
        /// Stores the text prefixed with the current frame under its category, creating the
        /// category's list on first use. For example, "spawned" in frame 120 is stored as "Frame
        /// 120 : spawned".
        /// </summary>
        [Conditional( "DEBUG" )]
        static public void addOnScreenText( String str, DebugText textType )
        {
            String debugText = "Frame " + World.getFrame() + " : " + str;
            List<String> messages;

            if (m_logMessages.TryGetValue( textType, out messages ))
            {
                messages.Add( debugText );
            }
            else
            {
                messages = new List<string>();
                messages.Add( debugText );
                m_logMessages.Add( textType, messages );
            }

            // When no list is displayed (index 0), Default and PerfTimer text also appears as the
            // live message, without the frame prefix.
            if (m_messageTypeDisplayIndex == 0)
            {
                if (textType == DebugText.Default || textType == DebugText.PerfTimer)
                {
                    // The text is passed as an argument to "{0}" rather than used as the format,
                    // so braces inside it are not read as placeholders.
                    displayLiveMessage( "{0}", str );
                }
            }
        }

        /// <summary>
        /// Draws nothing at index 0. Otherwise draws a "Category:" header at (25, 50), then up to
        /// the last 38 stored messages, each 25 pixels lower.
        /// </summary>
        private static void drawRecentMessages( SpriteBatch spriteBatch )
        {
            if (m_messageTypeDisplayIndex <= 0)
            {
                return;
            }

            // Index 1 maps to Scripts, index 2 to ScriptVariables, and so on.
            DebugText messageType = (DebugText)( m_messageTypeDisplayIndex - 1 );

            // ScriptVariables is drawn by ScriptManager instead of from the stored list.
            if (messageType == DebugText.ScriptVariables)
            {
                ScriptManager.debugDraw( spriteBatch );
                return;
            }

            DrawManager.StringDrawable sd = DrawManager.getStringDrawable();
            sd.Font = AssetManager.getFont( FENRELIX.Code.GUI.Fonts.DEBUG );
            sd.Color = Color.White;
            sd.Outline = true;
            sd.OutlineColor = Color.Black;
            sd.Location = new Vector2( 25f, 50f );

            // The header is drawn while the pooled builder is still alive; sd.Text is set to a new
            // builder before each later draw.
            using (PooledStringBuilder psb = PooledStringBuilder.create())
            {
                psb.Text.Append( messageType );
                psb.Text.Append( ":" );
                sd.Text = psb.Text;

                DrawManager.DrawString( spriteBatch, sd );
            }

            StringBuilder sb;
            sd.Location.Y += 25f;

            int LINE_COUNT = 38;
            List<string> logMessages;
            // A category with no messages yet shows only its header.
            if (!m_logMessages.TryGetValue( messageType, out logMessages ))
            {
                return;
            }

            int start = Math.Max( 0, logMessages.Count - LINE_COUNT );
            // One builder is reused for every line by resetting its Length before each append.
            sb = new StringBuilder( 392 );
            for (int i = start; i <= logMessages.Count - 1; i++)
            {
                sb.Length = 0;
                sb.Append( logMessages[i] );
                sd.Text = sb;

                DrawManager.DrawString( spriteBatch, sd );
                sd.Location.Y += 25f;
            }
        }

        public static void onWorldReset()
        {
            // Clears every category; addOnScreenText recreates lists as new text arrives.
            m_logMessages.Clear();
        }

        /// <summary>
        /// Does nothing unless DebugMessages is on. While the previous animation is still running,
        /// only its text changes. Otherwise a new three-second, left-justified animation is created
        /// at screen position (25, 400).
        /// </summary>
        public static void displayLiveMessage( string format, params object[] args )
        {
            if (!ConfigOptions.DebugMessages)
            {
                return;
            }

            string text = string.Format( format, args );
            if (m_debugText != null && !m_debugText.isFinished())
            {
                m_debugText.setText( text );
            }
            else
            {
                m_debugText = AnimationManager.createTextAnimation( new Vector2( 25, 400 ) );
                m_debugText.setDuration( 3f );
                m_debugText.setJustification( Justification.LEFT );
                m_debugText.setFont( FENRELIX.Code.GUI.Fonts.DEBUG );
                m_debugText.setColor( Color.White );
                m_debugText.setOutlineColor( Color.Black );
                m_debugText.setText( text );
                m_debugText.useScreenLocation();
            }
        }

        /// <summary>
        /// Copies depth first. Hidden directories are skipped with all their contents, read-only
        /// files are skipped, and other files overwrite same-named files in the target. Hidden
        /// files inside visible directories are still copied.
        /// </summary>
        private static void CopyFilesRecursively( DirectoryInfo source, DirectoryInfo target )
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    continue;
                }
                // CreateSubdirectory also returns the directory when it already exists, so
                // repeated hot loads reuse existing target folders.
                CopyFilesRecursively( dir, target.CreateSubdirectory( dir.Name ) );
            }

            foreach (FileInfo file in source.GetFiles())
            {
                if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    continue;
                }
                file.CopyTo( Path.Combine( target.FullName, file.Name ), true );
            }
        }

        /// <summary>
        /// Copies content from a Content\Game folder two levels above the content root into the
        /// Game folder under the content root, then reloads game data. For a root A\B\C, the source
        /// is A\Content\Game\ and the target is A\B\C\Game\. The root needs at least two parent
        /// directories.
        /// </summary>
        private static void HotLoad()
        {
            string bastionContentDirectory = AssetManager.getRootDirectory();

            DirectoryInfo dir = new DirectoryInfo( bastionContentDirectory );

            string platformsToModify = dir.Parent.Parent.FullName;

            // Paths are built with backslashes and then passed through ConvertWinPath before use.
            platformsToModify += "\\Content\\Game\\";

            string platformsToRun = bastionContentDirectory + "\\Game\\";

            DirectoryInfo source = new DirectoryInfo( CustomContentManager.ConvertWinPath( platformsToModify ) );
            DirectoryInfo target = new DirectoryInfo( CustomContentManager.ConvertWinPath( platformsToRun ) );

            CopyFilesRecursively( source, target );

            // Reads game data after the copy, so the newly copied files are the ones loaded.
            GameDataManager.readGameData();
        }

        [Conditional( "DEBUG" )]
        static public void AddConsoleCommands( IGameConsole console )
        {
            // Binds a console command named HotLoad; its arguments are ignored.
            console.BindCommandHandler( "HotLoad", delegate ( IGameConsole c, GameTime time, string[] args )
           {
               HotLoad();
           } );
        }


        [Conditional( "DEBUG" )]
        static public void drawCircle( Vector2 location, Color color, string text )
        {
            // Draws nothing unless extent drawing is on (toggled by Ctrl+E).
            if (!ConfigOptions.DrawExtents)
            {
                return;
            }

            // Spawns a half-opaque circle effect on the overlay layer at the given location,
            // scaled to 0.23 and labelled in black big-letter text, with a fade transform created
            // from 0 to 1, then adds it to the current map.
            TextVisualFx fx = TextVisualFx.create( "Circle", location, 0f, World.getMap() );
            fx.DrawLayer = DrawLayer.OVERLAY;
            fx.setColor( color.setOpacity( 0.5f ) );
            fx.Scale = 0.23f;
            fx.Text.setText( text );
            fx.Text.setTextColor( Color.Black );
            fx.Text.setFont( FENRELIX.Code.GUI.Fonts.BIG_LETTERS );
            FadeTransform trans = FadeTransform.create( fx, 0.0f, 1.0f );
            fx.addTransform( trans );

            World.getMap().addVisualFx( fx );
        }
    }
}
