/*
 * Describes one world folder by the paths of its files, its last save time and the game type read
 * from level.dat. Init fills every property; the constructors run it, and Delete runs it again.
 * The game type comes from reading level.dat whole through NbtFileProcessor. Two instances are
 * equal when they point at the same folder.
 */
using System;
using System.IO;
using LibNbt.Tags;
using UnityEngine;

namespace Assets.Scripts.Tools.FileProcessing
{
    /// <summary>
    /// One world folder: level.dat, the region folder, the saved-chunks file and the screenshot.
    /// </summary>
    public class SavedGame
    {
        public SavedGame(string path, string name) : this(new DirectoryInfo(path), name)
        {
        }

        public SavedGame(DirectoryInfo path, string name)
        {
            Path = path;
            GameName = name;
            Init();
        }

        public DirectoryInfo Path { get; private set; }
        public FileInfo LevelFile { get; private set; }
        public DirectoryInfo RegionDirectory { get; private set; }
        public FileInfo SavedChunks { get; private set; }
        public FileInfo Screenshot { get; private set; }
        public string GameName { get; set; }

        /// <summary>
        /// When the world was last saved.
        /// </summary>
        public DateTime DateTime { get; private set; }

        public GameType GameType { get; private set; }

        public bool Exists
        {
            get { return Directory.Exists(Path.FullName); }
        }

        /// <summary>
        /// Reads the folder again after its files have changed.
        /// </summary>
        public void Init()
        {
            var path = Path.ToString();
            LevelFile = new FileInfo(System.IO.Path.Combine(path, "level.dat"));
            RegionDirectory = new DirectoryInfo(System.IO.Path.Combine(path, "region"));
            SavedChunks = new FileInfo(System.IO.Path.Combine(path, "savedchunks.dat"));
            Screenshot = new FileInfo(System.IO.Path.Combine(path, "screenshot.png"));
            // DirectoryInfo keeps the attributes it read before. Refresh makes LastWriteTime and
            // Exists match the disk.
            Path.Refresh();
            DateTime = LevelFile.Exists ? LevelFile.LastWriteTime : Path.LastWriteTime;
            // Creative stays the result when level.dat is missing or damaged, or when the stamp
            // rules below do not allow reading the stored type.
            GameType = GameType.Creative;
            if (!LevelFile.Exists)
                return;
            try
            {
                var processor = new NbtFileProcessor();
                processor.LoadFile(new MemoryStream(File.ReadAllBytes(LevelFile.FullName)), true, new[] {Vector2i.Zero});
                var file = processor.NbtFiles[Vector2i.Zero];
                // A save without a BuildVersion counts as version 1.0 of this client, so it stays
                // creative.
                var version = new VersionPlatform("1.0", "u");
                if (file.Contains<NbtString>("//Data/BuildVersion"))
                {
                    // A stamp such as "1.8_u" splits into version 1.8 and platform u. Since 1.8 is
                    // above 1.2, the stored game type is then read.
                    var parts = file.Query<NbtString>("//Data/BuildVersion").Value.Split('_');
                    version.Set(parts[0], parts[1]);
                }
                // As Level reads it: older saves of this client are creative.
                if ((version.Platform == "J" || (version.Platform == "u" && version.Version > 1.2f)) && file.Contains<NbtInt>("//Data/GameType"))
                    GameType = (GameType)file.Query<NbtInt>("//Data/GameType").Value;
            }
            catch (FileProcessorException e)
            {
                // A damaged level.dat is only logged, and the world is still listed, as creative.
                Debug.LogWarning(LevelFile.FullName + ": " + e.Message);
            }
        }

        public void Delete()
        {
            Path.Refresh();
            if (Path.Exists)
                Path.Delete(true);
            // Init then points the properties at files that are gone, so LevelFile.Exists becomes
            // false.
            Init();
        }

        /// <summary>
        /// A folder is a world when it has level.dat and the region folder.
        /// </summary>
        public static bool CheckIsCorrect(DirectoryInfo directory)
        {
            return File.Exists(System.IO.Path.Combine(directory.FullName, "level.dat")) &&
                   Directory.Exists(System.IO.Path.Combine(directory.FullName, "region"));
        }

        public override bool Equals(object obj)
        {
            var other = obj as SavedGame;
            return other != null && GetKey() == other.GetKey();
        }

        public override int GetHashCode()
        {
            // This uses the same key as Equals, so equal worlds hash alike.
            return GetKey().GetHashCode();
        }

        private string GetKey()
        {
            // Trailing separators are cut, so "saves/w1/" and "saves/w1" are the same world. The
            // comparison is case-sensitive.
            return Path.FullName.TrimEnd('/', '\\');
        }
    }
}
