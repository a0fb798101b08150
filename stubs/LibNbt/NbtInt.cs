// Stand-in for the LibNbt library: the 32-bit integer tag.
using System.IO;

namespace LibNbt.Tags
{
    public class NbtInt : NbtTag
    {
        public NbtInt(string name, int value) : base(name)
        {
            Value = value;
        }

        public int Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Int;

        internal override void WritePayload(Stream s) => NbtBinary.WriteInt(s, Value);
    }
}
