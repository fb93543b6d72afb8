/*
 * Implements ILoadData over XML. The stream is parsed whole up front, and each load call consumes
 * the next child of the root, so calls must come in the same order and with the same types as the
 * values were written. Reading past the last child throws EndOfStreamException. Numbers and
 * booleans go through XmlConvert, so they follow XML's culture-independent formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    // The root's child elements are the values in load order. A value is the element's text; Color is "R G B A",
    // Vector2 "X Y", an enum its name or number, a list one element whose child elements are the items.
    public class XMLLoadData : ILoadData
    {
        /// <summary>
        /// The only read cursor. fromStream replaces it, which starts over on a new document.
        /// </summary>
        private IEnumerator<XElement> m_values;

        public XMLLoadData(MemoryStream stream)
        {
            fromStream(stream);
        }

        public void fromStream(Stream stream)
        {
            XDocument document = XDocument.Load(stream);
            m_values = document.Root.Elements().GetEnumerator();
        }

        private XElement next()
        {
            if (!m_values.MoveNext())
            {
                throw new EndOfStreamException();
            }
            return m_values.Current;
        }

        private string[] nextParts()
        {
            // Commas split too, so "255, 128, 0, 255" gives four parts. Too few parts throw
            // IndexOutOfRangeException in the callers.
            return next().Value.Split(new char[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool loadBool()
        {
            // XmlConvert accepts "true", "false", "1" and "0".
            return XmlConvert.ToBoolean(next().Value.Trim());
        }

        public int loadInt()
        {
            return XmlConvert.ToInt32(next().Value.Trim());
        }

        public long loadLong()
        {
            return XmlConvert.ToInt64(next().Value.Trim());
        }

        public float loadFloat()
        {
            return XmlConvert.ToSingle(next().Value.Trim());
        }

        public string loadString()
        {
            // Strings are not trimmed: surrounding whitespace is kept.
            return next().Value;
        }

        public Enum loadEnum(Type enumType)
        {
            // Names match case-insensitively.
            return (Enum)Enum.Parse(enumType, next().Value.Trim(), true);
        }

        public Color loadColor()
        {
            string[] parts = nextParts();
            return new Color(XmlConvert.ToInt32(parts[0]), XmlConvert.ToInt32(parts[1]), XmlConvert.ToInt32(parts[2]), XmlConvert.ToInt32(parts[3]));
        }

        public Vector2 loadVector2()
        {
            string[] parts = nextParts();
            return new Vector2(XmlConvert.ToSingle(parts[0]), XmlConvert.ToSingle(parts[1]));
        }

        public List<int> loadIntList()
        {
            List<int> list = new List<int>();
            // The items are the next element's children, so an element with no children gives an
            // empty list.
            foreach (XElement item in next().Elements())
            {
                list.Add(XmlConvert.ToInt32(item.Value.Trim()));
            }
            return list;
        }

        public List<string> loadStringList()
        {
            List<string> list = new List<string>();
            foreach (XElement item in next().Elements())
            {
                list.Add(item.Value);
            }
            return list;
        }
    }
}
