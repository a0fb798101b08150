/*
 * Reads and writes the compressed NBT level file of a saved game, mirroring its Data and
 * Data/Player tags into the properties of Level. Load calls Init to create the NbtFileProcessor,
 * parses SavedGame.LevelFile into a tree keyed by Vector2i.Zero, and turns positions, rotation,
 * spawns, inventory, health, food and effects into game values, with a default wherever a tag is
 * missing. Save writes the properties back. For an existing file it edits the tree Load parsed and
 * adds any absent tags; otherwise it builds a new Data compound. Both paths then stamp
 * BuildVersion, rewrite inventory and effects, and save compressed. Because Save reuses the parsed
 * tree and the processor, Load must run before Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using LibNbt;
using LibNbt.Tags;

public class Level : FileBase
{
    /// <summary>
    /// Shared by Load and Save. The game type is only read for newer builds, but it is written
    /// whenever the tag exists.
    /// </summary>
    private const string GameTypePath = "//Data/GameType";

    /// <summary>
    /// Created by Init and holds the parsed NBT trees. Save reads and writes through this same
    /// instance, so it must already exist when Save runs.
    /// </summary>
    NbtFileProcessor _nbtFileProcessor;

    /// <summary>
    /// Raw contents read from the level file by Load, which hands them to the processor for
    /// parsing.
    /// </summary>
    Assets.Scripts.Tools.FileProcessing.FileContents _fileContents;

    public Level()
    {

    }

    /// <summary>
    /// Holds game coordinates, not stored ones: Load maps stored Pos (px, py, pz) to (-px + 0.5, py
    /// - 1.7, pz - 0.5), and Save applies the inverse.
    /// </summary>
    public Vector3 PlayerPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Built from the stored Rotation pair only for newer builds; otherwise Load leaves its current
    /// value.
    /// </summary>
    public Quaternion PlayerRotation
    {
        get;
        set;
    }

    /// <summary>
    /// World spawn. It falls back to the converted player position when Data lacks any of SpawnX,
    /// SpawnY or SpawnZ.
    /// </summary>
    public Vector3i SpawnWorldPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Bed spawn. It is (-1, -1, -1) when Player lacks any of its SpawnX, SpawnY or SpawnZ tags,
    /// and Save writes that value back unchanged.
    /// </summary>
    public Vector3i SpawnBedPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Load sets this to MapType.Saved first and replaces it only when Data holds a MapType int.
    /// </summary>
    public MapType MapType
    {
        get;
        set;
    }

    /// <summary>
    /// Assigned only by Load. Save writes Globals.GameType, not this property.
    /// </summary>
    public GameType GameType
    {
        get;
        private set;
    }

    /// <summary>
    /// Indexed directly by the stored Slot byte for any slot below 100.
    /// </summary>
    public ItemStack[] MainInventory
    {
        get;
        set;
    }

    /// <summary>
    /// Stored Slot values of 100 and up land here after subtracting 100; Save writes index i as 100
    /// + i.
    /// </summary>
    public ItemStack[] ArmorInventory
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the same ItemStack instances as MainInventory, placed by each item's HotkeySlot.
    /// </summary>
    public ItemStack[] HotBar
    {
        get;
        set;
    }

    /// <summary>
    /// Narrowed from the stored long RandomSeed. New files store Map.Instance.Seed instead of this
    /// value.
    /// </summary>
    public int Seed
    {
        get;
        private set;
    }

    public string BuildVersion
    {
        get;
        private set;
    }

    public bool IsGravity
    {
        get;
        set;
    }

    /// <summary>
    /// Copied from and to Data/Time only when that tag is a long; a new file stores it directly.
    /// </summary>
    public long Time
    {
        get;
        set;
    }

    /// <summary>
    /// Set to -1 when no level file exists. Save writes the live player's current index rather than
    /// this value.
    /// </summary>
    public int CurrentItem
    {
        get;
        private set;
    }


    /// <summary>
    /// Defaults to 20 when Load finds no Health short.
    /// </summary>
    public int Health{
        get;
        set;
    }
    
    /// <summary>
    /// The four food values load together only when all four tags exist; otherwise they reset to
    /// 20, 20.0, 0.0 and 0.
    /// </summary>
    public short FoodLevel
    {
        get;
        set;
    }
    
    public float FoodSaturationLevel
    {
        get;
        set;
    }
    
    public float FoodExhaustionLevel
    {
        get;
        set;
    }
    
    public int FoodTimer
    {
        get;
        set;
    }

    /// <summary>
    /// After Load on an existing file this is never null: it is an empty list when the file has no
    /// ActiveEffects list.
    /// </summary>
    public List<PotionEffect> ActiveEffects
    {
        get;
        set;
    }

    /// <summary>
    /// Checks the file on disk at every access, so Load and Save each pick their branch from the
    /// file's current state.
    /// </summary>
    public bool Exists
    {
        get
        {
            return SavedGame.LevelFile.Exists;
        }
    }
    public void Init()
    {
        _nbtFileProcessor = new NbtFileProcessor();
    }

    /// <summary>
    /// If the file is missing, only MapType, PlayerPosition and CurrentItem change. Otherwise each
    /// tag is read separately, with its own default or skip when absent.
    /// </summary>
    public void Load()
    {
        Init();

        MapType = global::MapType.Saved;
        if (Exists)
        {
            _fileContents = LoadFile(SavedGame.LevelFile.FullName);
            
            _nbtFileProcessor.LoadFile(_fileContents.Contents, true, new[] { Vector2i.Zero });

            // The processor was asked for a single file under Vector2i.Zero, so the level tree is
            // read back from that key, and Save uses the same key.
            var file = _nbtFileProcessor.NbtFiles[Vector2i.Zero];

            // Used when BuildVersion is absent: version 1.0 on platform "u" fails the newer-build
            // test below, so rotation is skipped and GameType becomes Creative.
            var versionPlatform = new VersionPlatform("1.0", "u");

            if(file.Contains("//Data/BuildVersion"))
            {
                BuildVersion = file.Query<NbtString>("//Data/BuildVersion").Value;//"1.6_u"

                versionPlatform = GetVersionPlatform();
                // A build counts as newer on platform "J", or on "u" above 1.2. For example,
                // "1.6_u" passes, while "1.2_u" fails because the comparison is strictly greater.
                if (versionPlatform.Platform == "J" || (versionPlatform.Platform == "u" && versionPlatform.Version > 1.2f)) {
                    if (file.Contains("//Data/Player/Rotation"))
                    {
                        var rotation = file.Query<NbtList>("//Data/Player/Rotation").Tags;
                        // Quaternion.Euler takes degrees. The stored second element becomes the x
                        // angle and the negated first element the y angle; Save multiplies by the
                        // reciprocal factor and swaps them back.
                        PlayerRotation = Quaternion.Euler((57.29578f * ((NbtFloat)rotation[1]).Value),
                            (-57.29578f * ((NbtFloat)rotation[0]).Value),
                            0.0f
                            );
                    }
                }
            }
            

            // Pos is queried without a Contains check, unlike the other tags.
            var posList = file.Query<NbtList>("//Data/Player/Pos").Tags;

            // Example: stored Pos (10.0, 65.7, 3.0) becomes (-9.5, 64.0, 2.5). Save's inverse
            // restores the stored values.
            float x = -((float)((NbtDouble)posList[0]).Value) + 0.5f;
            float y = (float)((NbtDouble)posList[1]).Value - 1.7f;
            float z = (float)((NbtDouble)posList[2]).Value - 0.5f;
			
            PlayerPosition = new Vector3(x, y, z);

            // Load spawn locations
            if (file.Contains("//Data/SpawnX") && file.Contains("//Data/SpawnY") && file.Contains("//Data/SpawnZ"))
            {
                var spawnX = file.Query<NbtInt>("//Data/SpawnX").Value;
                var spawnY = file.Query<NbtInt>("//Data/SpawnY").Value;
                var spawnZ = file.Query<NbtInt>("//Data/SpawnZ").Value;

                SpawnWorldPosition = new Vector3i(spawnX, spawnY, spawnZ);
            }
            else
            { 
                // Explicit Vector3i conversion of the already transformed player position.
                SpawnWorldPosition = (Vector3i)PlayerPosition;
            }

            //spawn bed
            if (file.Contains("//Data/Player/SpawnX") && file.Contains("//Data/Player/SpawnY") && file.Contains("//Data/Player/SpawnZ"))
            {
                var spawnX = file.Query<NbtInt>("//Data/Player/SpawnX").Value;
                var spawnY = file.Query<NbtInt>("//Data/Player/SpawnY").Value;
                var spawnZ = file.Query<NbtInt>("//Data/Player/SpawnZ").Value;

                SpawnBedPosition = new Vector3i(spawnX, spawnY, spawnZ);
            }
            else
            {
                SpawnBedPosition = new Vector3i(-1, -1, -1);
            }

            // Load seed
            if (file.Contains("//Data/RandomSeed"))
            {
                Seed = (int)file.Query<NbtLong>("//Data/RandomSeed").Value;
            }

            // Load map type
            if (file.Contains<NbtInt>("//Data/MapType"))
            {
                // The stored int is narrowed to a byte before the enum cast.
                MapType = (MapType)((byte)file.Query<NbtInt>("//Data/MapType").Value);
            }

            // Load gravity
            if (file.Contains("//Data/Player/OnGround"))
            {
                // Only a stored byte of exactly 1 gives true.
                IsGravity = file.Query<NbtByte>("//Data/Player/OnGround").Value == 1;
            }

            if (versionPlatform.Platform == "J" || (versionPlatform.Platform == "u" && versionPlatform.Version > 1.2f))
            {
                // Load mode
                if (file.Contains(GameTypePath))
                {
                    // If a newer build has no GameType tag, the property keeps its previous value.
                    GameType = (GameType)file.Query<NbtInt>(GameTypePath).Value;
                }
            }
            else
            {
                // Older builds always load as Creative, whatever GameType tag they hold.
                GameType = global::GameType.Creative;
            }

            if(file.Contains<NbtLong>("//Data/Time"))
            {
                Time = file.Query<NbtLong>("//Data/Time").Value;
            }

            // Load inventory
            MainInventory = new ItemStack[36];
            // The arrays are made fresh on every load, so slots missing from the tag list stay
            // null and earlier contents are dropped.
            ArmorInventory = new ItemStack[4];
            HotBar = new ItemStack[9];

            if (file.Contains<NbtList>("//Data/Player/Inventory"))
            {
                // The list is queried again for the count and for each element on every pass.
                for (var i = 0; i < file.Query<NbtList>("//Data/Player/Inventory").Tags.Count; i++)
                {
                    var tag = file.Query<NbtList>("//Data/Player/Inventory").Tags[i];

                    // These paths are queried on the item compound itself, not on the whole file.
                    var slot = tag.Query<NbtByte>("//Slot").Value;
                    
                    var itemStack = new ItemStack((byte) tag.Query<NbtShort>("//id").Value,
                        (tag.Query<NbtByte>("//Count").Value),
                        (tag.Query<NbtShort>("//Damage").Value));


                    // Slots below 100 map to the main index unchanged; others go to armor at slot
                    // - 100. For example, slot 7 goes to main index 7, and slot 102 goes to armor
                    // index 2, since index then differs from slot.
                    var index = slot < 100 ? slot : slot - 100;

                    var destArray = slot == index ? MainInventory : ArmorInventory;
                    
                    destArray[index] = itemStack;

                    if (tag.Contains<NbtByte>("//HotkeySlot"))
                    {
                        slot = tag.Query<NbtByte>("//HotkeySlot").Value;
                        
                        // The same instance goes into the hotbar, which lets Save find it again
                        // with Array.IndexOf.
                        HotBar[slot] = itemStack;
                    }
                }
            }

            if (file.Contains<NbtShort>("//Data/Player/CurrentItem"))
            {
                CurrentItem = file.Query<NbtShort>("//Data/Player/CurrentItem").Value;
            }

            //health
            Health = file.Contains<NbtShort>("//Data/Player/Health") ? file.Query<NbtShort>("//Data/Player/Health").Value : 20;

            // Food
            if (file.Contains("//Data/Player/foodLevel") &&
                file.Contains("//Data/Player/foodSaturationLevel") &&
                file.Contains("//Data/Player/foodExhaustionLevel") &&
                file.Contains("//Data/Player/foodTimer"))
            {
                FoodLevel = file.Query<NbtShort>("//Data/Player/foodLevel").Value;
                FoodSaturationLevel = file.Query<NbtFloat>("//Data/Player/foodSaturationLevel").Value;
                FoodExhaustionLevel = file.Query<NbtFloat>("//Data/Player/foodExhaustionLevel").Value;
                FoodTimer = file.Query<NbtInt>("//Data/Player/foodTimer").Value;
            }
            else
            {
                FoodLevel = 20;
                FoodSaturationLevel = 20.0f;
                FoodExhaustionLevel = 0.0f;
                FoodTimer = 0;
            }

            //active effects
            if (file.Contains<NbtList>("//Data/Player/ActiveEffects"))
            {
                // A new list on each load, so effects from an earlier load are not kept.
                ActiveEffects = new List<PotionEffect>();

                for (var i = 0; i < file.Query<NbtList>("//Data/Player/ActiveEffects").Tags.Count; i++)
                {
                    var tag = file.Query<NbtList>("//Data/Player/ActiveEffects").Tags[i];

                    var id = tag.Query<NbtByte>("//Id").Value;
                    var amplifier = tag.Query<NbtByte>("//Amplifier").Value;
                    var duration = tag.Query<NbtInt>("//Duration").Value;
                    
                    // The tags are read by name, and the constructor takes id, duration, amplifier
                    // in that order.
                    ActiveEffects.Add(new PotionEffect(id, duration, amplifier));
                }
            }
            else
            {
                ActiveEffects = new List<PotionEffect>();
            }
        }
        else
        {
            // Markers for a level that has no file yet; all other properties keep their values.
            PlayerPosition = new Vector3(-1, -1, -1);
            CurrentItem = -1;
        }
    }

    /// <summary>
    /// Writes every tracked property to the level file. Both the existing-file path and the
    /// new-file path leave the tags that the shared tail queries in place.
    /// </summary>
    public void Save()
    {
        // Taken from the live player and written near the end, overriding the CurrentItem tag.
        var currentItemIndex = Player.Instance.Inventory.CurrentItemIndex;

        var tagsPos = new List<NbtTag>();
        // Inverse of Load's transform. For example, PlayerPosition (-9.5, 64.0, 2.5) gives Pos
        // (10.0, 65.7, 3.0).
        tagsPos.Add(new NbtDouble(string.Empty, -PlayerPosition.x + 0.5f));
        tagsPos.Add(new NbtDouble(string.Empty, PlayerPosition.y + 1.7f));
        tagsPos.Add(new NbtDouble(string.Empty, PlayerPosition.z + 0.5f));

        var tagsRot = new List<NbtTag>();
        // Inverse of Load's rotation: the negated y angle goes first and the x angle second,
        // scaled back from degrees.
        tagsRot.Add(new NbtFloat(string.Empty, -0.017453292f * PlayerRotation.eulerAngles.y));
        tagsRot.Add(new NbtFloat(string.Empty, 0.017453292f * PlayerRotation.eulerAngles.x));

        NbtFile file;

        if (Exists)
        {
            // The tree Load parsed under the same key, so the edits keep every tag this class does
            // not handle.
            file = _nbtFileProcessor.NbtFiles[Vector2i.Zero];

            var pos = file.Query<NbtList>("//Data/Player/Pos").Tags;
            // Elements are replaced inside the existing Pos list, so the list tag itself stays in
            // place.
            pos[0] = tagsPos[0];
            pos[1] = tagsPos[1];
            pos[2] = tagsPos[2];

            if (file.Contains("//Data/Player/Rotation"))
            {
                var rot = file.Query<NbtList>("//Data/Player/Rotation").Tags;
                rot[0] = tagsRot[0];
                rot[1] = tagsRot[1];
            }
            else
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtList("Rotation", tagsRot, NbtTagType.TAG_Float));
            }

            if (file.Contains("//Data/Player/SpawnX") && file.Contains("//Data/Player/SpawnY") && file.Contains("//Data/Player/SpawnZ"))
            {
                file.Query<NbtInt>("//Data/Player/SpawnX").Value = SpawnBedPosition.x;
                file.Query<NbtInt>("//Data/Player/SpawnY").Value = SpawnBedPosition.y;
                file.Query<NbtInt>("//Data/Player/SpawnZ").Value = SpawnBedPosition.z;
            }
            else
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtInt("SpawnX", SpawnBedPosition.x));
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtInt("SpawnY", SpawnBedPosition.y));
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtInt("SpawnZ", SpawnBedPosition.z));
            }

            if (file.Contains("//Data/SpawnX") && file.Contains("//Data/SpawnY") && file.Contains("//Data/SpawnZ"))
            {
                file.Query<NbtInt>("//Data/SpawnX").Value = SpawnWorldPosition.x;
                file.Query<NbtInt>("//Data/SpawnY").Value = SpawnWorldPosition.y;
                file.Query<NbtInt>("//Data/SpawnZ").Value = SpawnWorldPosition.z;
            }
            else
            {
                file.Query<NbtCompound>("//Data").Tags.Add(new NbtInt("SpawnX", SpawnWorldPosition.x));
                file.Query<NbtCompound>("//Data").Tags.Add(new NbtInt("SpawnY", SpawnWorldPosition.y));
                file.Query<NbtCompound>("//Data").Tags.Add(new NbtInt("SpawnZ", SpawnWorldPosition.z));
            }

            if (file.Contains("//Data/Player/OnGround"))
            {
                file.Query<NbtByte>("//Data/Player/OnGround").Value = (byte)(IsGravity ? 1 : 0);
            }
            else
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtByte("OnGround", (byte)(IsGravity ? 1 : 0)));
            }

            // There is no else branch: on an existing file, GameType is only updated and never
            // added.
            if (file.Contains(GameTypePath))
            {
                file.Query<NbtInt>(GameTypePath).Value = (int)Globals.GameType;
            }

            if (file.Contains("//Data/Player/Health"))
            {
                file.Query<NbtShort>("//Data/Player/Health").Value = (short)Health;
            }
            else
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtShort("Health", (short)Health));
            }

            if (file.Contains("//Data/Player/foodLevel") &&
                file.Contains("//Data/Player/foodSaturationLevel") &&
                file.Contains("//Data/Player/foodExhaustionLevel") &&
                file.Contains("//Data/Player/foodTimer"))
            {
                file.Query<NbtShort>("//Data/Player/foodLevel").Value = FoodLevel;
                file.Query<NbtFloat>("//Data/Player/foodSaturationLevel").Value = FoodSaturationLevel;
                file.Query<NbtFloat>("//Data/Player/foodExhaustionLevel").Value = FoodExhaustionLevel;
                file.Query<NbtInt>("//Data/Player/foodTimer").Value = FoodTimer;
            }
            else
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtShort("foodLevel", FoodLevel));
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtFloat("foodSaturationLevel", FoodSaturationLevel));
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtFloat("foodExhaustionLevel", FoodExhaustionLevel));
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtInt("foodTimer", FoodTimer));
            }

            if (file.Contains<NbtLong>("//Data/Time"))
            {
                file.Query<NbtLong>("//Data/Time").Value = Time;
            }

            // Inventory, ActiveEffects, CurrentItem and MapType are added here with empty or -1
            // values only so that the shared code after this branch can query and overwrite them.
            if (!file.Contains<NbtList>("//Data/Player/Inventory"))
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtList("Inventory", new List<NbtTag>(), NbtTagType.TAG_Compound));
            }
            if (!file.Contains<NbtList>("//Data/Player/ActiveEffects"))
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtList("ActiveEffects", new List<NbtTag>(), NbtTagType.TAG_Compound));
            }

            if (!file.Contains<NbtShort>("//Data/Player/CurrentItem"))
            {
                file.Query<NbtCompound>("//Data/Player").Tags.Add(new NbtShort("CurrentItem", -1));
            }

            if (!file.Contains<NbtInt>("//Data/MapType"))
            {
                file.Query<NbtCompound>("//Data").Tags.Add(new NbtInt("MapType", -1));
            }
        }
        else
        {
            // Creates an empty tree under Vector2i.Zero, which requires Init to have run.
            _nbtFileProcessor.CreateFile();
            
            file = _nbtFileProcessor.NbtFiles[Vector2i.Zero];

            // Builds a complete Data compound that includes every tag the shared tail queries.
            // Inventory, ActiveEffects, CurrentItem and MapType start empty or at -1 and are
            // filled below; the remaining tags get fixed starting values.
            file.RootTag.Tags.Add(new NbtCompound("Data", new List<NbtTag>
			{
				new NbtLong("Time", Time),
				new NbtLong("LastPlayed", 0L),
				new NbtInt("SpawnX", SpawnWorldPosition.x),
				new NbtInt("SpawnY", SpawnWorldPosition.y),
				new NbtInt("SpawnZ", SpawnWorldPosition.z),
				new NbtString("LevelName", SavedGame.GameName),
				new NbtLong("SizeOnDisk", 0L),
				new NbtLong("RandomSeed", Map.Instance.Seed),
				new NbtInt("MapType", -1),
				new NbtInt("GameType", (int)Globals.GameType),
				new NbtCompound("Player", new List<NbtTag>
				{
					new NbtLong("SleepTimer", 0L),
					new NbtList("Motion", new List<NbtTag>
					{
						new NbtDouble(string.Empty, 0.0),
						new NbtDouble(string.Empty, 0.0),
						new NbtDouble(string.Empty, 0.0)
					}, NbtTagType.TAG_Double),
					new NbtByte("OnGround", (byte)(IsGravity ? 1 : 0)),
					new NbtShort("HurtTime", 0),
					new NbtShort("Health", (short)Health),
					
					new NbtShort("foodLevel", FoodLevel),
					new NbtFloat("foodSaturationLevel", FoodSaturationLevel),
					new NbtFloat("foodExhaustionLevel", FoodExhaustionLevel),
					new NbtInt("foodTimer", FoodTimer),
					
					new NbtInt("Dimension", 0),
					new NbtShort("Air", 300),
					new NbtList("Inventory", new List<NbtTag>(), NbtTagType.TAG_Compound),
					new NbtList("ActiveEffects", new List<NbtTag>(), NbtTagType.TAG_Compound),
					new NbtShort("CurrentItem", -1),
					new NbtList("Pos", tagsPos, NbtTagType.TAG_Double),
					new NbtInt("SpawnX", SpawnBedPosition.x),
					new NbtInt("SpawnY", SpawnBedPosition.y),
					new NbtInt("SpawnZ", SpawnBedPosition.z),
					new NbtShort("AttackTime", 0),
					new NbtByte("Sleeping", 0),
					new NbtShort("Fire", 0),
					new NbtFloat("FallDistance", 0f),
					new NbtList("Rotation", tagsRot, NbtTagType.TAG_Float),
					new NbtInt("Score", 0),
					new NbtShort("DeathTime", 0)
				})
			}));
        }

        try
        {
            // BuildVersion is always stamped as "1.8_u". When this query throws, the catch adds a
            // new BuildVersion tag to Data instead.
            file.RootTag.Query<NbtString>("//Data/BuildVersion").Value = "1.8_u";
        }
        catch
        {
            file.RootTag.Get<NbtCompound>("Data").Tags.Add(new NbtString("BuildVersion", "1.8_u"));
        }

        //inventory
        var inventoryTags = new List<NbtTag>();

        // Main items are written only when HotBar also exists, because each item needs a hotbar
        // lookup.
        if (MainInventory != null && HotBar != null)
        {
            for (byte i = 0; i < MainInventory.Length; i++)
            {
                var itemStack = MainInventory[i];
                if (itemStack == null)
                {
                    continue;
                }

                // Array.IndexOf finds the position of an equal stack in HotBar, or -1 when there
                // is none.
                var hotkeySlot = Array.IndexOf(HotBar, itemStack);

                // Passing -1 tells CreateInventoryItem to add no HotkeySlot tag.
                inventoryTags.Add(CreateInventoryItem(i, itemStack, HotBar.Contains(itemStack) ? hotkeySlot : -1));
            }
        }

        if (ArmorInventory != null)
        {
            for (byte i = 0; i < ArmorInventory.Length; i++)
            {
                var itemStack = ArmorInventory[i];
                if (itemStack == null)
                {
                    continue;
                }

                // Armor index i is stored as slot 100 + i; for example, i = 3 gives 103, which
                // Load maps back to armor index 3.
                inventoryTags.Add(CreateInventoryItem((byte)(100 + i), itemStack, -1));
            }
        }
        
        // Cleared and refilled so the list holds exactly the current non-null slots; with none, it
        // stays empty.
        file.Query<NbtList>("//Data/Player/Inventory").Tags.Clear();
        if (inventoryTags.Count > 0)
        {
            file.Query<NbtList>("//Data/Player/Inventory").Tags.AddRange(inventoryTags);
        }

        // The index is narrowed to short for the stored tag.
        file.Query<NbtShort>("//Data/Player/CurrentItem").Value = (short)currentItemIndex;
        
        var effectTags = new List<NbtTag>();
        if (this.ActiveEffects != null && this.ActiveEffects.Count > 0)
        {
            for (var i = 0; i < this.ActiveEffects.Count; i++)
            {
                var potionEffect = this.ActiveEffects[i];
                effectTags.Add(CreateActiveEffectsItem(potionEffect));
            }
        }

        // Cleared and refilled the same way as the inventory, so a null or empty effect list
        // leaves it empty.
        file.Query<NbtList>("//Data/Player/ActiveEffects").Tags.Clear();
        if (effectTags.Count > 0)
        {
            file.Query<NbtList>("//Data/Player/ActiveEffects").Tags.AddRange(effectTags);
        }

        // Stored through a byte cast, matching Load's byte-then-enum conversion.
        file.Query<NbtInt>("//Data/MapType").Value = (byte)MapType;
        
        // Writes the whole tree back to the same level file path, compressed.
        _nbtFileProcessor.SaveCompressedFile(SavedGame.LevelFile.FullName);
    }

    /// <summary>
    /// Builds one unnamed compound per effect, holding the Id, Duration and Amplifier tags that
    /// Load reads back by name.
    /// </summary>
    private static NbtCompound CreateActiveEffectsItem(PotionEffect potionEffect)
    {
        var tags = new List<NbtTag>();
        tags.Add(new NbtByte("Id", potionEffect.PotionId));
        tags.Add(new NbtInt("Duration", potionEffect.Duration));
        tags.Add(new NbtByte("Amplifier", potionEffect.Amplifier));
        
        return new NbtCompound(string.Empty, tags);
    }

    /// <summary>
    /// Builds one unnamed inventory compound with Slot, id, Damage and Count. HotkeySlot is
    /// appended, narrowed to a byte, only when hotkeySlot is not -1.
    /// </summary>
    private static NbtCompound CreateInventoryItem(byte index, ItemStack itemStack, int hotkeySlot)
    {
        NbtCompound result;
        var tags = new List<NbtTag>();
        tags.Add(new NbtByte("Slot", index));
        tags.Add(new NbtShort("id", (short)itemStack.ItemId));
        tags.Add(new NbtShort("Damage", itemStack.ItemDurability));
        tags.Add(new NbtByte("Count", itemStack.StackSize));
        
        result = new NbtCompound(string.Empty, tags);
        if (hotkeySlot != -1)
        {
            result.Tags.Add(new NbtByte("HotkeySlot", (byte)hotkeySlot));
        }

        return result;
    }

    /// <summary>
    /// BuildVersion has the form "&lt;version&gt;_&lt;platform&gt;", for example "1.6_u". A value
    /// without an underscore makes parts[1] throw. An empty or null value gives the default version
    /// 1.0 with platform "u".
    /// </summary>
    public VersionPlatform GetVersionPlatform()
    {
        var versionPlatform = new VersionPlatform("1.0", "u");
        if (!string.IsNullOrEmpty(BuildVersion))
        {
            var parts = this.BuildVersion.Split(new char[]
                {
                    '_'
                });

            // Only the first two pieces are used, so extra underscore-separated parts are ignored.
            versionPlatform.Set(parts[0], parts[1]);
        }
        return versionPlatform;
    }
}
