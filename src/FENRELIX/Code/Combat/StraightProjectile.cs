/*
 * A projectile subclass that adds nothing to Projectile's behaviour.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public class StraightProjectile : Projectile
    {
        public StraightProjectile()
        {
        }
    }
}
