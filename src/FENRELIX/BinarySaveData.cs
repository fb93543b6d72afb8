/*
 * Serialises values into an in-memory buffer through BinaryWriter, with each save call appending
 * in order. toStream writes the buffered bytes. When checksum is on, it follows them with a
 * little-endian Adler-32 of those bytes. BinaryLoadData must read the same sequence of types to
 * get the values back.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    // Little-endian BinaryWriter encodings. string: bool present + 7-bit length + UTF-8; enum: int;
    // Color: bytes R,G,B,A; lists: int count + items. With checksum, an Adler-32 (uint) of the data follows it.
    public class BinarySaveData : ISaveData
    {
        private MemoryStream m_stream;
        private BinaryWriter m_writer;
        private bool m_checksum;

        /// <summary>
        /// size is only the initial capacity; the MemoryStream grows as values are written.
        /// </summary>
        public BinarySaveData(int size, bool checksum)
        {
            m_stream = new MemoryStream(size);
            m_writer = new BinaryWriter(m_stream);
            m_checksum = checksum;
        }

        public void saveBool(bool value)
        {
            m_writer.Write(value);
        }

        public void saveInt(int value)
        {
            m_writer.Write(value);
        }

        public void saveLong(long value)
        {
            m_writer.Write(value);
        }

        public void saveFloat(float value)
        {
            m_writer.Write(value);
        }

        public void saveString(string value)
        {
            m_writer.Write(value != null);
            if (value != null)
            {
                m_writer.Write(value);
            }
        }

        public void saveEnum(Enum value)
        {
            // Going through Int64 converts enums of any underlying type; the result is then cut to
            // 32 bits, matching loadEnum's ReadInt32.
            m_writer.Write((int)Convert.ToInt64(value));
        }

        public void saveColor(Color value)
        {
            m_writer.Write(value.R);
            m_writer.Write(value.G);
            m_writer.Write(value.B);
            m_writer.Write(value.A);
        }

        public void saveVector2(Vector2 value)
        {
            m_writer.Write(value.X);
            m_writer.Write(value.Y);
        }

        public void saveIntList(List<int> list)
        {
            // A null list is written as count 0 with no items.
            m_writer.Write(list == null ? 0 : list.Count);
            if (list != null)
            {
                foreach (int value in list)
                {
                    m_writer.Write(value);
                }
            }
        }

        public void saveStringList(List<string> list)
        {
            m_writer.Write(list == null ? 0 : list.Count);
            if (list != null)
            {
                foreach (string value in list)
                {
                    saveString(value);
                }
            }
        }

        public void toStream(Stream stream)
        {
            // Flushes so every written byte is in m_stream before its buffer is read.
            m_writer.Flush();
            byte[] buffer = m_stream.GetBuffer();
            // GetBuffer can be longer than the data, so only Length bytes are written and summed.
            int length = (int)m_stream.Length;
            stream.Write(buffer, 0, length);
            if (m_checksum)
            {
                byte[] sum = new byte[4];
                // Seed 1 over the data bytes only; BinaryLoadData recomputes this same value to
                // set ChecksumFailed.
                BinaryPrimitives.WriteUInt32LittleEndian(sum, Adler32.checksum(1, buffer, 0, length));
                stream.Write(sum, 0, 4);
            }
        }
    }
}
