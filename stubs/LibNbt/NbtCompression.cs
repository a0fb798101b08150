// Stand-in for the LibNbt library: how an NBT file stream is compressed.
namespace LibNbt
{
    public enum NbtCompression
    {
        None,
        GZip,
        ZLib
    }
}
