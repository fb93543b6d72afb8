/*
 * Marker attribute with no members, allowed only on properties.
 */
using System;

namespace FENRELIX.Code.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MapPropertyAttribute : Attribute
    {
    }
}
