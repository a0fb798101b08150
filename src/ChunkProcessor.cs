/*
 * Loads and saves chunk columns as NBT data kept in region files, and reads the map's extent from
 * one region. Requests are grouped by the region each chunk coordinate maps to, and each region is
 * then handled in turn while holding a shared AutoResetEvent, so loads, saves and the map-size
 * read never work on region data at the same moment. Loading reuses the cached region bytes in
 * _loadFileContents while the same region is asked for, parses the requested chunks and turns
 * their tags into Chunk objects, with entity creation run on the main thread. Saving re-reads the
 * region, rewrites or creates each chunk's Level compound from the Chunk, writes the region and
 * drops the load cache for it. Init must run before any other public member.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Tools;
using Assets.Scripts.Tools.FileProcessing;
using Assets.Scripts.Tools.PathFinding;
using LibNbt;
using LibNbt.Tags;
using UnityEngine;

#endregion

public class ChunkProcessor : FileBase
{
	/// <summary>
	/// Read by CreateChunk, where a version below 1.7 turns block id 44 into 43.
	/// </summary>
	private VersionPlatform _versionPlatform;

	/// <summary>
	/// Each processor is also the lock object for its own path, so two loads (or a load and
	/// GetMapSize) never run together, and two saves never run together; a load and a save are kept
	/// apart only through _sync.
	/// </summary>
	private NbtFileProcessor _nbtLoadFileProcessor;
	private NbtFileProcessor _nbtSaveFileProcessor;

	/// <summary>
	/// Region bytes last read for loading; LoadChunks reuses them while the requested region
	/// matches and Contents is non-null. SaveChunks clears the contents after writing the same
	/// region, and GetMapSize replaces the object.
	/// </summary>
	private FileContents _loadFileContents;
	/// <summary>
	/// Region bytes read at the start of each region save; LoadChunks only reads its coordinates
	/// for the failure message.
	/// </summary>
	private FileContents _saveFileContents;

	/// <summary>
	/// Shared by LoadChunks, SaveChunks and GetMapSize; an auto-reset event lets one waiter through
	/// per Set.
	/// </summary>
	private AutoResetEvent _sync;

	#region Methods

	/// <summary>
	/// Must be called before loading or saving, because both locks and the event are created here.
	/// A second call replaces the processors and the event but keeps the existing FileContents
	/// objects, which are only created when null.
	/// </summary>
	public void Init(VersionPlatform versionPlatform)
	{
		_versionPlatform = versionPlatform;

		_nbtLoadFileProcessor = new NbtFileProcessor();
		_nbtSaveFileProcessor = new NbtFileProcessor();

		// Created signaled so the first WaitOne passes at once.
		_sync = new AutoResetEvent(true);

		if (_loadFileContents == null)
			_loadFileContents = new FileContents();
		if (_saveFileContents == null)
			_saveFileContents = new FileContents();
	}

	/// <summary>
	/// Builds the path from the region directory and the file name for these region coordinates. A
	/// missing file gives a FileContents with null bytes: LoadChunks then throws, while SaveChunks
	/// skips parsing.
	/// </summary>
	private FileContents LoadFile(Vector2i fileCoords)
	{
		string fileName = SavedGame.RegionDirectory.FullName + GetFileName(fileCoords);
		return new FileContents(File.Exists(fileName) ? File.ReadAllBytes(fileName) : null, fileCoords);
	}

	/// <summary>
	/// Throws on an empty list. The result is collected region by region, so chunks come back
	/// grouped by region rather than in the order of coords; when a region yields no chunk at all
	/// the method throws instead of returning a shorter list.
	/// </summary>
	public List<Chunk> LoadChunks(IList<Vector2i> coords)
	{
		if (coords.Count == 0)
			throw new ArgumentException("Must give coords");

		lock (_nbtLoadFileProcessor)
		{
			// Each key is a region coordinate from GetFileCoords and its value is the array of
			// requested chunk coordinates inside that region.
			var regions = GroupCoordsByRegion(coords);
			var loadedChunks = new List<Chunk>(regions.Count);
			foreach (var regionCoords in regions)
			{
				Vector2i fileCoord = regionCoords.Key;
				// The shared event keeps a load from overlapping a save: WaitOne takes it and resets it in
				// one step, and it stays reset while this region is read and parsed, which blocks saves
				// and map-size reads until the Set in the finally block, also when the load throws.
				_sync.WaitOne();
				try
				{
					// Cached bytes are reused only when they belong to this region and are still
					// present; SaveChunks nulls them after writing this region, which forces a
					// fresh read here.
					if (_loadFileContents == null || _loadFileContents.Contents == null ||
					    _loadFileContents.Coordinates != fileCoord)
						_loadFileContents = LoadFile(fileCoord);

					if (_loadFileContents.Contents == null)
						throw new InvalidOperationException("_fileContents.Contents == null");
					// The stream is rewound because an earlier load of the same cached region may
					// have left its position at the end.
					_loadFileContents.Contents.Seek(0, SeekOrigin.Begin);
					_nbtLoadFileProcessor.LoadFile(_loadFileContents.Contents, keepStream: false, chunks: regionCoords.Value);

					var fileStorages = _nbtLoadFileProcessor.NbtFiles;
					var chunksColumn = new List<Chunk>();
					foreach (var chunk in fileStorages)
					{
						// Blocks, SkyLight and BlockLight are read unconditionally; Data and
						// LightCalculated are optional, with Data passed as null when absent.
						NbtByteArray nbtBlocks = chunk.Value.Query<NbtByteArray>("//Level/Blocks");
						NbtByteArray skyLights = chunk.Value.Query<NbtByteArray>("//Level/SkyLight");
						NbtByteArray blockLights = chunk.Value.Query<NbtByteArray>("//Level/BlockLight");
						NbtByteArray datas = null;
						if (chunk.Value.Contains("//Level/Data"))
							datas = chunk.Value.Query<NbtByteArray>("//Level/Data");
						// A chunk without the LightCalculated tag is treated as already lit.
						bool isLightCalculated = true;
						if (chunk.Value.Contains("//Level/LightCalculated"))
							isLightCalculated = chunk.Value.Query<NbtByte>("//Level/LightCalculated").Value == 1;

						Chunk res = CreateChunk(chunk.Key, nbtBlocks, datas, skyLights, blockLights, _versionPlatform,
						                        isLightCalculated);
						if (chunk.Value.Contains("//Level/Biomes"))
						{
							byte[] biomes = chunk.Value.Query<NbtByteArray>("//Level/Biomes").Value;
							// Biomes are stored x-major with a row length of 16: x=2, z=5 reads
							// biomes[37]. The save loop fills the array in the same x-outer,
							// z-inner order.
							for (int x = 0; x < Chunk.SizeX; x++)
							{
								for (int z = 0; z < Chunk.SizeZ; z++)
								{
									int index = x * 16 + z;
									res.Biomes[x][z] = biomes[index];
								}
							}
						}
						else
						{
							// Without a Biomes tag every column is set to plains.
							for (int x = 0; x < Chunk.SizeX; x++)
							{
								for (int z = 0; z < Chunk.SizeZ; z++)
								{
									res.Biomes[x][z] = BiomeGenBase.Plains.BiomeId;
								}
							}
						}
						// Entity creation is wrapped in a delegate so it runs on the main thread:
						// at once when already there, otherwise queued with main-thread priority,
						// in which case the entities can appear after LoadChunks has returned.
						if (chunk.Value.Contains<NbtList>("//Level/Entities"))
						{
							// The closure captures this copy of the current pair, so it still
							// refers to this chunk whenever it runs.
							var chunkRec = chunk;
							var action =
								new Action(
									() =>
									{
										foreach (NbtTag tag in chunkRec.Value.Query<NbtList>("//Level/Entities").Tags)
										{
											List<NbtTag> nbtPos = tag.Query<NbtList>("//Pos").Tags;
											float posX = (float) ((NbtDouble) nbtPos[0]).Value;
											float posY = (float) ((NbtDouble) nbtPos[1]).Value;
											float posZ = (float) ((NbtDouble) nbtPos[2]).Value;
											var pos = new Vector3(posX, posY, posZ);

											// The stored list's second element becomes x and its
											// first becomes y, mirroring the save, which writes
											// SafeRotation.y then SafeRotation.x.
											List<NbtTag> nbtRotation = tag.Query<NbtList>("//Rotation").Tags;
											var rot = new Vector3(((NbtFloat) nbtRotation[1]).Value,
											                      ((NbtFloat) nbtRotation[0]).Value, 0);

											// Motion stays zero when the tag is absent.
											Vector3 motion = new Vector3();
											if (tag.Contains<NbtList>("//Motion"))
											{
												List<NbtTag> nbtMotion = tag.Query<NbtList>("//Motion").Tags;
												float motionX = ((NbtFloat) nbtMotion[0]).Value;
												float motionY = ((NbtFloat) nbtMotion[1]).Value;
												float motionZ = ((NbtFloat) nbtMotion[2]).Value;
												motion.Set(motionX, motionY, motionZ);
											}

											string entityId = tag.Query<NbtString>("//id").Value;
											Entity entity = EntityList.Instance.Instantiate(entityId, pos, res);
											entity.Rotation = rot;
											entity.Motion = motion;

											// Each optional tag is applied by casting to the type
											// that owns the field, so the instantiated entity is
											// expected to be of that type whenever the tag is
											// present.
											if (tag.Contains<NbtShort>("//InLove"))
											{
												((AnimalEntity) entity).InLove = tag.Query<NbtShort>("//InLove").Value;
											}
											if (tag.Contains<NbtInt>("//Age"))
											{
												((AgeableEntity) entity).GrowingAge = tag.Query<NbtInt>("//Age").Value;
											}
											if (tag.Contains<NbtShort>("//Health"))
											{
												((LivingEntity) entity).Health = tag.Query<NbtShort>("//Health").Value;
											}

											if (tag.Contains<NbtByte>("//Sheared"))
											{
												((Sheep) entity).IsSheared = tag.Query<NbtByte>("//Sheared").Value == 1;
											}
											// Only a Wolf or a Spider gets its target restored:
											// Angry equal to 1 targets the player, any other value
											// clears the target.
											Mob mob = entity as Wolf ?? entity as Spider as Mob;
											if (!ReferenceEquals(mob, null) && tag.Contains<NbtByte>("//Angry"))
											{
												mob.AttackTarget = tag.Query<NbtByte>("//Angry").Value == 1 ? Player.Instance : null;
											}

											// Dropped items keep their stack in flat tags; ItemId
											// is stored as a short and narrowed to a byte here.
											if (entityId == "Item")
											{
												var count = tag.Query<NbtByte>("//Count").Value;
												var itemId = (byte) tag.Query<NbtShort>("//ItemId").Value;
												var damage = tag.Query<NbtShort>("//Damage").Value;
												var createTime = tag.Query<NbtLong>("//CreateTime").Value;
												var itemStack = new ItemStack(itemId, count, damage);
												((DroppableItem) entity).Initialize(itemStack, false, createTime);
											}
										}
									});
							if (ThreadProcessor.IsMainThread)
							{
								action();
							}
							else
							{
								ThreadProcessor.AddTask(action, ThreadProcessor.Priority.MainThread, null,
								                        ThreadProcessor.TaskType.Default);
							}
						}

						// Tile entities are built on the calling thread. Only Furnace and Chest
						// entries that have an Items compound are restored; any other id, or a
						// container without Items, is skipped.
						if (chunk.Value.Contains<NbtList>("//Level/TileEntities"))
						{
							var chunkRec = chunk;
							foreach (NbtTag tag in chunkRec.Value.Query<NbtList>("//Level/TileEntities").Tags)
							{
								String tileEntityId = tag.Query<NbtString>("//id").Value;
								int tx = tag.Query<NbtInt>("//x").Value;
								int ty = tag.Query<NbtInt>("//y").Value;
								int tz = tag.Query<NbtInt>("//z").Value;
								switch (tileEntityId)
								{
									case "Furnace":
										if (tag.Contains<NbtCompound>("//Items"))
										{
											// The furnace comes from the block registry entry for
											// its material, created with null and 0 as arguments.
											var furnaceEntity =
												(FurnaceTileEntity) BlockSet.Instance[(int) Assets.Scripts.Enums.Material.Furnace].CreateTileEntity(null, 0);
											furnaceEntity.FurnaceBurnTime = tag.Query<NbtShort>("//BurnTime").Value;
											furnaceEntity.FurnaceCookTime = tag.Query<NbtShort>("//CookTime").Value;
											// The full burn time of the current fuel is not
											// stored, so it is set to the remaining burn time.
											furnaceEntity.CurrentItemBurnTime = furnaceEntity.FurnaceBurnTime;
											foreach (NbtTag itemTag in tag.Query<NbtCompound>("//Items").Tags)
											{
												byte slot = itemTag.Query<NbtByte>("//Slot").Value;
												short itemId = itemTag.Query<NbtShort>("//id").Value;
												short itemDamage = itemTag.Query<NbtShort>("//Damage").Value;
												byte itemStackSize = itemTag.Query<NbtByte>("//Count").Value;
												furnaceEntity[slot] = new ItemStack((byte) itemId, itemStackSize,
												                                    itemDamage);
											}
											// The stored x, y, z are passed as they are;
											// SaveChunks writes them as world coordinates through
											// Chunk.ToWorldPosition.
											res.OnAddTileEntity(furnaceEntity, new Vector3i(tx, ty, tz));
										}
										break;
									case "Chest":
										if (tag.Contains<NbtCompound>("//Items"))
										{
											var entity =
												(ChestTileEntity) BlockSet.Instance[(int) Assets.Scripts.Enums.Material.Chest].CreateTileEntity(null, 0);
											foreach (NbtTag itemTag in tag.Query<NbtCompound>("//Items").Tags)
											{
												byte slot = itemTag.Query<NbtByte>("//Slot").Value;
												short itemId = itemTag.Query<NbtShort>("//id").Value;
												short itemDamage = itemTag.Query<NbtShort>("//Damage").Value;
												byte itemStackSize = itemTag.Query<NbtByte>("//Count").Value;

												entity[slot] = new ItemStack((byte) itemId, itemStackSize, itemDamage);
											}
											res.OnAddTileEntity(entity, new Vector3i(tx, ty, tz));
										}
										break;
								}
							}
						}
						chunksColumn.Add(res);
						// Entities in every chunklet of the new chunk are switched off with
						// EnableEntities(false).
						foreach (Chunklet chunklet in res.Chunklets)
						{
							chunklet.EnableEntities(false);
						}
					}

					// Requested chunks that are absent from the region produce an empty column. This
					// is reported with diagnostic state instead of returning fewer chunks than asked.
					if (chunksColumn.Count == 0)
					{
						var builder = new System.Text.StringBuilder("Chunks don't loaded\r\n");
						builder.AppendLine("Current player's pos: " + Player.Instance.Position3i);
						builder.AppendLine("Current _loadFileContents:" + _loadFileContents.Coordinates);
						if (_saveFileContents != null)
							builder.AppendLine("Current _saveFileContents:" + _saveFileContents.Coordinates);

						builder.AppendFormat("\r\nRequested region: {0}", regionCoords.Key);
						builder.AppendLine("Requested chunks:");
						foreach (var vector2I in regionCoords.Value)
						{
							builder.AppendLine();
							builder.Append(vector2I);
							// Each requested coordinate is listed with whether FileProcessor's
							// SavedChunks holds it.
							builder.Append(" Exist: " + FileProcessor.Instance.SavedChunks.Contains(vector2I));
						}
						throw new InvalidOperationException(builder.ToString());
					}
					// Chunks are appended per region, which fixes the grouped order of the result.
					loadedChunks.AddRange(chunksColumn);
				}
				finally
				{
					_sync.Set();
				}
			}

			return loadedChunks;
		}
	}

	/// <summary>
	/// Groups the coordinates under the region coordinate that GetFileCoords gives each one.
	/// Duplicates are kept, and within a group the coordinates keep their input order.
	/// </summary>
	private Dictionary<Vector2i, Vector2i[]> GroupCoordsByRegion(IEnumerable<Vector2i> coords)
	{
		return
			(from s in coords group s by GetFileCoords(s) into g select new {Key = g.Key, Values = g.ToArray()}).ToDictionary
				(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Values);
	}

	/// <summary>
	/// Reads blocks from column storage where y varies fastest: index = y + z*128 + x*2048. For
	/// y=5, x=1, z=2 that is 5 + 256 + 2048 = 2309, and the block is written to Blocks at z + 16*y
	/// + 2048*x = 2 + 80 + 2048 = 2130. Ids that are remapped or cleared mark the chunk as changed,
	/// and the height map is built in the same pass.
	/// </summary>
	private Chunk CreateChunk(Vector2i chunkPos, NbtByteArray nbtBlocks, NbtByteArray datas, NbtByteArray skyLights,
	                          NbtByteArray blockLights, VersionPlatform versionPlatform, bool lightCalculated)
	{
		var chunkContent = Assets.Scripts.Map.Map.ChunkContent.Create();
		bool needsResave = false;
		for (byte y = 0; y < Chunk.SizeY; ++y)
		{
			for (byte bx = 0; bx < Chunk.SizeX; ++bx)
			{
				// The y and x part of the stored index, y + x*2048, computed once per column.
				int iXY = y + bx*128*16;
				for (byte bz = 0; bz < Chunk.SizeZ; ++bz)
				{
					int index = iXY + bz*128;
					byte id = nbtBlocks.Value[index];
					// This remap does not set needsResave.
					if ((versionPlatform.Version < 1.7f) && (id == 44))
					{
						id = 43;
					}
					// The bottom layer is forced to bedrock whatever id is stored there; the
					// forced id still goes through the checks below.
					if (y == 0)
						id = (byte) MC.Notchian.WorldBlockType.Bedrock;
					// Ids 66 and 64 are replaced by 65 and 62, and the chunk is flagged so its
					// next save writes the new ids.
					switch (id)
					{
						case 66:
							id = 65;
							needsResave = true;
							break;
						case 64:
							id = 62;
							needsResave = true;
							break;
					}
					// Data is one byte per block, unlike the nibble-packed light, and defaults to
					// 0 when the tag is missing or shorter than the index.
					byte data = datas == null || datas.Value.Length <= index ? (byte) 0 : datas.Value[index];
					// Two light values share one byte: index 2309 reads byte 1154, and being odd
					// it takes the high nibble, while index 2308 takes the low nibble of the same
					// byte.
					int dataIndex = index >> 1;
					// This flag is true for odd indexes. Odd indexes take the high nibble and
					// even ones the low nibble, and the save loop must keep the same pairing.
					bool isHighNibble = (index % 2) == 1;
					byte skyLight = skyLights.Value[dataIndex];
					byte blockLight = blockLights.Value[dataIndex];
					if (isHighNibble)
					{
						skyLight >>= 4;
						blockLight >>= 4;
					}
					else
					{
						skyLight &= 0xF;
						blockLight &= 0xF;
					}

					// A non-air id the block registry does not know becomes air, and the chunk is
					// flagged for saving.
					if ((id != 0) && (BlockSet.Instance.IsPresent(id) == false))
					{
						id = 0;
						needsResave = true;
					}
					var block = new BlockData(id, data, skyLight, blockLight);
					chunkContent.Blocks[bz + 16*y + 2048*bx] = block;

					// The height map holds one above the highest non-transparent block; since y
					// rises, the last match wins, so an opaque block at y=63 gives 64.
					if ((block.IsTransparent == false) && (y >= chunkContent.HeightMap[bx][bz]))
						chunkContent.HeightMap[bx][bz] = (byte) (y + 1);
				}
			}
		}
		// WasChanged is true when any id was remapped or cleared, so the chunk counts as modified.
		var res = new Chunk(chunkPos, chunkContent) {WasChanged = needsResave};
		// The tag value sets both the full and the rough light flag.
		res.LightCalculated = res.RoughLightCalculated = lightCalculated;
		return res;
	}

	/// <summary>
	/// Returns at once for an empty list. For each region it re-reads the file, parses the chunks
	/// being saved, updates or creates their Level compounds, writes the region and invalidates the
	/// load cache for it.
	/// </summary>
	public void SaveChunks(List<Chunk> chunks)
	{
		if (chunks.Count == 0)
			return;
		lock (_nbtSaveFileProcessor)
		{
			Dictionary<Vector2i, Chunk[]> regions = GroupChunksByRegion(chunks);
			foreach (var regionCoords in regions)
			{
				Vector2i fileCoord = regionCoords.Key;
				// This waits for an in-progress load or map-size read and takes the event in the same
				// step; it is given back in the finally block, also when the save throws.
				_sync.WaitOne();
				try
				{
					// The file is always re-read here, even when the load cache holds the same
					// region; when it is missing, parsing is skipped.
					_saveFileContents = LoadFile(fileCoord);
					if (_saveFileContents.Contents != null)
						_nbtSaveFileProcessor.LoadFile(_saveFileContents.Contents, keepStream: false,
						                               chunks: (from chunk in regionCoords.Value select chunk.Position).ToArray());

					foreach (var chunk in regionCoords.Value)
					{
						// Blocks and data take one byte per block; each light array is half that
						// size because it packs two values per byte.
						var blocks = new byte[Chunk.SizeX*Chunk.SizeZ*Chunk.SizeY];
						var datas = new byte[Chunk.SizeX*Chunk.SizeZ*Chunk.SizeY];
						var skyLight = new byte[Chunk.SizeX*Chunk.SizeZ*Chunk.SizeY/2];
						var blockLight = new byte[Chunk.SizeX*Chunk.SizeZ*Chunk.SizeY/2];
						for (byte y = 0; y < Chunk.SizeY; ++y)
						{
							for (byte x = 0; x < Chunk.SizeX; ++x)
							{
								for (byte z = 0; z < Chunk.SizeZ; ++z)
								{
									BlockData blockRec = chunk.GetBlock(x, y, z);
									Block block = blockRec.Block;
									byte data = blockRec.Data;
									byte skyl = blockRec.SkyLight;
									byte blockl = blockRec.BlockLight;
									// An empty block (null Block) is saved as id 0.
									byte id = 0;
									if (block != null)
										id = block.Id;
									// The same layout CreateChunk reads: x=0, y=3, z=0 gives index
									// 3 and byte 1, whose high nibble takes the light; y=2 fills
									// the low nibble of that byte.
									int index = y + z*128 + x*128*16;
									int dataIndex = index >> 1;
									blocks[index] = id;
									datas[index] = data;
									if ((index%2) == 1)
									{
										skyl <<= 4;
										blockl <<= 4;
									}
									// OR-ing into the fresh zeroed arrays gives each byte exactly
									// one low and one high nibble; light values are expected to be
									// 0 to 15.
									skyLight[dataIndex] |= skyl;
									blockLight[dataIndex] |= blockl;
								}
							}
						}
						var cp = chunk.Position;
						byte lightCalculated = (byte)(chunk.LightCalculated ? 1 : 0); 
						// 256 biome bytes in x-major order, matching the index x*16+z the loader
						// reads.
						var biomes = new byte[256];
						int index2 = 0;
						for (int x = 0; x < Chunk.SizeX; x++)
						{
							for (int z = 0; z < Chunk.SizeZ; z++)
							{
								biomes[index2++] = chunk.Biomes[x][z];
							}
						}
						NbtFile rootTag;
						// An existing chunk compound is updated in place, so tags this code does
						// not write are kept; each optional tag is added when missing.
						if (_nbtSaveFileProcessor.NbtFiles.ContainsKey(cp))
						{
							rootTag = _nbtSaveFileProcessor.NbtFiles[cp];
							rootTag.Query<NbtByteArray>("//Level/Blocks").Value = blocks;
							rootTag.Query<NbtByteArray>("//Level/SkyLight").Value = skyLight;
							rootTag.Query<NbtByteArray>("//Level/BlockLight").Value = blockLight;
							if (rootTag.Contains("//Level/Data"))
							{
								rootTag.Query<NbtByteArray>("//Level/Data").Value = datas;
							}
							else
							{
								rootTag.Query<NbtCompound>("//Level").Tags.Add(new NbtByteArray("Data", datas));
							}
							if (rootTag.Contains("//Level/LightCalculated"))
							{
								rootTag.Query<NbtByte>("//Level/LightCalculated").Value = lightCalculated;
							}
							else
							{
								rootTag.Query<NbtCompound>("//Level").Tags.Add(new NbtByte("LightCalculated", lightCalculated));
							}
							// These lists are made sure to exist so the Clear and AddRange calls
							// below always find them.
							if (!rootTag.Contains<NbtList>("//Level/Entities"))
								rootTag.Query<NbtCompound>("//Level").Tags.Add(new NbtList("Entities", new List<NbtTag>(), NbtTagType.TAG_Compound));
							if (!rootTag.Contains<NbtList>("//Level/TileEntities"))
								rootTag.Query<NbtCompound>("//Level").Tags.Add(new NbtList("TileEntities", new List<NbtTag>(),NbtTagType.TAG_Compound));
							if (rootTag.Contains( "//Level/Biomes"))
							{
								rootTag.Query<NbtByteArray>("//Level/Biomes").Value = biomes;
							}
							else
							{
								rootTag.Query<NbtCompound>("//Level").Tags.Add(new NbtByteArray("Biomes", biomes));
							}
						}
						else
						{
							// A chunk not yet in the region gets a complete Level compound with
							// every tag the loader reads.
							_nbtSaveFileProcessor.CreateFile(cp);
							rootTag = _nbtSaveFileProcessor.NbtFiles[cp];
							rootTag.RootTag.Tags.Add(new NbtCompound("Level", new List<NbtTag>
							                                                  	{
							                                                  		new NbtInt("xPos", chunk.Position.X),
							                                                  		new NbtInt("zPos", chunk.Position.Z),
							                                                  		new NbtByteArray("Blocks", blocks),
							                                                  		new NbtByteArray("SkyLight", skyLight),
							                                                  		new NbtByteArray("BlockLight", blockLight),
							                                                  		new NbtByteArray("Data", datas),
																					new NbtByte("LightCalculated", lightCalculated),
							                                                  		new NbtList("Entities", new List<NbtTag>(), NbtTagType.TAG_Compound),
							                                                  		new NbtList("TileEntities", new List<NbtTag>(),
							                                                  		            NbtTagType.TAG_Compound),
																					new NbtByteArray("Biomes", biomes)
							                                                  	}));
						}
						// The entity list is rebuilt from the chunk at each save; entities with
						// CanBeSaved false are left out, and a null Entities list leaves the saved
						// list empty.
						List<NbtTag> entitiesTags = new List<NbtTag>();
						if (chunk.Entities != null)
							for (int index = 0; index < chunk.Entities.Count; index++)
							{
								var entity = chunk.Entities[index];
								if( !entity.CanBeSaved )
									continue;
								var posTags = new List<NbtTag>
								              	{
								              		new NbtDouble(string.Empty, entity.SafePosition.x),
								              		new NbtDouble(string.Empty, entity.SafePosition.y),
								              		new NbtDouble(string.Empty, entity.SafePosition.z)
								              	};
								var rotationTags = new List<NbtTag>
								                   	{
								                   		new NbtFloat(string.Empty, entity.SafeRotation.y),
								                   		new NbtFloat(string.Empty, entity.SafeRotation.x)
								                   	};
								var motion = new List<NbtTag>
								             	{
								             		new NbtFloat(string.Empty, entity.Motion.x),
								             		new NbtFloat(string.Empty, entity.Motion.y),
								             		new NbtFloat(string.Empty, entity.Motion.z)
								             	};
								var entityTag = new NbtCompound(string.Empty, new List<NbtTag>
								                                         	{
								                                         		new NbtString("id", entity.Id),
								                                         		new NbtList("Pos", posTags, NbtTagType.TAG_Double),
								                                         		new NbtList("Rotation", rotationTags, NbtTagType.TAG_Float),
								                                         		new NbtList("Motion", motion, NbtTagType.TAG_Float),
								                                         		new NbtByte("OnGround", (byte) (entity.IsGrounded ? 1 : 0))
								                                         	});
								// The type checks are independent, so an entity matching several
								// of them receives each matching tag.
								var animal = entity as AnimalEntity;
								if (!ReferenceEquals(animal, null))
								{
									entityTag.Tags.AddRange(new List
									                        	<NbtTag>
									                        	{
									                        		new NbtShort("InLove", animal.InLove)
									                        	});
								}
								var ageable = entity as AgeableEntity;
								if (!ReferenceEquals(ageable, null))
								{
									entityTag.Tags.AddRange(new List
									                        	<NbtTag>
									                        	{
									                        		new NbtInt("Age", ageable.GrowingAge)
									                        	});
								}
								var mob = entity as LivingEntity;
								if (!ReferenceEquals(mob, null))
								{
									entityTag.Tags.AddRange(new List
									                        	<NbtTag>
									                        	{
									                        		new NbtShort("Health", (short) mob.Health)
									                        	});

									var sheep = mob as Sheep;
									// Sheared is written only when the Id is exactly "Sheep", on
									// top of the type test.
									if (!ReferenceEquals(sheep, null) && sheep.Id.Equals("Sheep"))
									{
										entityTag.Tags.Add(new NbtByte("Sheared", (byte) (sheep.IsSheared ? 1 : 0)));
									}

									// Angry is written for a Wolf or a Spider; the loader turns it
									// back into an attack target on the player.
									PassiveMob beast = mob as Wolf ?? mob as Spider as PassiveMob;
									if (!ReferenceEquals(beast, null))
									{
										entityTag.Tags.Add(new NbtByte("Angry", (byte) (beast.IsAngry ? 1 : 0)));
									}
								}
								// ItemId is written as a short; the loader narrows it to a byte.
								var drop = entity as DroppableItem;
								if (!ReferenceEquals(drop, null))
								{
									entityTag.Tags.AddRange(new List
									                        	<NbtTag>
									                        	{
									                        		new NbtShort("ItemId", (short) drop.ItemStack.ItemId),
									                        		new NbtByte("Count", drop.ItemStack.StackSize),
									                        		new NbtShort("Damage", drop.ItemStack.ItemDurability),
									                        		new NbtLong("CreateTime", drop.CreateTime)
									                        	});
								}
								entitiesTags.Add(entityTag);
							}
						// The list is cleared first, so the saved entities replace whatever the
						// file held.
						rootTag.RootTag.Query<NbtList>("//Level/Entities").Tags.Clear();
						if (entitiesTags.Count > 0)
							rootTag.RootTag.Query<NbtList>("//Level/Entities").Tags.AddRange(entitiesTags);
						var tileEntities = new List<NbtTag>();
						if (chunk.TileEntities != null)
							for (int index = 0; index < chunk.TileEntities.Count; index++)
							{
								var tileEntity = chunk.TileEntities[index];
								// Tile entity positions are stored chunk-local and converted to
								// world coordinates before writing.
								Vector3i worldPos = Chunk.ToWorldPosition(chunk.Position, tileEntity.X, tileEntity.Y,
								                                          tileEntity.Z);
								var entityTag = new NbtCompound(string.Empty, new List<NbtTag>
								                                         	{
								                                         		new NbtString("id", tileEntity.Id),
								                                         		new NbtInt("x", worldPos.x),
								                                         		new NbtInt("y", worldPos.y),
								                                         		new NbtInt("z", worldPos.z)
								                                         	});
								var furnaceEntity = tileEntity as FurnaceTileEntity;
								if (!ReferenceEquals(furnaceEntity, null))
								{
									entityTag.Tags.AddRange(new List<NbtTag>
									                        	{
									                        		new NbtShort("BurnTime", (short) furnaceEntity.FurnaceBurnTime),
									                        		new NbtShort("CookTime", (short) furnaceEntity.FurnaceCookTime)
									                        	});
									var tagsList = new NbtCompound("Items");
									var itemTags = new List<NbtTag>();
									byte slot;
									// Only non-null slots are written, each with the slot number
									// that Array.IndexOf finds for the stack in Contents.
									for (slot = 0; slot < furnaceEntity.Contents.Length; slot++)
									{
										ItemStack cur = furnaceEntity[slot];
										if (cur == null)
											continue;
										int slotIndex = Array.IndexOf(furnaceEntity.Contents, cur);
										itemTags.Add(CreateItemTag((byte) slotIndex, cur));
									}
									if (itemTags.Count > 0)
									{
										tagsList.Tags.AddRange(itemTags);
									}
									// The Items compound is added even when empty, so the loader,
									// which requires Items, still restores an empty furnace.
									entityTag.Tags.Add(tagsList);
								}
								var chestEntity = tileEntity as ChestTileEntity;
								if (!ReferenceEquals(chestEntity, null))
								{
									var tagsList = new NbtCompound("Items");
									var itemTags = new List<NbtTag>();
									byte slot;
									for (slot = 0; slot < chestEntity.Contents.Length; slot++)
									{
										var cur = chestEntity[slot];
										if (cur == null)
											continue;
										int slotIndex = Array.IndexOf(chestEntity.Contents, cur);
										itemTags.Add(CreateItemTag((byte) slotIndex, cur));
									}
									if (itemTags.Count > 0)
									{
										tagsList.Tags.AddRange(itemTags);
									}
									entityTag.Tags.Add(tagsList);
								}
								tileEntities.Add(entityTag);
							}
						// As with entities, the saved tile entities replace those read from the
						// file.
						rootTag.RootTag.Query<NbtList>("//Level/TileEntities").Tags.Clear();
						if (tileEntities.Count > 0)
							rootTag.RootTag.Query<NbtList>("//Level/TileEntities").Tags.AddRange(tileEntities);
						// The flag is cleared as soon as this chunk's tags are built, ahead of the
						// region write below.
						chunk.WasChanged = false;
					}
					// Writes every chunk the save processor holds for this region into the region
					// directory.
					_nbtSaveFileProcessor.SaveFile(SavedGame.RegionDirectory.FullName);
				    // Drops the cached load bytes for this region, so the next LoadChunks re-reads
				    // the file with these changes.
				    if (_loadFileContents != null && _loadFileContents.Coordinates == _saveFileContents.Coordinates)
				        _loadFileContents.SetContents(null);
				}
				finally
				{
					_sync.Set();
				}
			}
		}
	}

	/// <summary>
	/// Builds the four tags the loader reads for each container slot: Slot, id, Damage and Count.
	/// </summary>
	private static NbtCompound CreateItemTag(byte index, ItemStack itemStack)
	{
		var itemTag = new NbtCompound(string.Empty, new List<NbtTag>
		                                          	{
		                                          		new NbtByte("Slot", index),
		                                          		new NbtShort("id", (short) itemStack.ItemId),
		                                          		new NbtShort("Damage", itemStack.ItemDurability),
		                                          		new NbtByte("Count", itemStack.StackSize)
		                                          	});
		return itemTag;
	}

	/// <summary>
	/// Same grouping as GroupCoordsByRegion, keyed by each chunk's position and keeping input order
	/// within a region.
	/// </summary>
	private Dictionary<Vector2i, Chunk[]> GroupChunksByRegion(IEnumerable<Chunk> chunks)
	{
		return
			(from s in chunks group s by GetFileCoords(s.Position) into g select new {Key = g.Key, Values = g.ToArray()})
				.ToDictionary(
					keyValuePair => keyValuePair.Key,
					keyValuePair => keyValuePair.Values);
	}

	/// <summary>
	/// Reads the region holding chunk (0,0), parses it with an empty chunk list, and returns the
	/// largest X and the largest Z among the parsed chunk keys, which may come from different
	/// chunks: keys (3,1) and (0,7) give (3,7). Throws FileProcessorException when nothing was
	/// parsed. It shares the load lock and replaces _loadFileContents, so a later load of the same
	/// region reuses these bytes.
	/// </summary>
	public Vector2i GetMapSize()
	{
		lock (_nbtLoadFileProcessor)
		{
			Vector2i cp = GetFileCoords(Vector2i.Zero);
			// Like a load, the read takes the event and gives it back in the finally block, also
			// when it throws.
			_sync.WaitOne();
			try
			{
				_loadFileContents = LoadFile(cp);
				_nbtLoadFileProcessor.LoadFile(_loadFileContents.Contents, keepStream: false, chunks: new Vector2i[] {});
				if (_nbtLoadFileProcessor.NbtFiles.Count == 0)
					throw new FileProcessorException("Region is corrupted!");
				var res = new Vector2i
				          	{
				          		X = _nbtLoadFileProcessor.NbtFiles.Max(f => f.Key.X),
				          		Z = _nbtLoadFileProcessor.NbtFiles.Max(f => f.Key.Z)
				          	};
				return res;
			}
			finally
			{
				_sync.Set();
			}
		}
	}

	#endregion
}
