/*
 * Holds a list of SortType entries plus the ThingSet and Allegiance to pick from, which start as
 * UNITS and ENEMIES and can be changed only by this class or a subclass.
 */
using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.DataStructures
{
    public class TargetAIData : GameData
    {
        /// <summary>
        /// Public and mutable, so any holder of the data can add or reorder sort types after
        /// construction.
        /// </summary>
        public List<SortType> m_sortTypes = new List<SortType>();
        public ThingSet ThingSet { get; protected set; }
        public Allegiance Allegiance { get; protected set; }

        public TargetAIData()
        {
            ThingSet = ThingSet.UNITS;
            Allegiance = Allegiance.ENEMIES;
        }
    }
}
