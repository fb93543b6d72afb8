/*
 * Struct wrapper that any List<Unit> converts to implicitly. foreach over it uses the list's
 * struct enumerator, so nothing is boxed, but a default instance holds a null list and fails when
 * enumerated.
 */
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    public struct UnitArrayList
    {
        private List<Unit> m_units;

        public UnitArrayList(List<Unit> units)
        {
            m_units = units;
        }

        public static implicit operator UnitArrayList(List<Unit> units)
        {
            return new UnitArrayList(units);
        }

        public List<Unit>.Enumerator GetEnumerator()
        {
            return m_units.GetEnumerator();
        }
    }
}
