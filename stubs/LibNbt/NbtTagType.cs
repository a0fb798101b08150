// Stand-in for the LibNbt library: the NBT tag type ids as written in the binary format.
namespace LibNbt.Tags
{
    public enum NbtTagType : byte
    {
        TAG_End, TAG_Byte, TAG_Short, TAG_Int, TAG_Long, TAG_Float, TAG_Double,
        TAG_Byte_Array, TAG_String, TAG_List, TAG_Compound
    }
}
