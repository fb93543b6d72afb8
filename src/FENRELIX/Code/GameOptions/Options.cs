/*
 * Holds two global display toggles and a list of per-unit target-sort preferences, all in static
 * fields shared by the whole game. Lookups and updates find a unit entry by exact name match. save
 * and load write and read the same fixed sequence: the two bools first, then one sort-type string
 * per entry in list order.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GameOptions
{
    public class Options
    {
        public static bool m_showDamageText = true;
        public static bool m_showHealthPctText = true;

        /// <summary>
        /// Only sort types are written, never names, so load needs this list filled with the same
        /// units in the same order that save saw.
        /// </summary>
        public static List<UnitOptions> m_unitOptions = new List<UnitOptions>();

        /// <summary>
        /// Linear search that returns the first entry whose name matches exactly. Names not in the
        /// list fall back to CLOSEST.
        /// </summary>
        public static SortType getDefaultTargetType( string unitName )
        {
            foreach( UnitOptions unit in m_unitOptions )
            {
                if( unit.getName() == unitName )
                {
                    return unit.getDefaultSortType();
                }
            }

            return SortType.CLOSEST;
        }

        /// <summary>
        /// A name with no entry is ignored, and no entry is created for it. The break stops at the
        /// first match, the same entry the getter reads.
        /// </summary>
        public static void setDefaultTargetType( string unitName, SortType sortType )
        {
            foreach( UnitOptions unit in m_unitOptions )
            {
                if( unit.getName() == unitName )
                {
                    unit.setDefaultSortType( sortType );
                    break;
                }
            }
        }

        public static void save( ISaveData saveData )
        {
            saveData.saveBool( m_showDamageText );
            saveData.saveBool( m_showHealthPctText );

            foreach( UnitOptions unit in m_unitOptions )
            {
                unit.save( saveData );
            }
        }

        /// <summary>
        /// Must mirror save's order exactly: two bools, then one string per current list entry.
        /// </summary>
        public static void load( ILoadData loadData )
        {
            m_showDamageText = loadData.loadBool();
            m_showHealthPctText = loadData.loadBool();

            foreach( UnitOptions unit in m_unitOptions )
            {
                unit.load( loadData );
            }
        }
    }

    public class UnitOptions
    {
        private string m_name;
        /// <summary>
        /// Until set or loaded this holds default(SortType), the member with value 0. A listed unit
        /// therefore reports that value, not the CLOSEST fallback the getter uses for unlisted
        /// names.
        /// </summary>
        private SortType m_defaultSortType;

        public UnitOptions( string name )
        {
            m_name = name;
        }

        public void setDefaultSortType( SortType sortType )
        {
            m_defaultSortType = sortType;
        }

        public void save( ISaveData saveData )
        {
            saveData.saveString( m_defaultSortType.ToString() );
        }

        public void load( ILoadData loadData )
        {
            // The stored name is parsed ignoring case. Text that names no SortType member makes
            // Enum.Parse throw, which aborts the rest of the load.
            m_defaultSortType = (SortType)Enum.Parse( typeof(SortType), loadData.loadString(), true );
        }

        public string getName()
        {
            return m_name;
        }

        public SortType getDefaultSortType()
        {
            return m_defaultSortType;
        }
    }
}
