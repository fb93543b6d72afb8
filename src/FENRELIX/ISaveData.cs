/*
 * Writes typed values (booleans, numbers, strings, enums, colors, vectors, and int or string
 * lists), and toStream writes the collected data to a stream. ILoadData has a matching load method
 * for each save method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public interface ISaveData
    {
        void saveBool(bool value);
        void saveInt(int value);
        void saveLong(long value);
        void saveFloat(float value);
        void saveString(string value);
        void saveEnum(Enum value);
        void saveColor(Color value);
        void saveVector2(Vector2 value);
        void saveIntList(List<int> list);
        void saveStringList(List<string> list);
        void toStream(Stream stream);
    }
}
