// Stand-in for the LibNbt library: the double tag.
using System.IO;

namespace LibNbt.Tags
{
    /// <summary>
    /// Writes its value as a big-endian 64-bit double.
    /// </summary>
    public class NbtDouble : NbtTag
    {
        public NbtDouble(string name, double value) : base(name)
        {
            Value = value;
        }

        public double Value { get; set; }

        internal override NbtTagType TagType => NbtTagType.TAG_Double;

        internal override void WritePayload(Stream s) => NbtBinary.WriteDouble(s, Value);
    }
}
