namespace Assets.Scripts.Map.Map
{
    /// <summary>
    /// The data of one chunk column: blocks at z + (y &lt;&lt; 4) + (x &lt;&lt; 11), and height map and biomes by [x][z].
    /// </summary>
    public class ChunkContent
    {
        private ChunkContent()
        {
        }

        public BlockData[] Blocks { get; private set; }

        /// <summary>
        /// First y above the highest opaque block of each column.
        /// </summary>
        public byte[][] HeightMap { get; private set; }

        /// <summary>
        /// Index into BiomeGenBase.BiomeList for each column.
        /// </summary>
        public byte[][] Biomes { get; private set; }

        public static ChunkContent Create()
        {
            var content = new ChunkContent
            {
                Blocks = new BlockData[Chunk.SizeX * Chunk.SizeY * Chunk.SizeZ],
                HeightMap = new byte[Chunk.SizeX][],
                Biomes = new byte[Chunk.SizeX][]
            };
            for (int x = 0; x < Chunk.SizeX; x++)
            {
                content.HeightMap[x] = new byte[Chunk.SizeZ];
                content.Biomes[x] = new byte[Chunk.SizeZ];
            }
            return content;
        }
    }
}
