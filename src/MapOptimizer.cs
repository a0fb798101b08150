/*
 * Keeps the map's loaded chunks and enabled chunklets centred on the player. Init sizes the map
 * and starts the InitialBuild coroutine, which loads chunks, picks a spawn height, lights and
 * builds the chunklets in look range, and reports progress from 20 to 100 before raising
 * completion. Each frame, Update keeps the player inside PlayerLimit. When the player enters
 * another chunklet or turns more than 30 degrees, it recomputes the frustum planes and queues
 * Rebuild on ThreadProcessor. Rebuild resizes the map, saves and disposes dropped chunks, builds
 * visible chunklets nearest first, hides the outer band and queues lighting. Long steps compare
 * their PlayerTransform snapshot with the live player and stop early once it is stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools.Singleton;
using static Assets.Scripts.Tools.Tools;
using UnityEngine;
using ThreadPriority = ThreadProcessor.Priority;

/// <summary>
/// True  NGUI bulk coordinates are inverted as follows: map [x; y; z] = unity [-x; y; z]
/// </summary>
public class MapOptimizer : MonoBehaviour
{
    #region Fields

    #region Constants

    /// <summary>
    /// Static, so it is shared by every instance; it wraps the body of each Rebuild task to collect
    /// an average duration.
    /// </summary>
    private static readonly Timer RebuildTimer = new Timer();

    #endregion Constants

    #region Private

    /// <summary>
    /// Always one more than _lookDistance; chunklets in the band between the two radii are disabled
    /// by HideChunklets. Both values are reread from OptionsStorage in Init and Reinit.
    /// </summary>
    private int _loadDistance;
    private int _lookDistance;
    /// <summary>
    /// True when the map has finite limits; GetLoadBounds then returns the whole limits instead of
    /// a window around the player.
    /// </summary>
    private bool _isLoadAllMap;
    private Map _map;
    private Player _player;
    /// <summary>
    /// Reused buffer that GetVectorsIntoList overwrites on each call, so its contents are only
    /// valid until the next fill.
    /// </summary>
    private List<Vector2i> _tempBoundsList = new List<Vector2i>();
    /// <summary>
    /// Snapshot taken at the last rebuild; Update only replaces it when a rebuild is queued, so
    /// small moves add up until they cross the change threshold.
    /// </summary>
    private PlayerTransform _prevTransform;
    /// <summary>
    /// Computed on the main thread from Camera.main in Update and after respawn; read by
    /// IsInCameraFrustrum inside queued rebuild work.
    /// </summary>
    private Plane[] _cameraPlanes;
    private Bounds2i _mapLimits;
    /// <summary>
    /// Map-space start position used when no start position is supplied.
    /// </summary>
    private readonly Vector3i _defaultPlayerPosition = new Vector3i(58, 80, 68);
    private List<Vector3i> _chunkletBoundsList = new List<Vector3i>();

    #endregion Private

    #endregion Fields

    #region Properties

    public ChunkProviderBase ChunkProvider { get; private set; }
    /// <summary>
    /// Unity-space box the player is clamped to in Update; its x range is negated relative to map
    /// x.
    /// </summary>
    private Bounds PlayerLimit { get; set; }

    #endregion Properties

    #region Events

    public event Action InitialBuildCompleted;
    public event Action<int> InitialBuildProgressChanged;

    #endregion Events

    #region Methods

    #region Public

    public void Init(ChunkProviderBase chunkProvider, int seed, Vector3? playerStartPos, Bounds2i mapLimits)
    {
        ChunkProvider = chunkProvider;
        // A finite limit means the whole limited map is loaded rather than a sliding window.
        _isLoadAllMap = mapLimits != Bounds2i.Infinite;
        _loadDistance = OptionsStorage.ChunkletLookRadius + 1;
        _lookDistance = OptionsStorage.ChunkletLookRadius;
        // Chunk coordinates are scaled by 16 and x is negated with uneven margins. For limits Min
        // (0,0) and Max (3,3): x runs from -63.4 to 0.4, z runs from -0.4 to 63.4, and y runs from
        // 0 to 126.
        PlayerLimit = new Bounds
        {
            min = new Vector3(-(mapLimits.Max.X + 1) * 16 + 0.6f, 0, mapLimits.Min.Z * 16 - 0.4f),
            max = new Vector3(-(mapLimits.Min.X * 16) + 0.4f, 126, (mapLimits.Max.Z + 1) * 16 - 0.6f)
        };
        _mapLimits = mapLimits;
        // Relies on Awake having set _map; the start position is converted from Unity to map space
        // before the load bounds are computed.
        _map.Init(GetLoadBounds(playerStartPos.HasValue ? Vector3i.Unity2MapPosition(playerStartPos.Value) : _defaultPlayerPosition), mapLimits, seed);
        StartCoroutine(InitialBuild(playerStartPos));
    }

    /// <summary>
    /// Applies a changed look radius by rebuilding around the last snapshot; Rebuild resizes the
    /// map to the new load bounds.
    /// </summary>
    public void Reinit()
    {
        _loadDistance = OptionsStorage.ChunkletLookRadius + 1;
        _lookDistance = OptionsStorage.ChunkletLookRadius;
        Rebuild(_prevTransform);
    }

    private System.Collections.IEnumerator RespawnCoroutine(Vector3? playerStartPos)
    {
        // Default tasks are cleared and the queue is drained before the map is swapped, so no
        // rebuild work runs against chunks that are about to be disposed.
        ThreadProcessor.Instance.Clear(ThreadProcessor.TaskType.Default);
        while (ThreadProcessor.Instance.QueuedTasksCount > 0)
            yield return new WaitForSeconds(0.1f);

        var startPosition = playerStartPos.HasValue ? (Vector3i)playerStartPos.Value : _defaultPlayerPosition;

        var oldChunks = new List<Chunk>();
        var oldBounds = new Bounds2i { Min = _map.MinChunk, Max = _map.MaxChunk };
        // Every chunk position in the current map window is collected, including positions whose
        // GetChunk may return null. Only non-null chunks are disposed after saving.
        oldBounds.GetVectorsIntoList(ref _tempBoundsList);
        for (int i = 0; i < _tempBoundsList.Count; i++)
        {
            oldChunks.Add(_map.GetChunk(_tempBoundsList[i]));
        }
        ChunkProvider.SaveChunks(oldChunks);
        for (int i = 0; i < oldChunks.Count; i++)
        {
            var chunk = oldChunks[i];
            if (chunk != null)
                chunk.Dispose();
        }

        // New chunks are set before GetRespawnPosition is asked, so the respawn position is worked
        // out against the new window.
        SetChunks(GetLoadBounds(startPosition));
        startPosition = _player.GetRespawnPosition(startPosition);

        // Waits again for all queued work to finish before the player is placed and a fresh
        // rebuild is queued.
        while (ThreadProcessor.Instance.QueuedTasksCount > 0)
            yield return new WaitForSeconds(0.1f);

        _player.RestorePlayerPosition(startPosition);
        _cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        Rebuild(new PlayerTransform { Position = _player.Position3i, Rotation = _player.Rotation });
        _player.DoPlayerRespawn();
    }

    /// <summary>
    /// Empties the map, resizes it to loadBounds and fills it from the provider; StubChunk results
    /// are skipped, so those positions stay unset.
    /// </summary>
    private void SetChunks(Bounds2i loadBounds)
    {
        _map.Clear();
        _map.Resize(loadBounds.Min, loadBounds.Max);
        loadBounds.GetVectorsIntoList(ref _tempBoundsList);
        var newChunks = ChunkProvider.GetChunks(_tempBoundsList);
        for (int i = 0; i < newChunks.Count; i++)
        {
            if (!(newChunks[i] is StubChunk))
                _map.SetChunk(newChunks[i]);
        }
    }

    public void LoadRespawnChunks(Vector3? playerStartPos)
    {
        StartCoroutine(RespawnCoroutine(playerStartPos));
    }

    #endregion Public

    #region Private

    private System.Collections.IEnumerator InitialBuild(Vector3? playerStartPos)
    {
        // Start position in map space; InitialBuild loads the same window that Init sized the map
        // for.
        var startPosition = playerStartPos.HasValue ? Vector3i.Unity2MapPosition(playerStartPos.Value) : _defaultPlayerPosition;
        var bounds = GetLoadBounds(startPosition);
        bounds.GetVectorsIntoList(ref _tempBoundsList);
        var chunks = ChunkProvider.GetChunks(_tempBoundsList);
        for (int i = 0; i < chunks.Count; i++)
        {
            if (!(chunks[i] is StubChunk))
                _map.SetChunk(chunks[i]);
        }

        // Only when no start position was given: search for a ground height and record the spawn.
        if (playerStartPos == null)
        {
            var startChunkPosition = Chunk.ToChunkPosition(startPosition);
            var startChunk = _map.GetChunk(startChunkPosition);
            var localStartPos = Chunk.ToLocalPosition(startPosition);

            // A result of 0 means no usable ground was found in that column. The neighbour columns
            // in Vector2i.Directions are tried next, and the raw heightmap value of the start
            // column is the last fallback.
            int posY = CalculateYPos(startPosition);
            if (posY == 0)
            {
                for (int i = 0; i < Vector2i.Directions.Length; i++)
                {
                    posY = CalculateYPos(startPosition + (Vector3i)Vector2i.Directions[i]);
                    if (posY > 0)
                        break;
                }
            }
            if (posY == 0)
                posY = startChunk.HeightMap[localStartPos.x][localStartPos.z];

            startPosition.y = posY;
            playerStartPos = Vector3i.Map2UnityPosition(startPosition);
            // Spawn is stored back in map space by negating the Unity x; the bed spawn is marked
            // with -1 on every axis.
            _player.SpawnWorldPosition = new Vector3i(-(int)playerStartPos.Value.x, (int)playerStartPos.Value.y, (int)playerStartPos.Value.z);
            _player.SpawnBedPosition = new Vector3i(-1, -1, -1);
        }

        var playerStartPosCopy = playerStartPos.Value;
        var v3iPos = Vector3i.Unity2MapPosition(playerStartPosCopy);
        // Raises the player in 0.125 steps, eight per block, until CheckPosition finds two stacked
        // transparent blocks or map y reaches 127. When the cap is reached, the earlier start
        // position is kept.
        while (!CheckPosition(v3iPos) && v3iPos.y < 127)
        {
            playerStartPosCopy += new Vector3(0, 0.125f, 0);
            v3iPos = Vector3i.Unity2MapPosition(playerStartPosCopy);
        }
        if (v3iPos.y < 127)
            playerStartPos = playerStartPosCopy;

        // Rounded from the raised copy even when the cap was hit, and used for the obstacle test
        // below.
        v3iPos.Set(Vector3i.RoundToInt(playerStartPosCopy.x), Vector3i.RoundToInt(playerStartPosCopy.y), Vector3i.RoundToInt(playerStartPosCopy.z));
        _player.SetPosition(playerStartPos.Value);
        // Checks the first four Vector3i.Directions neighbours. If an obstacle's collision box
        // overlaps the player's box, the player snaps to the rounded integer position.
        for (int i = 0; i < 4; i++)
        {
            var pos = v3iPos + Vector3i.Directions[i];
            var block = _map.GetBlockData(pos);
            if (block.IsObstacle && _player.BoundingBox.IntersectWith(block.Block.GetCollisionBoundingBox(block, pos)))
            {
                playerStartPos = (Vector3)v3iPos;
                _player.SetPosition(playerStartPos.Value);
                break;
            }
        }

        // Look bounds are in chunklets; the x/z of a chunklet position is also used as a chunk
        // position for the 2D bounds.
        var startChunkletPos = Chunklet.ToChunkletPosition(startPosition);
        var oldLookBounds = new ChunkletsBounds3i(startChunkletPos, _lookDistance);
        var oldLookBoundsChunks = new Bounds2i((Vector2i)startChunkletPos, _lookDistance);
        // Keeps the rotation captured in Start, with only the position updated.
        _prevTransform = new PlayerTransform { Position = (Vector3i)playerStartPos.Value, Rotation = _prevTransform.Rotation };
        // Yielding after each progress report lets a frame render between build phases.
        OnInitialBuildProgressChanged(20);
        yield return null;

        var counter = 1;
        var processedPercent = 0;
        oldLookBoundsChunks.GetVectorsIntoList(ref _tempBoundsList);
        for (int i = 0; i < _tempBoundsList.Count; i++)
        {
            if (!Globals.IsMultiplayerMode)
                LightComputer.ComputeRoughLightForChunk(_map.GetChunk(_tempBoundsList[i]));

            // Progress is reported only when the rounded-up percentage lands exactly on a multiple
            // of 25, mapped to 20 + 75 * percent / 100 in integer steps, giving 38, 57, 76 and 95.
            // With 9 chunks the percentages are 12, 23, 34 … 100, so only 95 is reported.
            var percent = Mathf.CeilToInt(counter++ / (float)_tempBoundsList.Count * 100);
            if (percent != processedPercent && percent % 25 == 0)
            {
                processedPercent = percent;
                OnInitialBuildProgressChanged(20 + (75 * percent / 25 / 4));
                yield return null;
            }
        }

        // Each non-stub chunklet in look range is enabled and built synchronously before 100 is
        // reported.
        oldLookBounds.GetVectorsIntoList(ref _chunkletBoundsList);
        for (int i = 0; i < _chunkletBoundsList.Count; i++)
        {
            var chunklet = _map.GetChunkletData(_chunkletBoundsList[i]);
            if (chunklet is ChunkletStub)
                continue;
            chunklet.Enable();
            chunklet.BuildSync(CardinalDirections.None);
        }

        OnInitialBuildProgressChanged(100);
        yield return null;

        if (!Globals.IsMultiplayerMode)
        {
            // In single-player, completion is queued for the main thread ahead of the light tasks,
            // so the completion event does not wait for lighting. In multiplayer, completion is
            // raised directly.
            ThreadProcessor.AddTask(() =>
            {
                ThreadProcessor.AddTask(OnInitialBuildCompleted, ThreadPriority.MainThread);

                // Use chunkPos to optimalize call (one call per chunk, not chunklet)
                CalculateInitialLight((Vector2i)startChunkletPos);
            });
        }
        else
        {
            OnInitialBuildCompleted();
        }

        // Tallies chunklet flags in look range for the log line; the flags are counted
        // independently, so one chunklet can add to several totals.
        int solids = 0, empties = 0, surrBySolids = 0, total = 0;

        oldLookBounds.GetVectorsIntoList(ref _chunkletBoundsList);
        for (int i = 0; i < _chunkletBoundsList.Count; i++)
        {
            var chunkletPos = _chunkletBoundsList[i];
            total++;
            if (_map.GetChunkletData(chunkletPos).IsSolid)
                solids++;
            if (_map.GetChunkletData(chunkletPos).IsEmpty)
                empties++;
            if (_map.GetChunkletData(chunkletPos).IsSurroundedBySolids)
                surrBySolids++;
        }

        Logger.Log("Total: ", total.ToString(), ", empty: ", empties.ToString(), ", solids: ", solids.ToString(), ", surr: ", surrBySolids.ToString());
    }

    /// <summary>
    /// Starts at the heightmap value and walks down while the block below is empty or is not the
    /// biome's top block. For a heightmap of 70 with the top block at 67, it stops at 68. It then
    /// checks that 68 and 69 are not obstacles. It returns 0 if the walk reaches 0 or either block
    /// is an obstacle.
    /// </summary>
    private int CalculateYPos(Vector3i startPosition)
    {
        var startChunkPosition = Chunk.ToChunkPosition(startPosition);
        var startChunk = _map.GetChunk(startChunkPosition);
        var localStartPos = Chunk.ToLocalPosition(startPosition);

        int posY = startChunk.HeightMap[localStartPos.x][localStartPos.z];
        while (posY > 0)
        {
            var block = startChunk.GetBlock(localStartPos.x, posY - 1, localStartPos.z);
            if (block.IsEmpty || BiomeGenBase.BiomeList[startChunk.Biomes[localStartPos.x][localStartPos.z]].TopBlock != block.Block)
                posY--;
            else
                break;
        }

        if (posY > 0 && !startChunk.GetBlock(localStartPos.x, posY, localStartPos.z).IsObstacle &&
            !startChunk.GetBlock(localStartPos.x, posY + 1, localStartPos.z).IsObstacle)
            return posY;
        return 0;
    }

    /// <summary>
    /// True when the block and the block above it are transparent, which gives a two-block-tall
    /// space for the player.
    /// </summary>
    private bool CheckPosition(Vector3i pos)
    {
        return _map.GetBlockData(pos).IsTransparent && _map.GetBlockData(pos + Vector3i.Up).IsTransparent;
    }

    /// <summary>
    /// Does nothing if the snapshot is stale. Otherwise it disables and clears NearPlayer on
    /// chunklets inside the load bounds but outside the look bounds.
    /// </summary>
    private void HideChunklets(PlayerTransform transform)
    {
        if (IsPlayerTransformChanged(transform))
            return;

        var currentChunkletPosition = Chunklet.ToChunkletPosition(transform.Position);
        var lookBounds = new ChunkletsBounds3i(currentChunkletPosition, _lookDistance);
        var loadBounds = new ChunkletsBounds3i(currentChunkletPosition, _loadDistance);

        loadBounds.Substract(lookBounds, ref _chunkletBoundsList);
        for (int index = 0; index < _chunkletBoundsList.Count; ++index)
        {
            var chunklet = _map.GetChunkletData(_chunkletBoundsList[index]);
            chunklet.NearPlayer = false;
            chunklet.Disable();
        }
    }

    /// <summary>
    /// Returns null when the snapshot goes stale, and CalculateLight treats that as nothing to
    /// light. Otherwise it returns the visible chunklet positions nearest first. Each one's chunk
    /// and its direct neighbours are loaded before the chunklet is enabled.
    /// </summary>
    private IEnumerable<Vector3i> VisualiseChunklets(PlayerTransform playerTransform)
    {
        if (IsPlayerTransformChanged(playerTransform))
            return null;

        var currentChunkletPosition = Chunklet.ToChunkletPosition(playerTransform.Position);

        var result = new List<Vector3i>();
        var lookBounds = new ChunkletsBounds3i(currentChunkletPosition, _lookDistance);
        var visibleChunklets = GetVisibleChunklets(playerTransform, lookBounds);

        foreach (var chunkletPosition in visibleChunklets)
        {
            if (IsPlayerTransformChanged(playerTransform))
                return null;
            Load4ChunksAround((Vector2i)chunkletPosition, playerTransform);
            if (IsPlayerTransformChanged(playerTransform))
                return null;

            result.Add(chunkletPosition);

            var chunklet = _map.GetChunkletData(chunkletPosition);
            chunklet.Enable();

            // Builds only chunklets that are visible, still have an empty mesh and are not already
            // building; others were enabled above and are left as they are.
            if (!chunklet.IsVisible || !chunklet.IsMeshEmpty || chunklet.IsBuilding)
                continue;

            if (IsPlayerTransformChanged(playerTransform))
                return null;

            chunklet.BuildSync(CardinalDirections.None);
        }

        return result;
    }

    /// <summary>
    /// True only when every neighbour in Vector2i.Directions is a valid position and has a chunk
    /// present.
    /// </summary>
    private bool IsSurroundedByChunks(Vector2i chunkPosition)
    {
        for (int i = 0; i < Vector2i.Directions.Length; i++)
        {
            var dir = Vector2i.Directions[i];
            if (!_map.IsCorrectChunkPosition(chunkPosition + dir) || !_map.IsChunkPresent(chunkPosition + dir))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Loads the chunk at position and at each Vector2i.Directions neighbour, only where the
    /// position is valid and no chunk is present yet. The provider result is set even if it is a
    /// stub. The stale check runs before each load.
    /// </summary>
    private void Load4ChunksAround(Vector2i position, PlayerTransform playerTransform)
    {
        if (IsPlayerTransformChanged(playerTransform))
            return;
        if (_map.IsCorrectChunkPosition(position) && !_map.IsChunkPresent(position))
        {
            var chunk = ChunkProvider.GetChunk(position);
            _map.SetChunk(chunk);
        }
        for (int i = 0; i < Vector2i.Directions.Length; i++)
        {
            if (IsPlayerTransformChanged(playerTransform))
                return;
            var target = position + Vector2i.Directions[i];
            if (_map.IsCorrectChunkPosition(target) && !_map.IsChunkPresent(target))
            {
                var chunk = ChunkProvider.GetChunk(target);
                _map.SetChunk(chunk);
            }
        }
    }

    /// <summary>
    /// Extends Load4ChunksAround with the diagonal neighbours, giving the full surrounding square.
    /// </summary>
    private void Load8ChunksAround(Vector2i position, PlayerTransform playerTransform)
    {
        if (IsPlayerTransformChanged(playerTransform))
            return;
        Load4ChunksAround(position, playerTransform);
        for (int i = 0; i < Vector2i.DiagonalDirections.Length; i++)
        {
            if (IsPlayerTransformChanged(playerTransform))
                return;
            var target = position + Vector2i.DiagonalDirections[i];
            if (_map.IsCorrectChunkPosition(target) && !_map.IsChunkPresent(target))
            {
                var chunk = ChunkProvider.GetChunk(target);
                _map.SetChunk(chunk);
            }
        }
    }

    /// <summary>
    /// Lazily yields chunklets shell by shell from distance 0 to _lookDistance, keeping those
    /// inside lookBounds and the frustum. Map lookups run during enumeration, so chunks loaded for
    /// earlier results are already present for later ones.
    /// </summary>
    private IEnumerable<Vector3i> GetVisibleChunklets(PlayerTransform playerTransform, ChunkletsBounds3i lookBounds)
    {
        for (int distance = 0; distance <= _lookDistance; distance++)
        {
            if (IsPlayerTransformChanged(playerTransform))
                yield break;

            var surroundings = GetSurroundings(Chunklet.ToChunkletPosition(playerTransform.Position), distance);
            foreach (var surrounding in surroundings)
            {
                if (!lookBounds.Contains(surrounding))
                    continue;

                var chunklet = _map.GetChunkletData(surrounding);
                if (!IsInCameraFrustrum(chunklet.Bounds.Bounds))
                    continue;

                yield return surrounding;
            }
        }
    }

    /// <summary>
    /// Yields center and then square rings in the plane perpendicular to axis normalIndex; indexA
    /// and indexB are the other two axes. Each ring has 2(2r+1) cells on the indexB edges plus
    /// 2(2r-1) on the indexA edges without corners, 8r in all, so r=1 gives 8. Only ring cells are
    /// filtered by bounds, not center.
    /// </summary>
    private static IEnumerable<Vector3i> GetPlane(Vector3i center, int distance, int normalIndex, ChunkletsBounds3i bounds)
    {
        int indexA, indexB;
        if (normalIndex == 0)
        {
            indexA = 1;
            indexB = 2;
        }
        else if (normalIndex == 1)
        {
            indexA = 2;
            indexB = 0;
        }
        else
        {
            indexA = 0;
            indexB = 1;
        }
        yield return center;
        for (int rectSize = 1; rectSize <= distance; rectSize++)
        {
            for (int i = -rectSize; i <= rectSize; i++)
            {
                var newPos = center;
                newPos[indexA] += i;
                newPos[indexB] -= rectSize;
                if (bounds.Contains(newPos))
                    yield return newPos;

                newPos[indexB] += 2 * rectSize;
                if (bounds.Contains(newPos))
                    yield return newPos;
            }
            for (int i = -rectSize + 1; i <= rectSize - 1; i++)
            {
                var newPos = center;
                newPos[indexB] += i;
                newPos[indexA] -= rectSize;
                if (bounds.Contains(newPos))
                    yield return newPos;

                newPos[indexA] += 2 * rectSize;
                if (bounds.Contains(newPos))
                    yield return newPos;
            }
        }
    }

    /// <summary>
    /// Perfoms simple AABB (Axis-Aligned Bounding Box) frustum culling.
    /// </summary>
    private bool IsInCameraFrustrum(Bounds3i bound)
    {
        // Corners are converted from map to Unity space by negating x.
        var boundsVertices = new Vector3[8];
        boundsVertices[0].Set(-bound.Min.x, bound.Min.y, bound.Min.z);
        boundsVertices[1].Set(-bound.Min.x, bound.Min.y, bound.Max.z);
        boundsVertices[2].Set(-bound.Min.x, bound.Max.y, bound.Min.z);
        boundsVertices[3].Set(-bound.Min.x, bound.Max.y, bound.Max.z);
        boundsVertices[4].Set(-bound.Max.x, bound.Min.y, bound.Min.z);
        boundsVertices[5].Set(-bound.Max.x, bound.Min.y, bound.Max.z);
        boundsVertices[6].Set(-bound.Max.x, bound.Max.y, bound.Min.z);
        boundsVertices[7].Set(-bound.Max.x, bound.Max.y, bound.Max.z);

        // Accepts as soon as one corner lies on the inner side of every plane. Otherwise
        // TestPlanesAABB decides, which still catches boxes that straddle the frustum with no
        // corner inside.
        for (int i = 0; i < boundsVertices.Length; i++)
        {
            bool isInside = true;
            for (int j = 0; j < _cameraPlanes.Length; j++)
            {
                if (!_cameraPlanes[j].GetSide(boundsVertices[i]))
                {
                    isInside = false;
                    break;
                }
            }
            if (isInside)
                return true;
        }

        return GeometryUtility.TestPlanesAABB(_cameraPlanes, Bounds3i.MapToUnityBounds(bound));
    }

    /// <summary>
    /// Returns the hollow cube shell at exactly distance from position on every axis. The two z
    /// faces are filled whole, then the x faces without z edges, then the y faces' interiors. For
    /// distance 1 that is 18 + 6 + 2 = 26 = 27 - 1, which the count check confirms.
    /// </summary>
    private static IEnumerable<Vector3i> GetSurroundings(Vector3i position, int distance)
    {
        if (distance < 0)
            throw new ArgumentException("position");

        if (distance == 0)
            return new[] {position };

        var result = new List<Vector3i>();

        for (int i = position.x - distance; i <= position.x + distance; i++)
        {
            for (int j = position.y - distance; j <= position.y + distance; j++)
            {
                result.Add(new Vector3i(i, j, position.z - distance));
                result.Add(new Vector3i(i, j, position.z + distance));
            }
        }
        for (int i = position.z - distance + 1; i <= position.z + distance - 1; i++)
        {
            for (int j = position.y - distance; j <= position.y + distance; j++)
            {
                result.Add(new Vector3i(position.x - distance, j, i));
                result.Add(new Vector3i(position.x + distance, j, i));
            }
        }
        for (int i = position.z - distance + 1; i <= position.z + distance - 1; i++)
        {
            for (int j = position.x - distance + 1; j <= position.x + distance - 1; j++)
            {
                result.Add(new Vector3i(j, position.y - distance, i));
                result.Add(new Vector3i(j, position.y + distance, i));
            }
        }

        var cubeSize = distance * 2 + 1;
        if (result.Count != cubeSize * cubeSize * cubeSize - (cubeSize - 2) * (cubeSize - 2) * (cubeSize - 2))
            throw new InvalidOperationException("Surroundings count is incorrect");

        return result;
    }

    /// <summary>
    /// The transform is a struct copied into the queued lambda, so the task works from this
    /// snapshot even if the player moves. The map is resized first, so lookups address the new
    /// window.
    /// </summary>
    private void Rebuild(PlayerTransform playerTransform)
    {
        ThreadProcessor.AddTask(() =>
        {
            RebuildTimer.StartAverageTimer();

            var loadBounds = GetLoadBounds(playerTransform.Position);
            var resizeMap = _map.Resize(loadBounds.Min, loadBounds.Max);
            if (resizeMap.Old.Count > 0)
            {
                // Send to low thread unload chunks
                ThreadProcessor.AddTask(() =>
                {
                    if (!Globals.IsMultiplayerMode)
                        ChunkProvider.SaveChunks(resizeMap.Old);
                    for (int i = 0; i < resizeMap.Old.Count; i++)
                    {
                        var chunk = resizeMap.Old[i];
                        if (chunk != null)
                        {
                            chunk.Dispose();
                        }
                    }
                }, ThreadPriority.BelowNormal);
            }

            // Visualising runs before hiding, so the nearest visible chunklets are handled first;
            // lighting uses the resulting order.
            var visibleOrder = VisualiseChunklets(playerTransform);

            HideChunklets(playerTransform);

            if (!Globals.IsMultiplayerMode)
                CalculateLight(playerTransform, visibleOrder);

            RebuildTimer.StopAverageTimer();
        });
    }

    /// <summary>
    /// Queues one Low task per distinct chunk column in the visible order. At run time, each task
    /// rechecks the snapshot, loads all eight neighbour chunks and then computes the light for that
    /// chunk.
    /// </summary>
    private void CalculateLight(PlayerTransform transform, IEnumerable<Vector3i> visibleOrder)
    {
        if (IsPlayerTransformChanged(transform) || visibleOrder == null)
            return;

        var chunkPositions = visibleOrder.Select(p => (Vector2i)p).Distinct();
        foreach (var chunkPosLocal in chunkPositions)
        {
            // Copied so each queued lambda captures its own chunk position.
            var chunkPosition = chunkPosLocal;
            ThreadProcessor.AddTask(() =>
            {
                if (IsPlayerTransformChanged(transform))
                    return;
                Load8ChunksAround(chunkPosition, transform);
                LightComputer.ComputeLightForChunk(chunkPosition, Chunklet.DirtyStatus.LightDirty);
            }, ThreadPriority.Low);
        }
    }

    private void OnInitialBuildCompleted()
    {
        if (InitialBuildCompleted != null)
            InitialBuildCompleted();
    }

    private void Awake()
    {
        // Single throws unless exactly one active Map is found; Init depends on _map being set
        // here.
        _player = Player.Instance;
        _map = NGUITools.FindActive<Map>().Single();
    }

    public void Start()
    {
        // Initial snapshot; InitialBuild keeps its rotation.
        _prevTransform = new PlayerTransform { Position = _player.Position3i, Rotation = _player.Rotation };
    }

    private void Update()
    {
        if (_player == null || !_player.Enabled)
            return;
        #region Move player in bounds

        var pos = _player.transform.position;
        // Each axis is clamped separately to PlayerLimit, which Init sets.
        pos.Set(Mathf.Clamp(_player.transform.position.x, PlayerLimit.min.x, PlayerLimit.max.x),
            Mathf.Clamp(_player.transform.position.y, PlayerLimit.min.y, PlayerLimit.max.y),
            Mathf.Clamp(_player.transform.position.z, PlayerLimit.min.z, PlayerLimit.max.z));
        _player.transform.position = pos;

        #endregion

        if (IsPlayerTransformChanged(_prevTransform))
        {
            // Planes are taken on the main thread before queuing, because the rebuild tasks read
            // _cameraPlanes.
            _cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
            var transform = new PlayerTransform
            {
                Position = _player.Position3i,
                Rotation = _player.Rotation
            };
            Rebuild(transform);
            _prevTransform = transform;
        }
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;

        // Green marks the look zone around the last snapshot, yellow marks the load zone spanning
        // chunklet y 0 to 7, and white marks PlayerLimit on limited maps.
        Gizmos.color = Color.green;

        // Player load zone
        var lookBounds = new ChunkletsBounds3i(Chunklet.ToChunkletPosition(_prevTransform.Position), _lookDistance);
        var lookZone = Bounds3i.MapToUnityBounds(new Bounds3i(Chunklet.ToChunkletBounds(lookBounds.Min).Min, Chunklet.ToChunkletBounds(lookBounds.Max).Max));
        Gizmos.DrawWireCube(lookZone.center, lookZone.size);

        // Map loaded zone
        var loadBounds = GetLoadBounds(_player.Position3i);
        var loadMap = new Bounds3i(Chunklet.ToChunkletBounds((Vector3i)loadBounds.Min).Min, Chunklet.ToChunkletBounds(new Vector3i(loadBounds.Max.X, 7, loadBounds.Max.Z)).Max);
        var loadZone = Bounds3i.MapToUnityBounds(loadMap);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(loadZone.center, loadZone.size);

        if (_map != null && _map.Limits != Bounds2i.Infinite)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube(PlayerLimit.center, PlayerLimit.size);
        }
    }

    /// <summary>
    /// Changed means the player is in a different chunklet, or has turned more than 30 degrees.
    /// Moving inside one chunklet or turning 20 degrees counts as unchanged.
    /// </summary>
    private bool IsPlayerTransformChanged(PlayerTransform playerTransform)
    {
        return (playerTransform.Position != _player.Position3i &&
                Chunklet.ToChunkletPosition(playerTransform.Position) != Chunklet.ToChunkletPosition(_player.Position3i)) ||
            (playerTransform.Rotation != _player.Rotation && Quaternion.Angle(playerTransform.Rotation, _player.Rotation) > 30);
    }

    /// <summary>
    /// Queues light for the centre chunk and then each square ring out to _lookDistance. For ring
    /// i, j runs from -i to i-1 and each of the four sides gets 2i cells, 8i in total. For ring 1
    /// that gives (1,-1), (1,0), (-1,1), (-1,0), (-1,-1), (0,-1), (1,1) and (0,1).
    /// </summary>
    private void CalculateInitialLight(Vector2i chunkPos)
    {
        ThreadProcessor.AddTask(() => LightComputer.ComputeLightForChunk(chunkPos, Chunklet.DirtyStatus.LightDirty), ThreadPriority.Low);

        for (int i = 1; i <= _lookDistance; i++)
        {
            for (int j = -i; j < i; j++)
            {
                // Copied so each lambda captures this iteration's ring and offset.
                int ring = i;
                int offset = j;
                ThreadProcessor.AddTask(() => LightComputer.ComputeLightForChunk(chunkPos + new Vector2i(ring, offset), Chunklet.DirtyStatus.LightDirty), ThreadPriority.Low);
                ThreadProcessor.AddTask(() => LightComputer.ComputeLightForChunk(chunkPos + new Vector2i(-ring, -offset), Chunklet.DirtyStatus.LightDirty), ThreadPriority.Low);

                ThreadProcessor.AddTask(() => LightComputer.ComputeLightForChunk(chunkPos + new Vector2i(offset, -ring), Chunklet.DirtyStatus.LightDirty), ThreadPriority.Low);
                ThreadProcessor.AddTask(() => LightComputer.ComputeLightForChunk(chunkPos + new Vector2i(-offset, ring), Chunklet.DirtyStatus.LightDirty), ThreadPriority.Low);
            }
        }
    }

    /// <summary>
    /// Limited maps always use the whole limits; otherwise it returns a square of _loadDistance
    /// chunks around the player's chunk.
    /// </summary>
    private Bounds2i GetLoadBounds(Vector3i playerPos)
    {
        return _isLoadAllMap ? _mapLimits : new Bounds2i(Chunk.ToChunkPosition(playerPos), _loadDistance);
    }

    protected virtual void OnInitialBuildProgressChanged(int progress)
    {
        if (InitialBuildProgressChanged != null)
            InitialBuildProgressChanged(progress);
    }

    #endregion Private

    #endregion Methods

    #region Nested classes

    /// <summary>
    /// Value snapshot of the player's chunk-relevant state; queued work compares it with the live
    /// player through IsPlayerTransformChanged.
    /// </summary>
    private struct PlayerTransform
    {
        public Vector3i Position;
        public Quaternion Rotation;

        public override string ToString()
        {
            return string.Format("(PlayerTransform Pos = {0}, Rot = {1})", Position, Rotation);
        }
    }

    #endregion Nested classes
}
