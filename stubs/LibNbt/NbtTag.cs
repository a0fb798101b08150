// Stand-in for the LibNbt library: base of all tags; path queries and reading of tag payloads.
using System;
using System.Collections.Generic;
using System.IO;

namespace LibNbt.Tags
{
    public abstract class NbtTag
    {
        protected NbtTag(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        internal abstract NbtTagType TagType { get; }

        // Path "/self/child/.../last": the first name stands for this tag (the unnamed root gives "//Data/...").
        // Inner names are compounds; the last is the first child of that name that is a T. Null when missing.
        public T Query<T>(string path) where T : NbtTag
        {
            var names = path.Split('/');
            NbtTag tag = this;
            for (var i = 2; i < names.Length && tag != null; i++)
                tag = (tag as NbtCompound)?.Find(names[i], i == names.Length - 1 ? typeof(T) : typeof(NbtCompound));
            return tag as T;
        }

        public bool Contains<T>(string path) where T : NbtTag
        {
            return Query<T>(path) != null;
        }

        internal abstract void WritePayload(Stream s);

        internal void Write(Stream s)
        {
            NbtBinary.WriteByte(s, (byte)TagType);
            NbtBinary.WriteString(s, Name);
            WritePayload(s);
        }

        internal static NbtTag Read(Stream s, NbtTagType type, string name)
        {
            switch (type)
            {
                case NbtTagType.TAG_Byte: return new NbtByte(name, NbtBinary.ReadByte(s));
                case NbtTagType.TAG_Short: return new NbtShort(name, NbtBinary.ReadShort(s));
                case NbtTagType.TAG_Int: return new NbtInt(name, NbtBinary.ReadInt(s));
                case NbtTagType.TAG_Long: return new NbtLong(name, NbtBinary.ReadLong(s));
                case NbtTagType.TAG_Float: return new NbtFloat(name, NbtBinary.ReadFloat(s));
                case NbtTagType.TAG_Double: return new NbtDouble(name, NbtBinary.ReadDouble(s));
                case NbtTagType.TAG_Byte_Array: return new NbtByteArray(name, NbtBinary.ReadBytes(s, NbtBinary.ReadInt(s)));
                case NbtTagType.TAG_String: return new NbtString(name, NbtBinary.ReadString(s));
                case NbtTagType.TAG_List:
                    var elementType = (NbtTagType)NbtBinary.ReadByte(s);
                    var count = NbtBinary.ReadInt(s);
                    var elements = new List<NbtTag>(Math.Max(count, 0));
                    for (var i = 0; i < count; i++)
                        elements.Add(Read(s, elementType, string.Empty));
                    return new NbtList(name, elements, elementType);
                case NbtTagType.TAG_Compound:
                    var tags = new List<NbtTag>();
                    for (NbtTagType t; (t = (NbtTagType)NbtBinary.ReadByte(s)) != NbtTagType.TAG_End;)
                        tags.Add(Read(s, t, NbtBinary.ReadString(s)));
                    return new NbtCompound(name, tags);
                default:
                    throw new InvalidDataException("Unknown NBT tag type " + (byte)type);
            }
        }
    }
}
