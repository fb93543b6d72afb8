/*
 * Provides two shared orderings of Thing objects for sorting. One orders by scale score and breaks
 * ties on X position. The other orders by a 64-bit height score split into two 32-bit halves.
 * Callers reach each comparer through the static Scale or Height property, which builds the
 * instance on first access and returns that same instance afterwards.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public abstract class ThingComparer : Comparer<Thing>
    {

        // SINGLETONS
        static ThingComparer m_scaleComparer;
        static ThingComparer m_heigthComparer;

        #region PROPERTY: Scale
        public static ThingComparer Scale
        {
            get
            {
                if (m_scaleComparer == null)
                    m_scaleComparer = new ScaleComparer();
                return m_scaleComparer;
            }
        }
        #endregion PROPERTY Scale

        #region PROPERTY: Height
        public static ThingComparer Height
        {
            get
            {
                if (m_heigthComparer == null)
                    m_heigthComparer = new HeightComparer();
                return m_heigthComparer;
            }
        }
        #endregion PROPERTY Height

        #region SUBCLASS
        class ScaleComparer : ThingComparer
        {


            #region METHOD: Compare
            public override int Compare(Thing thing1, Thing thing2)
            {
                int score1 = thing1.getScaleScore();
                int score2 = thing2.getScaleScore();
                int comparison = score1 - score2;
                if (comparison == 0)
                {
                    // Ties on scale score fall back to X position. The float difference is
                    // truncated toward zero, so X values 10.7 and 10.2 give 0 and the two things
                    // still compare equal.
                    comparison = (int)(thing1.getLocation().X - thing2.getLocation().X);
                }
                return comparison;
            }
            #endregion METHOD Compare

        }
        #endregion SUBCLASS

        #region SUBCLASS
        sealed class HeightComparer : ThingComparer
        {

            #region METHOD: Compare
            public override int Compare(Thing thing1, Thing thing2)
            {
                long score1 = thing1.getHeightScore();
                long score2 = thing2.getHeightScore();
                // The low 32 bits are compared first, and the high 32 bits only break ties. For
                // scores 0x5_00000003 and 0x2_00000003 the low halves match, so the result is 5 -
                // 2 = 3.
                int comparison = (int)((score1 & 0xFFFFFFFF) - (score2 & 0xFFFFFFFF));
                if (comparison == 0)
                    return (int)((score1 >> 32) - (score2 >> 32));
                return comparison;
            }
            #endregion METHOD Compare

        }
        #endregion SUBCLASS
    }
}
