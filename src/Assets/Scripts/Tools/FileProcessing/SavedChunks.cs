/*
 * Keeps the set of chunk positions already stored for the current world, reading it lazily from
 * the saved-chunks file and writing it back on request. Contains, Add and Save each take one lock
 * and reach the set only through GetChunks. GetChunks reloads the set whenever the saved-game path
 * differs from the one last read, so a world switch discards the previous world's set. Save writes
 * the set to a temporary file and then moves it over the real one.
 */
using System.Collections.Generic;
using System.IO;

namespace Assets.Scripts.Tools.FileProcessing
{
    /// <summary>
    /// The positions of the chunks of a generated world that are already stored in its region files, kept in the
    /// world's saved-chunks file (a count, then X and Z of each chunk).
    /// </summary>
    public class SavedChunks : FileBase
    {
        /// <summary>
        /// Guards both _chunks and _fileName, which GetChunks reads and replaces together.
        /// </summary>
        private readonly object _lock = new object();
        private HashSet<Vector2i> _chunks;
        private string _fileName;

        public bool Exists
        {
            get { return File.Exists(SavedGame.SavedChunks.FullName); }
        }

        public bool Contains(Vector2i position)
        {
            lock (_lock)
            {
                return GetChunks().Contains(position);
            }
        }

        public void Add(List<Chunk> chunks)
        {
            lock (_lock)
            {
                var set = GetChunks();
                foreach (var chunk in chunks)
                {
                    // Null entries in the list are skipped.
                    if (chunk != null)
                        set.Add(chunk.Position);
                }
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                var set = GetChunks();
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    // The format is an Int32 count followed by X and Z as Int32 pairs, matching
                    // the reader in GetChunks.
                    writer.Write(set.Count);
                    foreach (var position in set)
                    {
                        writer.Write(position.X);
                        writer.Write(position.Z);
                    }
                }
                var temp = _fileName + ".tmp";
                File.WriteAllBytes(temp, stream.ToArray());
                // The real file is only replaced once the temporary file is fully written.
                File.Move(temp, _fileName, true);
            }
        }

        // The set of the current world, read from its file the first time it is needed.
        private HashSet<Vector2i> GetChunks()
        {
            // The cache holds only while the path is unchanged. Any world switch rebuilds the set
            // from disk.
            if (_chunks != null && _fileName == SavedGame.SavedChunks.FullName)
                return _chunks;
            _fileName = SavedGame.SavedChunks.FullName;
            _chunks = new HashSet<Vector2i>();
            if (!File.Exists(_fileName))
                return _chunks;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(_fileName)))
                {
                    // A count of zero or less yields an empty set.
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        _chunks.Add(new Vector2i(reader.ReadInt32(), reader.ReadInt32()));
                }
            }
            catch (EndOfStreamException)
            {
                // Only a short file is tolerated here. Other read errors propagate to the caller.
                UnityEngine.Debug.LogWarning(_fileName + " is truncated; the chunks read so far are kept");
            }
            return _chunks;
        }
    }
}
