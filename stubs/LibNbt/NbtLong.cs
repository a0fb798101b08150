// Stand-in for the LibNbt library: the 64-bit integer tag.
using System.IO;

namespace LibNbt.Tags
{
    public class NbtLong : NbtTag
    {
        public NbtLong(string name, long value) : base(name)
        {
            Value = value;
        }

        public long Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Long;

        internal override void WritePayload(Stream s) => NbtBinary.WriteLong(s, Value);
    }
}
