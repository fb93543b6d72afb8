/*
 * Reads package fields one byte at a time and throws EndOfStreamException as soon as ReadByte
 * reports the end, so a short stream never yields a partial number. ReadSingle and ReadString are
 * built on the same checked byte reader. SkipString moves Position past a string without reading
 * it, so it needs a seekable stream.
 */
using System.IO;
using System.Text;

namespace FENRELIX
{
    // Package primitives: little-endian int32/float32, strings as 7-bit length + UTF-8 (BinaryWriter form).
    public static class StreamExtensions
    {
        private static int readByteChecked(Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return value;
        }

        public static int ReadInt32(this Stream stream)
        {
            int b0 = readByteChecked(stream);
            int b1 = readByteChecked(stream);
            int b2 = readByteChecked(stream);
            int b3 = readByteChecked(stream);
            // Bytes 01 02 00 00 give 0x0201 = 513; a set high bit in the fourth byte makes the
            // result negative.
            return b0 | (b1 << 8) | (b2 << 16) | (b3 << 24);
        }

        public static float ReadSingle(this Stream stream)
        {
            return System.BitConverter.Int32BitsToSingle(stream.ReadInt32());
        }

        private static int readStringLength(Stream stream)
        {
            int length = 0;
            int shift = 0;
            int b;
            do
            {
                b = readByteChecked(stream);
                // Each byte adds its low 7 bits, lowest group first: 0x96 0x01 gives 0x16 | (1 <<
                // 7) = 150.
                length |= (b & 0x7F) << shift;
                shift += 7;
            }
            while ((b & 0x80) != 0);
            return length;
        }

        public static string ReadString(this Stream stream)
        {
            int length = readStringLength(stream);
            byte[] bytes = new byte[length];
            // ReadExactly throws if the stream ends before length bytes arrive.
            stream.ReadExactly(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public static void SkipString(this Stream stream)
        {
            int length = readStringLength(stream);
            stream.Position += length;
        }
    }
}
