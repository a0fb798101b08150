using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibNbt;
using LibNbt.Tags;

namespace Assets.Scripts.Tools.FileProcessing
{
    /// <summary>
    /// NBT files by chunk position: one gzip NBT file (level.dat) under a single key, or the chunks of region files
    /// r.X.Z.mcr. A region file holds 32 x 32 chunks: an 8 KiB header of 1024 big-endian locations (3 bytes offset
    /// and 1 byte length, in 4 KiB sectors) and 1024 timestamps, then per chunk a 4-byte length, a compression type
    /// (1 gzip, 2 zlib) and the compressed NBT, padded to whole sectors.
    /// </summary>
    public class NbtFileProcessor
    {
        private const int SectorSize = 4096;
        private const int HeaderSize = 2 * SectorSize;
        private const byte GZipCompression = 1;
        private const byte ZLibCompression = 2;

        public NbtFileProcessor()
        {
            NbtFiles = new Dictionary<Vector2i, NbtFile>();
        }

        public IDictionary<Vector2i, NbtFile> NbtFiles { get; private set; }

        /// <summary>
        /// Replaces the files held. With keepStream the stream is one whole gzip NBT file, kept under chunks[0];
        /// otherwise it is a region file and the given chunks that it stores are read (all of them when none are
        /// given, keyed by their xPos/zPos). The stream is left open. A missing or damaged file raises
        /// FileProcessorException.
        /// </summary>
        public void LoadFile(MemoryStream stream, bool keepStream, Vector2i[] chunks)
        {
            if (stream == null)
                throw new FileProcessorException("The file does not exist");
            var files = new Dictionary<Vector2i, NbtFile>();
            try
            {
                if (keepStream)
                {
                    var file = new NbtFile();
                    file.LoadFile(stream, NbtCompression.GZip);
                    files[chunks.Length > 0 ? chunks[0] : Vector2i.Zero] = file;
                }
                else
                {
                    var region = stream.ToArray();
                    if (region.Length < HeaderSize)
                        throw new FileProcessorException("The region header is truncated");
                    if (chunks.Length > 0)
                    {
                        foreach (var chunk in chunks)
                        {
                            var file = ReadChunk(region, GetIndex(chunk));
                            if (file != null)
                                files[chunk] = file;
                        }
                    }
                    else
                    {
                        for (int index = 0; index < 1024; index++)
                        {
                            var file = ReadChunk(region, index);
                            if (file != null)
                                files[new Vector2i(file.Query<NbtInt>("//Level/xPos").Value, file.Query<NbtInt>("//Level/zPos").Value)] = file;
                        }
                    }
                }
            }
            catch (Exception e) when (!(e is FileProcessorException))
            {
                throw new FileProcessorException("The file is damaged: " + e.Message, e);
            }
            NbtFiles = files;
        }

        public void CreateFile()
        {
            CreateFile(Vector2i.Zero);
        }

        public void CreateFile(Vector2i key)
        {
            NbtFiles[key] = new NbtFile();
        }

        /// <summary>
        /// Writes the chunks held into the region files of regionDirectory and lets them go. Chunks already in a
        /// file that are not held here are kept.
        /// </summary>
        public void SaveFile(string regionDirectory)
        {
            int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var region in NbtFiles.GroupBy(f => FileBase.GetFileCoords(f.Key)))
            {
                string path = regionDirectory + FileBase.GetFileName(region.Key);
                var records = new byte[1024][];
                var old = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                var header = new byte[HeaderSize];
                if (old.Length >= HeaderSize)
                {
                    Array.Copy(old, header, HeaderSize);
                    for (int index = 0; index < 1024; index++)
                    {
                        // A damaged chunk of the old file cannot be read anyway; it is dropped rather than failing the save.
                        try
                        {
                            records[index] = GetRecord(old, index);
                        }
                        catch (FileProcessorException)
                        {
                        }
                    }
                }
                foreach (var chunk in region)
                {
                    var stream = new MemoryStream();
                    stream.Write(new byte[5], 0, 5);
                    chunk.Value.SaveFile(stream, NbtCompression.ZLib);
                    var record = stream.ToArray();
                    BinaryPrimitives.WriteInt32BigEndian(record, record.Length - 4);
                    record[4] = ZLibCompression;
                    records[GetIndex(chunk.Key)] = record;
                    BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(SectorSize + GetIndex(chunk.Key) * 4), now);
                }
                var output = new MemoryStream();
                output.Write(header, 0, HeaderSize);
                for (int index = 0; index < 1024; index++)
                {
                    var record = records[index];
                    int sectors = record == null ? 0 : (record.Length + SectorSize - 1) / SectorSize;
                    if (sectors > 255)
                        throw new FileProcessorException("Chunk " + index + " of " + path + " is too big");
                    int location = sectors == 0 ? 0 : (int)(output.Length / SectorSize) << 8 | sectors;
                    BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(index * 4), location);
                    if (record == null)
                        continue;
                    output.Write(record, 0, record.Length);
                    output.SetLength(output.Length + sectors * SectorSize - record.Length);
                    output.Position = output.Length;
                }
                var bytes = output.ToArray();
                Array.Copy(header, bytes, HeaderSize);
                WriteFile(path, bytes);
            }
            NbtFiles = new Dictionary<Vector2i, NbtFile>();
        }

        /// <summary>
        /// Writes the file held under Vector2i.Zero to path as gzip NBT.
        /// </summary>
        public void SaveCompressedFile(string path)
        {
            var stream = new MemoryStream();
            NbtFiles[Vector2i.Zero].SaveFile(stream, NbtCompression.GZip);
            WriteFile(path, stream.ToArray());
        }

        private static int GetIndex(Vector2i chunk)
        {
            return (chunk.X & 31) + (chunk.Z & 31) * 32;
        }

        // The length, compression type and data of a chunk as stored, or null when the chunk is absent.
        private static byte[] GetRecord(byte[] region, int index)
        {
            int location = BinaryPrimitives.ReadInt32BigEndian(region.AsSpan(index * 4));
            if (location == 0)
                return null;
            long offset = (long)(location >> 8) * SectorSize;
            if (offset < HeaderSize || offset + 5 > region.Length)
                throw new FileProcessorException("Chunk " + index + " lies outside the region file");
            int length = BinaryPrimitives.ReadInt32BigEndian(region.AsSpan((int)offset));
            if (length < 1 || offset + 4 + length > region.Length)
                throw new FileProcessorException("Chunk " + index + " is truncated");
            return region.AsSpan((int)offset, 4 + length).ToArray();
        }

        private static NbtFile ReadChunk(byte[] region, int index)
        {
            var record = GetRecord(region, index);
            if (record == null)
                return null;
            NbtCompression compression;
            switch (record[4])
            {
                case GZipCompression:
                    compression = NbtCompression.GZip;
                    break;
                case ZLibCompression:
                    compression = NbtCompression.ZLib;
                    break;
                default:
                    throw new FileProcessorException("Chunk " + index + " has unknown compression " + record[4]);
            }
            var file = new NbtFile();
            file.LoadFile(new MemoryStream(record, 5, record.Length - 5), compression);
            return file;
        }

        // The new contents replace the file only once they are fully written, so a reader never sees half a file.
        private static void WriteFile(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllBytes(temp, bytes);
            File.Move(temp, path, true);
        }
    }
}
