// Stand-in for the LibNbt library: the compound tag (named children, ended by TAG_End).
using System;
using System.Collections.Generic;
using System.IO;

namespace LibNbt.Tags
{
    /// <summary>
    /// Get finds the first child with that name and type, or null; writing ends with TAG_End.
    /// </summary>
    public class NbtCompound : NbtTag
    {
        public NbtCompound(string name) : this(name, new List<NbtTag>())
        {
        }

        public NbtCompound(string name, List<NbtTag> tags) : base(name)
        {
            Tags = tags;
        }

        public List<NbtTag> Tags { get; }

        internal override NbtTagType TagType => NbtTagType.TAG_Compound;

        public T Get<T>(string name) where T : NbtTag
        {
            return (T)Find(name, typeof(T));
        }

        internal NbtTag Find(string name, Type type)
        {
            return Tags.Find(t => t.Name == name && type.IsInstanceOfType(t));
        }

        internal override void WritePayload(Stream s)
        {
            foreach (var tag in Tags)
                tag.Write(s);
            NbtBinary.WriteByte(s, (byte)NbtTagType.TAG_End);
        }
    }
}
