/*
 * Reads back typed values (booleans, numbers, strings, enums, colors, vectors, and int or string
 * lists), with fromStream loading the data from a stream; it mirrors ISaveData type for type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public interface ILoadData
    {
        bool loadBool();
        int loadInt();
        long loadLong();
        float loadFloat();
        string loadString();
        Enum loadEnum(Type enumType);
        Color loadColor();
        Vector2 loadVector2();
        List<int> loadIntList();
        List<string> loadStringList();
        void fromStream(Stream stream);
    }
}
