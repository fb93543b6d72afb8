/*
 * Reads back values written by BinarySaveData, in the same order and with the same types as they
 * were saved. Constructed with a checksum flag, it needs fromStream, which copies the whole stream
 * into memory and verifies the trailing Adler-32. Alternatively it can wrap an existing
 * BinaryReader, and each load method reads the next value from that reader. A mismatched checksum
 * is only reported through ChecksumFailed; the data can still be read.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    // Reads what BinarySaveData writes (see the encodings there).
    public class BinaryLoadData : ILoadData
    {
        private BinaryReader m_reader;
        private bool m_checksum;

        public bool ChecksumFailed { get; private set; }

        public BinaryLoadData(bool checksum)
        {
            m_checksum = checksum;
        }

        /// <summary>
        /// The checksum flag stays false and ChecksumFailed is never set on this path.
        /// </summary>
        public BinaryLoadData(BinaryReader reader)
        {
            m_reader = reader;
        }

        public void fromStream(Stream stream)
        {
            MemoryStream memStream = new MemoryStream();
            stream.CopyTo(memStream);
            // GetBuffer returns the whole backing array, which can be longer than the data, so the
            // length is taken from Length.
            byte[] buffer = memStream.GetBuffer();
            int length = (int)memStream.Length;
            ChecksumFailed = false;
            if (m_checksum)
            {
                if (length < 4)
                {
                    ChecksumFailed = true;
                    // A stream too short to hold a checksum yields an empty reader, so any load
                    // then throws at end of stream.
                    length = 0;
                }
                else
                {
                    // The last 4 bytes are the stored sum, computed over the bytes before them. A
                    // 104-byte stream gives 100 data bytes and reads the sum from bytes 100 to
                    // 103.
                    length -= 4;
                    uint stored = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(buffer, length, 4));
                    // Seed 1 over the same range matches what BinarySaveData.toStream writes.
                    ChecksumFailed = stored != Adler32.checksum(1, buffer, 0, length);
                }
            }
            // The reader is limited to the data bytes, so the trailing checksum is never read as a
            // value.
            m_reader = new BinaryReader(new MemoryStream(buffer, 0, length, false));
        }

        public bool loadBool()
        {
            return m_reader.ReadBoolean();
        }

        public int loadInt()
        {
            return m_reader.ReadInt32();
        }

        public long loadLong()
        {
            return m_reader.ReadInt64();
        }

        public float loadFloat()
        {
            return m_reader.ReadSingle();
        }

        public string loadString()
        {
            // The presence flag comes first; false yields null without reading a string.
            return m_reader.ReadBoolean() ? m_reader.ReadString() : null;
        }

        public Enum loadEnum(Type enumType)
        {
            // Enum.ToObject accepts integers that match no named member.
            return (Enum)Enum.ToObject(enumType, m_reader.ReadInt32());
        }

        public Color loadColor()
        {
            byte r = m_reader.ReadByte();
            byte g = m_reader.ReadByte();
            byte b = m_reader.ReadByte();
            byte a = m_reader.ReadByte();
            return new Color(r, g, b, a);
        }

        public Vector2 loadVector2()
        {
            float x = m_reader.ReadSingle();
            float y = m_reader.ReadSingle();
            return new Vector2(x, y);
        }

        public List<int> loadIntList()
        {
            // A list saved as null was written with count 0, so it loads as an empty list.
            int count = m_reader.ReadInt32();
            List<int> list = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(m_reader.ReadInt32());
            }
            return list;
        }

        public List<string> loadStringList()
        {
            int count = m_reader.ReadInt32();
            List<string> list = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(loadString());
            }
            return list;
        }
    }
}
