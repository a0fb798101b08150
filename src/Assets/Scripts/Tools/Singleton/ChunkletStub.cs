namespace Assets.Scripts.Tools.Singleton
{
    /// <summary>
    /// What the map gives for a chunklet position where no chunk is loaded: empty space that is never
    /// shown or built.
    /// </summary>
    public class ChunkletStub : Chunklet
    {
        private static readonly StubChunk EmptyChunk = new StubChunk(new Vector2i(0, 0));

        public ChunkletStub(Vector3i position)
            : base(EmptyChunk, position)
        {
        }

        public override void Enable()
        {
        }

        public override void Disable()
        {
        }

        public override void BuildSync(CardinalDirections neighbours)
        {
        }

        public override void MarkDirty(DirtyStatus status)
        {
        }
    }
}
