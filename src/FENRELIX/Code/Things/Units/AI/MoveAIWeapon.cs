/*
 * findPath chooses by the squared distance to the target. Inside the weapon's minimum range the
 * unit steps straight away while facing the target, between minimum and maximum range it stops and
 * faces it, and beyond that it uses the inherited path search. With no weapon, no target thing, or
 * when retreating, the inherited behaviour handles everything.
 */
using System;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Keeps the target between the minimum and maximum range of the primary weapon:
    /// paths towards it when too far, backs off facing it when too close
    /// </summary>
    public class MoveAIWeapon : MoveAIPathfind
    {
        public MoveAIWeapon(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {
        }

        public override Result findPath(Unit owner)
        {
            Target target = owner.getTarget();
            Weapon weapon = owner.getPrimaryWeapon();
            if (weapon == null || target.getTargetThing() == null || isRetreating())
            {
                return base.findPath(owner);
            }
            Vector2 location = owner.getLocation();
            double distanceSqrd = Functions.distanceSqrd(location, target.getLocation());
            double angle = Functions.getAngle(location, target.getLocation());
            if (distanceSqrd < Functions.sqr(weapon.getMinRange()))
            {
                // Dropping the path makes the base class search afresh once the target is out of
                // range again.
                m_moveList.Clear();
                // Adding pi to the angle turns the step to point directly away from the target.
                Vector2 destination = Functions.shift(location, angle + Math.PI, Math.Max(m_moveDistance, MOVE_AMOUNT));
                // If the step back is blocked, the unit holds its place, facing the target, and
                // reports NOT_FOUND.
                if (owner.isDestinationValid(destination, true) != DestinationStatus.VALID)
                {
                    owner.stopMoving();
                    owner.rotateInput(angle);
                    return Result.NOT_FOUND;
                }
                owner.moveInput(destination, m_data.SpeedFraction, true);
                owner.rotateInput(angle);
                return Result.FOUND;
            }
            if (distanceSqrd <= Functions.sqr(weapon.getRange()))
            {
                m_moveList.Clear();
                owner.stopMoving();
                owner.rotateInput(angle);
                return Result.DID_NOT_TRY;
            }
            return base.findPath(owner);
        }
    }
}
