/*
 * Fires at random moments while the unit has a living target and can attack, with each gap drawn
 * between IntervalMin and IntervalMax. The first gap is measured from construction, and the
 * preparing flag is set only on the update that fires, so movement pauses for just that update.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class AttackAIRandom : AttackAI
    {
        float m_nextAttackTime;
        Map m_map;

        public AttackAIRandom(AttackAIData data, Map map)
            : base(data)
        {
            m_nextAttackTime = World.getElapsedTime() + RandomMath.RandomFloat(data.IntervalMin, data.IntervalMax);
            m_map = map;
        }

        public override void update(Unit unit)
        {
            var targetAI = unit.AI.getTargetAI();
            if (targetAI == null)
            {
                return;
            }
            var target = targetAI.getTarget().getTargetThing();
            if (target == null || !target.isAlive())
            {
                return;
            }
            // Clearing the flag here keeps movement AI from waiting on an attack that cannot
            // happen.
            if (!unit.canAttack())
            {
                m_preparingToAttack = false;
                return;
            }

            if (World.isTimePast(m_nextAttackTime))
            {
                m_preparingToAttack = true;
                unit.firePrimaryWeapon();
                //Queue next attack time
                m_nextAttackTime = World.getElapsedTime() + RandomMath.RandomFloat(m_data.IntervalMin, m_data.IntervalMax);
            }
            else
            {
                m_preparingToAttack = false;
            }
        }
    }
}
