using UnityEngine;

/// <summary>
/// Rays against the map's blocks and against boxes, in Unity coordinates.
/// </summary>
public static class RayBoxCollision
{
    /// <summary>
    /// Walks the ray cell by cell up to the interaction distance. Returns the first non-empty block
    /// (solidHit), or the empty cell just before it; null when nothing is hit or the ray reaches a
    /// chunk that is not loaded.
    /// </summary>
    public static Vector3i? Raycast(Map map, bool solidHit, Ray ray)
    {
        // Blocks are centred on integers: shifted by half a block, cell i spans [i, i + 1).
        Vector3 o = ray.origin + new Vector3(0.5f, 0.5f, 0.5f), d = ray.direction;
        var cell = new[] { Mathf.FloorToInt(o.x), Mathf.FloorToInt(o.y), Mathf.FloorToInt(o.z) };
        var step = new int[3];
        var next = new float[3];
        var delta = new float[3];
        for (int i = 0; i < 3; i++)
        {
            step[i] = d[i] > 0 ? 1 : -1;
            delta[i] = d[i] != 0 ? 1f / Mathf.Abs(d[i]) : float.MaxValue;
            next[i] = d[i] != 0 ? (d[i] > 0 ? cell[i] + 1 - o[i] : o[i] - cell[i]) * delta[i] : float.MaxValue;
        }
        Vector3i? previous = null;
        for (float t = 0f; t <= Globals.InteractionDistance;)
        {
            var position = new Vector3i(-cell[0], cell[1], cell[2]);
            BlockData data = map.GetBlockData(position);
            if (data.IsStub)
                return null;
            if (!data.IsEmpty)
                return solidHit ? position : previous;
            previous = position;
            int axis = next[0] < next[1] ? (next[0] < next[2] ? 0 : 2) : (next[1] < next[2] ? 1 : 2);
            t = next[axis];
            next[axis] += delta[axis];
            cell[axis] += step[axis];
        }
        return null;
    }

    /// <summary>
    /// Distance along the ray to the box, 0 when it starts inside; float.MaxValue on a miss.
    /// </summary>
    public static float RayBoxIntersection(Ray ray, Vector3 center, Vector3 size)
    {
        float near = 0f, far = float.MaxValue;
        for (int i = 0; i < 3; i++)
        {
            float min = center[i] - size[i] * 0.5f, max = center[i] + size[i] * 0.5f;
            if (ray.direction[i] == 0)
            {
                if (ray.origin[i] < min || ray.origin[i] > max)
                    return float.MaxValue;
                continue;
            }
            float t1 = (min - ray.origin[i]) / ray.direction[i], t2 = (max - ray.origin[i]) / ray.direction[i];
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            if (near > far)
                return float.MaxValue;
        }
        return near;
    }
}
