/*
 * A pooled area effect that sits at a point or follows a thing, and periodically damages
 * unfriendly units within its radius and applies status effects to them until its duration ends.
 * After a field is fetched from the pool, one of the init overloads must run; each of them funnels
 * into the four-argument form, which sets the timers, graphic and radius from the DamageFieldData.
 * updateSelf reports DEAD when time runs out or when the attached thing dies. Dispose unregisters
 * the field from its grid squares, releases its weapon and returns the field to the pool it was
 * built with.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    public class DamageField : Thing
    {
        #region Private Fields

        private DamageFieldData m_data;
        private int m_damage;
        private float m_endLifeTime;

        private float m_nextDamagePulse;
        private float m_nextEffectPulse;

        private float m_radiusSqrd;
        private float m_radius;

        private Weapon m_firedBy;
        private Pool<DamageField> m_pool;

        #endregion Private Fields

        #region Properties
        public Weapon FiredBy
        {
            get { return m_firedBy; }
        }

        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// Treats an area as on solid ground only when its centre and all four corners each lie
        /// inside some non-falling tile from the list; a single uncovered point is enough to fail.
        /// </summary>
        public static bool isOnTerrain(Rectangle area, PooledList<TerrainTile> terrainTiles)
        {
            if (!pointOnTerrain(terrainTiles, area.Center.X, area.Center.Y))
            {
                return false;
            }
            if (!pointOnTerrain(terrainTiles, area.Left, area.Top))
            {
                return false;
            }
            if (!pointOnTerrain(terrainTiles, area.Left, area.Bottom))
            {
                return false;
            }
            if (!pointOnTerrain(terrainTiles, area.Right, area.Top))
            {
                return false;
            }
            if (!pointOnTerrain(terrainTiles, area.Right, area.Bottom))
            {
                return false;
            }
            return true;
        }

        private static bool pointOnTerrain(PooledList<TerrainTile> terrain, int x, int y)
        {
            foreach (TerrainTile tile in terrain)
            {
                if (tile.isFalling())
                {
                    continue;
                }

                if (tile.getArea().Contains(x, y))
                {
                    return true;
                }
            }
            return false;
        }

        public DamageField(Pool<DamageField> pool)
        {
            m_pool = pool;
        }

        public void init(DamageFieldData data, Vector2 location, Map map)
        {
            // With no weapon, FiredBy stays null, so updateSelf never deals damage or applies
            // effects and the field only animates and expires.
            init(data, location, null, map);
        }

        public void init(DamageFieldData data, Thing attachedTo, Weapon firedBy, Map map)
        {
            init(data, attachedTo.getLocation(), firedBy, map);
            // Set after the shared init, so it is in place for the first update; from then on the
            // field dies together with the attached thing.
            m_attachedTo = attachedTo;
        }

        public void init(DamageFieldData data, Vector2 location, Weapon firedBy, Map map)
        {
            base.init(location, null, null, map);
            m_data = data;

            setFiredBy(firedBy);
            // Damage first lands one DamageInterval after creation; the effect timer is not set
            // here and keeps whatever value it already holds.
            m_endLifeTime = World.getElapsedTime() + m_data.Duration;
            m_nextDamagePulse = World.getElapsedTime() + m_data.DamageInterval;

            setupAnimation(m_data.Graphic);
            setRadius(m_data.Radius);

            m_damage = m_data.Damage;
            DrawLayer = DrawLayer.DECAL;
            init(); //calls the setup like Render loading
        }


        protected override void defaults()
        {
            base.defaults();
            m_data = null;

            m_damage = 0;
            m_endLifeTime = 0;

            m_nextDamagePulse = 0;
            m_nextEffectPulse = 0;

            m_radiusSqrd = 0;
            m_radius = 0;
            setFiredBy(null);
        }

        protected override void setLocation(Vector2 destination)
        {
            base.setLocation(destination);
            // Clears the old grid registrations before registering again, so the squares from the
            // previous position drop this field.
            clearGridRecord();
            GridManager.registerDamageField(this);
        }

        protected override void clearGridRecord()
        {
            foreach (Point p in m_gridSquares)
            {
                var gs = GridManager.getGridSquare(p);
                if (gs == null) continue;
                gs.removeDamageField(this);
            }
            m_gridSquares.Clear();
        }

        public void setRadius(float radius)
        {
            m_radius = radius;
            m_radiusSqrd = Functions.sqr(radius);
            if (m_animation != null)
            {
                this.m_scale = m_animation.setRadius(radius);
            }
        }

        /// <summary>
        /// Must follow init because it reads m_data. A source damage of 40 with a 0.25 multiplier
        /// gives 10, while a source of 2 gives 0.5, which truncates to 0 and is raised to the
        /// minimum of 1.
        /// </summary>
        public void setSourceDamage(int damage)
        {
            m_damage = Math.Max(1, (int)(damage * m_data.SourceDamageMultiplier));
        }

        public override LifeStatus updateSelf(float ticksPerSecond)
        {
            updateAnimation(ticksPerSecond);

            // Expiry is checked first, so a field whose time is up still spawns its death
            // animation, sized to its radius, even if its attached thing has also died.
            if (World.isTimePast(m_endLifeTime))
            {
                var animation = AnimationManager.create(m_data.DeathAnimation, getLocation(), 0);
                if (animation != null)
                {
                    m_scale = animation.setRadius(m_radius);
                }
                return LifeStatus.DEAD;
            }

            if (m_attachedTo != null && m_attachedTo.LifeStatus == LifeStatus.DEAD)
            {
                return LifeStatus.DEAD;
            }

            if (FiredBy != null && World.isTimePast(m_nextDamagePulse))
            {
                // The next pulse is measured from now, not from the deadline that was passed.
                m_nextDamagePulse = World.getElapsedTime() + m_data.DamageInterval;

                foreach (var unit in UnitManager.getUnfriendlyUnits(FiredBy.getOwner()))
                {
                    if (unit.getZLocation() > m_data.MaxZ)
                        continue;

                    if (m_data.IgnoreDodging && unit.isDodging())
                        continue;

                    // Skips a unit whose last hit came from a weapon with the same name within
                    // ImmunityDuration, so several fields of that weapon do not each damage the
                    // unit inside that window.
                    if (m_data.ImmunityDuration > 0
                        && unit.LastHitSource != null
                        && unit.LastHitSource.getName() == FiredBy.getName()
                        && !World.isTimePast(unit.LastDamageTime + m_data.ImmunityDuration))
                        continue;

                    // Compares squared distances with a strict less-than: a radius of 3 gives a
                    // limit of 9, so a unit exactly 3 away is not hit.
                    if (Functions.distanceSqrd(getLocation(), unit.getLocation()) < m_radiusSqrd)
                    {
                        unit.takeDamage(m_damage, false, 1.0f, false, FiredBy, getLocation());
                    }
                }
            }
            if (FiredBy != null && World.isTimePast(m_nextEffectPulse))
            {
                // Effects run on their own EffectInterval and skip the immunity check, so a unit
                // that is immune to damage can still receive effects.
                m_nextEffectPulse = World.getElapsedTime() + m_data.EffectInterval;

                foreach (var unit in UnitManager.getUnfriendlyUnits(FiredBy.getOwner()))
                {
                    if (unit.getZLocation() > m_data.MaxZ)
                        continue;

                    if (m_data.IgnoreDodging && unit.isDodging())
                        continue;

                    if (Functions.distanceSqrd(getLocation(), unit.getLocation()) < m_radiusSqrd)
                    {
                        applyEffects(unit, m_damage);
                    }
                }
            }

            return LifeStatus.ALIVE;
        }

        private void applyEffects(Unit unit, int damage)
        {
            foreach (var effect in m_data.m_effects)
            {
                // Each active effect rolls its proc chance separately, so one pulse can apply
                // several effects or none.
                if (effect.Active && RandomMath.RandomChance(effect.ProcChance))
                {
                    unit.Status.addEffect(effect, FiredBy, damage);
                }
            }

            //do not allow enemies to proc these
            if (!unit.isPlayerControlled())
            {
                return;
            }

            // Global effects are added once for each player-controlled unit in range on every
            // effect pulse.
            foreach (var globalEffect in m_data.m_globalEffects)
            {
                GlobalEffectManager.addEffect(globalEffect);
            }
        }

        public override Rectangle getArea()
        {
            Rectangle area = Rectangle.Empty;
            // Builds a square with sides twice the radius, centred on the location; a radius of
            // 10.6 gives a width of 21 and X = location.X - 10 after integer division.
            area.Width = (int)(m_radius * 2);
            area.Height = (int)(m_radius * 2);
            area.X = (int)(getLocation().X - area.Width / 2);
            area.Y = (int)(getLocation().Y - area.Height / 2);
            return area;
        }

        protected override bool isOverPit()
        {
            // if above ground or in the air
            if (getZLocation() > 0 || m_upwardVelocity > 0)
            {
                return false;
            }

            // Only a grounded field reaches this point, and it counts as over a pit when its area
            // is not fully on terrain.
            var area = getArea();

            using (var terrainTiles = GridManager.getTerrainTiles(area))
            {
                return !isOnTerrain(area, terrainTiles);
            }
        }

        public override void fallIntoBottomlessPit()
        {
            base.fallIntoBottomlessPit();
            // effectively destroys the thing.  Will fall one frame into the pit and then destroy itself
            m_endLifeTime = World.getElapsedTime();
        }

        #endregion //Public Methods

        #region Protected Methods

        /// <summary>
        /// Claims the new weapon before disposing the old one; passing null just releases the
        /// current weapon.
        /// </summary>
        void setFiredBy(Weapon weapon)
        {
            var oldFiredBy = m_firedBy;
            m_firedBy = weapon;
            if (m_firedBy != null)
            {
                m_firedBy.claimOwnership();
            }
            if (oldFiredBy != null)
            {
                oldFiredBy.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Grid records and the weapon are cleared before the field goes back to the pool,
            // where it can be fetched again.
            clearGridRecord();
            setFiredBy(null);
            m_pool.Release(this);
        }
        #endregion //Protected Methods
    }
}
