// Stand-in for the LibNbt library: an NBT file (one root compound), read from and written to streams or gzip files.
using System.IO;
using System.IO.Compression;
using LibNbt.Tags;

namespace LibNbt
{
    /// <summary>
    /// Holds one root compound. It loads from a stream that must start with a compound type byte
    /// and a name, else InvalidDataException, and saves back either uncompressed or through gzip or
    /// zlib. The file-name overloads always use gzip.
    /// </summary>
    public class NbtFile
    {
        public NbtCompound RootTag { get; set; } = new NbtCompound(string.Empty);

        public T Query<T>(string path) where T : NbtTag
        {
            return RootTag.Query<T>(path);
        }

        public bool Contains<T>(string path) where T : NbtTag
        {
            return RootTag.Contains<T>(path);
        }

        public bool Contains(string path)
        {
            return RootTag.Contains<NbtTag>(path);
        }

        public void LoadFile(string fileName)
        {
            using (var file = File.OpenRead(fileName))
                LoadFile(file, NbtCompression.GZip);
        }

        // Leaves the stream open; a compressed stream is read to the end of its compressed data.
        public void LoadFile(Stream stream, NbtCompression compression)
        {
            var s = compression == NbtCompression.None ? stream : new BufferedStream(Wrap(stream, compression, CompressionMode.Decompress));
            try
            {
                var type = (NbtTagType)NbtBinary.ReadByte(s);
                if (type != NbtTagType.TAG_Compound)
                    throw new InvalidDataException("NBT root tag is " + type + ", not a compound");
                RootTag = (NbtCompound)NbtTag.Read(s, type, NbtBinary.ReadString(s));
            }
            finally
            {
                if (s != stream)
                    s.Dispose();
            }
        }

        public void SaveFile(string fileName)
        {
            using (var file = File.Create(fileName))
                SaveFile(file, NbtCompression.GZip);
        }

        public void SaveFile(Stream stream, NbtCompression compression)
        {
            var s = compression == NbtCompression.None ? stream : new BufferedStream(Wrap(stream, compression, CompressionMode.Compress));
            try
            {
                RootTag.Write(s);
            }
            finally
            {
                if (s != stream)
                    s.Dispose();
            }
        }

        static Stream Wrap(Stream stream, NbtCompression compression, CompressionMode mode)
        {
            return compression == NbtCompression.GZip
                ? new GZipStream(stream, mode, true)
                : new ZLibStream(stream, mode, true);
        }
    }
}
