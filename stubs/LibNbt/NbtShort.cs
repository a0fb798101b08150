// Stand-in for the LibNbt library: the 16-bit integer tag.
using System.IO;

namespace LibNbt.Tags
{
    public class NbtShort : NbtTag
    {
        public NbtShort(string name, short value) : base(name)
        {
            Value = value;
        }

        public short Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Short;

        internal override void WritePayload(Stream s) => NbtBinary.WriteShort(s, Value);
    }
}
