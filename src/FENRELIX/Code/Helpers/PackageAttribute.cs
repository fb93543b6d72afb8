/*
 * Marks fields and properties whose value, read as a string, names an entry of game data of the
 * given DataType, and gathers texture names from an object's marked members. GetTextureNames
 * climbs from the object's runtime type through each base type, reading only members declared at
 * that level so none is seen twice. It hands each marked value to GameDataManager.getTextureNames.
 * A value that is not a string reaches it as null, because of the as cast.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FENRELIX.Code.Helpers
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PackageAttribute : Attribute
    {
        private const BindingFlags MEMBERS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public GameData.Type DataType { get; private set; }

        /// <summary>
        /// With no argument the data type is ANIMATION.
        /// </summary>
        public PackageAttribute()
            : this(GameData.Type.ANIMATION)
        {
        }

        public PackageAttribute(GameData.Type dataType)
        {
            DataType = dataType;
        }

        public static void GetTextureNames(object obj, HashSet<string> textures, HashSet<IPackageInfo> visited)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(MEMBERS | BindingFlags.DeclaredOnly))
                {
                    PackageAttribute attribute = (PackageAttribute)GetCustomAttribute(field, typeof(PackageAttribute));
                    if (attribute != null)
                    {
                        GameDataManager.getTextureNames(attribute.DataType, field.GetValue(obj) as string, textures, visited);
                    }
                }
                foreach (PropertyInfo property in type.GetProperties(MEMBERS | BindingFlags.DeclaredOnly))
                {
                    PackageAttribute attribute = (PackageAttribute)GetCustomAttribute(property, typeof(PackageAttribute));
                    if (attribute != null)
                    {
                        GameDataManager.getTextureNames(attribute.DataType, property.GetValue(obj, null) as string, textures, visited);
                    }
                }
            }
        }
    }
}
