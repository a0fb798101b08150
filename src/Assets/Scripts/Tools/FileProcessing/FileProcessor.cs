/*
 * A single shared instance links a saved game, its level data and the chunk processor, and writes
 * world and player state to disk. Init must run before Save. SetSavedChunks must supply the chunk
 * store before Save whenever the map type is not Saved. Save writes the given chunks, copies the
 * player's state into the level and saves it, updates or deletes the chunk store, then
 * reinitialises the saved game.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Tools.FileProcessing
{
    public class FileProcessor
    {
        public SavedGame SavedGame { get; private set; }
        public ChunkProcessor ChunkProcessor { get; private set; }
        public SavedChunks SavedChunks { get; private set; }
        public Level Level { get; private set; }

        static FileProcessor()
        {
            Instance = new FileProcessor();
        }

        public static FileProcessor Instance { get; private set; }

        public void Init(SavedGame savedGame, ChunkProcessor chunkProcessor, Level level)
        {
            // Order matters here: FileBase receives the saved game first, and the level is loaded
            // before its version platform is read and handed to the chunk processor.
            FileBase.Init(savedGame);
            level.Load();
            chunkProcessor.Init(level.GetVersionPlatform());
            SavedGame = savedGame;
            ChunkProcessor = chunkProcessor;
            Level = level;
        }

        public void SetSavedChunks(SavedChunks savedChunks)
        {
            SavedChunks = savedChunks;
        }

        public void Save(List<Chunk> unsavedChunks)
        {
            ChunkProcessor.SaveChunks(unsavedChunks);
            Level.PlayerPosition = ((IThreadSafeEntity)Player.Instance).SafePosition;
            Level.PlayerRotation = ((IThreadSafeEntity)Player.Instance).SafeRotation;
            Level.IsGravity = Player.Instance.IsGravity;
            Level.Time = TimeController.Instance.Ticks;
            Level.Health = Player.Instance.Health;
            Level.FoodLevel = Player.Instance.FoodLevel;
            Level.FoodSaturationLevel = Player.Instance.FoodSaturationLevel;
            Level.FoodExhaustionLevel = Player.Instance.FoodExhaustionLevel;
            Level.FoodTimer = Player.Instance.FoodTickTimer;
            Level.SpawnWorldPosition = Player.Instance.SpawnWorldPosition;
            Level.SpawnBedPosition = Player.Instance.SpawnBedPosition;
            Level.MapType = Globals.MapType;
            if(Globals.IsSurvival)
            {
                Level.MainInventory = Player.Instance.Inventory.MainInventory;
                Level.ArmorInventory = Player.Instance.Inventory.ArmorInventory;
                Level.HotBar = Player.Instance.Inventory.HotBar;
                Level.ActiveEffects = new List<PotionEffect>(Player.Instance.ActivePotions.Values);
            }
            else
            {
                // Outside survival, only the main inventory and the hot bar are cleared; armor and
                // active effects keep whatever the level already held.
                Level.MainInventory = null;
                Level.HotBar = null;
            }
            Level.Save();
            // For other map types, the chunks just written are appended to the store and saved;
            // for the Saved type, an existing store is deleted.
            if(Globals.MapType != MapType.Saved)
            {
                SavedChunks.Add(unsavedChunks);
                SavedChunks.Save();
            }
            else if (!ReferenceEquals(SavedChunks, null) && SavedChunks.Exists)
            {
                SavedGame.SavedChunks.Delete();
            }
            SavedGame.Init();
        }
    }
}
