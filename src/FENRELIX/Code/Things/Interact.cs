/*
 * Runs the interaction attached to one world thing. It decides whether the thing can be used,
 * optionally asks for confirmation, and applies the configured effects of a use: refilling ammo,
 * healing, banking goal pieces, changing maps, opening screens and upgrading weapons. It also
 * picks and plays conversations and places generators on build plots. Use counts, toggle state,
 * the last use time, the current conversation and the placed plant are all kept per instance.
 * Callers check isUseableBy before confirmUse or use, and a conversation must be chosen by
 * checkNextConversation or startConversation before onConversationComplete runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code;
using FENRELIX;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;


namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Pairs a read-only InteractData configuration with the mutable state of one owner, so two
    /// things sharing the same data still count uses and cooldowns separately.
    /// </summary>
    public class Interact
    {
        // attributes
        #region attributes
        protected ConversationData      m_currentConversation;
        /// <summary>
        /// Set to true by onConversationComplete and back to false by onNewConversation;
        /// isConversationComplete reads it.
        /// </summary>
        private bool                    m_conversationComplete;
        /// <summary>
        /// Indicator that a conversation is waiting. It is created only while null and is cancelled
        /// and cleared in startConversation, so at most one exists per instance.
        /// </summary>
        private Animation               m_conversationAvailableFx;
        #endregion


        // properties
        #region properties
        public Thing                    Owner { get; private set; }
        public InteractData                      Data { get; private set; }
        /// <summary>
        /// External on/off switch; isUseable checks it last.
        /// </summary>
        public bool                     Enabled { get; set; }
        /// <summary>
        /// Set by plant(). While it holds a plant that is not dead, isUseable treats the plot as
        /// occupied and only allows an upgrade.
        /// </summary>
        public Thing                        Plant { get; private set; }
        /// <summary>
        /// Starts at Data.NumUses and drops by one per use; at zero or below isUseable refuses, so
        /// a NumUses of 0 makes the thing unusable from the start.
        /// </summary>
        private int                     RemainingUses { get; set; }
        /// <summary>
        /// Flipped after each use only when Data.IsToggle is set; it chooses between OnUseAnimation
        /// and ToggleOffAnimation.
        /// </summary>
        private bool                    ToggleState { get; set; }
        /// <summary>
        /// World time of the latest use, starting at 0, compared with Data.Cooldown in isUseable.
        /// </summary>
        private float                   LastUseTime { get; set; }

        #endregion

        // methods
        #region methods

        public Interact(Thing owner, InteractData data )
        {
            Owner = owner;
            Data = data;
            RemainingUses = Data.NumUses;
            Enabled = true;
        }

        /// <summary>
        /// Checks apply in order: remaining uses, occupied build plot, nearby enemies, cooldown,
        /// Enabled. The occupied-plot branch returns its own answer, so the later checks are never
        /// reached for an occupied plot.
        /// </summary>
        public bool isUseable()
        {
            if( RemainingUses <= 0 )
                return false;

            if( Data.BuildPlot == true && Plant != null && Plant.LifeStatus != LifeStatus.DEAD ) // already occupied
            {
                // An occupied plot can only be used as an upgrade, and only while GeneratorManager
                // allows upgrades; use() opens that window when Data.AllowStructureUpgrade is set.
                if( !GeneratorManager.UpgradeAvailable )
                    return false;

                Generator plant = Plant as Generator;
                if( plant == null )
                    return false;

                GeneratorData plantData = plant.getGeneratorData();
                // RankGraphics caps the rank: with 3 entries and a rank counter of 3, no further
                // upgrade is offered. With no entries there is no cap.
                if( plantData.RankGraphics.Count > 0 && ProgressManager.getCounterValue( ProgressManager.CounterSet.STRUCTURE_RANKS, plant.getName() ) >= plantData.RankGraphics.Count )
                    return false;

                return true;
            }

            if( Data.NoEnemiesInDistance > 0f )
            {
                // Squared distances are compared so no square root is needed; for example,
                // NoEnemiesInDistance 10 is checked against 100.
                double distanceSqrd = Functions.sqr( Data.NoEnemiesInDistance );
                // Enmity is judged relative to the first player unit, whoever the user is. Only
                // targetable enemies block use.
                List<Unit> enemies = UnitManager.getUnfriendlyUnits( PlayerManager.getFirstPlayerUnit() );
                foreach( Unit enemy in enemies )
                    if( enemy.isTargetable() && Functions.distanceSqrd( Owner, enemy ) < distanceSqrd )
                        return false;
            }

            if( Data.Cooldown > 0f )
            {
                // Example: last use at 12 with Cooldown 5 blocks use until world time passes 17.
                if( !World.isTimePast( LastUseTime + Data.Cooldown ) )
                    return false;
            }

            if( Enabled == false )
                return false;

            return true;
        }

        public bool isUseableBy( Unit user )
        {   
            // With both refill and heal configured, use is refused only when the user is at full
            // health and the named weapon is also full; either need alone allows it.
            if( Data.RefillWeaponAmmo != null && Data.HealsUser == true )
            {
                if( user.isAtMaxHealth() == true )
                {
                    Weapon weapon = user.getWeapon( Data.RefillWeaponAmmo );

                    if( weapon != null && weapon.isAmmoFull() == true )
                        return false;
                }
            }
            else if( Data.RefillWeaponAmmo != null )
            {
                Weapon weapon = null;

                // "SPECIAL" selects whatever weapon is equipped in the special slot instead of a
                // weapon by name.
                if( Data.RefillWeaponAmmo == "SPECIAL" )
                    weapon = user.getEquippedWeapon( Weapon.SlotType.SPECIAL );
                else
                    weapon = user.getWeapon( Data.RefillWeaponAmmo );

                // A user who lacks the weapon is not blocked here.
                if( weapon != null && weapon.isAmmoFull() == true )
                    return false;
            }
            else if( Data.HealsUser == true )
            {
                if( user.isAtMaxHealth() == true )
                    return false;
            }

            // Spending a goal piece requires the player to be carrying at least one.
            if( Data.SpendGoalPiece == true && ProgressHelper.getGoalPiecesOnPlayer() <= 0 )
                return false;
            
            // Checks that depend on the user come first; the general checks in isUseable decide
            // the rest.
            return isUseable();
        }

        public void onUseable()
        {
            // Only an owner with an unuseable animation can have been switched away from its
            // default, so only then is the default restored.
            if( Data.UnuseableAnimation != null ) // if usable, go back to default animation - could be changed multiple times
                Owner.setDefaultAnimation();
        }

        public void onUnuseable()
        {
            Owner.setAnimation( Data.UnuseableAnimation );
        }

        private void onUsedUp()
        {
            // Runs once, when RemainingUses goes from 1 to 0, to show that the thing is spent.
            Owner.desaturate();
        }

        /// <summary>
        /// Sends orbs from the owner to every generator that is a build plot. The orb count is a
        /// random factor from RandomInt(5, 15) times the number of targets; for example, 10 × 4
        /// plots gives 40 orbs. Every generator, not only the targets, is then told a goal piece
        /// was banked.
        /// </summary>
        private void createOrbEffect()
        {
            TextureHandle texture = AssetManager.getTexture( "Loot\\Orb" );
            // Filtering runs on a new set, so the manager's own collection is not changed.
            HashSet<Generator> targets = new HashSet<Generator>( GeneratorManager.getAll() );
            targets.RemoveWhere( delegate( Generator g )
                {
                    return !g.isBuildPlot();
                } );

            float lingerTime = 3f;
            int count = ( ( RandomMath.RandomInt( 5, 15 ) ) * targets.Count );
            OrbEffect effect = new OrbEffect( Owner.Location, World.getMap(), count, targets, texture, lingerTime );
            World.getMap().addVisualFx( effect );

            foreach( Generator g in GeneratorManager.getAll() )
                g.onGoalPieceBanked();
        }

        public void confirmUse( Unit user )
        {
            // After the CompletedCourse flag is set, the dialog is skipped and use happens at once
            // when no schematic or weapon loot on the map is currently useable.
            if( Data.RequireUseableSeedToConfirm == true && ProgressManager.hasFlag( ProgressManager.FlagSet.LOCAL_SCRIPTS, "CompletedCourse" ) )
            {
                bool endurableFound = false;
                foreach( Loot loot in LootManager.getAll() )
                {
                    if( loot.Data.TypeOfLoot == LootData.LootType.SCHEMATIC || loot.Data.TypeOfLoot == LootData.LootType.WEAPON )
                    {
                        if( loot.isUseable() == true )
                        {
                            endurableFound = true;
                            break;
                        }
                    }
                }
                if( !endurableFound ) //only seeds which can't be endured or weapons
                {
                    use( user );
                    return;
                }
            }
            // The world is paused while the dialog is up, and both buttons resume it; only confirm
            // goes on to use().
            World.stop();
            ExitConfirmDialog dialog = new ExitConfirmDialog( App.getScreenManager(), GameDataManager.getDisplayName( Data.ConfirmStringId ), 0.85f );
            App.getScreenManager().AddScreen( dialog );
            dialog.OnConfirmButton += delegate()
            {
                dialog.ExitScreen();
                World.resume();
                use( user );
            };
            dialog.OnCancelButton += delegate()
            {
                World.resume();
            };
        }

        /// <summary>
        /// Applies a use in a fixed order. Loading the overmap, a map or the previous map returns
        /// early, so OpenMenu and UpgradeWeapon are skipped when a transition is configured.
        /// </summary>
        public void use( Unit user )
        {
            if( Data.SpendGoalPiece == true )
            {
                ProgressHelper.bankGoalPiece();
                // Banking is recorded at once, while the orb effect is delayed by 3.
                World.addDelayedGameEvent( 3, createOrbEffect );
            }

            if( Data.AllowStructureUpgrade == true )
                GeneratorManager.UpgradeAvailable = true;

            if( Data.RefillWeaponAmmo != null )
            {
                Weapon weapon = null;
                string restoreString = null;
                if( Data.RefillWeaponAmmo == "SPECIAL" )
                {
                    weapon = user.getEquippedWeapon( Weapon.SlotType.SPECIAL );
                    restoreString = GameDataManager.getDisplayName( "Black Tonics Refilled" );
                }
                else
                {
                    weapon = user.getWeapon( Data.RefillWeaponAmmo );
                    restoreString = GameDataManager.getDisplayName( "Health Tonics Refilled" );
                }

                // Refills when the user lacks the weapon or it is not full. The weapon is then
                // looked up again by name so the pickup effect can show if the user now holds it.
                if( weapon == null || weapon.isAmmoFull() == false )
                {
                    user.refillWeaponAmmo( Data.RefillWeaponAmmo, Data.AmmoAmount );

                    if( weapon == null )
                        weapon = user.getWeapon( Data.RefillWeaponAmmo );

                    if( weapon != null && weapon.getData().AmmoIcon != null )
                    {
                        TextureHandle ammoTexture = AssetManager.getTexture( weapon.getData().AmmoIcon );
                        Vector2 source = Owner.getLocation();
                        // Both ends of the effect are moved into screen space because the collect
                        // effect is drawn from screen positions.
                        source = Functions.convertWorldToScreenLocation( ref source );
                        Vector2 final = user.getLocation();
                        final = Functions.convertWorldToScreenLocation( ref final );
                        VisualFx fx = VisualFxFactory.uiCollectAtSpeedFx( ammoTexture, source, final, Color.White, 2000, World.getMap() );
                        fx.DrawLayer = DrawLayer.FLYING; // prevent it from getting buried behind terrain (occurs during out of bounds bounce)
                        World.getMap().addVisualFx( fx );

                        // queue can return null, so status colours are set only when an entry came
                        // back.
                        UnitThoughtBubble.StatusFx fxStatus = user.ThoughtBubble.queue( weapon.getData().AmmoIcon, restoreString, 1f );
                        if( fxStatus != null )
                        {
                            fxStatus.TextColor = new Color( 0, 122, 31 );
                            fxStatus.TextOutlineColor = Color.White;
                        }
                    }
                }
            }

            // Checking for exactly zero makes onUsedUp fire only on the transition from the last
            // use.
            RemainingUses--;
            if( RemainingUses == 0 )
                onUsedUp();

            // Recorded for the cooldown check in isUseable.
            LastUseTime = World.getElapsedTime();
            ScriptManager.onUsed( Owner );

            user.setAnimation( Data.UserAnimation );
            user.applyForce( Owner.getAngle(), Data.UserVelocity, 0 );
            user.applyUpwardForce( Data.UserUpwardVelocity );

            // The animation is chosen before the flip. With IsToggle set, the first use plays
            // OnUseAnimation, the second plays ToggleOffAnimation, and so on.
            if( ToggleState == false ) // toggled off
                Owner.setAnimation( Data.OnUseAnimation );
            else // toggled on
                Owner.setAnimation( Data.ToggleOffAnimation );

            if( Data.IsToggle == true )
                ToggleState = !ToggleState;

            AnimationManager.create( Data.VisualFx, Owner, 0 );
            AnimationManager.create( Data.UserFx, user.getLocation(), 0 );

            AudioManager.PlayCue3D( Data.AudioFx, Owner );
            AudioManager.PlayCue3D( Data.AudioFx2, Owner );

            if( Data.HealsUser )
            {
                // Heals fully, then asks GeneratorManager to look for newly available
                // conversations.
                user.healFraction( 1f );
                GeneratorManager.checkForNewConversations();
            }
            
            if( Data.DestroyOnUse == true )
            {
                // Destroying the owner does not stop this method; the later steps still read
                // Owner.
                Owner.destroy();
            }

            if( Data.Conversations.Count > 0 )
            {
                // The screen receives this instance and works with its conversation methods.
                if( Data.UseChoiceScreen )
                    App.getScreenManager().AddScreen( new ChoiceScreen( App.getScreenManager(), this ) );
                else
                    App.getScreenManager().AddScreen( new ConversationInventoryScreen( App.getScreenManager(), this ) );
            }

            // Each transition fades the camera out for its delay and acts when the fade ends; the
            // return keeps later effects from running on the map being left.
            if( Data.OpenOvermap != null )
            {
                Camera.fadeOut( 0.5f );
                World.addDelayedGameEvent( 0.5f, openOverMap );
                World.addDelayedGameEvent( 0.5f, Camera.fadeIn );
                return;
            }

            if( Data.LoadMap != null )
            {
                Camera.fadeOut( Data.LoadMapDelay );
                World.addDelayedGameEvent( Data.LoadMapDelay, loadMap );
                return;
            }

            if( Data.LoadPreviousMap == true )
            {
                Camera.fadeOut( Data.LoadMapDelay );
                World.addDelayedGameEvent( Data.LoadMapDelay, loadPreviousMap );
                return;
            }

            // The menu opens after OpenMenuDelay, and opening is left to openScreen.
            if( Data.OpenMenu != null )
                World.addDelayedGameEvent( Data.OpenMenuDelay, openScreen );

            if( Data.UpgradeWeapon != null )
            {
                Weapon weapon;
                // Uses the player's own copy of the weapon if present, otherwise the one
                // PlayerTechManager.inspectWeapon returns; once a weapon is found, the owner is
                // removed 2.5 after the level-up screen opens.
                weapon = FENRELIX.Code.Players.PlayerManager.getFirstPlayerUnit().getWeapon( Data.UpgradeWeapon );
                if( weapon == null )
                    weapon = PlayerTechManager.inspectWeapon( Data.UpgradeWeapon );

                if( weapon != null )
                {
                    App.getScreenManager().AddScreen( new WeaponLevelUpScreen( App.getScreenManager(), weapon, null, null ) );
                    World.addDelayedGameEvent( 2.5f, Owner.destroy );
                }
            }
        }

        private void openOverMap()
        {
            Map map = World.getMap();
            App.getScreenManager().AddScreen( new MapLayoutScreen( App.getScreenManager(), null, Data.OpenOvermap, map ) );
        }

        private void loadMap()
        {
            // The target map is unlocked before the load is requested, so it counts as unlocked
            // when entered.
            ProgressHelper.unlockMap( Data.LoadMap );
            World.requestBegin( Map.getFullName( Data.LoadMap ) );
        }

        private void loadPreviousMap()
        {
            // Reloads the map named as previous by the current map.
            World.requestBegin( Map.getFullName( World.getMap().PreviousMapName ) );
        }

        /// <summary>
        /// Reached through the trigger registered in startConversation. DissolveSpeakerOnComplete
        /// is read before checkNextConversation because that call can replace
        /// m_currentConversation.
        /// </summary>
        public void onConversationComplete()
        {
            Owner.setDefaultAnimation();
            m_conversationComplete = true;
            bool dissolveSpeaker = m_currentConversation.DissolveSpeakerOnComplete;
            checkNextConversation();
            GeneratorManager.checkForNewConversations();
            if( dissolveSpeaker == true )
            {
                Owner.destroy();

                // The dissolve effect is built from the destroyed owner's last location and
                // texture, so the speaker appears to fade out where it stood.
                TranslationAnimation dissolveFx = AnimationManager.createTranslationAnimation( Owner.getLocation(), Owner.getTexture() );
                dissolveFx.setDuration( 2f );
                dissolveFx.dissolve( 2f );
                dissolveFx.DrawLayer = DrawLayer.GROUND;
                dissolveFx.filterOverDuration( Color.White );
                dissolveFx.rumbleOverDuration( 0.5f );
            }
        }

        /// <summary>
        /// Polled as the trigger condition: true only when no sound is queued and the narration cue
        /// has stopped.
        /// </summary>
        protected bool isConversationAudioComplete()
        {
            if( AudioHelper.isAnySoundQueued() )
                return false;

            if( AudioManager.IsPlayingCue( m_currentConversation.Narration ) )
                return false;

            return true;
        }

        public bool isConversationComplete()
        {
            return m_conversationComplete;
        }

        private void onNewConversation()
        {
            if( m_conversationAvailableFx == null )
                m_conversationAvailableFx = AnimationManager.create( Data.ConversationAvailableFx, Owner, Owner.getAngle() );

            m_conversationComplete = false;
        }

        /// <summary>
        /// Picks the first entry in Data.Conversations that is not yet completed and is available.
        /// If none qualifies, m_currentConversation and the indicator stay as they were.
        /// </summary>
        public void checkNextConversation()
        {
            foreach( String name in Data.Conversations )
            {
                if( ProgressManager.hasFlag( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE, name ) )
                    continue;

                ConversationData conv = GameDataManager.getConversationData( name );
                if( conv != null && isAvailable( conv ) )
                {
                    m_currentConversation = conv;
                    onNewConversation();
                    break;
                }
            }
        }

        /// <summary>
        /// The loop keeps the last available entry matching the name. If nothing matches, the
        /// conversation chosen earlier is kept, and with none at all the method stops after
        /// clearing the indicator.
        /// </summary>
        public void startConversation( String name )
        {
            foreach( string n in Data.Conversations )
            {
                if( n != name )
                    continue;

                ConversationData conv = GameDataManager.getConversationData( n );
                if( isAvailable( conv ) )
                {
                    m_currentConversation = conv;
                }
            }

            // The waiting indicator is removed whether or not a conversation starts.
            if( m_conversationAvailableFx != null )
            {
                m_conversationAvailableFx.cancel();
                m_conversationAvailableFx = null;
            }

            if( m_currentConversation == null )
                return;

            Owner.stopFlashing();
            Owner.setAnimation( m_currentConversation.Animation );
            // The sound is queued first and the narration second, so isConversationAudioComplete
            // waits for both.
            AudioHelper.QueueCue( m_currentConversation.Sound );
            AudioHelper.QueueCue( m_currentConversation.Narration ); // has to be after queuing audio
            World.addTriggeredGameEvent( isConversationAudioComplete, onConversationComplete );

            // Loot is granted only the first time, because the completion flag is set right after.
            if( !ProgressManager.hasFlag( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE, m_currentConversation.m_name ) )
                LootManager.create( m_currentConversation.Loot, Owner.getLocation() );
            ProgressManager.setFlag( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE, m_currentConversation.m_name );

            ScriptManager.onConversationStart( m_currentConversation );

            if( m_currentConversation.UnlockNewGamePlus )
                FENRELIX.Code.Players.ProgressHelper.unlockNewGamePlus( FENRELIX.Code.Players.ProfileManager.ActiveProfile );
        }

        /// <summary>
        /// Unlike checkNextConversation, this list does not drop completed conversations; it lists
        /// every available one in data order.
        /// </summary>
        public List<string> getAvailableConversations()
        {
            List<string> conversations = new List<string>();
            foreach( string name in Data.Conversations )
            {
                ConversationData conv = GameDataManager.getConversationData( name );

                if( conv != null && isAvailable( conv ) )
                    conversations.Add( conv.m_name );
            }
            return conversations;
        }

        /// <summary>
        /// GodMode allows everything. Each prerequisite only applies when set, and a schematic
        /// prerequisite is met by either a found seed or an unlocked weapon of that name.
        /// </summary>
        private bool isAvailable( ConversationData conversationData )
        {
            if( ConfigOptions.GodMode )
                return true;

            if( conversationData.SchematicPrerequisite != null && !ProgressManager.hasFlag( ProgressManager.FlagSet.SEEDS_FOUND, conversationData.SchematicPrerequisite )
             && !ProgressManager.hasFlag( ProgressManager.FlagSet.WEAPONS_UNLOCKED, conversationData.SchematicPrerequisite ) )
                return false;

            if( conversationData.ConversationPrerequisite != null && !ProgressManager.hasFlag( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE, conversationData.ConversationPrerequisite ) )
                return false;

            if( conversationData.EquippedWeaponPrerequisite != null && !FENRELIX.Code.Players.PlayerManager.getFirstPlayerUnit().hasWeapon( conversationData.EquippedWeaponPrerequisite ) )
                return false;

            if( conversationData.MaxPlayerHealth > 0f )
            {
                PlayerUnit player = PlayerManager.getFirstPlayerUnit();
                // MaxPlayerHealth is an upper bound: with 0.5 the conversation is available only
                // below half health, and with no player unit the check passes.
                if( player != null && player.getHealthFraction() >= conversationData.MaxPlayerHealth )
                    return false;
            }

            // Goal pieces banked and carried are counted together; for example, 2 banked plus 1
            // carried meets a requirement of 3.
            if( conversationData.NumGoalPieces > ( ProgressHelper.getGoalPiecesBanked() + ProgressHelper.getGoalPiecesOnPlayer() ) )
                return false;

            return true;
        }

        private void openScreen()
        {
            openScreen( Data.OpenMenu );
        }

        private void openScreen( string name )
        {
            if( name == null )
                return;

            GameScreen screen = null;
            // Matches exact screen names; an unknown name opens nothing.
            if( name.Equals( "WeaponUpgradeScreen" ) )
                screen = new WeaponUpgradeScreen( App.getScreenManager(), null );
            else if( name.Equals( "WeaponLoadoutScreen" ) )
                screen = new WeaponLoadoutScreen( App.getScreenManager(), null );
            else if( name.Equals( "WeaponLoadoutScreenNoLoadoutAudio" ) )
            {
                // This variant is the loadout screen with loadout audio off and InGameLoad set.
                screen = new WeaponLoadoutScreen( App.getScreenManager(), null );
                ( screen as WeaponLoadoutScreen ).IsLoadoutAudioActive = false;
                ( screen as WeaponLoadoutScreen ).InGameLoad = true;
            }
            else if( name.Equals( "UpgradeLoadoutScreen" ) )
                screen = new UpgradeLoadoutScreen( App.getScreenManager(), null );
            else if( name.Equals( "UpgradeLoadoutScreenNoLoadoutAudio" ) )
            {
                screen = new UpgradeLoadoutScreen( App.getScreenManager(), null );
                ( screen as UpgradeLoadoutScreen ).IsLoadoutAudioActive = false;
            }
            else if( name.Equals( "EnemyUpgradeScreen" ) )
                screen = new EnemyUpgradeScreen( App.getScreenManager(), null );
            else if( name.Equals( "ItemPurchaseScreen" ) )
                screen = new ItemPurchaseScreen( App.getScreenManager(), null );
            else if( name.Equals( "QuestProgressScreen" ) )
                screen = new QuestProgressScreen( App.getScreenManager(), null );
            else if( name.Equals( "VictoryScreen" ) )
                screen = new VictoryScreen( App.getScreenManager() );

            if( screen != null )
                App.getScreenManager().AddScreen( screen );
        }

        public void plant( string seedName )
        {
            Thing baseObject = Owner;
            // Plots of type STRUCTURE place the plant on the nearest generator marked
            // STRUCTURE_LAND_POINT. Other plot types use the owner itself, and with no land point
            // nothing is planted.
            if( Owner.m_thingData.Interaction.PlotType == InteractData.BuildPlotType.STRUCTURE )
            {
                // Structures must use "landing point" to be correctly placed.  Find the closest such point.
                double closestDistanceSqrd = float.MaxValue;
                baseObject = null;
                foreach( Generator generator in GeneratorManager.getAll() )
                    if( generator.m_thingData.Interaction != null && generator.m_thingData.Interaction.PlotType == InteractData.BuildPlotType.STRUCTURE_LAND_POINT )
                    {
                        double localDistanceSqrd = Functions.distanceSqrd( Owner, generator );
                        if( localDistanceSqrd < closestDistanceSqrd )
                        {
                            closestDistanceSqrd = localDistanceSqrd;
                            baseObject = generator;
                        }
                    }
            }

            // found sprout
            if( baseObject != null )
            {
                // The base object is hidden so only the new plant shows in its place.
                baseObject.Opacity = 0f;
                Generator plant = GeneratorManager.create( seedName, baseObject.getLocation(), 0, World.getMap() );
                World.addActiveMapThing( plant );  // required for line of sight
                Plant = plant;

                // Even when the owner is destroyed, its animation is still switched to the plant's
                // plot decal.
                if( Data.DestroyWhenBuiltOn )
                    Owner.destroy();
                Owner.setAnimation( plant.getGeneratorData().PlotDecal );

                // only endure and give xp after game has been played
                if( World.getFrame() > 2 )
                {
                    // A placement in the first two frames does not raise the rank, use up a seed
                    // or call onPlacedByPlayer.
                    ProgressManager.changeCounter( ProgressManager.CounterSet.STRUCTURE_RANKS, plant.getName(), 1 ); // buildPlot
                    ProgressManager.changeCounter( ProgressManager.CounterSet.SEEDS, seedName, -1 ); // inventory

                    plant.onPlacedByPlayer();
                }

                //set the angle of the plant
                double angle = Functions.getAngle( plant, Owner );
                // The plant faces the owner; with a landing point as the base, that turns it
                // toward the plot that was used.
                plant.setAngle( angle );

            }
        }

        #endregion
    }
}
