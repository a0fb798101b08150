using System;
using Assets.Scripts.Map.Map;
using MC.Notchian;

/// <summary>
/// A biome: the blocks of its surface and the decorators run over every chunk generated in it.
/// </summary>
public class BiomeGenBase
{
    /// <summary>
    /// Indexed by the biome id stored per column: 0 for flat worlds, 1 for the standard world.
    /// </summary>
    public static readonly BiomeGenBase[] BiomeList;

    public static readonly BiomeGenBase Plains;

    private readonly DecoratorsPerChunk[] _surfaceDecorators;
    private readonly DecoratorsPerChunk[] _ores;

    static BiomeGenBase()
    {
        Block grass = BlockSet.Instance[(int)WorldBlockType.Dirt_and_grass];
        Block dirt = BlockSet.Instance[(int)WorldBlockType.Dirt];
        var flat = new BiomeGenBase(0, grass, dirt, new[] {new DecoratorsPerChunk(1, new EmptyDecorator())}, new DecoratorsPerChunk[0]);
        Plains = new BiomeGenBase(1, grass, dirt,
            new[]
            {
                new DecoratorsPerChunk(8, new StandardTreeDecorator()),
                new DecoratorsPerChunk(2, new HighTreeDecorator()),
                new DecoratorsPerChunk(16, new GrassDecorator()),
                new DecoratorsPerChunk(4, new FlowerDecorator())
            },
            new[]
            {
                new DecoratorsPerChunk(20, new WorldGenMinable(16, 16)),
                new DecoratorsPerChunk(20, new WorldGenMinable(15, 8)),
                new DecoratorsPerChunk(2, new WorldGenMinable(14, 8)),
                new DecoratorsPerChunk(1, new WorldGenMinable(56, 7))
            });
        BiomeList = new[] {flat, Plains};
    }

    private BiomeGenBase(byte id, Block topBlock, Block fillerBlock, DecoratorsPerChunk[] surfaceDecorators, DecoratorsPerChunk[] ores)
    {
        BiomeId = id;
        TopBlock = topBlock;
        FillerBlock = fillerBlock;
        _surfaceDecorators = surfaceDecorators;
        _ores = ores;
    }

    public byte BiomeId { get; private set; }
    public Block TopBlock { get; private set; }
    public Block FillerBlock { get; private set; }

    /// <summary>
    /// Runs each decorator its count of times at random local columns: surface decorators at the
    /// column's height, ores at a random depth below it.
    /// </summary>
    public void Decorate(ChunkContent content, int chunkBlockX, int chunkBlockZ, Random rnd)
    {
        foreach (DecoratorsPerChunk ore in _ores)
        {
            for (int i = 0; i < ore.Count; i++)
            {
                int x = rnd.Next(Chunk.SizeX), z = rnd.Next(Chunk.SizeZ);
                int y = rnd.Next(1, Math.Max(content.HeightMap[x][z], (byte)2));
                ore.Decorator.Decorate(content.Blocks, content.HeightMap, content.Biomes, rnd, x, y, z);
            }
        }
        foreach (DecoratorsPerChunk decorator in _surfaceDecorators)
        {
            for (int i = 0; i < decorator.Count; i++)
            {
                int x = rnd.Next(Chunk.SizeX), z = rnd.Next(Chunk.SizeZ);
                decorator.Decorator.Decorate(content.Blocks, content.HeightMap, content.Biomes, rnd, x, content.HeightMap[x][z], z);
            }
        }
    }

    private readonly SpawnList _creatures = new SpawnList
    {
        new SpawnListEntry("Sheep", 12, 2, 4), new SpawnListEntry("Pig", 10, 2, 4), new SpawnListEntry("Chicken", 10, 2, 4),
        new SpawnListEntry("Cow", 8, 2, 4), new SpawnListEntry("Horse", 4, 2, 3), new SpawnListEntry("Turkey", 4, 2, 3),
        new SpawnListEntry("Dog", 2, 1, 2), new SpawnListEntry("Wolf", 3, 1, 3), new SpawnListEntry("Spider", 3, 1, 2)
    };

    private readonly SpawnList _monsters = new SpawnList
    {
        new SpawnListEntry("Zombie", 10, 1, 3), new SpawnListEntry("PumpkinHead", 4, 1, 1)
    };

    /// <summary>
    /// What spawns in the biome: farm animals and beasts, or the monsters of the dark.
    /// </summary>
    public SpawnList GetSpawnableList(CreatureType type)
    {
        return type == CreatureType.Monster ? _monsters : _creatures;
    }
}
