// Stand-in for the LibNbt library: the float tag.
using System.IO;

namespace LibNbt.Tags
{
    public class NbtFloat : NbtTag
    {
        public NbtFloat(string name, float value) : base(name)
        {
            Value = value;
        }

        public float Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Float;

        internal override void WritePayload(Stream s) => NbtBinary.WriteFloat(s, Value);
    }
}
