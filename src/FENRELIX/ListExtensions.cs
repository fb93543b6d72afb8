/*
 * Appends another sequence's elements to a list, either all of them or, from another list, those
 * from a start index on; a start at or past that list's count appends nothing.
 */
using System.Collections.Generic;

namespace FENRELIX
{
    public static class ListExtensions
    {
        public static void AddList<T>(this List<T> list, IEnumerable<T> other)
        {
            list.AddRange(other);
        }

        public static void AddList<T>(this List<T> list, List<T> other, int startIndex)
        {
            for (int i = startIndex; i < other.Count; i++)
            {
                list.Add(other[i]);
            }
        }
    }
}
