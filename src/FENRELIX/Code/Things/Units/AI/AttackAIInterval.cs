/*
 * Fires the unit's primary weapon on every update, with no check of target, movement or weapon
 * state, and never sets the preparing flag.
 */
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Things.Units.AI
{
    public class AttackAIInterval : AttackAI
    {
        public AttackAIInterval(AttackAIData data)
            : base(data)
        {

        }

        public override void update(Unit unit)
        {
            unit.firePrimaryWeapon();
        }
    }
}
