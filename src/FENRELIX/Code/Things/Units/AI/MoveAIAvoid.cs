/*
 * Movement that never steers the unit itself: update only runs the shared retreat check, which can
 * still redirect the unit's target location. shouldMove ignores the target and refuses only while
 * the unit cannot move or is preparing an attack.
 */
using FENRELIX.Code.Players;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIAvoid : MoveAI
    {
        public MoveAIAvoid(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {

        }

        public override void update()
        {
            base.update();
            if (!shouldMove(m_owner))
            {
                return;
            }

        }

        public override bool shouldMove(Unit unit)
        {
            if (!unit.canMove())
            {
                return false;
            }
            if (unit.AI.isPreparingToAttack())
            {
                return false;
            }
            return true;
        }
    }
}
