/*
 * Base attack behaviour that holds the attack settings and a preparing-to-attack flag. Its update
 * does nothing; derived classes override it to fire the owner's weapon and set the flag, and
 * movement code reads the flag to decide whether to hold still.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class AttackAI
    {
        protected bool m_preparingToAttack;
        protected AttackAIData m_data;

        public AttackAI(AttackAIData data)
        {
            m_data = data;
        }

        public virtual void update(Unit unit)
        {

        }

        public void stopAttacking()
        {
            m_preparingToAttack = false;
        }

        public bool isPreparingToAttack()
        {
            return m_preparingToAttack;
        }

        public bool canAttackWhileMoving()
        {
            return m_data.CanAttackWhileMoving;
        }

        public AttackAIData getData()
        {
            return m_data;
        }
    }
}
