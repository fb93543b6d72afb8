using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code;
using FENRELIX.Code.Combat;

///----------------------------------------------------------------------------
///Applies a weapon fire effect
///----------------------------------------------------------------------------
namespace FENRELIX.Code.Combat
{
    public class WeaponFireEffect : Effect
    {
        /// <summary>
        /// A weapon created for each application. It is disposed in Dispose(bool), not in clear.
        /// </summary>
        private Weapon m_weapon;

        private static Pool<WeaponFireEffect> s_pool;
        private Pool<WeaponFireEffect> m_pool;
        /// <summary>
        /// Must run before createEffect, since s_pool stays null until then.
        /// </summary>
        public static void initPool()
        {
            s_pool = new Pool<WeaponFireEffect>((Pool<WeaponFireEffect> p) => new WeaponFireEffect(p));
            PoolManager.add(s_pool);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static WeaponFireEffect createEffect(EffectData data)
        {
            return createEffect(data, null);
        }
        /// <summary>
        /// Creates an effect from the Pool or constructs a new object if the Pool is unable to meet demand.
        /// </summary>
        public static WeaponFireEffect createEffect(EffectData data, Weapon source)
        {
            WeaponFireEffect pItem = s_pool.Fetch();
            pItem.init(data, source);
            return pItem;
        }
        public static void logPoolStats()
        {
        }

        ///----------------------------------------------------------------------------
        ///Constructs a new WeaponFireEffect
        ///----------------------------------------------------------------------------
        protected WeaponFireEffect(Pool<WeaponFireEffect> pool)
        {
            m_pool = pool;
        }

        ///----------------------------------------------------------------------------
        ///Init default values.
        ///----------------------------------------------------------------------------
        protected override void defaults()
        {
            base.defaults();
            // Reset so a reused instance does not carry over a weapon from an earlier use.
            m_weapon = null;
        }

        ///----------------------------------------------------------------------------
        ///Applies the effect to a unit.
        ///----------------------------------------------------------------------------
        public override void affectUnit(Unit unit)
        {
            base.affectUnit(unit);
            // The effect's name is used as the name of the weapon to create.
            m_weapon = Weapon.createWeapon(m_data.m_name, unit, World.getMap());
            m_weapon.rebuildUpgrades();
            
        }

        public override bool update(float elapsedSeconds)
        {
            m_weapon.update(elapsedSeconds);
            m_weapon.setAngle(Unit.getAngle());
            // The trigger is pulled on every update for the whole duration, aimed along the unit's
            // current angle.
            m_weapon.pullTrigger(Unit.getFireLocation(m_weapon));

            // The duration check comes after firing, so the weapon also fires on the frame the
            // effect ends.
            return base.update(elapsedSeconds);
        }

        protected override void Dispose(bool disposing)
        {
            // m_weapon is null if affectUnit never ran on this instance.
            if (m_weapon != null)
            {
                m_weapon.Dispose();
                m_weapon = null;
            }
            // Release comes after the weapon is disposed, so a reused instance starts with no
            // weapon.
            m_pool.Release(this);
        }
    }
}
