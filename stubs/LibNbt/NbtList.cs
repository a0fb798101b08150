// Stand-in for the LibNbt library: the list tag (unnamed elements of one type).
using System.Collections.Generic;
using System.IO;

namespace LibNbt.Tags
{
    public class NbtList : NbtTag
    {
        public NbtList(string name, List<NbtTag> tags, NbtTagType listType) : base(name)
        {
            Tags = tags;
            ListType = listType;
        }

        public List<NbtTag> Tags { get; }

        internal NbtTagType ListType { get; }

        internal override NbtTagType TagType => NbtTagType.TAG_List;

        internal override void WritePayload(Stream s)
        {
            // An empty list read from a file may say TAG_End; filled later, its elements give the type.
            var type = Tags.Count > 0 ? Tags[0].TagType : ListType;
            foreach (var tag in Tags)
                if (tag.TagType != type)
                    throw new InvalidDataException("NBT list " + Name + " of " + type + " holds a " + tag.TagType);
            NbtBinary.WriteByte(s, (byte)type);
            NbtBinary.WriteInt(s, Tags.Count);
            foreach (var tag in Tags)
                tag.WritePayload(s);
        }
    }
}
