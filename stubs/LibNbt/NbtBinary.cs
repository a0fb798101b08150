// Stand-in for the LibNbt library: big-endian primitives of the NBT format.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace LibNbt
{
    /// <summary>
    /// Reads and writes NBT's big-endian numbers, byte arrays of a given length, and strings as an
    /// unsigned 16-bit byte count followed by UTF-8. Reads throw when the stream ends early. A
    /// negative array length or a string over 65535 bytes throws InvalidDataException, and a null
    /// string is written as empty.
    /// </summary>
    internal static class NbtBinary
    {
        static Span<byte> Read(Stream s, Span<byte> buffer)
        {
            s.ReadExactly(buffer);
            return buffer;
        }

        public static byte ReadByte(Stream s) => Read(s, stackalloc byte[1])[0];
        public static short ReadShort(Stream s) => BinaryPrimitives.ReadInt16BigEndian(Read(s, stackalloc byte[2]));
        public static int ReadInt(Stream s) => BinaryPrimitives.ReadInt32BigEndian(Read(s, stackalloc byte[4]));
        public static long ReadLong(Stream s) => BinaryPrimitives.ReadInt64BigEndian(Read(s, stackalloc byte[8]));
        public static float ReadFloat(Stream s) => BinaryPrimitives.ReadSingleBigEndian(Read(s, stackalloc byte[4]));
        public static double ReadDouble(Stream s) => BinaryPrimitives.ReadDoubleBigEndian(Read(s, stackalloc byte[8]));

        public static byte[] ReadBytes(Stream s, int count)
        {
            if (count < 0)
                throw new InvalidDataException("Negative NBT array length " + count);
            var result = new byte[count];
            s.ReadExactly(result);
            return result;
        }

        public static string ReadString(Stream s) => Encoding.UTF8.GetString(ReadBytes(s, (ushort)ReadShort(s)));

        public static void WriteByte(Stream s, byte value) => s.WriteByte(value);

        public static void WriteShort(Stream s, short value)
        {
            Span<byte> b = stackalloc byte[2];
            BinaryPrimitives.WriteInt16BigEndian(b, value);
            s.Write(b);
        }

        public static void WriteInt(Stream s, int value)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, value);
            s.Write(b);
        }

        public static void WriteLong(Stream s, long value)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteInt64BigEndian(b, value);
            s.Write(b);
        }

        public static void WriteFloat(Stream s, float value) => WriteInt(s, BitConverter.SingleToInt32Bits(value));
        public static void WriteDouble(Stream s, double value) => WriteLong(s, BitConverter.DoubleToInt64Bits(value));

        public static void WriteString(Stream s, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue)
                throw new InvalidDataException("NBT string longer than 65535 bytes");
            WriteShort(s, (short)bytes.Length);
            s.Write(bytes);
        }
    }
}
