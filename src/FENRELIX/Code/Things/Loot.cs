/*
 * Represents one dropped pickup on the map. LootManager fetches it from a pool, init configures it
 * from its LootData, and updateSelf advances it each frame until it is used or falls into a pit. A
 * unit accepted through canTarget and setTarget becomes m_target. Grounded auto-pickup loot slides
 * toward that target through move. Once it touches a non-player target, it follows at a fixed
 * spacing through trail, and the target's NumLootTrailing counts its followers. onUsed applies the
 * effect for the loot's type and queues removal with LootManager. Dispose then returns the object
 * to its pool.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public sealed class Loot : Thing
    {
        /// <summary>
        /// Unit this loot is drawn toward. stopTrailing clears it, and when it is null both move
        /// and trail do nothing.
        /// </summary>
        private Unit m_target = null;
        private bool m_trailing = false;
        /// <summary>
        /// Spacing kept from the target while trailing. It is set to 35 times the target's follower
        /// count at the moment trailing starts, so the first follower sits at 35 and the third at
        /// 105.
        /// </summary>
        private float m_trailDistance = 0.0f;
        private Decal m_decal = null;
        /// <summary>
        /// Set by DrawSelf and cleared by every update, so animations flagged OnlyWhenVisible
        /// advance only if the loot was drawn since the last update. It starts true so the first
        /// update animates.
        /// </summary>
        private bool m_wasDrawn = true;
        /// <summary>
        /// Pool that Dispose releases this object back into.
        /// </summary>
        private Pool<Loot> m_pool;
        public LootData Data { get; private set; }

        /// <summary>
        /// Scripts shared by every Loot instance. pickUpSequence runs them in this order, only for
        /// loot whose data sets PickupSequence.
        /// </summary>
        private static Script rumbleScript = new Script("OnFlagTrue Fake Rumble ; Fraction = 0.9 ; Duration = 0.2");
        private static Script brightnessScript = new Script("OnFlagTrue Fake AdjustBrightness ; Fraction = 0.9");
        private static Script brightnessReturnScript = new Script("OnFlagTrue Fake AdjustBrightness ; Fraction = 0.5 ; DelaySeconds = 0.5");

        public Loot(Pool<Loot> pool)
        {
            m_pool = pool;
            // Calling defaults here gives a new pooled object the same starting state as a reset
            // one.
            defaults();
        }

        /// <summary>
        /// Restores every per-drop field to its starting value. Pooled objects are reused, so state
        /// from a previous drop must not carry into the next init.
        /// </summary>
        protected override void defaults( )
        {
            base.defaults();
            m_target = null;
            m_trailing = false;
            m_trailDistance = 0.0f;
            Data = null;
            m_decal = null;
            m_wasDrawn = true;
        }

        public void init(Vector2 location, LootData data, MapThing mapThing, Map map)
        {
            base.init(location, null, mapThing, map);
            Data = data;
            setupAnimation(Data.Graphic);

            // When the data names a decal, attaches an opaque black decal on the high decal layer
            // and adds it to the map. DrawSelf skips the built-in shadow in that case, and Dispose
            // removes the decal.
            if (Data.Decal != null)
            {
                TextureHandle decalTexture = AssetManager.getTexture(Data.Decal);
                m_decal = Decal.create(decalTexture, this, Vector2.Zero, m_map);
                m_decal.DrawLayer = DrawLayer.DECAL_HIGH;
                Color color = Functions.setOpacity(Color.Black, 1.0f);
                m_decal.setColor(color);
                m_map.AddDecal(m_decal);
            }

            // Map-placed loot flagged FallIn starts 1000 units up with a downward velocity, so it
            // drops onto its spot. Weapons fall at half speed, and all other loot gets a 1.5 fall
            // multiplier.
            if (m_mapThing != null && m_mapThing.FallIn)
            {
                m_upwardVelocity = -2800.0f;
                m_zLocation = 1000.0f;
                m_fallSpeedMultiplier = 1.0f;
                if (Data.TypeOfLoot == LootData.LootType.WEAPON)
                {
                    m_fallSpeedMultiplier = 0.5f;
                }
            }
            else
            {
                m_fallSpeedMultiplier = 1.5f;
            }

            // Manual-pickup loot gets an interaction, registers as useable and uses a 10 by 10
            // size. Auto-pickup loot is collected by overlap in updateSelf instead.
            if (!Data.AutoPickup)
            {
                Interaction = new Interact(this, InteractData.LootInteractData);
                ThingManager.addUseable(this);
                Size.X = 10;
                Size.Y = 10;
            }

            // Pushes the loot in a random direction between 0 and 2π at the data's speed, then
            // adds its upward pop.
            applyForce(RandomMath.RandomDouble(2.0 * Math.PI), Data.Velocity, 0.0f);
            applyUpwardForce(Data.UpwardVelocity);

            init();

            // Schematics with no upward pop land where they spawn. The spawn spot is snapped to an
            // isometric grid centre when isLocationValid() reports it invalid.
            if (Data.TypeOfLoot == LootData.LootType.SCHEMATIC && Data.UpwardVelocity <= 0)
            {
                if (!isLocationValid())
                {
                    forceToValidIsometricGridCenter();
                }
            }
        }

        /// <summary>
        /// Per-frame step. It returns DEAD when the loot is in a pit or was auto-picked up;
        /// LootManager queues loot that reports DEAD for deletion.
        /// </summary>
        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            if (InBottomlessPit)
            {
                return LifeStatus.DEAD;
            }
            if (m_animation != null)
            {
                if (m_animation.Data.OnlyWhenVisible == false || m_wasDrawn)
                {
                    updateAnimation(ticksPerSecond);
                }
            }
            m_wasDrawn = false;
            // Drops a missing or dead target. stopTrailing also decrements that target's follower
            // count if this loot was trailing it.
            if (m_target == null || !m_target.isAlive())
            {
                stopTrailing();
            }
            if (m_target != null)
            {
                // The magnet radius is the unit's LootMagnetism times this loot's Magnetism, for
                // example 200 × 1.5 = 300. It is compared squared against the squared distance,
                // which avoids a square root. The target is released once it leaves this radius.
                float radiusSqrd = Functions.sqr(m_target.getData().LootMagnetism * Data.Magnetism);
                if (Functions.distanceSqrd(this, m_target) > radiusSqrd)
                {
                    stopTrailing();
                }
            }
            // Auto-pickup happens only on the ground. The first player-controlled unit overlapping
            // the loot uses it, and the method returns DEAD immediately, skipping physics.
            if (Data.AutoPickup && m_zLocation <= 0.0f)
            {
                foreach (Unit unit in UnitManager.getPlayerControlled())
                {
                    if (unit.intersects(getArea()))
                    {
                        unit.use(this);
                        return LifeStatus.DEAD;
                    }
                }
                // A non-player target overlapping the loot does not collect it; the loot starts
                // following that target instead.
                if (m_trailing == false && m_target != null && m_target.isAlive() && m_target.isPlayerControlled() == false &&
                    m_target.intersects(getArea()))
                {
                    startTrailing(m_target);
                }
            }
            updatePhysics(ticksPerSecond);
            // Add the physics shift.
            Vector2 physicsShift = getPhysicsShift(ticksPerSecond);
            // The shift goes through setLocation, so grid registration and the pit check run for
            // physics movement too.
            if (physicsShift != Vector2.Zero)
            {
                Vector2 combine = Vector2.Add(getLocation(), physicsShift);
                setLocation(combine);
            }
            // Trailing loot holds its spacing behind the target. Otherwise move pulls it toward
            // the target when move's conditions hold.
            if (m_trailing)
            {
                trail(ticksPerSecond);
            }
            else
            {
                move(ticksPerSecond);
            }
            return LifeStatus.ALIVE;
        }

        public override void DrawSelf(SpriteBatch spriteBatch)
        {
            base.DrawSelf(spriteBatch);
            // Don't draw the shadow if the decal is drawing a shadow instead.
            if (m_decal == null)
            {
                drawShadow(spriteBatch);
            }
            // Records that the loot was drawn, for the OnlyWhenVisible animation check in
            // updateSelf.
            m_wasDrawn = true;
        }

        /// <summary>
        /// Refuses a unit when this loot is trailing, when it is higher than 20, or when the unit
        /// is outside its magnet radius. It also refuses when a different current target is nearer
        /// than the unit. For example, a current target at squared distance 400 beats a unit at
        /// 900.
        /// </summary>
        public bool canTarget(Unit unit)
        {
            if (m_trailing)
            {
                return false;
            }
            if (m_zLocation > 20.0f)
            {
                return false;
            }
            float radiusSqrd = Functions.sqr(unit.getData().LootMagnetism * Data.Magnetism);
            double distance = Functions.distanceSqrd(unit, this);
            if (distance > radiusSqrd)
            {
                return false;
            }
            if (m_target != null && m_target != unit)
            {
                // Both sides of this comparison are squared distances, so the nearer unit wins
                // without taking roots.
                if (Functions.distanceSqrd(getLocation(), m_target.getLocation()) < distance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Switching to a different unit ends any trailing first, so the old target's follower
        /// count is decremented. Setting the same unit again keeps the trailing state.
        /// </summary>
        public void setTarget(Unit newTarget)
        {
            if (newTarget != m_target)
            {
                stopTrailing();
            }
            m_target = newTarget;
        }

        private void startTrailing(Unit target)
        {
            // updateSelf passes m_target as target, so the checked unit and the counted unit are
            // the same. Each new follower raises the count, placing followers at 35, 70, 105 and
            // so on.
            if (m_target != null && m_target.isAlive())
            {
                m_trailing = true;
                target.NumLootTrailing++;
                m_trailDistance = 35.0f * m_target.NumLootTrailing;
            }
        }

        /// <summary>
        /// Undoes startTrailing, decrementing the follower count only when trailing was active.
        /// Repeated calls, or calls with no target, only zero the fields.
        /// </summary>
        private void stopTrailing()
        {
            m_trailDistance = 0.0f;
            if (m_target != null)
            {
                if (m_trailing)
                {
                    m_target.NumLootTrailing--;
                }
                m_target = null;
            }
            m_trailing = false;
        }

        /// <summary>
        /// Every move clears and re-registers the loot in GridManager's squares, which
        /// gatherThingsToDraw queries. The pit check is skipped while a live target holds the loot.
        /// </summary>
        protected override void setLocation(Vector2 destination)
        {
            base.setLocation(destination);
            clearGridRecord();
            GridManager.registerLoot(this);
            if (m_target == null || !m_target.isAlive())
            {
                checkBottomlessPit();
            }
        }

        /// <summary>
        /// On landing, checks for a pit unless a live target holds the loot, and stops early if the
        /// loot is in one. Otherwise height and vertical speed are zeroed.
        /// </summary>
        public override void onTouchdown(float fallSpeed)
        {
            if (m_target == null || !m_target.isAlive())
            {
                checkBottomlessPit();
            }
            if (InBottomlessPit)
            {
                return;
            }
            m_zLocation = 0;
            m_upwardVelocity = 0;
            if (BounceMultiplier > 0.0001f)
            {
                // A bounce uses |BounceMultiplier × fallSpeed| plus the data's upward force, so a
                // 0.3 multiplier at fall speed -1000 gives 300 plus BounceUpwardForce. Horizontal
                // velocity is then replaced by the side force along the current angle.
                float upwardVelocity = Math.Abs(BounceMultiplier * fallSpeed);
                upwardVelocity += m_thingData.BounceUpwardForce;
                applyUpwardForce(upwardVelocity);
                m_velocity = Vector2.Zero;
                applyForce(m_angle, m_thingData.BounceSideForce, 0);
            }
            // The touchdown sound plays only when SpawnTime exceeds 0.01.
            if (SpawnTime > 0.01f)
            {
                AudioManager.PlayCue3D(Data.TouchdownSound, this);
            }
            ScriptManager.onTouchdown(this);
        }

        /// <summary>
        /// Leaves a visual effect on the subterrain layer that uses the loot's texture, or a GUI
        /// icon for the two named graphics. A scale transform toward 0.01 and a rotation of 4π, two
        /// full turns, in a random direction are attached.
        /// </summary>
        public override void fallIntoBottomlessPit()
        {
            base.fallIntoBottomlessPit();
            TextureHandle texture = getTexture();
            if (Data.Graphic == "Flask")
            {
                texture = AssetManager.getTexture("GUI\\Icons\\Icon_Flask");
            }
            if (Data.Graphic == "SpecialWeaponAmmo")
            {
                texture = AssetManager.getTexture("GUI\\Icons\\Icon_FlaskRed");
            }
            VisualFx fx = VisualFxFactory.create(texture, getLocation(), getAngle(), m_map);
            ScaleTransform st = ScaleTransform.create(fx, 0.01f, 2);
            fx.addTransform(st);
            RotationTransform rt = RotationTransform.create(fx, 4 * Math.PI * RandomMath.RandomSignFlip(), 2);
            fx.addTransform(rt);
            fx.DrawLayer = DrawLayer.SUBTERRAIN;
            m_map.addVisualFx(fx);
        }

        /// <summary>
        /// Pulls grounded auto-pickup loot toward m_target, faster as it gets closer.
        /// proportionAway is squared distance over squared radius, clamped to 0..1. SmoothStep then
        /// maps one minus that value from 75 to 700, and ticksPerSecond scales the result into this
        /// step's distance.
        /// </summary>
        private void move(float ticksPerSecond)
        {
            if (m_target == null)
            {
                return;
            }
            if (Data.AutoPickup == false)
            {
                return;
            }
            if (m_zLocation > 0.0f)
            {
                return;
            }
            float magnetism = m_target.getData().LootMagnetism * Data.Magnetism;
            float radiusSqrd = Functions.sqr(magnetism);
            double distanceSqrd = Functions.distanceSqrd(this, m_target);
            double proportionAway = distanceSqrd / radiusSqrd;
            float colinearity = 1 - MathHelper.Clamp((float)proportionAway, 0, 1);
            // Worked values: at the radius edge the speed is 75. At squared distance a quarter of
            // the squared radius, colinearity is 0.75, so SmoothStep gives 75 + 625 × 0.84375 ≈
            // 602.
            float moveAmount = MathHelper.SmoothStep(75.0f, 700.0f, colinearity);
            float distance = ticksPerSecond * moveAmount;
            setAngle(Functions.getAngle(this, m_target));
            Vector2 destination = Functions.shift(m_location, m_angle, distance);
            setLocation(destination);
        }

        /// <summary>
        /// Does nothing while the loot is nearer than m_trailDistance. Otherwise it places the loot
        /// exactly that far from the target, along the line from the target through the loot, so
        /// the loot is dragged behind as the target moves.
        /// </summary>
        private void trail(float ticksPerSecond)
        {
            if (m_target == null)
            {
                return;
            }
            if (Functions.distanceSqrd(m_location, m_target.getLocation()) < Functions.sqr(m_trailDistance))
            {
                return;
            }
            double angleAway = Functions.getAngle(m_target, this);
            Vector2 destination = Functions.shift(m_target.getLocation(), angleAway, m_trailDistance);
            setLocation(destination);
        }

        public override string getName()
        {
            return Data.m_name;
        }

        /// <summary>
        /// Schematics use a separate text entry, their name plus "_Schematic".
        /// </summary>
        public override string getTextDataID()
        {
            if (Data.TypeOfLoot == LootData.LootType.SCHEMATIC)
            {
                return Data.m_name + "_Schematic";
            }
            return Data.m_name;
        }

        /// <summary>
        /// Only manual-pickup loot that is on the ground can be used. If an interaction exists, it
        /// makes the final decision.
        /// </summary>
        public override bool isUseable()
        {
            if (Data.AutoPickup)
            {
                return false;
            }
            if (m_zLocation > 0)
            {
                return false;
            }
            return (Interaction == null) || Interaction.isUseable();
        }

        private void depositMoney()
        {
            ProgressHelper.depositMoney((int)Data.Value);
        }

        /// <summary>
        /// Applies the effect for the loot's type. Then, for every type, it plays the use sound,
        /// requests rumble, runs the optional pickup sequence, queues removal and tells the map the
        /// loot was used.
        /// </summary>
        public override void onUsed(Unit user)
        {

            // Releases the target first, so its follower count drops before the loot goes away.
            stopTrailing();
            AnimationManager.create(Data.UseFx, getLocation(), 0.0);
            AnimationManager.create(Data.UserFx, user, user.getLocation(), 0.0);
            if (Data.TypeOfLoot == LootData.LootType.CASH)
            {
                // Looted cash adds to LootManager's dropped total, which lowers later values from
                // getDropMultiplier.
                LootManager.moneyLooted((int)Data.Value);
                InGameUI.onMoneyPickedUp();
                depositMoney();
                AudioManager.PlayCue("ScrapPickup2");
                World.makeDeathPermanent(this);
            }
            else if (Data.TypeOfLoot == LootData.LootType.SCHEMATIC)
            {
                // In hardcore mode, a schematic on an already completed map grants no schematic
                // and shows no hint. Experience and score from Data.Value are still granted.
                if (!ProgressHelper.isHardcoreMode() || !ProgressHelper.isMapCompleted(m_map.getName()))
                {
                    PlayerTechManager.pickupSchematic(Data.m_name);
                    displayHint();
                }
                if (m_map.shouldGiveXp())
                {
                    PlayerManager.getPlayer().grantExperience((int)Data.Value);
                }
                PlayerManager.getPlayer().grantScore((int)Data.Value);
                World.makeDeathPermanent(this);
            }
            else if (Data.TypeOfLoot == LootData.LootType.WEAPON)
            {
                user.pickupWeaponLoot(Data.m_name);
                World.makeDeathPermanent(this);
            }
            else if (Data.TypeOfLoot == LootData.LootType.UPGRADE)
            {
                ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_UNLOCKED, Data.m_name);
                World.makeDeathPermanent(this);
            }
            else if (Data.TypeOfLoot == LootData.LootType.AMMO)
            {
                InGameUI.onAmmoPickedUp();
                // When the refill succeeds, a counter appears in the user's thought bubble. The
                // two branches differ only in icon and names.
                if (user.refillWeaponAmmo(Data.m_name, (int)Data.Value))
                {
                    if (Data.m_name == "HealthPotion")
                    {
                        UnitThoughtBubble.StatusFx statusFx = user.ThoughtBubble.incrementUniqueLowPriority("GUI\\Icons\\Icon_Flask", GameDataManager.getDisplayName("Health Tonic"), GameDataManager.getDisplayName("Health Tonics"), 1, 1.0f);
                        if (statusFx != null)
                        {
                            statusFx.TextColor = new Color(0, 212, 150);
                            statusFx.TextOutlineColor = Color.White;
                        }
                        AudioManager.PlayCue("PotionCollect");
                    }
                    else
                    {
                        UnitThoughtBubble.StatusFx statusFx = user.ThoughtBubble.incrementUniqueLowPriority("GUI\\Icons\\Icon_FlaskRed", GameDataManager.getDisplayName("Black Tonic"), GameDataManager.getDisplayName("Black Tonics"), 1, 1.0f);
                        if (statusFx != null)
                        {
                            statusFx.TextColor = new Color(0, 212, 150);
                            statusFx.TextOutlineColor = Color.White;
                        }
                        AudioManager.PlayCue("PotionCollect");
                    }
                }
                else
                {
                    // When the refill fails, a HealthPotion below max health applies the weapon's
                    // active effects, each one rolled against its proc chance. At full health, or
                    // for any other ammo, the user gets 10 score, plus 10 experience if the map
                    // gives experience.
                    if (Data.m_name == "HealthPotion")
                    {
                        if (!user.isAtMaxHealth())
                        {
                            Weapon weapon = user.getWeapon(Data.m_name);
                            if (weapon != null)
                            {
                                foreach (EffectData effect in weapon.getData().m_effects)
                                {
                                    if (effect.Active && RandomMath.RandomChance(effect.ProcChance))
                                    {
                                        user.Status.addSelfEffect(effect);
                                    }
                                }
                                AudioManager.PlayCue("PotionCollect");
                            }
                        }
                        else
                        {
                            if (m_map.shouldGiveXp())
                            {
                                user.getPlayer().grantExperience(10, getLocation());
                            }
                            user.getPlayer().grantScore(10);
                            AudioManager.PlayCue("PotionCollect");
                        }
                    }
                    else
                    {
                        if (m_map.shouldGiveXp())
                        {
                            user.getPlayer().grantExperience(10, getLocation());
                        }
                        user.getPlayer().grantScore(10);
                        AudioManager.PlayCue("PotionCollect");
                    }
                }
            }
            else if (Data.TypeOfLoot == LootData.LootType.HEALTH)
            {
                // Heals by Data.Value read as a fraction of health.
                user.healFraction(Data.Value);
                AudioManager.PlayCue("DeepspawnImpact");
            }
            else if (Data.TypeOfLoot == LootData.LootType.EXTRA_LIFE)
            {
                // Nothing fancy needing animation here.
            }
            else if (Data.TypeOfLoot == LootData.LootType.GOAL_PIECE)
            {
                if (!ProgressHelper.isHardcoreMode() || !ProgressHelper.isMapCompleted(m_map.getName()))
                {
                    ProgressHelper.pickUpGoalPiece();
                }
                user.healFraction(1.0f);
                if (m_map.shouldGiveXp())
                {
                    PlayerManager.getPlayer().grantExperience((int)Data.Value, getLocation());
                }
                PlayerManager.getPlayer().grantScore((int)Data.Value);
                World.makeDeathPermanent(this);
            }
            AudioManager.PlayCue(Data.UseSound);
            Player player = user.getPlayer();
            if (player != null)
            {
                player.requestPersistentRumble(Data.UseRumbleIntensity, Data.UseRumbleDuration);
            }
            // removeSelf only clears the grid and queues the loot with LootManager. Disposal waits
            // for LootManager's next cleanup, so the calls after it still act on a live object.
            pickUpSequence();
            removeSelf();
            base.onUsed(user);
            m_map.trackLootUsed(this);
            // The use script runs here only when the thing data has no interaction.
            if (m_thingData != null && m_thingData.Interaction != null)
            {
                // The interaction handles any necessary script execution.
            }
            else
            {
                ScriptManager.onUsed(this);
            }
        }

        private void removeSelf()
        {
            clearGridRecord();
            LootManager.remove(this);
        }

        private void pickUpSequence()
        {
            if (Data.PickupSequence == false)
            {
                return;
            }
            rumbleScript.run();
            brightnessScript.run();
            brightnessReturnScript.run();
            AudioManager.PlayCue("CameraPanLONG");
            displayPickUpMessage();
        }

        private void displayHint()
        {
            InGameUI.displayLowPiorityInfoMessage(GameDataManager.getDisplayName("OpenPackCue"));
        }

        /// <summary>
        /// Chooses the image scale for the delayed pickup message from the loot's name.
        /// Conversation items and names containing "_Item" use 0.15, names containing "_Plant" use
        /// 0.64, and all others use 1.
        /// </summary>
        private void displayPickUpMessage()
        {
            float scale = 1;
            if (ProgressHelper.CONVERSATION_ITEMS.Contains(Data.m_name))
            {
                scale = 0.15f;
            }
            else if (Data.m_name.Contains("_Plant"))
            {
                scale = 0.64f;
            }
            else if (Data.m_name.Contains("_Item"))
            {
                scale = 0.15f;
            }
            InGameUI.createDelayedMessage(GameDataManager.getDisplayName(Data.m_name), m_texture, scale, 0.7f);
        }

        private bool canBePickedUpBy(Unit unit)
        {
            switch (Data.TypeOfLoot)
            {
                case LootData.LootType.CASH:
                    return true;
                default:
                    return false;
            }
        }
        /////////////////////////////////////////////////////////////////
        // Video game rules.
        /////////////////////////////////////////////////////////////////

        public override bool isLocationValid(Vector2 location)
        {
            // This override accepts any location for loot.
            return true;
        }

        public override bool isUseableBy(Unit unit)
        {
            // The unit is not considered; usability depends only on the loot's own state.
            return isUseable();
        }

        /// <summary>
        /// Shrinks and removes the decal, clears the grid squares and releases the object to the
        /// pool before the base dispose. LootManager.create later fetches it again and calls init.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(m_decal != null)
            {
                m_decal.scaleOverDuration(0f, 0.25f);
                m_map.removeDecal(m_decal);
            }
            clearGridRecord();
            m_pool.Release(this);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes this loot from every grid square it was registered in, then forgets those
        /// squares. This keeps squares from an earlier location from still listing the loot after
        /// setLocation re-registers it.
        /// </summary>
        protected override void clearGridRecord()
        {
            foreach (Point point in m_gridSquares)
            {
                GridSquare gridSquare = GridManager.getGridSquare(point);
                if (gridSquare != null)
                {
                    gridSquare.removeLoot(this);
                }
            }
            m_gridSquares.Clear();
        }
    }
}
