using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools.FileProcessing;

/// <summary>
/// The chunks of a world played on this device. A saved map keeps the chunks of its map rectangle in region
/// files; a generated map keeps the chunks listed by SavedChunks there. Other chunks come from the map generator,
/// or are stub chunks when there is none (a world received in multiplayer).
/// </summary>
public class SinglePlayerChunkProvider : ChunkProviderBase
{
    private readonly MapGenerator _generator;
    private readonly FileProcessor _fileProcessor;
    private readonly bool _isSavedMap;
    private readonly Vector2i _mapSize;

    public SinglePlayerChunkProvider(MapGenerator generator, FileProcessor fileProcessor)
    {
        _generator = generator;
        _fileProcessor = fileProcessor;
        _isSavedMap = Globals.MapType == MapType.Saved;
        if (_isSavedMap)
            _mapSize = fileProcessor.ChunkProcessor.GetMapSize();
    }

    public override List<Chunk> GetChunks(IList<Vector2i> positions)
    {
        var stored = positions.Where(IsStored).ToList();
        var chunks = stored.Count > 0 ? _fileProcessor.ChunkProcessor.LoadChunks(stored) : new List<Chunk>();
        var missing = positions.Except(chunks.Select(chunk => chunk.Position)).ToList();
        if (missing.Count > 0)
        {
            if (_generator != null)
                chunks.AddRange(_generator.GetChunks(missing));
            else
                chunks.AddRange(missing.Select(position => (Chunk)new StubChunk(position)));
        }
        return chunks;
    }

    public override void SaveChunks(List<Chunk> chunks)
    {
        var toSave = chunks.Where(chunk => chunk != null && !(chunk is StubChunk)).ToList();
        if (toSave.Count == 0)
            return;
        _fileProcessor.ChunkProcessor.SaveChunks(toSave);
        if (!_isSavedMap)
        {
            _fileProcessor.SavedChunks.Add(toSave);
            _fileProcessor.SavedChunks.Save();
        }
    }

    private bool IsStored(Vector2i position)
    {
        if (_isSavedMap)
            return position.X >= 0 && position.Z >= 0 && position.X <= _mapSize.X && position.Z <= _mapSize.Z;
        return _fileProcessor.SavedChunks.Contains(position);
    }
}
