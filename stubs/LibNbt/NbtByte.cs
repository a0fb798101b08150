// Stand-in for the LibNbt library: the byte tag.
using System.IO;

namespace LibNbt.Tags
{
    /// <summary>
    /// Writes its single byte value as the payload.
    /// </summary>
    public class NbtByte : NbtTag
    {
        public NbtByte(string name, byte value) : base(name)
        {
            Value = value;
        }

        public byte Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Byte;

        internal override void WritePayload(Stream s) => NbtBinary.WriteByte(s, Value);
    }
}
