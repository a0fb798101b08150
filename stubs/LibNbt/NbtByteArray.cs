// Stand-in for the LibNbt library: the byte array tag.
using System.IO;

namespace LibNbt.Tags
{
    /// <summary>
    /// Payload is a big-endian int length, then the bytes; null writes as empty.
    /// </summary>
    public class NbtByteArray : NbtTag
    {
        public NbtByteArray(string name, byte[] value) : base(name)
        {
            Value = value;
        }

        public byte[] Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Byte_Array;

        internal override void WritePayload(Stream s)
        {
            var value = Value ?? new byte[0];
            NbtBinary.WriteInt(s, value.Length);
            s.Write(value);
        }
    }
}
