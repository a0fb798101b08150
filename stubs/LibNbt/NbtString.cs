// Stand-in for the LibNbt library: the UTF-8 string tag.
using System.IO;

namespace LibNbt.Tags
{
    public class NbtString : NbtTag
    {
        public NbtString(string name, string value) : base(name)
        {
            Value = value;
        }

        public string Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_String;

        internal override void WritePayload(Stream s) => NbtBinary.WriteString(s, Value);
    }
}
