/*
 * Bundles the criteria used to pick or skip Things: ignored unit, allegiance, distance, angle and
 * arc limits, camera, line-of-sight and targetability flags. The create method returns a filter
 * with permissive defaults for callers to tighten.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    public struct ThingFilter
    {

        public Unit IgnoreUnit;
        public bool IgnoreFriends;
        public bool IgnoreDisarmed;
        public float MaxDistance;
        public bool RequireOnCamera;
        public bool UseCustomAngle;
        public double CustomAngle;
        public float FacingBonus;
        public double MaxArcDistance;
        public bool RequiresInvulnerableLoS;
        public float MaxZ;
        public bool RequireTargetable;
        public Allegiance Allegiance;

        #region FACTORY: create
        /// <summary>
        /// Factory with the defaults
        /// </summary>
        public static ThingFilter create()
        {
            // The local is declared without new, so every field must be assigned before the return
            // will compile. Any field added to the struct needs a line here.
            ThingFilter thingFilter;
            thingFilter.IgnoreUnit = null;
            thingFilter.IgnoreFriends = false;
            thingFilter.IgnoreDisarmed = false;
            // MaxDistance, MaxArcDistance and MaxZ start at large values (99999, 2π and
            // float.MaxValue). FacingBonus starts at 1.0.
            thingFilter.MaxDistance = 99999f;
            thingFilter.RequireOnCamera = false;
            thingFilter.UseCustomAngle = false;
            thingFilter.CustomAngle = 0;
            thingFilter.FacingBonus = 1.0f;
            thingFilter.MaxArcDistance = 2 * Math.PI;
            thingFilter.RequiresInvulnerableLoS = false;
            thingFilter.MaxZ = float.MaxValue;
            thingFilter.Allegiance = Allegiance.ENEMIES;
            thingFilter.RequireTargetable = false;
            return thingFilter;
        }
        #endregion

    }
}
